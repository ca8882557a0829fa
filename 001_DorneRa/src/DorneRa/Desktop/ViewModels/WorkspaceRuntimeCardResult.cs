/*
 * Carries the selection and refresh instructions that WorkspaceRuntimeCardWorkflow derives from a
 * card upsert.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed record WorkspaceRuntimeCardResult(
    InstrumentCardViewModel? SelectedInstrument,
    InstrumentCardViewModel? SelectedDetailCard,
    bool ShouldUpdateCanvasBounds,
    bool ShouldRefreshSummary,
    bool LayoutCreated);
