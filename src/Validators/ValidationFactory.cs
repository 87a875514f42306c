using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Validators
{
    /// <summary>
    /// Builds the quote validator of every program; the rules it keeps come from the program's
    /// configuration for the trigger.
    /// </summary>
    public class ValidationFactory : AbstractValidationFactory
    {
        public ValidationFactory(CatalogService catalogService, ValidationRulesService validationRulesService) : base(catalogService, validationRulesService)
        {
        }

        public override QuoteValidator BuildQuoteValidator(CatalogService catalogs, int programId, int triggerId)
        {
            return new QuoteValidator(catalogs) { ProgramId = programId, TriggerId = triggerId };
        }
    }
}
