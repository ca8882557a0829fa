/*
 * Restored main-window placement, where a null size or position keeps the current value.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed record WorkspaceWindowPlacementResult(
    double? Width,
    double? Height,
    WorkspaceWindowPosition? Position,
    bool ShouldMaximize);
