/*
 * Handles card selection: a null card is ignored, a change requests every follow-up update, and
 * removal needs a selected card.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceSelectionWorkflow
{
    public WorkspaceSelectionResult Select(InstrumentCardViewModel? card) =>
        card is null
            ? WorkspaceSelectionResult.Ignore()
            : WorkspaceSelectionResult.Selected(card);

    /// <summary>
    /// Every flag is true no matter which card is given, null included.
    /// </summary>
    public WorkspaceSelectionChangedResult ApplySelectionChange(InstrumentCardViewModel? selectedInstrument) =>
        new(
            SelectedInstrument: selectedInstrument,
            ShouldNotifyRemoveCanExecute: true,
            ShouldUpdateDetail: true,
            ShouldRefreshSummary: true);

    public bool CanRemove(InstrumentCardViewModel? selectedInstrument) => selectedInstrument is not null;
}
