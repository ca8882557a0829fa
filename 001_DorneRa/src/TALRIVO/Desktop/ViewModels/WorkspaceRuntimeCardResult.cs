/*
 * Holds the selected instrument and detail card, either of which may be null, plus follow-up flags
 * and a layout-created marker.
 */
namespace TALRIVO.Desktop.ViewModels;

public sealed record WorkspaceRuntimeCardResult(
    InstrumentCardViewModel? SelectedInstrument,
    InstrumentCardViewModel? SelectedDetailCard,
    bool ShouldUpdateCanvasBounds,
    bool ShouldRefreshSummary,
    bool LayoutCreated);
