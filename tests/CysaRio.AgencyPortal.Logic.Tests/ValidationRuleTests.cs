/*
 * Exercises the validation rule service against a real SQL database, configuring rules for a fresh
 * program under the Rating trigger. The single test adds two rules, disables one, reads the
 * configuration back and then removes the other. Each step relies on the database state the step
 * before it left.
 */
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class ValidationRuleTests
{
    /// <summary>
    /// A null cache provider sends every read straight to SQL, so each query sees the writes just
    /// made.
    /// </summary>
    private readonly ValidationRulesService service = new(new ValidationRulePersistence(new NullCacheProvider(),
        new ValidationRuleProvider(TestSettings.SqlConnection)), NullLogger<ValidationRulesService>.Instance);

    private static ServiceRequest<SelectTriggerRulesRequest> Pair(int program) =>
        new(new SelectTriggerRulesRequest { ProgramId = program, TriggerId = (int)ValidationTriggers.Rating });

    private static ServiceRequest<AddValidatorRuleRequest> Rule(int program, int ruleId) =>
        new(new AddValidatorRuleRequest { ProgramId = program, TriggerId = (int)ValidationTriggers.Rating, RuleId = ruleId });

    [Fact]
    public void TwoRulesAreConfiguredForAProgramAndTriggerOneIsDisabledAndOneRemoved()
    {
        // A unique program id starts with no configuration, so the all-disabled check cannot be
        // upset by earlier runs.
        int program = Db.UniqueId();
        var all = service.SelectAllRulesWithConfiguration(Pair(program)).ResponseData;
        int watchlist = all.Single(X => X.RuleName == "Watchlist Validation").RuleId, sr22 = all.Single(X => X.RuleName == "Valid SR22 Rule").RuleId;
        Assert.All(all, X => Assert.False(X.IsEnabled));

        Assert.False(service.AddValidationRule(Rule(program, watchlist)).HasErrors);
        Assert.False(service.AddValidationRule(Rule(program, sr22)).HasErrors);
        Assert.False(service.SetEnableRule(new ServiceRequest<SetEnabledRequest>(new SetEnabledRequest
            { ProgramId = program, TriggerId = (int)ValidationTriggers.Rating, RuleId = sr22, IsEnabled = false })).HasErrors);

        var configured = service.SelectTriggerRuleConfiguration(Pair(program)).ResponseData;
        // The rule added first is expected enabled at execution order 1, and the disabled one at
        // order 2, which shows order follows insertion.
        Assert.Equal([("A721DAB1-2C23-49EF-A813-0D88C67CBFC3", true, 1), ("E1F2A3B4-C5D6-7E8F-2A3B-4C5D6E7F8A9B", false, 2)],
            configured.Select(X => (X.RuleCode, X.IsEnabled, X.ExecutionOrder)));
        Assert.All(configured, X => Assert.Equal((program, "Rating"), (X.ProgramId, X.TriggerName)));
        // Configuring rules must not add rows to the full list; it still holds one row per rule.
        Assert.Equal(all.Count, service.SelectAllRulesWithConfiguration(Pair(program)).ResponseData.Count);

        Assert.False(service.RemoveValidationRule(Rule(program, watchlist)).HasErrors);
        // Removing the watchlist rule leaves exactly one configured rule, the disabled SR22 one.
        Assert.Equal(sr22, service.SelectTriggerRuleConfiguration(Pair(program)).ResponseData.Single().RuleId);
    }
}
