using TALRIVO.Application.Commercial;

namespace TALRIVO.Commercial;

/// <summary>The licence endpoints of the commercial API.</summary>
public sealed class CommercialApiClient(HttpClient httpClient, CommercialApiOptions options) : ICommercialApiClient
{
    /// <summary>
    /// Built without a credential store, so every call authenticates only with the token passed in,
    /// if any.
    /// </summary>
    private readonly CommercialHttp _http = new(httpClient, options);

    /// <summary>
    /// Registration sends no bearer token.
    /// </summary>
    public Task<RegistrationApiResult> RegisterAsync(InstallationRegistration registration, CancellationToken cancellationToken) =>
        _http.SendJsonAsync<RegistrationApiResult>(HttpMethod.Post, "api/v1/installations", registration, cancellationToken);

    /// <summary>
    /// The id is written in the D format, hyphenated and without braces.
    /// </summary>
    public Task<EntitlementApiResult> CheckAsync(Guid installationId, string installationToken, string appVersion,
        Guid? currentEntitlementId, CancellationToken cancellationToken) =>
        _http.SendJsonAsync<EntitlementApiResult>(HttpMethod.Post, $"api/v1/installations/{installationId:D}/entitlement",
            new { appVersion, currentEntitlementId }, cancellationToken, installationToken);

    public Task<PairingChallenge> CreatePairingAsync(string installationToken, CancellationToken cancellationToken) =>
        _http.SendJsonAsync<PairingChallenge>(HttpMethod.Post, "api/v1/pairings", new { }, cancellationToken, installationToken);

    public Task<PairingApiResult> GetPairingAsync(Guid pairingId, string installationToken, CancellationToken cancellationToken) =>
        _http.SendJsonAsync<PairingApiResult>(HttpMethod.Get, $"api/v1/pairings/{pairingId:D}", null, cancellationToken, installationToken);
}
