/*
 * Gives the desktop shell one entry point for its saved state. The window layout goes to the
 * layout store, while the watchlist, per-instrument quote preferences and broker feed capabilities
 * go to the instrument state store. Only LoadLayoutAsync adds logic, replacing a missing layout
 * with a new default document. Every other method returns the store's ValueTask directly without
 * awaiting, so results and exceptions are exactly the store's.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Coordinators;

/// <summary>
/// Coordinates desktop workspace persistence without imposing any particular
/// UI toolkit or storage engine on generated code.
/// </summary>
public sealed class WorkspaceCoordinator
{
    private readonly IWorkspaceLayoutStore _layoutStore;
    private readonly IInstrumentStateStore _instrumentStateStore;

    public WorkspaceCoordinator(
        IWorkspaceLayoutStore layoutStore,
        IInstrumentStateStore instrumentStateStore)
    {
        _layoutStore = layoutStore;
        _instrumentStateStore = instrumentStateStore;
    }

    /// <summary>A folder with no saved layout starts from the default layout.</summary>
    public async ValueTask<WorkspaceLayoutDocument> LoadLayoutAsync(CancellationToken cancellationToken = default) =>
        await _layoutStore.LoadAsync(cancellationToken) ?? new WorkspaceLayoutDocument();

    public ValueTask SaveLayoutAsync(
        WorkspaceLayoutDocument document,
        CancellationToken cancellationToken = default) =>
        _layoutStore.SaveAsync(document, cancellationToken);

    /// <summary>
    /// The watchlist is loaded and saved as one whole list, while preferences and capabilities are
    /// looked up per instrumentKey.
    /// </summary>
    public ValueTask<IReadOnlyList<ResolvedInstrument>> LoadWatchlistAsync(
        CancellationToken cancellationToken = default) =>
        _instrumentStateStore.LoadWatchlistAsync(cancellationToken);

    public ValueTask SaveWatchlistAsync(
        IReadOnlyList<ResolvedInstrument> instruments,
        CancellationToken cancellationToken = default) =>
        _instrumentStateStore.SaveWatchlistAsync(instruments, cancellationToken);

    public ValueTask<QuotePreferences> LoadPreferencesAsync(
        string instrumentKey,
        CancellationToken cancellationToken = default) =>
        _instrumentStateStore.LoadPreferencesAsync(instrumentKey, cancellationToken);

    /// <summary>
    /// Unlike the load, the save takes no instrumentKey, so the store must identify the instrument
    /// from the preferences object itself.
    /// </summary>
    public ValueTask SavePreferencesAsync(
        QuotePreferences preferences,
        CancellationToken cancellationToken = default) =>
        _instrumentStateStore.SavePreferencesAsync(preferences, cancellationToken);

    public ValueTask<IReadOnlyList<BrokerFeedCapability>> LoadBrokerCapabilitiesAsync(
        string instrumentKey,
        CancellationToken cancellationToken = default) =>
        _instrumentStateStore.LoadBrokerCapabilitiesAsync(instrumentKey, cancellationToken);

    /// <summary>
    /// Saves one capability at a time, while the load returns every capability stored for an
    /// instrument.
    /// </summary>
    public ValueTask SaveBrokerCapabilityAsync(
        BrokerFeedCapability capability,
        CancellationToken cancellationToken = default) =>
        _instrumentStateStore.SaveBrokerCapabilityAsync(capability, cancellationToken);
}
