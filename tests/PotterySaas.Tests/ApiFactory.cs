/*
 * Runs the program in memory against a dedicated PostgreSQL test database, which is dropped before
 * the host starts, and signs in the super admin through the real OTP endpoints. Tests get unique
 * phone numbers from NewPhone and read OTP codes straight from the database. HttpJson adds JSON
 * helpers that fail the test on any non-success status.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using PotterySaas.Infrastructure.Persistence;

namespace PotterySaas.Tests;

/// <summary>
/// Test classes marked with the "api" collection share this one factory, and xUnit runs the tests
/// of a collection one at a time, so they share one database and one super admin sign-in without
/// overlapping.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFactory>;

/// <summary>The program on a fresh PostgreSQL database (pottery_tests), with the super admin signed in.</summary>
public class ApiFactory : WebApplicationFactory<Program>, IAsyncLifetime
{
    private const string ConnectionString = "Host=localhost;Port=5432;Database=pottery_tests;Username=postgres;Password=postgres";
    private const string SuperAdminPhone = "09100000000";
    private int _lastPhone;

    public HttpClient SuperAdmin { get; private set; } = null!;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", ConnectionString);
        builder.UseSetting("SuperAdmin:PhoneNumber", SuperAdminPhone);
        builder.UseSetting("Storage:Local:RootPath", Path.Combine(Path.GetTempPath(), "pottery-test-uploads"));
    }

    public async Task InitializeAsync()
    {
        // Connects to the server's postgres database instead, because PostgreSQL refuses to drop
        // the database a session is connected to.
        await using (var connection = new NpgsqlConnection(ConnectionString.Replace("pottery_tests", "postgres")))
        {
            await connection.OpenAsync();
            // FORCE ends any sessions left on the test database; this runs before the host starts,
            // since SignInAsync below is the first call that creates a client.
            await new NpgsqlCommand("DROP DATABASE IF EXISTS pottery_tests WITH (FORCE)", connection).ExecuteNonQueryAsync();
        }
        SuperAdmin = await SignInAsync(SuperAdminPhone);
    }

    Task IAsyncLifetime.DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// Interlocked keeps numbers distinct under parallel calls, and D7 pads the counter to seven
    /// digits, so the first call gives "09300000001".
    /// </summary>
    public string NewPhone() => $"0930{Interlocked.Increment(ref _lastPhone):D7}";

    /// <summary>The last code sent to the phone, where ConsoleSmsSender's caller stored it.</summary>
    public string LatestCode(string phone)
    {
        // A new scope is needed for the scoped DbContext; First throws when no code was ever
        // stored for the phone.
        using var scope = Services.CreateScope();
        return scope.ServiceProvider.GetRequiredService<AppDbContext>().OtpCodes
            .Where(o => o.PhoneNumber == phone).OrderByDescending(o => o.CreatedAt).First().Code;
    }

    public HttpClient CreateClient(string? tenantSlug)
    {
        var client = CreateClient();
        if (tenantSlug != null)
            client.DefaultRequestHeaders.Add("X-Tenant-Slug", tenantSlug);
        return client;
    }

    /// <summary>
    /// Requests a code, reads it from the database, verifies it and puts the returned token on the
    /// client as a bearer header, so every later call is authenticated.
    /// </summary>
    public async Task<HttpClient> SignInAsync(string phone, string? tenantSlug = null)
    {
        var client = CreateClient(tenantSlug);
        (await client.PostAsJsonAsync("/api/auth/request-otp", new { phoneNumber = phone })).EnsureSuccessStatusCode();
        var auth = await client.PostJsonAsync("/api/auth/verify-otp", new { phoneNumber = phone, code = LatestCode(phone) });
        client.DefaultRequestHeaders.Authorization = new("Bearer", auth.GetProperty("token").GetString());
        return client;
    }

    /// <summary>Opens a workspace as the super admin and signs its admin in.</summary>
    public async Task<HttpClient> OpenWorkspaceAsync(string slug, string? adminPhone = null)
    {
        var phone = adminPhone ?? NewPhone();
        await SuperAdmin.PostJsonAsync("/api/tenants", new { name = slug, slug, adminFullName = "Admin", adminPhoneNumber = phone });
        return await SignInAsync(phone, slug);
    }
}

public static class HttpJson
{
    public static async Task<JsonElement> ReadJsonAsync(this HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {body}");
        return JsonDocument.Parse(body).RootElement;
    }

    public static async Task<JsonElement> GetJsonAsync(this HttpClient client, string url) =>
        await (await client.GetAsync(url)).ReadJsonAsync();

    public static async Task<JsonElement> PostJsonAsync(this HttpClient client, string url, object body) =>
        await (await client.PostAsJsonAsync(url, body)).ReadJsonAsync();

    public static async Task<JsonElement> PutJsonAsync(this HttpClient client, string url, object body) =>
        await (await client.PutAsJsonAsync(url, body)).ReadJsonAsync();

    /// <summary>
    /// ToString gives a string's value, a number's raw text and "" for JSON null, which is what the
    /// tests compare against.
    /// </summary>
    public static string Str(this JsonElement element, string name) => element.GetProperty(name).ToString();
}
