/*
 * Vehicle performance classes; Standard is 0 and so the default.
 */
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum VehiclePerformanceType
	{
		Standard = 0,
		HighPerformance = 1,
		IntermediatePerformance = 2,
		SportsPremiumPerformance = 3,
		SportsPerformance = 4
	}
}
