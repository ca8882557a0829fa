/*
 * Immutable result of an opening-gap check, holding the session window, the reference close
 * against the open, the gap and fill figures, and bar coverage counts; nullable members stay null
 * unless set.
 */
namespace TALRIVO.Domain;

public sealed record OpeningGapAnalysis
{
    public OpeningGapState State { get; init; }

    public DateOnly? ScheduleDate { get; init; }

    public DateTimeOffset? SessionStartUtc { get; init; }

    public DateTimeOffset? SessionEndUtc { get; init; }

    public DateOnly? ReferenceDate { get; init; }

    public decimal? ReferenceClose { get; init; }

    public decimal? Open { get; init; }

    public decimal? SignedPoints { get; init; }

    public decimal? RemainingPoints { get; init; }

    public decimal? FilledPercent { get; init; }

    public DateTimeOffset? FirstObservedFillBarUtc { get; init; }

    public DateTimeOffset? ObservedThroughUtc { get; init; }

    public int ExpectedBars { get; init; }

    public int ObservedBars { get; init; }

    /// <summary>
    /// Zero expected bars gives false, so 0 of 0 is not complete coverage, while 78 of 78 is.
    /// </summary>
    public bool HasCompleteCoverage => ExpectedBars > 0 && ExpectedBars == ObservedBars;

    public string Detail { get; init; } = string.Empty;
}
