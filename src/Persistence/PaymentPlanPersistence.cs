/*
 * Writes payment plan changes for a program version through the payment plan provider, and before
 * each write removes the cached payment plan list for that program and version so later reads go
 * back to the data source. Every public method follows the same order: first clear the cache
 * entry, then call the provider.
 */
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Persistence;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class PaymentPlanPersistence : AbstractPersistence
    {
        private readonly PaymentPlanProvider provider;
        private readonly CatalogPersistence catalogPersistence;

        public PaymentPlanPersistence(PaymentPlanProvider provider, CatalogPersistence catalogPersistence, ICacheProvider cache) : base(cache)
        {
            this.provider = provider;
            this.catalogPersistence = catalogPersistence;
        }

        protected override string CacheRegion => "CatalogPersistence"; 

        public void UpdatePaymentPlanListItem(PaymentPlanListItem item)
        {
            ClearCache(item.ProgramId, item.ProgramVersionId);
            provider.UpdatePaymentPlan(item.ProgramPaymentPlanListId, item.PaymentPlanListId,
                item.DiamondId, item.Description, item.AllowLiability, item.AllowPhysicalDamage,
                item.AllowNewBusiness, item.AllowRealTimeRate, item.AllowPayplanChnage );
        }

        public void SetDefault(int programId, int programVersionId, int term, int paymentPlanListId)
        {
            ClearCache(programId, programVersionId);
            provider.SetDefault(programId, programVersionId, term, paymentPlanListId);
        }

        /// <summary>
        /// The program and version ids serve only to find the cache entry to drop; the provider
        /// call itself needs just the plan list row id and the flag.
        /// </summary>
        public void SetStatus(int programPaymentPlanListId, bool isEnabled, int programId, int programVersionId)
        {
            ClearCache(programId, programVersionId);
            provider.SetPlanStatus(programPaymentPlanListId, isEnabled);
        }

        private void ClearCache(int programId, int programVersionId)
        {
            string ListName = "PaymentPlanList";
            // For program 5, version 2 the key is "PaymentPlanList_p5_pv2".
            string Key = $"{ListName}_p{programId}_pv{programVersionId}";

            RemoveItem(Key);
        }
    }
}
