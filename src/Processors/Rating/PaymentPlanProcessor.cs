using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating
{
    /// <summary>
    /// Prices and lists the catalog payment plans of the quote's program and version as the base
    /// does.
    /// </summary>
    public class PaymentPlanProcessor : AbstractPaymentPlanProcessor
    {
        public PaymentPlanProcessor(CatalogService catalogService) : base(catalogService)
        {
        }
    }
}
