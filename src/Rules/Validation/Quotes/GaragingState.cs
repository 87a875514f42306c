using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

/// <summary>
/// Ensures that each location marked as a garaging address has the same state
/// as the quote's jurisdiction state.
/// </summary>
public class GaragingState(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    /// <summary>
    /// The key and rule name are returned as constants, so the same values are reported on every
    /// run.
    /// </summary>
    public override string Key => "A7B8C9D0-E1F2-3A4B-8C9D-0E1F2A3B4C5D";

    public override string RuleName => "Garaging State Rule";

    public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
    {
        // A null quote throws. An empty location list or a blank quote state passes without
        // checks.
        ArgumentNullException.ThrowIfNull(subject, nameof(Quote));

        if (subject.Locations.IsNullOrEmpty())
        {
            return true;
        }

        if (string.IsNullOrWhiteSpace(subject.State))
        {
            return true;
        }

        // Find the garaging location type ID using catalog service
        var garagingLocationTypeId = ((AbstractPortalValidator<Quote>)Validator).catalogService
            .GetLocationTypes(subject.ProgramId, subject.ProgramVersionId)
            .FirstOrDefault(lt => lt.Code.Equals("ga", StringComparison.CurrentCultureIgnoreCase))?.LocationTypeId ?? -1;

        // -1 means the program version's catalog has no location type coded "ga". The code
        // match ignores case. Without that type there is nothing to compare, so the rule passes.
        if (garagingLocationTypeId == -1)
        {
            // If the garaging location type is not found, skip validation
            return true;
        }

        // Deleted locations and other location types are ignored. Each mismatched garaging
        // location records its own failure.
        foreach (var location in subject.Locations.Where(l => !l.IsDeleted && l.LocationType == garagingLocationTypeId))
        {
            // The comparison is ordinal and ignores case, so "tx" matches "TX". A null location
            // state never equals a non-blank quote state, so it fails.
            if (!string.Equals(location.State, subject.State, StringComparison.OrdinalIgnoreCase))
            {
                Fail($"Location {location.LocationNumber} is marked as a garaging address but is in state '{location.State}' while the quote state of jurisdiction is '{subject.State}'.", QuoteScope.Location, location.Uuid ?? string.Empty, RuleName);
            }
        }        

        return IsValid;
    }
}
