using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Validators
{
    /// <summary>
    /// Base for portal validators; keeps its own list of failure details next to the pass/fail
    /// result, scoped to one program and trigger.
    /// </summary>
    public abstract class AbstractPortalValidator<T> : AbstractValidator<T> where T : class
    {
        private readonly List<ValidationFailureDetail> failureDetails = [];

        public IReadOnlyList<ValidationFailureDetail> FailureDetails => failureDetails.AsReadOnly();

        public readonly CatalogService catalogService;

        public int ProgramId { get; set; }
        public int TriggerId { get; set; }

        public abstract QuoteScope Scope { get; }

        public AbstractPortalValidator(CatalogService catalogService)
        {
            this.catalogService = catalogService;
        }

        public void RecordFailure(string message, QuoteScope scope, string scopeIdentifier, string ruleName)
        {

            // Skips exact duplicates, so a rule that fires twice for the same message, scope,
            // identifier and rule name is recorded once.
            if (!failureDetails.Exists(X => X.Message == message && X.Scope == scope && X.ScopeIdentifier == scopeIdentifier && X.RuleName == ruleName))
            {
                failureDetails.Add(new ValidationFailureDetail
                {
                    Message = message,
                    Scope = scope,
                    ScopeIdentifier = scopeIdentifier,
                    RuleName = ruleName
                });
            }
        }

        public void RecordFailure(string message, string ruleName)
        {
            // Quote-level failures have no identifier, so the scope identifier is an empty string.
            this.RecordFailure(message, QuoteScope.Quote, string.Empty, ruleName);
        }

        public virtual void LoadValidationRules(List<RuleConfiguration> ruleList)
        {
             
            // 1. More robust check for rule removal
            for (int x = this.rules.Count - 1; x >= 0; x--)
            {
                // Walks backwards so RemoveAt does not shift the indexes still to be visited.
                var ruleKey = rules[x].Key;
                 
                // If the attribute isn't in ruleList at all, it's either not in DB or 
                // we just removed it, so we REMOVE it from the rules list locally.
                if (!ruleList.Any(r => r.RuleCode == ruleKey))
                {
                    // A rule with no configuration row for its key is dropped, so a rule runs only
                    // when configured for this program and trigger.
                    this.rules.RemoveAt(x); // Use index-based removal to ensure the right ID is removed
                    continue; // Skip the "IsEnabled" check below if we've already removed it
                }

                // 2. Existing check: If it is in the list, but explicitly disabled
                if (ruleList.Any(r => r.RuleCode == ruleKey && !r.IsEnabled))
                {
                    // A rule that is configured but disabled is dropped as well; if any row for
                    // the key is disabled, the rule is removed even when another row enables it.
                    this.rules.RemoveAt(x);
                }
            }
        }

        public override bool Validate(T subject, params object[] additionalParameters)
        {
            // Clears details from any earlier run, so one validator instance can be reused across
            // quotes.
            failureDetails.Clear();
            IsValid = true;
             
            // Reset unique rules
            foreach (var ruleToReset in Rules)
            { 
                // All rules are reset before any of them validates, so no rule carries state from
                // the previous quote.
                ruleToReset.Reset();
            }

            // Validate each rule, and exit validation if stop on first error        
            foreach (var rule in Rules)
            {
                if (!rule.Validate(subject, additionalParameters))
                {
                    IsValid = false;
                    // With StopOnFirstError the later rules never run, so FailureDetails only
                    // holds what the rules before the stop recorded.
                    if (StopOnFirstError) return IsValid;
                }
            }

            return IsValid;
        }

    }
    public class ValidationFailureDetail
    {
        public QuoteScope Scope { get; set; }
        public string ScopeIdentifier { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string RuleName { get; set; } = string.Empty;
    }
}
