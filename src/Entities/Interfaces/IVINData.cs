/*
 * Describes one vehicle record returned by a VIN or model lookup. It covers identity, engine and
 * performance types, weights, safety features, rating symbols, restraint type and a price range.
 */
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.AgencyPortal.Logic.Entities.Interfaces
{
	public interface IVINData
	{
		int Year { get; set; }
		string VINPattern { get; set; }
		string Make { get; set; }
		string Model { get; set; }
		string BodyStyle { get; set; }
		int CylinderCount { get; set; }
		string EngineSize { get; set; }
		VehicleEngineType EngineType { get; set; }
		VehiclePerformanceType PerformanceType { get; set; }
		int PayloadCapacity { get; set; }
		int GrossVehicleWeight { get; set; }
		int HorsePower { get; set; }
		string TransmissionType { get; set; }
		string WheelBase { get; set; }
		string ClassCode { get; set; }
		bool HasDaytimeRunningLights { get; set; }
		bool HasAntiLockBrakes { get; set; }
		bool HasElectronicStabilityControl { get; set; }
		bool AntiTheft { get; set; }
		/// <summary>
		/// Symbols come as a settable list, so one vehicle record can carry several symbols.
		/// </summary>
		List<VehicleSymbol> VehicleSymbols { get; set; }
		RestraintIndicator PassiveRestraintType { get; set; }
		bool FourWheelDriveIndicator { get; set; }
		int PriceRangeLow { get; set; }
		int PriceRangeHigh { get; set; }
	}
}
