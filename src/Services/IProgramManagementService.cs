/*
 * Contract for a program's coverage data, nested as program, then counties, then zip codes.
 * Lookups go by id, by program, by county, or by program and zip together. Saving a county or zip
 * code returns a CountyDetails or ZipCodeDetails, while saving program details returns no data. A
 * bulk edit applies one change to many counties.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using System.Collections.Generic;

namespace CysaRio.AgencyPortal.Logic.Services
{
    public interface IProgramManagementService
    {
        ServiceResponse<int> BulkEditCounties(ServiceRequest<BulkEditModel> request);
        ServiceResponse<List<CountyDetails>> GetCountiesByProgram(ServiceRequest<int> request);
        ServiceResponse<CountyDetails> GetCountyById(ServiceRequest<int> request);
        /// <summary>
        /// A single request object holds both the program and the zip code.
        /// </summary>
        ServiceResponse<ZipCodeDetails> GetDetailsByProgramAndZip(ServiceRequest<GetDetailsByProgramAndZipRequest> request);
        ServiceResponse<ProgramDetails> GetProgramDetails(ServiceRequest<int> request);
        ServiceResponse<ZipCodeDetails> GetZipCodeById(ServiceRequest<int> request);
        ServiceResponse<List<ZipCodeDetails>> GetZipCodesByCounty(ServiceRequest<int> request);
        ServiceResponse<CountyDetails> SaveCounty(ServiceRequest<CountyDetails> request);
        ServiceResponse SaveProgramDetails(ServiceRequest<ProgramDetails> request);
        ServiceResponse<ZipCodeDetails> SaveZipCode(ServiceRequest<ZipCodeDetails> request);
    }
}
