/*
 * Hands out driver firewall processors built from the two services injected at construction, so
 * callers such as the rate processor's driver eligibility check need only this factory.
 */
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Evaluation
{
    public class DriverFirewallFactory
    {
        protected readonly DriverFirewallService _driverFirewallService;
        protected readonly CatalogService _catalogService;

        public DriverFirewallFactory(DriverFirewallService driverFirewallService, CatalogService catalogService)
        {
            _driverFirewallService = driverFirewallService;
            _catalogService = catalogService;
        }

        public DriverFirewallProcessor CreateProcessor()
        {
            // Each call returns a new processor that shares the same two services.
            return new DriverFirewallProcessor(_driverFirewallService, _catalogService);
        }
    }
}
