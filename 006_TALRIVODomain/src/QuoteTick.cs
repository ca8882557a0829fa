namespace TALRIVO.Domain;

/// <summary>
/// Complete top-of-book and session snapshot of one instrument at TimestampUtc.
/// </summary>
public sealed record QuoteTick
{
    public string InstrumentKey { get; init; } = string.Empty;
    public DateTimeOffset TimestampUtc { get; init; }
    /// <summary>
    /// Non-nullable prices and sizes read 0 when unset. The nullable fields tell "not received"
    /// apart from zero.
    /// </summary>
    public decimal Last { get; init; }
    public decimal LastSize { get; init; }
    public decimal Bid { get; init; }
    public decimal Ask { get; init; }
    public decimal BidSize { get; init; }
    public decimal AskSize { get; init; }
    public decimal? PreviousClose { get; init; }
    public decimal? SessionHigh { get; init; }
    public decimal? SessionLow { get; init; }
    public decimal? Open { get; init; }
    public decimal? Low13Week { get; init; }
    public decimal? High13Week { get; init; }
    public decimal? Low26Week { get; init; }
    public decimal? High26Week { get; init; }
    public decimal? Low52Week { get; init; }
    public decimal? High52Week { get; init; }
    public long? AverageVolume { get; init; }
    /// <summary>
    /// Zero when unset, like the other non-nullable fields.
    /// </summary>
    public long Volume { get; init; }
    public decimal? Shortable { get; init; }
    public long? ShortableShares { get; init; }
    /// <summary>
    /// Starts as Unknown, whatever the enum's zero member is, so an unset tick never reads as a
    /// known halt state.
    /// </summary>
    public TradingHaltState HaltState { get; init; } = TradingHaltState.Unknown;
    public QuoteComponentTimestamps? Components { get; init; }
    public DateTimeOffset? LastTradeTimestampUtc { get; init; }
    public InstrumentFeedStateKind? FeedState { get; init; }
}
