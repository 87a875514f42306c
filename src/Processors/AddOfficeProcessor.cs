/*
 * Adds an office to a franchise in a single service call, together with a default agent and an
 * admin agent whose login, producer code and contact fields come from the office itself. A caller
 * can check codes or fetch one with GetNextAvailableCode, and then calls Save. Save builds both
 * agents with fresh random passwords and submits them along with the office.
 */
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Interfaces;
using System.Security.Cryptography;


namespace CysaRio.AgencyPortal.Logic.Processors
{
    public class AddOfficeProcessor
    {
        private readonly IAgencyService _agencyService;
        public InsuranceOffice Office { get; set; }
        public AddOfficeProcessor(IAgencyService agencyService, InsuranceOffice office)
        {
            this._agencyService = agencyService;
            this.Office = office;
        }
        /// <summary>
        /// Looks only at offices of Office.FranchiseId and skips the office's own id, so re-saving
        /// an office keeps its code. Matching ignores case, null codes never match, and a failed or
        /// null lookup returns false.
        /// </summary>
        public bool CheckIfCodeExistsInSameFranchise(string code)
        {
            var request = new ServiceRequest<int> { RequestData = Office.FranchiseId };
            var response = _agencyService.GetFranchiseOffices(request);

            if (response.HasErrors || response.ResponseData == null)
                return false;

            return response.ResponseData
                .Where(f => f.OfficeId != Office.OfficeId)
                .Any(f => f.OfficeCode?.Equals(code, StringComparison.OrdinalIgnoreCase) ?? false);
        }
        /// <summary>
        /// Checks the code globally through the service. A null or failed response throws
        /// ServiceException.
        /// </summary>
        public bool CheckIfCodeExists(string code)
        {
            var response = _agencyService.CheckIfCodeExists(
                new ServiceRequest<string>(code));

            if (response == null || response.HasErrors)
                throw new ServiceException(response?.GetFirstError() ?? "Undefined error verifying Agency Code");

            return response.ResponseData;
        }
        public string GetNextAvailableCode()
        {
            var response = _agencyService.GetNextAvailableCode(
                new ServiceRequest<int>(1000));

            if (response == null || response.HasErrors)
                throw new ServiceException(response?.GetFirstError() ?? "Undefined error getting back available codes");

            return response.ResponseData.ToString();
        }

        public void Save()
        {
            // Requires the concrete PortalAgencyService. Any other IAgencyService implementation
            // makes this cast fail.
            var service = (Services.PortalAgencyService)_agencyService;

            var request = new Services.Requests.SaveOfficeWithChildrenRequest();
            request.Office = Office;
            // The default agent goes first and the admin agent second. No office is built here
            // because Office is itself the entity being saved.
            request.Agents.Add(BuildDefaultAgent());
            request.Agents.Add(BuildAdminAgent());

            var response = service.SaveOfficeWithChildren(
                new ServiceRequest<Services.Requests.SaveOfficeWithChildrenRequest>(request)
            );

            if (response == null || response.HasErrors)
                throw new ServiceException(response?.GetFirstError() ?? "Undefined error saving franchise and children.");

        }
        public InsuranceAgent BuildDefaultAgent()
        {

            return new InsuranceAgent
            {
                DisplayName = Office.OfficeName,
                Email = Office.ContactEmail,
                IsDefault = true,
                PhoneNumber = Office.ContactPhone,
                ProducerCode = Office.OfficeCode,
                LoginName = Office.OfficeCode,
                Password = GeneratePassword()
            };

        }

        /// <summary>
        /// Produces 14 characters: four uppercase, four lowercase, four digits and two symbols, in
        /// that order, with I, O, l, 0 and 1 never drawn.
        /// </summary>
        private static string GeneratePassword()
        {
            return RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ", 4)
                + RandomNumberGenerator.GetString("abcdefghijkmnopqrstuvwxyz", 4)
                + RandomNumberGenerator.GetString("23456789", 4)
                + RandomNumberGenerator.GetString("!@#$%*", 2);
        }

        /// <summary>
        /// The login is the office code plus "A", so office code K7 gives logins K7 and K7A. Both
        /// agents use K7 as their producer code.
        /// </summary>
        public InsuranceAgent BuildAdminAgent()
        {

            return new InsuranceAgent
            {
                DisplayName = Office.OfficeName,
                Email = Office.ContactEmail,
                IsDefault = false,
                PhoneNumber = Office.ContactPhone,
                ProducerCode = Office.OfficeCode,
                LoginName = Office.OfficeCode + "A",
                Password = GeneratePassword()
            };
        }

    }
}
