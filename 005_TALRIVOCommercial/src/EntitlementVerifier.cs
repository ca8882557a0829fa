using System.Text.Json;
using System.Text.Json.Serialization;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.OpenSsl;
using TALRIVO.Application.Commercial;

namespace TALRIVO.Commercial;

/// <summary>Who signs entitlements and for whom; both must match every token.</summary>
public sealed record EntitlementIssuerIdentity(string Issuer, string Audience)
{
    public Guid BootstrapInstallationId { get; init; }
}

public enum EntitlementVerificationFailureKind
{
    Malformed,
    UntrustedSignature,
    Mismatch,
}

public sealed class EntitlementVerificationException(
    string message,
    EntitlementVerificationFailureKind failureKind = EntitlementVerificationFailureKind.Mismatch) : Exception(message)
{
    public EntitlementVerificationFailureKind FailureKind { get; } = failureKind;
}

/// <summary>
/// Checks a server-signed entitlement: the token is "base64url(payload JSON).base64url(Ed25519
/// signature over those payload bytes)", signed by a key of the shipped keyring. Nothing in the
/// token is trusted before the signature verifies.
/// </summary>
public sealed class EntitlementVerifier
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };
    private readonly IReadOnlyDictionary<string, string> _publicKeysById;

    public EntitlementVerifier(EntitlementIssuerIdentity issuerIdentity, IReadOnlyDictionary<string, string> publicKeysById)
    {
        IssuerIdentity = issuerIdentity;
        _publicKeysById = publicKeysById;
    }

    public EntitlementIssuerIdentity IssuerIdentity { get; }

    public EntitlementSnapshot Verify(SignedEntitlement signed, Guid installationId)
    {
        ArgumentNullException.ThrowIfNull(signed);
        // The key is chosen by id before anything else. An unknown id fails as an untrusted
        // signature.
        if (!_publicKeysById.TryGetValue(signed.KeyId ?? "", out var pem))
            throw new EntitlementVerificationException("The entitlement is signed by an unknown key.", EntitlementVerificationFailureKind.UntrustedSignature);
        var parts = (signed.Token ?? "").Split('.');
        byte[] payload, signature;
        try
        {
            // Exactly one dot is allowed. Any other part count is malformed, the same as bad
            // base64.
            if (parts.Length != 2) throw new FormatException();
            payload = Base64Url(parts[0]);
            signature = Base64Url(parts[1]);
        }
        catch (FormatException)
        {
            throw new EntitlementVerificationException("The entitlement token is malformed.", EntitlementVerificationFailureKind.Malformed);
        }

        // Ed25519 signatures are 64 bytes, so any other length is rejected before verifying.
        if (signature.Length != 64 || !VerifySignature(pem, payload, signature))
            throw new EntitlementVerificationException("The entitlement signature is invalid.", EntitlementVerificationFailureKind.UntrustedSignature);

        Claims claims;
        try
        {
            // Parsed only after the signature holds. A JSON null payload counts as malformed.
            claims = JsonSerializer.Deserialize<Claims>(payload, Json) ?? throw new JsonException();
        }
        catch (JsonException)
        {
            throw new EntitlementVerificationException("The signed entitlement JSON payload is malformed.", EntitlementVerificationFailureKind.Malformed);
        }

        // The signed claims decide; the unsigned copies beside the token must agree with them.
        if (claims.Issuer != IssuerIdentity.Issuer || claims.Audience != IssuerIdentity.Audience)
            throw new EntitlementVerificationException("The entitlement was issued for another product.");
        // Guid.Empty never matches, even when the claims carry it too.
        if (claims.InstallationId != installationId || installationId == Guid.Empty)
            throw new EntitlementVerificationException("The entitlement belongs to another installation.");
        // The envelope's copies must equal the signed values, so no unsigned value differs from
        // what was signed.
        if (claims.Status != signed.Status || claims.ExpiresAtUtc != signed.ExpiresAtUtc || claims.OfflineUntilUtc != signed.OfflineUntilUtc)
            throw new EntitlementVerificationException("The entitlement envelope differs from its signed claims.");
        // A payload without features gives an empty list rather than null.
        return new EntitlementSnapshot
        {
            EntitlementId = claims.EntitlementId,
            InstallationId = claims.InstallationId,
            Status = claims.Status,
            IssuedAtUtc = claims.IssuedAtUtc,
            ExpiresAtUtc = claims.ExpiresAtUtc,
            OfflineUntilUtc = claims.OfflineUntilUtc,
            PaidThroughUtc = claims.PaidThroughUtc,
            Features = claims.Features ?? [],
        };
    }

    /// <summary>
    /// Parses a keyring entry as an Ed25519 public key; anything else is refused.
    /// </summary>
    public static Ed25519PublicKeyParameters? ReadPublicKey(string pem)
    {
        // A PEM holding a private key is refused outright, so the keyring carries public keys
        // only.
        if (pem.Contains("PRIVATE KEY", StringComparison.Ordinal)) return null;
        try
        {
            using var reader = new StringReader(pem);
            // Any other key type or unparsable text gives null rather than throwing.
            return new PemReader(reader).ReadObject() as Ed25519PublicKeyParameters;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static bool VerifySignature(string pem, byte[] payload, byte[] signature)
    {
        // An entry that does not parse fails verification instead of throwing.
        if (ReadPublicKey(pem) is not { } key) return false;
        var signer = new Ed25519Signer();
        signer.Init(false, key);
        signer.BlockUpdate(payload, 0, payload.Length);
        return signer.VerifySignature(signature);
    }

    private static byte[] Base64Url(string value)
    {
        // Converts base64url to base64 by swapping the URL characters and restoring padding. For
        // example, 22 characters get two '=' to reach 24.
        var text = value.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
    }

    /// <summary>
    /// iss and aud use their short names. The other claims use camelCase web names.
    /// </summary>
    private sealed record Claims(
        [property: JsonPropertyName("iss")] string Issuer,
        [property: JsonPropertyName("aud")] string Audience,
        Guid EntitlementId,
        Guid InstallationId,
        EntitlementAccessStatus Status,
        DateTimeOffset IssuedAtUtc,
        DateTimeOffset ExpiresAtUtc,
        DateTimeOffset OfflineUntilUtc,
        DateTimeOffset? PaidThroughUtc,
        IReadOnlyList<string>? Features);
}
