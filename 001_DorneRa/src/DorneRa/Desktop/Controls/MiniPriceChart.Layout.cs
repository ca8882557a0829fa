namespace DorneRa.Desktop.Controls;

using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;

/// <summary>
/// Geometric rules for the 416px chart popup. They are separated from Avalonia drawing
/// so the label-collision policies can be tested without an interactive window.
/// </summary>
public readonly record struct MiniPriceChartLayout(Rect Plot, Rect Volume, double TimeLabelY)
{
    public const double DefaultWidth = 416;
    public const double PriceAxisWidth = 8;

    /// <summary>
    /// The price axis keeps a fixed 4px right margin next to the axis width and any
    /// requested trailing space, whether or not volume is shown.
    /// </summary>
    public static MiniPriceChartLayout Create(Size size, bool showVolume, double trailingSpace = 0)
    {
        // The width is never below 1, so FractionAt and CandleCenter never divide by zero. With
        // the default 416px width this gives 416 - 8 - 4 = 404.
        var plotRight = Math.Max(1, size.Width - PriceAxisWidth - 4 - trailingSpace);
        var bottom = Math.Max(12, size.Height - 20);
        var volumeHeight = showVolume ? Math.Max(16, size.Height * 0.2) : 0;
        var plotBottom = showVolume ? Math.Max(10, bottom - volumeHeight - 7) : bottom;
        return new(
            new(4, 5, plotRight, Math.Max(1, plotBottom - 5)),
            new(4, plotBottom + 7, plotRight, volumeHeight),
            Math.Max(0, size.Height - 16));
    }

    /// <summary>
    /// With 4 candles over 404px, index 0 is centered at 4 + 50.5.
    /// </summary>
    public double CandleCenter(int index, int count) => Plot.Left + (index + .5) * Plot.Width / Math.Max(1, count);

    public double FractionAt(double x) => Math.Clamp((x - Plot.Left) / Plot.Width, 0, 1);
}

/// <summary>
/// A collision-free run of horizontal space for a trailing/current price label.
/// </summary>
internal readonly record struct MiniPriceChartLabelPlacement(Rect Bounds, double FreeLeft, double FreeRight)
{
    internal const double Clearance = 4;

    /// <summary>
    /// Clamps each label's center into the area, keeps ordered labels monotonic and
    /// spaced apart, and moves labels upward when the bottom would overflow.
    /// </summary>
    internal static double[] SeparateVertically(Rect area, IReadOnlyList<double> desired, double textHeight)
    {
        if (desired.Count == 0) return Array.Empty<double>();
        var top = area.Top + textHeight / 2;
        var bottom = Math.Max(top, area.Bottom - textHeight / 2);
        // Spacing is the smaller of text height plus 6 and an even share of the span, so every
        // label fits; with 10px text over an 80px span and 3 labels that is min(16, 40) = 16. A
        // single label needs no spacing.
        var step = desired.Count == 1 ? 0 : Math.Min(textHeight + 6, (bottom - top) / (desired.Count - 1));
        var values = desired.Select(y => Math.Clamp(y, top, bottom)).ToArray();
        // The forward pass assumes desired positions are ordered top to bottom and pushes each
        // label below its predecessor.
        for (var index = 1; index < values.Length; index++)
            values[index] = Math.Max(values[index], values[index - 1] + step);
        // The forward pass can push the last label past the bottom. The backward pass then pulls
        // earlier labels upward to keep the spacing.
        values[^1] = Math.Min(values[^1], bottom);
        for (var index = values.Length - 2; index >= 0; index--)
            values[index] = Math.Min(values[index], values[index + 1] - step);
        return values;
    }

    /// <summary>
    /// Widest horizontal gap for the current/trailing price, after excluding the given
    /// obstacles; a gap containing the previous center is preferred when wide enough.
    /// Returning null means the caller should suppress rather than clip onto an obstacle.
    /// </summary>
    internal static MiniPriceChartLabelPlacement? Find(Rect area, double y, Size text, IReadOnlyList<Rect> obstacles,
        double? previousCenter = null)
    {
        // The extra 8px leaves 4px of padding on each side of the text.
        if (text.Width <= 0 || text.Height <= 0 || area.Width < text.Width + 8) return null;
        var top = y - text.Height / 2;
        // Obstacles within 2px of the label's band also count as blocking.
        var blocked = obstacles.Where(r => r.Bottom + 2 > top && r.Top - 2 < top + text.Height)
            .Select(r => (Left: r.Left - Clearance, Right: r.Right + Clearance)).OrderBy(r => r.Left);
        var gaps = new List<(double Left, double Right)>();
        var left = area.Left;
        foreach (var range in blocked)
        {
            if (range.Right <= left || range.Left >= area.Right) continue;
            if (range.Left > left) gaps.Add((left, Math.Min(range.Left, area.Right)));
            // Max keeps the cursor from moving left when obstacles overlap.
            left = Math.Max(left, range.Right);
        }
        if (left < area.Right) gaps.Add((left, area.Right));
        // Among equally wide gaps the rightmost one wins.
        var candidates = gaps.Where(g => g.Right - g.Left >= text.Width + 8).OrderByDescending(g => g.Right - g.Left)
            .ThenByDescending(g => g.Right).ToArray();
        if (candidates.Length == 0) return null;
        var chosen = candidates[0];
        if (previousCenter is { } center)
        {
            var nearDesired = candidates.FirstOrDefault(g => center >= g.Left && center <= g.Right
                && g.Right - g.Left >= (chosen.Right - chosen.Left) * .8);
            // Every candidate is wider than the text, so a real gap never equals the default (0,
            // 0).
            if (nearDesired != default) chosen = nearDesired;
        }
        return new(new((chosen.Left + chosen.Right - text.Width) / 2, top, text.Width, text.Height), chosen.Left, chosen.Right);
    }

    /// <summary>
    /// Guide spans at a label's height; the given labels crossing that height split the guide.
    /// </summary>
    internal static IReadOnlyList<(double Left, double Right)> LineSpans(Rect area, double y, IEnumerable<Rect> labels)
    {
        var spans = new List<(double Left, double Right)>();
        var left = area.Left;
        foreach (var label in labels.Where(r => y >= r.Top - 1 && y <= r.Bottom + 1).OrderBy(r => r.Left))
        {
            // A 3px gap is left on each side of a label that crosses the guide.
            var gapLeft = Math.Clamp(label.Left - 3, area.Left, area.Right);
            if (gapLeft > left) spans.Add((left, gapLeft));
            left = Math.Max(left, Math.Min(area.Right, label.Right + 3));
        }
        if (left < area.Right) spans.Add((left, area.Right));
        return spans;
    }
}
