/*
 * Steps workspace zoom by 0.05 through WorkspacePanelLayout.NormalizeZoom and decides whether a
 * requested zoom is applied as is or replaced by its normalized value.
 */
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

public sealed class WorkspaceZoomCommandWorkflow
{
    public double ZoomIn(double currentZoom) =>
        WorkspacePanelLayout.NormalizeZoom(currentZoom + 0.05);

    public double ZoomOut(double currentZoom) =>
        WorkspacePanelLayout.NormalizeZoom(currentZoom - 0.05);

    public double ResetZoom() => 1d;

    public WorkspaceZoomChangedResult ApplyZoomChange(double requestedZoom, bool initialized)
    {
        var normalized = WorkspacePanelLayout.NormalizeZoom(requestedZoom);
        // A difference beyond 0.0001 means normalization changed the value, so the result carries
        // the corrected zoom.
        return Math.Abs(normalized - requestedZoom) > 0.0001
            ? WorkspaceZoomChangedResult.Normalize(normalized)
            : WorkspaceZoomChangedResult.Apply(initialized);
    }

    public WorkspaceResetPositionsResult ResetPositions() =>
        new("Workspace positions reset.");
}
