using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace AutoCorrect.Core.Licensing;

/// <summary>
/// Calls the <c>license-api</c> edge function for activation and refresh.
/// The response only <i>grants</i> something when the server reports it as entitled.
/// </summary>
public sealed class EntitlementClient
{
    public const string DefaultBaseUrl = "https://license-backend.example/functions/v1";

    // Public client key for the license service; placeholder value.
    public const string DefaultAnonKey = "YOUR_ANON_KEY";

    private readonly HttpClient _http;
    private readonly string _baseUrl;
    private readonly string _anonKey;

    public EntitlementClient(HttpClient? http = null, string? baseUrl = null, string? anonKey = null)
    {
        _http = http ?? new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        _baseUrl = (baseUrl ?? DefaultBaseUrl).TrimEnd('/');
        _anonKey = anonKey ?? DefaultAnonKey;
    }

    /// <summary>First activation from a checkout email.</summary>
    public async Task<EntitlementGrant> ActivateAsync(string email, CancellationToken ct = default)
    {
        var req = new { action = "activate", email };
        return await ParseGrant(await PostAsync(req, ct).ConfigureAwait(false)).ConfigureAwait(false);
    }

    /// <summary>
    /// Re-check an existing grant (stored refresh token). Returns
    /// entitled=false with the server's status — the caller
    /// must decide the downgrade policy.
    /// </summary>
    public async Task<EntitlementGrant> RefreshAsync(string licenseId, string refreshToken, CancellationToken ct = default)
    {
        var req = new { action = "refresh", licenseId, refreshToken };
        return await ParseGrant(await PostAsync(req, ct).ConfigureAwait(false)).ConfigureAwait(false);
    }

    private async Task<HttpResponseMessage> PostAsync(object body, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/license-api");
        req.Headers.TryAddWithoutValidation("apikey", _anonKey);
        // Send the key both as apikey and as a bearer Authorization header.
        req.Headers.TryAddWithoutValidation("Authorization", "Bearer " + _anonKey);
        req.Content = JsonContent.Create(body, options: JsonOpts);
        return await _http.SendAsync(req, ct).ConfigureAwait(false);
    }

    private static async Task<EntitlementGrant> ParseGrant(HttpResponseMessage resp)
    {
        var text = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
        EntitlementGrant? grant = null;
        try
        {
            grant = JsonSerializer.Deserialize<EntitlementGrant>(text, JsonOpts);
        }
        catch
        {
            // fall through to the error grant below
        }
        if (grant is null)
            return new EntitlementGrant { Entitled = false, Error = text };
        if (!resp.IsSuccessStatusCode && grant.Error is null)
            grant.Error = $"HTTP {(int)resp.StatusCode}";
        return grant;
    }

    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };
}

public sealed class EntitlementGrant
{
    public bool Entitled { get; set; }
    public Guid? LicenseId { get; set; }
    public string? Email { get; set; }
    /// <summary>monthly | yearly | lifetime</summary>
    public string? Tier { get; set; }
    public string? Status { get; set; }
    public DateTimeOffset? PeriodEnd { get; set; }
    /// <summary>
    /// Absolute instant after which this grant is stale and must not be used.
    /// </summary>
    public DateTimeOffset? GrantExpiresAt { get; set; }
    public string? RefreshToken { get; set; }
    public string? Error { get; set; }
}

/// <summary>
/// Persisted online grant (<c>online-grant.json</c> in the local app-data folder).
/// </summary>
public sealed class OnlineGrantStore
{
    private readonly string _path;

    public OnlineGrantStore(string? path = null)
    {
        _path = path ?? System.IO.Path.Combine(DataPaths.LocalAppDataDir(), "online-grant.json");
    }

    public EntitlementGrant? Load()
    {
        try
        {
            if (!System.IO.File.Exists(_path))
                return null;
            return JsonSerializer.Deserialize<EntitlementGrant>(System.IO.File.ReadAllText(_path),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch
        {
            return null;
        }
    }

    public void Save(EntitlementGrant grant)
    {
        var dir = System.IO.Path.GetDirectoryName(_path);
        if (!string.IsNullOrEmpty(dir))
            System.IO.Directory.CreateDirectory(dir);
        var json = JsonSerializer.Serialize(grant,
            new JsonSerializerOptions { WriteIndented = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull });
        System.IO.File.WriteAllText(_path, json);
    }

    public void Clear()
    {
        try
        {
            if (System.IO.File.Exists(_path))
                System.IO.File.Delete(_path);
        }
        catch
        {
            // ignore
        }
    }

    public bool IsGrantFresh(EntitlementGrant? g)
    {
        if (g is null || !g.Entitled || g.GrantExpiresAt is null)
            return false;
        return g.GrantExpiresAt.Value > DateTimeOffset.UtcNow;
    }
}
