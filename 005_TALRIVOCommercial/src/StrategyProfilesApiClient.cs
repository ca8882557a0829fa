using TALRIVO.Domain;

namespace TALRIVO.Commercial;

/// <summary>The strategy-profile endpoints of the commercial API.</summary>
public sealed class StrategyProfilesApiClient(HttpClient httpClient, CommercialApiOptions options, IInstallationCredentialStore credentials)
{
    private readonly CommercialHttp _http = new(httpClient, options, credentials);

    /// <summary>
    /// Only the profiles of this single response are returned.
    /// </summary>
    public async Task<IReadOnlyList<StrategyProfile>> ListAsync(CancellationToken cancellationToken = default) =>
        (await _http.SendJsonAsync<Page>(HttpMethod.Get, "api/v1/strategy-profiles", null, cancellationToken)).Profiles;

    public async Task PutAsync(StrategyProfile profile, CancellationToken cancellationToken = default)
    {
        // The id uses format "D", the hyphenated 36-character form, as one route segment.
        using var response = await _http.SendAsync(HttpMethod.Put, $"api/v1/strategy-profiles/{profile.Id:D}", profile, cancellationToken);
        await CommercialHttp.EnsureSuccessAsync(response, cancellationToken);
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        using var response = await _http.SendAsync(HttpMethod.Delete, $"api/v1/strategy-profiles/{id:D}", null, cancellationToken);
        // A 404 counts as already deleted, so repeating a delete succeeds.
        if (!CommercialHttp.IsNotFound(response)) await CommercialHttp.EnsureSuccessAsync(response, cancellationToken);
    }

    private sealed record Page(IReadOnlyList<StrategyProfile> Profiles);
}
