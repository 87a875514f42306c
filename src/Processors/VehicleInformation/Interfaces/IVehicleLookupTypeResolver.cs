/*
 * Maps a program id and version to a vehicle lookup key string.
 */
namespace CysaRio.AgencyPortal.Logic.Processors.VehicleInformation.Interfaces
{
	public interface IVehicleLookupTypeResolver
	{
		string GetLookupKey(int programId, int programVersionId);
	}
}
