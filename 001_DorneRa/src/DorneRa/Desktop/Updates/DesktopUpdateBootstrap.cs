/*
 * Builds the desktop update service from the executing assembly's metadata attributes, returning a
 * disabled service that carries a reason message whenever a check fails. Create checks, in order,
 * the updater mode, manifest URI, channel, runtime identifier, public keyring and the validator's
 * verdict. The first failure wins and later checks are not run.
 */
using System.Net.Http;
using System.Reflection;
using TALRIVO.Application.Updates;
using TALRIVO.Updater;

namespace DorneRa.Desktop.Updates;

internal static class DesktopUpdateBootstrap
{
    /// <summary>
    /// Scans every metadata attribute with Any, so unlike Create it tolerates repeated keys; the
    /// key and value must both match exactly, comparing ordinally and case-sensitively.
    /// </summary>
    public static bool IsDevelopmentBuild =>
        System.Reflection.Assembly.GetExecutingAssembly()
            .GetCustomAttributes<System.Reflection.AssemblyMetadataAttribute>()
            .Any(item => string.Equals(item.Key, "DorneRaUpdaterMode", StringComparison.Ordinal) &&
                         string.Equals(item.Value, "DevelopmentDisabled", StringComparison.Ordinal));

    public static IDesktopUpdateService Create()
    {
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        // ToDictionary throws if two attributes share a key; null attribute values become empty
        // strings.
        var metadata = assembly.GetCustomAttributes<System.Reflection.AssemblyMetadataAttribute>()
            .ToDictionary(item => item.Key, item => item.Value ?? string.Empty, StringComparer.Ordinal);

        var mode = metadata.GetValueOrDefault("DorneRaUpdaterMode");
        if (mode == "DevelopmentDisabled")
        {
            return Disabled("Updates are disabled for this build.");
        }

        // Only the exact value Enforced proceeds; a missing key yields null here and also lands in
        // this branch.
        if (mode != "Enforced")
        {
            return Disabled("Update configuration is invalid; this build will not download or apply updates.");
        }

        // A missing key passes null, and a relative address fails TryCreate just as a malformed
        // one does.
        if (!Uri.TryCreate(metadata.GetValueOrDefault("DorneRaUpdateManifestUri"), UriKind.Absolute, out var manifestUri))
        {
            return Disabled("The signed update manifest URL is missing or invalid.");
        }

        // Matching is case-sensitive, so stable or an absent key maps to null.
        var channel = metadata.GetValueOrDefault("DorneRaUpdateChannel") switch
        {
            "Stable" => DesktopUpdateChannel.Stable,
            "Beta" => DesktopUpdateChannel.Beta,
            _ => (DesktopUpdateChannel?)null
        };
        if (channel is null)
        {
            return Disabled("The update channel is missing or invalid.");
        }

        var runtimeIdentifier = DesktopUpdateRuntime.ResolveCurrentRuntimeIdentifier();
        if (runtimeIdentifier is null)
        {
            return Disabled("Automatic updates are unavailable on this platform.");
        }

        var publicKeys = UpdatePublicKeyring.LoadKeyring(assembly, out var keyError);
        if (keyError is not null)
        {
            return Disabled(keyError);
        }

        var configuration = new DesktopUpdateConfiguration
        {
            ManifestUri = manifestUri,
            Channel = channel.Value,
            RuntimeIdentifier = runtimeIdentifier,
            PublicKeyPemById = publicKeys
        };
        var configurationError = DesktopUpdateConfigurationValidator.Validate(configuration);
        if (configurationError is not null)
        {
            return Disabled(configurationError);
        }

        return new DesktopUpdateService(configuration, new HttpClient { Timeout = TimeSpan.FromSeconds(30) });
    }

    private static DisabledDesktopUpdateService Disabled(string reason) => new(reason);
}
