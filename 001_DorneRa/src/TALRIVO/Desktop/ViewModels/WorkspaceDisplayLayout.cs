/*
 * Picks the Work or United States workspace layout and moves item and heat-map geometry into and
 * out of the alternative (US) fields. Automatic mode is resolved from Paris local time. Project
 * and ProjectHeatMap show alternative values in US mode. Capture and CaptureHeatMap then store
 * on-screen values back into those alternative fields, keeping the base layout intact, while Work
 * mode reads and writes the base fields directly.
 */
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

public static partial class WorkspaceDisplayLayout
{
    /// <summary>
    /// Paris local threshold: Automatic resolves to Work at 17:34 and to UnitedStates from 17:35
    /// until midnight.
    /// </summary>
    public static readonly TimeSpan AutomaticUsStartParis = new(17, 35, 0);

    public static WorkspaceDisplayMode Resolve(WorkspaceDisplayMode mode, DateTimeOffset nowUtc)
    {
        // Explicitly chosen modes are returned as is; only Automatic depends on the clock.
        if (mode != WorkspaceDisplayMode.Automatic)
            return mode;
        return TimeZoneInfo.ConvertTime(nowUtc, ParisTimeZone.Value).TimeOfDay >= AutomaticUsStartParis
            ? WorkspaceDisplayMode.UnitedStates
            : WorkspaceDisplayMode.Work;
    }

    // SPEC GUI : le trade close/ref s'affiche seulement sur son marché actif; les autres indicateurs restent visibles dans les deux modes.
    public static bool? TradeWindowVisible(string currency, WorkspaceDisplayMode active) => currency switch
    {
        var c when string.Equals(c, "EUR", StringComparison.OrdinalIgnoreCase) => active == WorkspaceDisplayMode.Work,
        var c when string.Equals(c, "USD", StringComparison.OrdinalIgnoreCase) => active == WorkspaceDisplayMode.UnitedStates,
        _ => null,
    };

    public static List<WorkspaceItemLayout> Project(IEnumerable<WorkspaceItemLayout> items, WorkspaceDisplayMode active)
    {
        if (active != WorkspaceDisplayMode.UnitedStates) return items.ToList();
        // Each null alternative falls back to its base value, e.g. AlternativeX null with X 120
        // yields X 120.
        return items.Select(item => item with { X = item.AlternativeX ?? item.X, Y = item.AlternativeY ?? item.Y, Visible = item.AlternativeVisible ?? item.Visible }).ToList();
    }

    public static List<WorkspaceItemLayout> Capture(IEnumerable<WorkspaceItemLayout> saved, IEnumerable<WorkspaceItemLayout> current, WorkspaceDisplayMode active)
    {
        // Ids are matched ignoring case, and two saved items whose ids differ only by case make
        // ToDictionary throw.
        var previous = saved.ToDictionary(item => item.ItemId, StringComparer.OrdinalIgnoreCase);
        return current.Select(item =>
        {
            if (active != WorkspaceDisplayMode.UnitedStates) return item;
            // An item with no saved entry starts from itself, so its base position also takes the
            // current US values.
            var old = previous.GetValueOrDefault(item.ItemId) ?? item;
            // Size, z-order and auto-hide are shared by both modes, while base X, Y and Visible
            // come from the saved Work layout.
            return old with { AlternativeX = item.X, AlternativeY = item.Y, AlternativeVisible = item.Visible, AutoHideEnabled = item.AutoHideEnabled, Width = item.Width, Height = item.Height, ZIndex = item.ZIndex };
        }).ToList();
    }

    public static HeatMapLayoutDocument ProjectHeatMap(HeatMapLayoutDocument layout, WorkspaceDisplayMode active) => active != WorkspaceDisplayMode.UnitedStates
        ? layout
        : layout with { Width = layout.AlternativeWidth ?? layout.Width, Height = layout.AlternativeHeight ?? layout.Height, X = layout.AlternativeX ?? layout.X, Y = layout.AlternativeY ?? layout.Y };

    /// <summary>
    /// Work mode keeps the saved alternatives, and US mode restores the saved base geometry while
    /// storing the current geometry as alternatives.
    /// </summary>
    public static HeatMapLayoutDocument CaptureHeatMap(HeatMapLayoutDocument saved, HeatMapLayoutDocument current, WorkspaceDisplayMode active) => active != WorkspaceDisplayMode.UnitedStates
        ? current with { AlternativeWidth = saved.AlternativeWidth, AlternativeHeight = saved.AlternativeHeight, AlternativeX = saved.AlternativeX, AlternativeY = saved.AlternativeY }
        : current with { Width = saved.Width, Height = saved.Height, X = saved.X, Y = saved.Y, AlternativeWidth = current.Width, AlternativeHeight = current.Height, AlternativeX = current.X, AlternativeY = current.Y };
}
