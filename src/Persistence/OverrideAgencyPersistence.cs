/*
 * Adds SQL transaction control to agency persistence by reaching through to the injected provider
 * when it is a SqlDataHelper. StartTransaction must run before RollbackTransaction or
 * CommitTransaction, because both throw when the helper has no Transaction. Each method throws if
 * the provider is of any other type.
 */
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Quoting.Framework.Interfaces;
using CysaRio.Quoting.Framework.Persistence;
using Microsoft.Data.SqlClient;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class OverrideAgencyPersistence(ICacheProvider cache, IAgencyProvider provider) : AgencyPersistence(cache, provider)
    {
        readonly IAgencyProvider agencyProvider = provider;

        public SqlTransaction StartTransaction()
        {
            if (agencyProvider is not SqlDataHelper helper) throw new System.Exception("The registered agency provider does not support transactions.");

            // A new connection is assigned only when none is set, so an existing connection is
            // reused for the transaction.
            helper.Connection ??= helper.NewConnection();

            return helper.BeginTransaction();
        }

        public void RollbackTransaction()
        {
            if (agencyProvider is not SqlDataHelper helper) throw new System.Exception("The registered agency provider does not support transactions.");

            if (helper.Transaction == null) throw new System.Exception("The agency provider does not have an open transaction to roll back.");

            // The helper's Transaction property is left set after rollback.
            helper.Transaction.Rollback();
        }

        public void CommitTransaction()
        {
            if (agencyProvider is not SqlDataHelper helper) throw new System.Exception("The registered agency provider does not support transactions.");

            if (helper.Transaction == null) throw new System.Exception("The agency provider does not have an open transaction to commit.");

            helper.Transaction.Commit();
        }
    }
}
