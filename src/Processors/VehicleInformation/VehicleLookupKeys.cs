/*
 * Vehicle lookup key names, each value equal to its constant's name.
 */
namespace CysaRio.AgencyPortal.Logic.Processors.VehicleInformation
{
	public static class VehicleLookupKeys
	{
		public const string VINMaster = "VINMaster";

		public const string RAPA = "RAPA";
	}
}
