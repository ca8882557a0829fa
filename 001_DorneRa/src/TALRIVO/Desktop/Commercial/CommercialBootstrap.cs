/*
 * Builds the desktop app's commercial licensing setup from assembly metadata and an embedded
 * public-key keyring. Create first describes the local installation, then reads the build mode. A
 * missing or development mode returns a disabled result. Only "Enforced" goes on to load keys,
 * read the API base URI and validate the configuration, and then builds a service and settings
 * client that share one HttpClient. A separate launcher hands https links to the operating system
 * shell.
 */
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using TALRIVO.Application.Commercial;
using TALRIVO.Commercial;

namespace TALRIVO.Desktop.Commercial;

internal static class CommercialBootstrap
{
    private const string KeyringResourceName = "DorneRa.entitlement-keyring.json";
    private static readonly Regex KeyIdPattern = new("^[A-Za-z0-9._-]{3,64}$", RegexOptions.CultureInvariant);

    public static CommercialBootstrapResult Create(string applicationDataDirectory)
    {
        var registration = CreateRegistration();
        var assembly = Assembly.GetExecutingAssembly();
        // ToDictionary throws if two metadata attributes share a key, so duplicate keys abort
        // Create instead of one value being picked.
        var metadata = assembly.GetCustomAttributes<AssemblyMetadataAttribute>().ToDictionary(
            item => item.Key,
            item => item.Value ?? string.Empty,
            StringComparer.Ordinal);
        var modeValue = metadata.GetValueOrDefault("DorneRaCommercialMode");
        // A build with no mode attribute counts as development-disabled, not as an error.
        if (modeValue is null or "DevelopmentDisabled")
        {
            return Disabled(registration);
        }

        // Any value other than the two known modes produces a failed result, not a disabled one.
        if (modeValue != "Enforced")
        {
            return Failed(registration, "The commercial build mode is invalid. Contact DorneRa support.");
        }

        var keys = LoadKeyring(assembly, out var keyringError);
        // An absent or relative URI becomes null here, and Validate decides whether that is
        // acceptable.
        var apiBaseUri = metadata.TryGetValue("DorneRaCommercialApiBaseUri", out var apiBaseText)
            && Uri.TryCreate(apiBaseText, UriKind.Absolute, out var parsedApiBaseUri)
                ? parsedApiBaseUri
                : null;
        var configuration = new CommercialRuntimeConfiguration
        {
            Mode = CommercialGateMode.Enforced,
            ApiBaseUri = apiBaseUri,
            Issuer = metadata.GetValueOrDefault("DorneRaEntitlementIssuer"),
            Audience = metadata.GetValueOrDefault("DorneRaEntitlementAudience"),
            PublicKeysById = keys
        };
        // A keyring error takes precedence, so its message replaces whatever Validate would
        // report.
        var validationError = keyringError ?? configuration.Validate();
        if (validationError is not null)
        {
            return Failed(registration, "This commercial build is incomplete: " + validationError + " Contact DorneRa support.");
        }

        try
        {
            // The service and settings client share this one client with a 20-second timeout. Any
            // exception while building them becomes a generic failure result instead of
            // propagating.
            var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
            var service = configuration.CreateService(client, applicationDataDirectory);
            var settings = configuration.CreateSettingsClient(client, applicationDataDirectory);
            var gate = new CommercialAccessGate(CommercialGateMode.Enforced, service);
            return new CommercialBootstrapResult(CommercialGateMode.Enforced, gate, service, settings, registration);
        }
        catch (Exception)
        {
            return Failed(registration, "Secure commercial access could not be initialized. Contact DorneRa support.");
        }
    }

    private static CommercialBootstrapResult Disabled(InstallationRegistration registration) =>
        new(CommercialGateMode.DevelopmentDisabled, null, null, null, registration);

    /// <summary>
    /// Failed results still report Enforced mode with no gate, so the mode alone does not tell a
    /// working gate from a failed one.
    /// </summary>
    private static CommercialBootstrapResult Failed(InstallationRegistration registration, string error) =>
        new(CommercialGateMode.Enforced, null, null, null, registration, error);

    /// <summary>
    /// Every failure path returns an empty map and sets error. A well-formed "{}" also yields an
    /// empty map but with no error, which leaves that case to Validate.
    /// </summary>
    private static IReadOnlyDictionary<string, string> LoadKeyring(Assembly assembly, out string? error)
    {
        error = null;
        using var stream = assembly.GetManifestResourceStream(KeyringResourceName);
        if (stream is null)
        {
            error = "the entitlement public-key keyring is missing.";
            return new Dictionary<string, string>();
        }

        // Size must be between 1 byte and 128 KiB (131072 bytes) before any parsing happens.
        if (stream.Length <= 0 || stream.Length > 128 * 1024)
        {
            error = "the entitlement public-key keyring size is invalid.";
            return new Dictionary<string, string>();
        }

        try
        {
            // Strict parsing allows no comments, no trailing commas and a depth of at most 4. Any
            // violation throws JsonException, which the catch below turns into the invalid-keyring
            // message.
            using var document = JsonDocument.Parse(stream, new JsonDocumentOptions
            {
                AllowTrailingCommas = false,
                CommentHandling = JsonCommentHandling.Disallow,
                MaxDepth = 4
            });
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                throw new JsonException("The keyring must be an object.");
            }

            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var property in document.RootElement.EnumerateObject())
            {
                // Each name must be 3 to 64 characters from letters, digits, dot, underscore or
                // hyphen, and each value must be a string. JsonDocument keeps repeated property
                // names, so TryAdd returning false is what rejects them, and one bad entry
                // discards the whole keyring.
                if (!KeyIdPattern.IsMatch(property.Name) || property.Value.ValueKind != JsonValueKind.String
                    || !result.TryAdd(property.Name, property.Value.GetString() ?? string.Empty))
                {
                    throw new JsonException("The keyring contains an invalid or duplicate key entry.");
                }
            }

            return result;
        }
        catch (JsonException)
        {
            error = "the entitlement public-key keyring is invalid.";
            return new Dictionary<string, string>();
        }
    }

    private static InstallationRegistration CreateRegistration()
    {
        // Any platform that is neither Windows nor macOS is reported as "linux".
        var platform = OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsMacOS() ? "macos" : "linux";
        var architecture = RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.X64 => "x64",
            Architecture.Arm64 => "arm64",
            _ => "unsupported"
        };
        return new InstallationRegistration
        {
            AppVersion = BuildIdentity.Version,
            Platform = platform,
            Architecture = architecture,
            MachineName = Bounded(Environment.MachineName, 120, "Unknown device"),
            OsVersion = Bounded(RuntimeInformation.OSDescription, 120, platform),
            Locale = Bounded(System.Globalization.CultureInfo.CurrentUICulture.Name, 35, "en"),
            TimeZone = Bounded(TimeZoneInfo.Local.Id, 100, "UTC")
        };
    }

    /// <summary>
    /// For example, Bounded("  ", 35, "en") returns "en", and a 150-character machine name is
    /// trimmed and then cut to its first 120 characters.
    /// </summary>
    private static string Bounded(string value, int maximumLength, string fallback)
    {
        var trimmed = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        return trimmed.Length <= maximumLength ? trimmed : trimmed[..maximumLength];
    }
}

internal sealed class DesktopUriLauncher : IExternalUriLauncher
{
    public void Open(Uri uri)
    {
        // Relative URIs, schemes other than https, and URIs carrying user info are refused before
        // reaching the shell.
        if (!uri.IsAbsoluteUri || uri.Scheme != Uri.UriSchemeHttps || !string.IsNullOrEmpty(uri.UserInfo))
        {
            throw new InvalidOperationException("Only trusted HTTPS activation links can be opened.");
        }

        // UseShellExecute lets the operating system open the address with its default handler.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri)
        {
            UseShellExecute = true
        });
    }
}
