/*
 * Adds to AgencyService the saving of an agency hierarchy (agency, franchise, office, agents)
 * inside one persistence transaction, plus agent-relationship queries that pass agent codes to
 * persistence. Each Save method inserts a parent first, then stores the key that insert returns on
 * the parent object and on every child's foreign key before inserting that child. Parents must
 * therefore be inserted before their children, and callers can read the generated ids back from
 * the objects they sent. A null request throws to the caller. Any later exception is logged and
 * added to the returned response instead of being thrown.
 */
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Interfaces;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services;

public class PortalAgencyService : AgencyService
{
    /// <summary>
    /// Holds the same persistence instance that is passed to the base constructor. The methods
    /// below cast it to PortalAgencyPersistence for transactions and relation queries, so at
    /// runtime it must be that type.
    /// </summary>
    private readonly ILogger<AgencyService> logger;
    private readonly IAgencyPersistence agencyPersistence;

    public PortalAgencyService(ILogger<AgencyService> logger, IAgencyPersistence agencyPersistence) : base(logger, agencyPersistence)
    {
        this.logger = logger;
        this.agencyPersistence = agencyPersistence;
    }

    /// <summary>
    /// Nesting decides what gets saved. A franchise is inserted only with an agency, an office only
    /// with a franchise, and agents only with an office. For example, if the agency insert returns
    /// 12 and the franchise insert returns 5, then franchise.AgencyId becomes 12 and
    /// office.FranchiseId becomes 5. Each agent then gets the office's new id.
    /// </summary>
    public ServiceResponse SaveAgencyWithChildren(ServiceRequest<SaveAgencyWithChildrenRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        var response = new ServiceResponse();

        try
        {
            // This throws inside the outer try, so a missing agency comes back as an error in the
            // response rather than as an exception.
            var agency = request.RequestData.Agency ?? throw new ArgumentNullException("agency");

            // The cast happens before any transaction starts. If agencyPersistence is not a
            // PortalAgencyPersistence, the outer catch reports the InvalidCastException and there
            // is nothing to roll back.
            var persistence = (PortalAgencyPersistence)( agencyPersistence );

            try
            {
                persistence.StartTransaction();

                // The returned id is written back onto the agency before the franchise reads it,
                // so this order of steps must stay.
                var agencyId = agencyPersistence.InsertAgency(agency);
                agency.AgencyId = agencyId;

                var franchise = request.RequestData.Francise;

                if (franchise != null)
                {
                    franchise.AgencyId = agency.AgencyId;
                    var franchiseId = agencyPersistence.InsertInsuranceFranchise(franchise);
                    franchise.FranchiseId = franchiseId;

                    var office = request.RequestData.Office;

                    if(office != null)
                    {
                        office.FranchiseId = franchiseId;
                        var officeId = agencyPersistence.InsertInsuranceOffice(office);
                        office.OfficeId = officeId;

                        // A null agent list counts as empty, so an office with no agents is still
                        // inserted and committed.
                        var agents = request.RequestData.Agents ?? [];

                        foreach (var agent in agents)
                        {
                            agent.OfficeId = officeId;
                            var agentId = agencyPersistence.InsertInsuranceAgent(agent);
                            agent.AgentId = agentId;

                        }

                    }
                }

                // Commit runs only after every insert has succeeded. Any exception before this
                // point reaches the catch below.
                persistence.CommitTransaction();

            }
            catch
            {
                // Roll back, then rethrow, so that no partial hierarchy is committed. The outer
                // catch still logs the error and adds its message to the response.
                persistence.RollbackTransaction();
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

    /// <summary>
    /// Works like SaveAgencyWithChildren but starts at the franchise. The franchise must already
    /// carry its AgencyId, because no agency is inserted here. An office and its agents are saved
    /// only when present, and the ids are written back the same way.
    /// </summary>
    public ServiceResponse SaveFranchiseWithChildren(ServiceRequest<SaveFranchiseWithChildrenRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        var response = new ServiceResponse();

        try
        {
            // A missing franchise is turned into an error in the response, since this throw sits
            // inside the outer try.
            var franchise = request?.RequestData?.Franchise ?? throw new ArgumentNullException("franchise");

            var persistence = (PortalAgencyPersistence)(agencyPersistence);
            try
            {
                persistence.StartTransaction();

                if (franchise != null)
                {

                    franchise.AgencyId = franchise.AgencyId;
                    var franchiseId = agencyPersistence.InsertInsuranceFranchise(franchise);
                    franchise.FranchiseId = franchiseId;

                    var office = request?.RequestData.Office;

                    if (office != null)
                    {
                        office.FranchiseId = franchiseId;
                        var officeId = agencyPersistence.InsertInsuranceOffice(office);
                        office.OfficeId = officeId;

                        // Null agents count as an empty list, so the franchise and office still
                        // commit.
                        var agents = request?.RequestData.Agents ?? [];

                        foreach (var agent in agents)
                        {
                            agent.OfficeId = officeId;
                            var agentId = agencyPersistence.InsertInsuranceAgent(agent);
                            agent.AgentId = agentId;

                        }

                    }
                }
                persistence.CommitTransaction();
            }
            catch
            {
                // Rolls back every insert made since StartTransaction, then rethrows to the outer
                // catch for logging.
                persistence.RollbackTransaction();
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

    /// <summary>
    /// Starts at the office, so the office must already carry its FranchiseId. Each agent's
    /// OfficeId is set from the id the office insert returns.
    /// </summary>
    public ServiceResponse SaveOfficeWithChildren(ServiceRequest<SaveOfficeWithChildrenRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        var response = new ServiceResponse();

        try
        {
            // A missing office becomes an error in the response, not an exception.
            var office = request?.RequestData?.Office ?? throw new ArgumentNullException("office");

            var persistence = (PortalAgencyPersistence)(agencyPersistence);
            try
            {
                persistence.StartTransaction();

                if (office != null)
                {

                    office.FranchiseId = office.FranchiseId;

                    var officeId = agencyPersistence.InsertInsuranceOffice(office);
                    office.OfficeId = officeId;

                    var agents = request?.RequestData.Agents ?? [];

                    foreach (var agent in agents)
                    {
                        agent.OfficeId = officeId;
                        var agentId = agencyPersistence.InsertInsuranceAgent(agent);
                        agent.AgentId = agentId;

                    }

                }
                persistence.CommitTransaction();
            }
            catch
            {
                // Rolls back the office and any agents inserted so far, then rethrows so the outer
                // catch can report the error.
                persistence.RollbackTransaction();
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

    /// <summary>
    /// Determines whether one agent (requesting) can view another (owner) based on agency relationship rules.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public ServiceResponse<bool> CanAgentView(ServiceRequest<AgencyRelation> request)
    {
        // Only a null request object throws to the caller. A null RequestData leaves both codes
        // null, and they are passed on to persistence unchanged.
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        var response = new ServiceResponse<bool>();

        try
        {
            var requestingCode = request.RequestData?.RequestingCode;
            var ownerCode = request.RequestData?.OwnerCode;

            // The decision is made entirely in PortalAgencyPersistence.CanAgentView. ResponseData
            // is set only when that call returns, so on an exception the response holds just the
            // error.
            var back = ((PortalAgencyPersistence)(agencyPersistence)).CanAgentView(requestingCode, ownerCode);

            response.ResponseData = back;
        }
        catch (Exception ex)
        {

            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);

        }



        return response;
    }

    /// <summary>
    /// Returns true when the requesting agent is allowed to "take" (i.e. perform the takeAction)
    /// on the owner's record — rules per spec:
    /// Agency admin takes anything; Franchise admin takes own office & agents; Office/Agency
    /// staff take only their own records.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public ServiceResponse<bool> CanAgentTake(ServiceRequest<AgencyRelation> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        var response = new ServiceResponse<bool>();

        try
        {
            var requestingCode = request.RequestData?.RequestingCode;
            var ownerCode = request.RequestData?.OwnerCode;

            // The decision comes from PortalAgencyPersistence.CanAgentTake, and exceptions are
            // reported as in CanAgentView.
            var back = ((PortalAgencyPersistence)(agencyPersistence)).CanAgentTake(requestingCode, ownerCode);

            response.ResponseData = back;
        }
        catch (Exception ex)
        {

            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);

        }



        return response;
    }

    /// <summary>
    /// Returns the flat list of offices the requesting agent is allowed to see, based on the
    /// agency hierarchy relationship to the agent's own office.
    /// Personal / Office / Agency  → own office only
    /// Franchise                   → own office + all sibling offices in the same franchise
    /// Franchise Admin             → all offices under the agent's franchise
    /// Agency Admin                → all offices under the agent's agency
    /// Agency Owner / Company Admin / Site Admin → all offices platform-wide
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public ServiceResponse<List<InsuranceOffice>> GetViewableOffices(ServiceRequest<AgencyRelation> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        var response = new ServiceResponse<List<InsuranceOffice>>();

        try
        {
            // Only the requesting code is used here. OwnerCode in the relation is ignored by this
            // method.
            var requestingCode = request.RequestData?.RequestingCode;

            var persistence = (PortalAgencyPersistence)agencyPersistence;

            // The persistence result is returned unchanged, with no filtering or empty-list
            // substitution here.
            response.ResponseData = persistence.GetViewableOffices(requestingCode);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

   
}
