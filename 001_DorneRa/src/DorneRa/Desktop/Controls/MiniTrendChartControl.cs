/*
 * Draws a small chart of the Delta values of a list of RelativeStrengthPoint, with a zero line,
 * and can add trend channels on top. When there are more points than pixel columns, the points are
 * first grouped into one column per pixel; otherwise each point gets its own column. Render sets a
 * vertical scale that covers the data, zero and any channel, then draws in layers from back to
 * front: the zero line, a fill above and below zero, range bars, the close line, then the
 * channels. Channels are found again only when Points or ShowTrendChannel changes. The colour
 * strings are parsed during Render and kept until the string changes.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using TALRIVO.Domain;
namespace DorneRa.Desktop.Controls;

public sealed class MiniTrendChartControl : Control {
    /// <summary>
    /// Defaults to an empty array, so Render never sees null from the default and simply draws
    /// nothing.
    /// </summary>
    public static readonly StyledProperty<IReadOnlyList<RelativeStrengthPoint>> PointsProperty =
        AvaloniaProperty.Register<MiniTrendChartControl, IReadOnlyList<RelativeStrengthPoint>>(
            nameof(Points),
            Array.Empty<RelativeStrengthPoint>());

    public static readonly StyledProperty<bool> ShowTrendChannelProperty =
        AvaloniaProperty.Register<MiniTrendChartControl, bool>(nameof(ShowTrendChannel));

    /// <summary>
    /// Colours are given as strings and parsed by Brush.Parse in EnsureRenderResources. A string
    /// that does not parse falls back to the matching built-in brush.
    /// </summary>
    public static readonly StyledProperty<string> PositiveBrushProperty =
        AvaloniaProperty.Register<MiniTrendChartControl, string>(nameof(PositiveBrush), "#85BFFF");
    public static readonly StyledProperty<string> NegativeBrushProperty =
        AvaloniaProperty.Register<MiniTrendChartControl, string>(nameof(NegativeBrush), "#FFBA76");
    public static readonly StyledProperty<string> ZeroLineBrushProperty =
        AvaloniaProperty.Register<MiniTrendChartControl, string>(nameof(ZeroLineBrush), "#38434F");

    /// <summary>
    /// Low and High give a column's range bar. Close is the Delta of the last point in the column.
    /// </summary>
    private readonly record struct TrendColumn(decimal Low, decimal High, decimal Close);

    /// <summary>
    /// The buffers only ever grow and are reused between renders, so their Length can be larger
    /// than the live count. Code must use the count returned by ProjectToColumns, not Length.
    /// </summary>
    private TrendColumn[] _columns = Array.Empty<TrendColumn>();
    private Point[] _closePoints = Array.Empty<Point>();
    private Base100TrendChannels.Channel[] _channels = Array.Empty<Base100TrendChannels.Channel>();
    internal IReadOnlyList<Base100TrendChannels.Channel> TrendChannels => _channels;
    private Base100TrendChannels.DashboardCountertrend? _countertrend;
    private IBrush _positiveBrush = Brushes.LightSkyBlue;
    private IBrush _negativeBrush = Brushes.SandyBrown;
    private IBrush _positiveFill = Brushes.Transparent;
    private IBrush _negativeFill = Brushes.Transparent;
    private IBrush _zeroLineBrush = Brushes.DimGray;
    private Pen _positiveRangePen = new(Brushes.Transparent, 0.8);
    private Pen _negativeRangePen = new(Brushes.Transparent, 0.8);
    private Pen _zeroPen = new(Brushes.DimGray, 1);
    private Pen _linePositivePen = new(Brushes.LightSkyBlue, 1.35);
    private Pen _lineNegativePen = new(Brushes.SandyBrown, 1.35);
    /// <summary>
    /// These start as null, so the first Render builds every brush and pen from the non-null
    /// default strings.
    /// </summary>
    private string? _cachedPositiveBrushValue;
    private string? _cachedNegativeBrushValue;
    private string? _cachedZeroLineBrushValue;

    /// <summary>
    /// Changing any of these properties invalidates the visual, so the control is drawn again.
    /// </summary>
    static MiniTrendChartControl() =>
        AffectsRender<MiniTrendChartControl>(
            PointsProperty, ShowTrendChannelProperty, PositiveBrushProperty, NegativeBrushProperty, ZeroLineBrushProperty);

    public IReadOnlyList<RelativeStrengthPoint> Points {
        get => GetValue(PointsProperty);
        set => SetValue(PointsProperty, value);
    }
    public bool ShowTrendChannel {
        get => GetValue(ShowTrendChannelProperty);
        set => SetValue(ShowTrendChannelProperty, value);
    }
    /// <summary>
    /// Channels are computed here and not in Render, so redrawing for size or colour changes does
    /// not run FindDashboard again. The countertrend is cleared first so it stays null when the
    /// channel display is off.
    /// </summary>
    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
        base.OnPropertyChanged(change);
        if (change.Property == PointsProperty || change.Property == ShowTrendChannelProperty) {
            _countertrend = null;
            _channels = ShowTrendChannel ? Base100TrendChannels.FindDashboard(Points, out _countertrend) : Array.Empty<Base100TrendChannels.Channel>();
        }
    }

    public string PositiveBrush { get => GetValue(PositiveBrushProperty); set => SetValue(PositiveBrushProperty, value); }
    public string NegativeBrush { get => GetValue(NegativeBrushProperty); set => SetValue(NegativeBrushProperty, value); }
    public string ZeroLineBrush { get => GetValue(ZeroLineBrushProperty); set => SetValue(ZeroLineBrushProperty, value); }

    public override void Render(DrawingContext context) {
        base.Render(context);
        Rect bounds = Bounds;
        if (bounds.Width <= 0 || bounds.Height <= 0) {
            return;
        }
        IReadOnlyList<RelativeStrengthPoint> source = Points;
        if (source.Count == 0) {
            return;
        }
        // There is one target column per whole pixel, rounded up and at least one. For example, a
        // width of 120.3 gives 121 columns.
        int count = ProjectToColumns(source, Math.Max(1, (int)Math.Ceiling(bounds.Width)));
        if (count == 0) {
            return;
        }
        decimal low = _columns[0].Low, high = _columns[0].High;
        for (int i = 1; i < count; i++) {
            low = Math.Min(low, _columns[i].Low);
            high = Math.Max(high, _columns[i].High);
        }
        // Zero is always inside the scale, so the zero line and the fill baseline are always on
        // the plot.
        decimal scaleLow = Math.Min(low, 0m);
        decimal scaleHigh = Math.Max(high, 0m);
        // Channel bounds are straight lines, so checking the two ends is enough to include the
        // whole channel in the scale.
        foreach (Base100TrendChannels.Channel channel in _channels) {
            scaleLow = Math.Min(scaleLow, StableNumerics.ToDecimal(Math.Min(channel.LowerAt(channel.FirstPivot), channel.LowerAt(channel.End))));
            scaleHigh = Math.Max(scaleHigh, StableNumerics.ToDecimal(Math.Max(channel.UpperAt(channel.FirstPivot), channel.UpperAt(channel.End))));
        }
        if (_countertrend is { } cannel) {
            scaleLow = Math.Min(scaleLow, StableNumerics.ToDecimal(Math.Min(cannel.Lower, cannel.LowerAt(cannel.End))));
            scaleHigh = Math.Max(scaleHigh, StableNumerics.ToDecimal(Math.Max(cannel.UpperAt(cannel.First), cannel.UpperAt(cannel.End))));
        }
        // The 0.05 floor stops a division by zero for a flat series. The 8% padding then widens
        // the range. For example, low -2 and high 3 give a range of 5 and padding of 0.4, so the
        // scale runs from -2.4 to 3.4 with a range of 5.8.
        decimal scaleRange = Math.Max(0.05m, scaleHigh - scaleLow);
        decimal renderPadding = scaleRange * 0.08m;
        scaleLow -= renderPadding;
        scaleHigh += renderPadding;
        scaleRange = Math.Max(0.05m, scaleHigh - scaleLow);

        EnsureRenderResources();
        // This leaves a 3 px margin at the top and bottom. Map clamps to that band, so values
        // outside the scale stick to the edge.
        double plotHeight = Math.Max(1, bounds.Height - 6);
        double Map(decimal value) {
            double normalized = StableNumerics.ToDouble((scaleHigh - value) / scaleRange);
            return 3 + Math.Clamp(normalized, 0, 1) * plotHeight;
        }
        // X places a point by its index in the original point list, while the close points are
        // placed by column. The two agree when no grouping happened. Channels and exits use
        // original indices, so they use X.
        double X(int index) => bounds.Width * ((index + 0.5) / source.Count);

        // The upper edge is the lower edge plus the channel width, taken at both ends. Any slope
        // that is not positive, including zero, is drawn in the negative colour.
        void DrawChannel(int first, int end, double slope, double lowerStart, double lowerEnd, double width) {
            double x1 = X(first), x2 = X(end);
            IBrush brush = slope > 0 ? _positiveBrush : _negativeBrush;
            CardTrendChannelDrawing.Draw(context, brush,
                new Point(x1, Map(StableNumerics.ToDecimal(lowerStart))), new Point(x2, Map(StableNumerics.ToDecimal(lowerEnd))),
                new Point(x1, Map(StableNumerics.ToDecimal(lowerStart + width))), new Point(x2, Map(StableNumerics.ToDecimal(lowerEnd + width))));
        }

        double zeroY = Map(0);
        context.DrawLine(_zeroPen, new Point(0, zeroY), new Point(bounds.Width, zeroY));

        double step = bounds.Width / count;
        EnsurePointBuffer(count);
        for (int i = 0; i < count; i++) {
            _closePoints[i] = new Point((i * step) + step / 2d, Map(_columns[i].Close));
        }
        // The shape runs from the zero baseline, through every close, and back to the baseline. It
        // is drawn twice, clipped above and below zero, so each side of zero is filled in its own
        // colour.
        var fillGeometry = new StreamGeometry();
        using (StreamGeometryContext geometry = fillGeometry.Open()) {
            geometry.BeginFigure(new Point(_closePoints[0].X, zeroY), isFilled: true);
            for (int i = 0; i < count; i++) {
                geometry.LineTo(_closePoints[i]);
            }
            geometry.LineTo(new Point(_closePoints[count - 1].X, zeroY));
            geometry.EndFigure(isClosed: true);
        }
        using (context.PushClip(new Rect(0, 0, bounds.Width, zeroY))) {
            context.DrawGeometry(_positiveFill, null, fillGeometry);
        }
        using (context.PushClip(new Rect(0, zeroY, bounds.Width, Math.Max(0, bounds.Height - zeroY)))) {
            context.DrawGeometry(_negativeFill, null, fillGeometry);
        }
        // In a column that was not grouped, High equals Low, so range bars appear only for columns
        // that hold several points.
        for (int i = 0; i < count; i++) {
            TrendColumn segment = _columns[i];
            if (segment.High != segment.Low) {
                context.DrawLine(segment.Close >= 0 ? _positiveRangePen : _negativeRangePen,
                    new Point(_closePoints[i].X, Map(segment.High)), new Point(_closePoints[i].X, Map(segment.Low)));
            }
        }
        // A single column has no line segment, so a dot marks its close instead.
        if (count == 1) {
            context.DrawEllipse(_columns[0].Close >= 0 ? _positiveBrush : _negativeBrush, null, _closePoints[0], 1.5, 1.5);
        }
        DrawSegmentedLine(context, _closePoints, _columns, count, _linePositivePen, _lineNegativePen);

        // The countertrend is drawn before the main channels, so the channels appear on top of it.
        if (_countertrend is { } trend) {
            DrawChannel(trend.First, trend.End, trend.Slope, trend.Lower, trend.LowerAt(trend.End), trend.Width);
        }
        foreach (Base100TrendChannels.Channel channel in _channels) {
            int rawNonfinalEnd = channel.End;
            DrawChannel(channel.FirstPivot, rawNonfinalEnd, channel.Slope, channel.LowerAtFirstPivot, channel.LowerAt(rawNonfinalEnd), channel.Width);
            // The exit marker sits on the Delta of the channel's end point. Its direction comes
            // from whether the break is Exit.Above.
            if (channel.Break != Base100TrendChannels.Exit.None) {
                CardTrendChannelDrawing.DrawExit(context, channel.Slope > 0 ? _positiveBrush : _negativeBrush,
                    new Point(X(rawNonfinalEnd), Map(source[rawNonfinalEnd].Delta)), channel.Break == Base100TrendChannels.Exit.Above);
            }
        }
    }

    private static void DrawSegmentedLine(DrawingContext context, Point[] points, TrendColumn[] buckets, int count, Pen positivePen, Pen negativePen) {
        if (count < 2) {
            return;
        }
        // Color the segment by the average Δ(%) of its two endpoints so the dominant sign of a
        // downsampled column (min / max / last) does not flip the line into the wrong colour.
        for (int i = 1; i < count; i++) {
            // For example, closes of 0.4 and -1.0 average to -0.3, so that segment uses the
            // negative pen.
            decimal averageDelta = (buckets[i - 1].Close + buckets[i].Close) / 2m;
            context.DrawLine(averageDelta >= 0 ? positivePen : negativePen, points[i - 1], points[i]);
        }
    }

    /// <summary>
    /// Returns the number of filled columns. Grouped column bounds are floor(column*N/T) to
    /// floor((column+1)*N/T). For example, N=10 and T=4 give the point ranges [0,2), [2,5), [5,7)
    /// and [7,10).
    /// </summary>
    private int ProjectToColumns(IReadOnlyList<RelativeStrengthPoint> points, int targetColumns) {
        if (points.Count <= targetColumns) {
            EnsureColumnBuffer(points.Count);
            for (int index = 0; index < points.Count; index++) {
                decimal value = points[index].Delta;
                _columns[index] = new TrendColumn(value, value, value);
            }
            return points.Count;
        }

        EnsureColumnBuffer(targetColumns);
        for (int column = 0; column < targetColumns; column++) {
            int start = (int)Math.Floor((double)(column * points.Count) / targetColumns);
            int end = (int)Math.Floor((double)((column + 1) * points.Count) / targetColumns);
            // The clamp makes sure each column covers at least one point and never runs past the
            // end of the list.
            end = Math.Clamp(end, start + 1, points.Count);

            decimal low = points[start].Delta;
            decimal high = low;
            decimal last = low;
            for (int index = start; index < end; index++) {
                decimal value = points[index].Delta;
                low = Math.Min(low, value);
                high = Math.Max(high, value);
                last = value;
            }
            _columns[column] = new TrendColumn(low, high, last);
        }
        return targetColumns;
    }

    /// <summary>
    /// The buffer is replaced only when it is too small. Old entries past the count are left in
    /// place and never read.
    /// </summary>
    private void EnsureColumnBuffer(int count) {
        if (_columns.Length < count) {
            _columns = new TrendColumn[count];
        }
    }

    private void EnsurePointBuffer(int count) {
        if (_closePoints.Length < count) {
            _closePoints = new Point[count];
        }
    }

    /// <summary>
    /// Each colour's brushes and pens are rebuilt only when its string differs from the cached one.
    /// The fill uses the parsed colour at 0.18 opacity, and the range pens reuse that faint fill.
    /// </summary>
    private void EnsureRenderResources() {
        if (_cachedPositiveBrushValue != PositiveBrush) {
            _cachedPositiveBrushValue = PositiveBrush;
            _positiveBrush = ParseBrush(PositiveBrush, Brushes.LightSkyBlue);
            _positiveFill = new SolidColorBrush(((ISolidColorBrush)_positiveBrush).Color, 0.18);
            _positiveRangePen = new Pen(_positiveFill, 0.8);
            _linePositivePen = new Pen(_positiveBrush, 1.35);
        }
        if (_cachedNegativeBrushValue != NegativeBrush) {
            _cachedNegativeBrushValue = NegativeBrush;
            _negativeBrush = ParseBrush(NegativeBrush, Brushes.SandyBrown);
            _negativeFill = new SolidColorBrush(((ISolidColorBrush)_negativeBrush).Color, 0.18);
            _negativeRangePen = new Pen(_negativeFill, 0.8);
            _lineNegativePen = new Pen(_negativeBrush, 1.35);
        }
        if (_cachedZeroLineBrushValue != ZeroLineBrush) {
            _cachedZeroLineBrushValue = ZeroLineBrush;
            _zeroLineBrush = ParseBrush(ZeroLineBrush, Brushes.DimGray);
            _zeroPen = new Pen(_zeroLineBrush, 1);
        }
    }

    /// <summary>
    /// Only a FormatException is caught and turned into the fallback brush.
    /// </summary>
    private static IBrush ParseBrush(string value, IBrush fallback) {
        try {
            return Brush.Parse(value);
        } catch (FormatException) {
            return fallback;
        }
    }
}
