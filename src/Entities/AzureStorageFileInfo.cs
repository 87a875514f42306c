using System;

namespace CysaRio.AgencyPortal.Logic.Entities
{
	/// <summary>
	/// One stored blob as listed from its container.
	/// </summary>
	public class AzureStorageFileInfo
	{
		public string FileName { get; set; } = string.Empty;
		public string ContainerName { get; set; } = string.Empty;
		public long SizeInBytes { get; set; }
		public DateTimeOffset? LastModified { get; set; }
		public string ContentType { get; set; } = string.Empty;
		public string BlobUri { get; set; } = string.Empty;
	}
}
