namespace TALRIVO.Domain;

/// <summary>State of one feed (quote, bars, tape or depth) of an instrument.</summary>
public sealed record InstrumentFeedStatus
{
    public InstrumentFeedStateKind State { get; init; }
    public int? ErrorCode { get; init; }
    public string Message { get; init; } = string.Empty;
    public DateTimeOffset? LastDataUtc { get; init; }
}

/// <summary>One base-100 relative-strength observation of a source against its benchmark.</summary>
public sealed record RelativeStrengthPoint
{
    public string SourceInstrumentKey { get; init; } = string.Empty;
    public string BenchmarkInstrumentKey { get; init; } = string.Empty;
    public string AnchorId { get; init; } = string.Empty;
    public DateTimeOffset TimestampUtc { get; init; }
    public DateTimeOffset MarketTimestamp { get; init; }
    public decimal SourceBase100 { get; init; }
    public decimal BenchmarkBase100 { get; init; }
    public decimal Delta { get; init; }
    public bool IsDeltaHigh { get; init; }
    public bool IsDeltaLow { get; init; }
}

/// <summary>Derived readings shown beside an instrument's quote.</summary>
public sealed record InstrumentRuntimeIndicators
{
    public string BenchmarkInstrumentKey { get; init; } = string.Empty;
    public string BenchmarkDisplaySymbol { get; init; } = string.Empty;
    public string RelativeStrengthAnchorId { get; init; } = string.Empty;
    public string RelativeStrengthStatus { get; init; } = string.Empty;
    public decimal? SourceBase100 { get; init; }
    public decimal? BenchmarkBase100 { get; init; }
    public decimal? MainTrend { get; init; }
    public bool MainTrendUsesBase100 { get; init; }
    public decimal? InstantTrend { get; init; }
    public IReadOnlyList<RelativeStrengthPoint> RelativeStrengthPoints { get; init; } = Array.Empty<RelativeStrengthPoint>();
    public decimal? SpreadPoints { get; init; }
    public decimal SpreadPercent { get; init; }
    public ReconstructedVolumeSnapshot DayVolume { get; init; } = ReconstructedVolumeSnapshot.Empty;
    public decimal VolumeRate { get; init; }
    public long NewHighRevision { get; init; }
    public long NewLowRevision { get; init; }
    public bool BookBlockEventActive { get; init; }
    public bool BookBlockAlertActive { get; init; }
    public bool SpreadAlertActive { get; init; }
    public bool TapeEventActive { get; init; }
    public bool TapeAlertActive { get; init; }
    public long TapeEventRevision { get; init; }
    public long TapeAlertRevision { get; init; }
}

/// <summary>The day's volume rebuilt from five-second bars, with how complete the bars are.</summary>
public sealed record ReconstructedVolumeSnapshot
{
    public static ReconstructedVolumeSnapshot Empty { get; } = new();

    public long TotalVolume { get; init; }
    public int ObservedBars { get; init; }
    public int ExpectedBars { get; init; }
    public int MissingBars { get; init; }
    public DateTimeOffset? WindowStartUtc { get; init; }
    public DateTimeOffset? WindowEndUtc { get; init; }
    public bool IsComplete { get; init; }
    /// <summary>True once the session closed, so the total will not grow.</summary>
    public bool IsFinal { get; init; }
    public string Status { get; init; } = string.Empty;
}

/// <summary>Progress of one history request of an instrument (for example "session-bars").</summary>
public sealed record HistoryRetrievalActivity
{
    /// <summary>Where the request stands, for example "Local", "Queued", "Pacing", "Cloud" or "Broker".</summary>
    public string Stage { get; init; } = string.Empty;
    public int Completed { get; init; }
    /// <summary>Zero or less while the number of slots is not known yet.</summary>
    public int Total { get; init; }
    /// <summary>When a paced request resumes.</summary>
    public DateTimeOffset? ResumeAt { get; init; }
}

/// <summary>
/// Everything the workspace knows about one instrument at one moment. Collections default to
/// empty, never null.
/// </summary>
public sealed record InstrumentRuntimeState
{
    public ResolvedInstrument Instrument { get; init; } = new();
    public QuotePreferences Preferences { get; init; } = new();
    public bool IsSystemInstrument { get; init; }
    public bool IsSubscribed { get; init; }
    public bool IsStale { get; init; }
    public QuoteTick? Quote { get; init; }
    public IReadOnlyList<RealtimeBarSnapshot> Bars { get; init; } = Array.Empty<RealtimeBarSnapshot>();
    public IReadOnlyList<HistoricalBarSnapshot> HistoricalBars { get; init; } = Array.Empty<HistoricalBarSnapshot>();
    public IReadOnlyList<DailyBarSnapshot> DailyBars { get; init; } = Array.Empty<DailyBarSnapshot>();
    public IReadOnlyList<TradePrint> Tape { get; init; } = Array.Empty<TradePrint>();
    public IReadOnlyList<TradePrint> OtherOperations { get; init; } = Array.Empty<TradePrint>();
    public MarketDepthSnapshot? MarketDepth { get; init; }
    public InstrumentRuntimeIndicators Indicators { get; init; } = new();
    public IReadOnlyDictionary<string, HistoryRetrievalActivity> HistoryRetrieval { get; init; } =
        new Dictionary<string, HistoryRetrievalActivity>();
    public InstrumentFeedStatus QuoteStatus { get; init; } = new();
    public InstrumentFeedStatus BarsStatus { get; init; } = new();
    public InstrumentFeedStatus TapeStatus { get; init; } = new();
    public InstrumentFeedStatus DepthStatus { get; init; } = new();
    public string LastBrokerMessage { get; init; } = string.Empty;
    public int? LastBrokerErrorCode { get; init; }
    public DateTimeOffset LastUpdatedUtc { get; init; }
}
