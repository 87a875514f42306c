/*
 * Stores and reads rated quotes keyed by request id. InsertRatedQuote runs a stored procedure and
 * returns the id it selects, and SelectRatedQuoteByRequestId reads rows back with a parameterized
 * query. The NewCommand override makes sure the shared Connection property holds an open
 * connection before the base helper builds a command, which matters because InsertRatedQuote
 * executes the command directly.
 */
using System;
using System.Data;
using CysaRio.Helpers.Data;
using Microsoft.Data.SqlClient;

namespace CysaRio.AgencyPortal.Logic.Providers

{
    public class RatedQuoteProvider : SqlDataHelper
    {
        public RatedQuoteProvider(string connectionString)

        {
            ConnectionString = connectionString;
        }

        public override SqlConnection NewConnection(string connectionString)
        {
            ConnectionString = connectionString;
            return NewConnection();
        }

        public override SqlConnection NewConnection()
        {
            return new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// A connection passed in replaces the stored one. Otherwise the stored one is reused, or a
        /// new one is created from ConnectionString when none exists yet. It is then opened if it
        /// is not already open.
        /// </summary>
        protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            if (connection != null)
            {
                Connection = connection;
            }

            if (Connection == null)
            {
                Connection = NewConnection();
            }

            if (Connection.State != ConnectionState.Open)
            {
                Connection.Open();
            }

            return base.NewCommand(text, connection, transaction);
        }


        /// <summary>
        /// Returns the first column of the first row the procedure selects, converted to an int, or
        /// 0 when it selects nothing. rateReturned defaults to 0 and quoteSource defaults to null.
        /// </summary>
        public virtual int InsertRatedQuote(string requestId, string quoteText, string firstName, string lastName, string producerCode, int programId, decimal rateReturned = 0m, int? quoteSource = null)
        {
            using (SqlCommand command = NewSproc("[Portal].[InsertRatedQuote]"))
            {
                AddParameter(command, "@RequestId", SqlDbType.VarChar, requestId);
                AddParameter(command, "@QuoteText", SqlDbType.VarChar, quoteText);
                AddParameter(command, "@FirstName", SqlDbType.VarChar, firstName);
                AddParameter(command, "@LastName", SqlDbType.VarChar, lastName);
                AddParameter(command, "@ProducerCode", SqlDbType.VarChar, producerCode);
                AddParameter(command, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(command, "@RateReturned", SqlDbType.Decimal, rateReturned);
                AddParameter(command, "@QuoteSource", SqlDbType.Int, quoteSource);

                // Execute the SP
                // ExecuteNonQuery returns -1 for SELECT, so we need to ExecuteScalar to get the ID
                object result = command.ExecuteScalar();
                return result != null ? Convert.ToInt32(result) : 0;
            }
        }

        /// <summary>
        /// No row limit is applied, so every row stored under the request id comes back, not just
        /// the latest.
        /// </summary>
        public virtual DataTable SelectRatedQuoteByRequestId(string requestId)
        {
            const string TEXT = @"
                SELECT QuoteText, DateAdded, RequestId, FirstName, LastName, ProducerCode, ProgramId, RateReturned 
                FROM Portal.RatedQuotes 
                WHERE RequestId = @RequestId";

            using (SqlCommand command = NewQuery(TEXT))
            {
                AddParameter(command, "@RequestId", SqlDbType.VarChar, requestId);
                
                return FillTable(command);
            }
        }
    }
}
