/*
 * Wraps an optional selection, where a null instrument means the selection is ignored.
 */
namespace TALRIVO.Desktop.ViewModels;

public sealed record WorkspaceSelectionResult(InstrumentCardViewModel? SelectedInstrument)
{
    public bool ShouldSelect => SelectedInstrument is not null;

    /// <summary>
    /// The cast gives the null literal a type, and that null makes ShouldSelect false.
    /// </summary>
    public static WorkspaceSelectionResult Ignore() => new((InstrumentCardViewModel?)null);

    public static WorkspaceSelectionResult Selected(InstrumentCardViewModel selectedInstrument) =>
        new(selectedInstrument);
}
