/*
 * Holds the Db setting, which defaults to an empty string, not null.
 */
namespace CysaRio.AgencyPortal.Logic.Configuration;

public class SqlConnectionOptions
{
	public string Db { get; set; } = string.Empty;
}
