/*
 * How a watchlist entry matches: Exact, which is 0, Fuzzy or Partial.
 */
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum WatchListMatchType
	{
		Exact = 0,
		Fuzzy = 1,
		Partial = 2
	}
}
