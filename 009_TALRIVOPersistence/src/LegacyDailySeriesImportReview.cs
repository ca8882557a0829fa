/*
 * Immutable records carry a reviewed legacy daily import: row issues, parsed sessions with derived
 * volume and trend, and a review whose error state gates analysis.
 */
using System.Linq;

namespace TALRIVO.Persistence;

public sealed record LegacyDailyIssue(
    int Row,
    bool IsError,
    string Message);

public sealed record LegacyDailySession(
    string Series,
    DateOnly Date,
    decimal? Open,
    decimal? High,
    decimal? Low,
    decimal? Close,
    int? SourceVolume,
    decimal? SourcePerformanceIndex,
    IReadOnlyList<int> SourceRows)
{
    /// <summary>
    /// Zero, negative or missing source volume becomes null rather than a volume of zero.
    /// </summary>
    public long? Volume => SourceVolume is > 0
        ? SourceVolume.Value
        : null;

    /// <summary>
    /// An index of 103.5 gives 3.5; a zero, negative or missing index gives null.
    /// </summary>
    public decimal? SourceTrendPercent => SourcePerformanceIndex is > 0m
        ? SourcePerformanceIndex.Value - 100m
        : null;
}

public sealed record LegacyDailyReview(
    string Sha256,
    int SourceRowCount,
    IReadOnlyList<LegacyDailySession> Sessions,
    IReadOnlyList<LegacyDailyIssue> Issues)
{
    /// <summary>
    /// Non-error issues do not block analysis, but any error does, as does an empty session list.
    /// </summary>
    public bool CanAnalyze => Sessions.Count > 0 && !Issues.Any(issue => issue.IsError);
}

public sealed record LegacyDailyAnalysisRow(
    LegacyDailySession Session,
    DateOnly? ReferenceDate,
    decimal? ReferenceClose,
    decimal? ChangePercent,
    decimal? IntradayPercent,
    decimal? OpeningGapPoints,
    decimal? OpeningGapPercent,
    decimal? RelativePercent,
    string Comparison);
