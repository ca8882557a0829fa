/*
 * Merges a saved window layout into the current one, taking sizes and positions from saved while
 * keeping each desk window's current open state. Main-window placement comes from
 * WorkspaceWindowPlacementWorkflow. Desk windows, heat-map regional positions, floating windows
 * and floating trade positions are merged separately, and each feeds the final record.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceWindowRecoveryWorkflow
{
    public WindowLayoutDocument Apply(WindowLayoutDocument current, WindowLayoutDocument saved)
    {
        var placement = new WorkspaceWindowPlacementWorkflow().Apply(saved);
        var savedHeatMapPositions = HeatMapRegionalPositions.Read(saved.HeatMap);
        var currentDeskWindows = DeskWindowLayouts.Normalize(current.DeskWindows);
        foreach (var pair in DeskWindowLayouts.Normalize(saved.DeskWindows))
        {
            // When the saved heat map holds regional positions, its desk-window entry is left to
            // the heat-map merge below.
            if (pair.Key == "HeatMap" && savedHeatMapPositions.Count > 0)
            {
                continue;
            }
            var currentLayout = currentDeskWindows.GetValueOrDefault(pair.Key) ?? new DeskWindowLayout();
            // Saved fields win and nulls fall back to current, e.g. saved Width null with current
            // 400 keeps 400; IsOpen always stays current.
            currentDeskWindows[pair.Key] = pair.Value with
            {
                Width = pair.Value.Width ?? currentLayout.Width,
                Height = pair.Value.Height ?? currentLayout.Height,
                X = pair.Value.X ?? currentLayout.X,
                Y = pair.Value.Y ?? currentLayout.Y,
                IsOpen = currentLayout.IsOpen
            };
        }

        current = current with
        {
            HeatMap = HeatMapRegionalPositions.Merge(current.HeatMap, saved.HeatMap)
        };

        foreach (var floating in FloatingWindowPositions.Read(saved))
        {
            current = FloatingWindowPositions.Set(current, floating);
        }

        // IsMaximized comes from the placement alone, and FloatingTrade stays untouched when saved
        // has no positions.
        return current with
        {
            Width = placement.Width ?? current.Width,
            Height = placement.Height ?? current.Height,
            X = placement.Position is { } position ? position.X : current.X,
            Y = placement.Position is { } windowPosition ? windowPosition.Y : current.Y,
            IsMaximized = placement.ShouldMaximize,
            DeskWindows = currentDeskWindows,
            FloatingTrade = saved.FloatingTrade.Positions.Count == 0
                ? current.FloatingTrade
                : current.FloatingTrade with
                {
                    Positions = FloatingTradePositions.Merge(current.FloatingTrade.Positions, saved.FloatingTrade.Positions)
                }
        };
    }
}
