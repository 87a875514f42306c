using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Evaluation
{
    /// <summary>
    /// Finds the single highest-ranked enabled firewall rule for a vehicle's make and checks that
    /// vehicle's own coverages against it.
    /// </summary>
    public class VehicleFirewallProcessor
    {
        protected readonly VehicleFirewallService _vehicleFirewallService;
        protected readonly CatalogService _catalogService;

        public VehicleFirewallProcessor(VehicleFirewallService vehicleFirewallService, CatalogService catalogService)
        {
            _vehicleFirewallService = vehicleFirewallService;
            _catalogService = catalogService;
        }

        public bool IsVehicleAllowed(int programId, int programVersionId, Vehicle vehicle)
        {
            if (programId < 1)
                return true;

            // A vehicle with no coverages is allowed before any rules are loaded, since there is
            // nothing to block.
            if (vehicle.Coverages.IsNullOrEmpty())
                return true;

            // Get vehicle body type description
            var bodyTypes = _catalogService.GetBodyTypes(programId, programVersionId);
            // An unknown body type yields an empty description, which matches only rules whose
            // body type is "*".
            string bodyTypeDescription = bodyTypes?.FirstOrDefault(bt => bt.BodyTypeId == vehicle.BodyTypeId)?.Description ?? string.Empty;

            // Check if vehicle carries liability or collision coverage
            bool carriesLiability = vehicle.Coverages
                .Where(c => !c.IsDeleted)
                .Where(c => c.CoverageCodeId == 1001)
                .Where(c => c.CoverageLimitId != 0)
                .Any();

            bool carriesPhysicalDamage = vehicle.Coverages
                .Where(c => !c.IsDeleted)
                .Where(c => c.CoverageCodeId == 1007)
                .Where(c => c.CoverageLimitId != 0)
                .Any();

            // Rules are fetched per make, so only rules stored for this manufacturer are
            // considered.
            var loadRuleRequest = new LoadFirewallRuleRequest()
            {
                Manufacturer = vehicle.Make,
                ProgramId = programId
            };

            var rulesResponse = _vehicleFirewallService.LoadFirewallRules(new ServiceRequest<LoadFirewallRuleRequest>(loadRuleRequest));

            if (rulesResponse == null || rulesResponse.HasErrors)
                throw new ServiceException(rulesResponse?.GetFirstError() ?? $"Undefined error loading vehicle firewall rules for {programId} {vehicle.Make}");

            var allRules = rulesResponse.ResponseData;

            // If no rules set, allow anything
            if (allRules.IsNullOrEmpty())
                return true;

            // Filter out disabled rules
            allRules.RemoveAll(r => !r.IsEnabled);

            // Sort rules by priority (higher number first), then by DateAdded (newest first)
            allRules = allRules
                .OrderByDescending(r => r.Priority)
                .ThenByDescending(r => r.DateAdded)
                .ToList();

            VehicleFirewallRule? rule = null;

            for (int r = 0; r < allRules.Count; r++)
            {
                // Check if this rule applies to all vehicles (this takes precedence)
                if (allRules[r].AllVehicles)
                {
                    rule = allRules[r];
                    break;
                }

                // Check year range
                int startVehicleYear = allRules[r].StartYear;
                // Every non-AllVehicles rule always applies a year range; StartYear 0 with EndYear
                // 0 spans 0 to 5000 and matches every year.
                int endVehicleYear = (allRules[r].EndYear == 0) ? 5000 : allRules[r].EndYear;

                if (!vehicle.Year.Between(startVehicleYear, endVehicleYear))
                    continue;

                // Check body type match (can be "*" for all or specific body type)
                if (allRules[r].BodyType != "*" &&
                    !bodyTypeDescription.Equals(allRules[r].BodyType, StringComparison.CurrentCultureIgnoreCase))
                    continue;

                // Check model expression (supports regex)
                if (allRules[r].ModelExpression != "*" &&
                    !vehicle.Model.Test(allRules[r].ModelExpression, true))
                    continue;

                // All conditions matched for this rule
                rule = allRules[r];
                break;
            }

            // No rules matched the vehicle's criteria - allow by default
            if (rule == null)
                return true;

            // Check if vehicle is blocked by coverage type
            if (carriesLiability && !rule.AllowLiability)
                return false;

            if (carriesPhysicalDamage && !rule.AllowPhysicalDamage)
                return false;

            return true;
        }
    }
}
