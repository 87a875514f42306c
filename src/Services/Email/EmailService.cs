/*
 * Sends a password reset email. It fills a reset model from the caller's values plus fixed
 * product, company and address text, resolves the template file path, and then hands the path and
 * model to the reset email processor, which does the sending.
 */
using CysaRio.AgencyPortal.Logic.Configuration;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Processors;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace CysaRio.AgencyPortal.Logic.Services.Email
{
    public class EmailService : IEmailService
    {
        private readonly IEmailTemplateService _emailTemplateService;
        private readonly ResetPasswordEmailProcessor _resetPasswordEmailProcessor;

        public EmailService(
    IOptions<SendGridSettings> sendGridSettings, 
    IEmailTemplateService templateService, ResetPasswordEmailProcessor resetPasswordEmailProcessor)
        {
            _emailTemplateService = templateService;
            _resetPasswordEmailProcessor = resetPasswordEmailProcessor;
        }

        public async Task SendPasswordResetEmai(string email, string name, string resetLink, string tempPassword, string supportUrl = "#")
        {
            // Only the first five values come from the caller, and the rest are the same for every
            // email this method sends.
            var model = new ResetPasswordEmailModel
            {
                Name = name,
                Email = email,
                Action_url = resetLink,
                Support_url = supportUrl,
                TemporaryPassword = tempPassword,
                ProductName = "CysaRio Agency Portal",
                CompanyName = "CysaRio",
                Address = "100 Sample Street Suite 1",
                City = "Sampletown",
                State = "CA",
                ZipCode = "00000"
            };

            // The path is resolved before the processor is called, so a missing template file
            // throws FileNotFoundException and the processor is never reached.
            var templatePath = _emailTemplateService.GetResetPasswordTemplateHtml("password_reset");

            await _resetPasswordEmailProcessor.SendForgotPasswordEmail(templatePath, model);
        }
    }
}
