/*
 * Holds one recorded replay event as an immutable record. Sequence and AvailableAtUtc place it in
 * the stream, Kind gives its type, and the nullable payload properties carry its data.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record ReplayEvent
{
    public long Sequence { get; init; }

    /// <summary>
    /// Left out of the JSON when null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MarketIngressStamp? Ingress { get; init; }

    public DateTimeOffset AvailableAtUtc { get; init; }
    public ReplayEventKind Kind { get; init; }
    /// <summary>
    /// Defaults to an empty string rather than null when not set.
    /// </summary>
    public string InstrumentKey { get; init; } = string.Empty;
    public bool IsContext { get; init; }
    public ReplayInstrument? Definition { get; init; }
    public TradingEvent? Trading { get; init; }
    public PortfolioEvent? Portfolio { get; init; }
    public string? SourceRecordingId { get; init; }
    public QuoteTick? Quote { get; init; }
    public RealtimeBarSnapshot? Bar { get; init; }
    public HistoricalBarSnapshot? HistoricalBar { get; init; }
    public DailyBarSnapshot? DailyBar { get; init; }
    public TradePrint? Trade { get; init; }
    public MarketDepthSnapshot? Depth { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RecordingCaptureEvent? Capture { get; init; }
}
