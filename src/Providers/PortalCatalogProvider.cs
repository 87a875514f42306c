/*
 * Serves catalog lookups for the portal, here the list of watchlist reasons. It runs over its own
 * connection string and assigns a connection lazily in NewCommand, as the other providers do.
 */
using CysaRio.Quoting.Framework.Providers;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    public class PortalCatalogProvider(string connectionString) : CatalogProvider(connectionString)
    {

        #region Member Methods

        public override SqlConnection NewConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
            return NewConnection();
        }

        public override SqlConnection NewConnection()
        {
            return new SqlConnection(this.ConnectionString);
        }

        protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            if (this.Connection == null)
            {
                this.Connection = NewConnection();
            }
            return base.NewCommand(text, connection, transaction);
        }

        public DataTable GetWatchlistReasons()
        {
            // Only rows whose IsDeleted equals 0 are returned; a NULL IsDeleted fails the
            // equality, so those rows are left out. The IsDeleted column itself is still selected.
            var query = "SELECT [ReasonCodeId], [Code], [Description], [DateAdded], [LastModified], [IsDeleted] FROM [Catalogs].[WatchlistReasons] WHERE [IsDeleted] = 0";

            using (var command = NewQuery(query))
            {
                return FillTable(command);
            }
        }

        #endregion Member Methods
    }
}
