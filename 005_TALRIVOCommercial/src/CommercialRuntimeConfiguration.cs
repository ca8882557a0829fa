using TALRIVO.Application.Commercial;

namespace TALRIVO.Commercial;

/// <summary>
/// The commercial settings a build carries (API origin, entitlement issuer, audience and public
/// keyring) and the services made from them once Validate finds nothing wrong.
/// </summary>
public sealed record CommercialRuntimeConfiguration
{
    public required CommercialGateMode Mode { get; init; }
    public Uri? ApiBaseUri { get; init; }
    public string? Issuer { get; init; }
    public string? Audience { get; init; }
    public IReadOnlyDictionary<string, string> PublicKeysById { get; init; } = new Dictionary<string, string>();

    /// <summary>Null when the configuration is complete; otherwise the first problem found.</summary>
    public string? Validate()
    {
        // Any mode other than Enforced is reported as a problem, so both factory methods refuse
        // it.
        if (Mode != CommercialGateMode.Enforced)
            return "the commercial mode is not enforced.";
        // Only HTTPS passes here, with no loopback exception for development.
        if (ApiBaseUri is not { IsAbsoluteUri: true, Scheme: "https" } uri || !string.IsNullOrEmpty(uri.UserInfo))
            return "the commercial API address is missing or not HTTPS.";
        if (string.IsNullOrWhiteSpace(Issuer) || string.IsNullOrWhiteSpace(Audience))
            return "the entitlement issuer or audience is missing.";
        if (PublicKeysById.Count == 0)
            return "the entitlement public-key keyring is empty.";
        // Every keyring entry must parse as an Ed25519 public key. One bad entry fails the whole
        // configuration.
        return PublicKeysById.Values.All(pem => EntitlementVerifier.ReadPublicKey(pem) is not null)
            ? null
            : "the entitlement keyring must contain only Ed25519 public keys.";
    }

    public EntitlementService CreateService(HttpClient httpClient, string applicationDataDirectory)
    {
        // A passing validation is what makes the null-forgiving reads of Issuer, Audience and
        // ApiBaseUri hold.
        if (Validate() is { } error) throw new InvalidOperationException(error);
        return new EntitlementService(
            new CommercialApiClient(httpClient, Options()),
            PlatformInstallationCredentialStore.CreateDefault(applicationDataDirectory),
            new EntitlementVerifier(new EntitlementIssuerIdentity(Issuer!, Audience!), PublicKeysById));
    }

    public ICloudSettingsClient CreateSettingsClient(HttpClient httpClient, string applicationDataDirectory)
    {
        if (Validate() is { } error) throw new InvalidOperationException(error);
        // This client is limited to the desktop settings document.
        return new CommercialSettingsApiClient(httpClient, Options(),
            PlatformInstallationCredentialStore.CreateDefault(applicationDataDirectory),
            resources: CloudSettingsResource.Settings);
    }

    private CommercialApiOptions Options() => new() { BaseUri = ApiBaseUri! };
}
