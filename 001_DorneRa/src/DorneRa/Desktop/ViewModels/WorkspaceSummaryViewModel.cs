/*
 * Builds the one-line workspace summary by joining segments with a middle dot. Refresh is the only
 * writer: from the instrument cards, the selected card, the session snapshot and the caller's
 * session text it always emits the panel count, session text and market-data mode, then appends
 * each count segment only when that count is positive. The generated Summary property notifies
 * bindings whenever Refresh replaces it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// Calculates the workspace summary shown when the connection detail bar is
/// collapsed. Keeping this outside MainWindow allows Refresh to run many times
/// during startup and reconnect churn without rebuilding the whole shell view.
/// </summary>
public sealed partial class WorkspaceSummaryViewModel : ObservableObject
{
    /// <summary>
    /// Text shown before the first Refresh; assigning Summary raises a change notification.
    /// </summary>
    [ObservableProperty]
    private string summary = "0 panels · Disconnected";

    public void Refresh(
        IReadOnlyCollection<InstrumentCardViewModel> instruments,
        InstrumentCardViewModel? selectedInstrument,
        BrokerSessionSnapshot session,
        string sessionText,
        bool useDelayedData)
    {
        var selectedSymbol = selectedInstrument?.Instrument.DisplaySymbol;
        var parts = new List<string>
        {
            $"{instruments.Count} panel(s)",
            sessionText,
            "Auto market data"
        };

        // The retry segment needs both the reconnecting state and at least one attempt, e.g.
        // attempt 3 gives "Retry 3".
        if (session.State == BrokerConnectionState.Reconnecting && session.ReconnectAttempt > 0)
        {
            parts.Add($"Retry {session.ReconnectAttempt}");
        }

        var staleCount = instruments.Count(card => card.LatestState.IsStale);
        if (staleCount > 0)
        {
            parts.Add($"Stale {staleCount}");
        }

        // Stale cards are excluded so a stale card with a delayed quote is counted once, under
        // Stale.
        var delayedCount = instruments.Count(card =>
            !card.LatestState.IsStale &&
            card.LatestState.QuoteStatus.State == InstrumentFeedStateKind.Delayed);
        if (delayedCount > 0)
        {
            parts.Add($"Q delayed {delayedCount}");
        }

        // Unlike the delayed count, this includes stale cards.
        var quoteIssueCount = instruments.Count(card =>
            card.LatestState.QuoteStatus.State is InstrumentFeedStateKind.Inactive or InstrumentFeedStateKind.Unsupported);
        if (quoteIssueCount > 0)
        {
            parts.Add($"Q issues {quoteIssueCount}");
        }

        // A card counts once even when several of its bars, tape and depth feeds are limited.
        var optionalFeedLimitCount = instruments.Count(card => HasOptionalFeedLimit(card.LatestState));
        if (optionalFeedLimitCount > 0)
        {
            parts.Add($"Feed limits {optionalFeedLimitCount}");
        }

        if (!string.IsNullOrWhiteSpace(selectedSymbol))
        {
            parts.Add($"Selected {selectedSymbol}");
        }

        // Example: 2 cards, session text "Connected", one stale card and selection XYZ give "2
        // panel(s) · Connected · Auto market data · Stale 1 · Selected XYZ".
        Summary = string.Join(" · ", parts);
    }

    private static bool HasOptionalFeedLimit(InstrumentRuntimeState state)
    {
        return state.BarsStatus.State is InstrumentFeedStateKind.Inactive or InstrumentFeedStateKind.Unsupported
            || state.TapeStatus.State is InstrumentFeedStateKind.Inactive or InstrumentFeedStateKind.Unsupported
            || state.DepthStatus.State is InstrumentFeedStateKind.Inactive or InstrumentFeedStateKind.Unsupported;
    }
}
