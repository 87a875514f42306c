/*
 * Carries a rated quote with its request id, names, producer code, program and returned rate, and
 * the string fields start empty.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class InsertRatedQuoteRequest
    {
        public string RequestId { get; set; } = string.Empty;

        public string FirstName { get; set; } = string.Empty;

        public string LastName { get; set; } = string.Empty;

        public string ProducerCode { get; set; } = string.Empty;

        /// <summary>
        /// Unlike the strings, Quote has no default and stays null until it is set, and QuoteSource
        /// may also be left null.
        /// </summary>
        public Quote Quote { get; set; }

        public int ProgramId { get; set; }

        public decimal RateReturned { get; set; }

        public int? QuoteSource { get; set; }

    }
}
