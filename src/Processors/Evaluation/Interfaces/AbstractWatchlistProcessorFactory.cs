/*
 * Base factory that passes the WatchlistService given at construction to every processor it
 * creates. Create is implemented explicitly, so callers reach it only through an
 * IWatchlistProcessorFactory reference.
 */
using CysaRio.AgencyPortal.Logic.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Evaluation.Interfaces
{
    public abstract class AbstractWatchlistProcessorFactory : IWatchlistProcessorFactory
    {
        protected readonly WatchlistService _watchlistService;

        public AbstractWatchlistProcessorFactory(WatchlistService watchlistService)
        {
            _watchlistService = watchlistService;
        }

        IWatchlistProcessor IWatchlistProcessorFactory.Create()
        {
            var processor = new WatchlistProcessor(_watchlistService);

            return processor;
        }
    }
}
