/*
 * Turns appearance actions and property-change notifications into a result record. The record
 * tells the caller whether to reapply card styling, persist the layout, refresh the summary and
 * show a status message. The workflow keeps no state of its own: the caller passes in the changed
 * property name and whether initialization has finished, then acts on the returned flags.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceAppearanceCommandWorkflow
{
    public WorkspaceAppearanceCommandResult ApplyPreset(
        AppearanceThemeOption? theme,
        Action<AppearanceThemeOption> selectTheme)
    {
        // A null theme returns a no-op before the callback runs.
        if (theme is null)
            return WorkspaceAppearanceCommandResult.NoOp();

        // The callback runs before the result is built. The result persists and may refresh the
        // summary, but it leaves ShouldApplyCards false.
        selectTheme(theme);
        return WorkspaceAppearanceCommandResult.Persisting(
            $"Appearance theme saved: {theme.Label}.",
            refreshSummary: true);
    }

    public WorkspaceAppearanceCommandResult HandlePropertyChanged(
        string? propertyName,
        bool initialized,
        string? selectedThemeLabel)
    {
        // A theme change reapplies cards but never persists here. Before initialization it carries
        // no message, so HasStatusMessage is false.
        if (propertyName == nameof(AppearanceViewModel.SelectedTheme))
            return WorkspaceAppearanceCommandResult.ApplyCards(
                initialized ? $"Appearance: {selectedThemeLabel}." : null);

        // For this group and the ones after it, a change while initialized is false only reapplies
        // cards, with no persistence and no status message.
        if (propertyName is nameof(AppearanceViewModel.CardHeaderColor)
            or nameof(AppearanceViewModel.CardHeaderContent))
        {
            return initialized
                ? WorkspaceAppearanceCommandResult.ApplyCardsAndPersist("Appearance: card header settings saved.")
                : WorkspaceAppearanceCommandResult.ApplyCards();
        }

        if (propertyName == nameof(AppearanceViewModel.QuoteLegendVisible))
        {
            return initialized
                ? WorkspaceAppearanceCommandResult.ApplyCardsAndPersist("Appearance: quote legends saved.")
                : WorkspaceAppearanceCommandResult.ApplyCards();
        }

        if (propertyName is nameof(AppearanceViewModel.HighlightMode)
            or nameof(AppearanceViewModel.HighlightDurationMs)
            or nameof(AppearanceViewModel.QuoteBidAskPriceHighlightEnabled)
            or nameof(AppearanceViewModel.QuoteBidAskSizeHighlightEnabled)
            or nameof(AppearanceViewModel.QuoteLastPriceHighlightEnabled))
        {
            return initialized
                ? WorkspaceAppearanceCommandResult.ApplyCardsAndPersist("Appearance: quote highlight settings saved.")
                : WorkspaceAppearanceCommandResult.ApplyCards();
        }

        // A null name or an unrecognised name produces a no-op.
        return WorkspaceAppearanceCommandResult.NoOp();
    }
}

public sealed record WorkspaceAppearanceCommandResult(
    bool ShouldApplyCards,
    bool ShouldPersistLayout,
    bool ShouldRefreshSummary,
    string StatusMessage,
    bool HasStatusMessage)
{
    public static WorkspaceAppearanceCommandResult NoOp() =>
        new(false, false, false, string.Empty, false);

    /// <summary>
    /// HasStatusMessage follows the message's content. For example, ApplyCards(" ") stores " " but
    /// reports HasStatusMessage as false.
    /// </summary>
    public static WorkspaceAppearanceCommandResult ApplyCards(string? statusMessage = null) =>
        new(
            true,
            false,
            false,
            statusMessage ?? string.Empty,
            !string.IsNullOrWhiteSpace(statusMessage));

    public static WorkspaceAppearanceCommandResult ApplyCardsAndPersist(string statusMessage) =>
        new(true, true, false, statusMessage, true);

    /// <summary>
    /// Unlike the card results, this one never asks for cards to be reapplied.
    /// </summary>
    public static WorkspaceAppearanceCommandResult Persisting(string statusMessage, bool refreshSummary) =>
        new(false, true, refreshSummary, statusMessage, true);
}
