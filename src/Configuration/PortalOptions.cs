namespace CysaRio.AgencyPortal.Logic.Configuration;

/// <summary>
/// Portal settings; CompanyName is the sender name of the portal's mails.
/// </summary>
public class PortalOptions
{
	public string CompanyName { get; set; } = string.Empty;
}
