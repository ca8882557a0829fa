/*
 * Sizes and places rectangular items on a workspace canvas: fixed panel widths for each mix of
 * tape, trend, chart and depth sections, tab and zoom normalization, and placement without
 * collisions. Positions pass through Snap and widths through NormalizePanelWidth or the size
 * fallbacks, and IsPositionFree then tests the candidate for overlap against the other items.
 * FindNearestFreePosition searches outward ring by ring around a target. FindFirstOpenSlot scans a
 * grid row by row and hands off to FindNearestFreePosition when the grid is full. The PanelLayout
 * overloads turn panels into default-size TwsPanel items and call the WorkspaceItemLayout
 * versions.
 */
namespace TALRIVO.Domain;

public static class WorkspacePanelLayout
{
    /// <summary>
    /// Each optional section adds a fixed amount to this base: tape 180, trend 270 and chart 498.
    /// So 345 + 180 + 270 + 498 gives the 1293 of the widest constant.
    /// </summary>
    public const double PanelWidth = 345d;
    public const double PanelWidthWithTape = 525d;
    public const double PanelWidthWithTrend = 615d;
    public const double PanelWidthWithTapeAndTrend = 795d;
    public const double PanelWidthWithChart = 843d;
    public const double PanelWidthWithTapeAndChart = 1023d;
    public const double PanelWidthWithTrendAndChart = 1113d;
    public const double PanelWidthWithTapeAndTrendAndChart = 1293d;
    /// <summary>
    /// The depth width is added on top of any of the eight widths rather than forming its own
    /// combination. See the four-flag ResolvePanelWidth.
    /// </summary>
    public const double DepthPanelWidth = 300d;
    public const double PanelHeight = 184d;
    public const double PanelGap = 0d;
    /// <summary>
    /// A step of one makes Snap round to whole units, and the ring search in
    /// FindNearestFreePosition moves one unit per ring.
    /// </summary>
    public const double SnapStep = 1d;
    public const double CanvasMargin = 24d;
    public const double DefaultWorkspaceZoom = 1d;
    /// <summary>
    /// NormalizeZoom snaps the zoom to 0.05 steps and holds it within 0.8 to 1.25.
    /// </summary>
    public const double MinWorkspaceZoom = 0.8d;
    public const double MaxWorkspaceZoom = 1.25d;
    public const double WorkspaceZoomStep = 0.05d;
    public const double DefaultToolPaneHeight = 260d;
    public const double MinToolPaneHeight = 180d;
    public const string DefaultToolTab = "Selection";
    public const string DefaultSettingsTab = "Server";

    public static double FootprintWidth => PanelWidth;

    public static double FootprintHeight => PanelHeight;

    public static double ResolvePanelWidth(bool tapeEnabled) => tapeEnabled
        ? PanelWidthWithTape
        : PanelWidth;

    public static double ResolvePanelWidth(bool tapeEnabled, bool trendEnabled) =>
        ResolvePanelWidth(tapeEnabled, trendEnabled, false);

    /// <summary>
    /// Each of the eight flag combinations maps to its own constant. The discard arm catches only
    /// the all-false case.
    /// </summary>
    public static double ResolvePanelWidth(bool tapeEnabled, bool trendEnabled, bool chartEnabled) => (tapeEnabled, trendEnabled, chartEnabled) switch
    {
        (true, true, true) => PanelWidthWithTapeAndTrendAndChart,
        (false, true, true) => PanelWidthWithTrendAndChart,
        (true, false, true) => PanelWidthWithTapeAndChart,
        (false, false, true) => PanelWidthWithChart,
        (true, true, false) => PanelWidthWithTapeAndTrend,
        (true, false, false) => PanelWidthWithTape,
        (false, true, false) => PanelWidthWithTrend,
        _ => PanelWidth
    };

    /// <summary>The three-flag width plus 300 for the depth panel.</summary>
    public static double ResolvePanelWidth(bool tapeEnabled, bool trendEnabled, bool chartEnabled, bool depthEnabled) =>
        ResolvePanelWidth(tapeEnabled, trendEnabled, chartEnabled) + (depthEnabled ? DepthPanelWidth : 0d);

    /// <summary>
    /// Maps a stored width to one of the eight supported widths. The band checks run before the
    /// nearest-match search and take priority over it. For example, 590 lies nearer 615 yet becomes
    /// 525, and 700 lies nearer 615 yet becomes 795.
    /// </summary>
    public static double NormalizePanelWidth(double width)
    {
        if (width <= 0)
        {
            return PanelWidth;
        }

        // A width within one unit of 615, such as 614.2 or 616, keeps the trend width.
        if (Math.Abs(width - PanelWidthWithTrend) <= 1)
        {
            return PanelWidthWithTrend;
        }

        if (width > PanelWidthWithTape && width <= 600d)
        {
            return PanelWidthWithTape;
        }

        if (width is >= 650d and <= 750d)
        {
            return PanelWidthWithTapeAndTrend;
        }

        // Picks the nearest supported width. OrderBy is stable, so on a tie the earlier, narrower
        // entry wins: 435 is 90 from both 345 and 525 and gives 345.
        return new[]
        {
            PanelWidth,
            PanelWidthWithTape,
            PanelWidthWithTrend,
            PanelWidthWithTapeAndTrend,
            PanelWidthWithChart,
            PanelWidthWithTapeAndChart,
            PanelWidthWithTrendAndChart,
            PanelWidthWithTapeAndTrendAndChart
        }.OrderBy(supported => Math.Abs(supported - width)).First();
    }

    /// <summary>
    /// Matching uses the trimmed text and is case-sensitive. So "search", blank text and null all
    /// fall back to Selection.
    /// </summary>
    public static string NormalizeToolTab(string? value) => value?.Trim() switch
    {
        DefaultToolTab => DefaultToolTab,
        "Search" => "Search",
        "Diagnostics" => "Diagnostics",
        "Operations" => "Operations",
        "Settings" => "Settings",
        _ => DefaultToolTab
    };

    /// <summary>
    /// Follows the same rules as NormalizeToolTab, with Server as the fallback.
    /// </summary>
    public static string NormalizeSettingsTab(string? value) => value?.Trim() switch
    {
        "Appearance" => "Appearance",
        "Workspace" => "Workspace",
        "Audio" => "Audio",
        DefaultSettingsTab => DefaultSettingsTab,
        _ => DefaultSettingsTab
    };

    /// <summary>
    /// Sets only the 180 minimum. There is no upper bound.
    /// </summary>
    public static double ClampToolPaneHeight(double height) => Math.Max(MinToolPaneHeight, height);

    public static double NormalizeZoom(double zoom)
    {
        // For example, 1.12 / 0.05 = 22.4 rounds to 22, giving about 1.1. A zoom of 2.0 snaps to
        // 2.0 and then clamps to 1.25.
        var snapped = Math.Round(zoom / WorkspaceZoomStep, MidpointRounding.AwayFromZero) * WorkspaceZoomStep;
        return Math.Clamp(snapped, MinWorkspaceZoom, MaxWorkspaceZoom);
    }

    public static double Snap(double value)
    {
        // Rounds to the nearest whole step with halves away from zero, so 12.5 becomes 13.
        var snapped = Math.Round(value / SnapStep, MidpointRounding.AwayFromZero) * SnapStep;
        // Negative positions are raised to 0.
        return Math.Max(0d, snapped);
    }

    public static (double X, double Y) Snap(double x, double y) => (Snap(x), Snap(y));

    /// <summary>
    /// The candidate and every panel all use the default 345 by 184 size, and each panel's
    /// instrument key serves as its item id.
    /// </summary>
    public static bool IsPositionFree(
        string? movingInstrumentKey,
        double x,
        double y,
        IReadOnlyCollection<PanelLayout> panels)
    {
        return IsPositionFree(
            movingInstrumentKey,
            x,
            y,
            PanelWidth,
            PanelHeight,
            panels.Select(ToLegacyWorkspaceItem).ToArray());
    }

    /// <summary>
    /// Returns false as soon as the snapped candidate rectangle overlaps any other item, and true
    /// when none does or the collection is empty.
    /// </summary>
    public static bool IsPositionFree(
        string? movingItemId,
        double x,
        double y,
        double width,
        double height,
        IReadOnlyCollection<WorkspaceItemLayout> items)
    {
        var candidateX = Snap(x);
        var candidateY = Snap(y);
        // A zero or negative size falls back to the default panel size.
        var candidateWidth = ResolveItemWidth(width);
        var candidateHeight = ResolveItemHeight(height);
        var candidateRight = candidateX + candidateWidth;
        var candidateBottom = candidateY + candidateHeight;

        foreach (var item in items)
        {
            // The item whose id matches movingItemId, ignoring case, is skipped, so an item is not
            // blocked by its own current place. A null or blank id skips nothing.
            if (string.IsNullOrWhiteSpace(movingItemId) ||
                !item.ItemId.Equals(movingItemId, StringComparison.OrdinalIgnoreCase))
            {
                var itemX = Snap(item.X);
                var itemY = Snap(item.Y);
                // TwsPanel items use their normalized width and are always 184 high, whatever
                // Height is stored.
                var itemWidth = ResolveItemWidth(item);
                var itemHeight = ResolveItemHeight(item);
                var itemRight = itemX + itemWidth;
                var itemBottom = itemY + itemHeight;

                // Strict comparisons let rectangles share an edge. An item at x 0 with width 345
                // and a candidate at x 345 do not overlap.
                var overlaps =
                    candidateX < itemRight &&
                    candidateRight > itemX &&
                    candidateY < itemBottom &&
                    candidateBottom > itemY;

                if (overlaps)
                {
                    return false;
                }
            }
        }

        return true;
    }

    public static (double X, double Y) FindNearestFreePosition(
        string? movingInstrumentKey,
        double targetX,
        double targetY,
        IReadOnlyCollection<PanelLayout> panels)
    {
        return FindNearestFreePosition(
            movingInstrumentKey,
            targetX,
            targetY,
            PanelWidth,
            PanelHeight,
            panels.Select(ToLegacyWorkspaceItem).ToArray());
    }

    /// <summary>
    /// Tests the snapped target first. It then tries square rings of growing radius around the
    /// target, nearest points first, up to radius 400. After that it falls back to stepping
    /// rightward along row 0.
    /// </summary>
    public static (double X, double Y) FindNearestFreePosition(
        string? movingItemId,
        double targetX,
        double targetY,
        double width,
        double height,
        IReadOnlyCollection<WorkspaceItemLayout> items)
    {
        var target = Snap(targetX, targetY);

        if (IsPositionFree(movingItemId, target.X, target.Y, width, height, items))
        {
            return target;
        }

        // Keys are grid coordinates taken after clamping, so a point pushed onto the 0 edge by
        // several offsets is tried only once.
        var visited = new HashSet<(int X, int Y)>();
        var startX = (int)Math.Round(target.X / SnapStep, MidpointRounding.AwayFromZero);
        var startY = (int)Math.Round(target.Y / SnapStep, MidpointRounding.AwayFromZero);

        visited.Add((startX, startY));

        // In the worst case the search tests 8 points per unit of radius, 641,600 candidates in
        // all, and checks each one against every item.
        for (var radius = 1; radius <= 400; radius++)
        {
            var ring = new List<(double X, double Y, double Distance)>();

            for (var dx = -radius; dx <= radius; dx++)
            {
                for (var dy = -radius; dy <= radius; dy++)
                {
                    // Keeps only the ring's border, the points whose Chebyshev distance equals the
                    // radius.
                    if (Math.Max(Math.Abs(dx), Math.Abs(dy)) != radius)
                    {
                        continue;
                    }

                    // Negative coordinates clamp to 0, and a clamped point keeps the distance of
                    // the first offset that reaches it (dx outer, dy inner). For target (10, 0) at
                    // radius 1, offset (-1, -1) adds (9, 0) with distance 2 before offset (-1, 0)
                    // can.
                    var candidateXRaw = Math.Max(0d, (startX + dx) * SnapStep);
                    var candidateYRaw = Math.Max(0d, (startY + dy) * SnapStep);
                    var candidateKey = (
                        (int)Math.Round(candidateXRaw / SnapStep, MidpointRounding.AwayFromZero),
                        (int)Math.Round(candidateYRaw / SnapStep, MidpointRounding.AwayFromZero));

                    if (!visited.Add(candidateKey))
                    {
                        continue;
                    }

                    // Squared Euclidean distance in steps. Only the ordering uses it, so no square
                    // root is taken.
                    var distance = dx * dx + dy * dy;
                    ring.Add((candidateXRaw, candidateYRaw, distance));
                }
            }

            // Orders by nearest first, then smaller Y, then smaller X, so at equal distance a spot
            // higher up or further left wins.
            foreach (var candidate in ring
                         .OrderBy(entry => entry.Distance)
                         .ThenBy(entry => entry.Y)
                         .ThenBy(entry => entry.X))
            {
                if (IsPositionFree(movingItemId, candidate.X, candidate.Y, width, height, items))
                {
                    return (candidate.X, candidate.Y);
                }
            }
        }

        // Once all 400 rings are used up, the fallback starts at the right edge of the rightmost
        // item, on row 0.
        var maxRight = items.Count == 0
            ? 0d
            : items.Max(item => Snap(item.X) + ResolveItemWidth(item) + PanelGap);

        var fallback = Snap(maxRight, 0d);
        // Each failed try moves right by the candidate's width, which is 345 for a width of zero
        // or less.
        while (!IsPositionFree(movingItemId, fallback.X, fallback.Y, width, height, items))
        {
            fallback = Snap(fallback.X + ResolveItemWidth(width) + PanelGap, fallback.Y);
        }

        return fallback;
    }

    /// <summary>
    /// Places a default-size panel among panels turned into default-size TwsPanel items.
    /// </summary>
    public static (double X, double Y) FindFirstOpenSlot(
        IReadOnlyCollection<PanelLayout> panels,
        double scanWidth)
    {
        return FindFirstOpenSlot(
            panels.Select(ToLegacyWorkspaceItem).ToArray(),
            PanelWidth,
            PanelHeight,
            scanWidth);
    }

    /// <summary>
    /// Scans a grid of item-sized cells row by row from the origin and returns the first free cell.
    /// Only grid-aligned cells are tried, so a free spot that is off the grid is not found here.
    /// </summary>
    public static (double X, double Y) FindFirstOpenSlot(
        IReadOnlyCollection<WorkspaceItemLayout> items,
        double itemWidth,
        double itemHeight,
        double scanWidth)
    {
        var panelWidth = ResolveItemWidth(itemWidth);
        var panelHeight = ResolveItemHeight(itemHeight);
        // A scan width narrower than the item still allows one column at x 0.
        var effectiveScanWidth = Math.Max(panelWidth, scanWidth);
        // For example, a scan width of 1000 and a width of 345 give maxX 655. Columns at 0 and 345
        // fit, and 690 does not.
        var maxX = Math.Max(0d, effectiveScanWidth - panelWidth);
        var rowStep = Snap(panelHeight + PanelGap);
        var xStep = Snap(panelWidth + PanelGap);

        // Scans up to 201 rows, from y = 0 through 200 row steps.
        for (var y = 0d; y <= rowStep * 200d; y += rowStep)
        {
            // The 0.1 tolerance keeps a last column at exactly maxX from being lost to
            // floating-point error in the repeated additions.
            for (var x = 0d; x <= maxX + 0.1d; x += xStep)
            {
                var snapped = Snap(x, y);
                // With an empty id, no item is left out of the overlap test.
                if (IsPositionFree(string.Empty, snapped.X, snapped.Y, panelWidth, panelHeight, items))
                {
                    return snapped;
                }
            }
        }

        // When every cell in the scanned rows is taken, the search starts just right of the
        // scanned columns on row 0.
        return FindNearestFreePosition(
            string.Empty,
            maxX + xStep,
            0d,
            panelWidth,
            panelHeight,
            items);
    }

    /// <summary>
    /// Builds a TwsPanel item whose id and reference key are the instrument key and whose size is
    /// the default.
    /// </summary>
    private static WorkspaceItemLayout ToLegacyWorkspaceItem(PanelLayout panel)
    {
        return new WorkspaceItemLayout
        {
            ItemId = panel.InstrumentKey,
            ItemKind = WorkspaceItemKind.TwsPanel,
            ReferenceKey = panel.InstrumentKey,
            X = panel.X,
            Y = panel.Y,
            Width = PanelWidth,
            Height = PanelHeight
        };
    }

    /// <summary>
    /// A width or height of zero or less falls back to the default 345 by 184.
    /// </summary>
    private static double ResolveItemWidth(double width) => width > 0 ? width : PanelWidth;

    private static double ResolveItemHeight(double height) => height > 0 ? height : PanelHeight;

    /// <summary>
    /// Panel widths are normalized to a supported width, so a stored 700 counts as 795. Other kinds
    /// use their own width or the default.
    /// </summary>
    private static double ResolveItemWidth(WorkspaceItemLayout item) => item.ItemKind switch
    {
        WorkspaceItemKind.TwsPanel => NormalizePanelWidth(item.Width),
        _ => ResolveItemWidth(item.Width)
    };

    private static double ResolveItemHeight(WorkspaceItemLayout item) => item.ItemKind switch
    {
        WorkspaceItemKind.TwsPanel => PanelHeight,
        _ => ResolveItemHeight(item.Height)
    };
}
