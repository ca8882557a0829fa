namespace TALRIVO.Desktop.ViewModels;

/// <summary>
/// Coordinates instrument-card selection edits without mutating WorkspaceViewModel directly.
/// </summary>
public sealed class WorkspaceSelectionWorkflow
{
    /// <summary>
    /// Produces the shell selection result for the provided card edit.
    /// </summary>
    /// <param name="card">Selected card, or null to clear selection.</param>
    /// <returns>Selection workflow result with deterministic UI-event semantics.</returns>
    public WorkspaceSelectionResult Select(InstrumentCardViewModel? card)
        => card is null ? WorkspaceSelectionResult.Ignore() : WorkspaceSelectionResult.Selected(card);

    /// <summary>
    /// Converts a card-property selection change into workspace shell side effects.
    /// </summary>
    /// <param name="selectedInstrument">Card that changed selection.</param>
    /// <returns>Deterministic shell side effects for selection changes.</returns>
    public WorkspaceSelectionChangedResult ApplySelectionChange(InstrumentCardViewModel selectedInstrument)
        => new(
            SelectedInstrument: selectedInstrument,
            HideChart: true,
            ShowLayout: true,
            UpdateRemoveCommand: true);

    /// <summary>
    /// Determines whether a selected instrument can be removed.
    /// </summary>
    /// <param name="selectedInstrument">Current selected left-region instrument.</param>
    /// <returns>True when remove is available.</returns>
    public bool CanRemove(InstrumentCardViewModel? selectedInstrument)
        => selectedInstrument is not null;
}
