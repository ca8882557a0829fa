/*
 * Turns a trading ledger snapshot into chart markers for one instrument, placing each plottable
 * execution at a bar start chosen by ReplayExecutionAnnotations.BarFor. Build returns a
 * placeholder batch with an explanatory message when there is no ledger, or when it is not ready,
 * not complete or has no account. Otherwise it annotates the ledger, matches receipt times against
 * this instrument's bar starts and emits rows with tooltip text.
 */
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop;

internal static class ChartExecutionProjection
{
    /// <summary>
    /// Caps only the rows; TotalExecutions and ChartableExecutions still count every annotation and
    /// every mapped one.
    /// </summary>
    public const int MaximumMarkers = 1000;

    public static ChartExecutionBatch Build(
        string contextId,
        ResolvedInstrument instrument,
        TradingLedgerSnapshot? ledger,
        IReadOnlyList<RealtimeBarSnapshot> bars,
        DateTimeOffset now,
        DeskPriceFormat? priceFormat = null)
    {
        var placeholder = new ChartExecutionBatch(
            contextId,
            instrument.StableKey,
            ledger?.Account ?? "",
            ledger?.Connection ?? "",
            ledger?.State.ToString() ?? "Unavailable",
            "Choose and refresh an account in Trading to see its recorded executions.",
            0,
            0,
            Array.Empty<ChartExecutionRow>());
        if (ledger is null) return placeholder;
        // A Ready but incomplete ledger reports "Incomplete"; any other state keeps its own name,
        // and the ledger's message is appended.
        if (ledger.State != TradingLedgerState.Ready
            || !ledger.ExecutionsComplete
            || string.IsNullOrWhiteSpace(ledger.Account))
            return placeholder with
            {
                State = ledger.State == TradingLedgerState.Ready ? "Incomplete" : placeholder.State,
                Message = $"Execution snapshot unavailable or incomplete. Refresh the account in Trading. {ledger.Message}",
            };

        var annotations = ReplayExecutionAnnotations.Build(
            instrument,
            now,
            new RecordedTradingSnapshot("", ledger), null);
        // Only this instrument's bar timestamps, deduplicated and ascending, are passed to BarFor.
        var starts = bars
            .Where(b => b.InstrumentKey == instrument.StableKey)
            .Select(b => b.TimestampUtc)
            .Distinct()
            .Order()
            .ToArray();
        // Annotations that cannot plot, or for which BarFor finds no bar, are dropped and not
        // counted as chartable.
        var mapped = annotations
            .Where(r => r.CanPlot)
            .Select(r => (Source: r, Start: ReplayExecutionAnnotations.BarFor(r.KnownAtUtc!.Value, starts)))
            .Where(r => r.Start is not null)
            .ToArray();
        return placeholder with
        {
            TotalExecutions = annotations.Count,
            ChartableExecutions = mapped.Length,
            Message = "Recorded executions at first receipt time (UTC), not broker execution time. Latest 1,000 chartable fills at most; full ledger remains in Trading and Replay.",
            Rows = mapped.Take(MaximumMarkers).Select(r =>
            {
                var start = r.Start!.Value;
                // The marker time is the matched bar start in Unix seconds, not the receipt time;
                // without priceFormat the price falls back to Decimal.
                return new ChartExecutionRow(
                    r.Source.Id,
                    start.ToUnixTimeSeconds(),
                    r.Source.Price,
                    r.Source.IsBuy!.Value,
                    $"{r.Source.Side} {Decimal(r.Source.Quantity)} × {priceFormat?.Format(r.Source.Price, "—") ?? Decimal(r.Source.Price)} {r.Source.Currency} · {r.Source.Strategy}\n" +
                    $"First received {r.Source.KnownAtUtc!.Value.ToUniversalTime():yyyy-MM-dd HH:mm:ss.fffffff} UTC\n" +
                    $"Fee {Decimal(r.Source.Fee)} {r.Source.FeeCurrency} · {r.Source.ExecutionId} · {r.Source.Reference}\n" +
                    $"Broker time (unparsed): {r.Source.BrokerTime}");
            }).ToArray(),
        };
    }

    /// <summary>
    /// Invariant culture with optional digits drops trailing zeros, so 1.50m gives "1.5" and null
    /// gives "unknown".
    /// </summary>
    internal static string Decimal(decimal? v) => v?.ToString("0.############################", System.Globalization.CultureInfo.InvariantCulture) ?? "unknown";
}
