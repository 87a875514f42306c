/*
 * Portal user roles with explicit numbers that skip 6 and jump to 89 and 90. Multi-word roles
 * carry Display names for their text.
 */
using System.ComponentModel.DataAnnotations;
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum PortalRole
	{
		[Display(Name = "Site Admin")]
		SiteAdmin = 1,
		[Display(Name = "Company Admin")]
		CompanyAdmin = 2,
		Manager = 3,
		Agent = 4,
		[Display(Name = "Agency Admin")]
		AgencyAdmin = 5,
		Mailroom = 7,
		Underwriter = 8,
		[Display(Name = "Customer Service")]
		CustomerService = 9,
		Marketing = 10,
		Demo = 89,
		Auditor = 90
	}
}
