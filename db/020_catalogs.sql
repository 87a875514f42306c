-- Rating catalogs: the tables behind the procedures
-- [Catalogs].[Get{catalog}] that the CatalogProvider stand-in calls with @ProgramId and
-- @ProgramVersionId, the program payment plans that PaymentPlanProvider edits, and the watchlist
-- reasons that PortalCatalogProvider reads. One program (1, the one the code names) with one version
-- (1). Each row's columns are named like the properties of the catalog item they fill.

CREATE TABLE IF NOT EXISTS Catalogs.Programs (
    ProgramId   integer PRIMARY KEY,
    ProgramName text NOT NULL,
    State       text NOT NULL
);
INSERT INTO Catalogs.Programs VALUES (1, 'California Private Passenger Auto', 'CA') ON CONFLICT DO NOTHING;

CREATE TABLE IF NOT EXISTS Catalogs.ProgramVersions (
    ProgramVersionId integer PRIMARY KEY,
    ProgramId        integer NOT NULL,
    EffectiveDate    date NOT NULL
);
INSERT INTO Catalogs.ProgramVersions VALUES (1, 1, '2024-01-01') ON CONFLICT DO NOTHING;

-- The code lists: one row per code, per program and version.
CREATE TABLE IF NOT EXISTS Catalogs.LicenseStatuses (LicenseStatusId integer PRIMARY KEY, ProgramId integer NOT NULL, ProgramVersionId integer NOT NULL, Code text NOT NULL, Description text);
CREATE TABLE IF NOT EXISTS Catalogs.LocationTypes (LocationTypeId integer PRIMARY KEY, ProgramId integer NOT NULL, ProgramVersionId integer NOT NULL, Code text NOT NULL, Description text);
CREATE TABLE IF NOT EXISTS Catalogs.RelationshipTypes (RelationshipTypeId integer PRIMARY KEY, ProgramId integer NOT NULL, ProgramVersionId integer NOT NULL, Code text NOT NULL, Description text);
CREATE TABLE IF NOT EXISTS Catalogs.MaritalStatuses (MaritalStatusId integer PRIMARY KEY, ProgramId integer NOT NULL, ProgramVersionId integer NOT NULL, Code text NOT NULL, Description text);
CREATE TABLE IF NOT EXISTS Catalogs.AdditionalInterestTypes (AdditionalInterestTypeId integer PRIMARY KEY, ProgramId integer NOT NULL, ProgramVersionId integer NOT NULL, Code text NOT NULL, Description text);
CREATE TABLE IF NOT EXISTS Catalogs.RestraintTypes (RestraintTypeId integer PRIMARY KEY, ProgramId integer NOT NULL, ProgramVersionId integer NOT NULL, Code text NOT NULL, Description text);
CREATE TABLE IF NOT EXISTS Catalogs.PrimaryUseTypes (PrimaryUseTypeId integer PRIMARY KEY, ProgramId integer NOT NULL, ProgramVersionId integer NOT NULL, Code text NOT NULL, Description text);
CREATE TABLE IF NOT EXISTS Catalogs.PerformanceTypes (PerformanceTypeId integer PRIMARY KEY, ProgramId integer NOT NULL, ProgramVersionId integer NOT NULL, Code text NOT NULL, Description text);
CREATE TABLE IF NOT EXISTS Catalogs.BodyTypes (BodyTypeId integer PRIMARY KEY, ProgramId integer NOT NULL, ProgramVersionId integer NOT NULL, Code text NOT NULL, Description text);
-- CoverageCodeId is the CoverageCodeType value (1001 bodily injury ... 1008 collision deductible waiver).
CREATE TABLE IF NOT EXISTS Catalogs.CoverageCodes (CoverageCodeId integer PRIMARY KEY, ProgramId integer NOT NULL, ProgramVersionId integer NOT NULL, Code text NOT NULL, Description text);

INSERT INTO Catalogs.LicenseStatuses VALUES
    (1, 1, 1, 'valid', 'Valid'), (2, 1, 1, 'foreign', 'Foreign'), (3, 1, 1, 'suspended', 'Suspended'), (4, 1, 1, 'idCard', 'ID card')
    ON CONFLICT DO NOTHING;
INSERT INTO Catalogs.LocationTypes VALUES
    (1, 1, 1, 'ga', 'Garaging address'), (2, 1, 1, 'ma', 'Mailing address')
    ON CONFLICT DO NOTHING;
INSERT INTO Catalogs.RelationshipTypes VALUES
    (1, 1, 1, 'applicant', 'Applicant'), (2, 1, 1, 'spouse', 'Spouse'), (3, 1, 1, 'child', 'Child'),
    (4, 1, 1, 'parent', 'Parent'), (5, 1, 1, 'relatedOther', 'Other relative'), (6, 1, 1, 'other', 'Other')
    ON CONFLICT DO NOTHING;
INSERT INTO Catalogs.MaritalStatuses VALUES (1, 1, 1, 'single', 'Single'), (2, 1, 1, 'married', 'Married') ON CONFLICT DO NOTHING;
INSERT INTO Catalogs.AdditionalInterestTypes VALUES
    (1, 1, 1, 'losspayee', 'Loss payee'), (2, 1, 1, 'additionalinterest', 'Additional interest') ON CONFLICT DO NOTHING;
INSERT INTO Catalogs.RestraintTypes VALUES
    (1, 1, 1, 'none', 'None'), (2, 1, 1, 'driver', 'Driver air bag'), (3, 1, 1, 'both', 'Driver and passenger air bags')
    ON CONFLICT DO NOTHING;
INSERT INTO Catalogs.PrimaryUseTypes VALUES
    (1, 1, 1, 'pleasure', 'Pleasure'), (2, 1, 1, 'commute', 'Commute'), (3, 1, 1, 'business', 'Business') ON CONFLICT DO NOTHING;
INSERT INTO Catalogs.PerformanceTypes VALUES
    (1, 1, 1, 'standard', 'Standard'), (2, 1, 1, 'sports', 'Sports'), (3, 1, 1, 'highperformance', 'High performance')
    ON CONFLICT DO NOTHING;
INSERT INTO Catalogs.BodyTypes VALUES
    (1, 1, 1, 'Sedan', 'Sedan'), (2, 1, 1, 'Coupe', 'Coupe'), (3, 1, 1, 'Pickup', 'Pickup'), (4, 1, 1, 'SUV', 'SUV')
    ON CONFLICT DO NOTHING;
INSERT INTO Catalogs.CoverageCodes VALUES
    (1001, 1, 1, 'BI', 'Bodily Injury'), (1002, 1, 1, 'PD', 'Property Damage'), (1003, 1, 1, 'MEDPM', 'Medical Payments'),
    (1004, 1, 1, 'UMBI', 'Uninsured Motorist Bodily Injury'), (1005, 1, 1, 'UMPD', 'Uninsured Motorist Property Damage'),
    (1006, 1, 1, 'COMP', 'Comprehensive'), (1007, 1, 1, 'COLL', 'Collision'), (1008, 1, 1, 'CDW', 'Collision Deductible Waiver')
    ON CONFLICT DO NOTHING;

CREATE TABLE IF NOT EXISTS Catalogs.CoverageLimits (
    CoverageLimitId  integer PRIMARY KEY,
    ProgramId        integer NOT NULL,
    ProgramVersionId integer NOT NULL,
    CoverageCodeId   integer NOT NULL,
    PerPerson        integer NOT NULL DEFAULT 0,
    PerAccident      integer NOT NULL DEFAULT 0,
    Deductible       integer NOT NULL DEFAULT 0
);
INSERT INTO Catalogs.CoverageLimits VALUES
    (1, 1, 1, 1001, 15000, 30000, 0), (2, 1, 1, 1001, 30000, 60000, 0), (3, 1, 1, 1002, 0, 5000, 0),
    (4, 1, 1, 1006, 0, 0, 500), (5, 1, 1, 1007, 0, 0, 500)
    ON CONFLICT DO NOTHING;

-- Severity is the ViolationSeverity value: 5 at-fault bodily injury, 6 property damage only
-- (NULL for the rest). Code and StateCode carry the names src/ looks up.
CREATE TABLE IF NOT EXISTS Catalogs.ViolationList (
    ViolationListId  integer PRIMARY KEY,
    ProgramId        integer NOT NULL,
    ProgramVersionId integer NOT NULL,
    Code             text NOT NULL,
    StateCode        text,
    Severity         integer,
    DMVPoints        integer NOT NULL DEFAULT 0,
    IsDUI            boolean NOT NULL DEFAULT false,
    IsAccident       boolean NOT NULL DEFAULT false
);
INSERT INTO Catalogs.ViolationList VALUES
    (1, 1, 1, 'Suspension', NULL, NULL, 0, false, false),
    (2, 1, 1, 'Reinstatement from suspension', NULL, NULL, 0, false, false),
    (3, 1, 1, 'Expiration', NULL, NULL, 0, false, false),
    (4, 1, 1, 'Renewal of expired license', NULL, NULL, 0, false, false),
    (5, 1, 1, 'Unlicensed driver', '12500A', NULL, 1, false, false),
    (6, 1, 1, 'Driving under the influence', '23152', NULL, 2, true, false),
    (7, 1, 1, 'At-fault accident, bodily injury', NULL, 5, 1, false, true),
    (8, 1, 1, 'At-fault accident, property damage', NULL, 6, 1, false, true),
    (9, 1, 1, 'Speeding', '22350', NULL, 1, false, false)
    ON CONFLICT DO NOTHING;

-- An answer equal to ValidatesOn is refused when RequiresValidation is set.
CREATE TABLE IF NOT EXISTS Catalogs.UnderwritingQuestionList (
    UnderwritingQuestionListId integer PRIMARY KEY,
    ProgramId                  integer NOT NULL,
    ProgramVersionId           integer NOT NULL,
    QuestionNumber             integer NOT NULL,
    Question                   text NOT NULL,
    RequiresValidation         boolean NOT NULL DEFAULT false,
    ValidatesOn                boolean NOT NULL DEFAULT false,
    RequiresComment            boolean NOT NULL DEFAULT false
);
INSERT INTO Catalogs.UnderwritingQuestionList VALUES
    (1, 1, 1, 1, 'Is any vehicle used for ride sharing or deliveries?', true, true, false),
    (2, 1, 1, 2, 'Has any applicant had insurance cancelled in the last 3 years?', false, false, true)
    ON CONFLICT DO NOTHING;

-- The plans (number of payments, down payment in percent) that program payment plans point at.
CREATE TABLE IF NOT EXISTS Catalogs.PaymentPlanList (
    PaymentPlanListId integer PRIMARY KEY,
    Description       text NOT NULL,
    NumberOfPayments  integer NOT NULL,
    DownPayment       numeric NOT NULL,
    IsPaidInFull      boolean NOT NULL DEFAULT false,
    AllowAgencyBill   boolean NOT NULL DEFAULT false
);
INSERT INTO Catalogs.PaymentPlanList VALUES
    (1, 'Paid in full', 0, 100, true, false), (2, '20% down, 5 payments', 5, 20, false, false),
    (3, '25% down, 10 payments', 10, 25, false, false)
    ON CONFLICT DO NOTHING;

-- The plans a program version offers for a term; one default per program, version and term.
CREATE TABLE IF NOT EXISTS Portal.ProgramPaymentPlans (
    ProgramPaymentPlanListId integer GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    ProgramId           integer NOT NULL,
    ProgramVersionId    integer NOT NULL,
    Term                integer NOT NULL,
    PaymentPlanListId   integer NOT NULL,
    DiamondId           integer NOT NULL DEFAULT 0,
    Description         text,
    AllowLiability      boolean NOT NULL DEFAULT true,
    AllowPhysicalDamage boolean NOT NULL DEFAULT true,
    AllowNewBusiness    boolean NOT NULL DEFAULT true,
    AllowRealTimeRate   boolean NOT NULL DEFAULT true,
    AllowPayplanChange  boolean NOT NULL DEFAULT true,
    IsDefault           boolean NOT NULL DEFAULT false,
    IsEnabled           boolean NOT NULL DEFAULT true,
    DateAdded           timestamptz NOT NULL DEFAULT now(),
    LastModified        timestamptz NOT NULL DEFAULT now(),
    UNIQUE (ProgramId, ProgramVersionId, Term, PaymentPlanListId)
);
INSERT INTO Portal.ProgramPaymentPlans (ProgramId, ProgramVersionId, Term, PaymentPlanListId, Description, IsDefault) VALUES
    (1, 1, 6, 1, 'Paid in full', false), (1, 1, 6, 2, '20% down, 5 payments', true),
    (1, 1, 12, 1, 'Paid in full', false), (1, 1, 12, 3, '25% down, 10 payments', true)
    ON CONFLICT DO NOTHING;

CREATE TABLE IF NOT EXISTS Catalogs.WatchlistReasons (
    ReasonCodeId integer GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    Code         text NOT NULL UNIQUE,
    Description  text NOT NULL,
    DateAdded    timestamptz NOT NULL DEFAULT now(),
    LastModified timestamptz NOT NULL DEFAULT now(),
    IsDeleted    boolean NOT NULL DEFAULT false
);
INSERT INTO Catalogs.WatchlistReasons (Code, Description) VALUES
    ('FRAUD', 'Suspected fraud'), ('MISREP', 'Material misrepresentation'), ('CLAIMS', 'Excessive claims')
    ON CONFLICT DO NOTHING;

-- The procedures: every row of the program version (BodyTypes: version 0 means any version).
CREATE OR REPLACE FUNCTION Catalogs.GetLicenseStatuses(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.LicenseStatuses
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.LicenseStatuses c WHERE c.ProgramId = p_ProgramId AND c.ProgramVersionId = p_ProgramVersionId ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION Catalogs.GetLocationTypes(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.LocationTypes
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.LocationTypes c WHERE c.ProgramId = p_ProgramId AND c.ProgramVersionId = p_ProgramVersionId ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION Catalogs.GetRelationshipTypes(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.RelationshipTypes
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.RelationshipTypes c WHERE c.ProgramId = p_ProgramId AND c.ProgramVersionId = p_ProgramVersionId ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION Catalogs.GetMaritalStatuses(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.MaritalStatuses
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.MaritalStatuses c WHERE c.ProgramId = p_ProgramId AND c.ProgramVersionId = p_ProgramVersionId ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION Catalogs.GetAdditionalInterestTypes(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.AdditionalInterestTypes
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.AdditionalInterestTypes c WHERE c.ProgramId = p_ProgramId AND c.ProgramVersionId = p_ProgramVersionId ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION Catalogs.GetRestraintTypes(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.RestraintTypes
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.RestraintTypes c WHERE c.ProgramId = p_ProgramId AND c.ProgramVersionId = p_ProgramVersionId ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION Catalogs.GetPrimaryUseTypes(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.PrimaryUseTypes
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.PrimaryUseTypes c WHERE c.ProgramId = p_ProgramId AND c.ProgramVersionId = p_ProgramVersionId ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION Catalogs.GetPerformanceTypes(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.PerformanceTypes
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.PerformanceTypes c WHERE c.ProgramId = p_ProgramId AND c.ProgramVersionId = p_ProgramVersionId ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION Catalogs.GetBodyTypes(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.BodyTypes
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.BodyTypes c WHERE c.ProgramId = p_ProgramId AND p_ProgramVersionId IN (0, c.ProgramVersionId) ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION Catalogs.GetCoverageCodes(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.CoverageCodes
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.CoverageCodes c WHERE c.ProgramId = p_ProgramId AND c.ProgramVersionId = p_ProgramVersionId ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION Catalogs.GetCoverageLimits(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.CoverageLimits
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.CoverageLimits c WHERE c.ProgramId = p_ProgramId AND c.ProgramVersionId = p_ProgramVersionId ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION Catalogs.GetViolationList(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.ViolationList
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.ViolationList c WHERE c.ProgramId = p_ProgramId AND c.ProgramVersionId = p_ProgramVersionId ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION Catalogs.GetUnderwritingQuestionList(p_ProgramId integer, p_ProgramVersionId integer) RETURNS SETOF Catalogs.UnderwritingQuestionList
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.UnderwritingQuestionList c WHERE c.ProgramId = p_ProgramId AND c.ProgramVersionId = p_ProgramVersionId ORDER BY c.QuestionNumber $$;
CREATE OR REPLACE FUNCTION Catalogs.GetProgramVersions(p_ProgramId integer) RETURNS SETOF Catalogs.ProgramVersions
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.ProgramVersions c WHERE c.ProgramId = p_ProgramId ORDER BY c.EffectiveDate $$;
CREATE OR REPLACE FUNCTION Catalogs.GetPrograms() RETURNS SETOF Catalogs.Programs
LANGUAGE sql STABLE AS $$ SELECT * FROM Catalogs.Programs ORDER BY 1 $$;

-- The enabled plans of every term of the program version, with the plan list's terms.
-- AllowPayplanChnage is spelt like the maker's PaymentPlanListItem property it fills.
CREATE OR REPLACE FUNCTION Catalogs.GetPaymentPlans(p_ProgramId integer, p_ProgramVersionId integer)
RETURNS TABLE (ProgramPaymentPlanListId integer, PaymentPlanListId integer, ProgramId integer, ProgramVersionId integer,
    Term integer, IsDefault boolean, DiamondId integer, Description text, NumberOfPayments integer, DownPayment numeric,
    IsPaidInFull boolean, AllowAgencyBill boolean, AllowLiability boolean, AllowPhysicalDamage boolean,
    AllowNewBusiness boolean, AllowRealTimeRate boolean, AllowPayplanChnage boolean)
LANGUAGE sql STABLE AS $$
    SELECT p.ProgramPaymentPlanListId, p.PaymentPlanListId, p.ProgramId, p.ProgramVersionId, p.Term, p.IsDefault,
           p.DiamondId, coalesce(p.Description, l.Description), l.NumberOfPayments, l.DownPayment, l.IsPaidInFull,
           l.AllowAgencyBill, p.AllowLiability, p.AllowPhysicalDamage, p.AllowNewBusiness, p.AllowRealTimeRate,
           p.AllowPayplanChange
    FROM Portal.ProgramPaymentPlans p JOIN Catalogs.PaymentPlanList l ON l.PaymentPlanListId = p.PaymentPlanListId
    WHERE p.ProgramId = p_ProgramId AND p.ProgramVersionId = p_ProgramVersionId AND p.IsEnabled
    ORDER BY p.Term, p.ProgramPaymentPlanListId
$$;

-- Makes the term's plan that points at @PaymentPlanListId the only default of its program, version
-- and term; nothing changes when the term has no such plan.
CREATE OR REPLACE FUNCTION Portal.SetDefaultPaymentPlan(p_PaymentPlanListId integer, p_ProgramVersionId integer, p_Term integer, p_ProgramId integer)
RETURNS void LANGUAGE sql AS $$
    UPDATE Portal.ProgramPaymentPlans p
    SET IsDefault = (p.PaymentPlanListId = p_PaymentPlanListId), LastModified = now()
    WHERE p.ProgramId = p_ProgramId AND p.ProgramVersionId = p_ProgramVersionId AND p.Term = p_Term
      AND EXISTS (SELECT 1 FROM Portal.ProgramPaymentPlans x WHERE x.ProgramId = p_ProgramId
                  AND x.ProgramVersionId = p_ProgramVersionId AND x.Term = p_Term AND x.PaymentPlanListId = p_PaymentPlanListId)
$$;
