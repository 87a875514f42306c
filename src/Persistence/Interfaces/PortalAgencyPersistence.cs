/*
 * Answers whether one agent code may view or take items owned by another agent code. Each answer
 * is read from the cache first, and the agency provider is asked only on a miss. The provider's
 * answer is then stored under a key built from the action and both codes.
 */
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Quoting.Framework.Interfaces;
using CysaRio.Quoting.Framework.Persistence;

namespace CysaRio.AgencyPortal.Logic.Persistence.Interfaces
{
    public class PortalAgencyPersistence(ICacheProvider cache, IAgencyProvider provider) : AgencyPersistence(cache, provider)
    {
        private readonly IAgencyProvider provider = provider;

        public bool CanAgentView(string requestingCode, string ownerCode)
        {
            // The "view_" prefix keeps these answers apart from the "take_" answers for the same
            // pair; codes "A1" and "B2" give "view_A1_B2".
            string cachekey = $"view_{requestingCode}_{ownerCode}";

            bool? result = FromCache<bool?>(cachekey);
            // A null read counts as a miss, while a cached false is non-null and still returns
            // here.
            if (result != null) return (bool)result;

            // The cast throws InvalidCastException unless the injected provider is a
            // PortalAgencyProvider.
            result = ((PortalAgencyProvider)provider).CanAgentView(requestingCode, ownerCode);
            ToCache(cachekey, result);

            return (bool)result;
        }

        public bool CanAgentTake(string requestingCode, string ownerCode)
        {
            string cachekey = $"take_{requestingCode}_{ownerCode}";

            bool? result = FromCache<bool?>(cachekey);
            if (result != null) return (bool)result;

            result = ((PortalAgencyProvider)provider).CanAgentTake(requestingCode, ownerCode);
            ToCache(cachekey, result);

            return (bool)result;
        }
    }
}
