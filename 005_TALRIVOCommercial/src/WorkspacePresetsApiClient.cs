using TALRIVO.Domain;

namespace TALRIVO.Commercial;

/// <summary>The workspace-preset endpoints of the commercial API.</summary>
public sealed class WorkspacePresetsApiClient(HttpClient httpClient, CommercialApiOptions options, IInstallationCredentialStore credentials)
{
    private readonly CommercialHttp _http = new(httpClient, options, credentials);

    /// <summary>
    /// Only the presets of this single response are returned.
    /// </summary>
    public async Task<IReadOnlyList<WorkspacePreset>> ListAsync(CancellationToken cancellationToken = default) =>
        (await _http.SendJsonAsync<Page>(HttpMethod.Get, "api/v1/workspace-presets", null, cancellationToken)).Presets;

    public async Task PutAsync(WorkspacePreset preset, CancellationToken cancellationToken = default)
    {
        // Preset ids are free strings and are escaped so that a slash or space stays within one
        // path segment.
        using var response = await _http.SendAsync(HttpMethod.Put, $"api/v1/workspace-presets/{Uri.EscapeDataString(preset.Id)}", preset, cancellationToken);
        await CommercialHttp.EnsureSuccessAsync(response, cancellationToken);
    }

    public async Task DeleteAsync(string id, CancellationToken cancellationToken = default)
    {
        using var response = await _http.SendAsync(HttpMethod.Delete, $"api/v1/workspace-presets/{Uri.EscapeDataString(id)}", null, cancellationToken);
        // A 404 counts as already deleted, so repeating a delete succeeds.
        if (!CommercialHttp.IsNotFound(response)) await CommercialHttp.EnsureSuccessAsync(response, cancellationToken);
    }

    private sealed record Page(IReadOnlyList<WorkspacePreset> Presets);
}
