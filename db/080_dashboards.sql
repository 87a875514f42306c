-- Dashboards: the thirteen [Dashboard] procedures that
-- Providers/DashboardProvider.cs (one producer code) and Providers/CompanyDashboardProvider.cs (all
-- agencies) call. Figures are computed on each call from the rows the library writes:
--   a quote is a RequestId of Portal.RatedQuotes (its latest row gives producer code, client name,
--   program and rate; its first row's Id is the QuoteId); it is started at its first row or workflow
--   step (Portal.QuoteWorkflowSteps), completed when it has steps and all are 'Completed', bridged
--   when its quote JSON has QuoteTypeId 2 (QuoteType.Bridged); producer codes belong to agencies
--   through Portal.InsuranceAgents, offices and franchises (db/030_agencies.sql);
-- and from Dashboard.QuoteFacts, the facts no library table holds (nothing in the library writes it).
-- @PeriodType (any case): DAY, WTD (week from Monday), MTD or YTD, from the start of the UTC day,
-- week, month or year; any other value raises an error. The prior period is as long, one day, week,
-- month or year earlier. Quote figures count the quotes started in the period, bind figures the
-- policies bound in it. Delta % = (now - prior) / prior x 100, NULL when prior is 0; bind rate =
-- bound / started x 100; its delta is in points. Percentages are rounded to 2 places.

CREATE TABLE IF NOT EXISTS Dashboard.QuoteFacts (
    RequestId          text PRIMARY KEY,
    ProgramName        text,
    VehicleDescription text,
    PostalCode         text,
    City               text,
    StateCode          text,
    Latitude           numeric(9,6),
    Longitude          numeric(9,6),
    PolicyNumber       text,
    Carrier            text,
    CoverageType       text,
    Premium            numeric,
    EsigSentAt         timestamptz,
    EsigCompletedAt    timestamptz,
    BoundAt            timestamptz
);

-- The quote type in a rated quote's JSON; NULL when the text is not such JSON.
CREATE OR REPLACE FUNCTION Dashboard.QuoteTypeOf(p_QuoteText text) RETURNS integer
LANGUAGE plpgsql IMMUTABLE AS $$
BEGIN
    RETURN (p_QuoteText::jsonb ->> 'QuoteTypeId')::integer;
EXCEPTION WHEN others THEN
    RETURN NULL;
END $$;

DROP VIEW IF EXISTS Dashboard.Quotes;
CREATE VIEW Dashboard.Quotes AS
    SELECT q.FirstId AS QuoteId, q.RequestId, q.ProducerCode, q.ProgramId, q.RateReturned,
           trim(concat_ws(' ', q.FirstName, q.LastName)) AS ClientName,
           coalesce(Dashboard.QuoteTypeOf(q.QuoteText) = 2, false) AS IsBridged,
           least(q.FirstAt, s.FirstAt) AS StartedAt, greatest(q.LastAt, s.LastAt) AS LastActivityAt,
           coalesce(s.IsCompleted, false) AS IsCompleted,
           f.ProgramName, f.VehicleDescription, f.PostalCode, f.City, f.StateCode, f.Latitude, f.Longitude,
           f.PolicyNumber, f.Carrier, f.CoverageType, f.Premium, f.EsigSentAt, f.EsigCompletedAt, f.BoundAt
    FROM (SELECT DISTINCT ON (r.RequestId) r.*, min(r.Id) OVER w AS FirstId,
                 min(r.DateAdded) OVER w AS FirstAt, max(r.DateAdded) OVER w AS LastAt
          FROM Portal.RatedQuotes r WINDOW w AS (PARTITION BY r.RequestId)
          ORDER BY r.RequestId, r.Id DESC) q
    LEFT JOIN (SELECT w.RequestId, min(w.StartedAt) AS FirstAt, max(greatest(w.StartedAt, w.CompletedAt)) AS LastAt,
                      bool_and(w.Status = 'Completed') AS IsCompleted
               FROM Portal.QuoteWorkflowSteps w GROUP BY w.RequestId) s ON s.RequestId = q.RequestId
    LEFT JOIN Dashboard.QuoteFacts f ON f.RequestId = q.RequestId;

-- The agency of each producer code (lower case).
DROP VIEW IF EXISTS Dashboard.ProducerAgencies;
CREATE VIEW Dashboard.ProducerAgencies AS
    SELECT DISTINCT lower(a.ProducerCode) AS ProducerKey, f.AgencyId
    FROM Portal.InsuranceAgents a
    JOIN Portal.InsuranceOffices o ON o.OfficeId = a.OfficeId
    JOIN Portal.InsuranceFranchises f ON f.FranchiseId = o.FranchiseId
    WHERE NOT a.IsDeleted AND a.ProducerCode IS NOT NULL;

-- Start of the period, and the prior period's window.
CREATE OR REPLACE FUNCTION Dashboard.Period(p_PeriodType text)
RETURNS TABLE (FromAt timestamptz, PriorFromAt timestamptz, PriorToAt timestamptz)
LANGUAGE plpgsql STABLE AS $$
DECLARE
    unit text := CASE upper(p_PeriodType) WHEN 'DAY' THEN 'day' WHEN 'WTD' THEN 'week' WHEN 'MTD' THEN 'month' WHEN 'YTD' THEN 'year' END;
BEGIN
    IF unit IS NULL THEN
        RAISE EXCEPTION 'Unknown period type "%": use DAY, WTD, MTD or YTD', p_PeriodType;
    END IF;
    FromAt := date_trunc(unit, now(), 'UTC');
    PriorFromAt := FromAt - ('1 ' || unit)::interval;
    PriorToAt := now() - ('1 ' || unit)::interval;
    RETURN NEXT;
END $$;

CREATE OR REPLACE FUNCTION Dashboard.DeltaPct(p_Now numeric, p_Prior numeric) RETURNS numeric
LANGUAGE sql IMMUTABLE AS $$ SELECT round((p_Now - p_Prior) * 100 / nullif(p_Prior, 0), 2) $$;

CREATE OR REPLACE FUNCTION Dashboard.BindRate(p_Bound integer, p_Started integer) RETURNS numeric
LANGUAGE sql IMMUTABLE AS $$ SELECT round(p_Bound * 100.0 / nullif(p_Started, 0), 2) $$;

-- Figures of one producer (all when NULL) in [p_From, p_To).
CREATE OR REPLACE FUNCTION Dashboard.Figures(p_ProducerCode text, p_From timestamptz, p_To timestamptz)
RETURNS TABLE (Started integer, Completed integer, Bound integer, PremiumQuoted numeric, PremiumBound numeric)
LANGUAGE sql STABLE AS $$
    SELECT count(*) FILTER (WHERE q.StartedAt >= p_From AND q.StartedAt < p_To)::integer,
           count(*) FILTER (WHERE q.StartedAt >= p_From AND q.StartedAt < p_To AND q.IsCompleted)::integer,
           count(*) FILTER (WHERE q.BoundAt >= p_From AND q.BoundAt < p_To)::integer,
           coalesce(sum(q.RateReturned) FILTER (WHERE q.StartedAt >= p_From AND q.StartedAt < p_To), 0),
           coalesce(sum(q.Premium) FILTER (WHERE q.BoundAt >= p_From AND q.BoundAt < p_To), 0)
    FROM Dashboard.Quotes q
    WHERE p_ProducerCode IS NULL OR lower(q.ProducerCode) = lower(p_ProducerCode)
$$;

-- Of the quotes of one producer (all when NULL) started in the period, those that reached each step.
CREATE OR REPLACE FUNCTION Dashboard.Funnel(p_ProducerCode text, p_PeriodType text)
RETURNS TABLE (StepOrder integer, StepName text, StepCount integer)
LANGUAGE sql STABLE AS $$
    SELECT s.StepOrder, s.StepName, count(*) FILTER (WHERE s.Reached)::integer AS StepCount
    FROM Dashboard.Period(p_PeriodType) p
    JOIN Dashboard.Quotes q ON q.StartedAt >= p.FromAt
    CROSS JOIN LATERAL (VALUES (1, 'Started', true), (2, 'Completed', q.IsCompleted),
        (3, 'E-signature sent', q.EsigSentAt IS NOT NULL), (4, 'Bound', q.BoundAt IS NOT NULL)) s (StepOrder, StepName, Reached)
    WHERE p_ProducerCode IS NULL OR lower(q.ProducerCode) = lower(p_ProducerCode)
    GROUP BY s.StepOrder, s.StepName
    ORDER BY s.StepOrder
$$;

-- ---- Producer dashboard ----

CREATE OR REPLACE FUNCTION Dashboard.GetKpiSnapshot(p_ProducerCode text, p_PeriodType text)
RETURNS TABLE (QuotesStarted integer, QuotesCompleted integer, PoliciesBound integer, PremiumQuoted numeric,
    PremiumBound numeric, StartedDeltaPct numeric, BoundDeltaPct numeric, PremiumQDeltaPct numeric,
    PremiumBDeltaPct numeric, BindRateDeltaPts numeric, SnapshotDate date)
LANGUAGE sql STABLE AS $$
    SELECT c.Started AS QuotesStarted, c.Completed AS QuotesCompleted, c.Bound AS PoliciesBound,
           c.PremiumQuoted, c.PremiumBound,
           Dashboard.DeltaPct(c.Started, b.Started) AS StartedDeltaPct, Dashboard.DeltaPct(c.Bound, b.Bound) AS BoundDeltaPct,
           Dashboard.DeltaPct(c.PremiumQuoted, b.PremiumQuoted) AS PremiumQDeltaPct,
           Dashboard.DeltaPct(c.PremiumBound, b.PremiumBound) AS PremiumBDeltaPct,
           Dashboard.BindRate(c.Bound, c.Started) - Dashboard.BindRate(b.Bound, b.Started) AS BindRateDeltaPts,
           (now() AT TIME ZONE 'UTC')::date AS SnapshotDate
    FROM Dashboard.Period(p_PeriodType) p,
         Dashboard.Figures(coalesce(p_ProducerCode, ''), p.FromAt, 'infinity') c,
         Dashboard.Figures(coalesce(p_ProducerCode, ''), p.PriorFromAt, p.PriorToAt) b
$$;

CREATE OR REPLACE FUNCTION Dashboard.GetFunnelSnapshot(p_ProducerCode text, p_PeriodType text)
RETURNS TABLE (StepOrder integer, StepName text, StepCount integer)
LANGUAGE sql STABLE AS $$
    SELECT f.StepOrder, f.StepName, f.StepCount FROM Dashboard.Funnel(coalesce(p_ProducerCode, ''), p_PeriodType) f
$$;

-- Over the policies bound in the period; the minutes run from the quote's start to the bind.
CREATE OR REPLACE FUNCTION Dashboard.GetAveragePremiumSnapshot(p_ProducerCode text, p_PeriodType text)
RETURNS TABLE (PremiumBound numeric, PoliciesBound integer, AvgPremiumBound numeric, AvgMinutesToBind numeric, SnapshotDate date)
LANGUAGE sql STABLE AS $$
    SELECT coalesce(sum(q.Premium), 0) AS PremiumBound, count(q.RequestId)::integer AS PoliciesBound,
           coalesce(round(avg(q.Premium), 2), 0) AS AvgPremiumBound,
           round(avg(extract(epoch FROM q.BoundAt - q.StartedAt) / 60), 1) AS AvgMinutesToBind,
           (now() AT TIME ZONE 'UTC')::date AS SnapshotDate
    FROM Dashboard.Period(p_PeriodType) p
    LEFT JOIN Dashboard.Quotes q ON q.BoundAt >= p.FromAt AND lower(q.ProducerCode) = lower(p_ProducerCode)
$$;

CREATE OR REPLACE FUNCTION Dashboard.GetCoverageMixSnapshot(p_ProducerCode text, p_PeriodType text)
RETURNS TABLE (CoverageType text, PolicyCount integer, PremiumTotal numeric, PolicyPct numeric)
LANGUAGE sql STABLE AS $$
    SELECT q.CoverageType, count(*)::integer AS PolicyCount, coalesce(sum(q.Premium), 0) AS PremiumTotal,
           round(count(*) * 100.0 / sum(count(*)) OVER (), 2) AS PolicyPct
    FROM Dashboard.Period(p_PeriodType) p
    JOIN Dashboard.Quotes q ON q.BoundAt >= p.FromAt
    WHERE lower(q.ProducerCode) = lower(p_ProducerCode)
    GROUP BY q.CoverageType
    ORDER BY count(*) DESC, q.CoverageType
$$;

-- Quotes neither completed, sent for e-signature nor bound, idle for 30 minutes to 30 days; newest first.
CREATE OR REPLACE FUNCTION Dashboard.GetAbandonedQuotes(p_ProducerCode text)
RETURNS TABLE (QuoteId integer, ClientName text, EstimatedPremium numeric, VehicleDescription text,
    AbandonedAt timestamptz, MinutesAbandoned integer, LastRefreshed timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT q.QuoteId, q.ClientName, nullif(q.RateReturned, 0) AS EstimatedPremium, q.VehicleDescription,
           q.LastActivityAt AS AbandonedAt, floor(extract(epoch FROM now() - q.LastActivityAt) / 60)::integer AS MinutesAbandoned,
           now() AS LastRefreshed
    FROM Dashboard.Quotes q
    WHERE lower(q.ProducerCode) = lower(p_ProducerCode) AND NOT q.IsCompleted AND q.EsigSentAt IS NULL AND q.BoundAt IS NULL
      AND q.LastActivityAt BETWEEN now() - interval '30 days' AND now() - interval '30 minutes'
    ORDER BY q.LastActivityAt DESC
$$;

-- E-signatures sent and not completed; oldest first.
CREATE OR REPLACE FUNCTION Dashboard.GetPendingESignatures(p_ProducerCode text)
RETURNS TABLE (QuoteId integer, PolicyNumber text, ClientName text, AnnualPremium numeric, Carrier text,
    VehicleDescription text, EsigSentAt timestamptz, MinutesPending integer, LastRefreshed timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT q.QuoteId, q.PolicyNumber, q.ClientName, q.Premium AS AnnualPremium, q.Carrier, q.VehicleDescription,
           q.EsigSentAt, floor(extract(epoch FROM now() - q.EsigSentAt) / 60)::integer AS MinutesPending,
           now() AS LastRefreshed
    FROM Dashboard.Quotes q
    WHERE lower(q.ProducerCode) = lower(p_ProducerCode) AND q.EsigSentAt IS NOT NULL AND q.EsigCompletedAt IS NULL
    ORDER BY q.EsigSentAt
$$;

-- ---- Company dashboard ----

CREATE OR REPLACE FUNCTION Dashboard.GetCompanyKpiSnapshot(p_PeriodType text)
RETURNS TABLE (QuotesStarted integer, PoliciesBound integer, PremiumBound numeric, BindRate numeric,
    StartedDeltaPct numeric, BoundDeltaPct numeric, PremiumBDeltaPct numeric, BindRateDeltaPts numeric, SnapshotDate date)
LANGUAGE sql STABLE AS $$
    SELECT c.Started AS QuotesStarted, c.Bound AS PoliciesBound, c.PremiumBound,
           coalesce(Dashboard.BindRate(c.Bound, c.Started), 0) AS BindRate,
           Dashboard.DeltaPct(c.Started, b.Started) AS StartedDeltaPct, Dashboard.DeltaPct(c.Bound, b.Bound) AS BoundDeltaPct,
           Dashboard.DeltaPct(c.PremiumBound, b.PremiumBound) AS PremiumBDeltaPct,
           Dashboard.BindRate(c.Bound, c.Started) - Dashboard.BindRate(b.Bound, b.Started) AS BindRateDeltaPts,
           (now() AT TIME ZONE 'UTC')::date AS SnapshotDate
    FROM Dashboard.Period(p_PeriodType) p,
         Dashboard.Figures(NULL, p.FromAt, 'infinity') c,
         Dashboard.Figures(NULL, p.PriorFromAt, p.PriorToAt) b
$$;

CREATE OR REPLACE FUNCTION Dashboard.GetCompanyFunnelSnapshot(p_PeriodType text)
RETURNS TABLE (StepOrder integer, StepName text, StepCount integer)
LANGUAGE sql STABLE AS $$
    SELECT f.StepOrder, f.StepName, f.StepCount FROM Dashboard.Funnel(NULL, p_PeriodType) f
$$;

-- Programs with quotes started or policies bound in the period; the name is the quotes' ProgramName.
CREATE OR REPLACE FUNCTION Dashboard.GetCompanyProgramSnapshot(p_PeriodType text)
RETURNS TABLE (ProgramId integer, ProgramName text, QuotesStarted integer, PoliciesBound integer, BindRate numeric)
LANGUAGE sql STABLE AS $$
    SELECT x.ProgramId, x.ProgramName, x.Started AS QuotesStarted, x.Bound AS PoliciesBound,
           coalesce(Dashboard.BindRate(x.Bound, x.Started), 0) AS BindRate
    FROM (SELECT q.ProgramId, max(q.ProgramName) AS ProgramName,
                 count(*) FILTER (WHERE q.StartedAt >= p.FromAt)::integer AS Started,
                 count(*) FILTER (WHERE q.BoundAt >= p.FromAt)::integer AS Bound
          FROM Dashboard.Period(p_PeriodType) p
          JOIN Dashboard.Quotes q ON q.StartedAt >= p.FromAt OR q.BoundAt >= p.FromAt
          GROUP BY q.ProgramId) x
    ORDER BY x.Started DESC, x.ProgramId
$$;

CREATE OR REPLACE FUNCTION Dashboard.GetCompanyZipCodeSnapshot(p_PeriodType text)
RETURNS TABLE (PostalCode text, City text, StateCode text, Latitude numeric, Longitude numeric,
    QuotesStarted integer, PoliciesBound integer)
LANGUAGE sql STABLE AS $$
    SELECT q.PostalCode, max(q.City) AS City, max(q.StateCode) AS StateCode,
           max(q.Latitude) AS Latitude, max(q.Longitude) AS Longitude,
           count(*) FILTER (WHERE q.StartedAt >= p.FromAt)::integer AS QuotesStarted,
           count(*) FILTER (WHERE q.BoundAt >= p.FromAt)::integer AS PoliciesBound
    FROM Dashboard.Period(p_PeriodType) p
    JOIN Dashboard.Quotes q ON q.StartedAt >= p.FromAt OR q.BoundAt >= p.FromAt
    WHERE q.PostalCode IS NOT NULL
    GROUP BY q.PostalCode
    ORDER BY count(*) FILTER (WHERE q.StartedAt >= p.FromAt) DESC, q.PostalCode
$$;

-- Agencies with quotes started or policies bound in the period; OfficeCount counts their offices.
CREATE OR REPLACE FUNCTION Dashboard.GetCompanyAgencySnapshot(p_PeriodType text)
RETURNS TABLE (AgencyId integer, AgencyName text, OfficeCount integer, QuotesStarted integer,
    PoliciesBound integer, PremiumBound numeric)
LANGUAGE sql STABLE AS $$
    SELECT a.AgencyId, a.AgencyName,
           (SELECT count(*) FROM Portal.InsuranceOffices o JOIN Portal.InsuranceFranchises f ON f.FranchiseId = o.FranchiseId
            WHERE f.AgencyId = a.AgencyId AND NOT o.IsDeleted AND NOT f.IsDeleted)::integer AS OfficeCount,
           x.Started AS QuotesStarted, x.Bound AS PoliciesBound, x.PremiumBound
    FROM (SELECT pa.AgencyId, count(*) FILTER (WHERE q.StartedAt >= p.FromAt)::integer AS Started,
                 count(*) FILTER (WHERE q.BoundAt >= p.FromAt)::integer AS Bound,
                 coalesce(sum(q.Premium) FILTER (WHERE q.BoundAt >= p.FromAt), 0) AS PremiumBound
          FROM Dashboard.Period(p_PeriodType) p
          JOIN Dashboard.Quotes q ON q.StartedAt >= p.FromAt OR q.BoundAt >= p.FromAt
          JOIN Dashboard.ProducerAgencies pa ON pa.ProducerKey = lower(q.ProducerCode)
          GROUP BY pa.AgencyId) x
    JOIN Portal.InsuranceAgencies a ON a.AgencyId = x.AgencyId AND NOT a.IsDeleted
    ORDER BY a.AgencyName, a.AgencyId
$$;

-- Policies bound per UTC day over the last 7 days, oldest first, zeros included, for every agency
-- with quotes.
CREATE OR REPLACE FUNCTION Dashboard.GetCompanyAllAgencyTrends()
RETURNS TABLE (AgencyId integer, BoundCount integer)
LANGUAGE sql STABLE AS $$
    WITH binds AS (SELECT pa.AgencyId, (q.BoundAt AT TIME ZONE 'UTC')::date AS Day
                   FROM Dashboard.Quotes q JOIN Dashboard.ProducerAgencies pa ON pa.ProducerKey = lower(q.ProducerCode))
    SELECT a.AgencyId, count(b.Day)::integer AS BoundCount
    FROM (SELECT DISTINCT binds.AgencyId FROM binds) a
    CROSS JOIN generate_series(6, 0, -1) n
    LEFT JOIN binds b ON b.AgencyId = a.AgencyId AND b.Day = (now() AT TIME ZONE 'UTC')::date - n
    GROUP BY a.AgencyId, n
    ORDER BY a.AgencyId, n DESC
$$;

-- This UTC clock hour against the hourly average of the 24 hours before it; bridged quotes count at their start.
CREATE OR REPLACE FUNCTION Dashboard.GetCompanyLiveStrip()
RETURNS TABLE (BridgedThisHour integer, BoundThisHour integer, BridgedHourlyAvg integer, BoundHourlyAvg integer,
    LastBindAt timestamptz, RefreshedAt timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT count(*) FILTER (WHERE q.IsBridged AND q.StartedAt >= h.At)::integer AS BridgedThisHour,
           count(*) FILTER (WHERE q.BoundAt >= h.At)::integer AS BoundThisHour,
           round(count(*) FILTER (WHERE q.IsBridged AND q.StartedAt >= h.At - interval '24 hours' AND q.StartedAt < h.At) / 24.0)::integer AS BridgedHourlyAvg,
           round(count(*) FILTER (WHERE q.BoundAt >= h.At - interval '24 hours' AND q.BoundAt < h.At) / 24.0)::integer AS BoundHourlyAvg,
           max(q.BoundAt) AS LastBindAt, now() AS RefreshedAt
    FROM (SELECT date_trunc('hour', now(), 'UTC') AS At) h
    LEFT JOIN Dashboard.Quotes q ON true
$$;
