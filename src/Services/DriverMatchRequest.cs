/*
 * Carries the driver details that WatchlistService.FindDriverMatches hands to persistence for
 * matching; DateOfBirth may be null.
 */
namespace CysaRio.AgencyPortal.Logic.Services;

public class DriverMatchRequest
{
    public string DriverLicenseNumber
    {
        get; set;
    }
    public string FirstName
    {
        get; set;
    }
    public string LastName
    {
        get; set;
    }
    public string MiddleName
    {
        get; set;
    }
    public DateTime? DateOfBirth
    {
        get; set;
    }
    public string Address
    {
        get; set;
    }
}
