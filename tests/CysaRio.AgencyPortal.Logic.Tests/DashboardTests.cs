/*
 * Checks the producer and company dashboards over rows that AddQuote writes straight into SQL. The
 * dashboard persistence caches results in Redis and in memory under keys that include the period
 * and the day, so a result stays fixed until the next day. Each producer test uses a unique
 * producer code. The company figures span every agency, so those tests pick out their own
 * agencies, programs and zip codes, compare before and after, or use lower bounds. Some tests
 * clear cache keys or build fresh providers to control what is read from the database.
 */
using System.Text.Json;
using CysaRio.AgencyPortal.Logic.Helpers;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Processors;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using StackExchange.Redis;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class DashboardTests
{
    /// <summary>
    /// This connection does not allow admin commands.
    /// </summary>
    private static readonly Lazy<ConnectionMultiplexer> redis = new(() =>
        ConnectionMultiplexer.Connect(Environment.GetEnvironmentVariable("PORTAL_REDIS") ?? "127.0.0.1:6379"));

    /// <summary>
    /// Now is read once per test, so every quote a test adds shares one instant and the minute
    /// arithmetic below is exact.
    /// </summary>
    private readonly DateTimeOffset Now = DateTimeOffset.UtcNow;

    /// <summary>
    /// The memory tier is new for each test instance; Redis is shared by all runs.
    /// </summary>
    private readonly RedisCacheProvider cache = new(redis.Value, new MemoryCache(new MemoryCacheOptions()));

    private DashboardService Producer() => new(new DashboardPersistence(cache, new DashboardProvider(TestSettings.SqlConnection)),
        NullLogger<DashboardService>.Instance);

    private CompanyDashboardService Company() => new(new CompanyDashboardPersistence(cache, new CompanyDashboardProvider(TestSettings.SqlConnection)),
        NullLogger<CompanyDashboardService>.Instance);

    /// <summary>
    /// A request with no period given asks for month to date.
    /// </summary>
    private static ServiceRequest<DashboardRequest> For(string producer, string period = "MTD") => new(new DashboardRequest { ProducerCode = producer, PeriodType = period });

    private static readonly ServiceRequest<CompanyDashboardRequest> Mtd = new(new CompanyDashboardRequest { PeriodType = "MTD" });

    /// <summary>
    /// A quote saved as the library saves it (rated quote, one workflow step) with its dashboard facts.
    /// </summary>
    private static void AddQuote(string producer, DateTimeOffset started, bool completed = true, decimal rate = 1000, DateTimeOffset? bound = null,
        decimal? premium = null, string? coverage = null, DateTimeOffset? esig = null, int program = 3, string? zip = null, bool bridged = false)
    {
        // The unique RequestId ties the three rows together and also serves as the policy number.
        string id = TestSettings.Unique("dq");
        using var connection = new SqlConnection(TestSettings.SqlConnection);
        // The three inserts run as one batch sharing @p0: the rated quote, its single Rate
        // workflow step, and its dashboard facts. DateAdded and StartedAt both take the started
        // time.
        using var command = new SqlCommand(
            "INSERT INTO Portal.RatedQuotes (RequestId, QuoteText, FirstName, LastName, ProducerCode, ProgramId, RateReturned, DateAdded) VALUES (@p0, @p1, 'Ann', 'Lee', @p2, @p3, @p4, @p5);" +
            "INSERT INTO Portal.QuoteWorkflowSteps (RequestId, StepId, Status, StartedAt) VALUES (@p0, 'Rate', @p6, @p5);" +
            "INSERT INTO Dashboard.QuoteFacts (RequestId, ProgramName, VehicleDescription, PostalCode, City, StateCode, Latitude, Longitude, PolicyNumber, Carrier, CoverageType, Premium, EsigSentAt, BoundAt)" +
            " VALUES (@p0, 'Dash Auto', '2018 Ford F150', @p7, 'Fresno', 'CA', 36.737800, -119.787100, @p0, 'Acme', @p8, CAST(@p9 AS decimal(18, 2)), CAST(@p10 AS datetimeoffset), CAST(@p11 AS datetimeoffset))", connection);
        // values[i] binds to @pi, so the order here must match the placeholders. QuoteText is a
        // serialized Quote whose only set field is Bridged or NewBusiness.
        object?[] values = [id, JsonSerializer.Serialize(new Quote { QuoteTypeId = bridged ? QuoteType.Bridged : QuoteType.NewBusiness }), producer, program, rate, started,
            completed ? "Completed" : "Processing", zip, coverage, premium, esig, bound];
        for (int i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
        connection.Open();
        command.ExecuteNonQuery();
    }

    [Fact]
    public void ProducerKpiAndFunnelCountThePeriodAgainstThePriorOneAndStayCachedForTheDay()
    {
        string producer = TestSettings.Unique("dp");
        // priorStart is midnight UTC on the first day of the previous month, so this quote counts
        // in the prior period.
        var priorStart = new DateTimeOffset(Now.Year, Now.Month, 1, 0, 0, 0, TimeSpan.Zero).AddMonths(-1);
        AddQuote(producer, priorStart, bound: priorStart, premium: 1000);
        // In this month: 4 started, 3 completed (the last one is still Processing), 2 bound for
        // 1200 + 800 = 2000.
        AddQuote(producer, Now, bound: Now, premium: 1200);
        AddQuote(producer, Now, bound: Now, premium: 800);
        AddQuote(producer, Now, esig: Now);
        AddQuote(producer, Now, completed: false);

        var kpi = Producer().GetKpiSnapshot(For(producer)).ResponseData;
        // PremiumQuoted sums RateReturned: 4 quotes at the default 1000 gives 4000.
        Assert.Equal((4, 3, 2, 4000m, 2000m, DateTime.UtcNow.Date), (kpi.QuotesStarted, kpi.QuotesCompleted, kpi.PoliciesBound, kpi.PremiumQuoted, kpi.PremiumBound, kpi.SnapshotDate));
        // Against the prior month's 1 quote, 1 bind and 1000: started (4 − 1) / 1 = +300%, bound
        // +100%, quoted 4000 against 1000 = +300%, bound premium +100%. The bind rate falls from
        // 100% to 50%, which is −50 points.
        Assert.Equal((300m, 100m, 300m, 100m, -50m), (kpi.StartedDeltaPct, kpi.BoundDeltaPct, kpi.PremiumQDeltaPct, kpi.PremiumBDeltaPct, kpi.BindRateDeltaPts));
        // Only the e-signature quote has EsigSentAt; the bound quotes do not, so that step counts
        // 1.
        Assert.Equal([(1, "Started", 4), (2, "Completed", 3), (3, "E-signature sent", 1), (4, "Bound", 2)],
            Producer().GetFunnelSnapshot(For(producer)).ResponseData.Select(s => (s.StepOrder, s.StepName, s.StepCount)));

        AddQuote(producer, Now);
        // A provider with an empty memory cache still reports 4 after a fifth quote, because the
        // Redis entry from the first call lasts for the day.
        Assert.Equal(4, new DashboardService(new DashboardPersistence(new RedisCacheProvider(redis.Value, new MemoryCache(new MemoryCacheOptions())),
            new DashboardProvider(TestSettings.SqlConnection)), NullLogger<DashboardService>.Instance).GetKpiSnapshot(For(producer)).ResponseData.QuotesStarted);
        // The "day" period has its own cache key, so it is computed fresh and sees all 5.
        Assert.Equal(5, Producer().GetKpiSnapshot(For(producer, "day")).ResponseData.QuotesStarted);
        // An unrecognised period yields null data and an error message instead of throwing.
        var unknown = Producer().GetKpiSnapshot(For(producer, "daily"));
        Assert.Null(unknown.ResponseData);
        Assert.Contains("Unknown period type", unknown.GetFirstError());
    }

    [Fact]
    public void AveragePremiumAndCoverageMixAreOverThePoliciesBoundInThePeriod()
    {
        string producer = TestSettings.Unique("dp");
        // Bound quotes: 1200 + 600 + 300 = 2100 over 3, an average of 700. They started 30, 90 and
        // 60 minutes before binding, an average of 60. The fourth quote is unbound, so its 5000 is
        // left out.
        AddQuote(producer, Now.AddMinutes(-30), bound: Now, premium: 1200, coverage: "Full");
        AddQuote(producer, Now.AddMinutes(-90), bound: Now, premium: 600, coverage: "Full");
        AddQuote(producer, Now.AddMinutes(-60), bound: Now, premium: 300, coverage: "Liability");
        AddQuote(producer, Now.AddMinutes(-60), premium: 5000, coverage: "Full");

        var avg = Producer().GetAvgPremium(For(producer)).ResponseData;
        Assert.Equal((2100m, 3, 700m, 60m), (avg.PremiumBound, avg.PoliciesBound, avg.AvgPremiumBound, avg.AvgMinutesToBind));
        var mix = Producer().GetCoverageMix(For(producer)).ResponseData;
        // Full has 2 of 3 policies, 66.67%, with 1800; Liability has 1 of 3, 33.33%, with 300. The
        // rounded shares still add up to 100.
        Assert.Equal([("Full", 2, 1800m, 66.67m), ("Liability", 1, 300m, 33.33m)], mix.Select(c => (c.CoverageType, c.PolicyCount, c.PremiumTotal, c.PolicyPct)));
        Assert.Equal(100m, mix.Sum(c => c.PolicyPct));
    }

    [Fact]
    public void AbandonedQuoteAndPendingESignatureCarryTheirMinutes()
    {
        string producer = TestSettings.Unique("dp");
        // Only the 90-minute-old Processing quote counts as abandoned; the 10-minute-old one does
        // not, and the third quote is completed.
        AddQuote(producer, Now.AddMinutes(-90), completed: false, rate: 640);
        AddQuote(producer, Now.AddMinutes(-10), completed: false);
        AddQuote(producer, Now.AddMinutes(-90));
        // E-signature sent 45 minutes ago and no bind yet, so it is the one pending signature.
        AddQuote(producer, Now.AddMinutes(-90), esig: Now.AddMinutes(-45), premium: 900);

        var abandoned = Assert.Single(Producer().GetAbandonedQuotes(For(producer)).ResponseData);
        Assert.Equal(("Ann Lee", 640m, "2018 Ford F150", 90), (abandoned.ClientName, abandoned.EstimatedPremium, abandoned.VehicleDescription, abandoned.MinutesAbandoned));
        var pending = Assert.Single(Producer().GetPendingESignatures(For(producer)).ResponseData);
        Assert.Equal(("Ann Lee", 900m, "Acme", 45), (pending.ClientName, pending.AnnualPremium, pending.Carrier, pending.MinutesPending));
        // The pending quote was inserted after the abandoned one and is expected to have the
        // higher QuoteId.
        Assert.True(pending.QuoteId > abandoned.QuoteId);
    }

    [Fact]
    public void CompanyKpiProgramZipAndAgencyRowsWithTheirTrendsSpanAllAgencies()
    {
        var agencies = new PortalAgencyService(NullLogger<AgencyService>.Instance,
            new PortalAgencyPersistence(new NullCacheProvider(), new PortalAgencyProvider(TestSettings.SqlConnection)));
        var a = new InsuranceAgency { AgencyCode = TestSettings.Unique("da"), AgencyName = "Dash A", ContactEmail = "a@example.com", Status = 1 };
        var b = new InsuranceAgency { AgencyCode = TestSettings.Unique("da"), AgencyName = "Dash B", ContactEmail = "b@example.com", Status = 1 };
        // The expected rows have A with two offices and B with one, so each saved agency is
        // expected to start with one office before this extra office is added to A's first
        // franchise.
        new AddAgencyProcessor(agencies, a).Save();
        new AddAgencyProcessor(agencies, b).Save();
        new AddOfficeProcessor(agencies, new InsuranceOffice { FranchiseId = agencies.GetAgencyFranchises(new(a.AgencyId)).ResponseData[0].FranchiseId,
            OfficeCode = TestSettings.Unique("do"), OfficeName = "Second" }).Save();
        // A random program id and a unique zip keep the program and zip rows limited to these
        // quotes.
        int program = Random.Shared.Next(1_000_000, int.MaxValue);
        string zip = TestSettings.Unique("z");
        // A: 2 started, 2 bound, 1500. B: 2 started, 1 bound, 700. The last quote has no zip, so
        // the zip row counts 3 started and 2 bound.
        AddQuote(a.AgencyCode, Now, bound: Now, premium: 1000, program: program, zip: zip);
        AddQuote(a.AgencyCode, Now, bound: Now, premium: 500, program: program, zip: zip);
        AddQuote(b.AgencyCode, Now, program: program, zip: zip);
        AddQuote(b.AgencyCode, Now, bound: Now, premium: 700, program: program);
        // These month-to-date keys for today are cleared so the company queries see the quotes
        // just added. The format must match the keys the company persistence writes.
        foreach (string name in new[] { "KpiSnapshot", "FunnelSnapshot", "ProgramSnapshot", "ZipCodeSnapshot", "AgencyRows" })
            cache.ClearItem($"CompanyDashboardPersistence:GetCompany{name}(MTD,{DateTime.UtcNow:yyyyMMdd})");

        var rows = Company().GetAgencyRows(Mtd).ResponseData.Where(r => r.AgencyId == a.AgencyId || r.AgencyId == b.AgencyId);
        // Each trend has seven values; only the last, today's, is non-zero and equals that
        // agency's binds.
        Assert.Equal([("Dash A", 2, 2, 2, 1500m, new[] { 0, 0, 0, 0, 0, 0, 2 }), ("Dash B", 1, 2, 1, 700m, new[] { 0, 0, 0, 0, 0, 0, 1 })],
            rows.Select(r => (r.AgencyName, r.OfficeCount, r.QuotesStarted, r.PoliciesBound, r.PremiumBound, r.Trend.ToArray())));
        var programRow = Company().GetProgramSnapshot(Mtd).ResponseData.Single(p => p.ProgramId == program);
        // 3 binds of 4 started gives a bind rate of 75.
        Assert.Equal(("Dash Auto", 4, 3, 75m), (programRow.ProgramName, programRow.QuotesStarted, programRow.PoliciesBound, programRow.BindRate));
        var zipRow = Company().GetZipCodeSnapshot(Mtd).ResponseData.Single(z => z.PostalCode == zip);
        // Decimal equality ignores trailing zeros, so the stored 36.737800 equals 36.7378.
        Assert.Equal(("Fresno", "CA", 36.7378m, -119.7871m, 3, 2), (zipRow.City, zipRow.StateCode, zipRow.Latitude, zipRow.Longitude, zipRow.QuotesStarted, zipRow.PoliciesBound));
        var kpi = Company().GetKpiSnapshot(Mtd).ResponseData;
        // Quotes from other runs this month also count, so only lower bounds are checked here.
        Assert.True(kpi.QuotesStarted >= 4 && kpi.PoliciesBound >= 3 && kpi.PremiumBound >= 2200m);
        // The bind rate is binds × 100 / started, rounded to 2 places with midpoints away from
        // zero.
        Assert.Equal(Math.Round(kpi.PoliciesBound * 100m / kpi.QuotesStarted, 2, MidpointRounding.AwayFromZero), kpi.BindRate);
        Assert.Equal([1, 2, 3, 4], Company().GetFunnelSnapshot(Mtd).ResponseData.Select(s => s.StepOrder));
    }

    [Fact]
    public void LiveStripCountsTheBridgedQuotesAndBindsOfThisHour()
    {
        var none = new ServiceRequest<CompanyDashboardRequest>();
        // The strip counts every agency's quotes, so a reading taken first gives the baseline for
        // the increases.
        var before = Company().GetLiveStrip(none).ResponseData;
        AddQuote(TestSettings.Unique("dp"), Now, bridged: true);
        AddQuote(TestSettings.Unique("dp"), Now, bridged: true, bound: Now, premium: 500);
        // Two bridged quotes, one of them bound, plus an unbound new-business quote: bridged +2,
        // bound +1.
        AddQuote(TestSettings.Unique("dp"), Now);

        var after = Company().GetLiveStrip(none).ResponseData;
        Assert.Equal((before.BridgedThisHour + 2, before.BoundThisHour + 1), (after.BridgedThisHour, after.BoundThisHour));
        // The latest bind should be the one just added at Now, give or take a second.
        Assert.InRange(after.LastBindAt!.Value, Now.AddSeconds(-1), Now.AddSeconds(1));
    }
}
