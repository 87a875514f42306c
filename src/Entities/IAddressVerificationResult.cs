/*
 * Declares the result of verifying one address: a status, flags describing the address type, the
 * raw response text and any matched addresses. Two-word status values carry Display names, and
 * NotVerified is 0, so it is the default.
 */
using System.ComponentModel.DataAnnotations;
using CysaRio.Quoting.Framework.Interfaces;

namespace CysaRio.AgencyPortal.Logic.Entities
{
	public enum VerificationStatus
	{
		[Display(Name = "Not Verified")]
		NotVerified = 0,
		[Display(Name = "Not Found")]
		NotFound = 1,
		Corrected = 2,
		Found = 3
	}
}

namespace CysaRio.AgencyPortal.Logic.Entities.Interfaces
{
	public interface IAddressVerificationResult
	{
		VerificationStatus Status { get; set; }

		bool IsApartment { get; set; }
		bool IsResidential { get; set; }
		bool IsCommercial { get; set; }
		bool IsPOBox { get; set; }
		bool IsMilitary { get; set; }
		bool IsUnique { get; set; }
		bool IsMissingSecondary { get; set; }
		string Rdi { get; set; }
		/// <summary>
		/// AddressMatches has only a getter, so callers add to the list rather than replace it.
		/// </summary>
		List<IAddressable> AddressMatches { get; }
		string RawText { get; set; }
	}
}
