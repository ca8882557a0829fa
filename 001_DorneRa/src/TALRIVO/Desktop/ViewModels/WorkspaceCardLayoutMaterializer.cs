/*
 * Ties an instrument card to its Tws panel: ensures the panel at the card's width, moves a new or
 * unplaced card onto the panel's position, and reports what changed.
 */
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

public sealed class WorkspaceCardLayoutMaterializer
{
    public WorkspaceCardLayoutResult Apply(
        InstrumentCardViewModel card,
        WorkspaceCanvasViewModel canvas,
        double placementScanWidth)
    {
        var layoutItem = canvas.EnsureTwsItem(card.Instrument.StableKey, card.CardWidth, WorkspacePanelLayout.StandardPanelHeight, placementScanWidth, out var created, out var resized);
        if (created || !card.HasWorkspacePosition)
        {
            card.SetCanvasPosition(layoutItem.X, layoutItem.Y);
        }

        if (created && card.ZIndex != 0)
        {
            card.ZIndex = 0;
        }

        // The item list is copied only when something changed.
        return new WorkspaceCardLayoutResult(
            created,
            resized,
            created || resized ? canvas.Items : []);
    }
}
