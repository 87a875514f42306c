/*
 * Saves an agency hierarchy (agency, franchise, office and agents) in one database transaction,
 * starting at the agency, the franchise or the office depending on the method called. Each parent
 * row is inserted first, and its new ID is copied onto the next child before that child is
 * inserted, so the chain of IDs links the rows. Each method casts the injected persistence to
 * OverrideAgencyPersistence for its transaction calls, but uses the same instance for the inserts.
 * Any failure inside the transaction rolls it back and is rethrown. The outer handler then logs it
 * and returns it as an error on the ServiceResponse instead of throwing.
 */
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Interfaces;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace CysaRio.AgencyPortal.Logic.Services
{
    public class OverrideAgencySevice : AgencyService
    {
        /// <summary>
        /// Kept here as well as being passed to the base class, so these methods can log and save
        /// without relying on base members.
        /// </summary>
        private readonly ILogger<AgencyService> logger;
        private readonly IAgencyPersistence agencyPersistence;

        public OverrideAgencySevice(ILogger<AgencyService> logger,
            IAgencyPersistence agencyPersistence) : base(logger, agencyPersistence)
        {
            this.logger = logger;
            this.agencyPersistence = agencyPersistence;
        }

        public ServiceResponse SaveAgencyWithChildren(ServiceRequest<SaveAgencyWithChildrenRequest> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ServiceResponse response = new();

            try
            {
                // A missing agency throws inside the outer try, so the caller gets an error
                // response rather than an exception.
                var agency = request.RequestData.Agency ?? throw new ArgumentNullException("agency");

                // If the injected persistence is not an OverrideAgencyPersistence, this cast
                // throws before any transaction starts, so there is nothing to roll back and the
                // outer catch reports it.
                OverrideAgencyPersistence persistence = (OverrideAgencyPersistence)agencyPersistence;

                try
                {
                    persistence.StartTransaction();

                    // Save agency
                    var newAgencyId = agencyPersistence.InsertAgency(agency);
                    // The generated ID is written back onto the caller's object, so after a
                    // successful save the request data holds the new keys.
                    agency.AgencyId = newAgencyId;

                    // Franchise is optional; without it only the agency row is written, and any
                    // office or agents in the request are ignored.
                    var franchise = request.RequestData.Francise;
                    if (franchise != null)
                    {
                        // Save franchise
                        franchise.AgencyId = agency.AgencyId;

                        var newFranchiseId = agencyPersistence.InsertInsuranceFranchise(franchise);
                        franchise.FranchiseId = newFranchiseId;

                        var office = request.RequestData.Office;
                        if (office != null)
                        {
                            // Save Office
                            office.FranchiseId = newFranchiseId;

                            var newOfficeId = agencyPersistence.InsertInsuranceOffice(office);
                            office.OfficeId = newOfficeId;

                            // Save Agents
                            foreach (var agent in request.RequestData.Agents ?? new List<InsuranceAgent>())
                            {
                                // A null Agents list is treated as empty, so an office with no
                                // agents still commits. Each agent is linked to the office just
                                // inserted, e.g. office ID 42 gives every agent OfficeId 42.
                                agent.OfficeId = newOfficeId;

                                var newAgentId = agencyPersistence.InsertInsuranceAgent(agent);
                                agent.AgentId = newAgentId;
                            }
                        }
                    }

                    // The commit runs only after every insert has succeeded, so a partial
                    // hierarchy is never committed.
                    persistence.CommitTransaction();
                }
                catch
                {
                    ((OverrideAgencyPersistence)agencyPersistence).RollbackTransaction();
                    // The rethrow after rollback hands the exception to the outer catch, which
                    // turns it into a response error.
                    throw;
                }
            }
            catch(Exception ex)
            {
                // Only the message text reaches the response; the full exception is kept in the
                // log.
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            // Success is a response with no errors added; callers must check it, because failures
            // are not thrown.
            return response;
        }

        public ServiceResponse SaveFranchiseWithChildren(ServiceRequest<SaveFranchiseWithChildrenRequest> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ServiceResponse response = new();

            try
            {
                // Check to see if the franchise has been passed in
                var franchise = request?.RequestData?.Franchise ?? throw new ArgumentNullException("franchise");

                // Same transaction pattern as SaveAgencyWithChildren, but the hierarchy starts at
                // the franchise.
                OverrideAgencyPersistence persistence = (OverrideAgencyPersistence)agencyPersistence;

                try
                {
                    persistence.StartTransaction();

                    if (franchise != null)
                    {
                        franchise.AgencyId = franchise.AgencyId;
                        // Save franchise
                        var newFranchiseId = agencyPersistence.InsertInsuranceFranchise(franchise);
                        // No agency is inserted here; the franchise keeps whatever AgencyId it
                        // arrived with, so that agency must already exist.
                        franchise.FranchiseId = newFranchiseId;

                        // Get the office
                        var office = request.RequestData.Office;
                        if (office != null)
                        {
                            // Save Office
                            office.FranchiseId = newFranchiseId;

                            var newOfficeId = agencyPersistence.InsertInsuranceOffice(office);
                            office.OfficeId = newOfficeId;

                            // Save Agents
                            foreach (var agent in request.RequestData.Agents ?? new List<InsuranceAgent>())
                            {
                                agent.OfficeId = newOfficeId;

                                var newAgentId = agencyPersistence.InsertInsuranceAgent(agent);
                                agent.AgentId = newAgentId;
                            }
                        }
                    }

                    persistence.CommitTransaction();
                }
                catch
                {
                    ((OverrideAgencyPersistence)agencyPersistence).RollbackTransaction();
                    throw;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        public ServiceResponse SaveOfficeWithChildren(ServiceRequest<SaveOfficeWithChildrenRequest> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ServiceResponse response = new();

            try
            {
                // Check to see if the office has been passed in
                var office = request?.RequestData?.Office ?? throw new ArgumentNullException("office");

                // Starts the hierarchy at the office, so only the office and its agents are
                // written.
                OverrideAgencyPersistence persistence = (OverrideAgencyPersistence)agencyPersistence;

                try
                {
                    persistence.StartTransaction();

                    if (office != null)
                    {
                        office.FranchiseId = office.FranchiseId;
                        // Save office
                        var newOfficeId = agencyPersistence.InsertInsuranceOffice(office);
                        // The office keeps the FranchiseId it was sent with, so that franchise
                        // must already exist.
                        office.OfficeId = newOfficeId;

                        // Save Agents
                        foreach (var agent in request.RequestData.Agents ?? new List<InsuranceAgent>())
                        {
                            agent.OfficeId = newOfficeId;

                            var newAgentId = agencyPersistence.InsertInsuranceAgent(agent);
                            agent.AgentId = newAgentId;
                        }
                    }

                    // If any agent insert fails, the office row is rolled back with it.
                    persistence.CommitTransaction();
                }
                catch
                {
                    ((OverrideAgencyPersistence)agencyPersistence).RollbackTransaction();
                    throw;
                }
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
