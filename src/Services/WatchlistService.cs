/*
 * Maintains watchlist entries and looks drivers up against them, leaving storage and the matching
 * logic to WatchlistPersistence. Every method rejects a null request with an exception thrown
 * before its try block, so that one reaches the caller; failures after that are caught and added
 * to the response as errors. CreateWatchlist and UpdateWatchlist apply the same required-field
 * checks, and Update, Delete and GetWatchlistById read the entry by id first, reporting it missing
 * instead of proceeding. A null list from persistence becomes an empty one.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services;

public class WatchlistService
{
    private readonly ILogger<WatchlistService> logger;
    private readonly WatchlistPersistence persistence;


    public WatchlistService(
        ILogger<WatchlistService> logger,
        WatchlistPersistence persistence)
    {
        this.logger = logger;
        this.persistence = persistence;
    }

    /// <summary>
    /// Returns the new entry's id from persistence; the entry must have non-blank names, address
    /// and licence number, a date of birth other than MinValue, and a positive ReasonCodeId.
    /// </summary>
    public ServiceResponse<int> CreateWatchlist(ServiceRequest<Watchlist> request)
    {
        // These checks sit outside the try, so a null request or RequestData throws to the caller
        // rather than becoming a response error like the field checks below.
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse<int>();

        try
        {
            var watchlist = request.RequestData;

            // Validate
            if (string.IsNullOrWhiteSpace(watchlist.FirstName))
            {
                // Checks run in order and stop at the first failure, so each call reports at most
                // one missing field; whitespace-only text counts as missing.
                throw new ArgumentException("First Name is required", nameof(watchlist.FirstName));
            }

            if (string.IsNullOrWhiteSpace(watchlist.LastName))
            {
                throw new ArgumentException("Last Name is required", nameof(watchlist.LastName));
            }

            if (string.IsNullOrWhiteSpace(watchlist.Address))
            {
                throw new ArgumentException("Address is required", nameof(watchlist.Address));
            }

            if (string.IsNullOrWhiteSpace(watchlist.DriverLicenseNumber))
            {
                throw new ArgumentException("Driver License Number is required", nameof(watchlist.DriverLicenseNumber));
            }

            // Only DateTime.MinValue is treated as a missing date; any other value passes.
            if (watchlist.DateOfBirth == DateTime.MinValue)
            {
                throw new ArgumentException("Date of Birth is required", nameof(watchlist.DateOfBirth));
            }

            if (watchlist.ReasonCodeId <= 0)
            {
                throw new ArgumentException("Reason Code is required", nameof(watchlist.ReasonCodeId));
            }

            var watchlistId = persistence.SaveWatchlist(watchlist);

            // An id of zero or less from persistence is taken as a failed save.
            if (watchlistId <= 0)
            {
                throw new Exception("Failed to create watchlist entry");
            }

            response.ResponseData = watchlistId;
        }
        catch (Exception ex)
        {
            // Exceptions that IsServiceException flags are added to the response without logging;
            // all others are logged first. Every method in this class follows this pattern.
            if (!ex.IsServiceException())
            {
                logger.LogError(ex, ex.Message);
            }
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Requires a positive WatchlistId plus the same fields as CreateWatchlist, then confirms the
    /// entry exists before writing; the loaded entry is only null-checked and the request object is
    /// what gets saved.
    /// </summary>
    public ServiceResponse UpdateWatchlist(ServiceRequest<Watchlist> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse();

        try
        {
            var watchlist = request.RequestData;

            // Validate
            if (watchlist.WatchlistId <= 0)
            {
                throw new ArgumentException("Watchlist ID is required", nameof(watchlist.WatchlistId));
            }

            if (string.IsNullOrWhiteSpace(watchlist.FirstName))
            {
                throw new ArgumentException("First Name is required", nameof(watchlist.FirstName));
            }

            if (string.IsNullOrWhiteSpace(watchlist.LastName))
            {
                throw new ArgumentException("Last Name is required", nameof(watchlist.LastName));
            }

            if (string.IsNullOrWhiteSpace(watchlist.Address))
            {
                throw new ArgumentException("Address is required", nameof(watchlist.Address));
            }

            if (string.IsNullOrWhiteSpace(watchlist.DriverLicenseNumber))
            {
                throw new ArgumentException("Driver License Number is required", nameof(watchlist.DriverLicenseNumber));
            }

            if (watchlist.DateOfBirth == DateTime.MinValue)
            {
                throw new ArgumentException("Date of Birth is required", nameof(watchlist.DateOfBirth));
            }

            if (watchlist.ReasonCodeId <= 0)
            {
                throw new ArgumentException("Reason Code is required", nameof(watchlist.ReasonCodeId));
            }

            // Check if watchlist exists
            var existing = persistence.GetWatchlistById(watchlist.WatchlistId);
            // A missing entry stops here with a not-found error, so UpdateWatchlist is never
            // called for an unknown id.
            if (existing == null)
            {
                throw new Exception($"Watchlist entry {watchlist.WatchlistId} not found");
            }

            persistence.UpdateWatchlist(watchlist);
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
            {
                logger.LogError(ex, ex.Message);
            }
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// RequestData is the id itself, so only the request is null-checked; an id of zero or less or
    /// an id with no entry ends as an error and nothing is deleted.
    /// </summary>
    public ServiceResponse DeleteWatchlist(ServiceRequest<int> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        var response = new ServiceResponse();

        try
        {
            var watchlistId = request.RequestData;

            if (watchlistId <= 0)
            {
                throw new ArgumentException("Watchlist ID must be greater than 0", nameof(watchlistId));
            }

            // Check if watchlist exists
            var existing = persistence.GetWatchlistById(watchlistId);
            if (existing == null)
            {
                throw new Exception($"Watchlist entry {watchlistId} not found");
            }

            persistence.DeleteWatchlist(watchlistId);
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
            {
                logger.LogError(ex, ex.Message);
            }
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// A missing entry becomes a not-found error rather than a response with null data.
    /// </summary>
    public ServiceResponse<Watchlist> GetWatchlistById(ServiceRequest<int> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        var response = new ServiceResponse<Watchlist>();

        try
        {
            var watchlistId = request.RequestData;

            if (watchlistId <= 0)
            {
                throw new ArgumentException("Watchlist ID must be greater than 0", nameof(watchlistId));
            }

            var watchlist = persistence.GetWatchlistById(watchlistId);
            if (watchlist == null)
            {
                throw new Exception($"Watchlist entry {watchlistId} not found");
            }

            response.ResponseData = watchlist;
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
            {
                logger.LogError(ex, ex.Message);
            }
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// The bool in RequestData is never read; every call returns the full list from persistence.
    /// </summary>
    public ServiceResponse<List<Watchlist>> GetAllWatchlist(ServiceRequest<bool> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        var response = new ServiceResponse<List<Watchlist>>();

        try
        {
            var watchlist = persistence.GetAllWatchlist();
            response.ResponseData = watchlist ?? [];
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
            {
                logger.LogError(ex, ex.Message);
            }
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Needs at least one of licence number, first name or last name to be non-blank; all three are
    /// then passed on as given, blanks included, and the search rules live in persistence.
    /// </summary>
    public ServiceResponse<List<Watchlist>> SearchWatchlist(ServiceRequest<WatchlistSearchRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse<List<Watchlist>>();

        try
        {
            var searchRequest = request.RequestData;

            // At least one search criteria should be provided
            if (string.IsNullOrWhiteSpace(searchRequest.DriverLicenseNumber) &&
                string.IsNullOrWhiteSpace(searchRequest.FirstName) &&
                string.IsNullOrWhiteSpace(searchRequest.LastName))
            {
                throw new ArgumentException("At least one search criterion must be provided");
            }

            var watchlist = persistence.SearchWatchlist(
                searchRequest.DriverLicenseNumber,
                searchRequest.FirstName,
                searchRequest.LastName);

            response.ResponseData = watchlist ?? [];
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
            {
                logger.LogError(ex, ex.Message);
            }
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// No field is validated here, so any combination, including a null DateOfBirth, goes to
    /// persistence, which decides what counts as a match.
    /// </summary>
    public ServiceResponse<List<WatchlistMatchResult>> FindDriverMatches(ServiceRequest<DriverMatchRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse<List<WatchlistMatchResult>>();

        try
        {
            var matchRequest = request.RequestData;

            // Arguments follow FindMatchesForDriver's parameter order, with MiddleName last after
            // Address, not the order the request declares them.
            var matches = persistence.FindMatchesForDriver(
                matchRequest.DriverLicenseNumber,
                matchRequest.FirstName,
                matchRequest.LastName,
                matchRequest.DateOfBirth,
                matchRequest.Address,
                matchRequest.MiddleName);

            response.ResponseData = matches ?? [];
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
            {
                logger.LogError(ex, ex.Message);
            }
            response.AddError(ex.Message);
        }

        return response;
    }
}
