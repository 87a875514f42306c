/*
 * Passes agent saves and login checks to IAgencyService. A null response, or one with errors,
 * becomes a ServiceException carrying the first error or a fallback message.
 */
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Interfaces;
using CysaRio.Quoting.Framework.Services.Requests;

namespace CysaRio.AgencyPortal.Logic.Processors
{
    public class AddAgentProcessor
    {
        private readonly IAgencyService agencyService;

        public AddAgentProcessor(IAgencyService agencyService)
        {
            this.agencyService = agencyService;
        }

        public void SaveAgent(InsuranceAgent agent)
        {
            var response = agencyService.SaveAgent(new ServiceRequest<InsuranceAgent>(agent));

            if (response == null || response.HasErrors)
            {
                var errorMessage = response?.GetFirstError() ?? "Undefined error saving Agent Information";
                throw new ServiceException(errorMessage);
            }
        }

        /// <summary>
        /// The login and the agent id go to the service together in one request, and the int it
        /// returns is handed back unchanged.
        /// </summary>
        public int CheckIfLoginExists(string login, int agentId)
        {
            var response = agencyService.CheckIfLoginExists(new ServiceRequest<CheckIfLoginExistsRequest>(
                new CheckIfLoginExistsRequest
                {
                    Login = login,
                    AgentId = agentId
                }));

            if (response == null || response.HasErrors)
            {
                var errorMessage = response?.GetFirstError() ?? "Undefined error";
                throw new ServiceException(errorMessage);
            }
            // response is never null past the check above, so this returns the service's
            // ResponseData as it stands.
            return response?.ResponseData ?? 0;
        }
    }
}
