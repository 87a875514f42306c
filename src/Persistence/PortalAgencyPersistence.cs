/*
 * Extends the shared agency persistence with explicit transaction control and cached agent access
 * checks. The transaction methods work only when the injected agency provider is also a
 * SqlDataHelper. StartTransaction makes sure a connection exists and begins a transaction, and
 * CommitTransaction or RollbackTransaction then act on the helper's current transaction, so
 * callers start before they commit or roll back. The access checks and the office lookup cast the
 * provider to PortalAgencyProvider, which throws InvalidCastException for any other provider type.
 */
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Interfaces;
using CysaRio.Quoting.Framework.Persistence;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class PortalAgencyPersistence : AgencyPersistence
    {
        private readonly IAgencyProvider agencyProvider;
        public PortalAgencyPersistence(ICacheProvider cache, IAgencyProvider provider) : base(cache, provider)
        {
            this.agencyProvider = provider;
        }

        public SqlTransaction StartTransaction()
        {
            if (agencyProvider is not SqlDataHelper dataHelper)
            {
                throw new Exception("The registered agency provider does not support transactions.");
            }

            // The ??= assigns a new connection only when none is set, so a connection already on
            // the helper is reused.
            dataHelper.Connection ??= dataHelper.NewConnection();
            return dataHelper.BeginTransaction();
        }

        public void RollbackTransaction()
        {
            if (agencyProvider is not SqlDataHelper dataHelper)
            {
                throw new Exception("The registered agency provider does not support transactions.");
            }

            // Guards against a call made before any transaction was begun, throwing a plain
            // Exception with a message instead of dereferencing null.
            if (dataHelper.Transaction == null)
            {
                throw new Exception("The agency provider does not have an open transaction to roll back.");
            }

            dataHelper.Transaction.Rollback();
        }

        public void CommitTransaction()
        {
            if (agencyProvider is not SqlDataHelper dataHelper)
            {
                throw new Exception("The registered agency provider does not support transactions.");
            }

            if (dataHelper.Transaction == null)
            {
                throw new Exception("The agency provider does not have an open transaction to commit.");
            }

            dataHelper.Transaction.Commit();
        }

        public bool CanAgentView(string requestingCode, string ownerCode)
        {
            string Key = $"view_{requestingCode}_{ownerCode}";
            // The nullable bool tells a cached false apart from a cache miss. For codes "A1" and
            // "B2" the key is "view_A1_B2", and the take check uses its own "take_" key.
            bool? output = FromCache<bool?>(Key);

            if (output != null)
            {
                return output.Value;
            }

            output = ((PortalAgencyProvider)agencyProvider).CanAgentView(requestingCode, ownerCode);

            ToCache(Key, output.Value);

            return output.Value;
        }

        public bool CanAgentTake(string requestingCode, string ownerCode)
        {
            string Key = $"take_{requestingCode}_{ownerCode}";
            bool? output = FromCache<bool?>(Key);

            if (output != null)
            {
                return output.Value;
            }

            output = ((PortalAgencyProvider)agencyProvider).CanAgentTake(requestingCode, ownerCode);

            ToCache(Key, output.Value);

            return output.Value;
        }

        public List<InsuranceOffice> GetViewableOffices(string requestingCode)
        {
            // Not cached, unlike the two checks above; each row is mapped by the base class's
            // BuildInsuranceOffice.
            DataTable table = ((PortalAgencyProvider)agencyProvider).GetViewableOffices(requestingCode);

            return table
                .AsEnumerable()
                .Select(row => BuildInsuranceOffice(row))
                .ToList();
        }
    }
}
