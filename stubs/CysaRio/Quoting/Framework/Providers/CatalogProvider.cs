// Stand-in for the maker's CysaRio.Quoting.Framework library: reads the rating catalogs through [Catalogs] procedures.
using System.Data;
using CysaRio.Helpers.Data;
using Microsoft.Data.SqlClient;

namespace CysaRio.Quoting.Framework.Providers
{
    public class CatalogProvider : SqlDataHelper
    {
        public CatalogProvider(string connectionString)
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
        /// Runs [Catalogs].[Get{catalog}] with the program and version when they are given.
        /// </summary>
        public DataTable SelectCatalog(string catalog, int? programId = null, int? programVersionId = null)
        {
            using (var command = NewSproc($"[Catalogs].[Get{catalog}]"))
            {
                if (programId.HasValue) AddParameter(command, "@ProgramId", SqlDbType.Int, programId.Value);
                if (programVersionId.HasValue) AddParameter(command, "@ProgramVersionId", SqlDbType.Int, programVersionId.Value);
                return FillTable(command);
            }
        }
    }
}
