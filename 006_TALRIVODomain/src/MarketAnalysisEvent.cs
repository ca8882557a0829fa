namespace TALRIVO.Domain;

/// <summary>
/// Analysis-only event emitted for market context and statistics.
/// </summary>
public sealed record MarketAnalysisEvent
{
    /// <summary>
    /// Kept separate from ObservedUtc.
    /// </summary>
    public DateTimeOffset TimestampUtc { get; init; }
    public DateTimeOffset ObservedUtc { get; init; }
    /// <summary>
    /// Text properties default to empty rather than null, so an unset field compares equal to ""
    /// under record value equality.
    /// </summary>
    public string InstrumentKey { get; init; } = "";
    public string DisplaySymbol { get; init; } = "";
    public MarketAnalysisKind Kind { get; init; }
    public string Message { get; init; } = "";
}
