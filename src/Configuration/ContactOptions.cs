namespace CysaRio.AgencyPortal.Logic.Configuration;

/// <summary>
/// Contact settings; From is the sender address of the portal's mails.
/// </summary>
public class ContactOptions
{
	public string From { get; set; } = string.Empty;
}
