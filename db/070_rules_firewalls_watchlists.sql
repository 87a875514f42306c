-- Validation rule configuration, driver and vehicle firewalls, watchlist: the tables and procedures
-- of Providers/ValidationRuleProvider.cs, DriverFirewallRuleProvider.cs, VehicleFirewallRuleProvider.cs
-- and WatchlistProvider.cs (inline SQL).

-- Triggers are the ValidationTriggers values (Enums/ValidationTriggers.cs).
CREATE TABLE IF NOT EXISTS Catalogs.Triggers (
    TriggerId          integer PRIMARY KEY,
    TriggerName        text NOT NULL,
    TriggerDescription text,
    IsDeleted          boolean NOT NULL DEFAULT false,
    DateAdded          timestamptz NOT NULL DEFAULT now(),
    LastModified       timestamptz NOT NULL DEFAULT now()
);
INSERT INTO Catalogs.Triggers (TriggerId, TriggerName, TriggerDescription) VALUES
    (1, 'Quote', 'Quote information'), (2, 'Drivers', 'Drivers'), (3, 'Vehicles', 'Vehicles'),
    (4, 'Coverages', 'Coverages'), (5, 'Rating', 'Before rating'), (6, 'Questions', 'Underwriting questions'),
    (1001, 'EndoQuote', 'Endorsement quote'), (1002, 'EndoDriver', 'Endorsement drivers'),
    (1003, 'EndoVehicles', 'Endorsement vehicles'), (1004, 'EndoCoverages', 'Endorsement coverages'),
    (2001, 'RateCallOne', 'Rate call one'), (2002, 'RateCallTwo', 'Rate call two'), (2003, 'RateCallThree', 'Rate call three')
    ON CONFLICT DO NOTHING;

-- One quote validator (Validators/QuoteValidator.cs) per trigger.
CREATE TABLE IF NOT EXISTS Catalogs.Validators (
    ValidatorId          integer PRIMARY KEY,
    ValidatorName        text NOT NULL,
    ValidatorDescription text,
    TriggerId            integer NOT NULL REFERENCES Catalogs.Triggers,
    IsDeleted            boolean NOT NULL DEFAULT false,
    DateAdded            timestamptz NOT NULL DEFAULT now(),
    LastModified         timestamptz NOT NULL DEFAULT now()
);
INSERT INTO Catalogs.Validators (ValidatorId, ValidatorName, ValidatorDescription, TriggerId)
    SELECT t.TriggerId, 'QuoteValidator', 'Quote rules for ' || t.TriggerName, t.TriggerId FROM Catalogs.Triggers t
    ON CONFLICT DO NOTHING;

-- RuleCode is the Key of a rule class in Rules/Validation/Quotes, character for character.
CREATE TABLE IF NOT EXISTS Catalogs.Rules (
    RuleId          integer PRIMARY KEY,
    RuleName        text NOT NULL,
    RuleDescription text,
    RuleCode        text NOT NULL UNIQUE,
    IsDeleted       boolean NOT NULL DEFAULT false,
    DateAdded       timestamptz NOT NULL DEFAULT now(),
    LastModified    timestamptz NOT NULL DEFAULT now()
);
INSERT INTO Catalogs.Rules (RuleId, RuleName, RuleDescription, RuleCode) VALUES
    (1, 'Additional Interest Minumum Requirements', 'AdditionalInterestMinimumRequirements', '0720317A-3362-47E2-B41D-4E527FE52BB9'),
    (2, 'Applicant not Rated Rule', 'ApplicantNotRated', 'E9F0A1B2-C3D4-5E6F-0A1B-2C3D4E5F6A7B'),
    (3, 'Comprehensive Requires Collision', 'ComprehensiveRequiresCollision', 'A3B4C5D6-E7F8-4A9B-8C7D-6E5F4A3B2C1D'),
    (4, 'Coverages Minimum Requirements', 'CoveragesMinimumRequirements', '24AD9114-030D-44AC-B1C5-EC7290CD5E4C'),
    (5, 'Driver Firewall Rule', 'DriverFirewallValidation', 'CF8AAEC8-AAF8-4B85-BB21-34F8BA24A9ED'),
    (6, 'Driver Minimum Requirements', 'DriverMinimumRequirements', 'CFE837AC-68AA-4E14-B27E-28650A4D360F'),
    (7, 'Drivers License Format Rule', 'DriversLicenseFormat', '12F5F0CD-A89C-40BD-88CA-516975FC3B8C'),
    (8, 'Duplicate Drivers License', 'DuplicateDriversLicense', 'A1B2C3D4-E5F6-7A8B-2C3D-4E5F6A7B8C9D'),
    (9, 'Effective date is in the past', 'EffectiveDateInPast', '2EE18AB4-BB3C-4EFF-8E68-14A5E74B2CBD'),
    (10, 'Future Effective Date of Birth', 'FutureEffectiveDateOfBirth', 'C7030A16-9154-4FF2-B423-0D9BC3415AB4'),
    (11, 'Future Effective Date Ten Days', 'FutureEffectiveDateTenDays', 'F6A7B8C9-D0E1-2F3A-7B8C-9D0E1F2A3B4C'),
    (12, 'Garaging State Rule', 'GaragingState', 'A7B8C9D0-E1F2-3A4B-8C9D-0E1F2A3B4C5D'),
    (13, 'Insured Email Format', 'InsuredEmailFormat', 'FC6B07D1-7C3D-48C1-8940-A71A42E22A3D'),
    (14, 'Insured Phone Number Format', 'InsuredPhoneNumberFormat', '0FFA70FD-E6EF-434B-8D01-E915268C058B'),
    (15, 'Location meets minimum requirements', 'LocationMinimumRequirements', '2216424C-EBC7-49F9-B9C6-6204D7CB3BBB'),
    (16, 'Loss Payee requires Comp', 'LossPayeeRequiresComp', 'B5C6D7E8-F9A0-4B1C-9D8E-7F6A5B4C3D2E'),
    (17, 'Medical Payments Coverage Requires Bodily Injury Coverage', 'MEDPMRequiresBI', '5D611A4B-0494-4278-B51B-22FA1E0C7308'),
    (18, 'Married Applicant Requires Spouse', 'MarriedApplicantRequiresSpouse', 'C3D4E5F6-A7B8-9C0D-4E5F-6A7B8C9D0E1F'),
    (19, 'Mature Driver Discount', 'MatureDriverDiscount', 'F0A1B2C3-D4E5-6F7A-1B2C-3D4E5F6A7B8C'),
    (20, 'Minimum Viable Auto Quote', 'MinimumViableAutoQuote', 'F2A3B4C5-D6E7-8F9A-3B4C-5D6E7F8A9B0C'),
    (21, 'No Drivers Under Fifteen', 'NoDriversUnderFifteen', '6C39AA11-DDC2-48E6-9B62-464CD17A2CB5'),
    (22, 'No Liability Only', 'NoLiabilityOnly', 'D8E9F0A1-B2C3-4D5E-9F0A-1B2C3D4E5F6A'),
    (23, 'No Physical Damage Only', 'NoPhysicalDamageOnly', 'C7D8E9F0-A1B2-4C3D-8E9F-0A1B2C3D4E5F'),
    (24, 'No Salvage Vehicle', 'NoSalvageVehicle', 'B8C9D0E1-F2A3-4B5C-9D0E-1F2A3B4C5D6E'),
    (25, 'Only One Garaging Address Allowed', 'OnlyOneGaragingAddressAllowed', '98C13A94-7C6E-4DC3-9E6C-815CBBE38C7C'),
    (26, 'Property Damage Coverage Requires Bodily Injury Coverage', 'PropertyDamageRequiresBodilyInjury', '633266D0-6F5C-40E8-B587-F25BE7371CD9'),
    (27, 'Quote meets minimum requirements', 'QuoteInfoMinimumRequirements', '10FB6FDD-35D4-41E8-B3A6-D5A185FFDB6C'),
    (28, 'SR22 Requires Liability', 'SR22RequiesLiability', '81AD1548-0FE3-4D3E-A340-E82AAD47B137'),
    (29, 'Single Applicant No Spouse', 'SingleApplicantNoSpouse', 'D4E5F6A7-B8C9-0D1E-5F6A-7B8C9D0E1F2A'),
    (30, 'Single Loss Payee Per Vehicle', 'SingleLossPayeePerVehicle', 'E5F6A7B8-C9D0-1E2F-6A7B-8C9D0E1F2A3B'),
    (31, 'Single Spouse Conflict', 'SingleSpouseConflict', 'B2C3D4E5-F6A7-8B9C-3D4E-5F6A7B8C9D0E'),
    (32, 'Transaction Effective Date In Past', 'TransactionEffectiveDateInPast', '{0738F7FB-4529-418E-BC8F-9807BF51B866}'),
    (33, 'UMPD and CDW Exclusivity Rule', 'UMPDAndCDWExclusivity', '7F8E9D6C-5A4B-3C2D-1E0F-9A8B7C6D5E4F'),
    (34, 'Underwriting Questions Complete', 'UnderwritingQuestionsComplete', 'E46C92C4-ED49-48AA-96F3-D177020C27C7'),
    (35, 'Uninsured Motorist Requires Bodily Injury Coverage', 'UninsuredMotoristRequiresBodilyInjury', 'DBFAE04D-0432-4536-A94C-DC87A011D545'),
    (36, 'Valid SR22 Rule', 'ValidSR22', 'E1F2A3B4-C5D6-7E8F-2A3B-4C5D6E7F8A9B'),
    (37, 'Valid VIN Rule', 'ValidVIN', 'C9D0E1F2-A3B4-5C6D-0E1F-2A3B4C5D6E7F'),
    (38, 'Vehicle ACV 100 Rule', 'VehicleACV100', 'D0E1F2A3-B4C5-6D7E-1F2A-3B4C5D6E7F8A'),
    (39, 'Vehicle Firewall Rule', 'VehicleFirewallValidation', '1DA4066C-87E1-4363-84E0-8365F6B4598A'),
    (40, 'Vehicle Minimum Requirements', 'VehicleMinimumRequirements', '{01801281-F992-4A42-A8BE-4971EE394982}'),
    (41, 'Violation Logical Date Rule', 'ViolationLogicalDateRule', '1A41825C-69C8-4C24-B7D9-3CEED471CB0A'),
    (42, 'Violation Minimum Requirements', 'ViolationMinimumRequirements', '012A28BA-EF55-4443-AB36-23C1F8E8A13D'),
    (43, 'Watchlist Validation', 'WatchlistValidation', 'A721DAB1-2C23-49EF-A813-0D88C67CBFC3')
    ON CONFLICT DO NOTHING;

-- Which rules run for a program and trigger; a rule without a row here does not run.
CREATE TABLE IF NOT EXISTS Portal.ProgramTriggerRules (
    ProgramId      integer NOT NULL,
    TriggerId      integer NOT NULL REFERENCES Catalogs.Triggers,
    RuleId         integer NOT NULL REFERENCES Catalogs.Rules,
    IsEnabled      boolean NOT NULL DEFAULT true,
    ExecutionOrder integer NOT NULL DEFAULT 0,
    DateAdded      timestamptz NOT NULL DEFAULT now(),
    LastModified   timestamptz NOT NULL DEFAULT now(),
    PRIMARY KEY (ProgramId, TriggerId, RuleId)
);

-- Every rule with its state for the pair; a rule without a row for the pair comes back disabled.
-- p_Configured (left out by the callers) keeps only the rules that have a row.
CREATE OR REPLACE FUNCTION Portal.SelectAllRulesWithConfiguration(p_ProgramId integer, p_TriggerId integer, p_Configured boolean DEFAULT false)
RETURNS TABLE (ProgramId integer, TriggerId integer, RuleId integer, IsEnabled boolean, ExecutionOrder integer,
    TriggerName text, TriggerDescription text, RuleName text, RuleCode text, RuleDescription text)
LANGUAGE sql STABLE AS $$
    SELECT p_ProgramId, t.TriggerId, r.RuleId, coalesce(c.IsEnabled, false), coalesce(c.ExecutionOrder, 0),
           t.TriggerName, t.TriggerDescription, r.RuleName, r.RuleCode, r.RuleDescription
    FROM Catalogs.Rules r
    JOIN Catalogs.Triggers t ON t.TriggerId = p_TriggerId
    LEFT JOIN Portal.ProgramTriggerRules c ON c.ProgramId = p_ProgramId AND c.TriggerId = p_TriggerId AND c.RuleId = r.RuleId
    WHERE r.IsDeleted = false AND (NOT p_Configured OR c.RuleId IS NOT NULL)
    ORDER BY coalesce(c.ExecutionOrder, 0), r.RuleId
$$;

-- The rules configured for the pair, enabled or not.
CREATE OR REPLACE FUNCTION Portal.SelectProgramTriggerRuleConfigurations(p_ProgramId integer, p_TriggerId integer)
RETURNS TABLE (ProgramId integer, TriggerId integer, RuleId integer, IsEnabled boolean, ExecutionOrder integer,
    TriggerName text, TriggerDescription text, RuleName text, RuleCode text, RuleDescription text)
LANGUAGE sql STABLE AS $$ SELECT * FROM Portal.SelectAllRulesWithConfiguration(p_ProgramId, p_TriggerId, true) $$;

-- Adds the rule to the pair, enabled and last in order; a rule already there is left as it is.
CREATE OR REPLACE FUNCTION Portal.AddValidatorRule(p_ProgramId integer, p_TriggerId integer, p_RuleId integer)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO Portal.ProgramTriggerRules (ProgramId, TriggerId, RuleId, ExecutionOrder)
    SELECT p_ProgramId, p_TriggerId, p_RuleId, coalesce(max(c.ExecutionOrder), 0) + 1
    FROM Portal.ProgramTriggerRules c WHERE c.ProgramId = p_ProgramId AND c.TriggerId = p_TriggerId
    ON CONFLICT DO NOTHING
$$;

CREATE OR REPLACE FUNCTION Portal.RemoveValidationRule(p_ProgramId integer, p_TriggerId integer, p_RuleId integer)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM Portal.ProgramTriggerRules c WHERE c.ProgramId = p_ProgramId AND c.TriggerId = p_TriggerId AND c.RuleId = p_RuleId
$$;

-- Switches a configured rule on or off; a rule without a row for the pair stays unconfigured.
CREATE OR REPLACE FUNCTION Portal.SetRuleEnabled(p_ProgramId integer, p_TriggerId integer, p_RuleId integer, p_IsEnabled boolean)
RETURNS void LANGUAGE sql AS $$
    UPDATE Portal.ProgramTriggerRules c SET IsEnabled = p_IsEnabled, LastModified = now()
    WHERE c.ProgramId = p_ProgramId AND c.TriggerId = p_TriggerId AND c.RuleId = p_RuleId
$$;

-- Driver firewall. Deleting sets IsDeleted through the update; deleted rules are not read back.
CREATE TABLE IF NOT EXISTS Portal.DriverFirewallRules (
    FirewallRuleId      integer GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    ProgramId           integer NOT NULL,
    RuleName            text,
    Priority            integer NOT NULL DEFAULT 0,
    IsEnabled           boolean NOT NULL DEFAULT true,
    AllDrivers          boolean NOT NULL DEFAULT false,
    LicenseStatusId     integer NOT NULL DEFAULT 0,
    AgeStart            integer NOT NULL DEFAULT 0,
    AgeEnd              integer NOT NULL DEFAULT 0,
    ExpirenceStart      integer NOT NULL DEFAULT 0,
    ExperienceEnd       integer NOT NULL DEFAULT 0,
    PointsStart         integer NOT NULL DEFAULT 0,
    PointsEnd           integer NOT NULL DEFAULT 0,
    AllowLiability      boolean NOT NULL DEFAULT true,
    AllowPhysicalDamage boolean NOT NULL DEFAULT true,
    County              text,
    DateAdded           timestamptz NOT NULL DEFAULT clock_timestamp(),
    LastModified        timestamptz NOT NULL DEFAULT now(),
    IsDeleted           boolean NOT NULL DEFAULT false
);

CREATE OR REPLACE FUNCTION Portal.InsertDriverFirewallRule(p_ProgramId integer, p_RuleName text, p_Priority integer,
    p_IsEnabled boolean, p_AllDrivers boolean, p_LicenseStatusId integer, p_AgeStart integer, p_AgeEnd integer,
    p_ExpirenceStart integer, p_ExperienceEnd integer, p_PointsStart integer, p_PointsEnd integer,
    p_AllowLiability boolean, p_AllowPhysicalDamage boolean, p_County text)
RETURNS TABLE (FirewallRuleId integer) LANGUAGE sql AS $$
    INSERT INTO Portal.DriverFirewallRules (ProgramId, RuleName, Priority, IsEnabled, AllDrivers, LicenseStatusId, AgeStart,
        AgeEnd, ExpirenceStart, ExperienceEnd, PointsStart, PointsEnd, AllowLiability, AllowPhysicalDamage, County)
    VALUES (p_ProgramId, p_RuleName, p_Priority, p_IsEnabled, p_AllDrivers, p_LicenseStatusId, p_AgeStart,
        p_AgeEnd, p_ExpirenceStart, p_ExperienceEnd, p_PointsStart, p_PointsEnd, p_AllowLiability, p_AllowPhysicalDamage, p_County)
    RETURNING FirewallRuleId
$$;

CREATE OR REPLACE FUNCTION Portal.UpdateDriverFirewallRule(p_FirewallRuleId integer, p_ProgramId integer, p_RuleName text,
    p_Priority integer, p_IsEnabled boolean, p_AllDrivers boolean, p_LicenseStatusId integer, p_AgeStart integer,
    p_AgeEnd integer, p_ExpirenceStart integer, p_ExperienceEnd integer, p_PointsStart integer, p_PointsEnd integer,
    p_AllowLiability boolean, p_AllowPhysicalDamage boolean, p_County text, p_IsDeleted boolean)
RETURNS void LANGUAGE sql AS $$
    UPDATE Portal.DriverFirewallRules d SET ProgramId = p_ProgramId, RuleName = p_RuleName, Priority = p_Priority,
        IsEnabled = p_IsEnabled, AllDrivers = p_AllDrivers, LicenseStatusId = p_LicenseStatusId, AgeStart = p_AgeStart,
        AgeEnd = p_AgeEnd, ExpirenceStart = p_ExpirenceStart, ExperienceEnd = p_ExperienceEnd, PointsStart = p_PointsStart,
        PointsEnd = p_PointsEnd, AllowLiability = p_AllowLiability, AllowPhysicalDamage = p_AllowPhysicalDamage,
        County = p_County, IsDeleted = p_IsDeleted, LastModified = now()
    WHERE d.FirewallRuleId = p_FirewallRuleId
$$;

-- The rules of every program (the callers pick theirs), without the deleted ones.
CREATE OR REPLACE FUNCTION Portal.SelectDriverFirewallRules()
RETURNS SETOF Portal.DriverFirewallRules LANGUAGE sql STABLE AS $$
    SELECT * FROM Portal.DriverFirewallRules d WHERE d.IsDeleted = false ORDER BY d.FirewallRuleId
$$;

-- Vehicle firewall, per program and make (Manufacturer, matched ignoring case). Deleted rules are
-- not read back.
CREATE TABLE IF NOT EXISTS Portal.VehicleFirewallRules (
    FirewallRuleId      integer GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    ProgramId           integer NOT NULL,
    RuleName            text,
    Manufacturer        text NOT NULL,
    ModelName           text,
    ModelExpression     text,
    BodyType            text,
    IsEnabled           boolean NOT NULL DEFAULT true,
    IsDeleted           boolean NOT NULL DEFAULT false,
    Priority            integer NOT NULL DEFAULT 0,
    RuleTypeId          integer NOT NULL DEFAULT 0,
    StartYear           integer NOT NULL DEFAULT 0,
    EndYear             integer NOT NULL DEFAULT 0,
    AllVehicles         boolean NOT NULL DEFAULT false,
    AllowLiability      boolean NOT NULL DEFAULT true,
    AllowPhysicalDamage boolean NOT NULL DEFAULT true,
    DateAdded           timestamptz NOT NULL DEFAULT clock_timestamp(),
    LastModified        timestamptz NOT NULL DEFAULT now()
);

CREATE OR REPLACE FUNCTION Portal.InsertVehicleFirewallRule(p_ProgramId integer, p_Manufacturer text, p_RuleName text,
    p_IsEnabled boolean, p_Priority integer, p_RuleTypeId integer, p_StartYear integer, p_EndYear integer,
    p_AllVehicles boolean, p_AllowLiability boolean, p_AllowPhysicalDamage boolean, p_ModelExpression text, p_BodyType text)
RETURNS TABLE (FirewallRuleId integer) LANGUAGE sql AS $$
    INSERT INTO Portal.VehicleFirewallRules (ProgramId, Manufacturer, RuleName, IsEnabled, Priority, RuleTypeId, StartYear,
        EndYear, AllVehicles, AllowLiability, AllowPhysicalDamage, ModelExpression, BodyType)
    VALUES (p_ProgramId, p_Manufacturer, p_RuleName, p_IsEnabled, p_Priority, p_RuleTypeId, p_StartYear,
        p_EndYear, p_AllVehicles, p_AllowLiability, p_AllowPhysicalDamage, p_ModelExpression, p_BodyType)
    RETURNING FirewallRuleId
$$;

-- The number of rules per make of the program.
CREATE OR REPLACE FUNCTION Portal.GetFirewallRuleCounts(p_ProgramId integer)
RETURNS TABLE (Manufacturer text, RuleCount integer) LANGUAGE sql STABLE AS $$
    SELECT v.Manufacturer, count(*)::integer FROM Portal.VehicleFirewallRules v
    WHERE v.ProgramId = p_ProgramId AND v.IsDeleted = false GROUP BY v.Manufacturer ORDER BY v.Manufacturer
$$;

CREATE OR REPLACE FUNCTION Portal.LoadAllVehcleFirewallRules(p_ProgramId integer, p_Manufacturer text)
RETURNS SETOF Portal.VehicleFirewallRules LANGUAGE sql STABLE AS $$
    SELECT * FROM Portal.VehicleFirewallRules v
    WHERE v.ProgramId = p_ProgramId AND lower(v.Manufacturer) = lower(p_Manufacturer) AND v.IsDeleted = false
    ORDER BY v.FirewallRuleId
$$;

CREATE OR REPLACE FUNCTION Portal.LoadVehicleFirewallRule(p_FirewallRuleId integer)
RETURNS SETOF Portal.VehicleFirewallRules LANGUAGE sql STABLE AS $$
    SELECT * FROM Portal.VehicleFirewallRules v WHERE v.FirewallRuleId = p_FirewallRuleId AND v.IsDeleted = false
$$;

CREATE OR REPLACE FUNCTION Portal.UpdateVehicleFirewallRule(p_FirewallRuleId integer, p_ProgramId integer, p_Manufacturer text,
    p_RuleName text, p_IsEnabled boolean, p_Priority integer, p_RuleTypeId integer, p_StartYear integer, p_EndYear integer,
    p_AllVehicles boolean, p_AllowLiability boolean, p_AllowPhysicalDamage boolean, p_ModelExpression text, p_BodyType text)
RETURNS void LANGUAGE sql AS $$
    UPDATE Portal.VehicleFirewallRules v SET ProgramId = p_ProgramId, Manufacturer = p_Manufacturer, RuleName = p_RuleName,
        IsEnabled = p_IsEnabled, Priority = p_Priority, RuleTypeId = p_RuleTypeId, StartYear = p_StartYear, EndYear = p_EndYear,
        AllVehicles = p_AllVehicles, AllowLiability = p_AllowLiability, AllowPhysicalDamage = p_AllowPhysicalDamage,
        ModelExpression = p_ModelExpression, BodyType = p_BodyType, LastModified = now()
    WHERE v.FirewallRuleId = p_FirewallRuleId
$$;

CREATE OR REPLACE FUNCTION Portal.DeleteVehicleFirewallRule(p_ProgramId integer, p_FirewallRuleId integer)
RETURNS void LANGUAGE sql AS $$
    UPDATE Portal.VehicleFirewallRules v SET IsDeleted = true, LastModified = now()
    WHERE v.ProgramId = p_ProgramId AND v.FirewallRuleId = p_FirewallRuleId
$$;

-- @Status is the new enabled state.
CREATE OR REPLACE FUNCTION Portal.EnableOrDisabledVehicleFirewallRule(p_ProgramId integer, p_FirewallRuleId integer, p_Status boolean)
RETURNS void LANGUAGE sql AS $$
    UPDATE Portal.VehicleFirewallRules v SET IsEnabled = p_Status, LastModified = now()
    WHERE v.ProgramId = p_ProgramId AND v.FirewallRuleId = p_FirewallRuleId
$$;

-- Watchlist (Providers/WatchlistProvider.cs sends inline SQL only). ReasonCodeId is a
-- Catalogs.WatchlistReasons id.
CREATE TABLE IF NOT EXISTS Portal.Watchlist (
    WatchlistId         integer GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    FirstName           citext,
    LastName            citext,
    MiddleName          citext,
    Address             citext,
    DriverLicenseNumber citext,
    DateOfBirth         date,
    ReasonCodeId        integer NOT NULL,
    Notes               text,
    DateAdded           timestamptz NOT NULL DEFAULT now(),
    LastModified        timestamptz NOT NULL DEFAULT now(),
    IsDeleted           boolean NOT NULL DEFAULT false
);
