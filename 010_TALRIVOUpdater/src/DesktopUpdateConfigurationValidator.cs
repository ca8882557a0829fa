/*
 * Checks a DesktopUpdateConfiguration and returns the first problem as a message, or null when
 * every check passes. The checks run in this order: the manifest URL, the runtime identifier, the
 * manifest file name against the channel, then each keyring entry. Every key must parse through
 * BouncyCastle's PEM reader as an Ed25519 public key.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;

namespace TALRIVO.Updater;

public static class DesktopUpdateConfigurationValidator
{
    public static string? Validate(DesktopUpdateConfiguration configuration)
    {
        if (!configuration.ManifestUri.IsAbsoluteUri ||
            configuration.ManifestUri.Scheme != Uri.UriSchemeHttps ||
            !string.IsNullOrEmpty(configuration.ManifestUri.UserInfo))
        {
            return "Updater enforcement requires an absolute HTTPS manifest URL without embedded credentials.";
        }

        // These are the same four strings that
        // DesktopUpdateRuntime.ResolveCurrentRuntimeIdentifier can return.
        if (configuration.RuntimeIdentifier is not ("win-x64" or "osx-x64" or "osx-arm64" or "linux-x64"))
        {
            return "Updater enforcement requires a supported runtime identifier.";
        }

        // For example, the Beta channel requires the URL path to end in "dornera-beta.json", which
        // ties the manifest to its channel.
        string expectedManifestName = "dornera-" + DesktopUpdateRuntime.FormatChannel(configuration.Channel) + ".json";
        if (!Path.GetFileName(configuration.ManifestUri.AbsolutePath).Equals(
            expectedManifestName, StringComparison.Ordinal))
        {
            return "The updater manifest filename does not match its selected channel.";
        }

        if (configuration.PublicKeyPemById.Count == 0)
        {
            return "Updater enforcement requires an Ed25519 release public-key keyring.";
        }

        foreach ((string keyId, string publicKeyPem) in configuration.PublicKeyPemById)
        {
            // Key ids must be 3 to 64 characters long. Text containing "PRIVATE KEY" is rejected
            // before any parsing.
            if (string.IsNullOrWhiteSpace(keyId) ||
                keyId.Length is < 3 or > 64 ||
                publicKeyPem.Contains("PRIVATE KEY", StringComparison.Ordinal))
            {
                return "The updater public-key keyring contains an invalid entry.";
            }

            try
            {
                using StringReader reader = new(publicKeyPem);
                // A PEM that holds another key type fails here, and so does text with no PEM
                // block, for which ReadObject yields null.
                if (new PemReader(reader).ReadObject() is not Ed25519PublicKeyParameters)
                {
                    return "The updater keyring must contain only Ed25519 public keys.";
                }
            }
            catch (Exception)
            {
                // A parser exception becomes a returned message, so Validate reports the problem
                // instead of throwing.
                return "The updater keyring contains an invalid Ed25519 public key.";
            }
        }

        return null;
    }
}
