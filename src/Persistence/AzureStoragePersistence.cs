/*
 * Forwards blob uploads, downloads, deletes, listings and existence checks to
 * AzureStorageProvider, passing fileName and the optional containerName unchanged; only
 * UploadBytesAsync does work of its own, wrapping the bytes in a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class AzureStoragePersistence
    {
        private readonly AzureStorageProvider provider;

        public AzureStoragePersistence(AzureStorageProvider provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// This method does not dispose the stream, so the caller still owns it.
        /// </summary>
        public Task<string> UploadStreamAsync(string fileName, Stream content, string contentType = null, string containerName = null)
        {
            return provider.UploadAsync(fileName, content, contentType, containerName);
        }

        public async Task<string> UploadBytesAsync(string fileName, byte[] content, string contentType = null, string containerName = null)
        {
            // Awaiting inside the using keeps the MemoryStream alive until the upload finishes;
            // returning the task unawaited would dispose it while the provider may still be
            // reading.
            using (MemoryStream ms = new MemoryStream(content))
            {
                return await provider.UploadAsync(fileName, ms, contentType, containerName);
            }
        }

        /// <summary>
        /// Nothing here disposes the returned stream, so the caller owns it.
        /// </summary>
        public Task<Stream> GetStreamAsync(string fileName, string containerName = null)
        {
            return provider.OpenReadStreamAsync(fileName, containerName);
        }

        public Task<byte[]> GetBytesAsync(string fileName, string containerName = null)
        {
            return provider.DownloadBytesAsync(fileName, containerName);
        }

        public Task<bool> DeleteAsync(string fileName, string containerName = null)
        {
            return provider.DeleteAsync(fileName, containerName);
        }

        public Task<List<AzureStorageFileInfo>> ListFilesAsync(string containerName = null)
        {
            return provider.ListBlobsAsync(containerName);
        }

        public Task<bool> ExistsAsync(string fileName, string containerName = null)
        {
            return provider.ExistsAsync(fileName, containerName);
        }
    }
}
