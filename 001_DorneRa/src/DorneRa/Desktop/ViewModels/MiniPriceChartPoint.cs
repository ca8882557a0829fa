using System;
using System.Collections.Generic;
using Avalonia.Collections;
using Avalonia;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// WickPoints are Avalonia Points, pixel positions in the same space as Left and Top.
/// </summary>
public sealed record PriceChartCandleViewModel(double Left, double Top, double Width, double Height, AvaloniaList<Point> WickPoints, string Brush, string ToolTip);

public sealed record PriceChartVolumeViewModel(double Left, double Top, double Width, double Height, string Brush);

public sealed record PriceChartLineSegmentViewModel(AvaloniaList<Point> Points, string Brush);

public sealed record TrendLineSegmentViewModel(AvaloniaList<Point> Points, string Brush);

/// <summary>A bar of the trend panel; the panel keeps an empty list of them.</summary>
public sealed record TrendBarViewModel;

/// <summary>
/// Left is the label's horizontal pixel position.
/// </summary>
public sealed record PriceChartAxisLabelViewModel(double Left, string Text);

public sealed record PriceChartGridLineViewModel(double Top, double LabelTop, string Text);

/// <summary>View-model bucket for the mini price chart.</summary>
public sealed record MiniPriceChartBucket(
    DateTimeOffset TimestampUtc,
    decimal Open,
    decimal High,
    decimal Low,
    decimal Close,
    long Volume,
    string IntervalLabel)
{
    /// <summary>
    /// Set when the bucket's interval may still change, as opposed to a settled one; nothing in
    /// this record enforces or derives the flag.
    /// </summary>
    public bool IsProvisional { get; init; }

    // When true, this bucket holds no OHLC data.
    public bool IsEmpty { get; init; }

    /// <summary>
    /// Per-bucket extended-hours band overlays.
    /// </summary>
    public IReadOnlyList<ChartSessionBand> ExtendedHoursBands { get; init; } = [];
}
