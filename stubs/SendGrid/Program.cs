// Stands in for SendGrid's mail API: accepts POST /v3/mail/send on 127.0.0.1, answers 401 without a
// bearer key and otherwise keeps the message (its JSON body) as a file in the outbox and answers 202.
// Settings: PORTAL_SENDGRID_PORT (14340), PORTAL_SENDGRID_OUTBOX (/tmp/sendgrid-outbox).
var port = Environment.GetEnvironmentVariable("PORTAL_SENDGRID_PORT") ?? "14340";
var outbox = Environment.GetEnvironmentVariable("PORTAL_SENDGRID_OUTBOX") ?? "/tmp/sendgrid-outbox";
Directory.CreateDirectory(outbox);

var builder = WebApplication.CreateSlimBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

app.MapPost("/v3/mail/send", async (HttpRequest request) =>
{
    var auth = request.Headers.Authorization.ToString();
    if (!auth.StartsWith("Bearer ") || string.IsNullOrWhiteSpace(auth.Substring(7)))
    {
        return Results.Text("{\"errors\":[{\"message\":\"The provided authorization grant is invalid, expired, or revoked\",\"field\":null,\"help\":null}]}",
            "application/json", statusCode: 401);
    }

    using var reader = new StreamReader(request.Body);
    var body = await reader.ReadToEndAsync();
    await File.WriteAllTextAsync(Path.Combine(outbox, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.json"), body);
    return Results.StatusCode(202);
});

app.Run();
