/*
 * Reads build-time assembly metadata and an embedded JSON keyring to decide how commercial access
 * is gated, then builds the entitlement service, settings client and access gate. Create always
 * computes the installation registration first, so every result carries it, including disabled and
 * failed ones. A missing mode entry or the development-disabled value returns a result with no
 * gate. An unknown mode, a bad keyring or a failed validation returns an enforced result with no
 * gate and an error message. Only a fully valid setup returns a gate, service and settings client
 * sharing one HttpClient.
 */
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using TALRIVO.Application.Commercial;
using TALRIVO.Commercial;
using LocalizationService = DorneRa.Desktop.Localization.LocalizationService;

namespace DorneRa.Desktop.Commercial;

/// <summary>
/// Failures keep Mode as Enforced, so a null Gate with a non-null ConfigurationError means access
/// is blocked, not disabled.
/// </summary>
internal sealed record CommercialBootstrapResult(
    CommercialGateMode Mode,
    CommercialAccessGate? Gate,
    IEntitlementService? Service,
    ICloudSettingsClient? SettingsClient,
    InstallationRegistration Registration,
    Uri? ApiOrigin,
    string? ConfigurationError);

internal static class CommercialBootstrap
{
    private const string KeyringResourceName = "DorneRa.entitlement-keyring.json";
    /// <summary>
    /// Key ids must be 3 to 64 letters, digits, dots, underscores or hyphens; "key-2" passes, while
    /// "ab" and "a b" fail.
    /// </summary>
    private static readonly Regex KeyIdPattern = new(
        "^[A-Za-z0-9._-]{3,64}$",
        RegexOptions.CultureInvariant);

    public static CommercialBootstrapResult Create(string applicationDataDirectory)
    {
        var registration = CreateRegistration();
        var assembly = Assembly.GetExecutingAssembly();
        // Null metadata values become empty strings, so the mode comparisons below never see null;
        // duplicate keys would make ToDictionary throw.
        var metadata = assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .ToDictionary(
                item => item.Key,
                item => item.Value ?? string.Empty,
                StringComparer.Ordinal);
        if (!metadata.TryGetValue("DorneRaCommercialMode", out var modeText) ||
            modeText == "DevelopmentDisabled")
        {
            return Disabled(registration);
        }

        if (modeText != "Enforced")
        {
            return Failed(registration, "The commercial build mode is invalid. Contact IB Desk support.");
        }

        // Any keyring error is held until the configuration is built, and it takes precedence over
        // Validate's message.
        var publicKeys = LoadKeyring(assembly, out var keyringError);
        Uri? apiOrigin = null;
        if (metadata.TryGetValue("DorneRaCommercialApiBaseUri", out var apiText))
        {
            // An unparsable or relative URI leaves apiOrigin null instead of throwing.
            Uri.TryCreate(apiText, UriKind.Absolute, out apiOrigin);
        }

        var configuration = new CommercialRuntimeConfiguration
        {
            Mode = CommercialGateMode.Enforced,
            ApiBaseUri = apiOrigin,
            Issuer = metadata.GetValueOrDefault("DorneRaEntitlementIssuer"),
            Audience = metadata.GetValueOrDefault("DorneRaEntitlementAudience"),
            PublicKeysById = publicKeys,
        };
        var error = keyringError ?? configuration.Validate();
        if (error is not null)
        {
            return Failed(
                registration,
                $"This commercial build is incomplete: {error} Contact IB Desk support.");
        }

        try
        {
            // The service and settings client share this one client with a 20-second timeout; any
            // exception during construction becomes a generic failure result instead of escaping
            // Create.
            var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
            var service = configuration.CreateService(httpClient, applicationDataDirectory);
            var settingsClient = configuration.CreateSettingsClient(httpClient, applicationDataDirectory);
            return new CommercialBootstrapResult(
                CommercialGateMode.Enforced,
                new CommercialAccessGate(CommercialGateMode.Enforced, service),
                service,
                settingsClient,
                registration,
                apiOrigin,
                null);
        }
        catch (Exception)
        {
            return Failed(
                registration,
                "Secure commercial access could not be initialized. Contact IB Desk support.");
        }
    }

    private static CommercialBootstrapResult Disabled(InstallationRegistration registration) =>
        new(
            CommercialGateMode.DevelopmentDisabled,
            null,
            null,
            null,
            registration,
            null,
            null);

    private static CommercialBootstrapResult Failed(
        InstallationRegistration registration,
        string error) =>
        new(CommercialGateMode.Enforced, null, null, null, registration, null, error);

    /// <summary>
    /// On every failure this returns an empty dictionary together with a non-null error, so callers
    /// must check error rather than the count.
    /// </summary>
    private static IReadOnlyDictionary<string, string> LoadKeyring(
        Assembly assembly,
        out string? error)
    {
        error = null;
        using var stream = assembly.GetManifestResourceStream(KeyringResourceName);
        if (stream is null)
        {
            error = "the entitlement public-key keyring is missing.";
            return new Dictionary<string, string>();
        }

        // Rejects an empty resource and anything above 128 KiB (131072 bytes) before parsing.
        if (stream.Length is <= 0 or > 128 * 1024)
        {
            error = "the entitlement public-key keyring size is invalid.";
            return new Dictionary<string, string>();
        }

        try
        {
            // Comments, trailing commas or nesting deeper than 4 throw a JsonException, which the
            // catch below turns into an error.
            using var document = JsonDocument.Parse(
                stream,
                new JsonDocumentOptions
                {
                    AllowTrailingCommas = false,
                    CommentHandling = JsonCommentHandling.Disallow,
                    MaxDepth = 4,
                });
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                throw new JsonException("The keyring must be an object.");
            var keys = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var property in document.RootElement.EnumerateObject())
            {
                // TryAdd fails on a repeated name, so a duplicate id rejects the whole keyring.
                // The string-kind check runs first, so a JSON null value never reaches GetString.
                if (!KeyIdPattern.IsMatch(property.Name) ||
                    property.Value.ValueKind != JsonValueKind.String ||
                    !keys.TryAdd(property.Name, property.Value.GetString() ?? string.Empty))
                {
                    throw new JsonException("The keyring contains an invalid or duplicate key entry.");
                }
            }

            return keys;
        }
        catch (JsonException)
        {
            error = "the entitlement public-key keyring is invalid.";
            return new Dictionary<string, string>();
        }
    }

    private static InstallationRegistration CreateRegistration()
    {
        // Any platform that is neither Windows nor macOS is reported as linux.
        var platform = OperatingSystem.IsWindows()
            ? "windows"
            : OperatingSystem.IsMacOS()
                ? "macos"
                : "linux";
        // Architectures other than x64 and arm64 are labelled unsupported rather than failing.
        var architecture = RuntimeInformation.ProcessArchitecture switch
        {
            System.Runtime.InteropServices.Architecture.X64 => "x64",
            System.Runtime.InteropServices.Architecture.Arm64 => "arm64",
            _ => "unsupported",
        };
        return new InstallationRegistration
        {
            AppVersion = BuildIdentity.Version,
            Platform = platform,
            Architecture = architecture,
            MachineName = Bounded(
                Environment.MachineName, 120, "Unknown device"),
            OsVersion = Bounded(RuntimeInformation.OSDescription, 120, platform),
            Locale = Bounded(
                LocalizationService.Current.Culture.Name, 35, "en"),
            TimeZone = Bounded(TimeZoneInfo.Local.Id, 100, "UTC"),
        };
    }

    /// <summary>
    /// Null or whitespace input takes the fallback. Other input is trimmed and then cut to
    /// maximumLength, so a 130-character machine name keeps its first 120 characters.
    /// </summary>
    private static string Bounded(string value, int maximumLength, string fallback)
    {
        var trimmed = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        return trimmed.Length <= maximumLength ? trimmed : trimmed[..maximumLength];
    }
}
