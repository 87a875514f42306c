/*
 * Runs program 1's rating pipeline and its parts against the test database: the full rate
 * processor with its agency, firewall and watchlist checks, payment plans, county liability
 * evaluation, program version selection, and the violation transformers and history evaluator. The
 * catalog is static, while the settings and firewall services are instance fields that tests write
 * rows through. Agency settings, rules, watchlist entries, counties and versions are keyed by
 * unique values, so rows left by earlier runs do not affect other tests. The rate tests read
 * processor.Quote, which the processor works on as a copy of the quote passed in.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Processors;
using CysaRio.AgencyPortal.Logic.Processors.Evaluation;
using CysaRio.AgencyPortal.Logic.Processors.Rating;
using CysaRio.AgencyPortal.Logic.Processors.Rating.Interfaces;
using CysaRio.AgencyPortal.Logic.Processors.Transformer;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Rules.Transformation;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Transformers.Interfaces;
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Persistence;
using CysaRio.Quoting.Framework.Providers;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class RatingTests
{
    private static readonly string sql = TestSettings.SqlConnection;
    private static readonly CatalogService catalog = new(new CatalogPersistence(new NullCacheProvider(), new CatalogProvider(sql)));
    /// <summary>
    /// Kept as a field so tests can upsert agency program settings that the processor then reads.
    /// </summary>
    private readonly AgencySiteSettingsPersistence settings = new(new NullCacheProvider(), new AgencySiteSettingsProvider(sql));
    /// <summary>
    /// Lets tests save driver firewall rules that the processor's firewall factory evaluates.
    /// </summary>
    private readonly DriverFirewallService driverFirewall = new(new DriverFirewallPersistence(new NullCacheProvider(), new DriverFirewallRuleProvider(sql)), NullLogger<DriverFirewallService>.Instance);
    /// <summary>
    /// Lets tests add watchlist entries that the watchlist processor matches against drivers.
    /// </summary>
    private readonly WatchlistService watchlist = new(NullLogger<WatchlistService>.Instance, new WatchlistPersistence(new WatchlistProvider(sql), new NullCacheProvider()));
    /// <summary>
    /// Lets tests save vehicle firewall rules; it also reads the catalog through its own
    /// persistence.
    /// </summary>
    private readonly VehicleFirewallService vehicleFirewall = new(NullLogger<VehicleFirewallService>.Instance,
        new VehicleFirewallPersistence(new NullCacheProvider(), new VehicleFirewallRuleProvider(sql)), new CatalogPersistence(new NullCacheProvider(), new CatalogProvider(sql)));

    /// <summary>
    /// Program 1's rate processor, wired as a caller wires it.
    /// </summary>
    private IRateProcessor NewProcessor() => new RateProcessorFactory(NullLogger<AbstractRateProcessor>.Instance,
        new WatchlistProcessorFactory(watchlist), catalog, new DriverFirewallFactory(driverFirewall, catalog),
        new VehicleFirewallFactory(vehicleFirewall, catalog),
        new AgencySiteSettingsService(NullLogger<AgencySiteSettingsService>.Instance, settings), new QuoteTransformationFactory(catalog),
        new ValidationFactory(catalog, new ValidationRulesService(new ValidationRulePersistence(new NullCacheProvider(), new ValidationRuleProvider(sql)), NullLogger<ValidationRulesService>.Instance)),
        null).CreateRateProcessor(1);

    /// <summary>
    /// Born age years and one day ago, so on today's date the driver is exactly that age; unique
    /// names and license numbers keep watchlist entries from other tests from matching.
    /// </summary>
    private static Driver NewDriver(int age) => new() { Uuid = Guid.NewGuid().ToString(), FirstName = TestSettings.Unique("F"), LastName = TestSettings.Unique("L"),
        DateOfBirth = DateTime.Today.AddYears(-age).AddDays(-1), LicenseInfo = new License { LicenseNumber = TestSettings.Unique("D"), LicenseStatusId = 1, DateLicensed = DateTime.Today.AddYears(-10) } };

    /// <summary>
    /// A six-month quote garaged in the county, with one vehicle of a make no firewall rule names,
    /// carrying bodily injury (limit 1) and property damage (limit 3).
    /// </summary>
    private static Quote NewQuote(QuoteType type, string county, params Driver[] drivers) => new()
    {
        ProducerCode = TestSettings.Unique("P"), QuoteTypeId = type, EffectiveDate = DateTimeOffset.Now, Term = 6, GaragingAddress = 1,
        Locations = [new Location { LocationNumber = 1, County = county }], Drivers = [.. drivers],
        Vehicles = [new Vehicle { VehicleNumber = 1, Make = TestSettings.Unique("M"),
            Coverages = [new Coverage { CoverageCodeId = 1001, CoverageLimitId = 1 }, new Coverage { CoverageCodeId = 1002, CoverageLimitId = 3 }] }]
    };

    /// <summary>
    /// The conviction date is optional, which the transformer tests rely on to leave it null.
    /// </summary>
    private static Violation NewViolation(int item, DateTime incident, DateTime? conviction = null) => new() { ViolationListId = item, IncidentDate = incident, ConvictionDate = conviction };

    [Fact]
    public void ANewBusinessQuoteIsRatedForAnEnabledAgencyAndRefusedOnceItIsDisabled()
    {
        var quote = NewQuote(QuoteType.NewBusiness, "Kern", NewDriver(40));
        // A validation left over from an earlier run; rating should mark it deleted on the
        // processed copy only.
        quote.Validations.Add(new Validation { RuleName = "Left over", IsApproved = false });
        // A unique agency whose code equals the quote's producer code, enabled for program 1 with
        // a six-month term, so the agency check passes.
        var enabled = new AgencyProgramSettings { AgencyId = Db.UniqueId(), AgencyCode = quote.ProducerCode, ProgramId = 1, Term = 6, IsEnabled = true };
        settings.UpsertProgramSetting(enabled);
        // Built after the upsert so its settings lookup sees the enabled row.
        var processor = NewProcessor();

        Assert.Equal(RateProcessorResults.Success, processor.RateOnly(quote));
        Assert.Equal((1, 1, 6), (processor.Quote.ProgramVersionId, processor.ProgramVersionId, processor.Term));
        // The two coverages are priced at 1 and 6, and the plan total below is their sum, 7.
        Assert.Equal([1m, 6m], processor.Quote.Vehicles[0].Coverages.Select(X => X.Premium));
        Assert.Equal(7m, processor.Quote.PaymentPlan.TotalPremium);
        Assert.True(processor.Quote.Validations.Single().IsDeleted);
        // The caller's quote keeps its validation untouched, which shows the processor rated a
        // copy.
        Assert.False(quote.Validations.Single().IsDeleted);

        enabled.IsEnabled = false;
        settings.UpsertProgramSetting(enabled);
        // The same agency, now disabled, fails the agency check before any rating.
        Assert.Equal(RateProcessorResults.FailedAgencyEval, NewProcessor().RateOnly(quote));
    }

    [Fact]
    public void DriversBlockedByAFirewallRuleOrByTheWatchlistAreMarkedAndStopTheRate()
    {
        // A unique county, so the firewall rule saved here applies only to this test's quote.
        string county = TestSettings.Unique("C");
        Assert.False(driverFirewall.SaveRule(new ServiceRequest<DriverFirewallRule>(new DriverFirewallRule
            { ProgramId = 1, RuleName = "Young", Priority = 1, IsEnabled = true, County = county, AgeStart = 16, AgeEnd = 24, AllowPhysicalDamage = true })).HasErrors);
        // The young driver, aged 20, falls inside the rule's 16 to 24 range in that county; the
        // watched driver, aged 40, falls outside it.
        Driver young = NewDriver(20), watched = NewDriver(40);
        // A birth date no test driver has, so the entries earlier runs leave never score another driver.
        watchlist.CreateWatchlist(new ServiceRequest<Watchlist>(new Watchlist { FirstName = watched.FirstName, LastName = watched.LastName, Address = "1 Main",
            DriverLicenseNumber = watched.LicenseInfo.LicenseNumber, DateOfBirth = new DateTime(1950, 1, 1), ReasonCodeId = 1 }));
        var processor = NewProcessor();

        // Either block is enough to fail quote validation, so the rate stops.
        Assert.Equal(RateProcessorResults.FailedQuoteValidation, processor.RateOnly(NewQuote(QuoteType.Bridged, county, young, watched)));
        // Each driver carries its own results: the young one fails the firewall with no watchlist
        // result, and the watched one passes the firewall but is blocked by the watchlist.
        Assert.Equal([("fail", ""), ("pass", "Block")], processor.Quote.Drivers.Select(X =>
            (X.Metadata.Get<string>("Passes Driver Firewall Evaluation"), X.Metadata.Get<string>("WatchlistMatchResult"))));
        // One validation per blocked driver, in driver order, naming the rule and the driver's
        // Uuid.
        Assert.Equal([("Driver Firewall Rule", young.Uuid), ("Watchlist Validation", watched.Uuid)], processor.Quote.Validations.Select(X => (X.RuleName, X.ScopeIdentifier)));
    }

    [Fact]
    public void AVehicleTheVehicleFirewallRefusesStopsTheRate()
    {
        var quote = NewQuote(QuoteType.Bridged, "Kern", NewDriver(40));
        // The rule names the quote's unique make with AllVehicles set, so it covers whatever model
        // the vehicle has.
        Assert.False(vehicleFirewall.SaveFirewallRule(new ServiceRequest<VehicleFirewallRule>(new VehicleFirewallRule
            { ProgramId = 1, Manufacturer = quote.Vehicles[0].Make, RuleName = "Every model", IsEnabled = true, Priority = 1, AllVehicles = true })).HasErrors);
        var processor = NewProcessor();

        Assert.Equal(RateProcessorResults.FailedQuoteValidation, processor.RateOnly(quote));
        Assert.Equal("fail", processor.Quote.Vehicles[0].Metadata.Get<string>("Passes Vehicle Firewall Evaluation"));
        Assert.Equal(["Vehicle Firewall Rule"], processor.Quote.Validations.Select(X => X.RuleName));
    }

    [Fact]
    public void APlanIsPricedFromTheLiveCoveragesWithItsDownPaymentAndInstallmentsOrPaidInFull()
    {
        // Only live coverages on live vehicles count: 1000 + 200 = 1200, leaving out the deleted
        // 50 coverage and the deleted vehicle's 500.
        var quote = new Quote { ProgramId = 1, ProgramVersionId = 1, Vehicles = [
            new Vehicle { Coverages = [new Coverage { Premium = 1000m }, new Coverage { Premium = 200m }, new Coverage { Premium = 50m, IsDeleted = true }] },
            new Vehicle { IsDeleted = true, Coverages = [new Coverage { Premium = 500m }] }] };
        IPaymentPlanProcessor processor = new PaymentPlanProcessorFactory(catalog).Create(1);

        // Plan 2 takes a 240 down payment, 20% of 1200, and spreads the remaining 960 over 5
        // payments of 192.
        var monthly = processor.GetRateDetails(quote, 2);
        Assert.Equal((1200m, 240m, 192m, 5), (monthly.TotalPremium, monthly.DownPaymentAmount, monthly.MonthlyPayment, monthly.NumberOfPayments));
        // Plan 1 is paid in full: the whole 1200 is due up front and there is no monthly payment.
        var full = processor.GetRateDetails(quote, 1);
        Assert.Equal((1200m, 1200m, 0m), (full.TotalPremium, full.DownPaymentAmount, full.MonthlyPayment));
        Assert.Equal([1, 3], processor.LoadPaymentPlans(1, 1, 12).Select(X => X.PaymentPlanListId));
        // An unknown plan id throws; Assert.Throws requires the exact Exception type, not a
        // subclass.
        Assert.Throws<Exception>(() => processor.GetRateDetails(quote, 99));
    }

    [Fact]
    public void LiabilityIsRefusedOnlyInTheCountyThatForbidsIt()
    {
        var service = new ProgramManagementService(NullLogger<ProgramManagementService>.Instance, new ProgramManagementPersistence(new NullCacheProvider(), new ProgramManagementProvider(sql)));
        const string insert = "INSERT INTO [Portal].[Counties] ([ProgramId], [CountyName], [AllowLiability]) OUTPUT INSERTED.[CountyId] VALUES (1, @Name, @Allow)";
        // Inserts a county for program 1 with the given allowance under a unique name and reads it
        // back through the service.
        CountyDetails County(int allowance) => service.GetCountyById(new ServiceRequest<int>(Db.Insert(insert, ("@Name", TestSettings.Unique("C")), ("@Allow", allowance)))).ResponseData;
        var program = service.GetProgramDetails(new ServiceRequest<int>(1)).ResponseData;
        // The quote's county is left empty because the evaluator is handed the county directly.
        var quote = NewQuote(QuoteType.NewBusiness, "", NewDriver(40));
        (quote.ProgramId, quote.ProgramVersionId) = (1, 1);
        var factory = new ProgramEvaluatorFactory(catalog);

        // A county whose allowance is No yields AllowLiability, the result that reports liability
        // refused; Inherit yields Clear.
        Assert.Equal(ProgramEvaluationResult.AllowLiability, factory.CreateProgramEvaluator(program, County((int)AllowanceType.No), null).Evaluate(quote));
        Assert.Equal(ProgramEvaluationResult.Clear, factory.CreateProgramEvaluator(program, County((int)AllowanceType.Inherit), null).Evaluate(quote));
    }

    [Fact]
    public void TheVersionInForceOnADateIsChosenAndADateBeforeTheFirstThrows()
    {
        int program = Db.UniqueId();
        const string insert = "INSERT INTO [Catalogs].[ProgramVersions] ([ProgramVersionId], [ProgramId], [EffectiveDate]) OUTPUT INSERTED.[ProgramVersionId] VALUES (@Id, @Program, @Date)";
        // Two versions one year apart for a fresh program id, so only these rows are considered.
        int first = Db.Insert(insert, ("@Id", Db.UniqueId()), ("@Program", program), ("@Date", new DateTime(2024, 1, 1)));
        int second = Db.Insert(insert, ("@Id", Db.UniqueId()), ("@Program", program), ("@Date", new DateTime(2025, 1, 1)));

        // A date before the second version's start picks the first, and the second's own start
        // date picks the second, so a version applies from its effective date onward.
        Assert.Equal(first, ProgramVersionSelector.GetProgramVersionId(program, new DateTime(2024, 12, 31), catalog));
        Assert.Equal(second, ProgramVersionSelector.GetProgramVersionId(program, new DateTime(2025, 1, 1), catalog));
        // A date before the earliest version has no version to choose and throws a plain
        // Exception.
        Assert.Throws<Exception>(() => ProgramVersionSelector.GetProgramVersionId(program, new DateTime(2023, 12, 31), catalog));
    }

    [Fact]
    public void AnAccidentWithoutAConvictionDateGetsItsIncidentDateAndOtherViolationsWithoutOneAreDropped()
    {
        var incident = DateTime.Today.AddYears(-1);
        var driver = NewDriver(40);
        // Item 8 without a conviction date, item 9 without one, and item 9 with one set nine days
        // after the incident.
        driver.Violations = [NewViolation(8, incident), NewViolation(9, incident), NewViolation(9, incident, incident.AddDays(9))];
        var quote = NewQuote(QuoteType.NewBusiness, "", driver);
        (quote.ProgramId, quote.ProgramVersionId) = (1, 1);

        var violations = new QuoteTransformationFactory(catalog).GetTransformer(1).Transform(quote).Drivers[0].Violations;
        // Item 8 takes its incident date as the conviction date, the undated item 9 is deleted
        // with its date still null, and the dated item 9 is kept unchanged.
        Assert.Equal([(incident, false), (null, true), (incident.AddDays(9), false)], violations.Select(X => (X.ConvictionDate, X.IsDeleted)));
    }

    /// <summary>
    /// Carries only the CAGoodDriver rule, so the transform below shows that rule's effect alone.
    /// </summary>
    private class GoodDriverTransformer : AbstractRateTransformer
    {
        public GoodDriverTransformer(CatalogService catalogService) : base(catalogService) => Rules.Add(new CAGoodDriver(this));
    }

    [Fact]
    public void CAGoodDriverMarksACleanDriverAndOneRenewedInTimeAndNotOneWithARecentDUIOrALateRenewal()
    {
        Driver clean = NewDriver(40), dui = NewDriver(40), renewed = NewDriver(40), late = NewDriver(40);
        // A violation of item 6 convicted ten months ago, which the test name treats as a recent
        // DUI, disqualifies this driver.
        dui.Violations = [NewViolation(6, DateTime.Today.AddYears(-1), DateTime.Today.AddMonths(-10))];
        var expired = DateTime.Today.AddYears(-1);
        // Item 3 followed by item 4 one day later counts as renewing in time; the same pair 60
        // days apart counts as late and disqualifies.
        renewed.Violations = [NewViolation(3, expired, expired), NewViolation(4, expired.AddDays(1), expired.AddDays(1))];
        late.Violations = [NewViolation(3, expired, expired), NewViolation(4, expired.AddDays(60), expired.AddDays(60))];
        var quote = NewQuote(QuoteType.NewBusiness, "", clean, dui, renewed, late);
        (quote.ProgramId, quote.ProgramVersionId) = (1, 1);

        Assert.Equal([true, false, true, false], new GoodDriverTransformer(catalog).Transform(quote).Drivers.Select(X => X.IsGoodDriver));
    }

    [Fact]
    public void DriverHistoryKeepsTheMostSevereAccidentOfADayWithinThreeYearsAndScoresIt()
    {
        var day = DateTime.Today.AddYears(-1);
        var driver = NewDriver(40);
        driver.Violations = [NewViolation(8, day), NewViolation(7, day), NewViolation(7, DateTime.Today.AddYears(-4)), NewViolation(9, day)];
        // Points are zeroed first, so any point seen below was set by Evaluate, which changes the
        // driver in place.
        driver.Violations.ForEach(X => X.Points = 0);

        new ProgramDriverHistoryEvaluator(catalog).Evaluate(driver, DateTime.Today);
        // Of the three same-day accidents only item 7, the second entry, keeps a point, and the
        // item 7 from four years ago, outside three years, gets none.
        Assert.Equal([0, 1, 0, 0], driver.Violations.Select(X => X.Points));
        Assert.Equal(ViolationSeverity.PointValue5, driver.Violations[1].SeverityId);
    }
}
