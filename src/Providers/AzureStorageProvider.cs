/*
 * Wraps Azure Blob Storage so callers can upload, stream, download, delete, list and check blobs
 * in one configured storage account. Every public method goes through GetContainerClient, which
 * builds a new service client from the configured connection string. When containerName is null,
 * that method falls back to the configured default container. No client is cached between calls.
 * Only UploadAsync creates the container when it is missing.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using CysaRio.AgencyPortal.Logic.Configuration;
using CysaRio.AgencyPortal.Logic.Entities;
using Microsoft.Extensions.Options;

namespace CysaRio.AgencyPortal.Logic.Providers
{
	public class AzureStorageProvider
	{
		private readonly AzureStorageOptions options;

		public AzureStorageProvider(IOptions<AzureStorageOptions> options)
		{
			this.options = options.Value;
		}

		private BlobContainerClient GetContainerClient(string containerName = null)
		{
			// A fresh BlobServiceClient is built on every call, so a changed options value is not
			// needed to be reset anywhere; each call reads the one captured at construction.
			var serviceClient = new BlobServiceClient(this.options.ConnectionString);

			return serviceClient.GetBlobContainerClient(containerName ?? this.options.ContainerName);
		}

		private BlobClient GetBlobClient(string fileName, string containerName = null)
		{
			return this.GetContainerClient(containerName).GetBlobClient(fileName);
		}

		public async Task<string> UploadAsync(string fileName, Stream content, string contentType = null, string containerName = null)
		{
			var containerClient = this.GetContainerClient(containerName);

			// Creating the container first lets the first upload into a new container name succeed
			// instead of failing on a missing container.
			await containerClient.CreateIfNotExistsAsync();

			var blobClient = containerClient.GetBlobClient(fileName);

			var options = new BlobUploadOptions
			{
				HttpHeaders = new BlobHttpHeaders
				{
					ContentType = contentType
				}
			};

			await blobClient.UploadAsync(content, options);

			// Returns the blob's address rather than its content, so callers can store it and
			// fetch the blob later.
			return blobClient.Uri.ToString();
		}

		public async Task<Stream> OpenReadStreamAsync(string fileName, string containerName = null)
		{
			var blobClient = this.GetBlobClient(fileName, containerName);

			return await blobClient.OpenReadAsync();
		}

		public async Task<byte[]> DownloadBytesAsync(string fileName, string containerName = null)
		{
			var blobClient = this.GetBlobClient(fileName, containerName);

			var response = await blobClient.DownloadContentAsync();

			// The whole blob is buffered in memory here, unlike OpenReadStreamAsync, which hands
			// back a stream the caller reads and must dispose.
			return response.Value.Content.ToArray();
		}

		public async Task<bool> DeleteAsync(string fileName, string containerName = null)
		{
			var blobClient = this.GetBlobClient(fileName, containerName);

			// A missing blob yields false instead of an exception, so deleting twice is harmless.
			return await blobClient.DeleteIfExistsAsync();
		}

		public async Task<List<AzureStorageFileInfo>> ListBlobsAsync(string containerName = null)
		{
			var containerClient = this.GetContainerClient(containerName);
			var results = new List<AzureStorageFileInfo>();

			var blobs = containerClient.GetBlobsAsync(new GetBlobsOptions { Traits = BlobTraits.Metadata });

			await foreach (var blob in blobs)
			{
				// The URI is built locally from the container client and blob name, with no extra
				// request per blob.
				results.Add(new AzureStorageFileInfo
				{
					FileName = blob.Name,
					ContainerName = containerClient.Name,
					SizeInBytes = blob.Properties.ContentLength ?? 0,
					LastModified = blob.Properties.LastModified,
					ContentType = blob.Properties.ContentType,
					BlobUri = containerClient.GetBlobClient(blob.Name).Uri.ToString()
				});
			}

			return results;
		}

		public async Task<bool> ExistsAsync(string fileName, string containerName = null)
		{
			var blobClient = this.GetBlobClient(fileName, containerName);
			var response = await blobClient.ExistsAsync();

			// Unwraps the service response so callers get a plain true or false.
			return response.Value;
		}
	}
}
