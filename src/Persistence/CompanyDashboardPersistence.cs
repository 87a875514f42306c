/*
 * Turns the company dashboard's DataTable results from CompanyDashboardProvider into entity
 * objects, and caches every result except the live strip. Each cached getter builds a key from its
 * own name, the period type and the current UTC date. If FromCache finds a value under that key,
 * the getter returns it; otherwise it calls the provider, maps the rows with the matching private
 * Build method and stores the result with ToCache. A null or empty table yields null or an empty
 * list and is not cached, so the next call queries the provider again. GetAgencyRows also attaches
 * per-agency trend series taken from a second provider query.
 */
using System.Data;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;

namespace CysaRio.AgencyPortal.Logic.Persistence;

public class CompanyDashboardPersistence : AbstractPersistence
{
    /// <summary>
    /// Source of every DataTable mapped in this class; this class only adds caching and
    /// row-to-entity mapping on top of it.
    /// </summary>
    private readonly CompanyDashboardProvider provider;

    public CompanyDashboardPersistence(ICacheProvider cache, CompanyDashboardProvider provider)
        : base(cache)
    {
        this.provider = provider;
    }

    protected override string CacheRegion => "CompanyDashboardPersistence";

    /// <summary>
    /// Maps one KPI row. Each property is assigned only when IsNullOrMissing is false for its
    /// column, so an absent or null column leaves that property as the constructor set it. The
    /// other Build methods follow the same pattern.
    /// </summary>
    private CompanyKpiSnapshot BuildKpiSnapshot(DataRow row)
    {
        CompanyKpiSnapshot kpi = new();

        if (!row.IsNullOrMissing("QuotesStarted"))     kpi.QuotesStarted = row.Field<int>("QuotesStarted");
        if (!row.IsNullOrMissing("PoliciesBound"))     kpi.PoliciesBound = row.Field<int>("PoliciesBound");
        if (!row.IsNullOrMissing("PremiumBound"))      kpi.PremiumBound  = row.Field<decimal>("PremiumBound");
        if (!row.IsNullOrMissing("BindRate"))          kpi.BindRate      = row.Field<decimal>("BindRate");
        // The delta columns are read as nullable decimals, while the totals above are read as
        // non-nullable int and decimal.
        if (!row.IsNullOrMissing("StartedDeltaPct"))   kpi.StartedDeltaPct   = row.Field<decimal?>("StartedDeltaPct");
        if (!row.IsNullOrMissing("BoundDeltaPct"))     kpi.BoundDeltaPct     = row.Field<decimal?>("BoundDeltaPct");
        if (!row.IsNullOrMissing("PremiumBDeltaPct"))  kpi.PremiumBDeltaPct  = row.Field<decimal?>("PremiumBDeltaPct");
        if (!row.IsNullOrMissing("BindRateDeltaPts"))  kpi.BindRateDeltaPts  = row.Field<decimal?>("BindRateDeltaPts");
        if (!row.IsNullOrMissing("SnapshotDate"))      kpi.SnapshotDate      = row.Field<DateTime>("SnapshotDate");

        return kpi;
    }

    private CompanyFunnelStep BuildFunnelStep(DataRow row)
    {
        CompanyFunnelStep step = new();

        if (!row.IsNullOrMissing("StepOrder")) step.StepOrder = row.Field<int>("StepOrder");
        // A null string from Field is replaced with an empty string, so an assigned StepName is
        // never null.
        if (!row.IsNullOrMissing("StepName"))  step.StepName  = row.Field<string>("StepName") ?? string.Empty;
        if (!row.IsNullOrMissing("StepCount")) step.StepCount = row.Field<int>("StepCount");

        return step;
    }

    private CompanyProgramRow BuildProgramRow(DataRow row)
    {
        CompanyProgramRow item = new();

        if (!row.IsNullOrMissing("ProgramId"))      item.ProgramId      = row.Field<int>("ProgramId");
        if (!row.IsNullOrMissing("ProgramName"))    item.ProgramName    = row.Field<string>("ProgramName") ?? string.Empty;
        if (!row.IsNullOrMissing("QuotesStarted"))  item.QuotesStarted  = row.Field<int>("QuotesStarted");
        if (!row.IsNullOrMissing("PoliciesBound"))  item.PoliciesBound  = row.Field<int>("PoliciesBound");
        if (!row.IsNullOrMissing("BindRate"))       item.BindRate       = row.Field<decimal>("BindRate");

        return item;
    }

    private CompanyZipCodeRow BuildZipCodeRow(DataRow row)
    {
        CompanyZipCodeRow item = new();

        if (!row.IsNullOrMissing("PostalCode"))    item.PostalCode    = row.Field<string>("PostalCode") ?? string.Empty;
        // Unlike PostalCode, City and StateCode are stored without the empty-string fallback and
        // may stay null.
        if (!row.IsNullOrMissing("City"))          item.City          = row.Field<string>("City");
        if (!row.IsNullOrMissing("StateCode"))     item.StateCode     = row.Field<string>("StateCode");
        if (!row.IsNullOrMissing("Latitude"))      item.Latitude      = row.Field<decimal?>("Latitude");
        if (!row.IsNullOrMissing("Longitude"))     item.Longitude     = row.Field<decimal?>("Longitude");
        if (!row.IsNullOrMissing("QuotesStarted")) item.QuotesStarted = row.Field<int>("QuotesStarted");
        if (!row.IsNullOrMissing("PoliciesBound")) item.PoliciesBound = row.Field<int>("PoliciesBound");

        return item;
    }

    private CompanyAgencyRow BuildAgencyRow(DataRow row)
    {
        CompanyAgencyRow item = new();

        if (!row.IsNullOrMissing("AgencyId"))      item.AgencyId      = row.Field<int>("AgencyId");
        if (!row.IsNullOrMissing("AgencyName"))    item.AgencyName    = row.Field<string>("AgencyName") ?? string.Empty;
        if (!row.IsNullOrMissing("OfficeCount"))   item.OfficeCount   = row.Field<int>("OfficeCount");
        if (!row.IsNullOrMissing("QuotesStarted")) item.QuotesStarted = row.Field<int>("QuotesStarted");
        if (!row.IsNullOrMissing("PoliciesBound")) item.PoliciesBound = row.Field<int>("PoliciesBound");
        if (!row.IsNullOrMissing("PremiumBound"))  item.PremiumBound  = row.Field<decimal>("PremiumBound");

        return item;
    }

    private CompanyLiveStrip BuildLiveStrip(DataRow row)
    {
        CompanyLiveStrip strip = new();

        if (!row.IsNullOrMissing("BridgedThisHour"))  strip.BridgedThisHour  = row.Field<int>("BridgedThisHour");
        if (!row.IsNullOrMissing("BoundThisHour"))    strip.BoundThisHour    = row.Field<int>("BoundThisHour");
        if (!row.IsNullOrMissing("BridgedHourlyAvg")) strip.BridgedHourlyAvg = row.Field<int>("BridgedHourlyAvg");
        if (!row.IsNullOrMissing("BoundHourlyAvg"))   strip.BoundHourlyAvg   = row.Field<int>("BoundHourlyAvg");
        // LastBindAt is read as a nullable DateTimeOffset, but RefreshedAt is non-nullable.
        if (!row.IsNullOrMissing("LastBindAt"))        strip.LastBindAt       = row.Field<DateTimeOffset?>("LastBindAt");
        if (!row.IsNullOrMissing("RefreshedAt"))       strip.RefreshedAt      = row.Field<DateTimeOffset>("RefreshedAt");

        return strip;
    }

    public CompanyKpiSnapshot? GetKpiSnapshot(string periodType)
    {
        // The UTC date in the key ties each cache entry to one period type on one UTC day. After
        // UTC midnight the key changes, so the next call reaches the provider. The other cached
        // getters build their keys the same way.
        string cacheKey = $"GetCompanyKpiSnapshot({periodType},{DateTime.UtcNow:yyyyMMdd})";

        if (FromCache<CompanyKpiSnapshot>(cacheKey) is { } cached)
            return cached;

        DataTable? table = provider.GetKpiSnapshot(periodType);

        // A null or row-less table returns null before ToCache runs, so nothing is stored and the
        // next call queries again.
        if (table.IsNullOrEmpty()) return null;

        // Only the first row is used; any further rows are ignored.
        CompanyKpiSnapshot? result = BuildKpiSnapshot(table!.Rows[0]);
        ToCache(cacheKey, result);
        return result;
    }

    public List<CompanyFunnelStep> GetFunnelSnapshot(string periodType)
    {
        string cacheKey = $"GetCompanyFunnelSnapshot({periodType},{DateTime.UtcNow:yyyyMMdd})";

        if (FromCache<List<CompanyFunnelStep>>(cacheKey) is { } cached)
            return cached;

        DataTable? table = provider.GetFunnelSnapshot(periodType);

        // An empty result comes back as a new empty list and is not cached.
        if (table.IsNullOrEmpty()) return new List<CompanyFunnelStep>();

        // Rows map one-to-one in table order, so the steps keep whatever order the provider
        // returns rather than being sorted by StepOrder.
        List<CompanyFunnelStep> result = table!.AsEnumerable().Select(BuildFunnelStep).ToList();
        ToCache(cacheKey, result);
        return result;
    }

    public List<CompanyProgramRow> GetProgramSnapshot(string periodType)
    {
        string cacheKey = $"GetCompanyProgramSnapshot({periodType},{DateTime.UtcNow:yyyyMMdd})";

        if (FromCache<List<CompanyProgramRow>>(cacheKey) is { } cached)
            return cached;

        DataTable? table = provider.GetProgramSnapshot(periodType);

        if (table.IsNullOrEmpty()) return new List<CompanyProgramRow>();

        List<CompanyProgramRow> result = table!.AsEnumerable().Select(BuildProgramRow).ToList();
        ToCache(cacheKey, result);
        return result;
    }

    public List<CompanyZipCodeRow> GetZipCodeSnapshot(string periodType)
    {
        string cacheKey = $"GetCompanyZipCodeSnapshot({periodType},{DateTime.UtcNow:yyyyMMdd})";

        if (FromCache<List<CompanyZipCodeRow>>(cacheKey) is { } cached)
            return cached;

        DataTable? table = provider.GetZipCodeSnapshot(periodType);

        if (table.IsNullOrEmpty()) return new List<CompanyZipCodeRow>();

        List<CompanyZipCodeRow> result = table!.AsEnumerable().Select(BuildZipCodeRow).ToList();
        ToCache(cacheKey, result);
        return result;
    }

    public List<CompanyAgencyRow> GetAgencyRows(string periodType)
    {
        string cacheKey = $"GetCompanyAgencyRows({periodType},{DateTime.UtcNow:yyyyMMdd})";

        if (FromCache<List<CompanyAgencyRow>>(cacheKey) is { } cached)
            return cached;

        DataTable? table = provider.GetAgencySnapshot(periodType);

        if (table.IsNullOrEmpty()) return new List<CompanyAgencyRow>();

        // The trend query runs only after the agency table is known to have rows, so an empty
        // agency result makes one provider call, not two.
        DataTable? trendTable = provider.GetAllAgencyTrends();

        // Groups trend rows by AgencyId and keeps table order within each group. For example, rows
        // (7,3), (7,5), (9,1) as AgencyId and BoundCount give 7 to [3,5] and 9 to [1]. A null or
        // empty trend table gives an empty map.
        Dictionary<int, List<int>> trendMap = trendTable.IsNullOrEmpty()
            ? new Dictionary<int, List<int>>()
            : trendTable!.AsEnumerable()
                .GroupBy(r => r.Field<int>("AgencyId"))
                .ToDictionary(g => g.Key, g => g.Select(r => r.Field<int>("BoundCount")).ToList());

        List<CompanyAgencyRow> result = table!.AsEnumerable().Select(row =>
        {
            CompanyAgencyRow r = BuildAgencyRow(row);
            // An agency with no trend rows keeps Trend as BuildAgencyRow left it. The list
            // assigned is the same object held in the map.
            if (trendMap.TryGetValue(r.AgencyId, out List<int>? trend))
                r.Trend = trend;
            return r;
        }).ToList();
        // The list is cached together with the trends already attached, so a cache hit returns
        // agency rows that include their trends.
        ToCache(cacheKey, result);
        return result;
    }

    public CompanyLiveStrip? GetLiveStrip()
    {
        // There is no cache lookup here; the live strip is read from the provider on every call.
        DataTable? table = provider.GetLiveStrip();

        // A null or empty table gives null, which callers must handle.
        if (table.IsNullOrEmpty()) return null;

        // Only the first row of the live-strip table is mapped; any further rows are ignored.
        return BuildLiveStrip(table!.Rows[0]);
    }
}
