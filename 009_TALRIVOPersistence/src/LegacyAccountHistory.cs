/*
 * Records hold legacy account figures: dated observations tied to source rows, a review pairing
 * them with issues, and a per-account projection grouping observations by date.
 */
using System.Security.Cryptography;

namespace TALRIVO.Persistence;

public sealed record LegacyAccountValues(
    decimal? NetValue,
    decimal? FreeCash,
    decimal? BuyingPower,
    decimal? Leverage,
    decimal? Realised,
    decimal? Unrealised);

public sealed record LegacyAccountObservation(
    string Account,
    DateOnly Date,
    LegacyAccountValues Values,
    IReadOnlyList<int> SourceRows);

public sealed record LegacyAccountReview(
    string Sha256,
    int SourceRowCount,
    IReadOnlyList<LegacyAccountObservation> Observations,
    IReadOnlyList<LegacyAccountIssue> Issues)
{
    /// <summary>
    /// Needs at least one observation and no issue marked as an error.
    /// </summary>
    public bool CanAnalyze => Observations.Count > 0 && !Issues.Any(i => i.IsError);
}

public sealed record LegacyAccountDate(
    DateOnly Date,
    LegacyAccountValues CommonValues,
    IReadOnlyList<LegacyAccountObservation> Observations);

public sealed record LegacyAccountHistoryProjection(
    string Account,
    DateOnly ThroughDate,
    IReadOnlyList<LegacyAccountDate> Dates)
{
    /// <summary>
    /// Null when Dates is empty; this is the latest date only if Dates is in date order.
    /// </summary>
    public LegacyAccountDate? Latest => Dates.LastOrDefault();
}
