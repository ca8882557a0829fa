// Stand-in for the product's cloud API, which can't be had here. It listens on loopback HTTPS with
// a certificate it makes at start, takes the bearer tokens it issued for installation ids (each
// installation belongs to an account; what one stores, the account's other installations read),
// and serves the settings documents (revision, ETag, If-Match / If-None-Match), the strategy-profile
// and workspace-preset libraries and the trade journal, from what was stored through it (memory, or
// a folder). The licence endpoints (installations, entitlement, pairings) always answer 403: no
// key, keyring or setting opens the access gate. Start it with
// `dotnet run --project stubs/CloudApi -- --port N`, or in-process with Start; each area is one
// Map... method of this partial class on the authenticated group, so another file can add an area.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace CloudApi;

/// <summary>The caller a token was issued for.</summary>
public sealed record Caller(Guid InstallationId, string Account);

public sealed partial class CloudServer : IAsyncDisposable
{
    private const string Tokens = "~tokens";
    private WebApplication? _app;

    public CloudServer(string? folder = null) => Store = new CloudStore(folder);

    public CloudStore Store { get; }
    public X509Certificate2 Certificate { get; } = CreateCertificate();
    public int Port { get; private set; }
    public Uri Origin => new($"https://127.0.0.1:{Port}/");

    /// <summary>Listens on 127.0.0.1 at the port (0 picks a free one, read back from Port).</summary>
    public CloudServer Start(int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseKestrelHttpsConfiguration();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(Certificate)));
        var app = builder.Build();
        MapLicence(app);
        var api = app.MapGroup("api/v1").AddEndpointFilter(async (context, next) =>
        {
            var header = context.HttpContext.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.Ordinal) || Resolve(header[7..].Trim()) is not { } caller)
                return Results.Unauthorized();
            context.HttpContext.Items[typeof(Caller)] = caller;
            return await next(context);
        });
        MapSettings(api);
        MapLibrary(api, "strategy-profiles", "profiles");
        MapLibrary(api, "workspace-presets", "presets");
        MapTradeJournal(api);
        MapMarket(api);
        Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
        Port = new Uri(app.Urls.First()).Port;
        _app = app;
        return this;
    }

    /// <summary>Completes when the process is asked to stop (Ctrl+C, SIGTERM).</summary>
    public Task WaitForShutdownAsync() => _app!.WaitForShutdownAsync();

    /// <summary>A new bearer token for the installation, in the account's name.</summary>
    public string IssueToken(Guid installationId, string account = "account-1")
    {
        var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
        Store.Put(Tokens, "tokens", token, new JsonObject { ["installationId"] = installationId, ["account"] = account });
        return token;
    }

    /// <summary>The caller of an authenticated endpoint (the group's filter resolved its token).</summary>
    public static Caller CallerOf(HttpContext http) => (Caller)http.Items[typeof(Caller)]!;

    private Caller? Resolve(string token) =>
        Store.Get(Tokens, "tokens", token) is { } issued
            ? new Caller(issued["installationId"]!.GetValue<Guid>(), issued["account"]!.GetValue<string>())
            : null;

    /// <summary>The licence endpoints refuse every caller: this stand-in grants no access.</summary>
    private static void MapLicence(WebApplication app)
    {
        static IResult Refuse() => Results.Json(new { error = "The licence is not served by this stand-in." }, statusCode: StatusCodes.Status403Forbidden);
        app.MapPost("api/v1/installations", Refuse);
        app.MapPost("api/v1/installations/{id}/entitlement", Refuse);
        app.MapPost("api/v1/pairings", Refuse);
        app.MapGet("api/v1/pairings/{id}", Refuse);
    }

    /// <summary>
    /// Settings documents: GET answers revision, document and a quoted ETag (404 before the first
    /// write); PUT needs If-None-Match: * to create or the current ETag in If-Match, else 412 with
    /// the current revision.
    /// </summary>
    private void MapSettings(RouteGroupBuilder api)
    {
        string[] names = ["desktop", "connection-catalog", "connection-endpoints", "session-desk"];
        api.MapGet("settings/{name}", (string name, HttpContext http) =>
            names.Contains(name) && Store.Get(CallerOf(http).Account, "settings", name) is { } stored
                ? Settings(http, stored)
                : Results.NotFound());
        api.MapPut("settings/{name}", (string name, HttpContext http, SettingsWrite body) =>
        {
            if (!names.Contains(name)) return Results.NotFound();
            if (body.Document is null) return Results.BadRequest(new { error = "A document is required." });
            var account = CallerOf(http).Account;
            lock (Store.Sync)
            {
                var current = Store.Get(account, "settings", name);
                var revision = current?["revision"]!.GetValue<long>() ?? 0;
                string ifMatch = http.Request.Headers.IfMatch.ToString(), ifNoneMatch = http.Request.Headers.IfNoneMatch.ToString();
                if (ifMatch.Length == 0 && ifNoneMatch.Length == 0)
                    return Results.Json(new { revision }, statusCode: StatusCodes.Status428PreconditionRequired);
                if (ifNoneMatch == "*" ? current is not null : current is null || ifMatch != ETag(revision))
                    return Results.Json(new { revision }, statusCode: StatusCodes.Status412PreconditionFailed);
                var written = new JsonObject { ["revision"] = revision + 1, ["document"] = body.Document, ["updatedAtUtc"] = DateTimeOffset.UtcNow };
                Store.Put(account, "settings", name, written);
                return Settings(http, written);
            }
        });
    }

    private static IResult Settings(HttpContext http, JsonNode stored)
    {
        http.Response.Headers.ETag = ETag(stored["revision"]!.GetValue<long>());
        return Results.Json(stored);
    }

    private static string ETag(long revision) => $"\"{revision}\"";

    private sealed record SettingsWrite(JsonNode? Document);

    /// <summary>A library of items by id: GET lists them under the plural, PUT stores one, DELETE removes one.</summary>
    private void MapLibrary(RouteGroupBuilder api, string area, string plural)
    {
        api.MapGet(area, (HttpContext http) => Results.Json(new JsonObject { [plural] = new JsonArray([.. Store.List(CallerOf(http).Account, area)]) }));
        api.MapPut(area + "/{id}", (string id, HttpContext http, JsonObject item) =>
        {
            if (!string.Equals(item["id"]?.ToString(), id, StringComparison.OrdinalIgnoreCase))
                return Results.BadRequest(new { error = "The item's id differs from the address." });
            Store.Put(CallerOf(http).Account, area, id.ToLowerInvariant(), item);
            return Results.Json(item);
        });
        api.MapDelete(area + "/{id}", (string id, HttpContext http) =>
            Store.Delete(CallerOf(http).Account, area, id.ToLowerInvariant()) ? Results.NoContent() : Results.NotFound());
    }

    /// <summary>
    /// The trade journal of the calling installation: entries after the last stored sequence are
    /// appended in order (repeats are skipped); the answer is the last stored sequence.
    /// </summary>
    private void MapTradeJournal(RouteGroupBuilder api)
    {
        api.MapPost("trade-journal", (HttpContext http, JournalBatch batch) =>
        {
            var caller = CallerOf(http);
            if (batch.InstallationId != caller.InstallationId) return Results.StatusCode(StatusCodes.Status403Forbidden);
            lock (Store.Sync)
            {
                var key = caller.InstallationId.ToString("D");
                var journal = Store.Get(caller.Account, "trade-journal", key)?.AsObject() ?? new JsonObject { ["lastSequence"] = 0L, ["entries"] = new JsonArray() };
                var last = journal["lastSequence"]!.GetValue<long>();
                foreach (var entry in (batch.Entries ?? []).OrderBy(entry => entry.Sequence).Where(entry => entry.Sequence > last))
                {
                    journal["entries"]!.AsArray().Add(new JsonObject { ["sequence"] = entry.Sequence, ["payload"] = entry.Payload });
                    last = entry.Sequence;
                }
                journal["lastSequence"] = last;
                Store.Put(caller.Account, "trade-journal", key, journal);
                return Results.Json(new { lastSequence = last });
            }
        });
    }

    private sealed record JournalBatch(int SchemaVersion, Guid InstallationId, List<JournalEntry>? Entries);
    private sealed record JournalEntry(long Sequence, string Payload);

    private static X509Certificate2 CreateCertificate()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=TALRIVO cloud API stand-in", key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        names.AddIpAddress(IPAddress.IPv6Loopback);
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        var now = DateTimeOffset.UtcNow;
        using var created = request.CreateSelfSigned(now.AddDays(-1), now.AddDays(30));
        return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pkcs12), null);
    }

    public async ValueTask DisposeAsync()
    {
        if (_app is not null) await _app.DisposeAsync();
        _app = null;
    }
}
