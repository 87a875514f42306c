using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating
{
    /// <summary>
    /// Every program's plans are priced by the same processor, which reads them from the catalog.
    /// </summary>
    public class PaymentPlanProcessorFactory : AbstractPaymentPlanProcessorFactory
    {
        protected readonly CatalogService catalogService;

        public PaymentPlanProcessorFactory(CatalogService catalogService)
        {
            this.catalogService = catalogService;
        }

        public override Interfaces.IPaymentPlanProcessor Create(int programId)
        {
            return new PaymentPlanProcessor(this.catalogService);
        }
    }
}
