/*
 * Builds a QuoteValidator for a program and trigger from stored rule configuration.
 * GetQuoteValidator fetches the configuration through the validation rules service and asks the
 * subclass's BuildQuoteValidator for a validator. It then prunes that validator's rules against
 * the configuration, so only rules that are listed and enabled remain.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.Extensions.ListExtensions;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Validators
{
    public abstract class AbstractValidationFactory
    {
        protected CatalogService catalogService;
        protected ValidationRulesService validationRulesService;
        public abstract QuoteValidator BuildQuoteValidator(CatalogService catalogs, int programId, int triggerId);

        public AbstractValidationFactory(CatalogService catalogService, ValidationRulesService validationRulesService)
        {
            this.catalogService = catalogService;
            this.validationRulesService = validationRulesService;

        }

        public virtual QuoteValidator GetQuoteValidator(int programId, int triggerId)
        { 
            var config = this.GetConfiguration(programId, triggerId);

            // When no rules are configured, no validator is built and null is returned, so callers
            // must handle null. Lookup errors are thrown, not turned into null.
            if (config.IsNullOrEmpty()) return null;

            var validator = this.BuildQuoteValidator(this.catalogService, programId, triggerId);
            if (validator == null) return null;
            // Pruning happens only after construction, because the QuoteValidator constructor
            // registers its full rule set.
            validator.LoadValidationRules(config);

            return validator;
        }

        protected virtual List<RuleConfiguration> GetConfiguration(int programId, int triggerId)
        {
            var reqData = new SelectTriggerRulesRequest
            {
                ProgramId = programId,
                TriggerId = triggerId
            };
            var request = new ServiceRequest<SelectTriggerRulesRequest>(reqData);

            var response = validationRulesService.SelectTriggerRuleConfiguration(request);
            // A null response counts as an error, so ResponseData is read below only when the
            // response exists and has no errors.
            if (response?.HasErrors ?? true)
            {
                throw new ServiceException(response?.GetFirstError() ?? "Unknown error retrieving validation rules.");
            }
            // Null or empty data becomes an empty list, which GetQuoteValidator then treats as no
            // configuration.
            return response.ResponseData.IsNullOrEmpty() ? new List<RuleConfiguration>() : response.ResponseData;
        }
    }
}
