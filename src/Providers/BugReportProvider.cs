/*
 * Records and reads bug reports through stored procedures in the Portal schema, using command,
 * parameter and execution helpers inherited from SqlDataHelper. The constructor stores the
 * connection string, and both NewConnection overloads build a new SqlConnection from it. The
 * one-argument overload also replaces the stored string, so later commands on this instance use
 * the new one. Inserting returns the new id through an output parameter. Paging returns one page
 * as a table, with the total count passed back through an out parameter. The image lookup returns
 * raw bytes or null.
 */
using Microsoft.Data.SqlClient;
using CysaRio.Helpers.Data;
using System;
using System.Data;
using System.Data.Common;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    public class BugReportProvider : SqlDataHelper
    {
        public BugReportProvider(string connectionString)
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

        public int InsertBugReport(string login, string remoteAddress, string pageUrl, string stackTrace,
            string displayMessage, int quoteId, string quoteState, string userMessage, string userEmail,
            int  bugStatus = 0, byte[] imageData = null)
        {
            using (var cmd = NewSproc("[Portal].[InsertBugReport]"))
            {
                AddParameter(cmd, "@Login", SqlDbType.VarChar, login);
                AddParameter(cmd, "@RemoteAddress", SqlDbType.VarChar, remoteAddress);
                AddParameter(cmd, "@PageUrl", SqlDbType.VarChar, pageUrl);
                AddParameter(cmd, "@StackTrace", SqlDbType.VarChar, stackTrace);
                AddParameter(cmd, "@DisplayMessage", SqlDbType.VarChar, displayMessage);
                AddParameter(cmd, "@QuoteId", SqlDbType.Int, quoteId);
                AddParameter(cmd, "@QuoteState", SqlDbType.VarChar, quoteState);
                AddParameter(cmd, "@UserMessage", SqlDbType.VarChar, userMessage);
                AddParameter(cmd, "@UserEmail", SqlDbType.VarChar, userEmail);
                AddParameter(cmd, "@BugStatus", SqlDbType.Int, bugStatus);
                // A new report is always sent unresolved: ResolvedBy as an empty string, and
                // DateResolved and ResolverNotes as database null.
                AddParameter(cmd, "@ResolvedBy", SqlDbType.VarChar, "");
                AddParameter(cmd, "@DateResolved", SqlDbType.DateTimeOffset, DBNull.Value);
                AddParameter(cmd, "@ResolverNotes", SqlDbType.VarChar, DBNull.Value);
                // A null image becomes DBNull, and the returned parameter is marked nullable, so
                // reports without a screenshot still insert.
                AddParameter(cmd, "@ImageData", SqlDbType.VarBinary, (object)imageData ?? DBNull.Value).IsNullable = true;

                // The id parameter is created by hand because it must be an output; its Value is
                // only filled in after the command runs.
                var outId = new SqlParameter("@BugReportId", SqlDbType.Int) { Direction = ParameterDirection.Output };
                cmd.Parameters.Add(outId);
                ExecuteNonQuery(cmd);
                // The cast expects the procedure to set the id to an integer; DBNull there would
                // make the cast throw.
                return (int)outId.Value;
            }
        }

        public DataTable PageBugReports(int pageSize, int pageNumber, out int recordCount,
            string login = null, DateTimeOffset? startDate = null, DateTimeOffset? endDate = null)
        {
            using (var cmd = NewSproc("[Portal].[PageBugReports]"))
            {
                AddParameter(cmd, "@PageSize", SqlDbType.Int, pageSize);
                AddParameter(cmd, "@PageNumber", SqlDbType.Int, pageNumber);
                AddParameter(cmd, "@Login", SqlDbType.VarChar, (object)login ?? DBNull.Value);
                AddParameter(cmd, "@StartDate", SqlDbType.DateTimeOffset, startDate.HasValue ? (object)startDate.Value : DBNull.Value);
                AddParameter(cmd, "@EndDate", SqlDbType.DateTimeOffset, endDate.HasValue ? (object)endDate.Value : DBNull.Value);

                var outTotal = new SqlParameter("@TotalRecordCount", SqlDbType.Int) { Direction = ParameterDirection.Output };
                cmd.Parameters.Add(outTotal);

                var dt = FillTable(cmd);
                // The output is read only after FillTable, since its value arrives after the
                // result set is consumed. A DBNull total is reported as 0.
                recordCount = outTotal.Value != DBNull.Value ? (int)outTotal.Value : 0;
                return dt;
            }
        }

        public void MarkBugAsSpam(int bugReportId, int bugStatus, string resolver)
        {
            using (var cmd = NewSproc("[Portal].[MarkBugReportAsSpam]"))
            {
                AddParameter(cmd, "@BugReportId", SqlDbType.Int, bugReportId);
                AddParameter(cmd, "@BugStatus", SqlDbType.Int, bugStatus);
                // A null resolver becomes an empty string here. UpdateBugReport passes its
                // resolver through unchanged.
                AddParameter(cmd, "@Resolver", SqlDbType.VarChar, resolver ?? string.Empty);
                ExecuteNonQuery(cmd);
            }
        }
        
        public void UpdateBugReport(int bugReportId, string resolver, string resolverNotes, int status)
        {
            using (var cmd = NewSproc("[Portal].[UpdateBugReport]"))
            {
                AddParameter(cmd, "@BugReportId", SqlDbType.Int, bugReportId);
                AddParameter(cmd, "@Resolver", SqlDbType.VarChar, resolver);
                AddParameter(cmd, "@ResolverNotes", SqlDbType.VarChar, resolverNotes);
                AddParameter(cmd, "@Status", SqlDbType.Int, status);
                ExecuteNonQuery(cmd);
            }
        }

        public DataTable SelectBugReport(int bugReportId)
        {
            using (var cmd = NewSproc("[Portal].[SelectBugReport]"))
            {
                AddParameter(cmd, "@BugReportId", SqlDbType.Int, bugReportId);
                return FillTable(cmd);
            }
        }

        public byte[] GetBugImage(int bugReportId)
        {
            using (var cmd = NewSproc("[Portal].[GetBugImage]"))
            {
                AddParameter(cmd, "@BugReportId", SqlDbType.Int, bugReportId);
                var dt = FillTable(cmd);
                // No row yields null.
                if (dt.IsNullOrEmpty() || dt.Rows.Count == 0) return null;
                var val = dt.Rows[0]["ImageData"];
                // A database null in ImageData also yields null, so callers get the same null for
                // a missing report and for a report without an image.
                return val != null && val != DBNull.Value ? (byte[])val : null;
            }
        }
    }
}
