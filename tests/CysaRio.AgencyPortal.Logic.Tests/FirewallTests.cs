/*
 * Saves driver and vehicle firewall rules in SQL and evaluates them two ways: directly through the
 * service, and through the processors that the factories build over the same service. The driver
 * tests take a fresh program id from Db.UniqueId, so they only ever meet their own rules. The
 * vehicle test shares program 1 and keeps its rules apart by giving them a unique manufacturer
 * name. NullCacheProvider is used where reads should always reach the database. The Redis-backed
 * provider is used where a test checks that cached rule lists stay right after rules are saved,
 * toggled or deleted.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Helpers;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Processors.Evaluation;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.AgencyPortal.Logic.Services.Responses;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Persistence;
using CysaRio.Quoting.Framework.Providers;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using StackExchange.Redis;
using System.Data;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class FirewallTests
{
    /// <summary>
    /// Lazy defers the Redis connection until a test first needs it, and then every test in the
    /// class shares that one connection; PORTAL_REDIS replaces the local default address.
    /// </summary>
    private static readonly Lazy<ConnectionMultiplexer> redis = new(() =>
        ConnectionMultiplexer.Connect(Environment.GetEnvironmentVariable("PORTAL_REDIS") ?? "127.0.0.1:6379"));

    /// <summary>
    /// A catalog with no caching, shared by all tests and passed only to the factories.
    /// </summary>
    private static readonly CatalogService catalog = new(new CatalogPersistence(new NullCacheProvider(), new CatalogProvider(TestSettings.SqlConnection)));

    /// <summary>
    /// Each call gets a new in-memory layer over the one Redis connection, so Redis is the only
    /// state a new provider shares with older ones.
    /// </summary>
    private static ICacheProvider NewCache() => new RedisCacheProvider(redis.Value, new MemoryCache(new MemoryCacheOptions()));

    /// <summary>
    /// The cache is passed in, so each test chooses whether the rule lists are cached.
    /// </summary>
    private static DriverFirewallService NewDriverService(ICacheProvider cache) => new(
        new DriverFirewallPersistence(cache, new DriverFirewallRuleProvider(TestSettings.SqlConnection)), NullLogger<DriverFirewallService>.Instance);

    /// <summary>
    /// A vehicle carrying liability (1001) and collision (1007).
    /// </summary>
    private static Vehicle NewVehicle(string make, int year, string model = "Civic") => new()
    {
        Make = make, Year = year, Model = model, BodyTypeId = 1,
        Coverages = [new Coverage { CoverageCodeId = 1001, CoverageLimitId = 1 }, new Coverage { CoverageCodeId = 1007, CoverageLimitId = 1 }]
    };

    /// <summary>
    /// The extra day puts the birthday already past, so the computed age is exactly age on any
    /// date: age 20 gives a birth date 20 years and one day ago, which is 20 and not 19.
    /// </summary>
    private static Driver NewDriver(int age) => new() { DateOfBirth = DateTime.Today.AddYears(-age).AddDays(-1), LicenseInfo = new License() };

    /// <summary>
    /// The quote's single vehicle carries liability and collision, as NewVehicle builds it.
    /// </summary>
    private static Quote NewQuote(int program) => new() { ProgramId = program, Vehicles = [NewVehicle("Honda", 2020)] };

    [Fact]
    public void ADriverRuleBlocksYoungDriversFromLiabilityUntilItIsDisabledOrDeleted()
    {
        var service = NewDriverService(new NullCacheProvider());
        var processor = new DriverFirewallFactory(service, catalog).CreateProcessor();
        // A program id of the test's own, so only this rule can match.
        int program = Db.UniqueId();
        // Ages 16 to 24 allow only physical damage, so a 20-year-old is rejected on a vehicle with
        // liability coverage; a 40-year-old is outside the range and is accepted.
        var rule = new DriverFirewallRule { ProgramId = program, RuleName = "Under 25", Priority = 1, IsEnabled = true, AgeStart = 16, AgeEnd = 24, AllowPhysicalDamage = true };
        Assert.False(service.SaveRule(new ServiceRequest<DriverFirewallRule>(rule)).HasErrors);
        // The id is read only after SaveRule, which sets FirewallRuleId on the rule object; the
        // disable, enable and delete calls below depend on that.
        var id = new ServiceRequest<int>(rule.FirewallRuleId);

        EvaluateDriverResponse Evaluate(int age) => service.EvaluateDriver(new ServiceRequest<EvaluateDriverRequest>(new EvaluateDriverRequest
            { ProgramId = program, Driver = NewDriver(age), Vehicle = NewVehicle("Honda", 2020), EffectiveDate = DateTime.Today })).ResponseData;
        Assert.Equal((false, "Under 25"), (Evaluate(20).IsAcceptable, Evaluate(20).RuleName));
        Assert.True(Evaluate(40).IsAcceptable);
        // The processor was built before any change to the rule, yet it follows each disable,
        // enable and delete below, so it reads the rules through the service each time.
        Assert.False(processor.IsDriverAllowed(NewQuote(program), NewDriver(20)));
        Assert.True(processor.IsDriverAllowed(NewQuote(program), NewDriver(40)));

        Assert.False(service.DisableRule(id).HasErrors);
        Assert.True(Evaluate(20).IsAcceptable);
        Assert.True(processor.IsDriverAllowed(NewQuote(program), NewDriver(20)));

        Assert.False(service.EnableRule(id).HasErrors);
        Assert.False(processor.IsDriverAllowed(NewQuote(program), NewDriver(20)));
        // After the delete the program has no rules at all, and a driver with no matching rule is
        // allowed.
        Assert.False(service.DeleteRule(id).HasErrors);
        Assert.Empty(service.SelectAllRules(new ServiceRequest<int>(program)).ResponseData);
        Assert.True(processor.IsDriverAllowed(NewQuote(program), NewDriver(20)));
    }

    [Fact]
    public void AnExperienceRuleWithoutAnUpperBoundMatchesEveryDriverLicensedLongEnough()
    {
        // ExpirenceStart 3 with no end matches anyone licensed three years or more; physical
        // damage is allowed but liability is not.
        var service = NewDriverService(new NullCacheProvider());
        int program = Db.UniqueId();
        service.SaveRule(new ServiceRequest<DriverFirewallRule>(new DriverFirewallRule
            { ProgramId = program, RuleName = "Three years on", IsEnabled = true, ExpirenceStart = 3, AllowPhysicalDamage = true }));

        bool Acceptable(int yearsLicensed) => service.EvaluateDriver(new ServiceRequest<EvaluateDriverRequest>(new EvaluateDriverRequest
        {
            ProgramId = program, Vehicle = NewVehicle("Honda", 2020), EffectiveDate = DateTime.Today,
            Driver = new Driver { DateOfBirth = DateTime.Today.AddYears(-40), LicenseInfo = new License { DateLicensed = DateTime.Today.AddYears(-yearsLicensed) } }
        })).ResponseData.IsAcceptable;
        // Licensed 10 years matches the rule, so the driver is rejected on the liability vehicle;
        // licensed 1 year falls below 3, so the rule does not match and the driver is accepted.
        Assert.Equal((false, true), (Acceptable(10), Acceptable(1)));
    }

    [Fact]
    public void EvaluatingADriverLeavesTheCachedRulesOfOtherPrograms()
    {
        // The one key of every program's rules, shared with other runs over other databases: cleared before and after.
        const string key = "DriverFirewallPersistence:SelectAllRules()";
        // The Redis-backed cache, so the evaluation really goes through the shared key.
        var cache = NewCache();
        cache.ClearItem(key);
        var service = NewDriverService(cache);
        // Two programs, each with a rule that matches every driver and allows no coverage, so any
        // match rejects the driver.
        int program = Db.UniqueId(), other = Db.UniqueId();
        foreach (int p in new[] { program, other })
            service.SaveRule(new ServiceRequest<DriverFirewallRule>(new DriverFirewallRule { ProgramId = p, RuleName = "All", IsEnabled = true, AllDrivers = true }));

        // EffectiveDate is left at its default here, and the rule still matches.
        Assert.False(service.EvaluateDriver(new ServiceRequest<EvaluateDriverRequest>(new EvaluateDriverRequest
            { ProgramId = program, Driver = NewDriver(30), Vehicle = NewVehicle("Honda", 2020) })).ResponseData.IsAcceptable);
        // The other program's rule still applies after this program's evaluation has filled the
        // cache, so the cached entry holds every program's rules, not only those of the program
        // just evaluated.
        Assert.False(new DriverFirewallFactory(service, catalog).CreateProcessor().IsDriverAllowed(NewQuote(other), NewDriver(30)));
        cache.ClearItem(key);
    }

    [Fact]
    public void AVehicleRuleForAMakeAndYearRangeBlocksOneVehicleAndNotAnother()
    {
        // Rule reads are cached in Redis and catalog reads are not, so stale cached rules would
        // show up in the processor's answers below.
        var service = new VehicleFirewallService(NullLogger<VehicleFirewallService>.Instance,
            new VehicleFirewallPersistence(NewCache(), new VehicleFirewallRuleProvider(TestSettings.SqlConnection)),
            new CatalogPersistence(new NullCacheProvider(), new CatalogProvider(TestSettings.SqlConnection)));
        var processor = new VehicleFirewallFactory(service, catalog).CreateProcessor();
        // A unique manufacturer keeps this test's rules apart from anything else saved under the
        // shared program 1.
        string make = TestSettings.Unique("Make");
        // The rule matches the make, years 2000 to 2010, body type sedan and models matching ^civ,
        // and it allows only liability; NewVehicle also adds collision, so a matching vehicle is
        // rejected.
        var rule = new VehicleFirewallRule { ProgramId = 1, Manufacturer = make, RuleName = "Old sedans", IsEnabled = true, Priority = 1,
            StartYear = 2000, EndYear = 2010, BodyType = "sedan", ModelExpression = "^civ", AllowLiability = true };
        // IsEnabled is left unset; the checks below show this all-vehicles rule never rejects
        // anything, yet it is still listed and counted.
        var disabled = new VehicleFirewallRule { ProgramId = 1, Manufacturer = make, RuleName = "Off", Priority = 2, AllVehicles = true };
        foreach (var r in new[] { rule, disabled })
            Assert.False(service.SaveFirewallRule(new ServiceRequest<VehicleFirewallRule>(r)).HasErrors);

        EvaluateVehicleResponse Evaluate(Vehicle vehicle) => service.EvaluateVehicle(new ServiceRequest<EvaluateVehicleRequest>(
            new EvaluateVehicleRequest { ProgramId = 1, Vehicle = vehicle })).ResponseData;
        // A 2005 Civic matches every condition; 2015 is outside the year range; Accord fails ^civ,
        // which also matches "Civic" despite the capital C, so the model test ignores case.
        Assert.Equal((false, "Old sedans"), (Evaluate(NewVehicle(make, 2005)).IsAcceptable, Evaluate(NewVehicle(make, 2005)).RuleName));
        Assert.True(Evaluate(NewVehicle(make, 2015)).IsAcceptable);
        Assert.True(Evaluate(NewVehicle(make, 2005, "Accord")).IsAcceptable);
        // The upper-cased make is still blocked, so the processor compares manufacturers without
        // regard to case.
        Assert.False(processor.IsVehicleAllowed(1, 1, NewVehicle(make.ToUpper(), 2005)));
        Assert.True(processor.IsVehicleAllowed(1, 1, NewVehicle(make, 2015)));

        var load = new ServiceRequest<LoadFirewallRuleRequest>(new LoadFirewallRuleRequest { ProgramId = 1, Manufacturer = make });
        // "Off" (priority 2) is listed before "Old sedans" (priority 1), so the list does not
        // follow priority.
        Assert.Equal(["Off", "Old sedans"], service.LoadFirewallRules(load).ResponseData.Select(X => X.RuleName));
        // The counts come back as a DataTable with Manufacturer and RuleCount columns; the
        // disabled rule is counted too, which makes 2.
        Assert.Contains(service.LoadFirewallRuleCounts(new ServiceRequest<int>(1)).ResponseData.AsEnumerable(), X => X.Field<string>("Manufacturer") == make && X.Field<int>("RuleCount") == 2);

        // The toggle flips the enabled rule to off, and the processor built earlier then allows
        // the 2005 car through the Redis-backed cache.
        service.ToggleFirewallRule(new ServiceRequest<ToggleVehicleFirewallRule>(new ToggleVehicleFirewallRule { ProgramId = 1, RuleId = rule.FirewallRuleId }));
        Assert.False(service.GetFirewallRule(new ServiceRequest<int>(rule.FirewallRuleId)).ResponseData.IsEnabled);
        Assert.True(processor.IsVehicleAllowed(1, 1, NewVehicle(make, 2005)));
        // Deleting the disabled rule leaves only the toggled one listed.
        Assert.False(service.DeleteFirewallRule(new ServiceRequest<DeleteFirewallRuleRequest>(new DeleteFirewallRuleRequest { ProgramId = 1, FirewallRuleId = disabled.FirewallRuleId })).HasErrors);
        Assert.Equal(rule.FirewallRuleId, service.LoadFirewallRules(load).ResponseData.Single().FirewallRuleId);
    }
}
