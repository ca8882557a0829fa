/*
 * Steps zoom by 0.05 through WorkspacePanelLayout.NormalizeZoom and decides how a requested zoom
 * change is handled.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceZoomCommandWorkflow
{
    public double ZoomIn(double currentZoom) => WorkspacePanelLayout.NormalizeZoom(currentZoom + 0.05);

    public double ZoomOut(double currentZoom) => WorkspacePanelLayout.NormalizeZoom(currentZoom - 0.05);

    public double ResetZoom() => 1.0;

    public WorkspaceZoomChangedResult ApplyZoomChange(double requestedZoom, bool initialized)
    {
        var normalized = WorkspacePanelLayout.NormalizeZoom(requestedZoom);
        // A value that normalization moves by over 0.0001 is sent back for replacement; otherwise
        // the canvas updates, persisting the layout only once initialized.
        if (Math.Abs(normalized - requestedZoom) > 0.0001)
        {
            return WorkspaceZoomChangedResult.Normalize(normalized);
        }

        return WorkspaceZoomChangedResult.Apply(initialized);
    }

    public WorkspaceResetPositionsResult ResetPositions() =>
        new("Workspace positions reset.");
}
