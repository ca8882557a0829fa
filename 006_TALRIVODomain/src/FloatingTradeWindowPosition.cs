/*
 * Immutable record pairing an instrument key, empty by default, with X and Y coordinates.
 */
namespace TALRIVO.Domain;

public sealed record FloatingTradeWindowPosition
{
    public string InstrumentKey { get; init; } = string.Empty;
    public int X { get; init; }
    public int Y { get; init; }
}
