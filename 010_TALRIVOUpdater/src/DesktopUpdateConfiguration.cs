using TALRIVO.Application.Updates;

namespace TALRIVO.Updater;

public sealed record DesktopUpdateConfiguration
{
    /// <summary>
    /// The product whose releases the manifest must name; the trading desktop unless set.
    /// </summary>
    public DesktopUpdateProduct Product { get; init; } = DesktopUpdateProduct.Trading;

    public required Uri ManifestUri { get; init; }

    public required DesktopUpdateChannel Channel { get; init; }

    public required string RuntimeIdentifier { get; init; }

    /// <summary>
    /// Maps each key id to the public key text it names.
    /// </summary>
    public required IReadOnlyDictionary<string, string> PublicKeyPemById { get; init; }
}
