/*
 * Tracks the measured viewport size and sizes the card canvas to cover both the viewport and every
 * card frame plus a margin. Changes are raised through the generated CanvasWidth and CanvasHeight
 * properties. It also supplies the width used to scan for a card placement. Until a width has been
 * measured, that width falls back to the saved window width divided by the zoom.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>Bounds for the workspace card canvas.</summary>
public sealed partial class WorkspaceCanvasViewModel : ObservableObject
{
    [ObservableProperty]
    private double canvasWidth = DefaultViewportWidth;

    [ObservableProperty]
    private double canvasHeight = DefaultViewportHeight;

    private double _viewportWidth = DefaultViewportWidth;
    private double _viewportHeight = DefaultViewportHeight;
    private bool _viewportMeasured;

    public void SetViewportSize(double width, double height)
    {
        // Non-positive sizes are ignored, which keeps the previous or default value. Only a
        // positive width marks the viewport as measured.
        if (width > 0)
        {
            _viewportWidth = width;
            _viewportMeasured = true;
        }

        if (height > 0)
            _viewportHeight = height;
    }

    public const double DefaultViewportWidth = 1200;
    public const double DefaultViewportHeight = 520;

    /// <summary>
    /// For example, with no measurement, a saved width of 1600 at zoom 2.0 falls back to 800,
    /// giving a scan width of 776. The result never drops below 345.
    /// </summary>
    public double GetPlacementScanWidth(
        double savedWindowWidth,
        double workspaceZoom)
    {
        // Logical width in canvas units (zoom-safe).
        var effective = _viewportMeasured && _viewportWidth > 0
            ? _viewportWidth
            : ResolveFallbackViewportWidth(savedWindowWidth, workspaceZoom);
        const double chromeAllowance = 24;
        return Math.Max(345, effective - chromeAllowance);
    }

    /// <summary>
    /// A non-positive window width or zoom is replaced by the default width or by 1.0, which avoids
    /// dividing by zero.
    /// </summary>
    private static double ResolveFallbackViewportWidth(double savedWindowWidth, double workspaceZoom)
    {
        var positive = savedWindowWidth > 0 ? savedWindowWidth : DefaultViewportWidth;
        var zoom = workspaceZoom > 0 ? workspaceZoom : 1.0;
        return positive / zoom;
    }

    public void UpdateBounds(
        System.Collections.Generic.IEnumerable<CardFrame> frames,
        double extraHeight = 0)
    {
        // These viewport floors differ from the scan-width floor. The content extent gets a
        // 24-unit margin, and extraHeight adds room below the cards.
        var viewportWidth = Math.Max(_viewportWidth, 369);
        var viewportHeight = Math.Max(_viewportHeight, 208);
        var (contentWidth, contentHeight) = WorkspaceCardLayout.Extent(frames);
        CanvasWidth = Math.Max(viewportWidth, contentWidth + 24);
        CanvasHeight = Math.Max(viewportHeight, contentHeight + extraHeight + 24);
    }
}
