namespace TALRIVO.Domain;

/// <summary>
/// Why a daily row's relative change against its benchmark is or is not calculated. The display's
/// spellings are aliases of the value they name.
/// </summary>
public enum DailyRelativeStatus
{
    NotAssigned,
    Calculated,
    DateMismatch,
    InvalidPrice,
    InvalidBenchmark,
    InvalidReference,
    InvalidBenchmarkReference,
    ReferenceCalendarMismatch,
    StaleRealtimeInput,
    StaleBenchmarkInput,
    Valid = Calculated,
    NoBenchmark = NotAssigned,
    InstrumentPriceUnavailable = StaleRealtimeInput,
    BenchmarkPriceUnavailable = StaleBenchmarkInput,
    InstrumentCloseUnavailable = InvalidPrice,
    BenchmarkCloseUnavailable = InvalidBenchmark,
    InstrumentReferenceUnavailable = InvalidReference,
    BenchmarkReferenceUnavailable = InvalidBenchmarkReference,
    ReferenceDateMismatch = ReferenceCalendarMismatch
}

/// <summary>The benchmark side of one daily row.</summary>
public sealed record DailyRelativeComparison
{
    public DailyRelativeStatus Status { get; init; }
    public string? BenchmarkKey { get; init; }
    public DateOnly? BenchmarkDate { get; init; }
    public DateOnly? BenchmarkReferenceDate { get; init; }
    public decimal? BenchmarkReferenceClose { get; init; }
    public decimal? BenchmarkClose { get; init; }
    public decimal? BenchmarkChangePercent { get; init; }
    public DateTimeOffset? BenchmarkPriceObservedAtUtc { get; init; }
}

/// <summary>
/// One market session of an instrument; the current session's values come from the live quote.
/// RelativeChangePercent is set only when the comparison status is Calculated.
/// </summary>
public sealed record DailyAnalysisRow(
    DateOnly Date,
    decimal? Open,
    decimal? High,
    decimal? Low,
    decimal? Close,
    long? Volume,
    decimal? ChangePercent,
    decimal? RelativeChangePercent,
    bool IsCurrentSession)
{
    public DateOnly? ReferenceDate { get; init; }
    public decimal? ReferenceClose { get; init; }
    public DateTimeOffset? PriceObservedAtUtc { get; init; }
    public DailyRelativeComparison Comparison { get; init; } = new();
    public DailyTrendReading? Trend { get; init; }
}

/// <summary>
/// Daily view of one instrument: the market date, the reference close, the opening difference in
/// points and percent, the range gap against the previous session and the recent sessions.
/// </summary>
public sealed record InstrumentDailyAnalysis(
    DateOnly MarketDate,
    DateOnly? PreviousSessionDate,
    decimal? PreviousClose,
    decimal? OpeningGapPoints,
    decimal? OpeningGapPercent,
    RangeGapState RangeGap,
    decimal? RangeGapRemainingPoints,
    IReadOnlyList<DailyAnalysisRow> Sessions)
{
    public OpeningGapAnalysis? OpeningGap { get; init; }
}
