using TALRIVO.Application.Updates;

namespace TALRIVO.Updater;

public sealed record DesktopUpdateConfiguration
{
    public required Uri ManifestUri { get; init; }

    public required DesktopUpdateChannel Channel { get; init; }

    public required string RuntimeIdentifier { get; init; }

    /// <summary>
    /// Maps each key id to the public key text it names.
    /// </summary>
    public required IReadOnlyDictionary<string, string> PublicKeyPemById { get; init; }
}
