/*
 * Plots a portfolio equity curve in one render pass. SetPoints replaces the stored list and
 * requests a redraw. Render maps each point's time to x and its value to y inside an 8-pixel
 * margin. It joins consecutive points that share a segment number with a solid line and marks each
 * change of segment with a dashed vertical line.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using TALRIVO.Domain;

namespace DorneRa.Desktop.Controls;

/// <summary>
/// Dependency-free equity chart. The curve is drawn in one render pass so long
/// curves do not allocate a chart control per point.
/// </summary>
public sealed class PortfolioEquityChart : Control
{
    /// <summary>
    /// Starts empty, so Render draws nothing until SetPoints supplies data.
    /// </summary>
    private IReadOnlyList<PortfolioEquityPoint> _points = Array.Empty<PortfolioEquityPoint>();

    public void SetPoints(IReadOnlyList<PortfolioEquityPoint> points)
    {
        _points = points;
        InvalidateVisual();
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        // Nothing is drawn for an empty list or when either dimension is under 20 pixels, which is
        // smaller than the two 8-pixel margins plus some room to plot.
        if (_points.Count == 0 || Bounds.Width < 20 || Bounds.Height < 20)
        {
            return;
        }

        var first = _points[0].AvailableAtUtc;
        // Floored at one second, so a single point or identical timestamps do not divide by zero,
        // and such points land at x = 8.
        var duration = Math.Max(1, (_points[^1].AvailableAtUtc - first).TotalSeconds);
        var minimum = _points.Min(point => point.Value);
        var maximum = _points.Max(point => point.Value);
        // Floored at 1 so a flat curve does not divide by zero. With every value equal, each point
        // maps to the top margin at y = 8.
        var range = Math.Max(1, maximum - minimum);
        var pen = new Pen(Brushes.DeepSkyBlue, 2);
        Point? previous = null;
        var previousSegment = -1;
        var dashPen = new Pen(Brushes.DarkOrange, 1, DashStyle.Dash);
        foreach (var point in _points)
        {
            var x = 8 + (Bounds.Width - 16) * (point.AvailableAtUtc - first).TotalSeconds / duration;
            // Inverted so that larger values sit higher: the maximum maps to y = 8 and the minimum
            // to the height minus 8.
            var y = 8 + (Bounds.Height - 16) * StableNumerics.ToDouble((maximum - point.Value) / range);
            var current = new Point(x, y);
            if (previous is { } prior)
            {
                if (previousSegment == point.Segment)
                {
                    context.DrawLine(pen, prior, current);
                }
                else
                {
                    // Separate segments are not joined; a dashed vertical marker shows the break.
                    context.DrawLine(dashPen, new Point(current.X, 8), new Point(current.X, Bounds.Height - 8));
                }
            }

            // Every point gets a dot, so even a one-point segment stays visible.
            context.DrawEllipse(Brushes.DeepSkyBlue, null, current, 2, 2);
            previous = current;
            previousSegment = point.Segment;
        }
    }
}
