/*
 * Sends the password-reset email through SendGrid. It fills an HTML template read from disk with
 * the model's values and sends it from the configured contact address, with the portal's company
 * name as the sender name.
 */
using Azure.Core;
using CysaRio.AgencyPortal.Logic.Configuration;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.Sendgrid;
using Microsoft.Extensions.Options;
using SendGrid;
using System.Net.Mail;
using System.Net.NetworkInformation;

namespace CysaRio.AgencyPortal.Logic.Processors
{
    public class ResetPasswordEmailProcessor
    {
        private readonly ContactOptions _contact_options;
        private readonly PortalOptions _portal_options;
        private readonly SendgridPersistence _sendgrid_persistence;

        public ResetPasswordEmailProcessor(IOptions<ContactOptions> contactOptions, SendgridPersistence persistence, IOptions<PortalOptions> portalOptions)
        {
            this._contact_options = contactOptions.Value;
            this._portal_options = portalOptions.Value;
            this._sendgrid_persistence = persistence;
        }

        public async Task SendForgotPasswordEmail(string html_path, ResetPasswordEmailModel model)
        {
            // The template is read synchronously on every call, so a missing file throws before
            // any message is built.
            string text = File.ReadAllText(html_path);
            // Each placeholder is replaced literally and case-sensitively at every occurrence. A
            // null model value removes the placeholder.
            text = text.Replace("{{ProductName}}", model.ProductName)
                        .Replace("{{Name}}", model.Name)                        
                        .Replace("{{TemporaryPassword}}", model.TemporaryPassword)
                        .Replace("{{Action_url}}", model.Action_url)
                        .Replace("[Company Name, LLC]", model.CompanyName)
                        .Replace("[Address]", model.Address)
                        .Replace("[City]", model.City)
                        .Replace("[State]", model.State)
                        .Replace("[ZipCode]", model.ZipCode);

            // There is exactly one recipient: the model's email address, with the model's name as
            // the display name.
            var to = new List<MailAddress>
            {
                new MailAddress(model.Email, model.Name)
            };

            var from = new MailAddress(_contact_options.From, _portal_options.CompanyName);
            var subject = "Password Reset Requested";

            var response = await _sendgrid_persistence.SendMessage(
                _sendgrid_persistence.BuildMessage(
                    to: to,
                    from: from,
                    subject: subject,
                    plainTextContent: null,
                    htmlContent: text
                ));

            // Any non-success status becomes a SendgridException that carries the status code, so
            // the task completes normally only when SendGrid returned a success status.
            if (!response.IsSuccessStatusCode)
            {
                throw new SendgridException($"Error sending reset password email: {response.StatusCode}");
            }
        }
    }
}
