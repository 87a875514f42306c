/*
 * Restraint categories for a vehicle, from None (0) through the airbag layouts.
 */
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum RestraintIndicator
	{
		None = 0,
		Active = 1,
		Passive = 2,
		DriverOnlyAirbags = 3,
		DriverPassengerAirbags = 4,
		FrontRearAirbags = 5
	}
}
