/*
 * Removes a selected instrument card from the workspace. It unsubscribes the card's key unless the
 * broker session is disconnected, saves a watchlist made of every other card's instrument, and
 * returns what was done.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceRemoveWorkflow
{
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

        // Only Disconnected skips the unsubscribe; every other state calls it, and the flag
        // records which path ran for the result.
        if (sessionState != BrokerConnectionState.Disconnected)
        {
            await unsubscribeAsync(instrumentKey, cancellationToken);
            unsubscribed = true;
        }

        // Keys are compared ignoring case, so cards keyed "abc" and "ABC" are both dropped when
        // either is removed.
        var remaining = currentInstruments
            .Where(card => !card.Instrument.StableKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase))
            .Select(card => card.Instrument)
            .ToArray();

        // Runs after the unsubscribe, so if unsubscribing throws, the watchlist is never saved.
        await saveWatchlistAsync(remaining, cancellationToken);
        return WorkspaceRemoveWorkflowResult.Removed(instrument, remaining, unsubscribed);
    }
}
