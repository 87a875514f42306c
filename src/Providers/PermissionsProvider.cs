/*
 * Reads the permission catalog and the role-to-permission grants as DataTables from stored
 * procedures, and sets one grant per call. It manages its own connection string:
 * NewConnection(string) replaces it, and NewCommand creates a connection from it when none has
 * been assigned before a command is built.
 */
using CysaRio.Helpers.Data;
using Microsoft.Data.SqlClient;
using System.Data;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    public class PermissionsProvider : SqlDataHelper
    {
        public PermissionsProvider(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        public override SqlConnection NewConnection(string connectionString)
        {
            // Replacing ConnectionString here also redirects the lazy connection made later in
            // NewCommand.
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

        public DataTable GetAllPermissions()
        {
            // No parameters are sent, so the whole catalog comes back in one table.
            using (var command = this.NewSproc("[Catalogs].[GetAllPermissions]"))
            {
                return this.FillTable(command);
            }
        }

        public DataTable GetRolePermissions()
        {
            using (var command = this.NewSproc("[Portal].[GetAllRolePermissions]"))
            {
                return this.FillTable(command);
            }
        }

        public void UpdateRolePermission(int roleId, int permissionId, bool isGranted)
        {
            using (var command = this.NewSproc("[Portal].[UpdateRolePermission]"))
            {
                AddParameter(command, "@RoleId", SqlDbType.Int, roleId);
                AddParameter(command, "@PermissionId", SqlDbType.Int, permissionId);
                // isGranted is sent as a bit, and each call carries one role, one permission and
                // its flag.
                AddParameter(command, "@IsGranted", SqlDbType.Bit, isGranted);

                this.ExecuteNonQuery(command);
            }
        }
    }
}
