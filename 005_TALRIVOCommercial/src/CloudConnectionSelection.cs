using System.Text.Json;
using System.Text.Json.Nodes;
using TALRIVO.Application.Commercial;

namespace TALRIVO.Commercial;

/// <summary>
/// The connection each installation uses, kept per installation id in the connection-endpoint
/// document, with a local copy for when the service cannot be reached.
/// </summary>
public sealed class CloudConnectionSelection(CommercialSettingsApiClient resources, string cachePath,
    Func<CancellationToken, Task<Guid?>> installationId) : IConnectionSelection
{
    public async Task<JsonElement?> LoadAsync(CancellationToken cancellationToken = default)
    {
        // The cache is read first so it can answer when there is no installation id or the service
        // fails.
        var cached = await JsonFile.ReadAsync<JsonElement?>(cachePath, cancellationToken);
        // Without an installation id, only the local copy is used.
        if (await installationId(cancellationToken) is not { } id) return cached;
        try
        {
            // Only HTTP failures and timeouts not caused by this token are swallowed. Other
            // exceptions reach the caller.
            var remote = await resources.FetchAsync(CloudSettingsResource.ConnectionEndpointCatalog, cancellationToken);
            if (remote.Document is { } document && document.TryGetProperty("installations", out var all) &&
                all.TryGetProperty(id.ToString("D"), out var mine))
            {
                // Clone detaches the element from the fetched document before it is stored and
                // returned.
                await JsonFile.WriteAsync<JsonElement?>(cachePath, mine.Clone(), cancellationToken);
                return mine.Clone();
            }
        }
        catch (Exception error) when (error is HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested) { }
        // This is also reached when the remote document has no entry for this installation.
        return cached;
    }

    public async Task SaveAsync(JsonElement connection, CancellationToken cancellationToken = default)
    {
        // The local copy is written before any network call, so it survives a failed upload.
        await JsonFile.WriteAsync<JsonElement?>(cachePath, connection, cancellationToken);
        if (await installationId(cancellationToken) is not { } id) return;
        // One retry after a conflict re-reads the document, so another installation's entry is
        // never overwritten with a stale copy.
        for (var attempt = 0; ; attempt++)
        {
            // Each attempt fetches again. A second conflict is not caught and reaches the caller.
            var remote = await resources.FetchAsync(CloudSettingsResource.ConnectionEndpointCatalog, cancellationToken);
            // The whole document is edited as a mutable tree, so other installations' entries are
            // kept.
            var document = remote.Document is { } existing ? JsonNode.Parse(existing.GetRawText())!.AsObject() : new JsonObject();
            if (document["installations"] is not JsonObject installations) document["installations"] = installations = new JsonObject();
            installations[id.ToString("D")] = JsonNode.Parse(connection.GetRawText());
            try
            {
                await resources.PutAsync(CloudSettingsResource.ConnectionEndpointCatalog,
                    JsonSerializer.SerializeToElement(document), remote.ETag, cancellationToken);
                return;
            }
            catch (CloudSettingsConflictException) when (attempt == 0) { }
        }
    }
}
