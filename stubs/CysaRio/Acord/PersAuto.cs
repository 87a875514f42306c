// Stand-in for the maker's CysaRio.Acord library: the personal auto line, its drivers, vehicles and coverages.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CysaRio.Acord
{
    public class PersAutoLineBusiness
    {
        [XmlElement("PersDriver")]
        public List<PersDriver> PersDriver { get; set; }
        [XmlElement("PersVeh")]
        public List<PersVeh> PersVeh { get; set; }
        [XmlElement("AccidentViolation")]
        public List<AccidentViolation> AccidentViolation { get; set; }
    }

    /// <summary>
    /// One accident or violation of the driver that DriverRef names.
    /// </summary>
    public class AccidentViolation
    {
        [XmlAttribute("DriverRef")]
        public string DriverRef { get; set; }
        public string AccidentViolationCd { get; set; }
        public string AccidentViolationDt { get; set; }
        public string ConvictionDt { get; set; }
    }

    public class PersDriver
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        public GeneralPartyInfo GeneralPartyInfo { get; set; }
        public DriverInfo DriverInfo { get; set; }
        public PersDriverInfo PersDriverInfo { get; set; }
    }

    public class DriverInfo
    {
        public PersonInfo PersonInfo { get; set; }
        public DriversLicense DriversLicense { get; set; }
    }

    public class DriversLicense
    {
        public string LicensedDt { get; set; }
        public string DriversLicenseNumber { get; set; }
        public string StateProvCd { get; set; }
        public string LicenseClassCd { get; set; }
    }

    public class PersDriverInfo
    {
        public string DriverRelationshipToApplicantCd { get; set; }
        public string DriverTypeCd { get; set; }
        public FinancialResponsibilityFiling FinancialResponsibilityFiling { get; set; }
        public string MatureDriverCourseDt { get; set; }
    }

    public class FinancialResponsibilityFiling
    {
        public string FilingStatusCd { get; set; }
    }

    public class PersVeh
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        /// <summary>
        /// The id of the garaging Location.
        /// </summary>
        [XmlAttribute("LocationRef")]
        public string LocationRef { get; set; }
        public string Manufacturer { get; set; }
        public string ManufacturerCd { get; set; }
        public string Model { get; set; }
        public string ModelCd { get; set; }
        public string ModelYear { get; set; }
        public string VehBodyTypeCd { get; set; }
        public CostNewAmt CostNewAmt { get; set; }
        public FullTermAmt FullTermAmt { get; set; }
        public string NumCylinders { get; set; }
        public string LicensePlateNumber { get; set; }
        public string RegistrationStateProvCd { get; set; }
        public string VehIdentificationNumber { get; set; }
        public string PurchaseDt { get; set; }
        public string AntiLockBrakeCd { get; set; }
        public string DaytimeRunningLightInd { get; set; }
        public DistanceOneWay DistanceOneWay { get; set; }
        public EstimatedAnnualDistance EstimatedAnnualDistance { get; set; }
        public string FourWheelDriveInd { get; set; }
        public string MultiCarDiscountInd { get; set; }
        public string NewVehInd { get; set; }
        public OdometerReading OdometerReading { get; set; }
        public string SalvagedInd { get; set; }
        public string VehPerformanceCd { get; set; }
        public string VehUseCd { get; set; }
        public string AirBagTypeCd { get; set; }
        [XmlElement("AdditionalInterest")]
        public List<AdditionalInterest> AdditionalInterest { get; set; }
        [XmlElement("Coverage")]
        public List<Coverage> Coverage { get; set; }
    }

    public class Coverage
    {
        public string CoverageCd { get; set; }
        public string CoverageDesc { get; set; }
        [XmlElement("Limit")]
        public List<Limit> Limit { get; set; }
        public Deductible Deductible { get; set; }
        public CurrentTermAmt CurrentTermAmt { get; set; }
        public CreditOrSurcharge CreditOrSurcharge { get; set; }
    }

    public class Limit
    {
        public string FormatInteger { get; set; }
        public string FormatText { get; set; }
        public string LimitAppliesToCd { get; set; }
    }

    public class Deductible
    {
        public string FormatInteger { get; set; }
    }

    public class CreditOrSurcharge
    {
        public NumericValue NumericValue { get; set; }
    }

    public class NumericValue
    {
        public FormatCurrencyAmt FormatCurrencyAmt { get; set; }
    }
}
