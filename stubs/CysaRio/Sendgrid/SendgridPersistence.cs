// Stand-in for the maker's CysaRio.Sendgrid library: builds mails with the SendGrid package and sends them through its client.
using System.Net.Mail;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace CysaRio.Sendgrid
{
    public class SendgridPersistence
    {
        private readonly SendGridClient client;

        /// <summary>
        /// host is the API's base address; null keeps SendGrid's own. A null or empty key sends no
        /// Authorization header, so the API refuses the call.
        /// </summary>
        public SendgridPersistence(string apiKey, string host = null)
        {
            var options = new SendGridClientOptions();
            if (!string.IsNullOrEmpty(apiKey)) options.ApiKey = apiKey;
            if (host != null) options.Host = host;
            client = new SendGridClient(options);
        }

        /// <summary>
        /// One message to every recipient; a null text or HTML part is left out.
        /// </summary>
        public SendGridMessage BuildMessage(IEnumerable<MailAddress> to, MailAddress from, string subject, string plainTextContent, string htmlContent)
        {
            return MailHelper.CreateSingleEmailToMultipleRecipients(
                new EmailAddress(from.Address, from.DisplayName),
                to.Select(X => new EmailAddress(X.Address, X.DisplayName)).ToList(),
                subject, plainTextContent, htmlContent);
        }

        public Task<Response> SendMessage(SendGridMessage message)
        {
            return client.SendEmailAsync(message);
        }
    }

    public class SendgridException : Exception
    {
        public SendgridException(string message) : base(message)
        {
        }
    }
}
