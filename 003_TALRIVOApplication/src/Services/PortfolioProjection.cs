/*
 * Folds a stream of broker portfolio events into account snapshots, reports how current a broker
 * P&L record is, and estimates a position's local market value from live quotes. Apply works as a
 * reducer: each call takes the previous snapshot and one event and returns a new snapshot built
 * with record `with` copies. Callers must therefore feed events in arrival order and keep each
 * returned value. BrokerPnlStatus and Estimate only read their inputs, and Estimate uses
 * ParseNumber to read the instrument multiplier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Builds the broker-reported account projection.
/// </summary>
public static class PortfolioProjection
{
    /// <summary>
    /// Returns null both for text that does not parse and for decimal.MaxValue. Under the invariant
    /// culture with NumberStyles.Float, "1.5" and "2e3" parse, but "1,500" fails because thousands
    /// separators are not allowed.
    /// </summary>
    public static decimal? ParseNumber(string value)
    {
        return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result)
               && result != decimal.MaxValue
            ? result
            : null;
    }

    public static PortfolioSnapshot Apply(PortfolioSnapshot snapshot, PortfolioEvent item)
    {
        // A start event discards all earlier state, whatever the current snapshot holds. Values,
        // positions, P&L and completion flags all start again from their defaults.
        if (item.Kind == PortfolioEventKind.SnapshotStarted)
        {
            return new PortfolioSnapshot
            {
                Account = item.Account,
                Generation = item.Generation,
                Connection = item.Connection,
                State = PortfolioState.Loading,
                StartedAtUtc = item.ReceivedAtUtc,
                Message = "Recorded snapshot started."
            };
        }

        // Events for another generation or account, or any event arriving while the snapshot is
        // Empty, leave it unchanged. This check comes after the start case, so a new generation
        // can still replace a stale snapshot.
        if (snapshot.Generation != item.Generation || snapshot.Account != item.Account ||
            snapshot.State is PortfolioState.Empty)
        {
            return snapshot;
        }

        if (item.Kind == PortfolioEventKind.Reconciliation)
        {
            return snapshot with { State = PortfolioState.Unavailable, Message = "Waiting for the recorded reconciliation snapshot." };
        }

        // An Error event sets Faulted and an Invalidated event sets Unavailable, and both keep the
        // event's message. Neither event sets LastReceivedAtUtc.
        if (item.Kind is PortfolioEventKind.Invalidated or PortfolioEventKind.Error)
        {
            return snapshot with
            {
                State = item.Kind == PortfolioEventKind.Error ? PortfolioState.Faulted : PortfolioState.Unavailable,
                Message = item.Message
            };
        }

        // An Unavailable or Faulted snapshot accepts no further data events. Only a
        // SnapshotStarted event brings it back.
        if (snapshot.State is PortfolioState.Unavailable or PortfolioState.Faulted)
        {
            return snapshot;
        }

        // Every data event that gets this far stamps its arrival time, even when the switch below
        // drops its payload.
        var next = snapshot with { LastReceivedAtUtc = item.ReceivedAtUtc };
        switch (item.Kind)
        {
            case PortfolioEventKind.AccountValue:
                var value = item.Value ?? throw new InvalidDataException("Missing account value.");
                // The new value replaces any entry with the same key and currency: the old entry
                // is filtered out, the new one appended, and the result sorted so the order does
                // not depend on arrival.
                next = next with
                {
                    Values = snapshot.Values
                        .Where(existing => existing.Key != value.Key || existing.Currency != value.Currency)
                        .Append(value)
                        .OrderBy(existing => existing.Key)
                        .ThenBy(existing => existing.Currency)
                        .ToArray()
                };
                // The key is matched without regard to case, and only a raw value of "true" in any
                // letter case marks the account ready. Any other text clears the flag.
                if (value.Key.Equals("AccountReady", StringComparison.OrdinalIgnoreCase))
                    next = next with { AccountReady = value.RawValue.Equals("true", StringComparison.OrdinalIgnoreCase) };
                break;

            case PortfolioEventKind.Position:
                var position = item.Position ?? throw new InvalidDataException("Missing position.");
                // Positions are keyed by StableKey. A zero quantity removes the position instead
                // of storing a flat row.
                var withoutPosition = snapshot.Positions
                    .Where(existing => existing.Instrument.StableKey != position.Instrument.StableKey);
                var positions = position.Quantity == 0 ? withoutPosition : withoutPosition.Append(position);
                next = next with
                {
                    Positions = positions
                        .OrderBy(existing => existing.Instrument.DisplaySymbol)
                        .ToArray()
                };
                // A flat position drops its per-position P&L and records when it was seen flat.
                // That time is recorded only for a positive ConId. A later nonzero quantity for
                // the same ConId removes the record again.
                if (position.Quantity == 0)
                {
                    var observed = new Dictionary<int, DateTimeOffset>(snapshot.FlatPositionObservedAtUtcByConId);
                    if (position.Instrument.ConId > 0)
                        observed[position.Instrument.ConId] = item.ReceivedAtUtc;
                    next = next with
                    {
                        PositionPnls = snapshot.PositionPnls.Where(i => i.ConId != position.Instrument.ConId).ToArray(),
                        FlatPositionObservedAtUtcByConId = observed
                    };
                }
                else if (snapshot.FlatPositionObservedAtUtcByConId.ContainsKey(position.Instrument.ConId))
                {
                    var observed = new Dictionary<int, DateTimeOffset>(snapshot.FlatPositionObservedAtUtcByConId);
                    observed.Remove(position.Instrument.ConId);
                    next = next with { FlatPositionObservedAtUtcByConId = observed };
                }
                break;

            case PortfolioEventKind.BrokerPnl:
                var pnl = item.Pnl ?? throw new InvalidDataException("Missing broker P&L.");
                // A P&L without a ConId is account-level. A position-level P&L is kept only while
                // a position with that ConId exists; otherwise only the timestamp from the earlier
                // step changes.
                if (pnl.ConId is null)
                    next = next with { AccountPnl = pnl };
                else if (snapshot.Positions.Any(x => x.Instrument.ConId == pnl.ConId))
                    next = next with
                    {
                        PositionPnls = snapshot.PositionPnls
                            .Where(existing => existing.ConId != pnl.ConId)
                            .Append(pnl)
                            .OrderBy(existing => existing.ConId)
                            .ToArray()
                    };
                break;

            case PortfolioEventKind.ValuesComplete:
                next = next with { ValuesComplete = true };
                break;

            case PortfolioEventKind.PositionsComplete:
                next = next with { PositionsComplete = true, PositionsCompletedAtUtc = item.ReceivedAtUtc };
                break;

            case PortfolioEventKind.Error:
                return snapshot;

            default:
                // Unrecognised kinds raise an error rather than being silently ignored.
                throw new InvalidDataException("Unknown portfolio event.");
        }

        // A not-ready account overrides completeness: the state becomes Unavailable and
        // CompletedAtUtc is cleared, even when both completion flags are set.
        if (!next.AccountReady)
        {
            return next with
            {
                State = PortfolioState.Unavailable,
                CompletedAtUtc = null,
                Message = "IB reports that the account is not ready. Refresh after the broker reset completes."
            };
        }

        // The snapshot is Ready only once both completion flags are set. CompletedAtUtc keeps the
        // time of the first completing event, so later streamed updates leave it unchanged.
        var complete = next.ValuesComplete && next.PositionsComplete && next.AccountReady;
        return next with
        {
            State = complete ? PortfolioState.Ready : PortfolioState.Loading,
            CompletedAtUtc = complete ? next.CompletedAtUtc ?? item.ReceivedAtUtc : null,
            Message = complete
                ? "Initial account values and positions received. Subsequent changes are streamed by IB."
                : !next.AccountReady ? "IB reports that this account is not ready."
                : "Waiting for both account and position snapshots."
        };
    }

    /// <summary>
    /// The checks run in a fixed order and the first match wins. For example, a Waiting record
    /// received 20 seconds ago reads "Waiting for IB P&amp;L." and one received 40 seconds ago
    /// reads "No IB response after 30 seconds." A filled record aged 15 seconds is reported as
    /// older than 10 seconds.
    /// </summary>
    public static string BrokerPnlStatus(PortfolioSnapshot snapshot, BrokerPnl pnl, DateTimeOffset now)
    {
        if (pnl is null) return "No recorded P&L response.";
        if (snapshot.State is not (PortfolioState.Loading or PortfolioState.Ready))
            return "Historical / unavailable account snapshot.";
        if (pnl.State == BrokerPnlState.Unavailable)
            return "Unavailable: " + pnl.Message;
        if (now < pnl.ReceivedAtUtc)
            return "Receipt timestamp is ahead of the session clock.";
        var age = now - pnl.ReceivedAtUtc;
        if (pnl.State == BrokerPnlState.Waiting)
            return age <= TimeSpan.FromSeconds(30) ? "Waiting for IB P&L." : "No IB response after 30 seconds.";
        if (age > TimeSpan.FromSeconds(10)) return "Last received P&L is older than 10 seconds.";
        // For a position-level P&L, the quantity must equal the snapshot's position quantity. A
        // missing position yields null, which never equals a supplied quantity, so it also takes
        // this branch.
        if (pnl.ConId is int conId
            && (pnl.Quantity is null
                || snapshot.Positions.FirstOrDefault(position => position.Instrument.ConId == conId)?.Quantity != pnl.Quantity))
            return "P&L quantity differs from the position snapshot or is unavailable.";
        return pnl.Daily is null || pnl.Unrealized is null || pnl.Realized is null
            || (pnl.ConId is not null && pnl.Value is null)
            ? "Recent response; some amounts are unset by IB."
            : "Recent IB response; valuation time not supplied.";
    }

    public static PositionEstimate Estimate(AccountPosition position,
        IReadOnlyList<InstrumentRuntimeState> market, DateTimeOffset now)
    {
        // A stock without a parseable multiplier defaults to 1. Other types keep null, which fails
        // the check below.
        var suppliedMultiplier = ParseNumber(position.Instrument.Multiplier);
        var stockMultiplier = position.Instrument.SecurityType == "STK" && suppliedMultiplier is null ? 1m : suppliedMultiplier;
        // A ConId of zero or less never matches, so an instrument without an id never gets a
        // quote.
        var runtime = market.FirstOrDefault(item => item.Instrument.ConId > 0
            && item.Instrument.ConId == position.Instrument.ConId);
        var currency = position.Instrument.Currency;
        if (position.Instrument.SecurityType is not ("STK" or "FUT" or "OPT" or "FOP"))
            return new(position, null, stockMultiplier, null, null, currency, "No valuation model for this instrument type.");

        var quote = runtime?.Quote;
        // Every condition must hold: a live, subscribed, non-stale feed, a last price within 30
        // seconds and above zero, a positive multiplier, and a currency that exactly matches the
        // position's currency.
        if (quote is null || !runtime.IsSubscribed || runtime.IsStale
            || runtime.QuoteStatus.State != InstrumentFeedStateKind.Live
            || !QuoteFreshness.Last(quote, now, TimeSpan.FromSeconds(30)) || quote.Last <= 0
            || stockMultiplier is null || stockMultiplier <= 0 || currency.Length == 0
            || !string.Equals(runtime.Instrument.Currency, currency, StringComparison.Ordinal))
            return new(position, null, stockMultiplier, null, null, currency, "Fresh live price, currency and multiplier required.");

        try
        {
            // Example: 3 units at a last price of 100.5 with multiplier 50 give 15075. With an
            // average cost of 4000, the unrealized amount is 15075 − 3 × 4000 = 3075. Decimal
            // overflow in either step throws and is caught below.
            var marketValue = position.Quantity * quote.Last * stockMultiplier.Value;
            return new PositionEstimate(position, quote.Last, stockMultiplier, marketValue,
                position.AverageCost is { } averageCost ? marketValue - position.Quantity * averageCost : null, currency,
                position.Instrument.SecurityType == "FUT"
                    ? "Local notional estimate from last price; not broker equity."
                    : "Local estimate from last price; excludes exit fees and FX.")
            { PriceTimestampUtc = QuoteFreshness.LastAt(quote) };
        }
        catch (OverflowException)
        {
            return new(position, null, stockMultiplier, null, null, currency, "Values exceed supported numeric range.");
        }
    }
}
