// Stands in for the maker's absent CysaRio.Quoting.Framework library: only what src/ uses.
using System.Collections.Generic;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.Quoting.Framework.Entities
{
    public class Driver
    {
        public string Uuid { get; set; }
        public int DriverNumber { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsExcluded { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        /// <summary>
        /// Catalog RelationshipTypeId to the applicant.
        /// </summary>
        public int RelationshipId { get; set; }
        public int MaritalStatusId { get; set; }
        public int EmploymentStatusId { get; set; }
        public bool SR22Requested { get; set; }
        /// <summary>
        /// Date of the mature driver course certificate.
        /// </summary>
        public DateTime? CertificateDate { get; set; }
        public bool IsMatureDriver { get; set; }
        public bool IsGoodDriver { get; set; }
        public License LicenseInfo { get; set; }
        public List<Violation> Violations { get; set; }
        public MetaData Metadata { get; set; }

        public Driver()
        {
            LicenseInfo = new License();
            Violations = new List<Violation>();
            Metadata = new MetaData();
        }
    }

    public class License
    {
        public string Uuid { get; set; }
        public string LicenseNumber { get; set; }
        public string LicenseState { get; set; }
        /// <summary>
        /// Catalog LicenseStatusId.
        /// </summary>
        public int LicenseStatusId { get; set; }
        public DateTime? DateLicensed { get; set; }
        /// <summary>
        /// Date first licensed abroad, for foreign licenses.
        /// </summary>
        public DateTime? IntDateLicensed { get; set; }
    }

    public class Violation
    {
        public string Uuid { get; set; }
        public int ViolationNumber { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Catalog ViolationListId.
        /// </summary>
        public int ViolationListId { get; set; }
        public ViolationSeverity SeverityId { get; set; }
        public int Points { get; set; }
        public DateTime IncidentDate { get; set; }
        public DateTime? ConvictionDate { get; set; }
    }

    public class Insured
    {
        public string Uuid { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// 1 = primary insured.
        /// </summary>
        public int InsuredTypeId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public GenderType GenderId { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string CellPhone { get; set; }
        public string HomePhone { get; set; }
        public string WorkPhone { get; set; }
        public string Email { get; set; }
    }
}
