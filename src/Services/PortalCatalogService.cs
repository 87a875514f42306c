/*
 * Exposes watchlist-reason catalog data from PortalCatalogPersistence, as a typed list or as a
 * DataTable, each wrapped in a ServiceResponse. Exceptions are logged and their messages added to
 * the response instead of being thrown.
 */
using CysaRio.AgencyPortal.Logic.Catalogs;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.AgencyPortal.Logic.Services.Responses;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using Microsoft.Extensions.Logging;
using System.Data;

namespace CysaRio.AgencyPortal.Logic.Services
{
    public class PortalCatalogService
    {
        private readonly ILogger<PortalCatalogService> logger;
        private readonly PortalCatalogPersistence persistence;

        public PortalCatalogService(ILogger<PortalCatalogService> logger, PortalCatalogPersistence persistence)
        {
            this.logger = logger;
            this.persistence = persistence;

        }

        public ServiceResponse<List<WatchlistReason>> GetWatchlistReasons()
        {
            var response = new ServiceResponse<List<WatchlistReason>>();

            try
            {
                var reasons = persistence.GetAllWatchlistReasons();
                // A null result from persistence becomes an empty list, so callers can enumerate
                // ResponseData without a null check when no error occurred.
                response.ResponseData = reasons ?? new List<WatchlistReason>();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        public ServiceResponse<DataTable> GetWatchlistReasonsAsDataTable()
        {
            var response = new ServiceResponse<DataTable>();

            try
            {
                var table = persistence.GetWatchlistReasonsAsDataTable();
                // Unlike the list variant, the table is passed through unchanged, with no
                // empty-table substitution.
                response.ResponseData = table;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

    }
}
