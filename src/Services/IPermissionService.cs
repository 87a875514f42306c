/*
 * Contract for reading and changing the permissions each role holds, and for listing permissions
 * either whole or grouped by category. Calls answer with the ServiceResponse wrapper.
 */
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.AgencyPortal.Logic.Services.Responses;
using CysaRio.Helpers.PortalLogic.Services;
using System.Collections.Generic;
using AgencyCatalogs = CysaRio.AgencyPortal.Logic.Catalogs;

namespace CysaRio.AgencyPortal.Logic.Services
{
    public interface IPermissionService
    {
        ServiceResponse<GetRolePermissionsResponse> GetRolePermissions(ServiceRequest<GetRolePermissionsRequest> request);
        ServiceResponse<bool> UpdateRolePermission(ServiceRequest<UpdateRolePermissionRequest> request);
        ServiceResponse<List<PermissionCategoryDto>> GetPermissionsByCategory(ServiceRequest<GetPermissionsByCategoryRequest> request);
        /// <summary>
        /// Unlike the other calls, this takes no request wrapper.
        /// </summary>
        ServiceResponse<List<AgencyCatalogs.Permission>> GetAllPermissions();
    }
}
