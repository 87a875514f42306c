/*
 * Verifies an address and returns a list of possible results.
 */
using CysaRio.AgencyPortal.Logic.Entities.Interfaces;
using CysaRio.Quoting.Framework.Interfaces;

namespace CysaRio.AgencyPortal.Logic.Persistence.Interfaces
{
	public interface IAddressVerificationPersistence
	{
		public List<IAddressVerificationResult> Verify(IAddressable address);
	}
}
