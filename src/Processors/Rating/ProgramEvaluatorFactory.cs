using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Processors.Rating.Interfaces;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating
{
    /// <summary>
    /// Builds an evaluator over the given program, county and ZIP code settings; county and ZIP
    /// code may be null.
    /// </summary>
    public class ProgramEvaluatorFactory(CatalogService catalogService) : AbstractProgramEvaluatorFactory(catalogService)
    {
        public override IProgramEvaluator CreateProgramEvaluator(ProgramDetails programDetails, CountyDetails countyDetails, ZipCodeDetails zipCodeDetails)
        {
            return new AbstractProgramEvaluator(programDetails, countyDetails, zipCodeDetails, _catalogService);
        }
    }
}
