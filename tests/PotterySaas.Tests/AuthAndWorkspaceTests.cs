/*
 * Tests tenant creation and settings, the OTP sign-in rules and access checks over HTTP against
 * the shared factory. Each test uses its own workspace slug and fresh phone numbers, so no test
 * depends on another's data.
 */
using System.Net;
using System.Net.Http.Json;

namespace PotterySaas.Tests;

[Collection("api")]
public class AuthAndWorkspaceTests
{
    private readonly ApiFactory _api;

    public AuthAndWorkspaceTests(ApiFactory api)
    {
        _api = api;
    }

    [Fact]
    public async Task SuperAdminOpensWorkspace_WhoseAdminSignsInAndEditsSettings()
    {
        var phone = _api.NewPhone();
        // The slug is sent padded and mixed-case; the test expects it trimmed and lowercased to
        // "clay-house".
        var tenant = await _api.SuperAdmin.PostJsonAsync("/api/tenants",
            new { name = "Clay House", slug = " Clay-House ", adminFullName = "Ana", adminPhoneNumber = phone });
        Assert.Equal("clay-house", tenant.Str("slug"));

        var updated = await _api.SuperAdmin.PutJsonAsync($"/api/tenants/{tenant.Str("id")}",
            new { name = "Clay House Studio", isActive = true });
        Assert.Equal("Clay House Studio", updated.Str("name"));
        var tenants = await _api.SuperAdmin.GetJsonAsync("/api/tenants");
        Assert.Contains(tenants.EnumerateArray(), t => t.Str("slug") == "clay-house");

        // Signs in with the new tenant's slug in the header; the admin phone was set when the
        // tenant was created.
        var admin = await _api.SignInAsync(phone, "clay-house");
        var settings = await admin.GetJsonAsync("/api/tenantsettings");
        // Expected defaults of a new workspace's settings.
        Assert.Equal("500000", settings.Str("priceRoundingStep"));
        Assert.Equal("{CreatorPrefix}{TypePrefix}{SizePrefix}-{SequenceNumber}", settings.Str("codePattern"));

        settings = await admin.PutJsonAsync("/api/tenantsettings",
            new { defaultBasePrice = 1000000, priceRoundingStep = 1000, codePattern = "{SequenceNumber}" });
        Assert.Equal("1000000", settings.Str("defaultBasePrice"));
        Assert.Equal("1000", (await admin.GetJsonAsync("/api/tenantsettings")).Str("priceRoundingStep"));
    }

    [Fact]
    public async Task SignIn_RefusesWrongUsedOrOverguessedCodeUnknownPhoneAndFourthRequest()
    {
        var adminPhone = _api.NewPhone();
        await _api.OpenWorkspaceAsync("sign-in-rules", adminPhone);
        var client = _api.CreateClient("sign-in-rules");
        // The latest code was consumed when OpenWorkspaceAsync signed the admin in, so reusing it
        // must fail.
        var used = new { phoneNumber = adminPhone, code = _api.LatestCode(adminPhone) };
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/auth/verify-otp", used)).StatusCode);

        await client.PostAsJsonAsync("/api/auth/request-otp", new { phoneNumber = adminPhone });
        var fresh = new { phoneNumber = adminPhone, code = _api.LatestCode(adminPhone) };
        // Picks a code that is certain to differ from the fresh one.
        var guess = new { phoneNumber = adminPhone, code = fresh.code == "000000" ? "000001" : "000000" };
        for (var i = 0; i < 5; i++)
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/auth/verify-otp", guess)).StatusCode);
        // After five wrong guesses, the correct code is refused as well.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/auth/verify-otp", fresh)).StatusCode);

        var unknown = _api.NewPhone();
        // A phone with no user still gets 204 for three requests; the fourth is expected to return
        // 429.
        for (var i = 0; i < 3; i++)
            Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsJsonAsync("/api/auth/request-otp", new { phoneNumber = unknown })).StatusCode);
        Assert.Equal(HttpStatusCode.TooManyRequests, (await client.PostAsJsonAsync("/api/auth/request-otp", new { phoneNumber = unknown })).StatusCode);

        // A code is still stored for the unknown phone, so the checks below can tell a wrong code
        // (400) from a correct code for a phone with no user (404).
        var code = _api.LatestCode(unknown);
        var wrong = code == "000000" ? "000001" : "000000";
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/auth/verify-otp", new { phoneNumber = unknown, code = wrong })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/auth/verify-otp", new { phoneNumber = unknown, code })).StatusCode);
    }

    [Fact]
    public async Task Tenants_RefuseTakenSlugAndWorkspaceAdmin()
    {
        var admin = await _api.OpenWorkspaceAsync("taken");

        // "TAKEN" clashes with the existing "taken", so slugs are expected to be compared after
        // lowercasing.
        var again = await _api.SuperAdmin.PostAsJsonAsync("/api/tenants",
            new { name = "Other", slug = "TAKEN", adminFullName = "B", adminPhoneNumber = _api.NewPhone() });
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        // A workspace admin may not list tenants (403), and a client with no token can't read
        // settings (401).
        Assert.Equal(HttpStatusCode.Forbidden, (await admin.GetAsync("/api/tenants")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.CreateClient().GetAsync("/api/tenantsettings")).StatusCode);
    }
}
