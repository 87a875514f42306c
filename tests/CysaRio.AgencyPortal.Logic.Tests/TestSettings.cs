namespace CysaRio.AgencyPortal.Logic.Tests;

/// <summary>
/// Where the tests find the running hosts; each setting is an environment variable with a
/// 127.0.0.1 default.
/// </summary>
public static class TestSettings
{
    public static string SqlConnection =>
        Environment.GetEnvironmentVariable("PORTAL_SQL_CONNECTION")
        ?? $"Server=127.0.0.1,{Environment.GetEnvironmentVariable("PORTAL_SQL_PORT") ?? "14333"};Database=portal;User Id=portal;Password=portal;Encrypt=False";

    /// <summary>
    /// A code no other test run has used.
    /// </summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];
}
