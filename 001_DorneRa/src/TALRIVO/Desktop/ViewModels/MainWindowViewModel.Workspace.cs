/*
 * Decides what the desktop shell does when the user adds a search result to the workspace or
 * changes appearance settings, and returns result objects that say what happened instead of
 * touching the UI. Adding runs in two steps: the command workflow resolves the selected result and
 * turns failures into a status message, and the add workflow receives the resolved instrument,
 * rejects duplicates, saves the watchlist and subscribes when the broker session is ready. The
 * appearance workflow maps a theme choice or a changed property name to whether cards should be
 * refreshed, settings persisted and which status text to show. Saving, subscribing, resolving and
 * theme selection are all passed in as delegates.
 */
using TALRIVO.Application;
using TALRIVO.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TALRIVO.Desktop.ViewModels;

/// <summary>
/// Desktop-owned workspace workflow helpers. They translate app search/session state into
/// UI cards and runtime subscriptions, while keeping composition out of the Avalonia shell.
/// </summary>
public sealed class WorkspaceAddSelectedCommandWorkflow
{
    /// <summary>
    /// A null selection or a resolver that yields null gives NoOp. Any exception from either
    /// delegate is caught and becomes a status line naming the selection's display symbol.
    /// </summary>
    public async Task<WorkspaceAddSelectedCommandResult> AddSelectedAsync(
        SearchResultViewModel? selected,
        Func<Task<ResolvedInstrument?>> resolveSelectedAsync,
        Func<ResolvedInstrument, Task<WorkspaceAddWorkflowResult>> addResolvedAsync)
    {
        if (selected is null)
        {
            return WorkspaceAddSelectedCommandResult.NoOp();
        }

        try
        {
            var resolved = await resolveSelectedAsync();
            if (resolved is null)
            {
                return WorkspaceAddSelectedCommandResult.NoOp();
            }

            var result = await addResolvedAsync(resolved);
            return WorkspaceAddSelectedCommandResult.FromAddResult(result);
        }
        catch (Exception ex)
        {
            return WorkspaceAddSelectedCommandResult.Status($"Unable to add {selected.Instrument.DisplaySymbol}: {ex.Message}");
        }
    }
}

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
        // Checks both the card dictionary key and each existing card, so a duplicate under a
        // different stable key is still caught by the symbol comparison below.
        if (currentCards.ContainsKey(resolved.StableKey) ||
            currentInstruments.Any(card => IsSameWorkspaceInstrument(card.Instrument, resolved)))
        {
            return WorkspaceAddWorkflowResult.Duplicate(resolved);
        }

        // The saved list is the existing instruments in order with the new one appended last, and
        // it is saved before any subscription. If saving throws, nothing is subscribed and the
        // exception reaches the caller.
        await saveWatchlistAsync(
            currentInstruments
                .Select(card => card.Instrument)
                .Append(resolved)
                .ToArray(),
            cancellationToken);

        var subscribed = false;
        // Outside the Ready state the instrument is only saved, and subscribed stays false. In
        // Ready, subscribed becomes true once subscribeAsync returns without throwing.
        if (sessionState == BrokerConnectionState.Ready)
        {
            await subscribeAsync(resolved, cancellationToken);
            subscribed = true;
        }

        return WorkspaceAddWorkflowResult.Added(resolved, subscribed);
    }

    /// <summary>
    /// Keys match ignoring case. Otherwise a non-blank symbol plus security type and currency must
    /// all match ignoring case: an existing AAPL/STK/USD matches a candidate aapl/stk/usd with a
    /// different key. A blank existing symbol leaves only the key test.
    /// </summary>
    private static bool IsSameWorkspaceInstrument(ResolvedInstrument existing, ResolvedInstrument candidate)
    {
        if (existing.StableKey.Equals(candidate.StableKey, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return !string.IsNullOrWhiteSpace(existing.DisplaySymbol) &&
            existing.DisplaySymbol.Equals(candidate.DisplaySymbol, StringComparison.OrdinalIgnoreCase) &&
            existing.SecurityType.Equals(candidate.SecurityType, StringComparison.OrdinalIgnoreCase) &&
            existing.Currency.Equals(candidate.Currency, StringComparison.OrdinalIgnoreCase);
    }
}

public sealed class WorkspaceAppearanceCommandWorkflow
{
    /// <summary>
    /// A null theme gives NoOp and selectTheme is not called.
    /// </summary>
    public WorkspaceAppearanceCommandResult ApplyPreset(
        AppearanceThemeOption? theme,
        Action<AppearanceThemeOption> selectTheme)
    {
        if (theme is null)
        {
            return WorkspaceAppearanceCommandResult.NoOp();
        }

        selectTheme(theme);
        return WorkspaceAppearanceCommandResult.Persisting($"Appearance theme saved: {theme.Label}.", true);
    }

    /// <summary>
    /// Before initialization each recognized property only refreshes cards, with no status text and
    /// nothing persisted. Unrecognized or null names give NoOp.
    /// </summary>
    public WorkspaceAppearanceCommandResult HandlePropertyChanged(
        string? propertyName,
        bool initialized,
        bool dynamicAppearanceEnabled,
        string selectedThemeLabel)
    {
        if (propertyName == "SelectedTheme")
        {
            // A theme change refreshes cards and shows the label but is not persisted here, unlike
            // the other settings below.
            return initialized
                ? WorkspaceAppearanceCommandResult.ApplyCards($"Appearance: {selectedThemeLabel}.")
                : WorkspaceAppearanceCommandResult.ApplyCards(null);
        }

        if (propertyName == "DynamicEnabled")
        {
            // When enabled, the status text names the dynamic shell. When disabled, it falls back
            // to the selected theme's label.
            return initialized
                ? WorkspaceAppearanceCommandResult.ApplyCardsAndPersist(
                    dynamicAppearanceEnabled ? "Appearance: Dynamic shell enabled." : $"Appearance: {selectedThemeLabel}.")
                : WorkspaceAppearanceCommandResult.ApplyCards(null);
        }

        if (propertyName == "QuoteLegendVisible")
        {
            return initialized
                ? WorkspaceAppearanceCommandResult.ApplyCardsAndPersist("Appearance: quote legends saved.")
                : WorkspaceAppearanceCommandResult.ApplyCards(null);
        }

        if (propertyName == "HighlightMode" ||
            propertyName == "HighlightDurationMs")
        {
            return initialized
                ? WorkspaceAppearanceCommandResult.ApplyCardsAndPersist("Appearance: quote highlight settings saved.")
                : WorkspaceAppearanceCommandResult.ApplyCards(null);
        }

        return WorkspaceAppearanceCommandResult.NoOp();
    }
}
