/*
 * Drives one fixed ACORD personal-auto quote request through the serializer factory and the
 * ACORD-to-quote converter, then checks the mapped quote and the XML responses built from it.
 * Catalog lookups go straight to the test SQL database because the cache provider stores nothing,
 * so the expected ids depend on the catalog rows there. Both tests start from a fresh quote made
 * by Convert, so changes one test makes to its quote never reach the other.
 */
using System.Xml;
using CysaRio.AgencyPortal.Logic.Acord;
using CysaRio.AgencyPortal.Logic.Models;
using CysaRio.AgencyPortal.Logic.Processors.Bridging;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Persistence;
using CysaRio.Quoting.Framework.Providers;
using CysaRio.Quoting.Framework.Services;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class AcordTests
{
    /// <summary>
    /// Resolves the request's ACORD codes for relationships, body types, coverages and violations
    /// into the numeric ids the assertions expect; with the null cache every lookup is read from
    /// the database.
    /// </summary>
    private readonly CatalogService catalogs = new CatalogService(new CatalogPersistence(new NullCacheProvider(), new CatalogProvider(TestSettings.SqlConnection)));
    /// <summary>
    /// Picks a serializer from the loaded document itself, so requests and responses are read
    /// through the same factory.
    /// </summary>
    private readonly AcordSerializerFactory serializers = new AcordSerializerFactory();

    /// <summary>
    /// Two drivers and two vehicles: the second driver has no licensed date and holds the only
    /// violation, linked by DriverRef, and the first vehicle carries the lienholder and a towing
    /// coverage that the conversion is expected to drop.
    /// </summary>
    private const string Request = """
        <ACORD><InsuranceSvcRq><PersAutoPolicyQuoteInqRq>
          <Producer><ProducerInfo><ContractNumber>AG100</ContractNumber></ProducerInfo></Producer>
          <InsuredOrPrincipal>
            <GeneralPartyInfo>
              <NameInfo><PersonName><GivenName>Ana</GivenName><Surname>Lopez</Surname></PersonName></NameInfo>
              <Addr><AddrTypeCd>MailingAddress</AddrTypeCd><Addr1>PO Box 9</Addr1><City>Fresno</City><StateProvCd>CA</StateProvCd><PostalCode>93701-1234</PostalCode></Addr>
              <Communications><PhoneInfo><PhoneTypeCd>Cell</PhoneTypeCd><PhoneNumber>+1 (559) 555-0100</PhoneNumber></PhoneInfo></Communications>
            </GeneralPartyInfo>
            <InsuredOrPrincipalInfo><PersonInfo><GenderCd>F</GenderCd><BirthDt>1985-04-02</BirthDt></PersonInfo></InsuredOrPrincipalInfo>
          </InsuredOrPrincipal>
          <PersPolicy>
            <ContractTerm><EffectiveDt>2026-12-20</EffectiveDt><DurationPeriod><NumUnits>12</NumUnits></DurationPeriod></ContractTerm>
            <PaymentOption><DownPaymentPct>25</DownPaymentPct><NumPayments>10</NumPayments></PaymentOption>
          </PersPolicy>
          <Location><Addr><AddrTypeCd>StreetAddress</AddrTypeCd><Addr1>12 Main St APT 4</Addr1><City>Fresno</City><StateProvCd>CA</StateProvCd><PostalCode>93702</PostalCode></Addr></Location>
          <PersAutoLineBusiness>
            <PersDriver id="D1">
              <GeneralPartyInfo><NameInfo><PersonName><GivenName>Ana</GivenName><Surname>Lopez</Surname></PersonName></NameInfo></GeneralPartyInfo>
              <DriverInfo><PersonInfo><BirthDt>1985-04-02</BirthDt><MaritalStatusCd>M</MaritalStatusCd></PersonInfo>
                <DriversLicense><LicensedDt>2003-05-01</LicensedDt><DriversLicenseNumber>D1234567</DriversLicenseNumber><StateProvCd>CA</StateProvCd><LicenseClassCd>Active</LicenseClassCd></DriversLicense></DriverInfo>
              <PersDriverInfo><DriverRelationshipToApplicantCd>IN</DriverRelationshipToApplicantCd></PersDriverInfo>
            </PersDriver>
            <PersDriver id="D2">
              <GeneralPartyInfo><NameInfo><PersonName><GivenName>Luis</GivenName><Surname>Lopez</Surname></PersonName></NameInfo></GeneralPartyInfo>
              <DriverInfo><PersonInfo><BirthDt>1984-01-15</BirthDt><MaritalStatusCd>M</MaritalStatusCd></PersonInfo>
                <DriversLicense><DriversLicenseNumber>D7654321</DriversLicenseNumber><StateProvCd>CA</StateProvCd><LicenseClassCd>Active</LicenseClassCd></DriversLicense></DriverInfo>
              <PersDriverInfo><DriverRelationshipToApplicantCd>SP</DriverRelationshipToApplicantCd></PersDriverInfo>
            </PersDriver>
            <PersVeh id="V1"><Manufacturer>HONDA</Manufacturer><Model>ACCORD</Model><ModelYear>2018</ModelYear><VehBodyTypeCd>sedan</VehBodyTypeCd>
              <AdditionalInterest><GeneralPartyInfo><NameInfo><CommlName><CommercialName>First Bank</CommercialName></CommlName></NameInfo></GeneralPartyInfo>
                <AdditionalInterestInfo><NatureInterestCd>LOSSP</NatureInterestCd></AdditionalInterestInfo></AdditionalInterest>
              <Coverage><CoverageCd>BI</CoverageCd><Limit><FormatInteger>15000</FormatInteger><LimitAppliesToCd>PerPerson</LimitAppliesToCd></Limit><Limit><FormatInteger>30000</FormatInteger><LimitAppliesToCd>PerAcc</LimitAppliesToCd></Limit></Coverage>
              <Coverage><CoverageCd>COLL</CoverageCd><Deductible><FormatInteger>500</FormatInteger></Deductible></Coverage>
              <Coverage><CoverageCd>TOWING</CoverageCd></Coverage>
            </PersVeh>
            <PersVeh id="V2"><Manufacturer>FORD</Manufacturer><Model>F150</Model><ModelYear>2015</ModelYear><VehBodyTypeCd>Pickup</VehBodyTypeCd>
              <Coverage><CoverageCd>BI</CoverageCd><Limit><FormatInteger>30000</FormatInteger><LimitAppliesToCd>PerPerson</LimitAppliesToCd></Limit><Limit><FormatInteger>60000</FormatInteger><LimitAppliesToCd>PerAcc</LimitAppliesToCd></Limit></Coverage>
            </PersVeh>
            <AccidentViolation DriverRef="D2"><AccidentViolationCd>22350</AccidentViolationCd><AccidentViolationDt>2025-06-01</AccidentViolationDt><ConvictionDt>2025-07-01</ConvictionDt></AccidentViolation>
          </PersAutoLineBusiness>
        </PersAutoPolicyQuoteInqRq></InsuranceSvcRq></ACORD>
        """;

    /// <summary>
    /// Parses the request, lets the factory choose a serializer from the document, deserializes it
    /// and converts the result with the shared catalogs; each call returns a new quote.
    /// </summary>
    private Quote Convert()
    {
        var document = new XmlDocument();
        document.LoadXml(Request);
        var acord = serializers.GetSerializer(document).Deserialize(document);
        return new AcordToQuoteFactory().CreateConverter(acord, catalogs).ConvertToQuote();
    }

    [Fact]
    public void ARequestIsConvertedIntoAQuote()
    {
        var quote = Convert();

        // Program and version ids are not in the request, so the expected 1 and 1 come from the
        // converter and catalogs; the term is the contract duration in months.
        Assert.Equal((1, 1, "AG100", 12), (quote.ProgramId, quote.ProgramVersionId, quote.ProducerCode, quote.Term));
        Assert.Equal(new DateTime(2026, 12, 20), quote.EffectiveDate.DateTime);
        // The effective date is expected at midnight with a fixed offset of minus seven hours
        // rather than UTC, so comparing the instant alone would miss a change of offset.
        Assert.Equal(TimeSpan.FromHours(-7), quote.EffectiveDate.Offset);
        // The payment plan list id is resolved from the catalog, while the payment count is copied
        // from the request's NumPayments.
        Assert.Equal((3, 10), (quote.PaymentPlan.PaymentPlanListId, quote.PaymentPlan.NumberOfPayments));
        // The phone is expected as ten digits, with punctuation, spaces and the leading country
        // code stripped.
        Assert.Equal(("Ana", "5595550100"), (quote.Insureds.Single().FirstName, quote.Insureds.Single().CellPhone));

        Assert.Equal(new[] { "Ana", "Luis" }, quote.Drivers.Select(X => X.FirstName));
        // Relationship codes IN and SP are expected to map to 1 and 2, and the Active license
        // class to status 1.
        Assert.Equal((1, 2, "D1234567", 1), (quote.Drivers[0].RelationshipId, quote.Drivers[1].RelationshipId, quote.Drivers[0].LicenseInfo.LicenseNumber, quote.Drivers[0].LicenseInfo.LicenseStatusId));
        // The applicant driver shares its Uuid with the insured, so both records stand for the
        // same person.
        Assert.Equal(quote.Insureds[0].Uuid, quote.Drivers[0].Uuid);
        Assert.Empty(quote.Drivers[0].Violations);
        // The violation follows DriverRef D2 to the second driver; its code is looked up in the
        // catalog as 9, and the incident and conviction dates are copied unchanged.
        var violation = quote.Drivers[1].Violations.Single();
        Assert.Equal((9, new DateTime(2025, 6, 1), new DateTime(2025, 7, 1)), (violation.ViolationListId, violation.IncidentDate, violation.ConvictionDate));

        // Body type matching is expected to ignore case, since the request sends sedan and Pickup.
        Assert.Equal(new[] { 1, 3 }, quote.Vehicles.Select(X => X.BodyTypeId));
        // Only two of the first vehicle's three coverages survive; the two BI limits together
        // select one limit id and the COLL deductible selects its own.
        Assert.Equal(new[] { (1001, 1), (1007, 5) }, quote.Vehicles[0].Coverages.Select(X => (X.CoverageCodeId, X.CoverageLimitId)));
        // The second vehicle's higher BI limits select limit id 2, so the pair of limits, not the
        // coverage code alone, decides the id.
        Assert.Equal(2, quote.Vehicles[1].Coverages.Single().CoverageLimitId);
        var lienholder = quote.AdditionalInterests.Single();
        // Vehicle number 1 comes from the interest being nested inside the first PersVeh.
        Assert.Equal((1, 1, "First Bank"), (lienholder.VehicleNumber, lienholder.InterestTypeId, lienholder.Name));

        // GaragingAddress and MailingAddress hold location numbers, so each is matched to its
        // location entry; Single fails if a number is missing or repeated.
        var garaging = quote.Locations.Single(X => X.LocationNumber == quote.GaragingAddress);
        var mailing = quote.Locations.Single(X => X.LocationNumber == quote.MailingAddress);
        // The unit designator in the street line is expected rewritten to a # sign with a double
        // space, and the garaging ZIP stays as sent.
        Assert.Equal((1, "12 Main St  # 4", "93702"), (garaging.LocationType, garaging.Address1, garaging.PostalCode));
        // The mailing ZIP+4 is expected cut to its first five digits.
        Assert.Equal((2, "93701"), (mailing.LocationType, mailing.PostalCode));
    }

    [Fact]
    public void TheResponsesCarryThePaymentOptionsCoveragesOrTheError()
    {
        var quote = Convert();
        // Every coverage gets a premium of 100 so totals can be traced: the first vehicle's two
        // coverages sum to 200.
        foreach (var coverage in quote.Vehicles.SelectMany(X => X.Coverages)) coverage.Premium = 100m;
        // A null coverage list checks that the builder still writes the vehicle, with only the fee
        // coverage and a zero amount.
        quote.Vehicles[1].Coverages = null;
        var plans = catalogs.GetPaymentPlans(1, 1);
        // Single throws unless exactly one default 12-month plan exists for program 1 version 1.
        var plan = plans.Single(X => X.Term == 12 && X.IsDefault);
        var builder = serializers.GetResponseBuilder(catalogs);

        // The deposit of 75 against the 300 total matches the expected 25 percent down payment,
        // and the 225 left over ten payments matches the 22.5 monthly premium.
        string xml = builder.BuildSuccessResponse("req-1", quote,
            [new PaymentPlanViewModel { PlanName = plan.Description, ProgramPaymentPlanListId = plan.ProgramPaymentPlanListId, Deposit = 75m, MonthlyPremium = 22.5m, TotalPremium = 300m }],
            plans, ["Check the garaging ZIP"]);
        var response = new XmlDocument();
        response.LoadXml(xml);
        // The response is read back through the same factory, so the assertions check the
        // serialized XML rather than the builder's objects.
        var read = serializers.GetSerializer(response).Deserialize(response).InsuranceSvcRs.PersAutoPolicyQuoteInqRs;

        var option = read.PersPolicy.PaymentOption.Single();
        // Down payment percent and payment count come back as the strings 25 and 10, and the test
        // expects two installment entries.
        Assert.Equal(("25", "10", 2), (option.DownPaymentPct, option.NumPayments, option.InstallmentInfo.Count));
        Assert.Equal(("2026-12-20", "12"), (read.PersPolicy.ContractTerm.EffectiveDt, read.PersPolicy.ContractTerm.DurationPeriod.NumUnits));
        // A POLFE coverage is expected ahead of the quote's own coverages on each vehicle.
        Assert.Equal(new[] { "POLFE", "BI", "COLL" }, read.PersAutoLineBusiness.PersVeh[0].Coverage.Select(X => X.CoverageCd));
        // Only the integer part is compared, so the number of decimal places written does not
        // matter.
        Assert.Equal("200", read.PersAutoLineBusiness.PersVeh[0].FullTermAmt.Amt.Split('.')[0]);
        Assert.Equal(("POLFE", "0"), (read.PersAutoLineBusiness.PersVeh[1].Coverage.Single().CoverageCd, read.PersAutoLineBusiness.PersVeh[1].FullTermAmt.Amt));
        // Each message passed to the builder is expected as a MsgStatus entry with its text in
        // MsgErrorCd.
        Assert.Equal("Check the garaging ZIP", read.MsgStatus.Single().MsgErrorCd);

        var error = new XmlDocument();
        // The exception's message is expected in the ExtendedStatusDesc of the single MsgStatus.
        error.LoadXml(builder.BuildErrorResponse("req-2", new InvalidOperationException("No rate")));
        Assert.Equal("No rate", serializers.GetSerializer(error).Deserialize(error).InsuranceSvcRs.PersAutoPolicyQuoteInqRs.MsgStatus.Single().ExtendedStatus.ExtendedStatusDesc.Single());
    }
}
