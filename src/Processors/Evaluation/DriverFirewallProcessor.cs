using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.Parsers;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Evaluation
{
    /// <summary>
    /// Picks the single highest-ranked enabled firewall rule that matches a driver and checks the
    /// quote's coverages against it; any quote with no program, no rules or no matching rule is
    /// allowed.
    /// </summary>
    public class DriverFirewallProcessor
    {
        protected readonly DriverFirewallService _driverFirewallService;
        protected readonly CatalogService _catalogService;

        public DriverFirewallProcessor(DriverFirewallService driverFirewallService, CatalogService catalogService)
        {
            _driverFirewallService = driverFirewallService;
            _catalogService = catalogService;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null quote; a null driver throws
        /// NullReferenceException only once a non-AllDrivers rule is reached. Missing county or
        /// effective date narrow matching rather than fail.
        /// </summary>
        public bool IsDriverAllowed(Quote quote, Driver driver, string? county = null, DateTime? effectiveDate = null)
        {
            ArgumentNullException.ThrowIfNull(quote, nameof(quote));

            // If no program, allow
            if (quote.ProgramId < 1)
                return true;

            // Default effective date to today if not provided
            DateTime effectiveDateTime = effectiveDate ?? DateTime.Today;

            // Check if vehicles carry liability or collision coverage
            bool carriesLiability = false;
            bool carriesPhysicalDamage = false;

            // The null test on quote can never fail after ThrowIfNull; the emptiness test leaves
            // both flags false, so a quote without vehicles passes any matched rule.
            if (quote != null && !quote.Vehicles.IsNullOrEmpty())
            {
                // Coverage code 1001 with a non-zero limit counts as liability on any non-deleted
                // vehicle, so one vehicle is enough to trigger the rule's liability check.
                carriesLiability = quote.Vehicles
                    .Where(v => !v.IsDeleted)
                    .SelectMany(v => v.Coverages)
                    .Where(c => !c.IsDeleted)
                    .Where(c => c.CoverageCodeId == 1001)
                    .Where(c => c.CoverageLimitId != 0)
                    .Any();

                carriesPhysicalDamage = quote.Vehicles
                    .Where(v => !v.IsDeleted)
                    .SelectMany(v => v.Coverages)
                    .Where(c => !c.IsDeleted)
                    .Where(c => c.CoverageCodeId == 1007)
                    .Where(c => c.CoverageLimitId != 0)
                    .Any();
            }

            var rulesRequest = new ServiceRequest<int>(quote.ProgramId);
            var rulesResponse = _driverFirewallService.SelectAllRules(rulesRequest);

            // A failed or null response throws instead of allowing, so a rules lookup outage stops
            // the quote rather than letting it through.
            if (rulesResponse == null || rulesResponse.HasErrors)
                throw new ServiceException(rulesResponse?.GetFirstError() ?? $"Undefined error loading driver firewall rules for program {quote.ProgramId}");

            var allRules = rulesResponse.ResponseData;

            // If no rules set, allow anything
            if (allRules.IsNullOrEmpty())
                return true;

            // Filter out disabled and deleted rules
            allRules.RemoveAll(r => !r.IsEnabled || r.IsDeleted);

            // Sort rules by priority (higher number first), then by DateAdded (newest first)
            allRules = allRules
                .OrderByDescending(r => r.Priority)
                .ThenByDescending(r => r.DateAdded)
                .ToList();

            // The first match in sorted order wins, so a higher-priority rule shadows every later
            // one even if it allows more.
            DriverFirewallRule? rule = null;

            for (int r = 0; r < allRules.Count; r++)
            {
                // Check if this rule applies to all drivers (this takes precedence)
                if (allRules[r].AllDrivers)
                {
                    // An enabled AllDrivers rule is taken without checking any other criteria, so
                    // every rule sorted below it is never reached.
                    rule = allRules[r];
                    break;
                }

                // Check license status match
                if (allRules[r].LicenseStatusId > 0 && (driver.LicenseInfo == null || driver.LicenseInfo.LicenseStatusId != allRules[r].LicenseStatusId))
                    continue;

                // Check county match (can be "*" for all counties or specific county name)
                if (!string.IsNullOrWhiteSpace(allRules[r].County))
                {
                    string ruleCounty = allRules[r].County;
                    string driverCounty = county ?? string.Empty;

                    // A rule naming a county skips drivers with no county; only "*" matches them.
                    if (ruleCounty != "*" && (driverCounty == string.Empty || !ruleCounty.Equals(driverCounty, StringComparison.CurrentCultureIgnoreCase)))
                        continue;
                }

                // Check age range
                if (allRules[r].AgeStart > 0 || allRules[r].AgeEnd > 0)
                {
                    // A missing date of birth gives age zero, so such a driver only matches an age
                    // range that starts at zero.
                    Age driverAge = Age.GetAge(driver.DateOfBirth ?? DateTime.Today, effectiveDateTime);
                    // An AgeEnd of zero means no upper bound, so a rule with AgeStart 21 and
                    // AgeEnd 0 covers 21 through 500; the inclusiveness of the ends depends on
                    // Between.
                    int endAge = (allRules[r].AgeEnd == 0) ? 500 : allRules[r].AgeEnd;
                    int startAge = allRules[r].AgeStart;

                    if (!driverAge.Years.Between(startAge, endAge))
                        continue;
                }

                // Check experience (years licensed) range
                if (allRules[r].ExpirenceStart > 0 || allRules[r].ExperienceEnd > 0)
                {
                    if (driver.LicenseInfo == null || driver.LicenseInfo.DateLicensed == null || driver.LicenseInfo.DateLicensed == DateTime.MinValue)
                    {
                        // A rule that sets an experience range never matches a driver without a
                        // usable license date.
                        continue;  // No license info, skip this rule
                    }
                    
                    Age driverExperience = Age.GetAge((DateTime)driver.LicenseInfo.DateLicensed!, effectiveDateTime);
                    int experienceEndYears = (allRules[r].ExperienceEnd == 0) ? 500 : allRules[r].ExperienceEnd;
                    int experienceStartYears = allRules[r].ExpirenceStart;

                    if (!driverExperience.Years.Between(experienceStartYears, experienceEndYears))
                        continue;
                }

                // Check points (total points from violations)
                if (allRules[r].PointsStart > 0 || allRules[r].PointsEnd > 0)
                {
                    // Points are always zero here, so a points rule matches only when its range
                    // includes zero, for example 0 to 3, never 1 to 5.
                    int driverPoints = 0;
                    int endPoints = (allRules[r].PointsEnd == 0) ? 500 : allRules[r].PointsEnd;
                    int startPoints = allRules[r].PointsStart;

                    if (!driverPoints.Between(startPoints, endPoints))
                        continue;
                }

                // All conditions matched for this rule
                rule = allRules[r];
                break;
            }

            // No rules matched the driver's criteria - allow by default
            if (rule == null)
                return true;

            // Check if driver is blocked from carrying liability coverage
            if (carriesLiability && !rule.AllowLiability)
                return false;

            // Check if driver is blocked from carrying physical damage coverage
            if (carriesPhysicalDamage && !rule.AllowPhysicalDamage)
                return false;

            return true;
        }
    }
}
