/*
 * Runs PermissionService over SQL with a Redis-backed cache and checks that granting and revoking
 * a permission shows at once in the role's permissions. It also checks that permissions are
 * grouped by their catalog category and can be filtered to one category.
 */
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Helpers;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using StackExchange.Redis;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class PermissionTests
{
    /// <summary>
    /// The allowAdmin option is part of the default only; a PORTAL_REDIS value is used exactly as
    /// given.
    /// </summary>
    private static readonly Lazy<ConnectionMultiplexer> redis = new(() =>
        ConnectionMultiplexer.Connect(Environment.GetEnvironmentVariable("PORTAL_REDIS") ?? "127.0.0.1:6379,allowAdmin=true"));

    // A real cache, so a grant is seen only if the update drops the cached role permissions.
    private readonly PermissionService service = new(NullLogger<PermissionService>.Instance, new PermissionsPersistence(
        new RedisCacheProvider(redis.Value, new MemoryCache(new MemoryCacheOptions())), new PermissionsProvider(TestSettings.SqlConnection)));

    [Fact]
    public void GrantThenRevokeIsSeenInTheRolePermissions()
    {
        // A random id from 1000 up to int.MaxValue - 1 (the upper bound is excluded) makes it
        // unlikely the role already has grants.
        int role = Random.Shared.Next(1000, int.MaxValue);
        List<string> Granted() => service.GetRolePermissions(new(new GetRolePermissionsRequest { RoleId = role }))
            .ResponseData.Permissions.Where(p => p.IsGranted).Select(p => p.Code).ToList();
        var all = service.GetAllPermissions().ResponseData;
        var rolePermissions = service.GetRolePermissions(new(new GetRolePermissionsRequest { RoleId = role })).ResponseData;
        // Every catalog permission is listed for any role, granted or not, and in the catalog's
        // order.
        Assert.Equal(all.Select(p => p.Code), rolePermissions.Permissions.Select(p => p.Code));
        Assert.Empty(Granted());
        int id = all.Single(p => p.Code == PortalPermissions.CAN_MANAGE_PERMISSIONS).PermissionId;

        // Each Granted read after an update goes through the Redis cache, so a cached entry left
        // over from before would show the old list.
        Assert.True(service.UpdateRolePermission(new(new UpdateRolePermissionRequest { RoleId = role, PermissionId = id, IsGranted = true })).ResponseData);
        Assert.Equal([PortalPermissions.CAN_MANAGE_PERMISSIONS], Granted());
        Assert.True(service.UpdateRolePermission(new(new UpdateRolePermissionRequest { RoleId = role, PermissionId = id, IsGranted = false })).ResponseData);
        Assert.Empty(Granted());
        // A role with no name of its own reads as "Unknown Role"; SiteAdmin is looked up by the
        // enum's numeric value.
        Assert.Equal(("Unknown Role", "Site Admin"), (rolePermissions.RoleName,
            service.GetRolePermissions(new(new GetRolePermissionsRequest { RoleId = (int)PortalRole.SiteAdmin })).ResponseData.RoleName));
    }

    [Fact]
    public void PermissionsAreGroupedByTheirCatalogCategoryAndFilteredByOne()
    {
        var catalog = service.GetAllPermissions().ResponseData;
        static string Codes(IEnumerable<string> codes) => string.Join(",", codes);
        var all = service.GetPermissionsByCategory(new(new GetPermissionsByCategoryRequest())).ResponseData;
        // Groups keep the catalog's order, and each grouped permission's Name carries the
        // catalog's Code, which is why Code is compared with Name.
        Assert.Equal(catalog.GroupBy(p => p.Category).Select(g => (g.Key, Codes(g.Select(p => p.Code)))), all.Select(c => (c.Category, Codes(c.Permissions.Select(p => p.Name)))));
        // Filtering by a category returns just that one group.
        var administration = service.GetPermissionsByCategory(new(new GetPermissionsByCategoryRequest { Category = "Administration" })).ResponseData.Single();
        Assert.Equal(catalog.Where(p => p.Category == "Administration").Select(p => p.Code), administration.Permissions.Select(p => p.Name));
        Assert.NotEmpty(administration.Permissions);
    }
}
