/*
 * Prices a quote under one payment plan and lists the plans offered for a term, using plan
 * definitions from the catalog for the program and program version. Subclasses may override
 * GetRateDetails, and the abstract factory returns a processor for a program id.
 */
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;


namespace CysaRio.AgencyPortal.Logic.Processors.Rating
{
    public abstract class AbstractPaymentPlanProcessor : Interfaces.IPaymentPlanProcessor
    {
        protected readonly CatalogService catalogService;

        public AbstractPaymentPlanProcessor(CatalogService catalogService)
        {
            this.catalogService = catalogService;
        }

        public virtual PaymentPlan GetRateDetails(Quote quote, int paymentPlanListId)
        {
            // The plan is matched by list id among the plans for the quote's program version. No
            // match throws.
            var paymentPlan = this.catalogService.GetPaymentPlans(
                quote.ProgramId, quote.ProgramVersionId
                ).Find(x=>x.PaymentPlanListId == paymentPlanListId);
            if (paymentPlan == null)
            {
                throw new Exception($"Unable to location payment plan with the list id {paymentPlanListId}");
            }
            var rate = new PaymentPlan()
            {
                PaymentPlanListId = paymentPlanListId,
                PlanDescription = paymentPlan.Description,
                AgencyBill = paymentPlan.AllowAgencyBill,
                NumberOfPayments = paymentPlan.NumberOfPayments,
            };

            var driverFees = 0.0m;
            var srTwoFees = 0.0m;
            var vehiclePolicyFees = 0.0m;
            var downPaymentAmount = 0.0m;
            var monthlyPayment = 0.0m;

            // Premium is the sum of the non-deleted coverages on non-deleted vehicles, so a
            // deleted vehicle drops all of its coverages.
            var premium = quote.Vehicles.Where(x=>x.IsDeleted==false)
                .SelectMany(X => X.Coverages.Where(C =>C.IsDeleted==false)).Sum(X => X.Premium);
            var fees = driverFees + srTwoFees + vehiclePolicyFees;

            
            if(paymentPlan.IsPaidInFull)
            {
                downPaymentAmount = premium + fees;
                monthlyPayment = 0.0m;
            }
            else
            {
                // DownPayment is a percentage. A premium of 1200 at 20 gives 240 down, and with 5
                // payments the remaining 960 becomes 192 per payment. The per-payment figure is
                // rounded to 2 places using decimal's default banker's rounding, while the down
                // payment is not rounded. A NumberOfPayments of zero throws DivideByZeroException.
                downPaymentAmount = (premium * (paymentPlan.DownPayment/100.0m))+fees;
                monthlyPayment = Math.Round((premium+fees-downPaymentAmount)/paymentPlan.NumberOfPayments,2);
            }
            
            rate.DownPaymentAmount = downPaymentAmount;
            rate.TotalFees = fees;
            rate.TotalPremium = premium;
            rate.MonthlyPayment = monthlyPayment;

            return rate;
        }
        public List<PaymentPlanListItem> LoadPaymentPlans(int programId, int programVersionId, int term)
        {
            // A null plan list gives an empty list. Otherwise only plans with the matching term
            // are kept.
            return catalogService.GetPaymentPlans(
                programId, programVersionId
                )?.Where(X=>X.Term == term).ToList() ?? new List<PaymentPlanListItem>();
        }
    }

    public abstract class AbstractPaymentPlanProcessorFactory : Interfaces.IPaymentPlanProcessorFactory
    {
        public abstract Interfaces.IPaymentPlanProcessor Create(int programId);
    
    }
}
