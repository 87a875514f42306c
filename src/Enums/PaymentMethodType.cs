/*
 * How a payment is made; Unknown is 0 and so the default.
 */
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum PaymentMethodType
	{
		Unknown = 0,
		AgencySweep = 1,
		CreditCard = 2,
		EFT = 3,
		Cash = 4
	}
}
