/*
 * Holds a three-level classification as text, each level empty rather than null.
 */
namespace TALRIVO.Domain;

public sealed record MarketClassification
{
    public string Industry { get; init; } = string.Empty;

    public string Activity { get; init; } = string.Empty;

    public string Subactivity { get; init; } = string.Empty;
}
