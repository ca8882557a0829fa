/*
 * Carries a market scan's filter, sort and quote-limit settings as an immutable record whose
 * defaults apply when a caller sets nothing.
 */
namespace TALRIVO.Domain;

public sealed record MarketScanOptions
{
    public string Market { get; init; } = "All";

    public string Industry { get; init; } = string.Empty;

    public string Activity { get; init; } = string.Empty;

    public string Search { get; init; } = string.Empty;

    public bool Descending { get; init; } = true;

    public string SortBy { get; init; } = "Change";

    /// <summary>
    /// Quote age defaults to thirty seconds, and a TimeSpan keeps the unit explicit.
    /// </summary>
    public TimeSpan MaximumQuoteAge { get; init; } =
        TimeSpan.FromSeconds(30);

    public decimal MaximumSpreadPercent { get; init; } =
        0.1m;

    public decimal MinimumVolumePerMinute { get; init; } =
        0m;

    /// <summary>
    /// Defaults to false because it has no initializer.
    /// </summary>
    public bool ShortCandidates { get; init; }
}
