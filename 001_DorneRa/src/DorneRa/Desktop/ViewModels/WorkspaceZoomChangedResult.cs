/*
 * Tells the caller how to react to a zoom change: replace the zoom with a normalized value, or
 * redraw the canvas and optionally persist the layout.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed record WorkspaceZoomChangedResult(
    double NormalizedZoom,
    bool ShouldReplaceZoom,
    bool ShouldUpdateCanvas,
    bool ShouldPersistLayout)
{
    public static WorkspaceZoomChangedResult Normalize(double normalizedZoom) =>
        new(normalizedZoom, ShouldReplaceZoom: true, ShouldUpdateCanvas: false, ShouldPersistLayout: false);

    public static WorkspaceZoomChangedResult Apply(bool shouldPersistLayout) =>
        new(0, ShouldReplaceZoom: false, ShouldUpdateCanvas: true, shouldPersistLayout);
}
