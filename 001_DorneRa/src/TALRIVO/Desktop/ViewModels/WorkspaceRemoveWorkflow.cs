using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

/// <summary>
/// Coordinates removal of a selected instrument card without mutating WorkspaceViewModel directly.
/// </summary>
public sealed class WorkspaceRemoveWorkflow
{
    /// <summary>
    /// Removes the selected instrument from the shell workflow.
    /// </summary>
    /// <param name="selected">Selected instrument card to remove.</param>
    /// <param name="currentInstruments">Current left-region instrument list before removal.</param>
    /// <param name="sessionState">Current broker session state.</param>
    /// <param name="unsubscribeAsync">Delegate that cancels shared Last for the removed key when connected.</param>
    /// <param name="saveWatchlistAsync">Delegate that persists the remaining instrument list.</param>
    /// <param name="cancellationToken">Cancellation token for the workflow.</param>
    /// <returns>A workflow result describing the remaining instruments and status.</returns>
    public async Task<WorkspaceRemoveWorkflowResult> RemoveAsync(
        InstrumentCardViewModel selected,
        IEnumerable<InstrumentCardViewModel> currentInstruments,
        BrokerConnectionState sessionState,
        Func<string, CancellationToken, Task> unsubscribeAsync,
        Func<IReadOnlyList<ResolvedInstrument>, CancellationToken, Task> saveWatchlistAsync,
        CancellationToken cancellationToken = default)
    {
        var instrument = selected.Instrument;
        var instrumentKey = instrument.StableKey;
        var unsubscribed = false;
        // Any state except Disconnected counts as connected, so the unsubscribe also runs while
        // the session is still connecting or reconnecting.
        if (sessionState != BrokerConnectionState.Disconnected)
        {
            // If unsubscribing throws, the watchlist is not saved and no result is returned, so
            // the card stays in the saved list.
            await unsubscribeAsync(instrumentKey, cancellationToken);
            unsubscribed = true;
        }

        // Keys are compared ignoring case, so every card whose key matches the removed one is
        // dropped, not only the selected card. With cards "AAPL", "aapl" and "MSFT", removing
        // "AAPL" saves only "MSFT".
        var remaining = currentInstruments
            .Where(card => !card.Instrument.StableKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase))
            .Select(card => card.Instrument)
            .ToArray();
        // The save happens only after a successful unsubscribe, so the saved list never includes a
        // card whose feed is still running.
        await saveWatchlistAsync(remaining, cancellationToken);
        return WorkspaceRemoveWorkflowResult.Removed(instrument, remaining, unsubscribed);
    }
}
