namespace CysaRio.AgencyPortal.Logic.Configuration;

/// <summary>
/// Blob storage settings; ContainerName is used when a call names no container.
/// </summary>
public class AzureStorageOptions
{
	public string ConnectionString { get; set; } = string.Empty;
	public string ContainerName { get; set; } = string.Empty;
}
