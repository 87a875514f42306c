// Stands in for the maker's absent CysaRio.Quoting.Framework library: only what src/ uses.
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.Quoting.Framework.Catalogs
{
    /// <summary>
    /// One payment plan offered by a program version for one term.
    /// </summary>
    public class PaymentPlanListItem
    {
        public int ProgramPaymentPlanListId { get; set; }
        public int PaymentPlanListId { get; set; }
        public int ProgramId { get; set; }
        public int ProgramVersionId { get; set; }
        public int Term { get; set; }
        public bool IsDefault { get; set; }
        public int DiamondId { get; set; }
        public string Description { get; set; }
        public int NumberOfPayments { get; set; }
        /// <summary>
        /// Down payment as a percentage of the premium, e.g. 20 for 20%.
        /// </summary>
        public decimal DownPayment { get; set; }
        public bool IsPaidInFull { get; set; }
        public bool AllowAgencyBill { get; set; }
        public bool AllowLiability { get; set; }
        public bool AllowPhysicalDamage { get; set; }
        public bool AllowNewBusiness { get; set; }
        public bool AllowRealTimeRate { get; set; }
        /// <summary>
        /// Spelt as the maker spells it.
        /// </summary>
        public bool AllowPayplanChnage { get; set; }
    }

    public class LicenseStatusType
    {
        public int LicenseStatusId { get; set; }
        /// <summary>
        /// e.g. "valid", "foreign", "suspended", "idCard".
        /// </summary>
        public string Code { get; set; } = string.Empty;
    }

    public class ViolationListItem
    {
        public int ViolationListId { get; set; }
        public string Code { get; set; } = string.Empty;
        /// <summary>
        /// The state's statute code, e.g. "12500A".
        /// </summary>
        public string StateCode { get; set; }
        public ViolationSeverity Severity { get; set; }
        public int DMVPoints { get; set; }
        public bool IsDUI { get; set; }
        public bool IsAccident { get; set; }
    }

    public class CoverageCode
    {
        public int CoverageCodeId { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Description { get; set; }
    }

    public class CoverageLimit
    {
        public int CoverageLimitId { get; set; }
        public int CoverageCodeId { get; set; }
        public int PerPerson { get; set; }
        public int PerAccident { get; set; }
        public int Deductible { get; set; }
    }

    public class LocationType
    {
        public int LocationTypeId { get; set; }
        /// <summary>
        /// e.g. "ga" (garaging), "ma" (mailing).
        /// </summary>
        public string Code { get; set; } = string.Empty;
    }

    public class RelationshipType
    {
        public int RelationshipTypeId { get; set; }
        /// <summary>
        /// e.g. "applicant", "spouse", "child", "parent", "relatedOther", "other".
        /// </summary>
        public string Code { get; set; } = string.Empty;
    }

    public class MaritalStatus
    {
        public int MaritalStatusId { get; set; }
        /// <summary>
        /// e.g. "married", "single".
        /// </summary>
        public string Code { get; set; } = string.Empty;
    }

    public class AdditionalInterestType
    {
        public int AdditionalInterestTypeId { get; set; }
        /// <summary>
        /// e.g. "losspayee", "additionalinterest".
        /// </summary>
        public string Code { get; set; } = string.Empty;
    }

    public class RestraintType
    {
        public int RestraintTypeId { get; set; }
        public string Code { get; set; } = string.Empty;
    }

    public class PrimaryUseType
    {
        public int PrimaryUseTypeId { get; set; }
        /// <summary>
        /// e.g. "pleasure", "business", "commute".
        /// </summary>
        public string Code { get; set; } = string.Empty;
    }

    public class PerformanceType
    {
        public int PerformanceTypeId { get; set; }
        public string Code { get; set; } = string.Empty;
    }

    public class BodyType
    {
        public int BodyTypeId { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Description { get; set; }
    }

    public class Program
    {
        public int ProgramId { get; set; }
        /// <summary>
        /// The program's state of jurisdiction, e.g. "CA".
        /// </summary>
        public string State { get; set; }
    }

    public class ProgramVersion
    {
        public int ProgramVersionId { get; set; }
        /// <summary>
        /// First day the version applies to.
        /// </summary>
        public DateTime EffectiveDate { get; set; }
    }

    public class UnderwritingQuestionListItem
    {
        public int UnderwritingQuestionListId { get; set; }
        public int QuestionNumber { get; set; }
        /// <summary>
        /// When true, an answer equal to ValidatesOn is rejected.
        /// </summary>
        public bool RequiresValidation { get; set; }
        public bool ValidatesOn { get; set; }
        public bool RequiresComment { get; set; }
    }
}
