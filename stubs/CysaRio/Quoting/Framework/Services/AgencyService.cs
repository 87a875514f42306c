// Stand-in for the maker's CysaRio.Quoting.Framework library: agency look-ups and agent saves over IAgencyPersistence.
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Interfaces;
using CysaRio.Quoting.Framework.Services.Requests;
using Microsoft.Extensions.Logging;

namespace CysaRio.Quoting.Framework.Services
{
    public class AgencyService : IAgencyService
    {
        private readonly ILogger<AgencyService> logger;
        private readonly IAgencyPersistence persistence;

        public AgencyService(ILogger<AgencyService> logger, IAgencyPersistence persistence)
        {
            this.logger = logger;
            this.persistence = persistence;
        }

        public ServiceResponse<bool> CheckIfCodeExists(ServiceRequest<string> code)
        {
            return Run(() => persistence.CheckIfCodeExists(code.RequestData));
        }

        public ServiceResponse<int> GetNextAvailableCode(ServiceRequest<int> seed)
        {
            return Run(() => persistence.GetNextAvailableCode(seed.RequestData));
        }

        public ServiceResponse SaveAgent(ServiceRequest<InsuranceAgent> agent)
        {
            return Run(() =>
            {
                persistence.SaveAgent(agent.RequestData);
                return true;
            });
        }

        public ServiceResponse<int> CheckIfLoginExists(ServiceRequest<CheckIfLoginExistsRequest> request)
        {
            return Run(() => persistence.CheckIfLoginExists(request.RequestData.Login, request.RequestData.AgentId));
        }

        public ServiceResponse<List<InsuranceFranchise>> GetAgencyFranchises(ServiceRequest<int> agencyId)
        {
            return Run(() => persistence.GetAgencyFranchises(agencyId.RequestData));
        }

        public ServiceResponse<List<InsuranceOffice>> GetFranchiseOffices(ServiceRequest<int> franchiseId)
        {
            return Run(() => persistence.GetFranchiseOffices(franchiseId.RequestData));
        }

        private ServiceResponse<T> Run<T>(Func<T> action)
        {
            var response = new ServiceResponse<T>();
            try
            {
                response.ResponseData = action();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }
    }
}
