/*
 * Builds VehicleFirewallProcessor instances wired to the VehicleFirewallService and CatalogService
 * supplied at construction. Each CreateProcessor call returns a new processor, but all of them
 * share those same two service instances.
 */
using CysaRio.AgencyPortal.Logic.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Evaluation
{
    public class VehicleFirewallFactory
    {
        protected readonly VehicleFirewallService _vehicleFirewallService;
        protected readonly Quoting.Framework.Services.CatalogService _catalogService;

        public VehicleFirewallFactory(VehicleFirewallService vehicleFirewallService, Quoting.Framework.Services.CatalogService catalogService)
        {
            _vehicleFirewallService = vehicleFirewallService;
            _catalogService = catalogService;
        }

        public VehicleFirewallProcessor CreateProcessor()
        {
            return new VehicleFirewallProcessor(_vehicleFirewallService, _catalogService);
        }
    }
}
