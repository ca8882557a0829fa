/*
 * Immutable records that describe a side-by-side comparison of two backtest runs and the progress
 * of a backtest study. A comparison holds both run summaries, a comparable flag with its issues,
 * the parameter differences and the metrics. Evidence and the signal, execution and fee metric
 * lists are empty unless an initializer sets them.
 */
namespace TALRIVO.Domain;

/// <summary>
/// Left, Right and Difference are nullable, so a metric can still be listed when a value is absent.
/// </summary>
public sealed record BacktestComparisonMetric(
    string Name,
    decimal? Left,
    decimal? Right,
    decimal? Difference,
    string Unit);

/// <summary>
/// The match flags are nullable, so an unknown result stays distinct from false.
/// </summary>
public sealed record BacktestEvidenceComparison(
    string? LeftSignalEvidenceSha256,
    string? RightSignalEvidenceSha256,
    bool? SignalsMatch,
    string? LeftExecutionEvidenceSha256,
    string? RightExecutionEvidenceSha256,
    bool? ExecutionMatch);

public sealed record BacktestComparison(
    BacktestRunSummary Left,
    BacktestRunSummary Right,
    bool Comparable,
    IReadOnlyList<string> Issues,
    IReadOnlyList<BacktestParameterDifference> Parameters,
    IReadOnlyList<BacktestComparisonMetric> Metrics)
{
    /// <summary>
    /// Defaults to all-null hashes and flags when no initializer supplies evidence.
    /// </summary>
    public BacktestEvidenceComparison Evidence { get; init; } =
        new(null, null, null, null, null, null);
    public IReadOnlyList<BacktestComparisonMetric> SignalMetrics { get; init; } =
        [];
    public IReadOnlyList<BacktestComparisonMetric> ExecutionMetrics { get; init; } =
        [];
    public IReadOnlyList<BacktestComparisonMetric> FeeMetrics { get; init; } =
        [];
}

public sealed record BacktestStudyProgress
{
    public BacktestStudyPhase Phase { get; init; }

    public long WarmupEvents { get; init; }
    public long StudyEvents { get; init; }

    /// <summary>
    /// Non-empty blocks consumed while priming rolling context.  This number
    /// is intentionally independent of <see cref="WarmupEvents"/>: a decoded
    /// warm-up block may contain no eligible markets and therefore no current
    /// snapshot.
    /// </summary>
    public long WarmupBlocksConsumed { get; init; }

    public DateTimeOffset? FirstStudyEventUtc { get; init; }
    public DateTimeOffset? LastStudyEventUtc { get; init; }
}
