/*
 * Which rater handles a quote; None is 0 and so the default.
 */
namespace CysaRio.AgencyPortal.Logic.Enums;

public enum Raters
{
	None = 0,
	Portal = 1,
	ITC = 2,
	FSC = 3
}
