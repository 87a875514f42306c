/*
 * Where a payment came from, split into UI and API paths; None is 0.
 */
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum PaymentSourceType
	{
		None = 0,
		NewBusinessUI = 1,
		NewBusinessAPI = 2,
		QuickPay = 3,
		EndorsementUI = 4,
		EndorsementAPI = 5
	}
}
