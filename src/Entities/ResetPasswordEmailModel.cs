/*
 * Holds string values with no initializers or checks, so each property stays null until a caller
 * assigns it; nothing in this class reads or formats them.
 */
namespace CysaRio.AgencyPortal.Logic.Entities
{
	/// <summary>
	/// The values filled into the password reset mail template.
	/// </summary>
	public class ResetPasswordEmailModel
	{
		public string Name { get; set; }
		public string Email { get; set; }
		public string Action_url { get; set; }
		public string Support_url { get; set; }
		public string TemporaryPassword { get; set; }
		public string ProductName { get; set; }
		public string CompanyName { get; set; }
		public string Address { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string ZipCode { get; set; }
	}
}
