/*
 * Workflow states of a bug report, starting at Pending, which is 0.
 */
namespace CysaRio.AgencyPortal.Logic.Enums
{
	public enum BugReportStatusType
	{
		Pending = 0,
		Spam = 1,
		Working = 2,
		Resolved = 3
	}

}
