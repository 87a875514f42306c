/*
 * Creates the vehicle lookup persistence for a given program id and program version id.
 */
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Persistence.Interfaces;

namespace CysaRio.AgencyPortal.Logic.Processors.VehicleInformation.Interfaces
{
	public interface IVehicleInformationFactory
	{
		IVehicleLookupPersistence CreatePersistence(int programId, int programVersionId);
	}
}
