/*
 * Names a watchlist entry and a field; MatchType defaults to "Exact".
 */
namespace CysaRio.AgencyPortal.Logic.Entities;

public class WatchlistMatchResult
{
	public int WatchlistId { get; set; }
	public string FieldName { get; set; } = string.Empty;
	public string MatchType { get; set; } = "Exact";
}
