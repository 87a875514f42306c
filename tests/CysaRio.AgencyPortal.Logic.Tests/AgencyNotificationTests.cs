/*
 * Exercises the agency notification service against the test database: saving and updating, paging
 * and title search, archiving, deleting, drafts, per-agent read state and office targeting. Agency
 * records come from a real agency service, and the notification cache is either the null provider
 * or a Redis-backed provider over an in-memory cache, so the agent test also covers cached reads
 * after writes. Titles and agency codes are unique per run, so rows left by earlier runs never
 * match the filters.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Helpers;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Processors;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using StackExchange.Redis;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class AgencyNotificationTests
{
    /// <summary>
    /// Connects only on first use, so tests that use the null cache run without Redis; PORTAL_REDIS
    /// overrides the local default.
    /// </summary>
    private static readonly Lazy<ConnectionMultiplexer> redis = new(() =>
        ConnectionMultiplexer.Connect(Environment.GetEnvironmentVariable("PORTAL_REDIS") ?? "127.0.0.1:6379,allowAdmin=true"));

    private readonly PortalAgencyService agencies = new(NullLogger<AgencyService>.Instance,
        new PortalAgencyPersistence(new NullCacheProvider(), new PortalAgencyProvider(TestSettings.SqlConnection)));

    /// <summary>
    /// The same agency service fills both agency arguments; only the cache differs between tests.
    /// </summary>
    private AgencyNotificationService NewService(ICacheProvider cache) => new(NullLogger<AgencyNotificationService>.Instance,
        new AgencyNotificationPersistence(cache, new AgencyNotificationProvider(TestSettings.SqlConnection)), agencies, agencies);

    /// <summary>
    /// Expires a day ahead so the notification stays active; offices is a comma-separated list of
    /// office codes, and null leaves it untargeted.
    /// </summary>
    private static AgencyNotification New(string title, string offices = null) => new AgencyNotification
        { Title = title, Message = "Hello", UserId = 1, ExpirationDate = DateTimeOffset.UtcNow.AddDays(1), ProducerCodeList = offices };

    [Fact]
    public void NotificationsAreSavedPagedByTitleArchivedAndDeleted()
    {
        var service = NewService(new NullCacheProvider());
        string title = TestSettings.Unique("note");
        // SaveNotification returns the stored notification with its new id, and saving that object
        // again updates it instead of inserting.
        var first = service.SaveNotification(new(New(title + " one"))).ResponseData;
        var second = service.SaveNotification(new(New(title + " two"))).ResponseData;
        second.Message = "Changed";
        Assert.False(service.SaveNotification(new(second)).HasErrors);
        Assert.Equal("Changed", service.GetNotificationById(new(second.NotificationId)).ResponseData.Message);

        // Searches with the title upper-cased, so these assertions also show that the title search
        // ignores case.
        List<int> Ids(bool archived, bool drafts = true) => service.GetNotifications(new(new NotificationFilter
            { TitleSearch = title.ToUpper(), IncludeArchived = archived, IncludeDrafts = drafts, PageSize = 10 })).ResponseData.List.Select(n => n.NotificationId).ToList();
        // With one record per page, page two of the two matches holds the notification saved
        // first, so lists are expected newest first.
        var page = service.GetNotifications(new(new NotificationFilter { TitleSearch = title, PageSize = 1, Page = 2 })).ResponseData;
        Assert.Equal((2, 2, first.NotificationId), (page.RecordCount, page.PageCount, page.List.Single().NotificationId));

        // Archiving hides the notification from default lists but keeps it when IncludeArchived is
        // set.
        Assert.False(service.ArchiveNotification(new(first.NotificationId)).HasErrors);
        Assert.Equal([second.NotificationId], Ids(false));
        Assert.Equal([second.NotificationId, first.NotificationId], Ids(true));

        Assert.False(service.DeleteNotification(new(second.NotificationId)).HasErrors);
        Assert.Equal([first.NotificationId], Ids(true));
        // A deleted notification can no longer be read by id and comes back as an error.
        Assert.True(service.GetNotificationById(new(second.NotificationId)).HasErrors);

        var draft = New(title + " three");
        draft.IsDraft = true;
        // The id is read from the draft object itself, so saving writes the new id back onto the
        // notification passed in.
        service.SaveNotification(new(draft));
        Assert.Equal([draft.NotificationId, first.NotificationId], Ids(true));
        // With IncludeDrafts false the draft is filtered out while the archived notification
        // stays.
        Assert.Equal([first.NotificationId], Ids(true, drafts: false));
    }

    [Fact]
    public void ReadIsRecordedForTheAgentOnlyAndAgentsSeeTheirOfficesNotifications()
    {
        var agency = new InsuranceAgency { AgencyCode = TestSettings.Unique("ag"), AgencyName = "Agency", ContactEmail = "a@example.com", Status = 1 };
        // Saving the agency also creates its default office, whose code is the agency code, so the
        // agency code serves as the office code here.
        new AddAgencyProcessor(agencies, agency).Save();
        string office = agency.AgencyCode;
        var logins = new AddAgentProcessor(agencies);
        // The agency code and the code with A are default logins made with the agency;
        // CheckIfLoginExists returns their agent ids.
        int reader = logins.CheckIfLoginExists(office, 0), other = logins.CheckIfLoginExists(office + "A", 0);

        // The Redis-backed cache makes reads after each write go through cached entries.
        var service = NewService(new RedisCacheProvider(redis.Value, new MemoryCache(new MemoryCacheOptions())));
        // The office code is sent upper-cased after a comma and space, so the match is expected to
        // trim and ignore case.
        int mine = service.SaveNotification(new(New("mine", "x1, " + office.ToUpper()))).ResponseData.NotificationId;
        // This one targets only another office and must never be listed for this office's agents.
        int elsewhere = service.SaveNotification(new(New("elsewhere", "x1"))).ResponseData.NotificationId;
        List<(int, bool, int?)> Seen(int agent) => service.GetNotificationsForAgent(new(new GetAgentNotificationsRequest { AgentId = agent, OfficeCode = office }))
            .ResponseData.Where(n => n.NotificationId == mine || n.NotificationId == elsewhere).Select(n => (n.NotificationId, n.IsRead, n.AgentId)).ToList();
        // An unread notification carries no agent id.
        Assert.Equal([(mine, false, null)], Seen(reader));

        Assert.False(service.MarkNotificationAsRead(new(new MarkNotificationAsReadRequest { NotificationId = mine, OfficeCode = office, AgentId = reader })).HasErrors);
        // Marking as read records the reader's id, and the next cached read already shows it.
        Assert.Equal([(mine, true, reader)], Seen(reader));
        // Read state belongs to one agent: another login in the same office still sees the
        // notification unread.
        Assert.Equal([(mine, false, null)], Seen(other));

        Assert.False(service.DeleteNotification(new(mine)).HasErrors);
        // Deleting must also clear the cached agent list, otherwise the removed notification would
        // still be returned.
        Assert.Empty(Seen(reader));
    }

    [Fact]
    public void InvalidRequestsComeBackAsErrors()
    {
        var service = NewService(new NullCacheProvider());
        // Each request breaks one precondition, a null filter, an id of zero, a blank office code
        // or an agent id of zero, and each comes back as an error response instead of throwing.
        Assert.True(service.GetNotifications(new(null)).HasErrors);
        Assert.True(service.GetNotificationById(new(0)).HasErrors);
        Assert.True(service.MarkNotificationAsRead(new(new MarkNotificationAsReadRequest { NotificationId = 1, OfficeCode = " ", AgentId = 1 })).HasErrors);
        Assert.True(service.GetNotificationsForAgent(new(new GetAgentNotificationsRequest { AgentId = 0, OfficeCode = "x" })).HasErrors);
    }
}
