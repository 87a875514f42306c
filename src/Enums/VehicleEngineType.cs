/*
 * Engine types for a vehicle, numbered from 1, with Other as 0 and so the default.
 */
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum VehicleEngineType
	{
		TurboHybridEngine = 1,
		TurboFlexibleFuelEngine = 2,
		DieselEngine = 3,
		ElectricMotor = 4,
		FlexibleFuelEngine = 5,
		FlexibleFuelOptionalEngine = 6,
		HybridEngine = 7,
		NaturalGasEngine = 8,
		TurboEngine = 9,
		TurboDieselEngine = 10,
		TurboBioDieselEngine = 11,
		Other = 0
	}
}
