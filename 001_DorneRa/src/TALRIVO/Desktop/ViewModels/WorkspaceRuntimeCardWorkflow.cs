namespace TALRIVO.Desktop.ViewModels;

/// <summary>
/// Coordinates runtime card upsert results with workspace selection state.
/// </summary>
public sealed class WorkspaceRuntimeCardWorkflow
{
    /// <summary>
    /// Converts an instrument-card runtime upsert into explicit workspace mutations.
    /// </summary>
    /// <param name="upsert">Result returned by <see cref="InstrumentCardsViewModel.UpsertCard"/>.</param>
    /// <param name="hasSelectedInstrument">Whether the workspace already has a selected instrument.</param>
    /// <param name="layoutCreated">Whether the runtime layout file needed to be created by the caller.</param>
    /// <returns>A deterministic result describing side effects for richer shells.</returns>
    public WorkspaceRuntimeCardResult ApplyUpsert(
        InstrumentCardsUpsertResult upsert,
        bool hasSelectedInstrument,
        bool layoutCreated)
    {
        // Auto-select the upserted card only when nothing is selected yet, so an existing user
        // choice is not replaced.
        var assignedSelection = hasSelectedInstrument ? null : upsert.Card;
        // When a selection already exists, the card is only reported back if the upsert marked it
        // as selected. Otherwise both selection values are null.
        var observedSelection = hasSelectedInstrument && upsert.WasSelected ? upsert.Card : null;
        return new WorkspaceRuntimeCardResult(
            SelectedInstrument: assignedSelection,
            SelectedDetailCard: observedSelection,
            ShouldUpdateCanvasBounds: true,
            ShouldRefreshSummary: true,
            LayoutCreated: layoutCreated);
    }
}
