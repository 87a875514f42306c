using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Transformers.Interfaces
{
    /// <summary>
    /// Every program gets the base rate transformer, which applies only the rules every transformer
    /// has.
    /// </summary>
    public class QuoteTransformationFactory : IQuoteTransformationFactory
    {
        protected readonly CatalogService catalogService;

        public QuoteTransformationFactory(CatalogService catalogService)
        {
            this.catalogService = catalogService;
        }

        public AbstractRateTransformer GetTransformer(int programId)
        {
            return new AbstractRateTransformer(this.catalogService);
        }
    }
}
