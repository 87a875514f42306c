/*
 * Wraps a program-management persistence layer for programs, counties and zip codes, turning each
 * call into a ServiceResponse. Every public method takes a ServiceRequest, checks its input, makes
 * at most one persistence call and reports persistence failures as errors on the response rather
 * than by throwing. Where the checks sit matters: those before a try block throw straight to the
 * caller, while those inside it are caught, logged and returned as response errors. The class
 * keeps no state between calls beyond the injected logger and persistence object.
 */
using CysaRio.AgencyPortal.Logic.Persistence;
using Microsoft.Extensions.Logging;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;

namespace CysaRio.AgencyPortal.Logic.Services
{
    public class ProgramManagementService : IProgramManagementService
    {
        /// <summary>
        /// Receives the error log for caught exceptions; argument checks that throw before a try
        /// block never reach it.
        /// </summary>
        private readonly ILogger<ProgramManagementService> _logger;
        /// <summary>
        /// The only data source; each method makes at most one call on it.
        /// </summary>
        private readonly IProgramManagementPersistence _persistence;

        public ProgramManagementService(ILogger<ProgramManagementService> logger, IProgramManagementPersistence persistence)
        {
            _logger = logger;
            _persistence = persistence;
        }

        /// <summary>
        /// Retrieves details for a specific program
        /// </summary>
        public ServiceResponse<ProgramDetails> GetProgramDetails(ServiceRequest<int> request)
        {
            var response = new ServiceResponse<ProgramDetails>();
            try
            {
                // This check sits inside the try, so a program ID of 0 or -5 does not reach the
                // caller as an exception: it is caught below, logged and returned as the error
                // text "Invalid program ID".
                if (request.RequestData <= 0)
                {
                    throw new Exception("Invalid program ID");
                }

                var program = _persistence.GetProgramDetails(request.RequestData);
                // When persistence returns null the response carries neither data nor an error, so
                // callers must test ResponseData themselves.
                if(program != null)
                {
                    response.ResponseData = program;
                }
            }
            catch(Exception ex)
            {

                _logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Updates the details for a program
        /// </summary>
        public ServiceResponse SaveProgramDetails(ServiceRequest<ProgramDetails> request)
        {
            // The null-conditional lets one check reject both a null request and null RequestData;
            // nameof yields just "RequestData" as the parameter name, and the exception reaches
            // the caller because it runs before the try.
            ArgumentNullException.ThrowIfNull(request?.RequestData, nameof(request.RequestData));

            var response = new ServiceResponse();
            try
            {
                var programDetails = request.RequestData;
                // Unlike the null check above, a zero or negative ProgramId is thrown inside the
                // try, so it comes back as a response error rather than an exception.
                ArgumentOutOfRangeException.ThrowIfNegativeOrZero(programDetails.ProgramId);

                _persistence.UpdateProgramDetails(programDetails);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }


        /// <summary>
        /// Gets zip codes for a specific county
        /// </summary>
        public ServiceResponse<List<ZipCodeDetails>> GetZipCodesByCounty(ServiceRequest<int> request)
        {
            // Both checks run before the try, so a null request or a CountyId of 0 throws
            // ArgumentNullException or ArgumentOutOfRangeException to the caller instead of
            // becoming a response error.
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(request.RequestData, "CountyId");

            var response = new ServiceResponse<List<ZipCodeDetails>>();

            try
            {
                response.ResponseData = _persistence.GetCountyZipCodes(request.RequestData);
            }
            catch (Exception ex)
            {
                // Exceptions for which IsServiceException returns true still reach the response as
                // errors but are not written to the error log.
                if(ex.IsServiceException() == false)
                {
                    _logger.LogError(ex, ex.Message);
                }

                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Gets details for a specific zip code
        /// </summary>
        public ServiceResponse<ZipCodeDetails> GetZipCodeById(ServiceRequest<int> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            // Placed outside the try, so an invalid ZipCodeId throws to the caller; only
            // persistence failures below are logged and returned as errors.
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(request.RequestData, "ZipCodeId");

            var response = new ServiceResponse<ZipCodeDetails>();

            try
            {
                response.ResponseData = _persistence.GetZipCodeDetails(request.RequestData);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }


        /// <summary>
        /// Gets counties for a specific program
        /// </summary>
        public ServiceResponse<List<CountyDetails>> GetCountiesByProgram(ServiceRequest<int> request)
        {
            var response = new ServiceResponse<List<CountyDetails>>();
            
            try
            {


                // An invalid ID is reported as a response error and returns early, skipping
                // persistence and the catch, so nothing is logged for it.
                if (request.RequestData <= 0)
                {
                    response.AddError("Invalid program ID");
                    return response;
                }
                

                var counties = _persistence.GetCountiesByProgram(request.RequestData);
                response.ResponseData = counties;
            }
            catch (Exception ex)
            {
                // The caller sees only a fixed message; the exception detail and the program ID go
                // to the log as structured values.
                _logger.LogError(ex, "Error getting counties for program {ProgramId}", request.RequestData);
                response.AddError("An error occurred while retrieving counties");
            }

            return response;
        }

        /// <summary>
        /// Gets details for a specific county
        /// </summary>
        public ServiceResponse<CountyDetails> GetCountyById(ServiceRequest<int> request)
        {
            var response = new ServiceResponse<CountyDetails>();
            
            try
            {
                if (request.RequestData <= 0)
                {
                    response.AddError("Invalid county ID");
                    return response;
                }
                

                var county = _persistence.GetCountyById(request.RequestData);
                // A missing county is reported as an error, unlike GetProgramDetails, which
                // returns an empty response with no error for a missing program.
                if (county == null)
                {
                    response.AddError($"County with ID {request.RequestData} not found");
                    return response;
                }

                response.ResponseData = county;
            }
            catch (Exception ex)
            {
                // The exception text stays out of the response; only the log holds it, together
                // with the county ID.
                _logger.LogError(ex, "Error getting county {CountyId}", request.RequestData);
                response.AddError("An error occurred while retrieving county details");
            }

            return response;
        }

        /// <summary>
        /// Updates the name (and other fields) of a county
        /// </summary>
        public ServiceResponse<CountyDetails> SaveCounty(ServiceRequest<CountyDetails> request)
        {
            var response = new ServiceResponse<CountyDetails>();
            
            try
            {
                // Null data becomes a response error here, whereas SaveProgramDetails and
                // SaveZipCode throw ArgumentNullException for the same case.
                if (request.RequestData == null)
                {
                    response.AddError("County data cannot be null");
                    return response;
                }

                var county = request.RequestData;
                if (county.ProgramId <= 0)
                {
                    response.AddError("Invalid program ID");
                    return response;
                }

                _persistence.UpdateCounty(county);
                // The response carries back the same object the caller passed in; nothing read
                // back from persistence is placed in it.
                response.ResponseData = county;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving county");
                response.AddError("An error occurred while saving county");
            }

            return response;
        }

        /// <summary>
        /// Saves details for a specific zipcode
        /// </summary>
        public ServiceResponse<ZipCodeDetails> SaveZipCode(ServiceRequest<ZipCodeDetails> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(ZipCodeDetails));

            // The request's zip code object goes to the response constructor before the update
            // runs, so the response is built from it whether the update then succeeds or fails.
            var response = new ServiceResponse<ZipCodeDetails>(request.RequestData);

            try
            {
                _persistence.UpdateZipCode(request.RequestData);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }


        /// <summary>
        /// Updates multiple counties at once
        /// </summary>
        public ServiceResponse<int> BulkEditCounties(ServiceRequest<BulkEditModel> request)
        {

            // One check rejects both a null request and null RequestData; the parameter name
            // reported is "BulkEditModel".
            ArgumentNullException.ThrowIfNull(request?.RequestData, nameof(BulkEditModel));

            var response = new ServiceResponse<int>();
            try
            {
                // ResponseData is never assigned, so the int in the response stays at its default
                // of 0 on success and failure alike.
                _persistence.BulkEditCounties(request.RequestData);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }


        /// <summary>
        /// Gets zip code details by program and zip code
        /// </summary>
        public ServiceResponse<ZipCodeDetails> GetDetailsByProgramAndZip(ServiceRequest<GetDetailsByProgramAndZipRequest> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

            var programId = request.RequestData.ProgramId;
            // Coalescing null to an empty string means a missing ZipCode fails the whitespace
            // check below with ArgumentException rather than ArgumentNullException.
            var zipCode = request.RequestData.ZipCode ?? string.Empty;

            // ProgramId must be at least 1: a value of 0 throws ArgumentOutOfRangeException to the
            // caller, as each of the four checks here does, since none sits inside the try.
            ArgumentOutOfRangeException.ThrowIfLessThan(programId, 1, nameof(request.RequestData.ProgramId));
            ArgumentException.ThrowIfNullOrWhiteSpace(zipCode, nameof(request.RequestData.ZipCode));

            var response = new ServiceResponse<ZipCodeDetails>();

            try
            {
                // The zip string is passed as given, so a value such as " 12345 " that passed the
                // whitespace check keeps its surrounding spaces.
                response.ResponseData = _persistence.GetDetailsByProgramAndZipCde(programId, zipCode);
            }
            catch (Exception ex)
            {
                if (ex.IsServiceException() == false)
                {
                    _logger.LogError(ex, ex.Message);
                }

                response.AddError(ex.Message);
            }

            return response;
        }
    }
}
