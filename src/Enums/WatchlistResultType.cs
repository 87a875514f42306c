/*
 * Watchlist decision values Allow, Refer and Block, with Allow as the 0 default.
 */
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum WatchlistResultType
	{
		Allow = 0,
		Refer = 1,
		Block = 2
	}
}
