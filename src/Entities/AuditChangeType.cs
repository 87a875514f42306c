/*
 * Kinds of change recorded for an audit entry: created, updated or deleted.
 */
namespace CysaRio.AgencyPortal.Logic.Entities
{
	public enum AuditChangeType
	{
		Created = 0,
		Updated = 1,
		Deleted = 2
	}

}
