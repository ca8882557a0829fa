/*
 * Turns one instrument's live quote, bar and trigger settings into a set of booleans saying which
 * book and tape triggers currently hold. Nothing fires unless the instrument is subscribed and not
 * stale. Book triggers need a quote whose feed is live and at most 30 seconds old, and each side
 * is also checked by its own timestamp. Tape triggers use the first bar in the list, which must be
 * recent and match the bar feed's last data time. The tape revisions are always copied through
 * unchanged.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Holds the result of one Read call. BidSize and AskSize are null unless that side of the quote
/// passed its freshness check, so a null size means "not usable", not "zero".
/// </summary>
public readonly record struct MarketTriggerActivity(
    bool BookEvent,
    bool BookAlert,
    bool SpreadAlert,
    long TapeEventRevision,
    long TapeAlertRevision,
    bool TapeEventFresh,
    bool TapeAlertFresh,
    decimal? BidSize = null,
    decimal? AskSize = null);

public static class MarketTriggerObservation
{
    public static MarketTriggerActivity Read(
        InstrumentRuntimeState state,
        DateTimeOffset nowUtc)
    {
        var tapeEventRevision = state.Indicators.TapeEventRevision;
        var tapeAlertRevision = state.Indicators.TapeAlertRevision;
        // The tape revisions are still returned here, so callers can track them even while every
        // trigger reports false.
        if (!state.IsSubscribed || state.IsStale)
        {
            return new MarketTriggerActivity(
                false, false, false, tapeEventRevision, tapeAlertRevision, false, false);
        }

        var quote = state.Quote;
        // The quote's own FeedState wins over the instrument's quote status, and the status is
        // used only when the quote carries none.
        var quoteFresh = quote is not null &&
                         (quote.FeedState ?? state.QuoteStatus.State) ==
                         InstrumentFeedStateKind.Live &&
                         QuoteFreshness.Fresh(
                             quote.TimestampUtc, nowUtc, TimeSpan.FromSeconds(30));
        var components = quote?.Components;
        // With per-field timestamps the bid size is judged by its own time; without them the whole
        // quote's timestamp stands in. The result cannot be true unless quoteFresh is true.
        var bidFresh = quoteFresh &&
                       QuoteFreshness.Fresh(
                           components is null ? quote!.TimestampUtc : components.BidSize,
                           nowUtc,
                           TimeSpan.FromSeconds(30));
        var askFresh = quoteFresh &&
                       QuoteFreshness.Fresh(
                           components is null ? quote!.TimestampUtc : components.AskSize,
                           nowUtc,
                           TimeSpan.FromSeconds(30));
        var preferences = state.Preferences.Triggers;
        // Either side is enough. With a threshold of 500, a fresh bid size of 600 and an ask size
        // of 100 raise the event; a bid size of 600 whose timestamp is older than 30 seconds does
        // not.
        var blockEvent = preferences.BookBlockEventEnabled &&
                         state.Indicators.BookBlockEventActive &&
                         quote is not null &&
                         ((bidFresh && quote.BidSize >= (decimal)preferences.BookBlockEventValue) ||
                          (askFresh && quote.AskSize >= (decimal)preferences.BookBlockEventValue));
        // The alert also requires the block event setting to be enabled, so turning off the event
        // silences the alert too.
        var blockAlert = preferences.BookBlockEventEnabled &&
                         preferences.BookBlockAlertEnabled &&
                         state.Indicators.BookBlockAlertActive &&
                         quote is not null &&
                         ((bidFresh && quote.BidSize >= (decimal)preferences.BookBlockAlertValue) ||
                          (askFresh && quote.AskSize >= (decimal)preferences.BookBlockAlertValue));
        // Both prices must be positive before the spread counts. With bid 10.00, ask 10.05 and a
        // threshold of 0.05, the spread is 0.05 and the alert fires, provided the bid and ask
        // price timestamps are fresh.
        var spreadAlert = preferences.BookSpreadAlertEnabled &&
                          state.Indicators.SpreadAlertActive &&
                          quote is not null &&
                          quote.Bid > 0m && quote.Ask > 0m &&
                          quote.Ask - quote.Bid >= preferences.BookSpreadAlertValue &&
                          quoteFresh &&
                          QuoteFreshness.Fresh(
                              components is null ? quote.TimestampUtc : components.Bid,
                              nowUtc,
                              TimeSpan.FromSeconds(30)) &&
                          QuoteFreshness.Fresh(
                              components is null ? quote.TimestampUtc : components.Ask,
                              nowUtc,
                              TimeSpan.FromSeconds(30));
        // The first bar is taken as the latest, and barFresh then requires the bar feed's last
        // data time to equal exactly that bar's timestamp.
        var latestBar = state.Bars.FirstOrDefault();
        var barFresh = state.BarsStatus.State == InstrumentFeedStateKind.Live &&
                       latestBar is not null &&
                       state.BarsStatus.LastDataUtc == latestBar.TimestampUtc &&
                       QuoteFreshness.Fresh(
                           latestBar.TimestampUtc,
                           nowUtc,
                           TimeSpan.FromSeconds(30));
        // While the alert is enabled, the event fires below the alert threshold, so a bar at or
        // above it raises the alert and never both.
        var tapeEvent = barFresh &&
                        preferences.TapeTransactionEventEnabled &&
                        state.Indicators.TapeEventActive &&
                        latestBar!.Volume >= preferences.TapeTransactionEventValue &&
                        (!preferences.TapeTransactionAlertEnabled ||
                         latestBar.Volume < preferences.TapeTransactionAlertValue);
        // With the event at 100 and the alert at 500, a volume of 300 gives only the event and 600
        // gives only the alert. If the alert indicator is inactive, a volume of 600 gives neither.
        var tapeAlert = barFresh &&
                        preferences.TapeTransactionAlertEnabled &&
                        state.Indicators.TapeAlertActive &&
                        latestBar!.Volume >= preferences.TapeTransactionAlertValue;
        return new MarketTriggerActivity(
            blockEvent,
            blockAlert,
            spreadAlert,
            tapeEventRevision,
            tapeAlertRevision,
            tapeEvent,
            tapeAlert,
            bidFresh ? quote!.BidSize : null,
            askFresh ? quote!.AskSize : null);
    }
}
