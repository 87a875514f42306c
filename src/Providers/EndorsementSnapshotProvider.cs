/*
 * Stores, reads and purges endorsement JSON snapshots keyed by request id, using inline SQL
 * against a single Portal table instead of stored procedures. NewCommand keeps a shared Connection
 * on the instance. A connection passed in replaces it, one is created if none exists, and it is
 * opened before the command is built. As a result, commands from one instance reuse that open
 * connection, and disposing a command leaves it open.
 */
using Microsoft.Data.SqlClient;
using CysaRio.Helpers.Data;
using System.Data;
using System.Data.Common;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    public class EndorsementSnapshotProvider : SqlDataHelper
    {
        public EndorsementSnapshotProvider(string connectionString)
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
        /// The insert and delete call ExecuteScalar and ExecuteNonQuery directly on the command, so
        /// they depend on this method having opened the connection first.
        /// </summary>
        protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            if (connection != null)
                Connection = connection;

            if (Connection == null)
                Connection = NewConnection();

            if (Connection.State != ConnectionState.Open)
                Connection.Open();

            return base.NewCommand(text, connection, transaction);
        }

        public virtual int InsertEndorsementSnapshot(string requestId, string endorsementJson)
        {
            using (var cmd = NewQuery(@"
                INSERT INTO [Portal].[EndorsementInitalState] (RequestId, EndorsmentJson)
                VALUES (@RequestId, @EndorsmentJson);
                SELECT SCOPE_IDENTITY();"))
            {
                AddParameter(cmd, "@RequestId", SqlDbType.VarChar, requestId);
                AddParameter(cmd, "@EndorsmentJson", SqlDbType.VarChar, endorsementJson);

                var result = cmd.ExecuteScalar();
                // SCOPE_IDENTITY returns a numeric value, which is converted to int; a null result
                // is reported as 0.
                return result != null ? System.Convert.ToInt32(result) : 0;
            }
        }

        /// <summary>
        /// All matching rows are returned, so a request id stored more than once yields several
        /// rows.
        /// </summary>
        public virtual DataTable SelectEndorsementSnapshotByRequestId(string requestId)
        {
            using (var cmd = NewQuery(@"
                SELECT RequestId, EndorsmentJson, DateAdded
                FROM [Portal].[EndorsementInitalState]
                WHERE RequestId = @RequestId"))
            {
                AddParameter(cmd, "@RequestId", SqlDbType.VarChar, requestId);
                return FillTable(cmd);
            }
        }

        /// <summary>
        /// Removes snapshots added more than 48 hours before the database's current UTC time and
        /// returns the number of rows deleted. For example, a run at 12:00 UTC removes rows added
        /// before 12:00 UTC two days earlier.
        /// </summary>
        public virtual int DeleteExpiredSnapshots()
        {
            using (var cmd = NewQuery(@"
                DELETE FROM [Portal].[EndorsementInitalState]
                WHERE DateAdded < DATEADD(HOUR, -48, GETUTCDATE())"))
            {
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
