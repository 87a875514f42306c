/*
 * Allowance setting: Inherit, which is 0 and so the default, Yes or No.
 */
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum AllowanceType
	{
		Inherit = 0,
		Yes = 1,
		No = 2
	}
}
