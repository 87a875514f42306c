/*
 * Flags each non-deleted, non-excluded driver who is younger than fifteen on the quote's effective
 * date, taken in program time. Fail is called without returning, so every underage driver is
 * reported, and the accumulated IsValid is returned at the end.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;
using System;
using System.Linq;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class NoDriversUnderFifteen(IValidator<Quoting.Framework.Entities.Quote> parent) : PortalValidationRule<Quoting.Framework.Entities.Quote>(parent)
{
    public override string Key => "6C39AA11-DDC2-48E6-9B62-464CD17A2CB5";

    public override string RuleName => "No Drivers Under Fifteen";

    public override bool ExecuteValidation(Quoting.Framework.Entities.Quote subject, params object[]? additionalParameters)
    {

        // With no drivers there is nothing to check, so the rule passes.
        if (subject.Drivers.IsNullOrEmpty()) return true;

        var drivers = subject.Drivers.Where(X => !X.IsDeleted && !X.IsExcluded);
        foreach(var driver in drivers)
        {
            // The effective date is converted with ToProgramTime for the quote's program, and its
            // DateTime part is used. This is recomputed for each driver.
            var programEffective = subject.EffectiveDate.ToProgramTime(subject.ProgramId).DateTime;
            // A MinValue birth date is treated as not entered and skipped. A driver whose
            // fifteenth birthday falls exactly on the effective date is not after the cutoff, so
            // that driver passes.
            if(driver.DateOfBirth != DateTime.MinValue && driver.DateOfBirth > programEffective.AddYears(-15))
            {
                // The failure is scoped to this driver through its Uuid, or an empty id when the
                // Uuid is null.
                Fail($"Driver {driver.DriverNumber} must be at least fifteen years old on the effective date of the quote.", QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
            }
        }

        return IsValid;
    }
}
