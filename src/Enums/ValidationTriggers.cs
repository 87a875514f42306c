/*
 * Points at which validation runs, grouped by thousands: new quote steps, endorsement steps, then
 * rate calls.
 */
namespace CysaRio.AgencyPortal.Logic.Enums;

public enum ValidationTriggers
{
	Quote = 1,
	Drivers = 2,
	Vehicles = 3,
	Coverages = 4,
	Rating = 5,
	Questions = 6,

	EndoQuote = 1_001,
	EndoDriver = 1_002,
	EndoVehicles = 1_003,
	EndoCoverages = 1_004,

	RateCallOne = 2_001,
	RateCallTwo = 2_002,
	RateCallThree = 2_003
}
