/*
 * Turns successive runtime snapshots of each instrument into history rows by comparing the trigger
 * activity read now with the activity stored from the previous call for the same key. Observe and
 * Retain share one dictionary behind a single lock. The first observation of a key, or one whose
 * ConId differs from the stored one, only seeds the baseline and emits nothing. Retain drops
 * baselines for keys no longer supplied, so a returning key starts again with a silent seed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Observes the latest normalized runtime state and emits market-history rows only
/// when protected trigger evidence changes inside a monitored instrument session.
/// </summary>
public sealed class MarketAnalysisObserver
{
    private readonly object _sync = new();
    /// <summary>
    /// Keys are compared case-insensitively; each entry holds the ConId and activity seen last, so
    /// the next call can detect triggers that have just turned on.
    /// </summary>
    private readonly Dictionary<string, (int? ConId, MarketTriggerActivity Activity)> _previous =
        new(StringComparer.OrdinalIgnoreCase);

    public void Retain(IEnumerable<string> keys)
    {
        lock (_sync)
        {
            var current = keys.ToHashSet(StringComparer.OrdinalIgnoreCase);
            // ToArray copies the keys to remove before the dictionary is changed, because removing
            // entries while enumerating Keys would throw.
            foreach (var key in _previous.Keys.Where(key => !current.Contains(key)).ToArray())
            {
                _previous.Remove(key);
            }
        }
    }

    public IReadOnlyList<MarketAnalysisEvent> Observe(InstrumentRuntimeState state, DateTimeOffset nowUtc)
    {
        // A missing size is shown as a dash.
        static string Size(decimal? value)
            => value?.ToString(CultureInfo.InvariantCulture) ?? "—";

        lock (_sync)
        {
            var key = state.Instrument.StableKey;
            // System instruments return before their baseline is read or written.
            if (state.IsSystemInstrument)
            {
                return Array.Empty<MarketAnalysisEvent>();
            }

            var activity = MarketTriggerObservation.Read(state, nowUtc);
            var hadPrevious = _previous.TryGetValue(key, out var previous) &&
                              previous.ConId == state.Instrument.ConId;
            // The baseline is stored before the early return, so after a ConId change the next
            // call compares against this snapshot.
            _previous[key] = (state.Instrument.ConId, activity);
            if (!hadPrevious)
            {
                return Array.Empty<MarketAnalysisEvent>();
            }

            var rows = new List<MarketAnalysisEvent>();
            void Add(MarketAnalysisKind kind, DateTimeOffset timestamp, string message)
                => rows.Add(new MarketAnalysisEvent
                {
                    TimestampUtc = timestamp,
                    ObservedUtc = nowUtc,
                    InstrumentKey = key,
                    DisplaySymbol = state.Instrument.DisplaySymbol,
                    Kind = kind,
                    Message = message
                });

            var quote = state.Quote;
            // A book event is reported only when it has just started and no alert is active; if
            // both start together, only the alert row is written.
            if (!previous.Activity.BookEvent && activity.BookEvent && !activity.BookAlert)
            {
                Add(MarketAnalysisKind.BookEvent, quote.TimestampUtc,
                    FormattableString.Invariant(
                        $"Book event · bid size {Size(activity.BidSize)} / ask size {Size(activity.AskSize)} · threshold {state.Preferences.Triggers.BookBlockEventValue}"));
            }
            if (!previous.Activity.BookAlert && activity.BookAlert)
            {
                Add(MarketAnalysisKind.BookAlert, quote.TimestampUtc,
                    FormattableString.Invariant(
                        $"Book alert · bid size {Size(activity.BidSize)} / ask size {Size(activity.AskSize)} · threshold {state.Preferences.Triggers.BookBlockAlertValue}"));
            }
            if (!previous.Activity.SpreadAlert && activity.SpreadAlert)
            {
                Add(MarketAnalysisKind.SpreadAlert, quote.TimestampUtc,
                    FormattableString.Invariant(
                        $"Spread alert · bid {quote.Bid} / ask {quote.Ask} · spread {quote.Ask - quote.Bid} · threshold {state.Preferences.Triggers.BookSpreadAlertValue}"));
            }

            // The first bar supplies the timestamp and volume for both tape rows.
            var latest = state.Bars.FirstOrDefault();
            // Tape rows compare revisions rather than on/off flags, so a newer trigger is reported
            // even if the fresh flag never dropped: revision 3 after 2 emits a row, but 3 after 3
            // does not.
            if (activity.TapeEventFresh && activity.TapeEventRevision > previous.Activity.TapeEventRevision)
            {
                Add(MarketAnalysisKind.TapeEvent, latest.TimestampUtc,
                    FormattableString.Invariant(
                        $"Transaction event · five-second volume {latest.Volume} · threshold {state.Preferences.Triggers.TapeTransactionEventValue}"));
            }
            if (activity.TapeAlertFresh && activity.TapeAlertRevision > previous.Activity.TapeAlertRevision)
            {
                Add(MarketAnalysisKind.TapeAlert, latest.TimestampUtc,
                    FormattableString.Invariant(
                        $"Transaction alert · five-second volume {latest.Volume} · threshold {state.Preferences.Triggers.TapeTransactionAlertValue}"));
            }
            return rows;
        }
    }
}
