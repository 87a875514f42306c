using System;
using CysaRio.AgencyPortal.Logic.Enums;

namespace CysaRio.AgencyPortal.Logic.Entities;

/// <summary>
/// Maps a <see cref="PortalRole"/> to a single permission, carrying the permission's
/// <see cref="Code"/>.
/// </summary>
public class RolePermission
{
    /// <summary>
    /// Row key; <c>0</c> until the row is persisted.
    /// </summary>
    public int RolePermissionId { get; set; }

    /// <summary>
    /// Strongly-typed role.
    /// </summary>
    public PortalRole RoleId { get; set; }

    /// <summary>
    /// Key of the granted permission.
    /// </summary>
    public int PermissionId { get; set; }

    /// <summary>
    /// Code of the granted permission.
    /// </summary>
    public string? Code { get; set; }

    /// <summary>
    /// True if the grant is currently in force.
    /// </summary>
    public bool IsGranted { get; set; } = true;

    /// <summary>Timestamp the row was inserted.</summary>
    public DateTime CreatedDate { get; set; }

    /// <summary>Timestamp the row was last modified.</summary>
    public DateTime? ModifiedDate { get; set; }
}
