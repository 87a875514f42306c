/*
 * Checks the audit service against the SQL database. Changes written through IAuditService are
 * read back two ways: through its own history queries, and through the paged audit-log search in
 * ReportsService. Each test instance draws a random user id and a unique entity type, so rows from
 * other runs never enter its counts. Policy is the object whose properties are compared. Search
 * builds four-row pages. The last test checks the client-IP extension on an HttpContext and needs
 * no database.
 */
using System.Net;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class AuditTests
{
    /// <summary>
    /// Both services are built on the same connection string because the report queries must read
    /// the rows the audit service wrote.
    /// </summary>
    private readonly IAuditService audit = new AuditService(NullLogger<AuditService>.Instance,
        new AuditPersistence(new AuditProvider(TestSettings.SqlConnection)));
    private readonly ReportsService reports = new ReportsService(NullLogger<ReportsService>.Instance,
        new ReportsPersistence(new ReportsProvider(TestSettings.SqlConnection)));
    /// <summary>
    /// xUnit creates a fresh instance for each test, so every test gets its own user id of at least
    /// 1,000,000. Negating it at the end of the second test gives an id that is expected to have no
    /// rows.
    /// </summary>
    private readonly int user = Random.Shared.Next(1_000_000, int.MaxValue);
    private readonly string type = TestSettings.Unique("Policy");

    /// <summary>
    /// Id, Password and Expires are never expected among the logged fields in the first test, where
    /// Expires stays null on both objects.
    /// </summary>
    private class Policy
    {
        public int Id { get; set; }
        public string Holder { get; set; }
        public decimal Premium { get; set; }
        public string Password { get; set; }
        public DateTime? Expires { get; set; }
    }

    /// <summary>
    /// EndDate is a minute ahead so rows written moments ago still fall inside the window; PageSize
    /// is fixed at 4.
    /// </summary>
    private PageAuditLogRequest Search(DateTimeOffset start, string name, string entityType, int page = 1) => new PageAuditLogRequest
    { StartDate = start, EndDate = DateTimeOffset.UtcNow.AddMinutes(1), ChangedByUserName = name, EntityType = entityType, PageNumber = page, PageSize = 4 };

    [Fact]
    public async Task ChangesCreationsAndDeletionsAreLoggedAndSearchedInTheReport()
    {
        string name = TestSettings.Unique("aud");
        var before = DateTimeOffset.Now.AddMinutes(-1);
        // Creating original logs Holder and Premium, and the update below changes both again. With
        // the deletion, that gives 2 + 2 + 2 = 6 rows.
        var original = new Policy { Id = 1, Holder = "Ann", Premium = 100m, Password = "a" };
        var modified = new Policy { Id = 2, Holder = "Bob", Premium = 120.5m, Password = "b" };
        await audit.LogChangeAsync(null, original, user, name, "10.0.0.1", type, 5);
        await audit.LogChangeAsync(original, modified, user, name, "10.0.0.1", type, 5);
        await audit.LogDeletionAsync(modified, user, name, "10.0.0.1", type, 5);

        // The name is searched upper-cased, so this expects user-name matching to ignore case: 6
        // rows, ceil(6 / 4) = 2 pages, and a full first page of 4.
        var page = reports.SearchAuditLog(new ServiceRequest<PageAuditLogRequest>(Search(before, name.ToUpper(), null))).ResponseData;
        Assert.Equal((6, 2, 4), (page.RecordCount, page.PageCount, page.List.Count));
        // Page 2 of the search by type holds the remaining 6 − 4 = 2 rows.
        var byType = reports.SearchAuditLog(new ServiceRequest<PageAuditLogRequest>(Search(before, null, type, 2))).ResponseData;
        Assert.Equal((6, 2), (byType.RecordCount, byType.List.Count));
        // A start a day in the future lies after EndDate, so nothing can match.
        Assert.Equal(0, reports.SearchAuditLog(new ServiceRequest<PageAuditLogRequest>(Search(DateTimeOffset.UtcNow.AddDays(1), name, null))).ResponseData.RecordCount);

        var rows = reports.SearchAuditLog(new ServiceRequest<PageAuditLogRequest>(Search(before, name, type))).ResponseData.List;
        // Page 1 of this search (4 rows) plus page 2 of the type search (2 rows) is meant to cover
        // all six entries.
        var all = rows.Concat(byType.List).ToList();
        Assert.Equal(["Created", "Deleted", "Updated"], all.Select(X => X.ChangeType).Distinct().Order());
        var premium = all.Single(X => X.ChangeType == "Updated" && X.FieldName == "Premium");
        // Decimal values are logged as text: 100m becomes "100" and 120.5m becomes "120.5".
        Assert.Equal(("100", "120.5", "10.0.0.1", user), (premium.OldValue, premium.NewValue, premium.IPAddress, premium.ChangedByUserId));
        // Both fields changed in a single LogChangeAsync call share one TransactionId.
        Assert.Single(all.Where(X => X.ChangeType == "Updated").Select(X => X.TransactionId).Distinct());
        Assert.DoesNotContain(all, X => X.FieldName is "Id" or "Password" or "Expires");

        Assert.Contains(type, reports.GetAuditLogEntityTypes().ResponseData);
        Assert.Contains(name, reports.GetDistinctUsers().ResponseData);
    }

    [Fact]
    public async Task HistoryQueriesFilterByEntityUserTypeDateAndTransaction()
    {
        var now = DateTimeOffset.UtcNow;
        // Every entry gets its own TransactionId, so the transaction lookups below can single out
        // one entry.
        AuditLogEntry Entry(int id, string name, DateTimeOffset at) => new AuditLogEntry
        { ChangedByUserId = user, ChangedByUserName = name, ChangedDateTime = at, EntityType = type, EntityId = id, FieldName = "Holder", ChangeType = "Updated", TransactionId = Guid.NewGuid() };
        var old = Entry(1, "first", now.AddMinutes(-2));
        // Dated a year ahead, this entry sorts first by recency and falls outside any range that
        // ends at now.
        var latest = Entry(2, "second", now.AddYears(1));
        await audit.LogAuditBatchAsync([old, latest]);

        // The type is passed lower-cased, so the entity-type match is expected to ignore case.
        Assert.Equal(1, Assert.Single(await audit.GetAuditHistoryAsync(type.ToLower(), 1)).EntityId);
        Assert.Equal(2, Assert.Single(await audit.GetTransactionHistoryAsync(latest.TransactionId.Value)).EntityId);
        // User activity comes newest first: the future entry 2, then entry 1.
        Assert.Equal([2, 1], (await audit.GetUserActivityAsync(user)).Select(X => X.EntityId));
        Assert.Equal(2, Assert.Single(await audit.GetUserActivityAsync(user, now.AddMinutes(-1))).EntityId);
        Assert.Equal(1, Assert.Single(await audit.GetChangesByEntityTypeAsync(type, to: now)).EntityId);
        // Other tests' rows may fall into this three-minute window, so only this test's type is
        // singled out.
        Assert.Equal(old.TransactionId, Assert.Single(await audit.GetAllChangesAsync(now.AddMinutes(-3), now), X => X.EntityType == type).TransactionId);
        Assert.Equal(latest.TransactionId, Assert.Single(await audit.GetRecentChangesAsync(1)).TransactionId);
        // The display name comes from the user's newest entry, "second" rather than "first".
        Assert.Equal("second", await audit.GetUserDisplayNameAsync(user));
        Assert.Null(await audit.GetUserDisplayNameAsync(-user));
    }

    [Fact]
    public async Task AnUnchangedObjectLogsNothingAndANullOriginalCountsEveryValue()
    {
        var policy = new Policy { Holder = "Ann", Premium = 1m, Expires = new DateTime(2030, 1, 2) };
        // The objects differ only in Id (0 against 9), so nothing is logged and entity 1 has no
        // history for this type.
        await audit.LogChangeAsync(policy, new Policy { Id = 9, Holder = "Ann", Premium = 1m, Expires = policy.Expires }, user, "u", null, type, 1);
        Assert.Empty(await audit.GetAuditHistoryAsync(type, 1));

        // DetectChanges only returns the differences and writes nothing; with a null original,
        // each listed field has a null OldValue.
        var created = audit.DetectChanges(null, policy);
        Assert.Equal(["Holder", "Premium", "Expires"], created.Select(X => X.FieldName));
        // The date is written in round-trip "O" form: 2030-01-02 with unspecified kind becomes
        // "2030-01-02T00:00:00.0000000".
        Assert.Equal(("2030-01-02T00:00:00.0000000", null), (created[2].NewValue, created[2].OldValue));
    }

    /// <summary>
    /// The forwarded header is used only when the remote address is loopback, and then only its
    /// first comma-separated entry. From any other remote address, or with no header, the remote
    /// address itself is returned.
    /// </summary>
    [Theory]
    [InlineData("127.0.0.1", "203.0.113.7, 10.0.0.2", "203.0.113.7")]
    [InlineData("192.0.2.1", "203.0.113.7", "192.0.2.1")]
    [InlineData("192.0.2.1", null, "192.0.2.1")]
    public void TheClientIpIsTheFirstForwardedEntryFromALocalProxyElseTheRemoteAddress(string remote, string forwardedFor, string expected)
    {
        // DefaultHttpContext lets the extension run without a server; the header is set only when
        // a case supplies one.
        var context = new DefaultHttpContext();
        context.Connection.RemoteIpAddress = IPAddress.Parse(remote);
        if (forwardedFor != null)
            context.Request.Headers["X-Forwarded-For"] = forwardedFor;
        Assert.Equal(expected, context.GetClientIpAddress());
    }
}
