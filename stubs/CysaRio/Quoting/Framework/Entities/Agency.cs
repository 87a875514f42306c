// Stands in for the maker's absent CysaRio.Quoting.Framework library: only what src/ uses.
namespace CysaRio.Quoting.Framework.Entities
{
    /// <summary>
    /// Top of the agency hierarchy: agency, franchises, offices, agents. Status and the two
    /// addresses have the same types on agency, franchise and office, because new children copy
    /// them from their parent.
    /// </summary>
    public class InsuranceAgency
    {
        public int AgencyId { get; set; }
        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string ContactPhone { get; set; }
        public string MailingAddress { get; set; }
        public string PhysicalAddress { get; set; }
        /// <summary>
        /// Status id as stored in the Status column.
        /// </summary>
        public int Status { get; set; }
    }

    public class InsuranceFranchise
    {
        public int FranchiseId { get; set; }
        public int AgencyId { get; set; }
        public string FranchiseCode { get; set; }
        public string FranchiseName { get; set; }
        public string FranchiseNumber { get; set; }
        public bool IsDefault { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string ContactPhone { get; set; }
        public string MailingAddress { get; set; }
        public string PhysicalAddress { get; set; }
        public int Status { get; set; }
    }

    public class InsuranceOffice
    {
        public int OfficeId { get; set; }
        public int FranchiseId { get; set; }
        public string OfficeCode { get; set; }
        public string OfficeName { get; set; }
        public bool IsDefault { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string ContactPhone { get; set; }
        public string OfficeFax { get; set; }
        public string MailingAddress { get; set; }
        public string PhysicalAddress { get; set; }
        public int Status { get; set; }
    }

    /// <summary>
    /// An agent login under an office.
    /// </summary>
    public class InsuranceAgent
    {
        public int AgentId { get; set; }
        public int OfficeId { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string ProducerCode { get; set; }
        public string LoginName { get; set; }
        /// <summary>
        /// Plain text as set by the caller; the save is responsible for any hashing.
        /// </summary>
        public string Password { get; set; }
        public int RoleId { get; set; }
        public bool IsDefault { get; set; }
        public bool IsEnabled { get; set; }
    }
}
