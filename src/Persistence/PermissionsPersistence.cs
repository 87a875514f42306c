/*
 * Loads the permission catalog and the role-to-permission grants from the permissions provider,
 * turns each returned data row into an entity and keeps each resulting list in the cache under a
 * fixed key. Reads check the cache first and fall back to the provider. The grant update removes
 * the cached grants list before writing, so the next read reloads it. Both builder methods are
 * public and copy only the columns that are present and non-null.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.Extensions;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class PermissionsPersistence : AbstractPersistence
    {
        private readonly PermissionsProvider provider;

        private const string ROLE_PERMISSIONS_KEY = "RolePermissions";

        public PermissionsPersistence(ICacheProvider cache, PermissionsProvider provider) : base(cache)
        {
            this.provider = provider;
        }

        protected override string CacheRegion => "PermissionsPersistence";

        /// <summary>
        /// A row that lacks a column, or holds null in it, leaves that property at its default, so
        /// rows from queries that return fewer columns still map.
        /// </summary>
        public RolePermission BuildRolePermission(DataRow row)
        {
            RolePermission rolePermission = new RolePermission();
            
            if (!row.IsNullOrMissing("RolePermissionId"))
            {
                rolePermission.RolePermissionId = row.Field<int>("RolePermissionId");
            }

            if (!row.IsNullOrMissing("RoleId"))
            {
                // The stored integer is cast straight to PortalRole; an integer with no named
                // member still becomes an enum value, without an error.
                rolePermission.RoleId = (Enums.PortalRole)row.Field<int>("RoleId");
            }

            if (!row.IsNullOrMissing("PermissionId"))
            {
                rolePermission.PermissionId = row.Field<int>("PermissionId");
            }

            if (!row.IsNullOrMissing("IsGranted"))
            {
                rolePermission.IsGranted = row.Field<bool>("IsGranted");
            }

            if (!row.IsNullOrMissing("Code"))
            {
                rolePermission.Code = row.Field<string>("Code");
            }

            return rolePermission;
        }

        public Catalogs.Permission BuildPermission(DataRow row)
        {
            Catalogs.Permission permission = new Catalogs.Permission();
            
            if (!row.IsNullOrMissing("PermissionId"))
            {
                permission.PermissionId = row.Field<int>("PermissionId");
            }

            if (!row.IsNullOrMissing("CategoryId"))
            {
                permission.CategoryId = row.Field<int>("CategoryId");
            }

            if (!row.IsNullOrMissing("Category"))
            {
                permission.Category = row.Field<string>("Category");
            }

            if (!row.IsNullOrMissing("Code"))
            {
                permission.Code = row.Field<string>("Code");
            }

            if (!row.IsNullOrMissing("Title"))
            {
                permission.Title = row.Field<string>("Title");
            }

            if (!row.IsNullOrMissing("Description"))
            {
                permission.Description = row.Field<string>("Description");
            }

            return permission;
        }

        public List<RolePermission> GetAllRolePermission()
        {
            string Key = ROLE_PERMISSIONS_KEY;
            List<RolePermission> output = FromCache<List<RolePermission>>(Key);

            // A cached empty list counts as a miss, so the provider is skipped only when the
            // cached list has items.
            if (!output.IsNullOrEmpty())
            {
                return output;
            }

            DataTable rolePermissionTable = provider.GetRolePermissions();
            // A null or empty table returns a fresh empty list that is not cached, so each later
            // call goes back to the provider until it returns rows.
            if (rolePermissionTable.IsNullOrEmpty())
            {
                return new List<RolePermission>();
            }

            output = rolePermissionTable
                .AsEnumerable()
                .Select(BuildRolePermission)
                .ToList();
            ToCache(Key, output);

            return output;
        }

        public List<Catalogs.Permission> GetAllPermissions()
        {
            // A plain string key, unlike the grants key, which is a constant shared with
            // UpdateRolePermission.
            string Key = "Permissions";
            List<Catalogs.Permission> output = FromCache<List<Catalogs.Permission>>(Key);

            if (!output.IsNullOrEmpty())
            {
                return output;
            }

            DataTable permissionsTable = provider.GetAllPermissions();
            if (permissionsTable.IsNullOrEmpty())
            {
                return new List<Catalogs.Permission>();
            }

            output = permissionsTable
                .AsEnumerable()
                .Select(BuildPermission)
                .ToList();
            ToCache(Key, output);

            return output;
        }

        public void UpdateRolePermission(int roleId, int permissionId, bool isGranted)
        {
            string Key = ROLE_PERMISSIONS_KEY;
            // Only the grants list is dropped before the write, so the next GetAllRolePermission
            // call reads from the provider; the permission catalog cache stays as it is.
            RemoveItem(Key);

            provider.UpdateRolePermission(roleId, permissionId, isGranted);
        }
    }
}
