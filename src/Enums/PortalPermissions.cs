/*
 * Permission names held as string constants, each value equal to its constant's name. They cover
 * employees, agencies, firewall, rules, programs, payment plans, watchlist, admin access,
 * permissions, bugs and notifications. For employees and agencies, the view and change-password
 * permissions are separate from add and delete.
 */
namespace CysaRio.AgencyPortal.Logic.Enums;

public static class PortalPermissions
{
	public const string CAN_ADD_EMPLOYEE = "CAN_ADD_EMPLOYEE";
	public const string CAN_DELETE_EMPLOYEE = "CAN_DELETE_EMPLOYEE";
	public const string CAN_CHANGE_EMPLOYEE_PASSWORD = "CAN_CHANGE_EMPLOYEE_PASSWORD";
	public const string CAN_VIEW_EMPLOYEE = "CAN_VIEW_EMPLOYEE";
	public const string CAN_ADD_AGENCY = "CAN_ADD_AGENCY";
	public const string CAN_DELETE_AGENCY = "CAN_DELETE_AGENCY";
	public const string CAN_CHANGE_AGENCY_PASSWORD = "CAN_CHANGE_AGENCY_PASSWORD";
	public const string CAN_VIEW_AGENCY = "CAN_VIEW_AGENCY";
	public const string CAN_MANAGE_FIREWALL = "CAN_MANAGE_FIREWALL";
	public const string CAN_MANAGE_RULES = "CAN_MANAGE_RULES";
	public const string CAN_MANAGE_PROGRAMS = "CAN_MANAGE_PROGRAMS";
	public const string CAN_MANAGE_PAYPLANS = "CAN_MANAGE_PAYPLANS";
	public const string CAN_MANAGE_WATCHLIST = "CAN_MANAGE_WATCHLIST";
	public const string CAN_ACCESS_ADMIN = "CAN_ACCESS_ADMIN";
	public const string CAN_MANAGE_PERMISSIONS = "CAN_MANAGE_PERMISSIONS";
	public const string CAN_MANAGE_BUGS = "CAN_MANAGE_BUGS";
	public const string CAN_MANAGE_NOTIFICATIONS = "CAN_MANAGE_NOTIFICATIONS";
}
