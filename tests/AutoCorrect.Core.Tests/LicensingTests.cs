using System.Net;
using AutoCorrect.Core.Licensing;

namespace AutoCorrect.Core.Tests;

public class LicensingTests : IsolatedTest
{
    private static (EntitlementClient Client, AnsweringHandler Handler) Refusing(HttpStatusCode status, string body)
    {
        var handler = new AnsweringHandler(status, body);
        return (new EntitlementClient(new HttpClient(handler), "http://localhost/functions/v1/", "test-key"), handler);
    }

    [Fact]
    public async Task Activation_against_a_refusing_server_grants_nothing_and_carries_its_error()
    {
        var (client, handler) = Refusing(HttpStatusCode.OK, """{"entitled":false,"status":"none","error":"no_license_for_email"}""");

        var grant = await client.ActivateAsync("buyer@example.com");

        Assert.False(grant.Entitled);
        Assert.Equal(("none", "no_license_for_email"), (grant.Status, grant.Error));
        var (request, body) = Assert.Single(handler.Seen);
        Assert.Equal((HttpMethod.Post, "http://localhost/functions/v1/license-api"), (request.Method, request.RequestUri!.ToString()));
        Assert.Equal("Bearer test-key", request.Headers.Authorization!.ToString());
        Assert.Equal("""{"action":"activate","email":"buyer@example.com"}""", body);
    }

    [Fact]
    public async Task A_refresh_refused_with_an_http_status_or_an_unreadable_body_grants_nothing()
    {
        var (forbidden, handler) = Refusing(HttpStatusCode.Forbidden, """{"entitled":false}""");
        var grant = await forbidden.RefreshAsync("5b0c2f6e-0d1e-4c5a-9f55-5d2b7c1a9e01", "token-1");
        Assert.Equal((false, "HTTP 403"), (grant.Entitled, grant.Error));
        Assert.Contains("\"action\":\"refresh\"", handler.Seen[0].Body);
        Assert.Contains("\"refreshToken\":\"token-1\"", handler.Seen[0].Body);

        var (down, _) = Refusing(HttpStatusCode.BadGateway, "upstream down");
        var unreadable = await down.RefreshAsync("id", "token");
        Assert.Equal((false, "upstream down"), (unreadable.Entitled, unreadable.Error));
    }

    [Fact]
    public void A_stored_grant_loads_back_and_only_a_fresh_entitled_one_counts()
    {
        var store = new OnlineGrantStore();
        Assert.Null(store.Load());
        var refused = new EntitlementGrant { Entitled = false, Error = "expired", GrantExpiresAt = DateTimeOffset.UtcNow.AddDays(3) };
        store.Save(refused);

        var loaded = store.Load()!;
        Assert.Equal((false, "expired", refused.GrantExpiresAt), (loaded.Entitled, loaded.Error, loaded.GrantExpiresAt));
        Assert.False(store.IsGrantFresh(loaded));
        Assert.False(store.IsGrantFresh(null));
        store.Clear();
        Assert.Null(store.Load());

        var trial = new LicenseInfo { Tier = LicenseTier.Trial, Access = LicenseAccess.CoreOnly };
        Assert.False(trial.IsLicensed);
        Assert.False(trial.AllowsPremiumAi);
    }
}
