/*
 * Declares immutable records for trade accounting output: aggregates by currency, optional day and
 * strategy; timed cumulative-net and drawdown points; and issues keyed by instrument and execution
 * id.
 */
using System.Buffers.Binary;
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace TALRIVO.Domain;

/// <summary>
/// Fees, NetProfit, WinningLotPercent and QuantityWeightedHoldingSeconds are nullable, so readers
/// must handle an absent value.
/// </summary>
public sealed record TradeAccountingAggregate(
    string Currency,
    DateOnly? Day,
    string Strategy,
    int MatchedLots,
    decimal MatchedQuantity,
    decimal GrossProfit,
    decimal? Fees,
    decimal? NetProfit,
    int WinningLots,
    int LosingLots,
    int BreakEvenLots,
    int UnknownNetLots,
    decimal? WinningLotPercent,
    double? QuantityWeightedHoldingSeconds);

public sealed record RealizedTradePoint(
    string Currency,
    DateTimeOffset TimeUtc,
    decimal? CumulativeNet,
    decimal? Drawdown);

public sealed record TradeAccountingIssue(string InstrumentKey, string ExecutionId, string Message);
