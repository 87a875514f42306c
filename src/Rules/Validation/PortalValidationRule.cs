/*
 * Base for portal rules: each failure is recorded on the parent validator with a scope, an
 * identifier and a rule name, then passed to the base rule's own Fail.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation
{
    public abstract class PortalValidationRule<T> : AbstractValidationRule<T>
    where T : class
    {
        protected IValidator<T> parent;

        protected PortalValidationRule(IValidator<T> parent) : base(parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// The parent must be an AbstractPortalValidator&lt;T&gt;, or the cast throws
        /// InvalidCastException before the base Fail runs.
        /// </summary>
        public bool Fail(string message, QuoteScope scope, string scopeIdentifier, string ruleName)
        {
            ((AbstractPortalValidator<T>)parent).RecordFailure(message, scope, scopeIdentifier, ruleName);
            return base.Fail(message);
        }

        protected CatalogService Catalogs() => ((AbstractPortalValidator<Quoting.Framework.Entities.Quote>)Validator)?.catalogService;
    }
}
