namespace TALRIVO.Desktop.ViewModels;

/// <summary>
/// Applies remove-card workflow results to the shell collections without coupling the result shape to ViewModel internals.
/// </summary>
public sealed class WorkspaceRemoveResultMaterializer
{
    /// <summary>
    /// Mutates the provided shell collections after a successful remove workflow and returns the fixed-region shell values to apply.
    /// </summary>
    /// <param name="selected">Selected card being removed.</param>
    /// <param name="removeResult">Successful remove workflow result.</param>
    /// <param name="instrumentCards">Left-region instrument card collection.</param>
    /// <param name="workspaceCanvas">Runtime workspace canvas collection.</param>
    /// <returns>Updated shell values after removal.</returns>
    public WorkspaceRemoveMaterializationResult Materialize(
        InstrumentCardViewModel selected,
        WorkspaceRemoveWorkflowResult removeResult,
        InstrumentCardsViewModel instrumentCards,
        WorkspaceCanvasViewModel workspaceCanvas)
    {
        // Remove the card before reading the new selection, so FirstOrDefault can never hand back
        // the card that was just removed. When it was the last card, the selection becomes null.
        instrumentCards.Remove(selected);
        workspaceCanvas.RemoveTwsItem(removeResult.InstrumentKey);

        // The flags are always true here, because every removal changes the layout and the
        // summary.
        return new WorkspaceRemoveMaterializationResult(
            SelectedInstrument: instrumentCards.FirstOrDefault(),
            LayoutItems: workspaceCanvas.Items,
            ShouldUpdateCanvasBounds: true,
            ShouldPersistLayout: true,
            ShouldRefreshSummary: true,
            StatusMessage: removeResult.StatusMessage);
    }
}
