using CysaRio.Quoting.Framework.Interfaces;
using System.Collections.Generic;

namespace CysaRio.AgencyPortal.Logic.Entities.Interfaces;

public interface IAddressVerificationResult
{
	/// <summary>
	/// Implementers expose the matches as a mutable list without a setter.
	/// </summary>
	List<IAddressable> AddressMatches { get; }
}
