/*
 * Outcome of a rate processor call: Success, which is 0, or the stage that failed.
 */
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum RateProcessorResults
	{
		Success = 0,
		FailedAgencyEval = 1,
		FailedQuoteValidation = 2,
		FailedRate = 3,
		FailedWithException = 4
	}
}
