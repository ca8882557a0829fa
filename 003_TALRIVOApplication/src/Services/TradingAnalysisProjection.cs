/*
 * Builds market-analysis feed events from trading activity. One comes from a single fill journal
 * entry, checked against the current ledger, and one from a completed trade closure, classed as a
 * win, loss or break-even.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class TradingAnalysisProjection
{
    public static MarketAnalysisEvent? FromExecution(TradingJournalEntry entry, TradingLedgerSnapshot ledger)
    {
        // Returns null unless the entry is an execution event whose account, connection and
        // generation match a Ready ledger, and whose fill is still present and not superseded.
        if (entry.Event is not
            {
                Kind: TradingEventKind.Execution,
                Execution: { } execution
            } tradeEvent ||
            ledger.State != TradingLedgerState.Ready ||
            ledger.Account != tradeEvent.Account ||
            ledger.Connection != tradeEvent.Connection ||
            ledger.Generation != tradeEvent.Generation ||
            !ledger.Executions.Any(
                row => row.Execution == execution && !row.Superseded))
        {
            return null;
        }
        var order = ledger.Orders.FirstOrDefault(row =>
            row.Order.ClientId == execution.ClientId && row.Order.OrderId == execution.OrderId)?.Order;
        // The role comes from the fill's order, found by client id and order id. No order gives a
        // plain label, a parent id of 0 marks an entry, and a child whose order type contains STP
        // is a stop exit.
        var role = order is null ? "Execution" : order.ParentId == 0 ? "Entry fill"
            : order.OrderType.Contains("STP", StringComparison.OrdinalIgnoreCase) ? "Exit fill (stop)" : "Exit fill";
        return new() {
            Kind = MarketAnalysisKind.TradeExecution,
            InstrumentKey = execution.Instrument.StableKey, DisplaySymbol = execution.Instrument.DisplaySymbol,
            TimestampUtc = tradeEvent.ReceivedAtUtc, ObservedUtc = tradeEvent.ReceivedAtUtc,
            Message = FormattableString.Invariant($"{role} · {execution.Side} {execution.Quantity} × {execution.Price} · account {execution.Account} · execution {execution.ExecutionId} · broker time {execution.BrokerTime}")
        };
    }

    /// <summary>
    /// Kind follows the sign of NetProfit. ClosedAtUtc becomes the event time, while ObservedUtc is
    /// the moment this event is built.
    /// </summary>
    public static MarketAnalysisEvent FromClosure(CompletedTradeClosure closure) => new() {
        Kind = closure.NetProfit > 0m ? MarketAnalysisKind.TradeWin
            : closure.NetProfit < 0m ? MarketAnalysisKind.TradeLoss : MarketAnalysisKind.TradeBreakEven,
        InstrumentKey = closure.Instrument.StableKey, DisplaySymbol = closure.Instrument.DisplaySymbol,
        TimestampUtc = closure.ClosedAtUtc, ObservedUtc = DateTimeOffset.UtcNow,
        Message = FormattableString.Invariant($"Closed trade · net {closure.NetProfit} {closure.Currency} · account {closure.Account} · intent {closure.ParentIntentId}")
    };
}
