/*
 * Declares an abstract factory; each subclass decides which converter to build from an ACORD
 * document and catalog service.
 */
using CysaRio.Acord;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Bridging
{
    public abstract class AbstractAcordToQuoteFactory
    {
        public abstract AbstractAcordToQuoteConverter CreateConverter(ACORD acord, CatalogService catalogService);
    }
}
