/*
 * Converts amounts between currencies using cash FX quotes from a replayed event stream. OnEvent
 * admits CASH contracts whose symbol and currency are distinct three-letter codes and that are not
 * reported absent. It also keeps only the latest quote per admitted contract and drops a stored
 * quote when the contract's pair changes or its runtime status turns bad. TryConvert scans stored
 * quotes newest first and uses the first one that matches the pair directly or inversely and
 * passes the freshness, feed and halt checks. It returns the rate together with the quote's
 * provenance as evidence. Reset clears both maps.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Deterministic FX source for offline/recorded ranking. Cash L1 quotes are admitted; their
/// provenance identifiers are persisted in the immutable conversion evidence.
/// </summary>
public sealed class RecordedFxRates(TimeSpan maximumAge)
{
    /// <summary>
    /// Both maps are keyed by instrument key, compared case-insensitively.
    /// </summary>
    private readonly Dictionary<string, ResolvedInstrument> _contracts = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, ReplayEvent> _quotes = new(StringComparer.OrdinalIgnoreCase);
    public void Reset() { _contracts.Clear(); _quotes.Clear(); }

    public void OnEvent(ReplayEvent item)
    {
        if (item.Kind == ReplayEventKind.Instrument
            && item.Definition is { } fxDefinition)
        {
            var fx = fxDefinition.Instrument;
            // A redefinition to a different pair drops the old quote so it cannot be priced
            // against the new pair.
            if (_contracts.TryGetValue(item.InstrumentKey, out var old)
                && (old.Symbol != fx.Symbol || old.Currency != fx.Currency))
                _quotes.Remove(item.InstrumentKey);
            if (fx.SecurityType == "CASH"
                && IsCurrency(fx.Symbol)
                && IsCurrency(fx.Currency)
                && !fx.Symbol.Equals(fx.Currency, StringComparison.OrdinalIgnoreCase)
                && fxDefinition.RuntimeStatus is not { IsPresent: false })
                _contracts[item.InstrumentKey] = fx;
            else
            {
                _contracts.Remove(item.InstrumentKey);
                _quotes.Remove(item.InstrumentKey);
            }
            // These statuses drop the stored quote even when the contract stays admitted. A later
            // quote restores it.
            if (fxDefinition.RuntimeStatus is { IsSubscribed: false }
                or { IsStale: true }
                or { QuoteStatus.State: InstrumentFeedStateKind.Error })
                _quotes.Remove(item.InstrumentKey);
            return;
        }
        // Quotes for contracts that are not admitted are ignored.
        if (item.Kind == ReplayEventKind.Quote && _contracts.ContainsKey(item.InstrumentKey))
            _quotes[item.InstrumentKey] = item;
    }

    public bool TryConvert(decimal amount, string from, string to, DateTimeOffset now,
        out decimal value, out FxConversionEvidence? evidence)
    {
        value = 0m; evidence = null;
        // A zero amount or a same-currency conversion returns the amount unchanged with null
        // evidence.
        if (amount == 0m || from.Equals(to, StringComparison.OrdinalIgnoreCase)) { value = amount; return true; }
        // Orders by newest availability, then by higher sequence, then by key, so the choice is
        // deterministic.
        foreach (var pair in _quotes.OrderByDescending(pair => pair.Value.AvailableAtUtc)
                     .ThenByDescending(pair => pair.Value.Sequence).ThenBy(pair => pair.Key, StringComparer.Ordinal))
        {
            var c = _contracts[pair.Key]; var evt = pair.Value;
            var forward = c.Symbol.Equals(from, StringComparison.OrdinalIgnoreCase)
                          && c.Currency.Equals(to, StringComparison.OrdinalIgnoreCase);
            var inverse = c.Symbol.Equals(to, StringComparison.OrdinalIgnoreCase)
                          && c.Currency.Equals(from, StringComparison.OrdinalIgnoreCase);
            // Rejects quotes not yet available at now, stale either when published or at now, not
            // live, halted, non-positive, or crossed.
            if (!forward && !inverse
                || evt.Quote is not { } q
                || evt.AvailableAtUtc > now
                || !QuoteFreshness.Book(q, evt.AvailableAtUtc, maximumAge)
                || !QuoteFreshness.Book(q, now, maximumAge)
                || q.FeedState is not (null or InstrumentFeedStateKind.Live)
                || q.HaltState is not (TradingHaltState.Unknown or TradingHaltState.NotHalted)
                || q.Bid <= 0m || q.Ask < q.Bid) continue;
            // With EUR.USD at bid 1.08 and ask 1.10, converting 100 EUR to USD gives 108, and
            // converting 100 USD to EUR gives 100/1.10, about 90.91. Negative amounts use the
            // opposite side.
            var rate = forward
                ? (amount > 0m ? q.Bid : q.Ask)
                : (amount > 0m ? 1m / q.Ask : 1m / q.Bid);
            value = amount * rate;
            evidence = new(from, to, pair.Key, evt.Sequence, q.TimestampUtc, evt.AvailableAtUtc,
                q.Bid, q.Ask, inverse, evt.IsContext, rate)
            {
                QuoteComponents = q.Components
            };
            return true;
        }
        // No qualifying quote leaves value at 0 and evidence null.
        return false;
    }

    private static bool IsCurrency(string value) => value.Length == 3 && value.All(char.IsAsciiLetter);
}
