/*
 * Searches a watchlist by license number and name, and each of these values may be null.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests;

public class WatchlistSearchRequest
{
    public string? DriverLicenseNumber { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
}
