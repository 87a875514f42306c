/*
 * Creates the payment plan processor for a given program id.
 */
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating.Interfaces
{
	public interface IPaymentPlanProcessorFactory
	{
		IPaymentPlanProcessor Create(int programId);
	}
}
