/*
 * Fetches company-wide dashboard data sets from stored procedures in the Dashboard schema, each
 * returned as a DataTable filled through inherited helpers. The stored connection string is used
 * for every new SqlConnection, and the one-argument NewConnection replaces it first. NewCommand
 * supplies a new connection whenever none is passed, so a command built without one still has a
 * connection to run on.
 */
using Microsoft.Data.SqlClient;
using CysaRio.Helpers.Data;
using System.Data;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    public class CompanyDashboardProvider : SqlDataHelper
    {
        public CompanyDashboardProvider(string connectionString)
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
        /// Only fills in a missing connection; it does not open it or keep it on the instance,
        /// leaving that to the base class.
        /// </summary>
        protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            if (connection == null) connection = NewConnection();
            return base.NewCommand(text, connection, transaction);
        }

        public DataTable GetKpiSnapshot(string periodType)
        {
            using (var cmd = NewSproc("[Dashboard].[GetCompanyKpiSnapshot]"))
            {
                AddParameter(cmd, "@PeriodType", SqlDbType.VarChar, periodType);
                return FillTable(cmd);
            }
        }

        public DataTable GetFunnelSnapshot(string periodType)
        {
            using (var cmd = NewSproc("[Dashboard].[GetCompanyFunnelSnapshot]"))
            {
                AddParameter(cmd, "@PeriodType", SqlDbType.VarChar, periodType);
                return FillTable(cmd);
            }
        }

        public DataTable GetProgramSnapshot(string periodType)
        {
            using (var cmd = NewSproc("[Dashboard].[GetCompanyProgramSnapshot]"))
            {
                AddParameter(cmd, "@PeriodType", SqlDbType.VarChar, periodType);
                return FillTable(cmd);
            }
        }

        public DataTable GetZipCodeSnapshot(string periodType)
        {
            using (var cmd = NewSproc("[Dashboard].[GetCompanyZipCodeSnapshot]"))
            {
                AddParameter(cmd, "@PeriodType", SqlDbType.VarChar, periodType);
                return FillTable(cmd);
            }
        }

        public DataTable GetAgencySnapshot(string periodType)
        {
            using (var cmd = NewSproc("[Dashboard].[GetCompanyAgencySnapshot]"))
            {
                AddParameter(cmd, "@PeriodType", SqlDbType.VarChar, periodType);
                return FillTable(cmd);
            }
        }

        /// <summary>
        /// The trend and live-strip queries take no parameters and cover all agencies at once.
        /// </summary>
        public DataTable GetAllAgencyTrends()
        {
            using (var cmd = NewSproc("[Dashboard].[GetCompanyAllAgencyTrends]"))
            {
                return FillTable(cmd);
            }
        }

        public DataTable GetLiveStrip()
        {
            using (var cmd = NewSproc("[Dashboard].[GetCompanyLiveStrip]"))
            {
                return FillTable(cmd);
            }
        }
    }
}
