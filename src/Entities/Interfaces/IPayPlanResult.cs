/*
 * Describes a computed payment plan for one program, version and term: deposit, estimated monthly
 * payment, totals, fees and an installment list that has only a getter.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.AgencyPortal.Logic.Entities.Interfaces
{
	public interface IPayPlanResult
	{
		int PaymentPlanListId { get; set; }
		int Term { get; set; }
		int ProgramId { get; set; }
		int ProgramVersionId { get; set; }
		List<Installment> Installments { get; }
		decimal Deposit { get; set; }
		decimal EstimatedMonthlyPayment { get; set; }
		decimal TotalPremium { get; set; }
		decimal TotalFees { get; set; }
		string DepositCalculation { get; set; }
	}
}
