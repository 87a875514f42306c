/*
 * Tests RedisCacheProvider, which keeps values in Redis and also in a MemoryCache of its own.
 * Because each new provider starts with an empty memory cache, any value it finds must have come
 * from Redis. The tests check expiry in minutes, the memory copy that survives a Redis delete, and
 * CacheInspectionService, which lists keys with their time to live and deletes single keys. The
 * Lazy connection is opened once, on first use, and shared by all tests in the class.
 */
using CysaRio.AgencyPortal.Logic.Helpers;
using CysaRio.AgencyPortal.Logic.Services;
using Microsoft.Extensions.Caching.Memory;
using StackExchange.Redis;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class CacheTests
{
    // PORTAL_REDIS: the StackExchange.Redis connection string; admin commands are allowed, as CacheInspectionService needs.
    private static readonly Lazy<ConnectionMultiplexer> redis = new(() =>
        ConnectionMultiplexer.Connect(Environment.GetEnvironmentVariable("PORTAL_REDIS") ?? "127.0.0.1:6379,allowAdmin=true"));

    /// <summary>
    /// Each provider gets a new, empty MemoryCache but the same Redis connection.
    /// </summary>
    private static RedisCacheProvider NewProvider() => new(redis.Value, new MemoryCache(new MemoryCacheOptions()));

    /// <summary>
    /// The keys are unique per test, so runs never read each other's values.
    /// </summary>
    private static string NewKey() => "test:" + Guid.NewGuid().ToString("N");

    public record Item(string Name, int Count);

    [Fact]
    public void CachedValueIsReadFromRedisByAnotherProviderExpiresAndIsGoneAfterClearItem()
    {
        var writer = NewProvider();
        string key = NewKey();
        // The last argument is minutes: 5 leaves a Redis time to live between 4.9 and 5 minutes
        // when checked just after.
        writer.ToCache(key, new Item("a", 2), 5);

        Assert.Equal(new Item("a", 2), NewProvider().FromCache<Item>(key));
        TimeSpan? ttl = redis.Value.GetDatabase().KeyTimeToLive(key);
        Assert.InRange(ttl!.Value.TotalMinutes, 4.9, 5);

        // ClearItem removes the key both from this provider's memory and from Redis, as the two
        // reads below show.
        writer.ClearItem(key);
        Assert.Null(writer.FromCache<Item>(key));
        Assert.Null(NewProvider().FromCache<Item>(key));
    }

    [Fact]
    public void RedisHitIsKeptInMemoryAndZeroDurationNeverExpires()
    {
        string key = NewKey();
        // A duration of 0 stores the key without any expiry, so KeyTimeToLive returns null.
        NewProvider().ToCache(key, new List<int> { 1, 2 }, 0);
        Assert.Null(redis.Value.GetDatabase().KeyTimeToLive(key));

        var reader = NewProvider();
        Assert.Equal(new List<int> { 1, 2 }, reader.FromCache<List<int>>(key));
        // Once the key is deleted in Redis, the reader still answers from its own memory copy,
        // while a new provider finds nothing.
        redis.Value.GetDatabase().KeyDelete(key);
        Assert.Equal(new List<int> { 1, 2 }, reader.FromCache<List<int>>(key));
        Assert.Null(NewProvider().FromCache<List<int>>(key));
    }

    [Fact]
    public void InspectionListsKeysWithTheirTimeToLiveAndClearsOne()
    {
        string shortKey = NewKey(), longKey = NewKey();
        var provider = NewProvider();
        // 2 and 10 minutes are 120 and 600 seconds; the listing puts the longer time to live
        // first.
        provider.ToCache(shortKey, "soon", 2);
        provider.ToCache(longKey, "later", 10);
        var service = new CacheInspectionService(redis.Value);

        var items = service.GetAllCacheItems();
        var listed = items.Where(X => X.Key == shortKey || X.Key == longKey).ToList();
        Assert.Equal(new[] { longKey, shortKey }, listed.Select(X => X.Key));
        Assert.InRange(listed[0].TimeToLiveSeconds, 590, 600);
        Assert.InRange(listed[1].TimeToLiveSeconds, 110, 120);
        // A key with under five minutes left is labelled "Expires in <5 min", while the ten-minute
        // key is "Active".
        Assert.Equal(new[] { "Active", "Expires in <5 min" }, listed.Select(X => X.Status));
        Assert.All(listed, X => Assert.Equal("String", X.Type));
        Assert.All(listed, X => Assert.True(X.MemoryBytes > 0));

        // Clearing answers true when the key existed and false the second time.
        Assert.True(service.ClearCacheItem(shortKey));
        Assert.False(service.ClearCacheItem(shortKey));
        var keys = service.GetAllCacheItems().Select(X => X.Key).ToList();
        Assert.DoesNotContain(shortKey, keys);
        Assert.Contains(longKey, keys);
    }
}
