/*
 * Public IWatchlistProcessorFactory whose Create returns a new WatchlistProcessor on every call,
 * each sharing the WatchlistService passed to the constructor, and callable directly on the class.
 */
using CysaRio.AgencyPortal.Logic.Processors.Evaluation.Interfaces;
using CysaRio.AgencyPortal.Logic.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Evaluation
{
    public class WatchlistProcessorFactory : IWatchlistProcessorFactory
    {
        protected readonly WatchlistService _watchlistService;

        public WatchlistProcessorFactory(WatchlistService watchlistService)
        {
            _watchlistService = watchlistService;
        }

        public IWatchlistProcessor Create()
        {
            return new WatchlistProcessor(_watchlistService);
        }
    }
}
