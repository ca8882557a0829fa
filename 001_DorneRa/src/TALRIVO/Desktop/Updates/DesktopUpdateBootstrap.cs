/*
 * Builds the desktop update service from the assembly's metadata attributes and an embedded JSON
 * keyring, and returns a disabled service carrying a reason as soon as any check fails. Create
 * checks, in order, the updater mode, the manifest URI, the channel, the runtime identifier, the
 * keyring and finally the configuration validator. Only when every check passes does it construct
 * the real service, with an HttpClient that has a 30-second timeout. LoadKeyring reports failure
 * through its out parameter instead of throwing, so Create can turn the failure into a disabled
 * service.
 */
using TALRIVO.Updater;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace TALRIVO.Desktop.Updates;

internal static class DesktopUpdateBootstrap
{
    private const string KeyringResourceName = "DorneRa.update-keyring.json";
    /// <summary>
    /// Key ids must be 3 to 64 characters of letters, digits, dot, underscore or hyphen, so "k.1"
    /// passes but "k1" fails.
    /// </summary>
    private static readonly Regex KeyIdPattern = new("^[A-Za-z0-9._-]{3,64}$", RegexOptions.CultureInvariant);

    public static TALRIVO.Application.Updates.IDesktopUpdateService Create()
    {
        var assembly = Assembly.GetExecutingAssembly();
        // ToDictionary throws if two metadata attributes share a key, and null values become empty
        // strings.
        var metadata = assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .ToDictionary(item => item.Key, item => item.Value ?? string.Empty, StringComparer.Ordinal);
        if (metadata.GetValueOrDefault("DorneRaUpdaterMode") == "DevelopmentDisabled")
            return Disabled("Updates are disabled for this build.");
        // Only the exact value "Enforced" continues, so a missing or misspelled mode falls through
        // to this disabled result.
        if (metadata.GetValueOrDefault("DorneRaUpdaterMode") != "Enforced")
            return Disabled("Update configuration is invalid; this build will not download or apply updates.");
        if (!Uri.TryCreate(metadata.GetValueOrDefault("DorneRaUpdateManifestUri"), UriKind.Absolute, out var manifestUri))
            return Disabled("The signed update manifest URL is missing or invalid.");
        // Unknown or missing channel names map to null through the nullable cast, so the check
        // below can reject them.
        var channel = metadata.GetValueOrDefault("DorneRaUpdateChannel") switch
        {
            "Stable" => TALRIVO.Application.Updates.DesktopUpdateChannel.Stable,
            "Beta" => TALRIVO.Application.Updates.DesktopUpdateChannel.Beta,
            _ => (TALRIVO.Application.Updates.DesktopUpdateChannel?)null
        };
        if (channel is null) return Disabled("The update channel is missing or invalid.");
        var runtimeIdentifier = DesktopUpdateRuntime.ResolveCurrentRuntimeIdentifier();
        if (runtimeIdentifier is null)
            return Disabled("Automatic updates are unavailable on this platform.");
        // The error is checked rather than the dictionary, because every failure path still
        // returns an empty dictionary.
        var keyring = LoadKeyring(assembly, out var keyringError);
        if (keyringError is not null) return Disabled(keyringError);
        var configuration = new DesktopUpdateConfiguration
        {
            ManifestUri = manifestUri,
            Channel = channel.Value,
            RuntimeIdentifier = runtimeIdentifier,
            PublicKeyPemById = keyring
        };
        var validationError = DesktopUpdateConfigurationValidator.Validate(configuration);
        return validationError is null
            ? new DesktopUpdateService(configuration, new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
            : Disabled(validationError);
    }

    private static DisabledDesktopUpdateService Disabled(string reason) => new(reason);

    private static IReadOnlyDictionary<string, string> LoadKeyring(Assembly assembly, out string? error)
    {
        error = null;
        using var stream = assembly.GetManifestResourceStream(KeyringResourceName);
        // The resource must be between 1 byte and 128 KiB (131072 bytes) before any parsing is
        // attempted.
        if (stream is null || stream.Length <= 0 || stream.Length > 128 * 1024)
        {
            error = "The Ed25519 update public-key keyring is missing or invalid.";
            return new Dictionary<string, string>();
        }
        try
        {
            // These options reject trailing commas, comments and nesting deeper than 4 with
            // JsonException, which is caught below.
            using var json = JsonDocument.Parse(stream, new JsonDocumentOptions
            {
                AllowTrailingCommas = false,
                CommentHandling = JsonCommentHandling.Disallow,
                MaxDepth = 4
            });
            if (json.RootElement.ValueKind != JsonValueKind.Object)
                throw new JsonException("The keyring must be an object.");
            var keys = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var property in json.RootElement.EnumerateObject())
            {
                // JsonDocument keeps repeated property names, so TryAdd returning false catches
                // duplicate ids, and any one bad entry rejects the whole keyring.
                if (!KeyIdPattern.IsMatch(property.Name)
                    || property.Value.ValueKind != JsonValueKind.String
                    || !keys.TryAdd(property.Name, property.Value.GetString() ?? string.Empty))
                    throw new JsonException("The keyring contains an invalid or duplicate entry.");
            }
            return keys;
        }
        catch (JsonException)
        {
            error = "The Ed25519 update public-key keyring is invalid.";
            return new Dictionary<string, string>();
        }
    }
}
