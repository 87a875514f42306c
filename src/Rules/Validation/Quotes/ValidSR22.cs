/*
 * For each driver with SR22 requested who is neither deleted nor excluded, checks that a license
 * number is present, and that a license state is given and matches the state of the quote's
 * program as listed by the catalog. The program is looked up once before the loop. If the catalog,
 * its program list or the matching program is unavailable, only the state comparison is skipped,
 * while the missing-number and missing-state checks still run. A driver can collect at most two
 * failures, one for the number and one for the state.
 */
using System;
using System.Linq;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes
{
    public class ValidSR22 : PortalValidationRule<Quote>
    {
        public ValidSR22(IValidator<Quote> parent) : base(parent) { }

        public override string Key => "E1F2A3B4-C5D6-7E8F-2A3B-4C5D6E7F8A9B";

        public override string RuleName => "Valid SR22 Rule";

        public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
        {
            // A quote with no drivers passes before the catalog is consulted.
            if (subject.Drivers.IsNullOrEmpty()) return true;

            // Look up the quote's jurisdiction from catalog service
            var quoteJurisdiction = Catalogs()?.GetPrograms()?.FirstOrDefault(X => X.ProgramId == subject.ProgramId);

            // Check each driver that has SR22 requested
            foreach (var driver in subject.Drivers.Where(d => !d.IsDeleted && !d.IsExcluded && d.SR22Requested))
            {
                // Check if driver has a license number
                if (string.IsNullOrWhiteSpace(driver.LicenseInfo?.LicenseNumber))
                {
                    // No continue follows this failure, so the same driver's license state is
                    // still checked.
                    Fail($"Driver {driver.DriverNumber} has requested SR22 filing but does not have a driver's license number.",
                        QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
                }

                // Check if driver's license state matches quote state
                if (!string.IsNullOrWhiteSpace(driver.LicenseInfo?.LicenseState))
                {
                    // An empty or missing program state turns off the match check instead of
                    // failing the driver.
                    if (!string.IsNullOrWhiteSpace(quoteJurisdiction?.State ?? string.Empty))
                    {
                        // The comparison is ordinal and ignores case, so "tx" and "TX" count as
                        // the same state.
                        if (!string.Equals(driver.LicenseInfo.LicenseState, quoteJurisdiction?.State, StringComparison.OrdinalIgnoreCase))
                        {
                            Fail($"Driver {driver.DriverNumber} has requested SR22 filing but their license state '{driver.LicenseInfo.LicenseState}' does not match the quote state of jurisdiction '{subject.State}'.",
                                QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
                        }
                    }
                }
                else
                {
                    // A blank license state fails even when the program state is unknown.
                    Fail($"Driver {driver.DriverNumber} has requested SR22 filing but does not have a license state specified.",
                        QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
                }
            }

            return IsValid;
        }
    }
}
