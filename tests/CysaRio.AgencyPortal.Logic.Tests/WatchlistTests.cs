/*
 * Exercises the watchlist service and its driver evaluation processor against a real SQL database.
 * Each test saves entries with unique names, addresses and licence numbers, so matches can only
 * come from entries the test itself made. The tests cover search, scoring into Allow, Refer or
 * Block results, and field-level matching that ignores case and empty names. The last test swaps
 * in a Redis-backed cache to check that deletion reaches cached reads.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Helpers;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Processors.Evaluation;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using StackExchange.Redis;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class WatchlistTests
{
    /// <summary>
    /// Each test picks its cache, so the same service wiring runs uncached or behind Redis.
    /// </summary>
    private static WatchlistService NewService(ICacheProvider cache) => new(NullLogger<WatchlistService>.Instance,
        new WatchlistPersistence(new WatchlistProvider(TestSettings.SqlConnection), cache));

    /// <summary>
    /// A saved entry whose names, address and licence number no other entry has.
    /// </summary>
    private static Watchlist NewEntry(WatchlistService service)
    {
        var entry = new Watchlist { FirstName = TestSettings.Unique("F"), LastName = TestSettings.Unique("L"), Address = TestSettings.Unique("1 Main "),
            DriverLicenseNumber = TestSettings.Unique("D"), DateOfBirth = new DateTime(1980, 5, 1), ReasonCodeId = 1 };
        // The id returned by the create call is written back so later updates and lookups address
        // the saved row.
        entry.WatchlistId = service.CreateWatchlist(new ServiceRequest<Watchlist>(entry)).ResponseData;
        return entry;
    }

    [Fact]
    public void AnEntryIsFoundBySearchAndDriversAreReferredOrBlockedByTheirMatches()
    {
        var service = NewService(new NullCacheProvider());
        var entry = NewEntry(service);
        entry.Notes = "seen twice";
        Assert.False(service.UpdateWatchlist(new ServiceRequest<Watchlist>(entry)).HasErrors);

        // Searching with the last name minus its first two characters, lower-cased, expects
        // partial, case-insensitive matching to still find exactly this entry.
        var found = service.SearchWatchlist(new ServiceRequest<WatchlistSearchRequest>(new WatchlistSearchRequest { LastName = entry.LastName[2..].ToLower() })).ResponseData.Single();
        Assert.Equal((entry.WatchlistId, new DateTime(1980, 5, 1), "seen twice"), (found.WatchlistId, found.DateOfBirth, found.Notes));
        Assert.Contains(service.GetAllWatchlist(new ServiceRequest<bool>(true)).ResponseData, X => X.WatchlistId == entry.WatchlistId);

        var processor = new WatchlistProcessorFactory(service).Create();
        WatchlistEvaluationResult Evaluate(string first, string last, string license) => processor.EvaluateDriver(
            new Driver { FirstName = first, LastName = last, LicenseInfo = new License { LicenseNumber = license } }, 1, new Location { Address1 = entry.Address });
        // Random names with the entry's licence and address give a Refer with a total score of 63.
        var refer = Evaluate(TestSettings.Unique("F"), TestSettings.Unique("L"), entry.DriverLicenseNumber);
        Assert.Equal((WatchlistResultType.Refer, 63m), (refer.ResultType, refer.TotalScore));
        // The trailing space on the licence is expected to be ignored: full name, licence and
        // address together give a Block from the single entry.
        var block = Evaluate(entry.FirstName, entry.LastName, entry.DriverLicenseNumber + " ");
        Assert.Equal((WatchlistResultType.Block, 100.5m, 1), (block.ResultType, block.TotalScore, block.MatchedEntries.Count));
        // Matches are expected in this order: licence, then full name, then address.
        Assert.Equal(["DriverLicenseNumber", "FullName", "Address"], service.FindDriverMatches(new ServiceRequest<DriverMatchRequest>(new DriverMatchRequest
            { FirstName = entry.FirstName, LastName = entry.LastName, DriverLicenseNumber = entry.DriverLicenseNumber, Address = entry.Address })).ResponseData.Select(X => X.FieldName));

        // A driver with no licence and no location matches nothing and is allowed.
        var unknown = processor.EvaluateDriver(new Driver { FirstName = TestSettings.Unique("F"), LastName = TestSettings.Unique("L") }, 1, null);
        Assert.Equal((WatchlistResultType.Allow, false), (unknown.ResultType, unknown.HasMatches));
    }

    [Fact]
    public void NamesAndLicenceThatDifferOnlyInCaseMatch()
    {
        var service = NewService(new NullCacheProvider());
        var entry = NewEntry(service);
        var matches = service.FindDriverMatches(new ServiceRequest<DriverMatchRequest>(new DriverMatchRequest
        {
            FirstName = entry.FirstName.ToLowerInvariant(), LastName = entry.LastName.ToLowerInvariant(),
            DriverLicenseNumber = entry.DriverLicenseNumber.ToLowerInvariant(),
        }));
        Assert.False(matches.HasErrors, matches.GetFirstError());
        // No address is sent, so only the licence and full-name matches appear, both for the one
        // entry.
        Assert.Equal(["DriverLicenseNumber", "FullName"], matches.ResponseData.Select(X => X.FieldName));
        Assert.All(matches.ResponseData, X => Assert.Equal(entry.WatchlistId, X.WatchlistId));
    }

    [Fact]
    public void OneNameMatchesAnEntryThatHasNoOtherName()
    {
        var persistence = new WatchlistPersistence(new WatchlistProvider(TestSettings.SqlConnection), new NullCacheProvider());
        var service = NewService(new NullCacheProvider());
        string first = TestSettings.Unique("F"), last = TestSettings.Unique("L");
        // These entries are saved through persistence directly; one has no first name and the
        // other a null last name.
        int noFirst = persistence.SaveWatchlist(new Watchlist { LastName = last, ReasonCodeId = 1 });
        int noLast = persistence.SaveWatchlist(new Watchlist { FirstName = first, LastName = null, ReasonCodeId = 1 });

        List<(int, string)> Matches(DriverMatchRequest request) =>
            service.FindDriverMatches(new ServiceRequest<DriverMatchRequest>(request)).ResponseData.Select(X => (X.WatchlistId, X.FieldName)).ToList();
        Assert.Equal([(noFirst, "LastName")], Matches(new DriverMatchRequest { LastName = last }));
        // The random last name keeps the first entry from matching, so only the first-name match
        // on the entry without a last name remains.
        Assert.Equal([(noLast, "FirstName")], Matches(new DriverMatchRequest { FirstName = first, LastName = TestSettings.Unique("L") }));
    }

    [Fact]
    public void ADeletedEntryIsGoneByIdFromACachedService()
    {
        // The Redis server comes from the PORTAL_REDIS environment variable, defaulting to a local
        // instance, with an in-memory cache alongside it.
        var cache = new RedisCacheProvider(ConnectionMultiplexer.Connect(Environment.GetEnvironmentVariable("PORTAL_REDIS") ?? "127.0.0.1:6379"), new MemoryCache(new MemoryCacheOptions()));
        var service = NewService(cache);
        var id = new ServiceRequest<int>(NewEntry(service).WatchlistId);
        // This first read can leave the entry in the cache before it is deleted.
        Assert.False(service.GetWatchlistById(id).HasErrors);

        Assert.False(service.DeleteWatchlist(id).HasErrors);
        // After deletion the lookup must fail even though the entry may have been cached.
        Assert.True(service.GetWatchlistById(id).HasErrors);
        // Deleting an id that is already gone is reported as an error, not ignored.
        Assert.True(service.DeleteWatchlist(id).HasErrors);
    }
}
