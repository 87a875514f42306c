/*
 * Fails a quote with more than one non-deleted location whose type is the garaging type. The
 * garaging type is looked up from the program's catalog by the code "ga".
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using System;
using System.Linq;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class OnlyOneGaragingAddressAllowed(IValidator<Quoting.Framework.Entities.Quote> parent) : PortalValidationRule<Quoting.Framework.Entities.Quote>(parent)
{
    public override string Key => "98C13A94-7C6E-4DC3-9E6C-815CBBE38C7C";

    public override string RuleName => "Only One Garaging Address Allowed";

    public override bool ExecuteValidation(Quoting.Framework.Entities.Quote subject, params object[]? additionalParameters)
    {
        // With no locations there is nothing to count, so the rule passes.
        if(subject.Locations.IsNullOrEmpty()) return true;

        // This is a hard cast, so a parent that is not an AbstractPortalValidator throws. The ?.
        // chain only covers null. If the catalog, the type list or the "ga" entry is missing, the
        // id becomes -1.
        var garage = ((AbstractPortalValidator<Quoting.Framework.Entities.Quote>)parent)?.catalogService?.GetLocationTypes(subject.ProgramId, subject.ProgramVersionId)?.FirstOrDefault(X => X.Code == "ga")?.LocationTypeId ?? - 1;
        // Exactly one garaging location passes. Two non-deleted ones fail, and deleted ones are
        // never counted.
        if (subject.Locations.Count(X => !X.IsDeleted && X.LocationType == garage) > 1)
        {
            // The failure is scoped to the quote using its RequestId, or an empty id when
            // RequestId is null.
            return Fail("Quote many not have multiple garaging addresses", QuoteScope.Quote, subject.RequestId ?? string.Empty, RuleName);
        }

        // This returns true directly rather than the base IsValid.
        return true;
    }
}
