/*
 * Adds a resolved instrument to the workspace watchlist. It first rejects duplicates, then saves
 * the extended watchlist and, only while the broker session is connected, subscribes to learn
 * whether a usable quote feed exists. The result records whether entitlement was confirmed and
 * whether a connection was present. Any exception from saving or subscribing propagates to the
 * caller.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceAddWorkflow
{
    public async Task<WorkspaceAddWorkflowResult> AddResolvedAsync(
        ResolvedInstrument resolved,
        IEnumerable<InstrumentCardViewModel> currentInstruments,
        IReadOnlyDictionary<string, InstrumentCardViewModel> currentCards,
        BrokerConnectionState sessionState,
        Func<IReadOnlyList<ResolvedInstrument>, CancellationToken, Task> saveWatchlistAsync,
        Func<ResolvedInstrument, CancellationToken, Task<BrokerSubscriptionResult>> subscribeAsync,
        CancellationToken cancellationToken = default)
    {
        // Checks the card dictionary by key and also every card by looser identity, so the same
        // instrument under a different stable key is still a duplicate.
        if (currentCards.ContainsKey(resolved.StableKey) || currentInstruments.Any(card => IsSameWorkspaceInstrument(card.Instrument, resolved)))
            return WorkspaceAddWorkflowResult.Duplicate(resolved);

        // Persist membership before entitlement discovery.
        var persisted = currentInstruments
            .Select(card => card.Instrument).Append(resolved).ToArray();
        // If saving throws, no subscription is attempted.
        await saveWatchlistAsync(persisted, cancellationToken);

        var entitlementConfirmed = false;
        if (sessionState == BrokerConnectionState.Connected)
        {
            var subscription = await subscribeAsync(resolved, cancellationToken);
            // Only a usable Quote feed confirms entitlement; other usable feeds do not.
            entitlementConfirmed = subscription.Feeds.Any(feed => feed.Feed == BrokerFeedKind.Quote && feed.IsUsable);
        }

        return WorkspaceAddWorkflowResult.Added(resolved, entitlementConfirmed,
            sessionState == BrokerConnectionState.Connected);
    }

    /// <summary>
    /// Matches case-insensitively on stable key, or on display symbol plus security type plus
    /// currency. Example: "aapl" and "AAPL" with the same type and currency match even with
    /// different keys. A blank existing symbol leaves only the key comparison.
    /// </summary>
    private static bool IsSameWorkspaceInstrument(ResolvedInstrument existing, ResolvedInstrument candidate)
    {
        if (existing.StableKey.Equals(candidate.StableKey, StringComparison.OrdinalIgnoreCase))
            return true;

        return !string.IsNullOrWhiteSpace(existing.DisplaySymbol)
            && existing.DisplaySymbol.Equals(candidate.DisplaySymbol, StringComparison.OrdinalIgnoreCase)
            && existing.SecurityType.Equals(candidate.SecurityType, StringComparison.OrdinalIgnoreCase)
            && existing.Currency.Equals(candidate.Currency, StringComparison.OrdinalIgnoreCase);
    }
}
