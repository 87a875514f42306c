// Stand-in for the maker's CysaRio.Quoting.Framework library: the agency hierarchy over an AgencyProvider.
using System.Data;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Interfaces;
using CysaRio.Quoting.Framework.Providers;

namespace CysaRio.Quoting.Framework.Persistence
{
    /// <summary>
    /// The provider handed in must be an AgencyProvider; nothing here is cached.
    /// </summary>
    public class AgencyPersistence : AbstractPersistence, IAgencyPersistence
    {
        private readonly AgencyProvider provider;

        public AgencyPersistence(ICacheProvider cache, IAgencyProvider provider) : base(cache)
        {
            this.provider = (AgencyProvider)provider;
        }

        protected override string CacheRegion => "AgencyPersistence";

        public int InsertAgency(InsuranceAgency agency) => provider.InsertAgency(agency);

        public int InsertInsuranceFranchise(InsuranceFranchise franchise) => provider.InsertFranchise(franchise);

        public int InsertInsuranceOffice(InsuranceOffice office) => provider.InsertOffice(office);

        public int InsertInsuranceAgent(InsuranceAgent agent) => provider.SaveAgent(agent);

        public void SaveAgent(InsuranceAgent agent) => agent.AgentId = provider.SaveAgent(agent);

        public bool CheckIfCodeExists(string code) => provider.CheckIfCodeExists(code);

        public int GetNextAvailableCode(int seed) => provider.GetNextAvailableCode(seed);

        public int CheckIfLoginExists(string login, int agentId) => provider.CheckIfLoginExists(login, agentId);

        public List<InsuranceFranchise> GetAgencyFranchises(int agencyId)
        {
            return provider.SelectAgencyFranchises(agencyId).AsEnumerable().Select(row =>
            {
                var franchise = new InsuranceFranchise();
                if (!row.IsNullOrMissing("FranchiseId")) franchise.FranchiseId = row.Field<int>("FranchiseId");
                if (!row.IsNullOrMissing("AgencyId")) franchise.AgencyId = row.Field<int>("AgencyId");
                if (!row.IsNullOrMissing("FranchiseCode")) franchise.FranchiseCode = row.Field<string>("FranchiseCode");
                if (!row.IsNullOrMissing("FranchiseName")) franchise.FranchiseName = row.Field<string>("FranchiseName");
                if (!row.IsNullOrMissing("FranchiseNumber")) franchise.FranchiseNumber = row.Field<string>("FranchiseNumber");
                if (!row.IsNullOrMissing("IsDefault")) franchise.IsDefault = row.Field<bool>("IsDefault");
                if (!row.IsNullOrMissing("ContactName")) franchise.ContactName = row.Field<string>("ContactName");
                if (!row.IsNullOrMissing("ContactEmail")) franchise.ContactEmail = row.Field<string>("ContactEmail");
                if (!row.IsNullOrMissing("ContactPhone")) franchise.ContactPhone = row.Field<string>("ContactPhone");
                if (!row.IsNullOrMissing("MailingAddress")) franchise.MailingAddress = row.Field<string>("MailingAddress");
                if (!row.IsNullOrMissing("PhysicalAddress")) franchise.PhysicalAddress = row.Field<string>("PhysicalAddress");
                if (!row.IsNullOrMissing("Status")) franchise.Status = row.Field<int>("Status");
                return franchise;
            }).ToList();
        }

        public List<InsuranceOffice> GetFranchiseOffices(int franchiseId)
        {
            return provider.SelectFranchiseOffices(franchiseId).AsEnumerable().Select(BuildInsuranceOffice).ToList();
        }

        /// <summary>
        /// Missing or null columns leave the office's defaults.
        /// </summary>
        protected InsuranceOffice BuildInsuranceOffice(DataRow row)
        {
            var office = new InsuranceOffice();
            if (!row.IsNullOrMissing("OfficeId")) office.OfficeId = row.Field<int>("OfficeId");
            if (!row.IsNullOrMissing("FranchiseId")) office.FranchiseId = row.Field<int>("FranchiseId");
            if (!row.IsNullOrMissing("OfficeCode")) office.OfficeCode = row.Field<string>("OfficeCode");
            if (!row.IsNullOrMissing("OfficeName")) office.OfficeName = row.Field<string>("OfficeName");
            if (!row.IsNullOrMissing("IsDefault")) office.IsDefault = row.Field<bool>("IsDefault");
            if (!row.IsNullOrMissing("ContactName")) office.ContactName = row.Field<string>("ContactName");
            if (!row.IsNullOrMissing("ContactEmail")) office.ContactEmail = row.Field<string>("ContactEmail");
            if (!row.IsNullOrMissing("ContactPhone")) office.ContactPhone = row.Field<string>("ContactPhone");
            if (!row.IsNullOrMissing("OfficeFax")) office.OfficeFax = row.Field<string>("OfficeFax");
            if (!row.IsNullOrMissing("MailingAddress")) office.MailingAddress = row.Field<string>("MailingAddress");
            if (!row.IsNullOrMissing("PhysicalAddress")) office.PhysicalAddress = row.Field<string>("PhysicalAddress");
            if (!row.IsNullOrMissing("Status")) office.Status = row.Field<int>("Status");
            return office;
        }
    }
}
