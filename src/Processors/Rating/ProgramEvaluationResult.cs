/*
 * Program evaluation outcomes: Clear (0) when there is no finding, otherwise a coverage allowance,
 * a mileage minimum or a count limit.
 */
namespace CysaRio.AgencyPortal.Logic.Processors.Rating
{
	public enum ProgramEvaluationResult
	{
		Clear = 0,
		AllowLiability = 1,
		AllowPhysicalDamage = 2,
		MinimumMilageLiabilityOnly = 3,
		MinimumMilageFullCoverage = 4,
		MinimumMilageForeignLicense = 5,
		MaximumDriverCount = 6,
		MaximumVehicleCount = 7,
		MaximumExcessVehicles = 8
	}
}
