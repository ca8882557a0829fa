/*
 * Turns the four stages of dragging an instrument card (begin, preview, cancel, complete) into
 * WorkspacePanelDragResult values that say which state changes the caller should make. The
 * workflow holds no state and changes nothing itself. Every stage returns Ignore when the card is
 * null, so callers check ShouldApply before acting on the other flags. Begin raises the card to
 * z-index 10, Cancel and Complete return it to 0, and only Complete asks for the layout to be
 * persisted and the summary refreshed.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// View-model workflows extracted from the workspace composition surface.
/// </summary>
public sealed class WorkspacePanelDragWorkflow
{
    /// <summary>Begins the requested operation.</summary>
    public WorkspacePanelDragResult Begin(InstrumentCardViewModel? card)
    {
        // A null card yields Ignore: ShouldApply is false, every other flag is off and the status
        // message is empty.
        if (card is null)
        {
            return WorkspacePanelDragResult.Ignore();
        }

        // Z-index 10 lifts the dragged card above cards at 0. No bounds, layout or save flags are
        // set, so the start of a drag persists nothing.
        return WorkspacePanelDragResult.Apply(
            zIndex: 10);
    }

    /// <summary>Previews pending changes without committing them.</summary>
    public WorkspacePanelDragResult Preview(InstrumentCardViewModel? card)
    {
        if (card is null)
        {
            return WorkspacePanelDragResult.Ignore();
        }

        // Preview sets no ZIndex and only asks for the canvas bounds to be updated while the card
        // moves.
        return WorkspacePanelDragResult.Apply(
            shouldUpdateCanvasBounds: true);
    }

    /// <summary>Cancels a pending workspace panel drag.</summary>
    public WorkspacePanelDragResult Cancel(InstrumentCardViewModel? card)
    {
        if (card is null)
        {
            return WorkspacePanelDragResult.Ignore();
        }

        // Cancel asks for the stored layout to be applied instead of persisting the dragged
        // position, and it sets no status message.
        return WorkspacePanelDragResult.Apply(
            zIndex: 0,
            shouldApplyStoredLayout: true,
            shouldUpdateCanvasBounds: true);
    }

    /// <summary>Completes a workspace panel drag.</summary>
    public WorkspacePanelDragResult Complete(InstrumentCardViewModel? card)
    {
        if (card is null)
        {
            return WorkspacePanelDragResult.Ignore();
        }

        // For a card whose DisplaySymbol is "ABC" the message is "ABC moved in workspace.", so
        // HasStatusMessage is true only for this stage.
        return WorkspacePanelDragResult.Apply(
            zIndex: 0,
            shouldUpdateCanvasBounds: true,
            shouldPersistLayout: true,
            shouldRefreshSummary: true,
            statusMessage: $"{card.Instrument.DisplaySymbol} moved in workspace.");
    }
}

/// <summary>Represents workspace panel drag result.</summary>
public sealed record WorkspacePanelDragResult(
    bool ShouldApply,
    int? ZIndex,
    bool ShouldApplyStoredLayout,
    bool ShouldUpdateCanvasBounds,
    bool ShouldPersistLayout,
    bool ShouldRefreshSummary,
    string StatusMessage)
{
    /// <summary>Returns a result without applying state changes.</summary>
    public static WorkspacePanelDragResult Ignore() => new(
        ShouldApply: false,
        ZIndex: null,
        ShouldApplyStoredLayout: false,
        ShouldUpdateCanvasBounds: false,
        ShouldPersistLayout: false,
        ShouldRefreshSummary: false,
        StatusMessage: string.Empty);

    /// <summary>Returns a result that applies panel drag state changes.</summary>
    public static WorkspacePanelDragResult Apply(
        int? zIndex = null,
        bool shouldApplyStoredLayout = false,
        bool shouldUpdateCanvasBounds = false,
        bool shouldPersistLayout = false,
        bool shouldRefreshSummary = false,
        string statusMessage = "") => new(
            ShouldApply: true,
            ZIndex: zIndex,
            ShouldApplyStoredLayout: shouldApplyStoredLayout,
            ShouldUpdateCanvasBounds: shouldUpdateCanvasBounds,
            ShouldPersistLayout: shouldPersistLayout,
            ShouldRefreshSummary: shouldRefreshSummary,
            StatusMessage: statusMessage);

    /// <summary>Gets whether the result carries a status message.</summary>
    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);
}
