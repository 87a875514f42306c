/*
 * Runs reporting stored procedures and returns their results as DataTables. The audit-log search
 * is paged and filtered, and it reports the total match count through an output parameter; the two
 * lookups take no parameters.
 */
using System;
using System.Data;
using CysaRio.Helpers.Data;
using Microsoft.Data.SqlClient;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    public class ReportsProvider : SqlDataHelper
    {
        public ReportsProvider(string connectionString)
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
        /// Null user name or entity type filters are sent as DBNull. With no paging arguments, the
        /// call asks for page 1 at 100 rows per page.
        /// </summary>
        public DataTable SearchAuditLog(DateTimeOffset startDate, DateTimeOffset endDate,
            out int recordCount, string changedByUserName = null, string entityType = null,
            int pageNumber = 1, int pageSize = 100)
        {
            using (SqlCommand command = NewSproc("[Report].[SearchAuditLog]"))
            {
                AddParameter(command, "@StartDate", SqlDbType.DateTimeOffset, startDate);
                AddParameter(command, "@EndDate", SqlDbType.DateTimeOffset, endDate);
                AddParameter(command, "@ChangedByUserName", SqlDbType.NVarChar, changedByUserName ?? (object)DBNull.Value);
                AddParameter(command, "@EntityType", SqlDbType.NVarChar, entityType ?? (object)DBNull.Value);
                AddParameter(command, "@PageNumber", SqlDbType.Int, pageNumber);
                AddParameter(command, "@PageSize", SqlDbType.Int, pageSize);

                var recordCountParam = new SqlParameter("@RecordCount", SqlDbType.Int)
                {
                    Direction = ParameterDirection.Output
                };
                command.Parameters.Add(recordCountParam);

                // The output parameter is read only after FillTable has run the procedure, because
                // ADO.NET sets output values once the results have been consumed. A DBNull count
                // becomes 0.
                DataTable dataTable = FillTable(command);
                recordCount = recordCountParam.Value != DBNull.Value ? (int)recordCountParam.Value : 0;

                return dataTable;
            }
        }

        /// <summary>
        /// Returns whatever rows the procedure selects; GetUsers below follows the same pattern.
        /// </summary>
        public DataTable GetEntityTypes()
        {
            using (SqlCommand command = NewSproc("[Report].[GetDistinctEntityTypes]"))
            {
                return FillTable(command);
            }
        }

        public DataTable GetUsers()
        {
            using (SqlCommand command = NewSproc("[Report].[GetDistinctUsers]"))
            {
                return FillTable(command);
            }
        }
    }
}
