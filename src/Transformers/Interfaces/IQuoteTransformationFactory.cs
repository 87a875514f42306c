/*
 * Picks the rate transformer for quotes from a program id.
 */
using CysaRio.AgencyPortal.Logic.Transformers;

namespace CysaRio.AgencyPortal.Logic.Transformers.Interfaces
{
    public interface IQuoteTransformationFactory
    {
        AbstractRateTransformer GetTransformer(int programId);
    }
}
