/*
 * Evaluates one driver against the watchlist for a program and location.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.AgencyPortal.Logic.Processors.Evaluation.Interfaces
{
	public interface IWatchlistProcessor
	{
		WatchlistEvaluationResult EvaluateDriver(Driver driver, int programId, Location location);
	}
}
