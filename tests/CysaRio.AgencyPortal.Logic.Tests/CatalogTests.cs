/*
 * Tests the portal catalog and the payment plan rules against SQL Server and Redis. Db inserts the
 * rows a test needs and returns their new ids. NewPlans gives each test a program version of its
 * own with two term-6 plans, and wires the payment plan service and the catalog over one shared
 * RedisCacheProvider. That way the plan list the catalog reads shows what the service changed. The
 * tests cover deleted watchlist reasons being left out and the rule that a term always keeps
 * exactly one default plan.
 */
using CysaRio.AgencyPortal.Logic.Helpers;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Persistence;
using CysaRio.Quoting.Framework.Providers;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using StackExchange.Redis;
using System.Data;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

/// <summary>
/// Rows the tests make themselves: runs T-SQL through the SQL Server stand-in and returns the first value.
/// </summary>
internal static class Db
{
    /// <summary>
    /// Each call opens and disposes its own connection. The statement must return an int, such as
    /// OUTPUT INSERTED of an int id, because the unboxing cast fails on null or on any other type.
    /// </summary>
    public static int Insert(string sql, params (string Name, object Value)[] values)
    {
        using var connection = new SqlConnection(TestSettings.SqlConnection);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        // AddWithValue infers each parameter's SQL type from the value's CLR type.
        foreach (var (name, value) in values) command.Parameters.AddWithValue(name, value);
        return (int)command.ExecuteScalar();
    }

    /// <summary>
    /// An id no other test run has used, for programs and program versions of the test's own.
    /// </summary>
    public static int UniqueId() => Random.Shared.Next(1_000_000, int.MaxValue);
}

public class CatalogTests
{
    /// <summary>
    /// The same Redis connection string as the cache tests, with admin commands allowed by default.
    /// </summary>
    private static readonly Lazy<ConnectionMultiplexer> redis = new(() =>
        ConnectionMultiplexer.Connect(Environment.GetEnvironmentVariable("PORTAL_REDIS") ?? "127.0.0.1:6379,allowAdmin=true"));

    [Fact]
    public void WatchlistReasonsLeaveOutDeletedReasons()
    {
        string live = TestSettings.Unique("live"), deleted = TestSettings.Unique("gone");
        const string insert = "INSERT INTO [Catalogs].[WatchlistReasons] ([Code], [Description], [IsDeleted]) OUTPUT INSERTED.[ReasonCodeId] VALUES (@Code, 'test', @IsDeleted)";
        // One live and one deleted reason, each with a unique code; only the live one's id is
        // kept.
        int id = Db.Insert(insert, ("@Code", live), ("@IsDeleted", false));
        Db.Insert(insert, ("@Code", deleted), ("@IsDeleted", true));
        var service = new PortalCatalogService(NullLogger<PortalCatalogService>.Instance,
            new PortalCatalogPersistence(new PortalCatalogProvider(TestSettings.SqlConnection), new NullCacheProvider()));

        var reasons = service.GetWatchlistReasons().ResponseData;
        Assert.Equal(live, reasons.Single(X => X.ReasonCodeId == id).Code);
        Assert.DoesNotContain(reasons, X => X.Code == deleted);
        // The DataTable form of the list is expected to hold the live code as well.
        Assert.Contains(service.GetWatchlistReasonsAsDataTable().ResponseData.AsEnumerable(), X => X.Field<string>("Code") == live);
    }

    /// <summary>
    /// A program version of the test's own with two plans for term 6, the first the default; the
    /// catalog and the payment plan service share one Redis cache, as a caller wires them.
    /// </summary>
    private static (PaymentPlanService Service, CatalogService Catalog, int Version, int First, int Second) NewPlans()
    {
        // A random version id keeps these two plans apart from every other run's.
        int version = Db.UniqueId();
        // Both rows are program 1, term 6, one with list 1 and one with list 2; only the first is
        // the default.
        const string insert = "INSERT INTO [Portal].[ProgramPaymentPlans] ([ProgramId], [ProgramVersionId], [Term], [PaymentPlanListId], [IsDefault]) OUTPUT INSERTED.[ProgramPaymentPlanListId] VALUES (1, @Version, 6, @List, @IsDefault)";
        int first = Db.Insert(insert, ("@Version", version), ("@List", 1), ("@IsDefault", true));
        int second = Db.Insert(insert, ("@Version", version), ("@List", 2), ("@IsDefault", false));
        // Payment plan persistence gets both catalogPersistence and this cache, so its changes
        // reach the plan list the catalog reads.
        var cache = new RedisCacheProvider(redis.Value, new MemoryCache(new MemoryCacheOptions()));
        var catalogPersistence = new CatalogPersistence(cache, new CatalogProvider(TestSettings.SqlConnection));
        var catalog = new CatalogService(catalogPersistence);
        var service = new PaymentPlanService(new PaymentPlanPersistence(new PaymentPlanProvider(TestSettings.SqlConnection), catalogPersistence, cache),
            catalog, NullLogger<PaymentPlanService>.Instance);
        // Precondition for every plan test: the first row is the only default before anything
        // changes.
        Assert.Equal(first, catalog.GetPaymentPlans(1, version).Single(X => X.IsDefault).ProgramPaymentPlanListId);
        return (service, catalog, version, first, second);
    }

    [Fact]
    public void SetDefaultPlanMakesItTheTermsOnlyDefaultInTheCachedList()
    {
        var (service, catalog, version, _, second) = NewPlans();

        // PaymentPlanListId 2 names the second row by its list id, not by its
        // ProgramPaymentPlanListId.
        var response = service.SetDefaultPlan(new ServiceRequest<SetDefaultPlanRequest>(
            new SetDefaultPlanRequest { ProgramId = 1, ProgramVersionId = version, Term = 6, PaymentPlanListId = 2 }));

        Assert.False(response.HasErrors, response.GetFirstError());
        // Single fails if more than one plan is still the default, so this proves the old default
        // was cleared.
        Assert.Equal(second, catalog.GetPaymentPlans(1, version).Single(X => X.IsDefault).ProgramPaymentPlanListId);
    }

    [Fact]
    public void DisablingTheDefaultPlanIsRefusedAndAnotherPlanLeavesTheList()
    {
        var (service, catalog, version, first, second) = NewPlans();
        ServiceResponse Disable(int plan) => service.SetPlanStatus(new ServiceRequest<SetPlanStatusRequest>(
            new SetPlanStatusRequest { ProgramPaymentPlanListId = plan, IsEnabled = false, ProgramId = 1, ProgramVersionId = version, Term = 6 }));

        // Disabling the current default is refused with an error; disabling the other plan
        // succeeds.
        Assert.True(Disable(first).HasErrors);
        Assert.False(Disable(second).HasErrors);
        // A disabled plan no longer appears in the catalog, so only the first remains.
        Assert.Equal([first], catalog.GetPaymentPlans(1, version).Select(X => X.ProgramPaymentPlanListId));
    }

    [Fact]
    public void UpdatePaymentPlanSavesThePlanAndMovesTheDefaultButNeverDropsIt()
    {
        var (service, catalog, version, first, second) = NewPlans();
        PaymentPlanListItem Plan(int id) => catalog.GetPaymentPlans(1, version).Single(X => X.ProgramPaymentPlanListId == id);
        ServiceResponse Update(int id, int list, bool isDefault) => service.UpdatePaymentPlan(new ServiceRequest<PaymentPlanListItem>(new PaymentPlanListItem
        { ProgramId = 1, ProgramVersionId = version, Term = 6, ProgramPaymentPlanListId = id, PaymentPlanListId = list, IsDefault = isDefault, Description = "Monthly" }));

        // Turning the default off on the first plan is refused, because the term would be left
        // without one.
        Assert.True(Update(first, 1, false).HasErrors);
        // Saving the second plan with IsDefault set moves the default to it.
        Assert.False(Update(second, 2, true).HasErrors);

        var saved = Plan(second);
        // AllowPayplanChnage was not set in the request, so it reads back false.
        Assert.Equal((true, "Monthly", false), (saved.IsDefault, saved.Description, saved.AllowPayplanChnage));
        Assert.False(Plan(first).IsDefault);
    }
}
