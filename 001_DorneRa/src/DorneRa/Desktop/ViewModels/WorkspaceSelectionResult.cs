/*
 * Holds selection outcomes: one record has an optional card whose presence decides whether to
 * select, and the other has a changed selection with follow-up flags.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed record WorkspaceSelectionResult(InstrumentCardViewModel? SelectedInstrument)
{
    public bool ShouldSelect => SelectedInstrument is not null;

    /// <summary>
    /// The cast stops null from also matching the record's copy constructor.
    /// </summary>
    public static WorkspaceSelectionResult Ignore() => new((InstrumentCardViewModel?)null);

    public static WorkspaceSelectionResult Selected(InstrumentCardViewModel selectedInstrument) => new(selectedInstrument);
}

public sealed record WorkspaceSelectionChangedResult(
    InstrumentCardViewModel? SelectedInstrument,
    bool ShouldNotifyRemoveCanExecute,
    bool ShouldUpdateDetail,
    bool ShouldRefreshSummary);
