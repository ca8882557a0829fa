using System;

namespace TALRIVO.Domain;

/// <summary>What the daily trend reading measures from the live My
/// Provisions observation.</summary>
public enum DailyTrendKind
{
    /// <summary>The headline average that excludes zero M.
    /// Named D AVG. Not an original TALRIVO platform field.</summary>
    PositiveAverage,
    /// <summary>
    /// A reading of the D STRAT value, going by the Value description.
    /// </summary>
    StrategyIndex,
    /// <summary>The all-M aggregate that names zero M N/A.
    /// Named D ALL N/A. Not an original TALRIVO platform field.</summary>
    AllNotApplicable,
    /// <summary>The same-day base-100 delta of the source against its benchmark.</summary>
    IntradayBase100,
    /// <summary>A completed session's open-to-close reading.</summary>
    HistoricalOpenClose
}

/// <summary>Whether the reading is trusted for the current observation.</summary>
public enum DailyTrendStatus
{
    /// <summary>Included in the persisted baseline.</summary>
    Baseline,
    /// <summary>A changed evaluation epoch. Excluded from trend correlation
    /// and the persisted trust set until it becomes Baseline.</summary>
    Epoch,
    /// <summary>
    /// The reading cannot be used; Value may be null while the instrument has no honest reading.
    /// </summary>
    Unavailable,
    Available,
    Inconsistent,
    NotEstablished,
    Stale,
    InstrumentFeedStale,
    CommonMinuteStale,
    Invalid
}

/// <summary>One comparable same-day relative observation of My Provisions.
/// It carries no data or actions for any other grid.</summary>
public sealed record DailyTrendReading
{
    /// <summary>The reading in native units (the D AVG, D ALL N/A or D STRAT
    /// value); <c>null</c> while the instrument has no honest reading.</summary>
    public decimal? Value { get; init; }

    /// <summary>
    /// Chooses which aggregate Value carries, which decides how it is read.
    /// </summary>
    public DailyTrendKind Kind { get; init; }

    /// <summary>
    /// Only Baseline readings are kept in the persisted trust set; Epoch readings are left out
    /// until they become Baseline.
    /// </summary>
    public DailyTrendStatus Status { get; init; }

    /// <summary>
    /// Null when no observation has been taken.
    /// </summary>
    public DateTimeOffset? ObservedAtUtc { get; init; }

    /// <summary>The source of a same-day benchmark index
    /// (for example qLIQSEC); null for the model relative metric.</summary>
    public string? BenchmarkKey { get; init; }

    /// <summary>The persisted prior-day close that anchors 100.00 for this day.</summary>
    public string? AnchorId { get; init; }

    /// <summary>The source observation on the same anchored base-100 scale.</summary>
    public decimal? SourceBase100 { get; init; }

    /// <summary>The already-anchored qLIQSEC close on the same scale.</summary>
    public decimal? BenchmarkBase100 { get; init; }

    /// <summary>Why the row is exact, excluded or blocked. It must never be a
    /// machine or internal message.</summary>
    public string Description { get; init; } = "Trend has not been established for this observation.";
}
