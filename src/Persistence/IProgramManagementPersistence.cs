/*
 * Persistence contract for program setup data. Program details, counties and zip codes are read by
 * id or by program and updated one at a time. Counties also have a bulk edit driven by a request
 * model, and zip code details can be found by program and zip code text.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Services.Requests;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
	public interface IProgramManagementPersistence
	{
		void BulkEditCounties(BulkEditModel requestData);

		List<CountyDetails> GetCountiesByProgram(int programId);

		CountyDetails GetCountyById(int countyId);

		List<ZipCodeDetails> GetCountyZipCodes(int countyId);

		ZipCodeDetails GetDetailsByProgramAndZipCde(int programId, string zipCode);

		ProgramDetails GetProgramDetails(int programId);

		ZipCodeDetails GetZipCodeDetails(int zipCodeId);

		void UpdateCounty(CountyDetails county);

		void UpdateProgramDetails(ProgramDetails programDetails);

		void UpdateZipCode(ZipCodeDetails zip);
	}
}
