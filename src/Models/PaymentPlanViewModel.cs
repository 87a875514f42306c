/*
 * Carries the figures shown for one payment plan option, such as its premiums and deposit, and
 * whether it is the chosen one.
 */
namespace CysaRio.AgencyPortal.Logic.Models
{
    public class PaymentPlanViewModel
    {
        public string PlanName { get; set; } = string.Empty;
        public int ProgramPaymentPlanListId { get; set; }
        public int Term { get; set; }
        public decimal Deposit { get; set; }
        public decimal MonthlyPremium { get; set; }
        public decimal TotalPremium { get; set; }
        public bool IsSelected { get; set; }
    }
}
