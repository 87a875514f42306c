/*
 * Per-agency set of boolean portal flags, keyed by AgencyId and AgencyCode, with creation and
 * modification timestamps. The takeover, policy-management and override flags are set to false
 * explicitly. The masking and auto-login flags take the bool default, which is also false.
 */
using System;

namespace CysaRio.AgencyPortal.Logic.Entities;

public class AgencyPortalSettings
{
	public int AgencySiteSettingsId { get; set; }
	public int AgencyId { get; set; }
	public string? AgencyCode { get; set; }
	public bool MaskMvrClueResults { get; set; }
	public bool AgentsCanAutoLoginBridgeAttempts { get; set; }
	public bool AgentsCanTakeOverQuotesFromRelatedOffices { get; set; } = false;
	public bool AgentsCanTakeOverQuotesFromRelatedFranchises { get; set; } = false;
	public bool AgentsCanManagePoliciesFromRelatedOffices { get; set; } = false;
	public bool AgentsCanManagePoliciesFromRelatedFranchises { get; set; } = false;
	public bool AgentsCanOverrideAddressVerification { get; set; } = false;
	public bool AgentsCanOverrideVinVerification { get; set; } = false;
	public DateTimeOffset DateCreated { get; set; }
	public DateTimeOffset LastModified { get; set; }
}
