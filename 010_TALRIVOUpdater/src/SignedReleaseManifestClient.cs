using System.Security.Cryptography;
using System.Text.Json;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.OpenSsl;
using TALRIVO.Application.Updates;

namespace TALRIVO.Updater;

/// <summary>One file named by the signed manifest: its HTTPS address, exact size and SHA-256.</summary>
public sealed record ProductArtifact(Uri Url, long Size, string Sha256);

/// <summary>The platform entry of a manifest whose Ed25519 signature checked out.</summary>
public sealed record VerifiedReleaseManifest(
    DesktopUpdateProduct Product,
    DesktopUpdateChannel Channel,
    string Version,
    string RuntimeIdentifier,
    string UpdateChannel,
    ProductArtifact Feed,
    IReadOnlyDictionary<string, ProductArtifact> Packages);

/// <summary>
/// Reads the channel manifest: a JSON envelope { "keyId", "payload" (base64 JSON), "signature"
/// (base64 Ed25519 over the payload bytes) }. Only the payload is trusted, and only after the
/// signature verifies under a key of the configured keyring.
/// </summary>
public sealed class SignedReleaseManifestClient(HttpClient httpClient)
{
    /// <summary>
    /// 1 MiB, or 1,048,576 bytes.
    /// </summary>
    private const long MaximumManifestBytes = 1024 * 1024;
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public async Task<VerifiedReleaseManifest> GetVerifiedAsync(
        DesktopUpdateConfiguration configuration, CancellationToken cancellationToken = default)
    {
        if (DesktopUpdateConfigurationValidator.Validate(configuration) is { } error)
            throw new UpdateSecurityException(error);
        using var response = await httpClient.GetAsync(configuration.ManifestUri,
            HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        // Checks the address of the final request, after any redirects, and falls back to the
        // configured address.
        RequireHttps(response.RequestMessage?.RequestUri ?? configuration.ManifestUri);
        response.EnsureSuccessStatusCode();
        // A missing Content-Length compares false and passes. The length is checked again once the
        // body has been read.
        if (response.Content.Headers.ContentLength > MaximumManifestBytes)
            throw new UpdateSecurityException("The update manifest is too large.");
        var bytes = await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        if (bytes.Length > MaximumManifestBytes)
            throw new UpdateSecurityException("The update manifest is too large.");
        return Verify(configuration, bytes);
    }

    public static VerifiedReleaseManifest Verify(DesktopUpdateConfiguration configuration, byte[] envelopeBytes)
    {
        Envelope envelope;
        byte[] payload, signature;
        try
        {
            envelope = JsonSerializer.Deserialize<Envelope>(envelopeBytes, Json)
                ?? throw new JsonException("empty");
            payload = Convert.FromBase64String(envelope.Payload);
            signature = Convert.FromBase64String(envelope.Signature);
        }
        catch (Exception exception) when (exception is JsonException or FormatException or ArgumentNullException)
        {
            throw new UpdateSecurityException("The update manifest envelope is malformed.");
        }

        // A missing keyId is looked up as the empty string.
        if (!configuration.PublicKeyPemById.TryGetValue(envelope.KeyId ?? "", out var pem))
            throw new UpdateSecurityException("The update manifest is signed by an unknown key.");
        using (var reader = new StringReader(pem))
        {
            var signer = new Ed25519Signer();
            signer.Init(false, (Ed25519PublicKeyParameters)new PemReader(reader).ReadObject());
            signer.BlockUpdate(payload, 0, payload.Length);
            // Ed25519 signatures are exactly 64 bytes; any other length is rejected before
            // verification.
            if (signature.Length != 64 || !signer.VerifySignature(signature))
                throw new UpdateSecurityException("The update manifest signature is invalid.");
        }

        Payload manifest;
        try
        {
            // The payload is parsed only after its signature has verified.
            manifest = JsonSerializer.Deserialize<Payload>(payload, Json) ?? throw new JsonException("empty");
        }
        catch (JsonException)
        {
            throw new UpdateSecurityException("The signed update manifest is malformed.");
        }

        // A manifest signed for another product, channel or platform is never used for this one.
        if (!string.Equals(manifest.Product, configuration.Product.ToString(), StringComparison.OrdinalIgnoreCase) ||
            manifest.Channel != DesktopUpdateRuntime.FormatChannel(configuration.Channel) ||
            manifest.Platforms?.GetValueOrDefault(configuration.RuntimeIdentifier) is not { } platform)
            throw new UpdateSecurityException("The signed manifest does not cover this product, channel or platform.");
        // Every version string is parsed and then re-serialized in full form before use.
        var version = ReleaseVersion.Parse(manifest.Version ?? "").ToFullString();
        if (string.IsNullOrWhiteSpace(platform.UpdateChannel) || platform.Feed is null || platform.Packages is not { Count: > 0 })
            throw new UpdateSecurityException("The signed platform entry is incomplete.");
        return new VerifiedReleaseManifest(configuration.Product, configuration.Channel, version,
            configuration.RuntimeIdentifier, platform.UpdateChannel, Artifact(platform.Feed),
            platform.Packages.ToDictionary(item => item.Key, item => Artifact(item.Value), StringComparer.Ordinal));
    }

    private static ProductArtifact Artifact(ArtifactEntry entry)
    {
        // A hash must be exactly 64 lowercase hex characters, one accepted spelling of a SHA-256.
        // A size of 0 is allowed.
        if (!Uri.TryCreate(entry.Url, UriKind.Absolute, out var url) || entry.Size < 0 ||
            entry.Sha256 is not { Length: 64 } hash || !hash.All(Uri.IsHexDigit) || hash != hash.ToLowerInvariant())
            throw new UpdateSecurityException("A signed artifact entry is invalid.");
        RequireHttps(url);
        return new ProductArtifact(url, entry.Size, hash);
    }

    private static void RequireHttps(Uri uri)
    {
        // Addresses carrying user info are rejected along with non-HTTPS ones.
        if (!uri.IsAbsoluteUri || uri.Scheme != Uri.UriSchemeHttps || !string.IsNullOrEmpty(uri.UserInfo))
            throw new UpdateSecurityException("An update address left the trusted HTTPS boundary.");
    }

    private sealed record Envelope(string? KeyId, string Payload, string Signature);
    private sealed record ArtifactEntry(string Url, long Size, string Sha256);
    private sealed record PlatformEntry(string UpdateChannel, ArtifactEntry Feed, Dictionary<string, ArtifactEntry> Packages);
    private sealed record Payload(string Product, string Channel, string Version, Dictionary<string, PlatformEntry> Platforms);
}
