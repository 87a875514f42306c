namespace CysaRio.AgencyPortal.Logic.Services.Responses;

/// <summary>
/// Response containing role permissions information
/// </summary>
public class GetRolePermissionsResponse
{
    /// <summary>
    /// List of permissions
    /// </summary>
    public List<RolePermissionDto> Permissions
    {
        // Starts as an empty list, so callers can add permissions without a null check.
        get; set;
    } = new();

    public int RoleId
    {
        get; set;
    }

    public string RoleName
    {
        get; set;
    }
}

/// <summary>
/// Data transfer object for role permission information
/// </summary>
public class RolePermissionDto
{
    /// <summary>
    /// Numeric permission id. Code and Name are kept as separate fields.
    /// </summary>
    public int PermissionId
    {
        get; set;
    }
    /// <summary>
    /// Permission name
    /// </summary>
    public string Name
    {
        get; set;
    }

    /// <summary>
    /// Permission description
    /// </summary>
    public string? Description
    {
        get; set;
    }

    /// <summary>
    /// Permission category
    /// </summary>
    public string? Category
    {
        get; set;
    }

    /// <summary>
    /// Whether the permission is granted
    /// </summary>
    public bool IsGranted
    {
        get; set;
    }
    public string Code
    {
        get; set;
    }
}

/// <summary>
/// Data transfer object for permission category
/// </summary>
public class PermissionCategoryDto
{
    /// <summary>
    /// Category name
    /// </summary>
    public string Category { get; set; }

    /// <summary>
    /// List of permissions in this category
    /// </summary>
    public List<RolePermissionDto> Permissions
    {
        // Starts as an empty list, so an empty category never holds a null list.
        get; set;
    } = new();
}
