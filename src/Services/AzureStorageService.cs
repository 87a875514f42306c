/*
 * Wraps blob storage operations from the persistence layer in ServiceResponse envelopes. Each
 * public method reads the file name, container and any content from the request's RequestData,
 * awaits one persistence call and stores its result as ResponseData. Exceptions are logged and
 * added to the response's errors instead of propagating, so callers must check the errors rather
 * than catch. The class keeps no state beyond its two injected dependencies, so calls need no
 * particular order.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services;

public class AzureStorageService
{
    private readonly ILogger<AzureStorageService> logger;

    private readonly AzureStoragePersistence persistence;

    public AzureStorageService(ILogger<AzureStorageService> logger, AzureStoragePersistence persistence)
    {
        this.logger = logger;
        this.persistence = persistence;
    }

    public async Task<ServiceResponse<string>> UploadStreamAsync(ServiceRequest<UploadAsStream> request)
    {
        var response = new ServiceResponse<string>();

        try
        {
            // A null file name is passed on as an empty string, so persistence never receives null
            // for the name; content, content type and container go through unchanged.
            var fileName   = request.RequestData.FileName ?? string.Empty;
            var content    = request.RequestData.Content;
            var contentType = request.RequestData.ContentType;
            var container  = request.RequestData.ContainerName;
            // The assignment happens only after the upload completes; if the call throws,
            // ResponseData keeps whatever the constructor gave it and the catch block runs.
            response.ResponseData = await persistence.UploadStreamAsync(fileName, content, contentType, container);
        }
        catch (Exception ex)
        {
            // The exception's message serves both as the log message and as the error text handed
            // back to the caller.
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public async Task<ServiceResponse<string>> UploadBytesAsync(ServiceRequest<UploadAsBytes> request)
    {
        var response = new ServiceResponse<string>();

        try
        {
            var fileName    = request.RequestData.FileName ?? string.Empty;
            var content     = request.RequestData.Content;
            var contentType = request.RequestData.ContentType;
            var container   = request.RequestData.ContainerName;
            // Same flow as the stream upload, except that the content is a byte array rather than
            // a stream.
            response.ResponseData = await persistence.UploadBytesAsync(fileName, content, contentType, container);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public async Task<ServiceResponse<Stream>> GetStreamAsync(ServiceRequest<AzureBlobRequest> request)
    {
        var response = new ServiceResponse<Stream>();

        try
        {
            var fileName  = request.RequestData.FileName ?? string.Empty;
            var container = request.RequestData.ContainerName;
            // The stream is handed back as received; this method neither reads nor disposes it, so
            // what happens to it after return is up to the caller.
            response.ResponseData = await persistence.GetStreamAsync(fileName, container);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public async Task<ServiceResponse<byte[]>> GetBytesAsync(ServiceRequest<AzureBlobRequest> request)
    {
        var response = new ServiceResponse<byte[]>();

        try
        {
            var fileName  = request.RequestData.FileName ?? string.Empty;
            var container = request.RequestData.ContainerName;
            response.ResponseData = await persistence.GetBytesAsync(fileName, container);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public async Task<ServiceResponse<bool>> DeleteAsync(ServiceRequest<AzureBlobRequest> request)
    {
        var response = new ServiceResponse<bool>();

        try
        {
            var fileName  = request.RequestData.FileName ?? string.Empty;
            var container = request.RequestData.ContainerName;
            // ResponseData carries the flag from persistence, but it is not set when the call
            // throws, so read the errors before trusting the flag.
            response.ResponseData = await persistence.DeleteAsync(fileName, container);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public async Task<ServiceResponse<List<AzureStorageFileInfo>>> ListFilesAsync(ServiceRequest<AzureBlobRequest> request)
    {
        var response = new ServiceResponse<List<AzureStorageFileInfo>>();

        try
        {
            // Only the container name is read here; any FileName in the request is ignored for
            // listing.
            response.ResponseData = await persistence.ListFilesAsync(request.RequestData.ContainerName);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public async Task<ServiceResponse<bool>> ExistsAsync(ServiceRequest<AzureBlobRequest> request)
    {
        var response = new ServiceResponse<bool>();

        try
        {
            var fileName  = request.RequestData.FileName ?? string.Empty;
            var container = request.RequestData.ContainerName;
            // As with the other calls, a null name becomes an empty string before the existence
            // check.
            response.ResponseData = await persistence.ExistsAsync(fileName, container);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }
}
