using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using TALRIVO.Application.Commercial;

namespace TALRIVO.Commercial;

/// <summary>The settings documents of the commercial API; a client may use only those it is given.</summary>
[Flags]
public enum CloudSettingsResource
{
    /// <summary>
    /// Flag values let allowed resources combine, but Path accepts exactly one flag per request.
    /// </summary>
    Settings = 1,
    ConnectionCatalog = 2,
    ConnectionEndpointCatalog = 4,
    SessionDesk = 8,
}

/// <summary>
/// Reads and writes settings documents with optimistic concurrency (ETag / If-Match). A client is
/// limited to its resources; desktopBackupProbeAllowed also lets it read, never write, the shared
/// desktop settings document.
/// </summary>
public sealed class CommercialSettingsApiClient(
    HttpClient httpClient,
    CommercialApiOptions options,
    IInstallationCredentialStore credentials,
    bool desktopBackupProbeAllowed = false,
    CloudSettingsResource resources = CloudSettingsResource.ConnectionCatalog) : ICloudSettingsClient
{
    private readonly CommercialHttp _http = new(httpClient, options, credentials);

    /// <summary>
    /// On a combined value, HasFlag is true only when every one of its flags is allowed.
    /// </summary>
    public bool CanRead(CloudSettingsResource resource) =>
        resources.HasFlag(resource) || desktopBackupProbeAllowed && resource == CloudSettingsResource.Settings;

    public Task<CloudSettingsSnapshot> FetchAsync(CancellationToken cancellationToken = default) =>
        FetchAsync(CloudSettingsResource.Settings, cancellationToken);

    public Task<CloudSettingsSnapshot> PutAsync(JsonElement document, string expectedETag, CancellationToken cancellationToken = default) =>
        PutAsync(CloudSettingsResource.Settings, document, expectedETag, cancellationToken);

    /// <summary>A document never written comes back with revision 0, an empty ETag and no document.</summary>
    public async Task<CloudSettingsSnapshot> FetchAsync(CloudSettingsResource resource, CancellationToken cancellationToken = default)
    {
        if (!CanRead(resource)) throw new InvalidOperationException($"This client may not read {resource}.");
        using var response = await _http.SendAsync(HttpMethod.Get, Path(resource), null, cancellationToken);
        // Not found is not an error. It means the document has never been written.
        if (CommercialHttp.IsNotFound(response)) return new(0, "", null);
        return await ReadAsync(response, cancellationToken);
    }

    /// <summary>An empty expected ETag creates the document; a stale one raises CloudSettingsConflictException.</summary>
    public async Task<CloudSettingsSnapshot> PutAsync(CloudSettingsResource resource, JsonElement document, string expectedETag,
        CancellationToken cancellationToken = default)
    {
        // Writing checks only the granted resources, because the desktop backup probe grants
        // reading alone.
        if (!resources.HasFlag(resource)) throw new InvalidOperationException($"This client may not write {resource}.");
        using var response = await _http.SendAsync(HttpMethod.Put, Path(resource), new { document }, cancellationToken,
            headers: headers =>
            {
                // An empty ETag sends If-None-Match: * so the server only creates. Otherwise
                // If-Match makes the write fail if the document changed meanwhile.
                if (expectedETag.Length == 0) headers.IfNoneMatch.ParseAdd("*");
                else headers.IfMatch.ParseAdd(expectedETag);
            });
        // Both statuses count as a lost race. The server's current revision is passed on, or 0
        // when the body lacks it.
        if (response.StatusCode is HttpStatusCode.PreconditionFailed or HttpStatusCode.Conflict)
        {
            var body = await response.Content.ReadFromJsonAsync<JsonElement>(CommercialHttp.Json, cancellationToken);
            throw new CloudSettingsConflictException(body.TryGetProperty("revision", out var revision) ? revision.GetInt64() : 0);
        }
        return await ReadAsync(response, cancellationToken);
    }

    private static async Task<CloudSettingsSnapshot> ReadAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        await CommercialHttp.EnsureSuccessAsync(response, cancellationToken);
        var body = await response.Content.ReadFromJsonAsync<Body>(CommercialHttp.Json, cancellationToken)
            ?? throw new InvalidDataException("The settings response is empty.");
        // A success without an ETag is refused, because the next write needs it for If-Match.
        var etag = response.Headers.ETag?.ToString() ?? throw new InvalidDataException("The settings response has no ETag.");
        // A JSON null document is reported as no document.
        return new(body.Revision, etag, body.Document is { ValueKind: not JsonValueKind.Null } document ? document : null, body.UpdatedAtUtc);
    }

    private static string Path(CloudSettingsResource resource) => resource switch
    {
        CloudSettingsResource.Settings => "api/v1/settings/desktop",
        CloudSettingsResource.ConnectionCatalog => "api/v1/settings/connection-catalog",
        CloudSettingsResource.ConnectionEndpointCatalog => "api/v1/settings/connection-endpoints",
        CloudSettingsResource.SessionDesk => "api/v1/settings/session-desk",
        _ => throw new ArgumentOutOfRangeException(nameof(resource), "Exactly one settings resource is addressed at a time."),
    };

    private sealed record Body(long Revision, JsonElement? Document, DateTimeOffset? UpdatedAtUtc);
}
