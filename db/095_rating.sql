-- Rating (Processors/Rating): the rules program 1 runs before rating (trigger 5, Rating). They read
-- what the rate processor writes to driver and vehicle metadata: Driver Firewall Rule (5), Watchlist
-- Validation (43), Vehicle Firewall Rule (39).
INSERT INTO Portal.ProgramTriggerRules (ProgramId, TriggerId, RuleId, IsEnabled, ExecutionOrder)
    VALUES (1, 5, 5, true, 1), (1, 5, 43, true, 2), (1, 5, 39, true, 3)
    ON CONFLICT DO NOTHING;
