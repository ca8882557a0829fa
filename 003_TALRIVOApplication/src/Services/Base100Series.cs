using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// The minute at which a base-100 series is indexed to 100, as local time in TimeZoneId.
/// </summary>
public sealed record Base100Anchor
{
    public string Id { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
    public TimeOnly LocalTime { get; init; }
    public string TimeZoneId { get; init; } = WorkspaceTimeZone.DefaultId;
}

/// <summary>
/// One completed minute built from realtime snapshots, stamped at second 55 of its minute.
/// </summary>
public sealed record Base100OneMinuteBar
{
    public string InstrumentKey { get; init; } = string.Empty;
    public DateTimeOffset TimestampUtc { get; init; }
    public DateTimeOffset MarketTimestamp { get; init; }
    public decimal Open { get; init; }
    public decimal High { get; init; }
    public decimal Low { get; init; }
    public decimal Close { get; init; }
    public decimal AveragePrice { get; init; }
    public long Volume { get; init; }
    public int TradeCount { get; init; }
    public int SourceBarCount { get; init; }
}

public sealed record Base100SeriesPoint
{
    public string InstrumentKey { get; init; } = string.Empty;
    public string AnchorId { get; init; } = string.Empty;
    public DateTimeOffset TimestampUtc { get; init; }
    public DateTimeOffset MarketTimestamp { get; init; }
    public decimal AveragePrice { get; init; }
    public decimal Value { get; init; }
}

/// <summary>
/// One instrument indexed to 100 at its anchor bar; without an anchor bar there are no points and
/// MissingAnchorMessage says why.
/// </summary>
public sealed record Base100Series
{
    public string InstrumentKey { get; init; } = string.Empty;
    public Base100Anchor Anchor { get; init; } = new();
    public Base100OneMinuteBar? AnchorBar { get; init; }
    public IReadOnlyList<Base100OneMinuteBar> MinuteBars { get; init; } = Array.Empty<Base100OneMinuteBar>();
    public IReadOnlyList<Base100SeriesPoint> Points { get; init; } = Array.Empty<Base100SeriesPoint>();
    public string MissingAnchorMessage { get; init; } = string.Empty;
    public bool AnchorFound => AnchorBar is not null && string.IsNullOrEmpty(MissingAnchorMessage);
}

/// <summary>
/// Source minus benchmark base-100 values on their common minutes; ready only when both anchors
/// were found.
/// </summary>
public sealed record RelativeStrengthSeries
{
    public Base100Anchor Anchor { get; init; } = new();
    public string SourceInstrumentKey { get; init; } = string.Empty;
    public string BenchmarkInstrumentKey { get; init; } = string.Empty;
    public Base100Series SourceSeries { get; init; } = new();
    public Base100Series BenchmarkSeries { get; init; } = new();
    public IReadOnlyList<RelativeStrengthPoint> Points { get; init; } = Array.Empty<RelativeStrengthPoint>();
    public string MissingDataMessage { get; init; } = string.Empty;
    public bool IsReady => SourceSeries.AnchorFound && BenchmarkSeries.AnchorFound;
    public decimal? LowDelta => Points.Count == 0 ? null : Points.Min(point => point.Delta);
    public decimal? HighDelta => Points.Count == 0 ? null : Points.Max(point => point.Delta);
}
