/*
 * Hands each ACORD request and the catalog service to a new AcordToQuoteConverter; the factory
 * keeps no state, and every call builds a fresh converter.
 */
using CysaRio.Acord;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Bridging
{
    /// <summary>
    /// Every request is converted for program 1.
    /// </summary>
    public class AcordToQuoteFactory : AbstractAcordToQuoteFactory
    {
        public override AbstractAcordToQuoteConverter CreateConverter(ACORD acord, CatalogService catalogService)
        {
            return new AcordToQuoteConverter(acord, catalogService);
        }
    }
}
