using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

/// <summary>
/// Récupère les positions de la workspace sauvegardée sans établir le layout complet :
/// les positions absentes et les mesures courantes d'une fenêtre restent disponibles.
/// </summary>
public sealed class WorkspaceWindowRecoveryWorkflow
{
    public WindowLayoutDocument Apply(WindowLayoutDocument current, WindowLayoutDocument saved)
    {
        var placement = new WorkspaceWindowPlacementWorkflow().Apply(saved);
        var positionedHeatMapRegions = HeatMapRegionalPositions.Read(saved.HeatMap);
        var deskWindows = DeskWindowLayouts.Normalize(current.DeskWindows);
        foreach (var entry in DeskWindowLayouts.Normalize(saved.DeskWindows))
        {
            // When the heat map has saved regional positions, those positions restore it through
            // the merge below, and its desk window entry is left unchanged.
            if (entry.Key == "HeatMap" && positionedHeatMapRegions.Count > 0) continue;
            // Saved sizes and positions win where they are set, and missing values fall back to
            // the current window. IsOpen always keeps the current state.
            var currentWindow = deskWindows.GetValueOrDefault(entry.Key) ?? new DeskWindowLayout();
            // Une fenêtre de bureau ne partage pas son ouverture avec la sélection de workspace.
            deskWindows[entry.Key] = entry.Value with
            {
                Width = entry.Value.Width ?? currentWindow.Width,
                Height = entry.Value.Height ?? currentWindow.Height,
                X = entry.Value.X ?? currentWindow.X,
                Y = entry.Value.Y ?? currentWindow.Y,
                IsOpen = currentWindow.IsOpen,
            };
        }

        current = current with { HeatMap = HeatMapRegionalPositions.Merge(current.HeatMap, saved.HeatMap) };
        // Les flottantes suivent leur propre chemin de récupération et gardent leurs mesures de session.
        foreach (var position in FloatingWindowPositions.Read(saved))
            current = FloatingWindowPositions.Set(current, position);

        // Window size and position fall back to current values when the placement gives none.
        // IsMaximized always comes from the placement. Floating trade positions are merged only
        // when saved has any.
        return current with
        {
            Width = placement.Width ?? current.Width,
            Height = placement.Height ?? current.Height,
            X = placement.Position?.X ?? current.X,
            Y = placement.Position?.Y ?? current.Y,
            IsMaximized = placement.ShouldMaximize,
            DeskWindows = deskWindows,
            FloatingTrade = saved.FloatingTrade.Positions.Count != 0
                ? current.FloatingTrade with { Positions = FloatingTradePositions.Merge(current.FloatingTrade.Positions, saved.FloatingTrade.Positions) }
                : current.FloatingTrade,
        };
    }
}
