/*
 * Draws an Avalonia chart of base-100 source and benchmark values over time, or of their delta
 * when ShowDelta is set. SetPoints and changes to ShowTrendChannel recompute the trend channels
 * and clear the hover state. Render works out the vertical range, draws axes, grid and series, and
 * draws channels behind and break markers above the series. Pointer moves find the nearest point
 * by x, build its tooltip and trigger a redraw.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorneRa.Desktop.Controls;

public sealed class Base100SeriesChart : Control
{
    /// <summary>
    /// A styled property, so setting it goes through OnPropertyChanged and recomputes the channels;
    /// ShowDelta is a plain property and does not.
    /// </summary>
    public static readonly StyledProperty<bool> ShowTrendChannelProperty =
        AvaloniaProperty.Register<Base100SeriesChart, bool>(nameof(ShowTrendChannel));
    private static readonly IBrush AxisText = Brush.Parse("#A7B2C1");
    private static readonly Pen GridPen = new(
        Brush.Parse("#2B3542"), 1);
    private static readonly Pen ReferencePen = new(
        Brush.Parse("#576577"), 1);
    private static readonly Pen HoverPen = new(
        Brushes.LightGray, 1, DashStyle.Dash);
    private static readonly IBrush ChannelBrush = Brush.Parse("#86DACC");
    private static readonly IBrush ChannelFill = Brush.Parse("#1F86DACC");
    private static readonly Pen ChannelPen = new(ChannelBrush, 2);
    private static readonly Pen PivotPen = new(ChannelBrush, 1.5);
    /// <summary>
    /// Consecutive points at most this far apart are joined by a line; larger gaps leave separate
    /// dots.
    /// </summary>
    private static readonly TimeSpan Minute = TimeSpan.FromMinutes(1);

    /// <summary>
    /// The hover binary search assumes timestamps in ascending order, so that X grows with the
    /// index.
    /// </summary>
    private IReadOnlyList<RelativeStrengthPoint> _points = [];
    /// <summary>
    /// Empty whenever the trend channel is off or the delta is shown.
    /// </summary>
    private Base100TrendChannels.Channel[] _channels = [];
    /// <summary>
    /// Index into _points of the hovered sample, or null when nothing is hovered.
    /// </summary>
    private int? _hovered;

    public bool ShowDelta { get; set; }
    public bool ShowTrendChannel
    {
        get => GetValue(ShowTrendChannelProperty);
        set => SetValue(ShowTrendChannelProperty, value);
    }

    public void SetPoints(IReadOnlyList<RelativeStrengthPoint> points)
    {
        _points = points;
        // Recomputing also clears the hover, since the old index may be past the end of the new
        // list.
        UpdateChannels();
    }
    protected override void OnPropertyChanged(
        AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == ShowTrendChannelProperty)
        {
            UpdateChannels();
        }
    }
    private void UpdateChannels()
    {
        _channels = ShowTrendChannel && !ShowDelta
            ? Base100TrendChannels.Find(_points, false)
            : [];
        ResetHover();
    }
    private void ResetHover()
    {
        _hovered = null;
        ToolTip.SetTip(this, null);
        InvalidateVisual();
    }

    /// <summary>
    /// Leaves 64 px on the left for value labels, 14 px on top, 36 px on the right and 32 px below
    /// for time labels; the minimum of 1 keeps small bounds from giving a zero or negative size.
    /// </summary>
    private Rect Plot => new(
        64, 14, Math.Max(1, Bounds.Width - 100), Math.Max(1, Bounds.Height - 46));

    /// <summary>
    /// At least one second, so a single point or equal timestamps never divide by zero; needs at
    /// least one point.
    /// </summary>
    private double DurationSeconds => Math.Max(
        1, (_points[^1].TimestampUtc - _points[0].TimestampUtc).TotalSeconds);

    /// <summary>
    /// Maps time linearly across the plot width; over a 600 s span, a point 300 s after the first
    /// lands at Plot.X + Plot.Width / 2.
    /// </summary>
    private double X(int index) => Plot.X +
        Plot.Width * (_points[index].TimestampUtc - _points[0].TimestampUtc)
            .TotalSeconds / DurationSeconds;

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (_points.Count == 0)
        {
            return;
        }
        var x = e.GetPosition(this).X;
        // Lower-bound search for the first index whose X is at or right of the pointer, ending on
        // the last index if every point lies to the left.
        int low = 0, high = _points.Count - 1;
        while (low < high)
        {
            int middle = (low + high) / 2;
            if (X(middle) < x)
            {
                low = middle + 1;
            }
            else
            {
                high = middle;
            }
        }
        // Steps back when the left neighbour is closer; with X(3)=100, X(4)=120 and pointer 108,
        // the search gives 4, but 8 < 12 selects 3.
        if (low > 0 && Math.Abs(X(low - 1) - x) < Math.Abs(X(low) - x))
        {
            low--;
        }
        // Leaves the tooltip alone while the pointer stays nearest the same point.
        if (_hovered == low)
        {
            return;
        }
        _hovered = low;
        var point = _points[low];
        var culture = LocalizationService.Current.Culture;
        var text = $"{MarketBase100Readout.ParisTime(point.TimestampUtc):dd/MM HH:mm:ss} Paris · {point.TimestampUtc.ToUniversalTime():HH:mm:ss} UTC\n{point.SourceInstrumentKey}  {point.SourceBase100.ToString("G29", culture)}\n{point.BenchmarkInstrumentKey}  {point.BenchmarkBase100.ToString("G29", culture)}\n" +
                   Loc.Format("Trade_Base100SpreadAtPoint", point.Delta.ToString("G29", culture), point.AnchorId);
        // Appends notes when the hovered point is where a channel was confirmed, or its end where
        // it broke out.
        foreach (var channel in _channels)
        {
            if (low == channel.ConfirmedAt)
            {
                text += "\n" + Loc.Text("Trade_Base100ChannelConfirmed");
            }
            if (low == channel.End && channel.Break != Base100TrendChannels.Exit.None)
            {
                text += "\n" + Loc.Text(channel.Break == Base100TrendChannels.Exit.Above
                    ? "Trade_Base100ChannelBreakAbove"
                    : "Trade_Base100ChannelBreakBelow");
            }
        }
        ToolTip.SetTip(this, text);
        InvalidateVisual();
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        ResetHover();
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        // Filling the whole bounds, even transparently, lets pointer events reach empty areas of
        // the chart.
        context.DrawRectangle(Brushes.Transparent, null, new Rect(Bounds.Size));
        var culture = LocalizationService.Current.Culture;
        // The alignment sets the anchor: 0 puts the left edge at x, 0.5 centres the text, 1 puts
        // the right edge at x.
        void Text(string text, double x, double y, double alignment = 0)
        {
            var formatted = new FormattedText(
                text, culture, FlowDirection.LeftToRight,
                new Typeface(FontFamily.Default, weight: FontWeight.Normal),
                11, AxisText);
            context.DrawText(formatted,
                new Point(x - alignment * formatted.Width, y));
        }
        if (_points.Count == 0)
        {
            Text(Loc.Text("Trade_CS_No_observed_common_minutes_447638"), 16, 24);
            return;
        }

        var plot = Plot;
        // The baseline is always kept inside the range, so the reference line stays visible.
        double baseline = ShowDelta ? 0 : 100;
        double low = Math.Min(baseline, _points.Min(point => (ShowDelta
            ? point.Delta : Math.Min(point.SourceBase100, point.BenchmarkBase100)).ToDouble()));
        double high = Math.Max(baseline, _points.Max(point => (ShowDelta
            ? point.Delta : Math.Max(point.SourceBase100, point.BenchmarkBase100)).ToDouble()));
        // Widens the range so each channel's upper and lower edges, taken at its first pivot and
        // its end, stay on screen.
        foreach (var channel in _channels)
        {
            low = Math.Min(low, Math.Min(
                channel.LowerAt(channel.FirstPivot), channel.LowerAt(channel.End)));
            high = Math.Max(high, Math.Max(
                channel.UpperAt(channel.FirstPivot), channel.UpperAt(channel.End)));
        }
        // Pads by 7% of the span, so 95..105 becomes 94.3..105.7; a flat series gets 0.05 so the Y
        // mapping never divides by zero.
        double pad = high == low ? 0.05 : (high - low) * 0.07;
        low -= pad; high += pad;
        double Y(double value) => plot.Y + plot.Height * (high - value) / (high - low);

        // Aims for 3 to 7 intervals of about 53 px, then rounds up to a nice step; a span of 11.4
        // on 300 px gives raw 2.01 and step 2.5. The candidate 10 guarantees First finds a match.
        double rawStep = (high - low) / Math.Clamp(plot.Height / 53, 3, 7);
        double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rawStep)));
        double step = magnitude * new[] { 1, 2, 2.5, 5, 10 }
            .First(candidate => candidate * magnitude >= rawStep);
        for (double tick = Math.Ceiling(low / step) * step; tick <= high; tick += step)
        {
            double y = Y(tick);
            // Skips grid ticks within 16 px of the baseline so their labels do not overlap its
            // label.
            if (Math.Abs(y - Y(baseline)) < 16)
            {
                continue;
            }
            context.DrawLine(GridPen, new Point(plot.X, y), new Point(plot.Right, y));
            Text(tick.ToString("0.####", culture), plot.X - 8, y - 7, 1);
        }
        context.DrawLine(ReferencePen,
            new Point(plot.X, Y(baseline)), new Point(plot.Right, Y(baseline)));
        Text(baseline.ToString(culture), plot.X - 8, Y(baseline) - 7, 1);
        // One tick for a single point; otherwise one per 140 px, clamped to 2..8. Ticks are evenly
        // spaced in time, not snapped to samples.
        int tickCount = _points.Count == 1 ? 1
            : (int)Math.Clamp(plot.Width / 140, 2, 8);
        for (int index = 0; index < tickCount; index++)
        {
            // Max keeps a lone tick at progress 0 instead of dividing by zero.
            double progress = index / (double)Math.Max(1, tickCount - 1);
            double x = plot.X + plot.Width * progress;
            var instant = _points[0].TimestampUtc
                .AddSeconds(DurationSeconds * progress);
            context.DrawLine(GridPen,
                new Point(x, plot.Y), new Point(x, plot.Bottom));
            var paris = MarketBase100Readout.ParisTime(instant);
            var label = paris.ToString("HH:mm", culture);
            Text(index == tickCount - 1 ? label + " Paris" : label,
                x, plot.Bottom + 6, 0.5);
        }

        // The clip is 6 px wider than the plot so edge dots and markers are not cut. Channels are
        // drawn first to sit behind the series, and break markers last to sit on top.
        using (context.PushClip(plot.Inflate(6)))
        {
            foreach (var channel in _channels)
            {
                DrawChannel(channel);
            }
            if (ShowDelta)
            {
                DrawSeries(point => point.Delta, Brushes.Turquoise);
            }
            else
            {
                DrawSeries(point => point.SourceBase100, Brushes.DeepSkyBlue);
                DrawSeries(point => point.BenchmarkBase100, Brushes.Goldenrod);
            }
            foreach (var channel in _channels)
            {
                DrawBreak(channel);
            }
        }

        // The hover dot sits on the delta or the source series, never on the benchmark.
        if (_hovered is { } hovered)
        {
            var point = _points[hovered];
            context.DrawLine(
                HoverPen, new Point(X(hovered), plot.Y),
                new Point(X(hovered), plot.Bottom));
            context.DrawEllipse(
                Brushes.White, null,
                new Point(X(hovered), Y((ShowDelta ? point.Delta : point.SourceBase100).ToDouble())),
                3, 3);
        }

        // Each point joins the previous one when the gap is at most a minute; otherwise it is
        // drawn as a dot, so the first point and any point after a gap show as dots.
        void DrawSeries(Func<RelativeStrengthPoint, decimal> value, IBrush color)
        {
            var pen = new Pen(color, 1.6);
            Point previous = default;
            for (int i = 0; i < _points.Count; i++)
            {
                var current = new Point(
                    X(i), Y(value(_points[i]).ToDouble()));
                if (i > 0 && _points[i].TimestampUtc - _points[i - 1].TimestampUtc <= Minute)
                {
                    context.DrawLine(pen, previous, current);
                }
                else
                {
                    context.DrawEllipse(color, null, current, 2.5, 2.5);
                }
                previous = current;
            }
        }
        // Fills the band between the upper and lower edges from the first pivot to the end,
        // outlines both edges, and rings the four pivots on the source series.
        void DrawChannel(Base100TrendChannels.Channel channel)
        {
            int first = channel.FirstPivot, end = channel.End;
            var geometry = new StreamGeometry();
            using (var geometryContext = geometry.Open())
            {
                geometryContext.BeginFigure(Top(first), true);
                geometryContext.LineTo(Top(end), true);
                geometryContext.LineTo(Bottom(end), true);
                geometryContext.LineTo(Bottom(first), true);
                geometryContext.EndFigure(true);
            }
            context.DrawGeometry(ChannelFill, null, geometry);
            context.DrawLine(ChannelPen,
                Bottom(first), Bottom(end));
            context.DrawLine(ChannelPen,
                Top(first), Top(end));

            foreach (int pivot in new[] {
                first, channel.MiddlePivot, channel.LastPivot, channel.OppositePivot })
            {
                context.DrawEllipse(null, PivotPen,
                    new Point(X(pivot),
                        Y(_points[pivot].SourceBase100.ToDouble())),
                    4, 4);
            }

            Point Bottom(int i) => new(X(i), Y(channel.LowerAt(i)));
            Point Top(int i) => new(X(i), Y(channel.UpperAt(i)));
        }
        // Draws a triangle at the channel end on the source value; direction -1 places the apex 6
        // px above and the base 4 px below, so Above points up and Below points down.
        void DrawBreak(Base100TrendChannels.Channel channel)
        {
            if (channel.Break == Base100TrendChannels.Exit.None)
            {
                return;
            }
            double x = X(channel.End);
            double y = Y(_points[channel.End].SourceBase100.ToDouble());
            int direction = channel.Break == Base100TrendChannels.Exit.Above ? -1 : 1;
            var marker = new StreamGeometry();
            using (var markerContext = marker.Open())
            {
                markerContext.BeginFigure(new Point(x, y + direction * 6), true);
                markerContext.LineTo(new Point(x - 5, y - direction * 4), true);
                markerContext.LineTo(new Point(x + 5, y - direction * 4), true);
                markerContext.EndFigure(true);
            }
            context.DrawGeometry(ChannelBrush,
                new Pen(Brushes.White, 1), marker);
        }
    }
}
