// Stand-in for the maker's CysaRio.Quoting.Framework library: the agency service, persistence and provider contracts.
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services.Requests;

namespace CysaRio.Quoting.Framework.Interfaces
{
    public interface IAgencyService
    {
        /// <summary>
        /// True when an agency, franchise, office or agent already uses the code.
        /// </summary>
        ServiceResponse<bool> CheckIfCodeExists(ServiceRequest<string> code);

        /// <summary>
        /// The lowest numeric code at or above the seed that nothing uses.
        /// </summary>
        ServiceResponse<int> GetNextAvailableCode(ServiceRequest<int> seed);

        ServiceResponse SaveAgent(ServiceRequest<InsuranceAgent> agent);

        /// <summary>
        /// The id of another agent holding the login, or 0.
        /// </summary>
        ServiceResponse<int> CheckIfLoginExists(ServiceRequest<CheckIfLoginExistsRequest> request);

        ServiceResponse<List<InsuranceFranchise>> GetAgencyFranchises(ServiceRequest<int> agencyId);

        ServiceResponse<List<InsuranceOffice>> GetFranchiseOffices(ServiceRequest<int> franchiseId);
    }

    public interface IAgencyPersistence
    {
        int InsertAgency(InsuranceAgency agency);

        int InsertInsuranceFranchise(InsuranceFranchise franchise);

        int InsertInsuranceOffice(InsuranceOffice office);

        int InsertInsuranceAgent(InsuranceAgent agent);

        bool CheckIfCodeExists(string code);

        int GetNextAvailableCode(int seed);

        void SaveAgent(InsuranceAgent agent);

        int CheckIfLoginExists(string login, int agentId);

        List<InsuranceFranchise> GetAgencyFranchises(int agencyId);

        List<InsuranceOffice> GetFranchiseOffices(int franchiseId);
    }

    public interface IAgencyProvider
    {
    }

    /// <summary>
    /// A postal address.
    /// </summary>
    public interface IAddressable
    {
    }
}
