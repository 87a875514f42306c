/*
 * Returns the HTML of a reset password template, looked up by its template name.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Email
{
    public interface IEmailTemplateService
    {
        string GetResetPasswordTemplateHtml(string templateName);
    }
}
