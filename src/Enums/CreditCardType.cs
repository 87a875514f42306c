/*
 * Card brands numbered from 1, with Other fixed at 99.
 */
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum CreditCardType
	{
		Visa = 1,
		MasterCard = 2,
		AmericanExpress = 3,
		Discover = 4,
		DinersClub = 5,
		Other = 99
	}
}
