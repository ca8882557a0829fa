/*
 * Converts heat map layouts between the saved document and the coordinates shown in the active
 * mode. In the saved document, the primary fields hold non-US geometry and the Alternative fields
 * hold US geometry. It also decides trade window visibility from a currency.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// Project between canonical primary-mode layout slots and the active current-mode coordinates.
/// All coordinates live in the canonical logical canvas.
/// </summary>
public static class WorkspaceDisplayLayout
{
    /// <summary>
    /// Any currency other than EUR or USD returns null, leaving visibility undecided.
    /// </summary>
    public static bool? TradeWindowVisible(string currency, WorkspaceDisplayMode active)
    {
        if (string.Equals(currency, "EUR", StringComparison.OrdinalIgnoreCase))
            return active == WorkspaceDisplayMode.FR;
        if (string.Equals(currency, "USD", StringComparison.OrdinalIgnoreCase))
            return active == WorkspaceDisplayMode.US;

        return null;
    }

    /// <summary>
    /// In US mode, each alternative value that is set replaces its primary value field by field,
    /// and unset ones fall back to the primary. Other modes return the layout unchanged.
    /// </summary>
    public static HeatMapLayoutDocument ProjectHeatMap(
        HeatMapLayoutDocument layout,
        WorkspaceDisplayMode active) => active switch
        {
            WorkspaceDisplayMode.US => layout with
            {
                Width = layout.AlternativeWidth ?? layout.Width,
                Height = layout.AlternativeHeight ?? layout.Height,
                X = layout.AlternativeX ?? layout.X,
                Y = layout.AlternativeY ?? layout.Y
            },
            _ => layout
        };

    /// <summary>
    /// Reverses ProjectHeatMap. In US mode, the current geometry goes into the alternative fields
    /// and the saved primary geometry is kept. In other modes, the current geometry becomes primary
    /// and the saved alternatives carry over, so neither mode overwrites the other's geometry.
    /// Non-geometry fields always come from current.
    /// </summary>
    public static HeatMapLayoutDocument CaptureHeatMap(
        HeatMapLayoutDocument saved,
        HeatMapLayoutDocument current,
        WorkspaceDisplayMode active) => active switch
        {
            WorkspaceDisplayMode.US => current with
            {
                Width = saved.Width,
                Height = saved.Height,
                X = saved.X,
                Y = saved.Y,
                AlternativeWidth = current.Width,
                AlternativeHeight = current.Height,
                AlternativeX = current.X,
                AlternativeY = current.Y
            },
            _ => current with
            {
                AlternativeWidth = saved.AlternativeWidth,
                AlternativeHeight = saved.AlternativeHeight,
                AlternativeX = saved.AlternativeX,
                AlternativeY = saved.AlternativeY
            }
        };
}
