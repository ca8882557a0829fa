/*
 * Builds execution markers for one instrument at a replay position by merging executions from a
 * recorded trading ledger with simulated backtest fills. Build filters each source to the given
 * instrument and drops anything known after the position, so a marker never shows before it could
 * have been observed. Each annotation gets a JSON-array id built from its source fields, and the
 * combined list is sorted newest first. BarFor maps a timestamp to the start of the five-second
 * bar that holds it.
 */
using System.Globalization;
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed record ReplayExecutionAnnotation(
    string Id,
    ReplayExecutionOrigin Origin,
    string SourceRecordingId,
    string Account,
    string Connection,
    string ExecutionId,
    string InstrumentKey,
    DateTimeOffset? KnownAtUtc,
    string BrokerTime,
    string Side,
    decimal Quantity,
    decimal Price,
    string Currency,
    decimal? Fee,
    string FeeCurrency,
    string Strategy,
    string Reference,
    bool Superseded,
    string CurrencyBasis)
{
    /// <summary>
    /// Accepts both word and abbreviated side codes, case-insensitively. Any other text yields
    /// null, which stops the annotation from plotting.
    /// </summary>
    public bool? IsBuy => Side.ToUpperInvariant() switch
    {
        "BUY" or "BOT" => true,
        "SELL" or "SLD" => false,
        _ => null
    };

    /// <summary>
    /// An annotation can plot only when it is not superseded and has a timestamp, a recognised
    /// side, a positive quantity and price, and a currency.
    /// </summary>
    public bool CanPlot => !Superseded && KnownAtUtc.HasValue && IsBuy.HasValue && Quantity > 0 && Price > 0 && !string.IsNullOrWhiteSpace(Currency);
}

public static class ReplayExecutionAnnotations
{
    public static IReadOnlyList<ReplayExecutionAnnotation> Build(
        ResolvedInstrument instrument,
        DateTimeOffset position,
        RecordedTradingSnapshot? recorded,
        IReadOnlyList<SimulatedFill>? simulated,
        BacktestConfiguration? simulationConfiguration = null,
        long maximumSimulatedSequence = long.MaxValue)
    {
        var annotations = new List<ReplayExecutionAnnotation>();
        if (recorded is not null)
        {
            var ledger = recorded.Ledger;
            // Maps an intent id to its strategy only when the id occurs once. Duplicated ids are
            // left out, so an ambiguous order reference falls back to "Unattributed" below.
            var unique = ledger.Intents.GroupBy(i => i.Id, StringComparer.Ordinal)
                .Where(g => g.Count() == 1)
                .ToDictionary(g => g.Key, g => g.Single().Plan.Draft.Strategy, StringComparer.Ordinal);
            foreach (var observed in ledger.Executions)
            {
                var execution = observed.Execution;
                // Keeps only executions for the ledger's own account and the same contract. When
                // the contract id is zero or negative, the stable key must match as well.
                // Executions first received after the position are skipped.
                if (execution.Account != ledger.Account ||
                    execution.Instrument.ConId != instrument.ConId ||
                    (execution.Instrument.ConId <= 0 && execution.Instrument.StableKey != instrument.StableKey) ||
                    execution.Instrument.Currency != instrument.Currency ||
                    execution.Instrument.SecurityType != instrument.SecurityType ||
                    observed.FirstReceivedAtUtc > position)
                {
                    continue;
                }
                // Serializing an array keeps the id fields separated and escaped, so different
                // field sets cannot produce the same string.
                var id = JsonSerializer.Serialize(new[] { "recorded", recorded.SourceRecordingId, ledger.Connection, ledger.Account, execution.ExecutionId });
                annotations.Add(new(
                    id, ReplayExecutionOrigin.Recorded, recorded.SourceRecordingId, ledger.Account, ledger.Connection,
                    execution.ExecutionId, execution.Instrument.StableKey, observed.FirstReceivedAtUtc, execution.BrokerTime,
                    execution.Side, execution.Quantity, execution.Price, execution.Instrument.Currency, observed.Commission?.Amount,
                    observed.Commission?.Currency ?? string.Empty,
                    unique.GetValueOrDefault(execution.OrderReference, "Unattributed"), execution.OrderReference,
                    observed.Superseded, "Recorded execution instrument"));
            }
        }

        if (simulated is not null)
        {
            for (var index = 0; index < simulated.Count; index++)
            {
                var fill = simulated[index];
                var blankCurrency = string.IsNullOrEmpty(fill.Currency);
                // A blank fill currency is replaced by the account currency only for a next-quote
                // same-currency future trend-following run. Otherwise the blank stays and fails
                // the currency check below.
                var futureCurrency = blankCurrency &&
                                     simulationConfiguration is not null &&
                                     simulationConfiguration.ExecutionModel ==
                                         BacktestExecutionModel.NextQuoteSameCurrency &&
                                     simulationConfiguration.Strategy ==
                                         BacktestStrategy.FutureTrendFollowing;
                var currency = futureCurrency ? simulationConfiguration!.AccountCurrency : fill.Currency;
                if (!string.Equals(fill.InstrumentKey, instrument.StableKey, StringComparison.OrdinalIgnoreCase) ||
                    fill.TimeUtc > position || fill.Sequence > maximumSimulatedSequence ||
                    currency != instrument.Currency)
                {
                    continue;
                }
                // Including the list index keeps ids distinct even when two fills share a sequence
                // and bracket.
                var id = JsonSerializer.Serialize(new[] { "simulated", fill.Sequence.ToString(CultureInfo.InvariantCulture), index.ToString(CultureInfo.InvariantCulture), fill.BracketId });
                annotations.Add(new(
                    id, ReplayExecutionOrigin.Simulated, string.Empty, "Simulated portfolio", string.Empty,
                    fill.Sequence.ToString(CultureInfo.InvariantCulture), fill.InstrumentKey, fill.TimeUtc, string.Empty,
                    fill.Side, fill.Quantity, fill.Price, currency, fill.Fee, currency,
                    futureCurrency && string.IsNullOrEmpty(fill.Strategy)
                        ? "Future Trend Following"
                        : fill.Strategy,
                    fill.BracketId + " · " + fill.Reason,
                    false, futureCurrency ? "Next-quote same-currency run configuration" : "Simulated fill"));
            }
        }

        // Newest first. Ties are ordered by origin and then by id, so the output order is stable
        // for equal timestamps.
        return annotations.OrderByDescending(r => r.KnownAtUtc).ThenBy(r => r.Origin).ThenBy(r => r.Id, StringComparer.Ordinal).ToArray();
    }

    /// <summary>Binary-searches the bar whose half-open range [start,start+5s) holds the time. Starts must be sorted.</summary>
    public static DateTimeOffset? BarFor(DateTimeOffset time, IReadOnlyList<DateTimeOffset> sortedStarts)
    {
        int lo = 0, hi = sortedStarts.Count - 1, found = -1;
        while (lo <= hi)
        {
            var mid = lo + (hi - lo) / 2;
            if (sortedStarts[mid] <= time)
            {
                found = mid;
                lo = mid + 1;
            }
            else
            {
                hi = mid - 1;
            }
        }
        // Trace with starts 10:00:00 and 10:00:05: a time of 10:00:07 finds index 1, and 2s < 5s,
        // so it returns 10:00:05. A time of 10:00:12 also finds index 1, but 7s is not under 5s,
        // so it returns null. A time before the first start leaves found at -1.
        return found >= 0 && time - sortedStarts[found] < TimeSpan.FromSeconds(5) ? sortedStarts[found] : null;
    }
}
