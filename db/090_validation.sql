-- Quote validation (Validators/ValidationFactory.cs): program 1 runs every rule of Catalogs.Rules on
-- the Quote trigger (ValidationTriggers.Quote = 1), enabled, in rule order. Program 1's Rating
-- trigger is not configured here.
INSERT INTO Portal.ProgramTriggerRules (ProgramId, TriggerId, RuleId, IsEnabled, ExecutionOrder)
    SELECT 1, 1, r.RuleId, true, r.RuleId FROM Catalogs.Rules r
    ON CONFLICT DO NOTHING;
