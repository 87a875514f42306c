/*
 * Verifies an address and returns the result as a single string.
 */
using CysaRio.Quoting.Framework.Interfaces;

namespace CysaRio.AgencyPortal.Logic.Providers.Interfaces
{
	public interface IAddressVerificationProvider
	{
		string Verify(IAddressable address);
	}
}
