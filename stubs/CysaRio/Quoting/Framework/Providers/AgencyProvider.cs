// Stand-in for the maker's CysaRio.Quoting.Framework library: the agency hierarchy's SQL, through [Portal] procedures.
using System.Data;
using System.Security.Cryptography;
using System.Text;
using CysaRio.Helpers.Data;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Interfaces;
using Microsoft.Data.SqlClient;

namespace CysaRio.Quoting.Framework.Providers
{
    /// <summary>
    /// Every command runs on the instance's Connection and Transaction when they are set.
    /// </summary>
    public class AgencyProvider : SqlDataHelper, IAgencyProvider
    {
        public AgencyProvider(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override SqlConnection NewConnection(string connectionString)
        {
            ConnectionString = connectionString;
            return NewConnection();
        }

        public override SqlConnection NewConnection()
        {
            return new SqlConnection(ConnectionString);
        }

        public int InsertAgency(InsuranceAgency agency)
        {
            using (var command = NewSproc("[Portal].[InsertInsuranceAgency]"))
            {
                AddParameter(command, "@AgencyCode", SqlDbType.VarChar, agency.AgencyCode);
                AddParameter(command, "@AgencyName", SqlDbType.VarChar, agency.AgencyName);
                AddContact(command, agency.ContactName, agency.ContactEmail, agency.ContactPhone, agency.MailingAddress, agency.PhysicalAddress, agency.Status);
                return ExecuteScalar<int>(command);
            }
        }

        public int InsertFranchise(InsuranceFranchise franchise)
        {
            using (var command = NewSproc("[Portal].[InsertInsuranceFranchise]"))
            {
                AddParameter(command, "@AgencyId", SqlDbType.Int, franchise.AgencyId);
                AddParameter(command, "@FranchiseCode", SqlDbType.VarChar, franchise.FranchiseCode);
                AddParameter(command, "@FranchiseName", SqlDbType.VarChar, franchise.FranchiseName);
                AddParameter(command, "@FranchiseNumber", SqlDbType.VarChar, franchise.FranchiseNumber);
                AddParameter(command, "@IsDefault", SqlDbType.Bit, franchise.IsDefault);
                AddContact(command, franchise.ContactName, franchise.ContactEmail, franchise.ContactPhone, franchise.MailingAddress, franchise.PhysicalAddress, franchise.Status);
                return ExecuteScalar<int>(command);
            }
        }

        public int InsertOffice(InsuranceOffice office)
        {
            using (var command = NewSproc("[Portal].[InsertInsuranceOffice]"))
            {
                AddParameter(command, "@FranchiseId", SqlDbType.Int, office.FranchiseId);
                AddParameter(command, "@OfficeCode", SqlDbType.VarChar, office.OfficeCode);
                AddParameter(command, "@OfficeName", SqlDbType.VarChar, office.OfficeName);
                AddParameter(command, "@OfficeFax", SqlDbType.VarChar, office.OfficeFax);
                AddParameter(command, "@IsDefault", SqlDbType.Bit, office.IsDefault);
                AddContact(command, office.ContactName, office.ContactEmail, office.ContactPhone, office.MailingAddress, office.PhysicalAddress, office.Status);
                return ExecuteScalar<int>(command);
            }
        }

        /// <summary>
        /// Inserts the agent when AgentId is 0, else updates it; returns the agent's id. The
        /// password is stored as its SHA-256 hash.
        /// </summary>
        public int SaveAgent(InsuranceAgent agent)
        {
            using (var command = NewSproc("[Portal].[SaveInsuranceAgent]"))
            {
                AddParameter(command, "@AgentId", SqlDbType.Int, agent.AgentId);
                AddParameter(command, "@OfficeId", SqlDbType.Int, agent.OfficeId);
                AddParameter(command, "@DisplayName", SqlDbType.VarChar, agent.DisplayName);
                AddParameter(command, "@Email", SqlDbType.VarChar, agent.Email);
                AddParameter(command, "@PhoneNumber", SqlDbType.VarChar, agent.PhoneNumber);
                AddParameter(command, "@ProducerCode", SqlDbType.VarChar, agent.ProducerCode);
                AddParameter(command, "@LoginName", SqlDbType.VarChar, agent.LoginName);
                AddParameter(command, "@PasswordHash", SqlDbType.VarChar,
                    agent.Password == null ? null : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(agent.Password))));
                AddParameter(command, "@RoleId", SqlDbType.Int, agent.RoleId);
                AddParameter(command, "@IsDefault", SqlDbType.Bit, agent.IsDefault);
                AddParameter(command, "@IsEnabled", SqlDbType.Bit, agent.IsEnabled);
                return ExecuteScalar<int>(command);
            }
        }

        public DataTable SelectAgencyFranchises(int agencyId)
        {
            using (var command = NewSproc("[Portal].[SelectAgencyFranchises]"))
            {
                AddParameter(command, "@AgencyId", SqlDbType.Int, agencyId);
                return FillTable(command);
            }
        }

        public DataTable SelectFranchiseOffices(int franchiseId)
        {
            using (var command = NewSproc("[Portal].[SelectFranchiseOffices]"))
            {
                AddParameter(command, "@FranchiseId", SqlDbType.Int, franchiseId);
                return FillTable(command);
            }
        }

        /// <summary>
        /// True when an agency, franchise, office or agent code, or a login, is the code.
        /// </summary>
        public bool CheckIfCodeExists(string code)
        {
            using (var command = NewSproc("[Portal].[CheckIfCodeExists]"))
            {
                AddParameter(command, "@Code", SqlDbType.VarChar, code);
                return ExecuteScalar<bool>(command);
            }
        }

        public int GetNextAvailableCode(int seed)
        {
            using (var command = NewSproc("[Portal].[GetNextAvailableCode]"))
            {
                AddParameter(command, "@Seed", SqlDbType.Int, seed);
                return ExecuteScalar<int>(command);
            }
        }

        /// <summary>
        /// The id of an agent other than agentId that holds the login, or 0.
        /// </summary>
        public int CheckIfLoginExists(string login, int agentId)
        {
            using (var command = NewSproc("[Portal].[CheckIfLoginExists]"))
            {
                AddParameter(command, "@Login", SqlDbType.VarChar, login);
                AddParameter(command, "@AgentId", SqlDbType.Int, agentId);
                return ExecuteScalar<int>(command);
            }
        }

        private void AddContact(SqlCommand command, string name, string email, string phone, string mailingAddress, string physicalAddress, int status)
        {
            AddParameter(command, "@ContactName", SqlDbType.VarChar, name);
            AddParameter(command, "@ContactEmail", SqlDbType.VarChar, email);
            AddParameter(command, "@ContactPhone", SqlDbType.VarChar, phone);
            AddParameter(command, "@MailingAddress", SqlDbType.VarChar, mailingAddress);
            AddParameter(command, "@PhysicalAddress", SqlDbType.VarChar, physicalAddress);
            AddParameter(command, "@Status", SqlDbType.Int, status);
        }
    }
}
