/*
 * Fetches per-producer dashboard data from stored procedures in the Dashboard schema, returning
 * each result set as a DataTable. Every method sends the producer code. The snapshot methods also
 * send a period type, while the abandoned-quote and pending e-signature lists are filtered by
 * producer alone. Connection handling works as in the company dashboard: each connection is built
 * from the stored string, and NewCommand supplies a new one whenever the caller passes none.
 */
using Microsoft.Data.SqlClient;
using CysaRio.Helpers.Data;
using System.Data;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    public class DashboardProvider : SqlDataHelper
    {
        public DashboardProvider(string connectionString)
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
        /// A null connection is replaced with a fresh one before the base builds the command; it is
        /// neither opened nor stored here.
        /// </summary>
        protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            if (connection == null) connection = NewConnection();
            return base.NewCommand(text, connection, transaction);
        }

        /// <summary>
        /// Both values are sent as VarChar exactly as given; the procedure alone interprets the
        /// period type.
        /// </summary>
        public DataTable GetKpiSnapshot(string producerCode, string periodType)
        {
            using (var cmd = NewSproc("[Dashboard].[GetKpiSnapshot]"))
            {
                AddParameter(cmd, "@ProducerCode", SqlDbType.VarChar, producerCode);
                AddParameter(cmd, "@PeriodType", SqlDbType.VarChar, periodType);
                return FillTable(cmd);
            }
        }

        public DataTable GetFunnelSnapshot(string producerCode, string periodType)
        {
            using (var cmd = NewSproc("[Dashboard].[GetFunnelSnapshot]"))
            {
                AddParameter(cmd, "@ProducerCode", SqlDbType.VarChar, producerCode);
                AddParameter(cmd, "@PeriodType", SqlDbType.VarChar, periodType);
                return FillTable(cmd);
            }
        }

        public DataTable GetAveragePremiumSnapshot(string producerCode, string periodType)
        {
            using (var cmd = NewSproc("[Dashboard].[GetAveragePremiumSnapshot]"))
            {
                AddParameter(cmd, "@ProducerCode", SqlDbType.VarChar, producerCode);
                AddParameter(cmd, "@PeriodType", SqlDbType.VarChar, periodType);
                return FillTable(cmd);
            }
        }

        public DataTable GetCoverageMixSnapshot(string producerCode, string periodType)
        {
            using (var cmd = NewSproc("[Dashboard].[GetCoverageMixSnapshot]"))
            {
                AddParameter(cmd, "@ProducerCode", SqlDbType.VarChar, producerCode);
                AddParameter(cmd, "@PeriodType", SqlDbType.VarChar, periodType);
                return FillTable(cmd);
            }
        }

        /// <summary>
        /// No period parameter is sent, so the procedure decides which abandoned quotes count for
        /// this producer.
        /// </summary>
        public DataTable GetAbandonedQuotes(string producerCode)
        {
            using (var cmd = NewSproc("[Dashboard].[GetAbandonedQuotes]"))
            {
                AddParameter(cmd, "@ProducerCode", SqlDbType.VarChar, producerCode);
                return FillTable(cmd);
            }
        }

        /// <summary>
        /// Filtered by producer code only, like GetAbandonedQuotes.
        /// </summary>
        public DataTable GetPendingESignatures(string producerCode)
        {
            using (var cmd = NewSproc("[Dashboard].[GetPendingESignatures]"))
            {
                AddParameter(cmd, "@ProducerCode", SqlDbType.VarChar, producerCode);
                return FillTable(cmd);
            }
        }
    }
}
