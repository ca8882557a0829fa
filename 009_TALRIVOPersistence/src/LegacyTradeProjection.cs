/*
 * Bundles one legacy trade result into a single positional record, keeping the selection alongside
 * the trades, their grouped summaries and issue messages.
 */
using System.Data.Common;

namespace TALRIVO.Persistence;

public sealed record LegacyTradeProjection(
    LegacyTradeSelection Selection,
    IReadOnlyList<LegacyCompletedTrade> Trades,
    IReadOnlyList<LegacyTradeTotals> Totals,
    IReadOnlyList<LegacyTradeGroup> Strategies,
    IReadOnlyList<LegacyTradeGroup> Instruments,
    IReadOnlyList<LegacyTradeDay> Days,
    IReadOnlyList<string> Issues);
