/*
 * Holds three small requests: a role id, one role-permission grant flag, and an optional category
 * that may be null.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class GetRolePermissionsRequest

    {
        public int RoleId { get; set; }
    }

    public class UpdateRolePermissionRequest
    {
        public int RoleId { get; set; }
        public int PermissionId { get; set; }
        public bool IsGranted { get; set; }
    }

    public class GetPermissionsByCategoryRequest
    {
        public string? Category { get; set; }
    }
}
