using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop.Controls;

/// <summary>
/// The compact candle chart of a quote card and of the replay records: one candle per bucket,
/// volume under it when shown, and the execution markers on their bars. Colours are given as
/// strings, as the card view model holds them.
/// </summary>
public sealed class MiniPriceChartControl : Control
{
    public static readonly StyledProperty<IReadOnlyList<MiniPriceChartBucket>> BucketsProperty =
        AvaloniaProperty.Register<MiniPriceChartControl, IReadOnlyList<MiniPriceChartBucket>>(nameof(Buckets), []);
    public static readonly StyledProperty<bool> ShowVolumeProperty =
        AvaloniaProperty.Register<MiniPriceChartControl, bool>(nameof(ShowVolume), true);
    public static readonly StyledProperty<string> PositiveBrushProperty =
        AvaloniaProperty.Register<MiniPriceChartControl, string>(nameof(PositiveBrush), "#85BFFF");
    public static readonly StyledProperty<string> NegativeBrushProperty =
        AvaloniaProperty.Register<MiniPriceChartControl, string>(nameof(NegativeBrush), "#FFBA76");
    public static readonly StyledProperty<string> GridBrushProperty =
        AvaloniaProperty.Register<MiniPriceChartControl, string>(nameof(GridBrush), "#22303D");
    public static readonly StyledProperty<string> LabelBrushProperty =
        AvaloniaProperty.Register<MiniPriceChartControl, string>(nameof(LabelBrush), "#71808F");

    /// <summary>
    /// Markers and the selected id are plain fields, not styled properties, so their setters must
    /// call InvalidateVisual themselves.
    /// </summary>
    private IReadOnlyList<MiniPriceChartMarker> _markers = [];
    private string? _selectedMarkerId;

    static MiniPriceChartControl()
    {
        AffectsRender<MiniPriceChartControl>(BucketsProperty, ShowVolumeProperty, PositiveBrushProperty,
            NegativeBrushProperty, GridBrushProperty, LabelBrushProperty);
    }

    public IReadOnlyList<MiniPriceChartBucket> Buckets { get => GetValue(BucketsProperty); set => SetValue(BucketsProperty, value); }
    public bool ShowVolume { get => GetValue(ShowVolumeProperty); set => SetValue(ShowVolumeProperty, value); }
    public string PositiveBrush { get => GetValue(PositiveBrushProperty); set => SetValue(PositiveBrushProperty, value); }
    public string NegativeBrush { get => GetValue(NegativeBrushProperty); set => SetValue(NegativeBrushProperty, value); }
    public string GridBrush { get => GetValue(GridBrushProperty); set => SetValue(GridBrushProperty, value); }
    public string LabelBrush { get => GetValue(LabelBrushProperty); set => SetValue(LabelBrushProperty, value); }
    public bool UseUtcTimeLabels { get; set; }
    public DeskPriceFormat PriceFormat { get; set; }

    public IReadOnlyList<MiniPriceChartMarker> Markers
    {
        get => _markers;
        // A null assignment becomes an empty list, so Render and the hit test never see null.
        set { _markers = value ?? []; InvalidateVisual(); }
    }

    public string? SelectedMarkerId
    {
        get => _selectedMarkerId;
        set { _selectedMarkerId = value; InvalidateVisual(); }
    }

    /// <summary>Raised with the id of the marker a press lands on.</summary>
    public event EventHandler<string>? MarkerSelected;

    /// <summary>
    /// The bucket under a horizontal position, and the height of its close; false over an empty
    /// chart or an empty bucket.
    /// </summary>
    public bool TryGetHoveredBucket(double x, out MiniPriceChartBucket bucket, out double closeY)
    {
        // Out values are set before any early return, as C# requires.
        bucket = null!;
        closeY = 0;
        var buckets = Buckets;
        if (buckets.Count == 0 || Scale() is not { } scale)
            return false;
        var layout = MiniPriceChartLayout.Create(Bounds.Size, ShowVolume);
        // The horizontal fraction picks the bucket. For example, 0.5 over 10 buckets gives index
        // 5. Math.Min keeps a fraction of 1.0 on the last index, 9.
        var index = Math.Min(buckets.Count - 1, (int)(layout.FractionAt(x) * buckets.Count));
        if (buckets[index].IsEmpty)
            return false;
        bucket = buckets[index];
        closeY = Y(layout.Plot, scale, bucket.Close);
        return true;
    }

    /// <summary>
    /// The grid is drawn before the empty check, so an empty chart still shows lines at the top,
    /// middle and bottom of the plot.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        base.Render(context);
        var buckets = Buckets;
        var layout = MiniPriceChartLayout.Create(Bounds.Size, ShowVolume);
        var grid = new Pen(Brush.Parse(GridBrush), 1);
        foreach (var fraction in new[] { 0d, 0.5, 1d })
        {
            var y = layout.Plot.Top + layout.Plot.Height * fraction;
            context.DrawLine(grid, new Point(layout.Plot.Left, y), new Point(layout.Plot.Right, y));
        }
        if (buckets.Count == 0 || Scale() is not { } scale)
            return;

        var positive = Brush.Parse(PositiveBrush);
        var negative = Brush.Parse(NegativeBrush);
        var slot = layout.Plot.Width / buckets.Count;
        // For example, a plot 300 wide with 50 buckets gives a slot of 6 and a body of 3.6. The
        // body never drops below 1.
        var body = Math.Max(1, slot * 0.6);
        // At least 1, so all-zero volumes do not divide by zero.
        var maximumVolume = Math.Max(1, buckets.Max(item => item.Volume));
        for (var i = 0; i < buckets.Count; i++)
        {
            var item = buckets[i];
            if (item.IsEmpty)
                continue;
            // An equal open and close draws in the positive colour.
            var brush = item.Close >= item.Open ? positive : negative;
            var center = layout.CandleCenter(i, buckets.Count);
            context.DrawLine(new Pen(brush, 1), new Point(center, Y(layout.Plot, scale, item.High)), new Point(center, Y(layout.Plot, scale, item.Low)));
            var top = Y(layout.Plot, scale, Math.Max(item.Open, item.Close));
            var bottom = Y(layout.Plot, scale, Math.Min(item.Open, item.Close));
            // The body is at least 1 tall, so a candle with an equal open and close stays visible.
            context.FillRectangle(brush, new Rect(center - body / 2, top, body, Math.Max(1, bottom - top)));
            if (ShowVolume && item.Volume > 0)
            {
                var height = layout.Volume.Height * item.Volume / maximumVolume;
                context.FillRectangle(brush, new Rect(center - body / 2, layout.Volume.Bottom - height, body, height));
            }
        }

        // Markers are drawn after the candles so they sit on top. A marker before the first bucket
        // is skipped.
        foreach (var marker in _markers)
        {
            var index = IndexOf(buckets, marker.BarStartUtc);
            if (index < 0)
                continue;
            var center = new Point(layout.CandleCenter(index, buckets.Count), Y(layout.Plot, scale, marker.Price));
            var radius = marker.Id == _selectedMarkerId ? 5 : 3.5;
            context.DrawEllipse(marker.IsBuy ? positive : negative, new Pen(Brush.Parse(LabelBrush), 1), center, radius, radius);
        }
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        var buckets = Buckets;
        // Without markers there is nothing to hit, so a press passes through.
        if (_markers.Count == 0 || buckets.Count == 0 || Scale() is not { } scale)
            return;
        var layout = MiniPriceChartLayout.Create(Bounds.Size, ShowVolume);
        var point = e.GetPosition(this);
        foreach (var marker in _markers)
        {
            var index = IndexOf(buckets, marker.BarStartUtc);
            if (index < 0)
                continue;
            var center = new Point(layout.CandleCenter(index, buckets.Count), Y(layout.Plot, scale, marker.Price));
            // The hit area is a 12 by 12 square around the centre. When markers overlap, the first
            // in list order wins.
            if (Math.Abs(center.X - point.X) <= 6 && Math.Abs(center.Y - point.Y) <= 6)
            {
                MarkerSelected?.Invoke(this, marker.Id);
                e.Handled = true;
                return;
            }
        }
    }

    /// <summary>
    /// The range includes the marker prices, so a fill outside the candles' range stays inside the
    /// plot. MaxValue and MinValue make an empty marker list neutral in Min and Max. Returns null
    /// when no bucket is filled.
    /// </summary>
    private PriceChartScale? Scale()
    {
        var filled = Buckets.Where(item => !item.IsEmpty).ToArray();
        var markers = _markers.Select(marker => marker.Price).ToArray();
        if (filled.Length == 0)
            return null;
        return PriceChartScale.Create(
            Math.Min(filled.Min(item => item.Low), markers.DefaultIfEmpty(decimal.MaxValue).Min()),
            Math.Max(filled.Max(item => item.High), markers.DefaultIfEmpty(decimal.MinValue).Max()));
    }

    /// <summary>
    /// scale.Low maps to the plot bottom; prices above it rise toward the top.
    /// </summary>
    private static double Y(Rect plot, PriceChartScale scale, decimal price) =>
        plot.Bottom - (double)((price - scale.Low) / scale.Range) * plot.Height;

    /// <summary>The bucket a marker's bar start falls in: the last one starting at or before it.</summary>
    private static int IndexOf(IReadOnlyList<MiniPriceChartBucket> buckets, DateTimeOffset start)
    {
        var index = -1;
        for (var i = 0; i < buckets.Count && buckets[i].TimestampUtc <= start; i++)
            index = i;
        return index;
    }
}
