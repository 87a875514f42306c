/*
 * Creates watchlist processor instances; Create takes no arguments.
 */
namespace CysaRio.AgencyPortal.Logic.Processors.Evaluation.Interfaces
{
	public interface IWatchlistProcessorFactory
	{
		IWatchlistProcessor Create();
	}
}
