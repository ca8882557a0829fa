/*
 * Outcome of a removal: the new selection, the layout items, and flags telling the caller which
 * follow-up steps to run.
 */
namespace TALRIVO.Desktop.ViewModels;

using TALRIVO.Domain;

public sealed record WorkspaceRemoveMaterializationResult(
    InstrumentCardViewModel? SelectedInstrument,
    IReadOnlyList<WorkspaceItemLayout> LayoutItems,
    bool ShouldUpdateCanvasBounds,
    bool ShouldPersistLayout,
    bool ShouldRefreshSummary,
    string StatusMessage);
