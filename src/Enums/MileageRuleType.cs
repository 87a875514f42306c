/*
 * What a mileage rule does: Block, which is 0 and so the default, or Transform.
 */
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum MileageRuleType
	{
		Block = 0,
		Transform = 1
	}
}
