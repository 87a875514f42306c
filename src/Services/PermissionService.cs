using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using CysaRio.AgencyPortal.Logic.Catalogs;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.AgencyPortal.Logic.Services.Responses;
using CysaRio.Helpers.PortalLogic.Services;

namespace CysaRio.AgencyPortal.Logic.Services;

/// <summary>
/// Service for role and permission management operations.
/// </summary>
public class PermissionService : IPermissionService
{
    private readonly ILogger<PermissionService> _logger;
    private readonly PermissionsPersistence persistence;

    /// <summary>
    /// Initializes a new instance of the <see cref="PermissionService"/> class.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    /// <param name="persistence">Permissions persistence.</param>
    public PermissionService(ILogger<PermissionService> logger, PermissionsPersistence persistence)
    {
        _logger = logger;
        this.persistence = persistence;
    }

    /// <summary>
    /// Gets all permissions for a specific role.
    /// </summary>
    /// <param name="request">Request parameters containing role ID.</param>
    /// <returns>Role permission details if successful.</returns>
    public ServiceResponse<GetRolePermissionsResponse> GetRolePermissions(ServiceRequest<GetRolePermissionsRequest> request)
    {
        var response = new ServiceResponse<GetRolePermissionsResponse>();
        
        // On any exception the error is logged and its message added to the response, as in the
        // agency and catalog services.
        try
        {
            // Every stored permission is listed, granted or not; IsGranted marks only those the
            // role holds with its grant flag set.
            var permissions = persistence.GetAllPermissions();
            // Role permissions are filtered by the role cast to PortalRole, so a RoleId with no
            // matching enum member still runs but matches no stored rows, and every permission
            // comes back with IsGranted false.
            var rolePermissions = GetSampleRolePermissions((PortalRole)request.RequestData.RoleId);
            
            response.ResponseData = new GetRolePermissionsResponse
            {
                RoleId = request.RequestData.RoleId,
                RoleName = GetRoleName(request.RequestData.RoleId),
                Permissions = permissions.Select(p => new RolePermissionDto
                {
                    PermissionId = p.PermissionId,
                    Name = p.Title ?? string.Empty,
                    Code = p.Code ?? string.Empty,
                    Description = p.Description ?? string.Empty,
                    Category = p.Category ?? string.Empty,
                    IsGranted = rolePermissions.Any(rp => rp.PermissionId == p.PermissionId && (int)rp.RoleId == request.RequestData.RoleId && rp.IsGranted)
                }).ToList()
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting role permissions for role {RoleId}", request.RequestData.RoleId);
            response.AddError(ex.Message);
        }
        
        return response;
    }

    /// <summary>
    /// Updates a single role permission using the stored procedure.
    /// </summary>
    /// <param name="request">Request parameters containing role ID, permission ID, and granted status.</param>
    /// <returns>True if update was successful.</returns>
    public ServiceResponse<bool> UpdateRolePermission(ServiceRequest<UpdateRolePermissionRequest> request)
    {
        var response = new ServiceResponse<bool>();
        
        try
        {
            var roleId = request.RequestData.RoleId;
            var permissionId = request.RequestData.PermissionId;
            var isGranted = request.RequestData.IsGranted;
            
            // The roleId, permissionId and isGranted values go to persistence unchecked;
            // ResponseData turns true only when this call returns without throwing, so false means
            // the update failed.
            persistence.UpdateRolePermission(roleId, permissionId, isGranted);
            response.ResponseData = true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating role permission");
        }
        
        return response;
    }

    /// <summary>
    /// Gets permissions organized by category.
    /// </summary>
    /// <param name="request">Request parameters containing optional category filter.</param>
    /// <returns>Permissions organized by category.</returns>
    public ServiceResponse<List<PermissionCategoryDto>> GetPermissionsByCategory(ServiceRequest<GetPermissionsByCategoryRequest> request)
    {
        var response = new ServiceResponse<List<PermissionCategoryDto>>();
        
        try
        {
            var allPermissions = GetSamplePermissions();
            // A null or empty category means no filter; any other value must equal a Category
            // exactly, case included, or the result is an empty list.
            var filteredPermissions = string.IsNullOrEmpty(request.RequestData.Category) 
                ? allPermissions 
                : allPermissions.Where(p => p.Category == request.RequestData.Category);
            
            var categories = filteredPermissions
                .GroupBy(p => p.Category)
                .Select(g => new PermissionCategoryDto
                {
                    Category = g.Key,
                    Permissions = g.Select(p => new RolePermissionDto
                    {
                        PermissionId = p.PermissionId,
                        Name = p.Code, // Using Code for Name as there's no separate name property
                        Description = p.Description,
                        Category = p.Category,
                        IsGranted = false // Default to false for category view
                    }).ToList()
                })
                .ToList();
            
            response.ResponseData = categories;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting permissions by category");
            response.AddError(ex.Message);
        }
        
        return response;
    }

    /// <summary>
    /// Returns persisted entities as they are; on failure ResponseData stays at its default and
    /// the response carries the error.
    /// </summary>
    public ServiceResponse<List<Permission>> GetAllPermissions()
    {
        var response = new ServiceResponse<List<Permission>>();
        
        try
        {
            var permissions = persistence.GetAllPermissions();
            response.ResponseData = permissions;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting all permissions");
            response.AddError(ex.Message);
        }
        
        return response;
    }

    #region Private Methods

    /// <summary>
    /// Gets the stored permissions.
    /// </summary>
    /// <returns>List of permissions.</returns>
    private List<Permission> GetSamplePermissions()
    {
        return persistence.GetAllPermissions();
    }

    /// <summary>
    /// Gets the stored role permissions for a role.
    /// </summary>
    /// <param name="roleId">The role ID.</param>
    /// <returns>List of role permissions for the role.</returns>
    private List<RolePermission> GetSampleRolePermissions(PortalRole roleId)
    {
        return [.. persistence.GetAllRolePermission().Where(X => X.RoleId == roleId)];

    }

    /// <summary>
    /// Gets the role name for a given role ID.
    /// </summary>
    /// <param name="roleId">The role ID.</param>
    /// <returns>The role name.</returns>
    private string GetRoleName(int roleId)
    {
        return roleId switch
        {
            (int)PortalRole.SiteAdmin => "Site Admin",
            (int)PortalRole.CompanyAdmin => "Company Admin",
            (int)PortalRole.Manager => "Manager",
            (int)PortalRole.Agent => "Agent",
            (int)PortalRole.AgencyAdmin => "Agency Admin",
            (int)PortalRole.Mailroom => "Mailroom",
            (int)PortalRole.Underwriter => "Underwriter",
            (int)PortalRole.CustomerService => "Customer Service",
            (int)PortalRole.Marketing => "Marketing",
            (int)PortalRole.Demo => "Demo",
            (int)PortalRole.Auditor => "Auditor",
            _ => "Unknown Role"
        };
    }
    #endregion
}
