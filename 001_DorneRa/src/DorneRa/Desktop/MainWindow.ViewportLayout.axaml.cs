/*
 * Holds the main window's layout and pointer helpers: it sizes the tool-pane grid rows, reports
 * the workspace and tool-pane viewport sizes to the view model, and maps pointer positions into
 * unscaled canvas coordinates. The workspace scale is found once in ResolveWorkspaceScale and
 * shared by viewport syncing and pointer mapping, so both agree on logical units. Static helpers
 * pick a chart symbol, derive price decimals from a tick size, and tell whether a pointer event
 * started on a button or chart-interaction control. ClearDragState resets the drag fields that the
 * pointer handlers share.
 */
#nullable disable

using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using DorneRa.Desktop.ViewModels;
using Velopack;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
    private static readonly TimeSpan UpdatePollingInterval = TimeSpan.FromHours(1);
    /// <summary>
    /// Property names are written in camel case, and the relaxed encoder leaves HTML-sensitive
    /// characters unescaped.
    /// </summary>
    private static readonly JsonSerializerOptions ChartJsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };
    /// <summary>
    /// Tracing is on only when the variable is exactly "1"; any other value or no variable leaves
    /// it off.
    /// </summary>
    private static readonly bool ChartTraceEnabled = string.Equals(
        Environment.GetEnvironmentVariable("TALRIVO_CHART_TRACE"),
        "1",
        StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Uses the first non-blank of LocalSymbol, DisplaySymbol and Symbol; a null instrument gives
    /// an empty string.
    /// </summary>
    private static string ResolveChartSymbol(TALRIVO.Domain.ResolvedInstrument? instrument)
    {
        if (instrument is null)
        {
            return string.Empty;
        }

        if (!string.IsNullOrWhiteSpace(instrument.LocalSymbol))
        {
            return instrument.LocalSymbol!;
        }

        if (!string.IsNullOrWhiteSpace(instrument.DisplaySymbol))
        {
            return instrument.DisplaySymbol!;
        }

        return instrument.Symbol;
    }

    /// <summary>
    /// Counts the decimals of the tick size, clamped to 1..6. For example, 0.25 formats as "0.25",
    /// with the dot at index 1 and length 4, giving 2; 0.0000001 gives 7, capped to 6. A tick of 1
    /// or more, or a zero tick (formatted "0" with no dot), gives 0.
    /// </summary>
    private static int ResolvePriceDigits(decimal tickSize)
    {
        if (tickSize >= 1m)
        {
            return 0;
        }

        var text = tickSize.ToString("0.################", CultureInfo.InvariantCulture);
        var decimalIndex = text.IndexOf('.', StringComparison.Ordinal);
        return decimalIndex >= 0 ? Math.Min(Math.Max(text.Length - decimalIndex - 1, 1), 6) : 0;
    }

    /// <summary>
    /// A non-control source is never interactive; a control counts if it is or sits inside a
    /// Button, or it or an ancestor has the "chart-interaction" class.
    /// </summary>
    private static bool IsInteractiveCardChild(object? source)
    {
        if (source is not Control control)
        {
            return false;
        }

        return control is Button ||
               control.GetVisualAncestors().OfType<Button>().Any() ||
               HasClass(control, "chart-interaction") ||
               control.GetVisualAncestors().OfType<Control>().Any(ancestor => HasClass(ancestor, "chart-interaction"));
    }

    private static bool HasClass(Control control, string className) =>
        control.Classes.Contains(className);

    private void ApplyToolPaneLayout(MainWindowViewModel viewModel)
    {
        // 52 is used until the tab strip has been measured.
        var tabStripHeight = ToolPaneTabStrip.Bounds.Height > 0
            ? ToolPaneTabStrip.Bounds.Height
            : 52d;
        var paneHeight = viewModel.ToolPaneCollapsed ? 0d : viewModel.ToolPaneHeight;

        // Row 3 holds the tab strip plus pane; collapsed, it is pinned to the strip height,
        // expanded it keeps at least 180 of pane. With pane height 300 and strip 52, row 3 becomes
        // 352 with minimum 232.
        RootLayoutGrid.RowDefinitions[3].MinHeight = viewModel.ToolPaneCollapsed
            ? tabStripHeight
            : tabStripHeight + 180d;
        RootLayoutGrid.RowDefinitions[3].MaxHeight = viewModel.ToolPaneCollapsed
            ? tabStripHeight
            : double.PositiveInfinity;
        // Row 2 is a 4-unit row that disappears while collapsed.
        RootLayoutGrid.RowDefinitions[2].Height = new GridLength(viewModel.ToolPaneCollapsed ? 0 : 4);
        RootLayoutGrid.RowDefinitions[3].Height = new GridLength(tabStripHeight + paneHeight);
    }

    /// <summary>
    /// Sends the view model the visible area in unscaled canvas units: 1200 wide at scale 1.5
    /// reports 800. An unmeasured viewer reports 0.
    /// </summary>
    private void SyncWorkspaceViewport(MainWindowViewModel viewModel)
    {
        var zoomScale = ResolveWorkspaceScale(viewModel);
        var viewportWidth = WorkspaceScrollViewer.Bounds.Width > 0
            ? WorkspaceScrollViewer.Bounds.Width / zoomScale
            : 0d;
        var viewportHeight = WorkspaceScrollViewer.Bounds.Height > 0
            ? WorkspaceScrollViewer.Bounds.Height / zoomScale
            : 0d;
        viewModel.SetWorkspaceViewportSize(viewportWidth, viewportHeight);
    }

    private void SyncToolPaneViewport(MainWindowViewModel viewModel)
    {
        // Skipped until the host has a measured width, so zero widths never reach the view model.
        if (ToolPaneContentHost.Bounds.Width > 0)
        {
            viewModel.SetToolPaneContentWidth(ToolPaneContentHost.Bounds.Width);
            ApplyServerSettingsLayout(viewModel);
        }
    }

    /// <summary>
    /// Collapsed or unmeasured panes are ignored so the remembered height is not overwritten with
    /// 0.
    /// </summary>
    private void CaptureToolPaneHeight(MainWindowViewModel viewModel)
    {
        if (viewModel.ToolPaneCollapsed)
        {
            return;
        }

        var contentHeight = ResolveCurrentToolPaneContentHeight();
        if (contentHeight <= 0)
        {
            return;
        }

        viewModel.SyncToolPaneHeightFromView(contentHeight);
    }

    /// <summary>
    /// Prefers the host height minus the tab strip, then row 3's actual height minus the strip,
    /// then the content host height.
    /// </summary>
    private double ResolveCurrentToolPaneContentHeight()
    {
        var tabStripHeight = ToolPaneTabStrip.Bounds.Height > 0
            ? ToolPaneTabStrip.Bounds.Height
            : 52d;

        if (ToolPaneHost.Bounds.Height > 0)
        {
            return Math.Max(0, ToolPaneHost.Bounds.Height - tabStripHeight);
        }

        if (RootLayoutGrid.RowDefinitions.Count > 3)
        {
            return Math.Max(0, RootLayoutGrid.RowDefinitions[3].ActualHeight - tabStripHeight);
        }

        return ToolPaneContentHost.Bounds.Height;
    }

    /// <summary>
    /// The server cards of the settings view follow the width the settings view has.
    /// </summary>
    private void ApplyServerSettingsLayout(MainWindowViewModel viewModel) =>
        DeskSettings.ApplyServerLayout(DeskSettings.Bounds.Width);

    /// <summary>
    /// Without a view model this returns (0,0); a scale within 0.001 of 1 skips the division.
    /// </summary>
    private Point GetWorkspaceLogicalPoint(PointerEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return default;
        }

        var scale = ResolveWorkspaceScale(viewModel);
        var point = e.GetPosition(WorkspaceSurfaceHost);
        return scale <= 0 || Math.Abs(scale - 1) < 0.001
            ? point
            : new Point(point.X / scale, point.Y / scale);
    }

    /// <summary>
    /// The rendered-to-canvas width ratio wins over WorkspaceZoom: host 900 wide on a 1800 canvas
    /// gives 0.5. Falls back to WorkspaceZoom, then 1.
    /// </summary>
    private double ResolveWorkspaceScale(MainWindowViewModel viewModel)
    {
        if (WorkspaceSurfaceHost.Bounds.Width > 0 && viewModel.WorkspaceCanvasWidth > 0)
        {
            var actualScale = WorkspaceSurfaceHost.Bounds.Width / viewModel.WorkspaceCanvasWidth;
            if (actualScale > 0)
            {
                return actualScale;
            }
        }

        return viewModel.WorkspaceZoom > 0 ? viewModel.WorkspaceZoom : 1d;
    }

    private void ClearDragState(Control control)
    {
        // Only the control being dragged gets the move cursor back.
        if (ReferenceEquals(control, _dragControl))
        {
            control.Cursor = new Cursor(StandardCursorType.SizeAll);
        }

        _dragCard = null;
        _dragControl = null;
        _dragPointerOrigin = default;
        _dragCardOrigin = default;
        _dragStarted = false;
    }
}
