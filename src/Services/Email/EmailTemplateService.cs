/*
 * Maps a template name to an HTML file under the content root's
 * wwwroot/Content/Templates/Email/Html folder and returns the full path, not the file's text.
 */
using Microsoft.Extensions.Hosting;
using System.IO;

namespace CysaRio.AgencyPortal.Logic.Services.Email
{
    public class EmailTemplateService : IEmailTemplateService
    {
        private readonly IHostEnvironment _env;

        public EmailTemplateService(IHostEnvironment env)
        {
            _env = env;
        }

        public string GetResetPasswordTemplateHtml(string templateName)
        {
            string templatesPath = Path.Combine( _env.ContentRootPath,
                "wwwroot",
                "Content",
                "Templates",
                "Email",
                "Html",
                $"{templateName}.html");
            
            // For "password_reset" the path ends in Email/Html/password_reset.html, and if that
            // file does not exist the method throws instead of returning.
            if (!File.Exists(templatesPath))
                throw new FileNotFoundException("Template not found at path: " + templatesPath);

             return templatesPath;
        }
    }
}
