namespace CysaRio.AgencyPortal.Logic.Catalogs
{
    /// <summary>
    /// A permission that a role can be granted, within its category.
    /// </summary>
    public class Permission
    {
        public int PermissionId { get; set; }
        public int CategoryId { get; set; }
        public string Category { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }
}
