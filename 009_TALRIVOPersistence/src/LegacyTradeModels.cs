/*
 * Immutable records hold the outcome of reviewing a legacy trade file: row-level issues, completed
 * trades that keep their source row numbers, and a review that groups both with a SHA-256 string
 * and a row count.
 */
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

public sealed record LegacyTradeIssue(
    int Row,
    bool IsError,
    string Message);

public sealed record LegacyCompletedTrade(
    string Id,
    string Account,
    int LocalId,
    string Type,
    string Symbol,
    string Currency,
    string Side,
    string EntryText,
    string ExitText,
    DateOnly EntryDate,
    DateOnly ExitDate,
    decimal? EntryPrice,
    decimal? ExitPrice,
    int? Quantity,
    int? HoldingMinutes,
    decimal? Gross,
    decimal? Net,
    decimal? Commission,
    string? Strategy,
    IReadOnlyList<int> SourceRows);

public sealed record LegacyTradeReview(
    string Sha256,
    int SourceRowCount,
    IReadOnlyList<LegacyCompletedTrade> Trades,
    IReadOnlyList<LegacyTradeIssue> Issues)
{
    /// <summary>
    /// True only with at least one trade and no issue whose IsError is set, so non-error issues
    /// alone do not block analysis, but zero trades always do.
    /// </summary>
    public bool CanAnalyze => Trades.Count > 0 && !Issues.Any(i => i.IsError);
}
