using CysaRio.AgencyPortal.Logic.Entities.Interfaces;
using CysaRio.Quoting.Framework.Interfaces;
using System.Collections.Generic;

namespace CysaRio.AgencyPortal.Logic.Entities;
/// <summary>
/// Result object returned by the modality layer after performing address verification.
/// </summary>
public class AddressVerificationResult : IAddressVerificationResult
{
	/// <summary>
	/// Discrimimator set by the modality layer's address verify operation that's used in the rest of the flow
	/// to determine if the address needs to be marked as verified based on the state of the verification results
	/// and the user's context. 
	/// </summary>
	public VerificationStatus Status { get; set; }
	/// <summary>
	/// True if the value is an apartment, otherwise false.
	/// </summary>
	public bool IsApartment { get; set; }
	/// <summary>
	/// True if the value is a residential address, otherwise false.
	/// </summary>
	public bool IsResidential { get; set; }
	/// <summary>
	/// True if the value is a commercial address, otherwise false.
	/// </summary>
	public bool IsCommercial { get; set; }
	/// <summary>
	/// True if the value is a POBox, otherwise false.
	/// </summary>
	public bool IsPOBox { get; set; }
	/// <summary>
	/// True if the value is a military address, otherwise false.
	/// </summary>
	public bool IsMilitary { get; set; }
	/// <summary>
	/// True if the value is a unique address, otherwise false.
	/// </summary>
	public bool IsUnique { get; set; }
	/// <summary>
	/// True if the value is missing a secondary address element, otherwise false.
	/// </summary>
	public bool IsMissingSecondary { get; set; }
	/// <summary>
	/// Residential Delivery Indicator.
	/// </summary>
	public string? Rdi { get; set; }
	/// <summary>
	/// Get-only and initialized empty, so callers add matches to the existing list instead of
	/// replacing it; the list is never null.
	/// </summary>
	public List<IAddressable> AddressMatches { get; } = [];
	/// <summary>
	/// The raw json message from the verification service.
	/// </summary>
	public string? RawText { get; set; }
}
