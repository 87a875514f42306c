/*
 * Wraps the endorsement snapshot persistence calls: storing a quote under a request id, reading a
 * snapshot back by that id, and deleting expired snapshots. Each method logs any exception and
 * turns it into an error on the response; only a null request escapes to the caller.
 */
using System;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Responses;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services
{
    public class EndorsementSnapshotService
    {
        private readonly EndorsementSnapshotPersistence persistence;
        private readonly ILogger<EndorsementSnapshotService> logger;

        public EndorsementSnapshotService(EndorsementSnapshotPersistence persistence, ILogger<EndorsementSnapshotService> logger)
        {
            this.persistence = persistence;
            this.logger = logger;
        }

        /// <summary>
        /// The request data is a value tuple of request id and quote, so the tuple itself can't be
        /// null. Only the id is checked, and the quote goes to persistence as given. On success
        /// ResponseData holds the id returned by the insert.
        /// </summary>
        public ServiceResponse<int> InsertEndorsementSnapshot(ServiceRequest<(string, Quoting.Framework.Entities.Quote)> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));

            var response = new ServiceResponse<int>();
            try
            {
                string requestId = request.RequestData.Item1;
                Quoting.Framework.Entities.Quote quote = request.RequestData.Item2;

                if (string.IsNullOrWhiteSpace(requestId))
                {
                    // A blank id returns an error before persistence is called, leaving
                    // ResponseData at 0.
                    response.AddError("RequestId cannot be null or empty.");
                    return response;
                }

                int resultId = persistence.InsertEndorsementSnapshot(requestId, quote);
                response.ResponseData = resultId;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }
        /// <summary>
        /// The request id is passed to persistence unchecked, and whatever it returns, including
        /// null, becomes ResponseData.
        /// </summary>
        public ServiceResponse<Entities.EndorsementSnapshot> SelectEndorsementSnapshotByRequestId(ServiceRequest<string> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));

            var response = new ServiceResponse<Entities.EndorsementSnapshot>();
            try
            {
                var snapshot = persistence.SelectEndorsementSnapshotByRequestId(request.RequestData);
                response.ResponseData = snapshot;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Takes no request. ResponseData is the count that persistence returns, and it stays 0 on
        /// failure.
        /// </summary>
        public ServiceResponse<int> DeleteExpiredSnapshots()
        {
            var response = new ServiceResponse<int>();
            try
            {
                int deletedCount = persistence.DeleteExpiredSnapshots();
                response.ResponseData = deletedCount;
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
