/*
 * Holds the Sendgrid_apikey setting, which stays null until it is assigned.
 */
namespace CysaRio.AgencyPortal.Logic.Configuration;

public class SendGridSettings
{
	public string? Sendgrid_apikey { get; set; }
}
