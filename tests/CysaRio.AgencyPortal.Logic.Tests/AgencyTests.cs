/*
 * Builds agencies, franchises, offices and agents through the portal processors and services on
 * the test database, then checks the default children and logins each save creates, code and login
 * uniqueness, rollback on failure, and how per-agency settings widen what an agent may view or
 * take. NewHierarchy is the common setup for most tests. Visibility checks read settings rows
 * written through the settings persistence, so flags must be stored before the service is asked.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Processors;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Providers;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class AgencyTests
{
    private readonly PortalAgencyService service = new(NullLogger<AgencyService>.Instance,
        new PortalAgencyPersistence(new NullCacheProvider(), new PortalAgencyProvider(TestSettings.SqlConnection)));

    private readonly AgencySiteSettingsPersistence settings = new(new NullCacheProvider(), new AgencySiteSettingsProvider(TestSettings.SqlConnection));

    /// <summary>
    /// Every agency gets status 1 and a contact email; the unique code keeps repeated runs from
    /// colliding.
    /// </summary>
    private static InsuranceAgency NewAgency(string code = null)
    {
        code ??= TestSettings.Unique("ag");
        return new InsuranceAgency { AgencyCode = code, AgencyName = "Agency " + code, ContactEmail = "a@example.com", Status = 1 };
    }

    /// <summary>
    /// An agency with its default franchise and office, a second office under that franchise and a
    /// second franchise with its own default office.
    /// </summary>
    private (InsuranceAgency Agency, InsuranceOffice Office, InsuranceFranchise Franchise) NewHierarchy()
    {
        var agency = NewAgency();
        new AddAgencyProcessor(service, agency).Save();
        // The default franchise is first in the list for a new agency, so index 0 is the one
        // created with it.
        var office = new InsuranceOffice { FranchiseId = service.GetAgencyFranchises(new(agency.AgencyId)).ResponseData[0].FranchiseId,
            OfficeCode = TestSettings.Unique("of"), OfficeName = "Second" };
        new AddOfficeProcessor(service, office).Save();
        var franchise = new InsuranceFranchise { AgencyId = agency.AgencyId, FranchiseCode = TestSettings.Unique("fr"), FranchiseName = "Other" };
        // The franchise processor also takes the owning agency, and saving creates the franchise's
        // own default office.
        new AddFranchiseProcessor(service, franchise, agency).Save();
        return (agency, office, franchise);
    }

    /// <summary>
    /// Builds the relation from the viewer and owner codes, runs the given view or take check and
    /// returns the bool from its response.
    /// </summary>
    private bool Can(Func<ServiceRequest<AgencyRelation>, ServiceResponse<bool>> check, string viewer, string owner) =>
        check(new(new AgencyRelation { RequestingCode = viewer, OwnerCode = owner })).ResponseData;

    [Fact]
    public void AgencyFranchiseAndOfficeAreSavedWithTheirDefaultChildrenAndLogins()
    {
        var (agency, office, franchise) = NewHierarchy();
        var franchises = service.GetAgencyFranchises(new(agency.AgencyId)).ResponseData;
        // The default franchise takes the agency's code and is listed before franchises added
        // later.
        Assert.Equal([(agency.AgencyCode, true), (franchise.FranchiseCode, false)], franchises.Select(f => (f.FranchiseCode, f.IsDefault)));
        Assert.Equal(franchise.FranchiseId, franchises[1].FranchiseId);
        var offices = service.GetFranchiseOffices(new(franchises[0].FranchiseId)).ResponseData;
        // The default office also takes the agency code and comes before the second office.
        Assert.Equal([agency.AgencyCode, office.OfficeCode], offices.Select(o => o.OfficeCode));
        Assert.Equal(office.OfficeId, offices[1].OfficeId);
        Assert.Equal(franchise.FranchiseCode, service.GetFranchiseOffices(new(franchise.FranchiseId)).ResponseData.Single().OfficeCode);

        var agents = new AddAgentProcessor(service);
        // Each level gets default logins: the agency code, the agency code with A, the second
        // office code with a and the new franchise code with A; a nonzero id means the login is
        // taken.
        foreach (string login in new[] { agency.AgencyCode, agency.AgencyCode + "A", office.OfficeCode + "a", franchise.FranchiseCode + "A" })
            Assert.NotEqual(0, agents.CheckIfLoginExists(login, 0));

        // Comparison ignores case, so the upper-cased agency code collides with the default
        // franchise, while a franchise's own code does not count against itself.
        Assert.True(new AddFranchiseProcessor(service, franchise, agency).CheckIfCodeExistsInSameAgency(agency.AgencyCode.ToUpper()));
        Assert.False(new AddFranchiseProcessor(service, franchise, agency).CheckIfCodeExistsInSameAgency(franchise.FranchiseCode));
        Assert.True(new AddOfficeProcessor(service, office).CheckIfCodeExistsInSameFranchise(agency.AgencyCode));
        Assert.False(new AddOfficeProcessor(service, office).CheckIfCodeExistsInSameFranchise(office.OfficeCode));
    }

    [Fact]
    public void AFailurePartWayRollsTheWholeSaveBackAndTheProviderStaysUsable()
    {
        var agency = NewAgency();
        new AddAgencyProcessor(service, agency).Save();
        var again = NewAgency(agency.AgencyCode);
        // A duplicate agency code makes the save throw ServiceException.
        Assert.Throws<ServiceException>(() => new AddAgencyProcessor(service, again).Save());
        // The failed agency did not take the first agency's id, and no franchise remains under its
        // id, so children written before the failure were rolled back.
        Assert.NotEqual(agency.AgencyId, again.AgencyId);
        Assert.Empty(service.GetAgencyFranchises(new(again.AgencyId)).ResponseData);

        var next = NewAgency();
        // A clean save right after the failure shows the provider was left usable.
        new AddAgencyProcessor(service, next).Save();
        Assert.Single(service.GetAgencyFranchises(new(next.AgencyId)).ResponseData);
    }

    [Fact]
    public void OverrideServiceSavesEachLevelAndRollsBackAFailure()
    {
        // The override service runs on the other agency provider and saves each level together
        // with its children in one call.
        var over = new OverrideAgencySevice(NullLogger<AgencyService>.Instance,
            new OverrideAgencyPersistence(new NullCacheProvider(), new AgencyProvider(TestSettings.SqlConnection)));
        var agency = NewAgency();
        Assert.False(over.SaveAgencyWithChildren(new(new SaveAgencyWithChildrenRequest { Agency = agency,
            Francise = new() { FranchiseCode = agency.AgencyCode }, Office = new() { OfficeCode = agency.AgencyCode },
            Agents = [new() { LoginName = agency.AgencyCode }] })).HasErrors);
        var franchise = new InsuranceFranchise { AgencyId = agency.AgencyId, FranchiseCode = TestSettings.Unique("fr") };
        // Saving the franchise fills its FranchiseId, which the office below depends on.
        Assert.False(over.SaveFranchiseWithChildren(new(new SaveFranchiseWithChildrenRequest { Franchise = franchise })).HasErrors);

        var office = new InsuranceOffice { FranchiseId = franchise.FranchiseId, OfficeCode = TestSettings.Unique("of") };
        // The agent's login repeats the agency code, which is already taken, so the office save
        // fails and the empty office list shows the office itself was rolled back.
        Assert.True(over.SaveOfficeWithChildren(new(new SaveOfficeWithChildrenRequest { Office = office, Agents = [new() { LoginName = agency.AgencyCode }] })).HasErrors);
        Assert.Empty(over.GetFranchiseOffices(new(franchise.FranchiseId)).ResponseData);
        // The same office saved without agents succeeds and is then the franchise's only office.
        Assert.False(over.SaveOfficeWithChildren(new(new SaveOfficeWithChildrenRequest { Office = office })).HasErrors);
        Assert.Equal(office.OfficeId, over.GetFranchiseOffices(new(franchise.FranchiseId)).ResponseData.Single().OfficeId);
    }

    [Fact]
    public void NextAvailableCodeIsFreeUntilAnAgencyTakesIt()
    {
        var processor = new AddAgencyProcessor(service, null);
        string code = processor.GetNextAvailableCode();
        // Next codes are numeric and at least 1000.
        Assert.True(int.Parse(code) >= 1000);
        Assert.False(processor.CheckIfCodeExists(code));
        new AddAgencyProcessor(service, NewAgency(code)).Save();
        Assert.True(processor.CheckIfCodeExists(code));
        // Once the agency exists, its code with an a suffix is reported taken as well.
        Assert.True(processor.CheckIfCodeExists(code + "a"));
        // With the code taken, the next call must offer a different one.
        Assert.NotEqual(code, processor.GetNextAvailableCode());
    }

    [Fact]
    public void AgentIsInsertedThenUpdatedAndItsLoginIsCheckedAgainstOtherAgents()
    {
        var (_, office, _) = NewHierarchy();
        var processor = new AddAgentProcessor(service);
        var agent = new InsuranceAgent { OfficeId = office.OfficeId, LoginName = TestSettings.Unique("lg"), Password = "secret" };
        // SaveAgent inserts when AgentId is unset and writes the new id back onto the agent.
        processor.SaveAgent(agent);
        int id = agent.AgentId;
        // Login lookup ignores case and returns the owning agent's id.
        Assert.Equal(id, processor.CheckIfLoginExists(agent.LoginName.ToUpper(), 0));
        // The second argument excludes one agent id, so an agent's own login is not reported as a
        // clash.
        Assert.Equal(0, processor.CheckIfLoginExists(agent.LoginName, id));

        string old = agent.LoginName;
        agent.LoginName = TestSettings.Unique("lg");
        // With AgentId set the save updates the same row, and the old login becomes free.
        processor.SaveAgent(agent);
        Assert.Equal(id, agent.AgentId);
        Assert.Equal((0, id), (processor.CheckIfLoginExists(old, 0), processor.CheckIfLoginExists(agent.LoginName, 0)));
        // The test expects a new agent whose login equals the office code to be rejected with
        // ServiceException.
        Assert.Throws<ServiceException>(() => processor.SaveAgent(new InsuranceAgent { OfficeId = office.OfficeId, LoginName = office.OfficeCode }));
    }

    [Fact]
    public void ViewAndTakeFollowTheViewerAgencyFlags()
    {
        var (agency, office, franchise) = NewHierarchy();
        string viewer = agency.AgencyCode;
        // Without a settings row only the viewer's own code is visible, and an empty owner code is
        // not.
        Assert.True(Can(service.CanAgentView, viewer, agency.AgencyCode));
        Assert.False(Can(service.CanAgentView, viewer, office.OfficeCode));
        Assert.False(Can(service.CanAgentView, viewer, ""));

        var flags = new AgencyPortalSettings { AgencyId = agency.AgencyId, AgencyCode = agency.AgencyCode, AgentsCanManagePoliciesFromRelatedOffices = true };
        // InsertSettings returns the new row id, which UpdateSettings needs later.
        flags.AgencySiteSettingsId = settings.InsertSettings(flags);
        // The related-offices flag opens offices under the viewer's agency but not a different
        // franchise, and grants no take rights.
        Assert.True(Can(service.CanAgentView, viewer, office.OfficeCode));
        Assert.False(Can(service.CanAgentView, viewer, franchise.FranchiseCode));
        Assert.False(Can(service.CanAgentTake, viewer, office.OfficeCode));

        // Viewing across franchises and taking from related offices are separate flags; taking
        // from another franchise stays closed because no flag for it is set.
        flags.AgentsCanManagePoliciesFromRelatedFranchises = flags.AgentsCanTakeOverQuotesFromRelatedOffices = true;
        settings.UpdateSettings(flags);
        Assert.True(Can(service.CanAgentView, viewer, franchise.FranchiseCode));
        Assert.True(Can(service.CanAgentTake, viewer, office.OfficeCode));
        Assert.False(Can(service.CanAgentTake, viewer, franchise.FranchiseCode));
        // The test expects this viewer code with an empty owner to be allowed to take.
        Assert.True(Can(service.CanAgentTake, "X999", ""));
    }

    [Fact]
    public void ViewableOfficesFollowTheViewerAgencyFlags()
    {
        var (agency, office, franchise) = NewHierarchy();
        List<string> Offices(string viewer) =>
            service.GetViewableOffices(new(new AgencyRelation { RequestingCode = viewer })).ResponseData.Select(o => o.OfficeCode).ToList();
        // Without settings an office sees only itself.
        Assert.Equal([office.OfficeCode], Offices(office.OfficeCode));

        settings.InsertSettings(new AgencyPortalSettings { AgencyId = agency.AgencyId, AgentsCanManagePoliciesFromRelatedFranchises = true });
        // With the franchise flag the office sees every code under its agency, in the order
        // agency, franchise, office.
        Assert.Equal([agency.AgencyCode, franchise.FranchiseCode, office.OfficeCode], Offices(office.OfficeCode));
        // The test expects the list for this viewer code to include the new franchise.
        Assert.Contains(franchise.FranchiseCode, Offices("X999"));
        // An unknown viewer code yields an empty list.
        Assert.Empty(Offices(TestSettings.Unique("no")));
    }

    [Fact]
    public void SiteAndProgramSettingsAreSetReadByAnyCodeUpsertedAndDeleted()
    {
        var (agency, office, franchise) = NewHierarchy();
        var site = new AgencyPortalSettings { AgencyId = agency.AgencyId, AgencyCode = agency.AgencyCode, MaskMvrClueResults = true };
        // Settings are read back later both by agency code and by agency id.
        site.AgencySiteSettingsId = settings.InsertSettings(site);
        site.AgentsCanOverrideVinVerification = true;
        settings.UpdateSettings(site);
        var read = settings.GetSettingsByAgencyCode(agency.AgencyCode);
        // Flags left unset read back as false.
        Assert.Equal((site.AgencySiteSettingsId, agency.AgencyId, true, true, false),
            (read.AgencySiteSettingsId, read.AgencyId, read.MaskMvrClueResults, read.AgentsCanOverrideVinVerification, read.AgentsCanOverrideAddressVerification));
        Assert.Equal(site.AgencySiteSettingsId, settings.GetSettingsByAgencyId(agency.AgencyId).AgencySiteSettingsId);
        // A missing agency id returns null rather than an empty settings object.
        Assert.Null(settings.GetSettingsByAgencyId(-1));

        var program = new AgencyProgramSettings { AgencyId = agency.AgencyId, AgencyCode = agency.AgencyCode, ProgramId = 1, Term = 6, IsEnabled = true };
        int id = settings.UpsertProgramSetting(program);
        program.IsEnabled = false;
        // A second upsert of the same setting updates the row and returns the same id.
        Assert.Equal(id, settings.UpsertProgramSetting(program));
        Assert.Equal(id, settings.GetProgramSettingsByAgencyId(agency.AgencyId).Single().Id);
        var siteService = new AgencySiteSettingsService(NullLogger<AgencySiteSettingsService>.Instance, settings);
        // Franchise and office codes resolve to their agency, so both return the agency's program
        // setting with its updated flag.
        foreach (string code in new[] { franchise.FranchiseCode, office.OfficeCode })
            Assert.Equal((id, false), siteService.GetProgramSettingsByAgencyCode(new(code)).ResponseData.Select(p => (p.Id, p.IsEnabled)).Single());

        // Deleting by id removes the agency's only program setting.
        settings.DeleteProgramSetting(id);
        Assert.Empty(settings.GetProgramSettingsByAgencyId(agency.AgencyId));
    }
}
