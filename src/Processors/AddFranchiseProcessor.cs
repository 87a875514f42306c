/*
 * Creates a franchise inside an agency in a single service call, together with a default office
 * and two agent logins whose fields come from the franchise code and the agency's contact details.
 * The constructor sets Franchise and Agency. A caller can test a candidate code with either
 * existence check or fetch one with GetNextAvailableCode, and then calls Save. Save runs the three
 * Build methods, and each agent they build gets its own random password. Service failures throw
 * ServiceException, except in the same-agency check, which returns false.
 */
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Interfaces;
using System.Security.Cryptography;


namespace CysaRio.AgencyPortal.Logic.Processors
{
    /// <summary>
    /// Builds a franchise together with its default office and two agent logins, coded with the
    /// franchise's code and derived from the parent agency's contact details.
    /// </summary>
    public class AddFranchiseProcessor
    {
        /// <summary>
        /// Lookups use this field through the interface, but Save casts it to the concrete portal
        /// service.
        /// </summary>
        private readonly IAgencyService agencyService;
        public InsuranceFranchise Franchise { get; set; }
        public InsuranceAgency Agency { get; set; }
        public AddFranchiseProcessor(IAgencyService agencyService, InsuranceFranchise insuranceFranchise, InsuranceAgency insuranceAgency)
        {
            this.agencyService = agencyService;

            this.Franchise = insuranceFranchise;
            this.Agency = insuranceAgency;

        }
        /// <summary>
        /// Scans the agency's other franchises for the code. Leaving out the franchise's own id
        /// lets an edited franchise keep its current code without a clash. Matching ignores case,
        /// and a franchise with a null code never matches. An error response or a null list returns
        /// false instead of throwing.
        /// </summary>
        public bool CheckIfCodeExistsInSameAgency(string code)
        {
            var request = new ServiceRequest<int> { RequestData = Franchise.AgencyId };
            var response = agencyService.GetAgencyFranchises(request);

            if (response.HasErrors || response.ResponseData == null)
                return false;

            return response.ResponseData
                .Where(f => f.FranchiseId != Franchise.FranchiseId)
                .Any(f => f.FranchiseCode?.Equals(code, StringComparison.OrdinalIgnoreCase) ?? false);
        }

        /// <summary>
        /// Asks the service whether the code is taken anywhere, not only within this agency. A null
        /// or failed response throws ServiceException with the service's first error or a fallback
        /// message.
        /// </summary>
        public bool CheckIfCodeExists(string code)
        {

            var response = agencyService.CheckIfCodeExists(
                new ServiceRequest<string>(code)
            );

            if (response == null || response.HasErrors)
                throw new ServiceException(response?.GetFirstError() ?? "Undefined error verifying Agency Code");

            return response.ResponseData;
        }
        public string GetNextAvailableCode()
        {
            // Passes 1000 as the request data and returns the service's answer as text. Failures
            // throw the same way as in CheckIfCodeExists.
            var response = agencyService.GetNextAvailableCode(
                new ServiceRequest<int>(1000)
            );

            if (response == null || response.HasErrors)
                throw new ServiceException(response?.GetFirstError() ?? "Undefined error getting back available codes");

            return response.ResponseData.ToString();
        }

        public void Save()
        {

            // Save needs the injected service to be a PortalAgencyService, because it calls
            // SaveFranchiseWithChildren on that type. Any other implementation makes this cast
            // throw InvalidCastException.
            var service = (Services.PortalAgencyService)agencyService;

            var request = new Services.Requests.SaveFranchiseWithChildrenRequest();
            request.Franchise = Franchise;
            request.Office = BuildDefaultOffice();
            // The default agent is added before the admin agent, and each Build call draws a
            // separate password.
            request.Agents.Add(BuildDefaultAgent());
            request.Agents.Add(BuildAdminAgent());

            var response = service.SaveFranchiseWithChildren(
                new ServiceRequest<Services.Requests.SaveFranchiseWithChildrenRequest>(request)
            );

            if (response == null || response.HasErrors)
                throw new ServiceException(response?.GetFirstError() ?? "Undefined error saving franchise and children.");
        }

        /// <summary>
        /// The default office takes the franchise's code and the agency's name, contacts, addresses
        /// and status.
        /// </summary>
        public InsuranceOffice BuildDefaultOffice()
        {
            return new InsuranceOffice
            {
                ContactEmail = Agency.ContactEmail,
                ContactName = Agency.ContactName,
                ContactPhone = Agency.ContactPhone,
                IsDefault = true,
                MailingAddress = Agency.MailingAddress,
                PhysicalAddress = Agency.PhysicalAddress,
                OfficeCode = Franchise.FranchiseCode,
                OfficeName = Agency.AgencyName,
                Status = Agency.Status
            };
        }

        /// <summary>
        /// The default agent logs in with the franchise code as login name and producer code.
        /// </summary>
        public InsuranceAgent BuildDefaultAgent()
        {
            return new InsuranceAgent
            {
                DisplayName = Agency.AgencyName,
                Email = Agency.ContactEmail,
                IsDefault = true,
                PhoneNumber = Agency.ContactPhone,
                ProducerCode = Franchise.FranchiseCode,
                LoginName = Franchise.FranchiseCode,
                Password = GeneratePassword()
            };
        }

        /// <summary>
        /// Returns 14 characters in a fixed order: 4 uppercase, 4 lowercase, 4 digits, then 2 of
        /// !@#$%*. Each character comes from the cryptographic generator and is drawn from its own
        /// set, and the sets leave out I, O, l, 0 and 1.
        /// </summary>
        private static string GeneratePassword()
        {
            return RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ", 4)
                + RandomNumberGenerator.GetString("abcdefghijkmnopqrstuvwxyz", 4)
                + RandomNumberGenerator.GetString("23456789", 4)
                + RandomNumberGenerator.GetString("!@#$%*", 2);
        }
        /// <summary>
        /// The admin login is the franchise code plus "A", so franchise code X12 yields logins X12
        /// and X12A.
        /// </summary>
        public InsuranceAgent BuildAdminAgent()
        {
            return new InsuranceAgent
            {
                DisplayName = Agency.AgencyName,
                Email = Agency.ContactEmail,
                IsDefault = false,
                PhoneNumber = Agency.ContactPhone,
                ProducerCode = Franchise.FranchiseCode,
                LoginName = Franchise.FranchiseCode + "A",
                Password = GeneratePassword()
            };
        }
    }
}
