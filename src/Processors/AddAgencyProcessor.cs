/*
 * Creates an insurance agency through IAgencyService. CheckIfCodeExists and GetNextAvailableCode
 * query the service, and Save sends the Agency in one request together with a default franchise, a
 * default office and two agents, all built from the Agency's own fields. Every service call treats
 * a null response, or one with errors, as a failure and throws ServiceException with the first
 * error or a fixed fallback message. Agency must be set before Save or any Build method runs,
 * since they all read from it. Save also needs the injected service to be a PortalAgencyService.
 */
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Interfaces;
using System.Security.Cryptography;

namespace CysaRio.AgencyPortal.Logic.Processors
{
    public class AddAgencyProcessor
    {
        private readonly IAgencyService agencyService;

        /// <summary>
        /// Source of every field copied into the franchise, office and agents. It is read when they
        /// are built, so changes made before Save are picked up.
        /// </summary>
        public InsuranceAgency Agency { get; set; }

        public AddAgencyProcessor(IAgencyService agencyService, InsuranceAgency agency)
        {
            this.agencyService = agencyService;
            this.Agency = agency;
        }

        public bool CheckIfCodeExists(string code)
        {
            var response = agencyService.CheckIfCodeExists(new ServiceRequest<string>(code));

            if (response == null || response.HasErrors)
            {
                var errorMessage = response?.GetFirstError() ?? "Undefined error verifying Agency Code";
                throw new ServiceException(errorMessage);
            }

            return response.ResponseData;
        }

        public string GetNextAvailableCode()
        {
            // The value 1000 is sent unchanged as the request data, and the number the service
            // returns is turned into a string for the caller.
            var response = agencyService.GetNextAvailableCode(new ServiceRequest<int>(1000));

            if (response == null || response.HasErrors)
            {
                var errorMessage = response?.GetFirstError() ?? "Undefined error getting back available codes";
                throw new ServiceException(errorMessage);
            }

            return response.ResponseData.ToString();
        }

        public void Save()
        {
            //need to create default franchise, office and agent. 
            var agencyService = (PortalAgencyService)this.agencyService;

            var request = new SaveAgencyWithChildrenRequest();

            request.Agency = this.Agency;

            request.Francise = BuildDefaultFranchise();

            request.Office = BuildDefaultOffice();

            // The default agent is added before the admin agent, so the two appear in Agents in
            // that order.
            request.Agents.Add(BuildDefaultAgent());

            request.Agents.Add(BuildAdminAgent());

            var response = agencyService.SaveAgencyWithChildren(new ServiceRequest<SaveAgencyWithChildrenRequest>(request));

            if (response == null || response.HasErrors)
            {
                var errorMessage = response?.GetFirstError() ?? "Undefined error saving agency and children.";
                throw new ServiceException(errorMessage);
            }
        }

        public InsuranceFranchise BuildDefaultFranchise()
        {
            return new InsuranceFranchise
            {
                IsDefault = true,
                Status = this.Agency.Status,
                ContactEmail = this.Agency.ContactEmail,
                ContactName = this.Agency.ContactName,
                ContactPhone = this.Agency.ContactPhone,
                FranchiseCode = this.Agency.AgencyCode,
                FranchiseName = this.Agency.AgencyName,
                FranchiseNumber = string.Empty,
                MailingAddress = this.Agency.MailingAddress,
                PhysicalAddress = this.Agency.PhysicalAddress
            };
        }

        public InsuranceOffice BuildDefaultOffice()
        {
            return new InsuranceOffice
            {
                ContactEmail = this.Agency.ContactEmail,
                ContactName = this.Agency.ContactName,
                ContactPhone = this.Agency.ContactPhone,
                IsDefault = true,
                MailingAddress = this.Agency.MailingAddress,
                PhysicalAddress = this.Agency.PhysicalAddress,
                OfficeCode = this.Agency.AgencyCode,
                OfficeName = this.Agency.AgencyName,
                Status = this.Agency.Status
            };
        }

        public InsuranceAgent BuildDefaultAgent()
        {
            return new InsuranceAgent
            {
                DisplayName = this.Agency.AgencyName,
                Email = this.Agency.ContactEmail,
                IsDefault = true,
                PhoneNumber = this.Agency.ContactPhone,
                ProducerCode = this.Agency.AgencyCode,
                LoginName = this.Agency.AgencyCode,
                Password = NewInitialPassword(),
                RoleId = 4,
                IsEnabled = true
            };
        }

        /// <summary>
        /// Differs from the default agent only in IsDefault, RoleId and LoginName. The login is the
        /// agency code plus "A", so for code "1234" the default agent logs in as "1234" and this
        /// one as "1234A".
        /// </summary>
        public InsuranceAgent BuildAdminAgent()
        {
            return new InsuranceAgent
            {
                DisplayName = this.Agency.AgencyName,
                Email = this.Agency.ContactEmail,
                IsDefault = false,
                PhoneNumber = this.Agency.ContactPhone,
                ProducerCode = this.Agency.AgencyCode,
                LoginName = this.Agency.AgencyCode + "A",
                Password = NewInitialPassword(),
                RoleId = 5,
                IsEnabled = true
            };
        }

        /// <summary>
        /// Each call builds a fresh 35-character value: the 10-character prefix, one digit from 0
        /// to 9 (GetInt32's upper bound is exclusive) and 24 hexadecimal characters. Each agent
        /// built in Save therefore gets its own independently generated password.
        /// </summary>
        private static string NewInitialPassword()
        {
            return "StrongPwd!" + RandomNumberGenerator.GetInt32(10) + RandomNumberGenerator.GetHexString(24);
        }
    }
}
