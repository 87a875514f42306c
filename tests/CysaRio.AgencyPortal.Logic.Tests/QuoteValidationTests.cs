/*
 * Checks which validation rules fail for deliberately broken quotes, using validators the
 * validation factory builds from rule configuration in the test database. Each test starts from
 * ValidQuote, which passes every rule configured for program 1. It changes a few fields and
 * compares the sorted, de-duplicated "rule|scope|identifier" strings from Validate against an
 * exact list, so any extra or missing failure breaks the test. The rule service and factory are
 * static and shared by every test, each reading through a NullCacheProvider. The last test builds
 * a fresh program to show that only added, enabled rules run.
 */
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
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

public class QuoteValidationTests
{
    /// <summary>
    /// Shared with the factory below and used directly by the last test to add and disable rules;
    /// rule configuration comes from the database behind TestSettings.SqlConnection.
    /// </summary>
    private static readonly ValidationRulesService rules = new(new ValidationRulePersistence(new NullCacheProvider(),
        new ValidationRuleProvider(TestSettings.SqlConnection)), NullLogger<ValidationRulesService>.Instance);

    /// <summary>
    /// Builds validators from the catalog and the shared rule service; GetQuoteValidator looks
    /// rules up by program and trigger id.
    /// </summary>
    private static readonly ValidationFactory factory = new(new CatalogService(new CatalogPersistence(new NullCacheProvider(),
        new CatalogProvider(TestSettings.SqlConnection))), rules);

    /// <summary>
    /// Coverage with only the code and limit ids set; the tests build coverage sets from these
    /// pairs to trip the coverage rules.
    /// </summary>
    private static Coverage Cov(int code, int limit) => new() { CoverageCodeId = code, CoverageLimitId = limit };

    /// <summary>
    /// Every field the driver rules check is filled, so only the fields a test changes can fail;
    /// the Uuid "d" + number is the identifier that shows up in failures such as "Driver|d3".
    /// </summary>
    private static Driver NewDriver(int number, int relationship, string license) => new()
    {
        Uuid = "d" + number, DriverNumber = number, RelationshipId = relationship, FirstName = "Pat", LastName = "Lee",
        DateOfBirth = new DateTime(1980, 1, 1), MaritalStatusId = 2, EmploymentStatusId = 1,
        LicenseInfo = new License { LicenseNumber = license, LicenseState = "CA", LicenseStatusId = 1 }
    };

    /// <summary>
    /// The VIN is a 16-character prefix plus the number, so vehicles 1 to 9 get exactly 17
    /// characters and pass the VIN length rule; vehicle 10 would get 18. The Uuid "v" + number
    /// becomes the failure identifier.
    /// </summary>
    private static Vehicle NewVehicle(int number) => new()
    {
        Uuid = "v" + number, VehicleId = number, VehicleNumber = number, VIN = "1HGCM82633A00435" + number, Year = 2020,
        Make = "Honda", Model = "Accord", LicensePlate = "7ABC12" + number, PrimaryUseTypeId = 1, OwnershipTypeId = 1,
        AnnualMileage = 10000, ActualCashValue = 15000, Coverages = [Cov(1001, 1), Cov(1002, 3), Cov(1006, 4), Cov(1007, 5)]
    };

    /// <summary>
    /// A married applicant and spouse, two fully covered vehicles and one garaging address in CA,
    /// effective tomorrow.
    /// </summary>
    private static Quote ValidQuote() => new()
    {
        Uuid = "q", RequestId = TestSettings.Unique("req"), ProgramId = 1, ProgramVersionId = 1, State = "CA", Term = 6, IsRated = true,
        EffectiveDate = DateTimeOffset.UtcNow.AddDays(1), TransactionEffectiveDate = DateTimeOffset.UtcNow.AddDays(1), GaragingAddress = 1,
        Insureds = [new() { Uuid = "i1", FirstName = "Pat", LastName = "Lee", Email = "pat.lee@example.com", CellPhone = "(559) 234-5678" }],
        Locations = [new() { Uuid = "l1", LocationNumber = 1, LocationType = 1, Address1 = "12 Main St", City = "Fresno", State = "CA", PostalCode = "93702" }],
        Drivers = [NewDriver(1, 1, "A1234567"), NewDriver(2, 2, "B7654321")],
        Vehicles = [NewVehicle(1), NewVehicle(2)],
        UnderwritingQuestions = [new() { Uuid = "u1", QuestionListId = 1, Answer = false }, new() { Uuid = "u2", QuestionListId = 2, Answer = false, Comments = "None" }]
    };

    /// <summary>
    /// Validates against program 1's Quote rules; each failure as "rule|scope|identifier".
    /// </summary>
    private static (QuoteValidator Validator, string[] Failures) Validate(Quote quote)
    {
        // A new validator per call, so FailureDetails only holds the failures of this quote.
        var validator = factory.GetQuoteValidator(1, (int)ValidationTriggers.Quote);
        // Every caller passes a broken quote, so a false result is asserted here rather than in
        // each test.
        Assert.False(validator.Validate(quote));
        // Distinct collapses several failures of one rule on one scope, as with the two Mature
        // Driver Discount messages for d1; Order makes the comparison independent of the order
        // rules run in.
        return (validator, validator.FailureDetails.Select(X => $"{X.RuleName}|{X.Scope}|{X.ScopeIdentifier}").Distinct().Order().ToArray());
    }

    /// <summary>
    /// First throws if the rule did not fail, so a missing failure also breaks the test here.
    /// </summary>
    private static string Message(QuoteValidator validator, string ruleName) => validator.FailureDetails.First(X => X.RuleName == ruleName).Message;

    [Fact]
    public void AValidQuotePassesEveryRuleConfiguredForProgramOne()
    {
        var validator = factory.GetQuoteValidator(1, (int)ValidationTriggers.Quote);

        // Pins program 1, the Quote trigger and exactly 43 configured rules; adding or removing a
        // rule for program 1 in the database changes this count.
        Assert.Equal((1, 1, 43), (validator.ProgramId, validator.TriggerId, validator.Rules.Count()));
        Assert.True(validator.Validate(ValidQuote()));
        Assert.Empty(validator.FailureDetails);
    }

    [Fact]
    public void DriversFailOnMissingDataLicencesAgeMatureDiscountSr22AndViolations()
    {
        var quote = ValidQuote();
        var (applicant, spouse) = (quote.Drivers[0], quote.Drivers[1]);
        // Marked mature with no certificate date and born well under 55 years before the effective
        // date, so this driver fails the discount rule twice.
        applicant.IsMatureDriver = true;
        // The conviction date precedes the incident date, and the other violation fields are left
        // empty, giving both violation failures for x1.
        applicant.Violations = [new() { Uuid = "x1", ViolationNumber = 1, IncidentDate = new DateTime(2024, 5, 1), ConvictionDate = new DateTime(2024, 4, 1) }];
        spouse.SR22Requested = true;
        // A license state other than the quote state makes d2 fail the license format rule.
        spouse.LicenseInfo.LicenseState = "NV";
        // The lowercase number matches the applicant's "A1234567" apart from case, yet the
        // duplicate message below names drivers 1 and 3, so the duplicate check ignores case.
        var child = NewDriver(3, 3, "a1234567");
        (child.MaritalStatusId, child.DateOfBirth) = (0, DateTime.Today.AddYears(-10));
        quote.Drivers.Add(child);

        // The child, aged 10 with marital status 0, adds both the under-fifteen failure and the
        // minimum requirements failure for d3.
        var (validator, failures) = Validate(quote);

        Assert.Equal(["Driver Minimum Requirements|Driver|d3", "Drivers License Format Rule|Driver|d2", "Duplicate Drivers License|Quote|",
            "Mature Driver Discount|Driver|d1", "No Drivers Under Fifteen|Driver|d3", "Valid SR22 Rule|Driver|d2",
            "Violation Logical Date Rule|Violation|x1", "Violation Minimum Requirements|Violation|x1"], failures);
        Assert.Equal("Drivers 1, 3 have the same driver's license number: A1234567", Message(validator, "Duplicate Drivers License"));
        Assert.Equal(["Driver 1 must be at least 55 years old on the effective date to qualify for the mature driver discount.",
            "Driver 1 is marked as mature but does not have a certificate date."],
            validator.FailureDetails.Where(X => X.RuleName == "Mature Driver Discount").Select(X => X.Message));
    }

    [Fact]
    public void VehiclesFailOnVinValueSalvageAndMissingData()
    {
        var quote = ValidQuote();
        (quote.Vehicles[0].VIN, quote.Vehicles[0].ActualCashValue, quote.Vehicles[0].IsSalvaged) = ("1HGCM8", 50, true);
        // A blank make counts as missing, so v2 fails minimum requirements.
        quote.Vehicles[1].Make = " ";

        // Vehicle 1 now has a 6-character VIN, a cash value of 50 (below the 100 the rule name
        // suggests) and the salvage flag, each failing its own rule.
        var (validator, failures) = Validate(quote);

        Assert.Equal(["No Salvage Vehicle|Vehicle|v1", "Valid VIN Rule|Vehicle|v1", "Vehicle ACV 100 Rule|Vehicle|v1",
            "Vehicle Minimum Requirements|Vehicle|v2"], failures);
        Assert.Equal("Vehicle 1 has an invalid VIN. VIN must be exactly 17 characters. Current length: 6", Message(validator, "Valid VIN Rule"));
    }

    [Fact]
    public void CoveragesFailWhenOneRequiresAnotherOrExcludesItAndLossPayeesNeedComp()
    {
        var quote = ValidQuote();
        // Vehicle 1 drops code 1001 and adds 1003, 1004, 1005 and 1008; the expected list shows
        // this trips every "requires Bodily Injury" rule, the collision rule and the UMPD/CDW
        // exclusivity rule for v1.
        quote.Vehicles[0].Coverages = [Cov(1002, 3), Cov(1003, 1), Cov(1004, 1), Cov(1005, 1), Cov(1006, 4), Cov(1008, 1)];
        // Vehicle 2 keeps 1001 plus 1006 at limit 0; with the interests below this gives "Loss
        // Payee requires Comp" for v2.
        quote.Vehicles[1].Coverages = [Cov(1001, 1), Cov(1006, 0)];
        // Both interests point at vehicle 2 with InterestTypeId 1, which the rule counts as loss
        // payees (2 in the message); the second has only a blank name, so a2 also fails minimum
        // requirements.
        quote.AdditionalInterests = [new() { Uuid = "a1", VehicleId = 2, VehicleNumber = 2, InterestTypeId = 1, Name = "Bank", Address1 = "1 Way", City = "Fresno", State = "CA", PostalCode = "93702" },
            new() { Uuid = "a2", VehicleId = 2, VehicleNumber = 2, InterestTypeId = 1, Name = "" }];

        var (validator, failures) = Validate(quote);

        Assert.Equal(["Additional Interest Minumum Requirements|AdditionalInterest|a2", "Comprehensive Requires Collision|Vehicle|v1",
            "Loss Payee requires Comp|Vehicle|v2", "Medical Payments Coverage Requires Bodily Injury Coverage|Vehicle|v1",
            "No Liability Only|Quote|", "No Physical Damage Only|Quote|", "Property Damage Coverage Requires Bodily Injury Coverage|Vehicle|v1",
            "Single Loss Payee Per Vehicle|Quote|", "UMPD and CDW Exclusivity Rule|Vehicle|v1",
            "Uninsured Motorist Requires Bodily Injury Coverage|Vehicle|v1"], failures);
        Assert.Equal("Vehicle 2 cannot have more than one Loss Payee. Currently has 2 Loss Payees.", Message(validator, "Single Loss Payee Per Vehicle"));

        // Without any bodily injury, an SR22 request fails, and a vehicle without coverage too.
        (quote.Vehicles[1].Coverages, quote.Drivers[1].SR22Requested, quote.AdditionalInterests) = ([], true, []);
        // Only the failures are needed now, and Contains is used because other rules still fail
        // alongside these two.
        failures = Validate(quote).Failures;
        // This quote-level rule reports the quote Uuid "q" as its identifier, while most
        // quote-level rules leave it empty.
        Assert.Contains("SR22 Requires Liability|Quote|q", failures);
        Assert.Contains("Coverages Minimum Requirements|Vehicle|v2", failures);
    }

    [Fact]
    public void DeletedVehiclesAndCoveragesCountForNoCoverageRule()
    {
        var quote = ValidQuote();
        // Removes the fourth coverage of vehicle 1, and the collision failure for v1 shows deleted
        // coverages count as absent.
        quote.Vehicles[0].Coverages[3].IsDeleted = true;
        // Vehicle 2's deleted 1001 likewise counts as absent, giving the property damage failure
        // for v2.
        quote.Vehicles[1].Coverages = [new() { CoverageCodeId = 1001, CoverageLimitId = 1, IsDeleted = true }, Cov(1002, 3),
            new() { CoverageCodeId = 1006, CoverageLimitId = 4, IsDeleted = true }];
        var removed = NewVehicle(3);
        (removed.IsDeleted, removed.Coverages) = (true, [Cov(1003, 1)]);
        // Vehicle 3 is deleted and has only 1003, yet no failure names v3, so deleted vehicles are
        // left out of the vehicle rules.
        quote.Vehicles.Add(removed);

        Assert.Equal(["Comprehensive Requires Collision|Vehicle|v1", "Property Damage Coverage Requires Bodily Injury Coverage|Vehicle|v2"],
            Validate(quote).Failures);
    }

    [Fact]
    public void DatesFailInThePastTooFarAheadAndBirthAfterTheEffectiveDate()
    {
        var quote = ValidQuote();
        (quote.EffectiveDate, quote.TransactionEffectiveDate) = (DateTimeOffset.UtcNow.AddDays(20), DateTimeOffset.UtcNow.AddDays(-2));
        // A birth date 25 days ahead fails the future birth date rule and, with a negative age,
        // the under-fifteen rule for d2.
        quote.Drivers[1].DateOfBirth = DateTime.Today.AddDays(25);

        var (validator, failures) = Validate(quote);

        Assert.Equal(["Future Effective Date of Birth|Driver|d2", "Future Effective Date Ten Days|Quote|", "No Drivers Under Fifteen|Driver|d2",
            "Transaction Effective Date In Past|Quote|"], failures);
        Assert.Equal("Effective date cannot be more than 10 days in the future.", Message(validator, "Future Effective Date Ten Days"));

        // The past effective date is checked separately because 20 days ahead only trips the
        // ten-day rule; Contains is used since the transaction date still fails as well.
        quote.EffectiveDate = DateTimeOffset.UtcNow.AddDays(-2);
        Assert.Contains("Effective date is in the past|Quote|", Validate(quote).Failures);
    }

    [Fact]
    public void ContactFormatsFailOnABadEmailAndPhone()
    {
        var quote = ValidQuote();
        (quote.Insureds[0].Email, quote.Insureds[0].HomePhone) = ("pat.lee@", "911-234-5678");

        var (validator, failures) = Validate(quote);

        Assert.Equal(["Insured Email Format|Insured|i1", "Insured Phone Number Format|Insured|i1"], failures);
        Assert.Equal("Insured Pat Lee has an invalid Home Phone number", Message(validator, "Insured Phone Number Format"));
    }

    [Fact]
    public void RelationshipsFailForSingleSpousesAMissingSpouseAndAnExcludedApplicant()
    {
        var quote = ValidQuote();
        // Marking both drivers single fails the applicant at quote scope and the spouse at d2
        // scope.
        quote.Drivers.ForEach(X => X.MaritalStatusId = 1);

        Assert.Equal(["Single Applicant No Spouse|Quote|", "Single Spouse Conflict|Driver|d2"], Validate(quote).Failures);

        (quote.Drivers[0].MaritalStatusId, quote.Drivers[0].IsExcluded, quote.Drivers[1].IsDeleted) = (2, true, true);
        // The applicant is married and excluded and the spouse deleted, so the deleted spouse does
        // not count and the excluded applicant fails the rated check.
        var (validator, failures) = Validate(quote);
        Assert.Equal(["Applicant not Rated Rule|Driver|d1", "Married Applicant Requires Spouse|Driver|d1"], failures);
        Assert.Equal("Driver 1 is marked as Married but there is no Spouse driver on the quote.", Message(validator, "Married Applicant Requires Spouse"));
    }

    [Fact]
    public void LocationsFailOnAnotherStateAGarageTooManyAndMissingData()
    {
        var quote = ValidQuote();
        quote.Locations[0].State = "NV";
        // A second location with the same LocationType and no City fails minimum requirements for
        // l2 and makes two garaging addresses.
        quote.Locations.Add(new() { Uuid = "l2", LocationNumber = 2, LocationType = 1, Address1 = "9 Elm St", State = "CA", PostalCode = "93701" });

        var (validator, failures) = Validate(quote);

        // The garaging-count rule reports the quote's RequestId as its identifier, unlike the
        // other quote-level rules.
        Assert.Equal(["Garaging State Rule|Location|l1", "Location meets minimum requirements|Location|l2",
            $"Only One Garaging Address Allowed|Quote|{quote.RequestId}"], failures);
        Assert.Equal("Location 1 is marked as a garaging address but is in state 'NV' while the quote state of jurisdiction is 'CA'.", Message(validator, "Garaging State Rule"));
    }

    [Fact]
    public void QuoteInformationFailsWithoutAnInsuredAndWithUnderwritingAnswersRefusedOrUnexplained()
    {
        var quote = ValidQuote();
        // With no insured, two quote-level rules fail, each with an empty identifier.
        quote.Insureds.Clear();
        (quote.UnderwritingQuestions[0].Answer, quote.UnderwritingQuestions[1].Comments) = (true, " ");

        // An answer of true on u1 and a blank comment on u2 each fail the completeness rule,
        // reported at Quote scope with the question Uuid.
        var (validator, failures) = Validate(quote);

        Assert.Equal(["Minimum Viable Auto Quote|Quote|", "Quote meets minimum requirements|Quote|",
            "Underwriting Questions Complete|Quote|u1", "Underwriting Questions Complete|Quote|u2"], failures);
        Assert.Equal("Quote must have at least one Insured.", Message(validator, "Minimum Viable Auto Quote"));
    }

    [Fact]
    public void FirewallAndWatchlistResultsInMetadataFailTheirDriversAndVehicles()
    {
        var quote = ValidQuote();
        // The metadata values are compared without regard to case: "fail" and "FAIL" both fail,
        // "pass" passes, and a watchlist result of "Block" fails the driver.
        quote.Drivers[0].Metadata.Set("Passes Driver Firewall Evaluation", "fail");
        quote.Drivers[1].Metadata.Set("WatchlistMatchResult", "Block");
        quote.Vehicles[1].Metadata.Set("Passes Vehicle Firewall Evaluation", "FAIL");
        quote.Vehicles[0].Metadata.Set("Passes Vehicle Firewall Evaluation", "pass");

        var (validator, failures) = Validate(quote);

        Assert.Equal(["Driver Firewall Rule|Driver|d1", "Vehicle Firewall Rule|Vehicle|v2", "Watchlist Validation|Driver|d2"], failures);
        // Each message ends with a short tag per rule, so the messages alone tell the three rules
        // apart.
        Assert.Equal(["Driver 1 could not be rated. (dfw)", "Driver 2 could not be rated. (dwl)", "Vehicle 2 could not be rated. (vfw)"],
            validator.FailureDetails.Select(X => X.Message).Order());
    }

    [Fact]
    public void OnlyConfiguredEnabledRulesRunAndNoConfigurationGivesNoValidator()
    {
        // A fresh id has no rules configured, and for it the factory returns null rather than an
        // empty validator.
        int program = Db.UniqueId();
        Assert.Null(factory.GetQuoteValidator(program, (int)ValidationTriggers.Quote));

        // Lists every rule with its configuration for the new program, which is used here only to
        // find rule ids by name.
        var all = rules.SelectAllRulesWithConfiguration(new(new SelectTriggerRulesRequest { ProgramId = program, TriggerId = (int)ValidationTriggers.Quote })).ResponseData;
        var (email, phone) = (all.Single(X => X.RuleName == "Insured Email Format").RuleId, all.Single(X => X.RuleName == "Insured Phone Number Format").RuleId);
        foreach (int rule in new[] { email, phone })
            Assert.False(rules.AddValidationRule(new(new AddValidatorRuleRequest { ProgramId = program, TriggerId = (int)ValidationTriggers.Quote, RuleId = rule })).HasErrors);
        // Email is added and then disabled, so its bad address must not be reported.
        Assert.False(rules.SetEnableRule(new(new SetEnabledRequest { ProgramId = program, TriggerId = (int)ValidationTriggers.Quote, RuleId = email, IsEnabled = false })).HasErrors);

        var quote = ValidQuote();
        (quote.Insureds[0].Email, quote.Insureds[0].HomePhone, quote.Locations) = ("pat.lee@", "911-234-5678", []);
        // Created after the configuration changes so it sees both rules and the disabled flag.
        var validator = factory.GetQuoteValidator(program, (int)ValidationTriggers.Quote);

        // The empty location list and bad email raise nothing, so only the configured, enabled
        // phone rule ran.
        Assert.False(validator.Validate(quote));
        Assert.Equal("Insured Phone Number Format", validator.FailureDetails.Single().RuleName);
    }
}
