/*
 * Stores rated quotes as JSON through RatedQuoteProvider and reads them back together with their
 * row metadata. InsertRatedQuote empties this persistence's cache before each write.
 * SelectRatedQuoteWithMetadataByRequestId checks the cache first; on a miss it queries the
 * provider, deserializes the QuoteText column, maps the other columns and caches the result.
 * SelectRatedQuoteByRequestId just unwraps the quote from that same path.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Quoting.Framework.Entities;
using System;
using System.Data;
using System.Text.Json;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class RatedQuotePersistence : AbstractPersistence
    {
        private readonly RatedQuoteProvider quoteProvider;

        public RatedQuotePersistence(RatedQuoteProvider provider) : base(new NullCacheProvider())
        {
            quoteProvider = provider;
        }

        protected override string CacheRegion => "RatedQuotePersistence";

        public int InsertRatedQuote(string requestId, Quote quote, string firstName, string lastName, string producerCode, int programId, decimal rateReturned = 0, int? quoteSource = null)
        {
            //clear persistence cache
            this.RemoveAll();

            // The whole Quote is stored as one JSON string, so the reader below depends on
            // System.Text.Json round-tripping the same Quote shape.
            string json = JsonSerializer.Serialize(quote);

            return quoteProvider.InsertRatedQuote(requestId, json, firstName, lastName, producerCode, programId, rateReturned, quoteSource);
        }

        public Quote SelectRatedQuoteByRequestId(string requestId)
        {
            return SelectRatedQuoteWithMetadataByRequestId(requestId)?.Quote;
        }

        public RatedQuoteResult SelectRatedQuoteWithMetadataByRequestId(string requestId)
        {
            // The key embeds the request id, so each request id gets its own cache entry: request
            // id abc gives SelectRatedQuoteWithMetadataByRequestId(abc).
            string key = $"SelectRatedQuoteWithMetadataByRequestId({requestId})";
            RatedQuoteResult result = this.FromCache<RatedQuoteResult>(key);

            if (result != null)
                return result;

            DataTable table = quoteProvider.SelectRatedQuoteByRequestId(requestId);
            // Null comes back when there are no rows, when QuoteText is missing or null, or when
            // it is an empty string. If several rows match, only the first is read.
            if (table.IsNullOrEmpty())
                return null;

            DataRow row = table.Rows[0];
            if (row.IsNullOrMissing("QuoteText"))
                return null;

            string json = row.Field<string?>("QuoteText") ?? string.Empty;
            if (string.IsNullOrEmpty(json))
                return null;

            // DateAdded, ProgramId and RateReturned are read below as non-nullable types, so
            // Field<T> throws if any of them holds DBNull.
            Quote quote = JsonSerializer.Deserialize<Quote>(json);

            //carry on and map stuff in
            result = new RatedQuoteResult
            {
                Quote = quote,
                DateAdded = row.Field<DateTimeOffset>("DateAdded"),
                RequestId = row.Field<string?>("RequestId") ?? string.Empty,
                FirstName = row.Field<string?>("FirstName") ?? string.Empty,
                LastName = row.Field<string?>("LastName") ?? string.Empty,
                ProducerCode = row.Field<string?>("ProducerCode") ?? string.Empty,
                ProgramId = row.Field<int>("ProgramId"),
                RateReturned = row.Field<decimal>("RateReturned")
            };

            this.ToCache(key, result);

            return result;
        }
    }
}
