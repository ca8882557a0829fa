/*
 * Draws a step chart of cumulative realized net values over time, grouping points into one column
 * per unit of drawable width. SetPoints stores the list and clears the cached width, so the next
 * Render rebuilds the columns. Render rebuilds only when the width changes, then draws a dashed
 * zero line, steps between columns, each column's low–high bar and a dot at its last value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using TALRIVO.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorneRa.Desktop.Controls;

/// <summary>Kept in bounded columns so history size does not create a Visual per fill.</summary>
public sealed class RealizedTradeChart : Control
{
    private IReadOnlyList<RealizedTradePoint> _points = Array.Empty<RealizedTradePoint>();
    private Column[] _columns = Array.Empty<Column>();
    private sealed class Column { public decimal? First, Last, Low, High; public bool Unknown; }
    /// <summary>
    /// _low and _high start at 0, so the zero line always falls inside the plotted range.
    /// </summary>
    private int _width; private decimal _low; private decimal _high;
    public void SetPoints(IReadOnlyList<RealizedTradePoint> points)
    {
        _points = points; _width = 0; InvalidateVisual();
    }
    public override void Render(DrawingContext context)
    {
        base.Render(context);
        if (_points.Count == 0 || Bounds.Width < 30 || Bounds.Height < 30) return;
        // Drawable width is the control width minus 16, clamped to 1..2048; a 416-wide control
        // gives 400 columns.
        int width = Math.Clamp((int)Bounds.Width - 16, 1, 2048);
        if (width != _width)
        {
            _width = width;
            _columns = Enumerable.Range(0, width).Select(_ => new Column()).ToArray();
            _low = _high = 0;
            long start = _points[0].TimeUtc.UtcTicks;
            // Max(1) avoids dividing by zero when all points share one timestamp; every point then
            // lands in column 0.
            long span = Math.Max(1, _points[^1].TimeUtc.UtcTicks - start);
            foreach (var p in _points)
            {
                // A point halfway through the span with 400 columns maps to (int)(0.5 * 399) =
                // 199.
                int i = Math.Clamp((int)((p.TimeUtc.UtcTicks - start) / (double)span * (width - 1)), 0, width - 1);
                var c = _columns[i];
                if (p.CumulativeNet is not decimal v) { c.Unknown = true; continue; }
                c.First ??= v; c.Last = v; c.Low = Math.Min(c.Low ?? v, v); c.High = Math.Max(c.High ?? v, v);
                _low = Math.Min(_low, v); _high = Math.Max(_high, v);
            }
        }
        // At least 1, so an all-zero series does not divide by zero.
        double range = Math.Max(1, (double)_high - (double)_low);
        double Y(decimal value) => 8 + (Bounds.Height - 16) * ((double)_high - (double)value) / range;
        double X(int index) => 8 + index / (double)Math.Max(1, _width - 1) * (Bounds.Width - 16);
        var pen = new Pen(Brushes.DeepSkyBlue, 2); var zero = new Pen(Brushes.Gray, 1, DashStyle.Dash);
        context.DrawLine(zero, new(8, Y(0)), new(Bounds.Width - 8, Y(0)));
        Point? previous = new(8, Y(0));
        for (int i = 0; i < _columns.Length; i++)
        {
            var c = _columns[i];
            if (c.First is decimal a)
            {
                var p = new Point(X(i), Y(a));
                // A horizontal then a vertical segment form the step; it is skipped when the
                // column holds a point without a value.
                if (previous is Point old && !c.Unknown) { context.DrawLine(pen, old, new(p.X, old.Y)); context.DrawLine(pen, new(p.X, old.Y), p); }
                context.DrawLine(pen, new(p.X, Y(c.Low!.Value)), new(p.X, Y(c.High!.Value)));
                context.DrawEllipse(Brushes.DeepSkyBlue, null, new(p.X, Y(c.Last!.Value)), 2, 2);
                previous = new(p.X, Y(c.Last!.Value));
            }
            // A point without a value breaks the line, so the next column does not connect back.
            if (c.Unknown) previous = null;
        }
    }
}
