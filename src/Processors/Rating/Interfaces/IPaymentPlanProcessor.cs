/*
 * Payment plan contract: it lists the plans for a program, version and term, and gets one plan's
 * rate details for a quote by list id.
 */
using CysaRio.AgencyPortal.Logic.Models;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.Helpers.Extensions;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating.Interfaces
{
	public interface IPaymentPlanProcessor
	{
		PaymentPlan GetRateDetails(Quote quote, int paymentPlanListId);

		List<PaymentPlanListItem> LoadPaymentPlans(int programId, int programVersionId, int term);
	}
}
