/*
 * Runs the audit log's insert and select stored procedures, building each command with the
 * SqlDataHelper base's helpers and disposing it in a using block once it has run. Connections are
 * made from the ConnectionString property, which the constructor sets and one NewConnection
 * overload can replace.
 */
using System;
using System.Data;
using CysaRio.Helpers.Data;
using Microsoft.Data.SqlClient;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    /// <summary>
    /// Audit trail data access through stored procedures in the Portal schema.
    /// </summary>
    public class AuditProvider : SqlDataHelper
    {
        public AuditProvider(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// This overload overwrites the stored ConnectionString. Every later connection from the
        /// parameterless overload on this instance then uses the new string too.
        /// </summary>
        public override SqlConnection NewConnection(string connectionString)
        {
            ConnectionString = connectionString;
            return NewConnection();
        }

        public override SqlConnection NewConnection()
        {
            // The SqlConnection constructor does not open the connection. Whoever receives it must
            // open and dispose it.
            return new SqlConnection(ConnectionString);
        }

        public void InsertAuditLog(int changedByUserId, string changedByUserName, DateTimeOffset changedDateTime,
            string entityType, int entityId, string fieldName, string changeType, string oldValue, string newValue,
            string ipAddress, Guid? transactionId)
        {
            using (var cmd = NewSproc("[Portal].[InsertAuditLog]"))
            {
                AddParameter(cmd, "@ChangedByUserId", SqlDbType.Int, changedByUserId);
                AddParameter(cmd, "@ChangedByUserName", SqlDbType.NVarChar, changedByUserName);
                // The value is sent as DateTimeOffset, so its offset reaches the database as
                // given; AuditPersistence does not convert it to UTC on insert.
                AddParameter(cmd, "@ChangedDateTime", SqlDbType.DateTimeOffset, changedDateTime);
                AddParameter(cmd, "@EntityType", SqlDbType.NVarChar, entityType);
                AddParameter(cmd, "@EntityId", SqlDbType.Int, entityId);
                AddParameter(cmd, "@FieldName", SqlDbType.NVarChar, fieldName);
                AddParameter(cmd, "@ChangeType", SqlDbType.NVarChar, changeType);
                AddParameter(cmd, "@OldValue", SqlDbType.NVarChar, oldValue);
                AddParameter(cmd, "@NewValue", SqlDbType.NVarChar, newValue);
                AddParameter(cmd, "@IPAddress", SqlDbType.NVarChar, ipAddress);
                AddParameter(cmd, "@TransactionId", SqlDbType.UniqueIdentifier, transactionId);
                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Audit rows newest first; each null filter is skipped, and a null count returns every
        /// matching row.
        /// </summary>
        public DataTable SelectAuditLog(string entityType = null, int? entityId = null, int? changedByUserId = null,
            Guid? transactionId = null, DateTimeOffset? from = null, DateTimeOffset? to = null, int? count = null)
        {
            using (var cmd = NewSproc("[Portal].[SelectAuditLog]"))
            {
                AddParameter(cmd, "@EntityType", SqlDbType.NVarChar, entityType);
                AddParameter(cmd, "@EntityId", SqlDbType.Int, entityId);
                AddParameter(cmd, "@ChangedByUserId", SqlDbType.Int, changedByUserId);
                AddParameter(cmd, "@TransactionId", SqlDbType.UniqueIdentifier, transactionId);
                // When called through AuditPersistence.SelectAuditLog, both bounds arrive already
                // converted to UTC. Direct callers pass whatever offset they hold.
                AddParameter(cmd, "@From", SqlDbType.DateTimeOffset, from);
                AddParameter(cmd, "@To", SqlDbType.DateTimeOffset, to);
                AddParameter(cmd, "@Count", SqlDbType.Int, count);
                // Returning from inside the using block still disposes the command, after
                // FillTable has produced the table.
                return FillTable(cmd);
            }
        }
    }
}
