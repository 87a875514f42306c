/*
 * Runs AzureStorageService against real blob storage, reached through PORTAL_BLOB_CONNECTION or
 * else the local development storage emulator. Every test makes a new container name, so a listing
 * sees only that test's blobs. NewService stacks provider, persistence and service over options
 * that name the default container, and Blob wraps a file and an optional container into a request.
 * The tests cover upload as bytes and as a stream, listing metadata, reading back, existence,
 * deletion, missing blobs and per-request containers.
 */
using System.Text;
using CysaRio.AgencyPortal.Logic.Configuration;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class AzureStorageTests
{
    // PORTAL_BLOB_CONNECTION: the blob storage connection string; the default is Azurite on 127.0.0.1:10000.
    private static readonly string connection = Environment.GetEnvironmentVariable("PORTAL_BLOB_CONNECTION") ?? "UseDevelopmentStorage=true";

    /// <summary>
    /// "test" plus 32 lowercase hex digits is 36 characters, within the blob container name rules
    /// of lowercase letters and digits, 3 to 63 long.
    /// </summary>
    private static string NewContainer() => "test" + Guid.NewGuid().ToString("N");

    private static AzureStorageService NewService(string container) =>
        new(NullLogger<AzureStorageService>.Instance, new AzureStoragePersistence(new AzureStorageProvider(
            Options.Create(new AzureStorageOptions { ConnectionString = connection, ContainerName = container }))));

    /// <summary>
    /// A null container leaves the choice to the container named in the options.
    /// </summary>
    private static ServiceRequest<AzureBlobRequest> Blob(string fileName, string container = null) =>
        new(new AzureBlobRequest { FileName = fileName, ContainerName = container });

    [Fact]
    public async Task UploadedFilesAreListedReadBackAndDeleted()
    {
        string container = NewContainer();
        var service = NewService(container);
        // The byte cast wraps 0 to 255, so the 3000 bytes are not all one value and a partial or
        // reordered read would show.
        byte[] pdf = Enumerable.Range(0, 3000).Select(X => (byte)X).ToArray();

        var uploaded = await service.UploadBytesAsync(new(new UploadAsBytes { FileName = "a.pdf", Content = pdf, ContentType = "application/pdf" }));
        Assert.False(uploaded.HasErrors, uploaded.GetFirstError());
        // The upload returns the blob URI, which ends in the container name and then the file
        // name.
        Assert.EndsWith($"/{container}/a.pdf", uploaded.ResponseData);
        var streamed = await service.UploadStreamAsync(new(new UploadAsStream { FileName = "b.txt", Content = new MemoryStream(Encoding.UTF8.GetBytes("hello")), ContentType = "text/plain" }));
        Assert.False(streamed.HasErrors, streamed.GetFirstError());

        // The files are sorted by name so the assertions do not depend on the order of the
        // listing.
        var files = (await service.ListFilesAsync(Blob(null))).ResponseData.OrderBy(X => X.FileName).ToList();
        Assert.Equal(new[] { "a.pdf", "b.txt" }, files.Select(X => X.FileName));
        // "hello" is five UTF-8 bytes.
        Assert.Equal(new long[] { 3000, 5 }, files.Select(X => X.SizeInBytes));
        Assert.Equal(new[] { "application/pdf", "text/plain" }, files.Select(X => X.ContentType));
        Assert.Equal(uploaded.ResponseData, files[0].BlobUri);

        Assert.Equal(pdf, (await service.GetBytesAsync(Blob("a.pdf"))).ResponseData);
        using (var reader = new StreamReader((await service.GetStreamAsync(Blob("b.txt"))).ResponseData))
        {
            Assert.Equal("hello", reader.ReadToEnd());
        }

        Assert.True((await service.ExistsAsync(Blob("a.pdf"))).ResponseData);
        // Delete answers true only when a blob was removed: the second call, on a blob already
        // gone, gives false.
        Assert.True((await service.DeleteAsync(Blob("a.pdf"))).ResponseData);
        Assert.False((await service.ExistsAsync(Blob("a.pdf"))).ResponseData);
        Assert.False((await service.DeleteAsync(Blob("a.pdf"))).ResponseData);
    }

    [Fact]
    public async Task ReadingAMissingBlobGivesAnError()
    {
        string container = NewContainer();
        var service = NewService(container);
        // Uploading one blob first means the container exists, so the read below fails only on the
        // blob name.
        await service.UploadBytesAsync(new(new UploadAsBytes { FileName = "there.txt", Content = new byte[] { 1 } }));

        var bytes = await service.GetBytesAsync(Blob("missing.txt"));
        // A missing blob shows up as an error on the response with null data, not as an exception.
        Assert.True(bytes.HasErrors);
        Assert.Null(bytes.ResponseData);
        Assert.True((await service.GetStreamAsync(Blob("missing.txt"))).HasErrors);
    }

    [Fact]
    public async Task TheRequestsContainerWinsOverTheOptions()
    {
        string fromOptions = NewContainer(), fromRequest = NewContainer();
        var service = NewService(fromOptions);
        await service.UploadBytesAsync(new(new UploadAsBytes { FileName = "x.bin", Content = new byte[] { 7 } }));

        // The request names its own container, which takes precedence over the one in the options.
        var uploaded = await service.UploadBytesAsync(new(new UploadAsBytes { FileName = "y.bin", Content = new byte[] { 8 }, ContainerName = fromRequest }));
        Assert.EndsWith($"/{fromRequest}/y.bin", uploaded.ResponseData);
        // Each container lists only what was uploaded into it: y.bin in the request's container,
        // x.bin in the default one.
        Assert.Equal(new[] { "y.bin" }, (await service.ListFilesAsync(Blob(null, fromRequest))).ResponseData.Select(X => X.FileName));
        Assert.Equal(new[] { "x.bin" }, (await service.ListFilesAsync(Blob(null))).ResponseData.Select(X => X.FileName));
        Assert.Equal(new byte[] { 8 }, (await service.GetBytesAsync(Blob("y.bin", fromRequest))).ResponseData);
    }
}
