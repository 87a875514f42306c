/*
 * Sends a password-reset mail through EmailService and checks the JSON message that the SendGrid
 * endpoint wrote to its outbox folder. NewEmailService puts one API key into both the SendGrid
 * settings and the SendGrid client, and a content root that decides where the mail template is
 * looked up. A null key makes the send fail with SendgridException, and an empty content root
 * makes it fail with FileNotFoundException. The only state the tests share is the outbox folder,
 * so the filled-in test finds its own message by a unique recipient address.
 */
using System.Text.Json;
using CysaRio.AgencyPortal.Logic.Configuration;
using CysaRio.AgencyPortal.Logic.Processors;
using CysaRio.AgencyPortal.Logic.Services.Email;
using CysaRio.Sendgrid;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Options;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

/// <summary>
/// The password-reset mail through the SendGrid stand-in (stubs/SendGrid), which keeps each message in its outbox.
/// </summary>
public class EmailTests
{
    /// <summary>
    /// The port and the outbox folder come from the environment, falling back to 14340 and
    /// /tmp/sendgrid-outbox; both must point at the same endpoint, because the test reads that
    /// endpoint's files directly.
    /// </summary>
    private static readonly string Host = $"http://127.0.0.1:{Environment.GetEnvironmentVariable("PORTAL_SENDGRID_PORT") ?? "14340"}";
    private static readonly string Outbox = Environment.GetEnvironmentVariable("PORTAL_SENDGRID_OUTBOX") ?? "/tmp/sendgrid-outbox";

    /// <summary>
    /// The processor supplies the From address and company name that the first test expects in the
    /// message's from field.
    /// </summary>
    private static EmailService NewEmailService(string apiKey, string contentRoot)
    {
        var processor = new ResetPasswordEmailProcessor(
            Options.Create(new ContactOptions { From = "noreply@portal.test" }),
            new SendgridPersistence(apiKey, Host),
            Options.Create(new PortalOptions { CompanyName = "Portal Test Co" }));
        // Which template file is found depends on ContentRootPath; the missing-template test gives
        // it a folder that does not exist.
        var env = new HostingEnvironment { ContentRootPath = contentRoot };
        return new EmailService(Options.Create(new SendGridSettings { Sendgrid_apikey = apiKey }), new EmailTemplateService(env), processor);
    }

    [Fact]
    public async Task ResetMailIsSentFilledIn()
    {
        // The GUID makes the address unique, so exactly one outbox file can contain it even when
        // earlier runs left messages behind.
        string email = $"reset-{Guid.NewGuid():N}@portal.test";
        await NewEmailService("test-key", AppContext.BaseDirectory)
            .SendPasswordResetEmai(email, "Ann Lee", "https://portal.test/reset?token=abc", "Tmp#4821");

        // Every outbox file is read, and Single fails if none or more than one of them mentions
        // the address.
        var message = JsonDocument.Parse(Directory.GetFiles(Outbox).Select(File.ReadAllText).Single(X => X.Contains(email))).RootElement;
        var to = message.GetProperty("personalizations")[0].GetProperty("to").EnumerateArray().Single();
        Assert.Equal(email, to.GetProperty("email").GetString());
        Assert.Equal("noreply@portal.test", message.GetProperty("from").GetProperty("email").GetString());
        Assert.Equal("Portal Test Co", message.GetProperty("from").GetProperty("name").GetString());
        Assert.Equal("Password Reset Requested", message.GetProperty("subject").GetString());
        var content = message.GetProperty("content").EnumerateArray().Single();
        Assert.Equal("text/html", content.GetProperty("type").GetString());
        string html = content.GetProperty("value").GetString();
        Assert.Contains("Ann Lee", html);
        Assert.Contains("Tmp#4821", html);
        Assert.Contains("https://portal.test/reset?token=abc", html);
        // With no "{{" or "[" left, every placeholder counts as replaced; the filled-in values
        // here contain neither character, so they cannot cause a false failure.
        Assert.DoesNotContain("{{", html);
        Assert.DoesNotContain("[", html);
    }

    [Fact]
    public async Task RefusedMailThrowsSendgridException()
    {
        // A null key surfaces as a thrown SendgridException, not as an error in a response.
        var service = NewEmailService(null, AppContext.BaseDirectory);
        await Assert.ThrowsAsync<SendgridException>(() => service.SendPasswordResetEmai("ann@portal.test", "Ann Lee", "https://portal.test/reset", "Tmp#1"));
    }

    [Fact]
    public async Task MissingTemplateThrowsFileNotFound()
    {
        // A new GUID folder under the temp path does not exist, so no template can be found under
        // it.
        var service = NewEmailService("test-key", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        await Assert.ThrowsAsync<FileNotFoundException>(() => service.SendPasswordResetEmai("ann@portal.test", "Ann Lee", "https://portal.test/reset", "Tmp#1"));
    }
}
