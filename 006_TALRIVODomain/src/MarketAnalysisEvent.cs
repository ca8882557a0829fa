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
    public MarketAnalysisDirection Direction { get; init; }
    public string Evidence { get; init; } = "";
    /// <summary>Set on session open and close markers only.</summary>
    public MarketSessionMarkerObservation? SessionMarker { get; init; }
    public bool IsAlert => Kind is MarketAnalysisKind.BookAlert or MarketAnalysisKind.SpreadAlert or MarketAnalysisKind.TapeAlert;
}

public enum MarketAnalysisDirection
{
    None,
    Up,
    Down
}

/// <summary>The price observed at a session marker and its change from the previous close.</summary>
public sealed record MarketSessionMarkerObservation(decimal Price, decimal? PreviousClose, decimal? VariationPercent);
