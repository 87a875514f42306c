using System;

namespace CysaRio.AgencyPortal.Logic.Entities
{
	/// <summary>
	/// A person on the watchlist, matched against drivers by license, birth date, name and address.
	/// </summary>
	public class Watchlist
	{
		public int WatchlistId { get; set; }
		public string FirstName { get; set; } = string.Empty;
		public string MiddleName { get; set; } = string.Empty;
		public string LastName { get; set; } = string.Empty;
		public DateTime? DateOfBirth { get; set; }
		public string Address { get; set; } = string.Empty;
		public string DriverLicenseNumber { get; set; } = string.Empty;
		public int ReasonCodeId { get; set; }
		public string Notes { get; set; } = string.Empty;
		public DateTimeOffset DateAdded { get; set; }
		public DateTimeOffset LastModified { get; set; }
		public bool IsDeleted { get; set; }
	}
}
