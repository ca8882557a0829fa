/*
 * Turns stored price buckets into chart visuals for an instrument card: candles, volume bars,
 * coloured close-line segments, time-axis labels, price grid lines and high, low, last and
 * time-range texts. RenderPriceChartPanel reads _priceChartBuckets. When there are more than
 * PriceChartMaximumRenderedBuckets of them, ProjectPriceBucketsForChart merges them first. The
 * rest of the rendering feeds that projected list to the helper builders. The clear methods reset
 * the trend and price chart panels and their render signatures. The "IfNeeded" variants skip the
 * reset when signature and collections already show the cleared state. Other helpers format
 * tooltips, trend values, tape rows, range dots and feed error text.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorneRa.Desktop.Controls;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public partial class InstrumentCardViewModel : ObservableObject
{
    /// <summary>
    /// Built once from the invariant culture with a space group separator and a dot decimal
    /// separator; trend values and trend tooltips format through it.
    /// </summary>
    private static readonly System.Globalization.NumberFormatInfo DeskNumberFormat = CreateDeskNumberFormat();

    /// <summary>
    /// Depth prices get one more decimal than the display format when that format truncates, and
    /// never fewer than ManualPriceLimit decimals. The result never truncates. Example: Decimals 2,
    /// Truncate true and ManualPriceLimit 2 give 3 decimals, not truncated.
    /// </summary>
    public DeskPriceFormat DepthPriceFormat
    {
        get
        {
            int? precision = PriceDisplayFormat.Decimals;
            // A display format with no fixed decimal count is returned unchanged.
            if (precision is null)
            {
                return PriceDisplayFormat;
            }

            int deepest = precision.Value + (PriceDisplayFormat.Truncate ? 1 : 0);
            return new DeskPriceFormat(Math.Max(deepest, ManualPriceLimit), false);
        }
    }
    /// <summary>
    /// Rebuilds every chart visual from _priceChartBuckets. It projects the buckets, derives one
    /// price scale for all of them and maps each bucket to a candle and an optional volume bar at
    /// its slot centre. It then builds close segments, axis labels, grid lines and summary texts.
    /// Hover state is cleared on both the empty and the filled path.
    /// </summary>
    private void RenderPriceChartPanel()
    {
        IReadOnlyList<MiniPriceChartBucket> rawBuckets = _priceChartBuckets;
        IReadOnlyList<MiniPriceChartBucket> buckets = ProjectPriceBucketsForChart(rawBuckets);
        // The empty path clears the visual lists and shows placeholder text, but leaves the high,
        // low, last and time-range texts as they were.
        if (buckets.Count == 0)
        {
            ChartCandles = Array.Empty<PriceChartCandleViewModel>();
            ChartVolumes = Array.Empty<PriceChartVolumeViewModel>();
            ChartCloseLineSegments = Array.Empty<PriceChartLineSegmentViewModel>();
            ChartTimeLabels = Array.Empty<PriceChartAxisLabelViewModel>();
            ChartGridLines = Array.Empty<PriceChartGridLineViewModel>();
            ChartEmptyText = "No chart bars";
            ClearPriceChartHover();
            return;
        }

        decimal high = buckets.Max(bucket => bucket.High);
        decimal low = buckets.Min(bucket => bucket.Low);
        // Y mapping and grid lines use the scale bounds from PriceChartScale.Create. The High and
        // Low texts below use the raw bucket extremes.
        PriceChartScale scale = PriceChartScale.Create(low, high);
        decimal scaleHigh = scale.High;
        decimal scaleLow = scale.Low;
        decimal scaleRange = scale.Range;
        // Volume bars are anchored to the bottom of PriceChartHeight, so prices map into
        // PriceChartPriceHeight only while volume is shown.
        double priceHeight = _priceChartShowVolume
            ? PriceChartPriceHeight
            : PriceChartHeight;
        // The floor of 1 keeps the volume ratio from dividing by zero when every bucket has zero
        // volume.
        long maxVolume = Math.Max(1L, buckets.Max(bucket => bucket.Volume));

        // Scale high maps to y 0 and scale low maps to priceHeight, clamped to that band and
        // rounded to two decimals. Example: with scale 100 to 110 and priceHeight 80, a value of
        // 105 gives 0.5 × 80 = 40.
        double MapPrice(decimal value)
        {
            double raw = StableNumerics.ToDouble((scaleHigh - value) / scaleRange);
            return StableNumerics.Round(Math.Clamp(raw, 0d, 1d) * priceHeight, 2);
        }

        // A single bucket takes the full width; otherwise the width is split evenly. For example,
        // 100 buckets over a width of 380 give slots of 3.8.
        double slotWidth = buckets.Count <= 1
            ? PriceChartWidth
            : PriceChartWidth / buckets.Count;
        // The candle body is 62% of the slot, kept between 1.1 and 4.8. A 3.8 slot gives a 2.356
        // body.
        double candleWidth = Math.Clamp(slotWidth * 0.62, 1.1, 4.8);
        List<PriceChartCandleViewModel> candles = new(buckets.Count);
        List<PriceChartVolumeViewModel> volumes = new(buckets.Count);
        AvaloniaList<Point> closePoints = new();
        for (int index = 0; index < buckets.Count; index++)
        {
            MiniPriceChartBucket bucket = buckets[index];
            double centerX = StableNumerics.Round((index * slotWidth) + (slotWidth / 2d), 2);
            // The close point is added before the empty check, so points stay index-aligned with
            // buckets. BuildPriceChartCloseSegments needs equal counts and drops segments that
            // touch empty buckets.
            closePoints.Add(new Point(centerX, MapPrice(bucket.Close)));
            if (bucket.IsEmpty)
            {
                continue;
            }

            // The left edge is clamped at 0 so the first candle cannot start at a negative x.
            double left = StableNumerics.Round(Math.Max(0, centerX - candleWidth / 2d), 2);
            double openY = MapPrice(bucket.Open);
            double closeY = MapPrice(bucket.Close);
            double highY = MapPrice(bucket.High);
            double lowY = MapPrice(bucket.Low);
            double top = StableNumerics.Round(Math.Min(openY, closeY), 2);
            // A bucket whose open equals its close still draws a body 1.4 high.
            double height = StableNumerics.Round(Math.Max(1.4, Math.Abs(openY - closeY)), 2);
            // A close equal to the open counts as up and takes the up brush.
            string brush = bucket.Close >= bucket.Open
                ? _appearanceTheme.DotUpBrush
                : _appearanceTheme.DotDownBrush;
            // Height is proportional to the largest bucket volume, with a floor of 2.4. For
            // example, 500 out of a maximum of 2000 with a volume height of 20 gives 5. It is
            // computed for every non-empty bucket but used only when volume is shown.
            double volumeHeight = StableNumerics.Round(
                Math.Max(2.4, bucket.Volume / (double)maxVolume * PriceChartVolumeHeight),
                2);

            // Wick points are relative to the candle's top-left corner: x at the body centre, y
            // from the body top to the mapped high and to the mapped low.
            candles.Add(new PriceChartCandleViewModel(
                left,
                top,
                StableNumerics.Round(candleWidth, 2),
                height,
                new AvaloniaList<Point>
                {
                    new(StableNumerics.Round(candleWidth / 2d, 2), StableNumerics.Round(highY - top, 2)),
                    new(StableNumerics.Round(candleWidth / 2d, 2), StableNumerics.Round(lowY - top, 2))
                },
                brush,
                FormatPriceChartToolTip(bucket)));

            // Buckets with zero volume still get a candle but no volume bar.
            if (_priceChartShowVolume && bucket.Volume > 0L)
            {
                volumes.Add(new PriceChartVolumeViewModel(
                    left,
                    StableNumerics.Round(PriceChartHeight - volumeHeight, 2),
                    StableNumerics.Round(candleWidth, 2),
                    volumeHeight,
                    brush));
            }
        }

        ChartCandles = candles;
        ChartVolumes = volumes;
        ChartCloseLineSegments = BuildPriceChartCloseSegments(closePoints, buckets);
        ChartTimeLabels = BuildPriceChartTimeLabels(buckets);
        ChartGridLines = BuildPriceChartGridLines(scaleLow, scaleHigh, scaleRange, priceHeight);
        ChartHighText = FormatPrice(high);
        ChartLowText = FormatPrice(low);
        ChartLastText = FormatPrice(buckets[^1].Close);
        // The range spans the first and last buckets' timestamps in local time.
        ChartTimeRangeText = $"{buckets[0].TimestampUtc.ToLocalTime():HH:mm}-{buckets[^1].TimestampUtc.ToLocalTime():HH:mm}";
        ChartEmptyText = string.Empty;
        ClearPriceChartHover();
    }

    /// <summary>
    /// Downsamples by merging consecutive runs into one OHLCV bucket: open of the first, close of
    /// the last, highest high, lowest low, summed volume. Example: 250 buckets into 100 groups give
    /// index 0 the range 0 to floor(2.5) = 2 (size 2) and index 1 the range 2 to floor(5.0) = 5
    /// (size 3).
    /// </summary>
    private static IReadOnlyList<MiniPriceChartBucket> ProjectPriceBucketsForChart(IReadOnlyList<MiniPriceChartBucket> buckets)
    {
        if (buckets.Count <= PriceChartMaximumRenderedBuckets)
        {
            return buckets;
        }

        List<MiniPriceChartBucket> compacted = new(PriceChartMaximumRenderedBuckets);
        for (int index = 0; index < PriceChartMaximumRenderedBuckets; index++)
        {
            int start = (int)Math.Floor(index * buckets.Count / (double)PriceChartMaximumRenderedBuckets);
            int end = (int)Math.Floor((index + 1) * buckets.Count / (double)PriceChartMaximumRenderedBuckets);
            // The clamp ensures each group covers at least one bucket and never reads past the end
            // of the list.
            end = Math.Clamp(end, start + 1, buckets.Count);
            MiniPriceChartBucket first = buckets[start];
            MiniPriceChartBucket last = first;
            decimal high = first.High;
            decimal low = first.Low;
            long volume = 0L;
            for (int cursor = start; cursor < end; cursor++)
            {
                MiniPriceChartBucket bucket = buckets[cursor];
                if (bucket.High > high)
                {
                    high = bucket.High;
                }

                if (bucket.Low < low)
                {
                    low = bucket.Low;
                }

                volume += bucket.Volume;
                last = bucket;
            }

            int size = end - start;
            // A single-bucket group keeps its own interval label; a merged group shows its size,
            // such as "3 bars".
            string label = size == 1 ? first.IntervalLabel : $"{size} bars";
            // The timestamp comes from the group's first bucket and the provisional flag from its
            // last. The group counts as empty only when every member is empty.
            compacted.Add(new MiniPriceChartBucket(
                first.TimestampUtc,
                first.Open,
                high,
                low,
                last.Close,
                volume,
                label)
            {
                IsProvisional = last.IsProvisional,
                IsEmpty = buckets.Skip(start).Take(end - start).All(b => b.IsEmpty)
            });
        }

        return compacted;
    }

    /// <summary>
    /// Places up to 8 HH:mm labels at hour-step marks between the first and last local timestamps,
    /// each at the slot centre of the nearest bucket. Example: 09:40 to 15:10 spans 5.5 h, so the
    /// step is 2 and the labels fall at 10:00, 12:00 and 14:00. 16:00 passes the end and stops the
    /// loop.
    /// </summary>
    private static IReadOnlyList<PriceChartAxisLabelViewModel> BuildPriceChartTimeLabels(IReadOnlyList<MiniPriceChartBucket> buckets)
    {
        if (buckets.Count == 0)
        {
            return Array.Empty<PriceChartAxisLabelViewModel>();
        }

        if (buckets.Count == 1)
        {
            double singleX = StableNumerics.Round(191, 2);
            return new[]
            {
                new PriceChartAxisLabelViewModel(
                    singleX,
                    buckets[0].TimestampUtc.ToLocalTime().ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture))
            };
        }

        DateTimeOffset rangeStart = buckets[0].TimestampUtc.ToLocalTime();
        DateTimeOffset rangeEnd = buckets[^1].TimestampUtc.ToLocalTime();
        int hourStep = ResolvePriceChartLabelHourStep(rangeEnd - rangeStart);
        DateTimeOffset cursor = RoundUpToHourStep(rangeStart, hourStep);
        List<PriceChartAxisLabelViewModel> labels = new();
        while (cursor <= rangeEnd && labels.Count < 8)
        {
            DateTimeOffset markerTime = cursor;
            int index = ResolveClosestBucketIndex(buckets, markerTime);
            // This uses the same slot-centre formula as the candles in RenderPriceChartPanel.
            double x = index * (PriceChartWidth / buckets.Count) + (PriceChartWidth / buckets.Count / 2d);
            string text = markerTime.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            // A label text already present is not added again.
            if (labels.All(label => !label.Text.Equals(text, StringComparison.Ordinal)))
            {
                labels.Add(new PriceChartAxisLabelViewModel(
                    StableNumerics.Round(Math.Clamp(x - 17, 0, PriceChartWidth - 34), 2),
                    text));
            }

            cursor = cursor.AddHours(hourStep);
        }

        // When no mark falls inside the range, a single label with the start time goes over the
        // first slot.
        if (labels.Count == 0)
        {
            double singleX = PriceChartWidth / buckets.Count / 2d;
            labels.Add(new PriceChartAxisLabelViewModel(
                StableNumerics.Round(Math.Clamp(singleX - 17, 0, PriceChartWidth - 34), 2),
                rangeStart.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture)));
        }

        return labels;
    }

    /// <summary>
    /// Draws grid lines at a rounded step near a third of the scale range. The first level is the
    /// smallest step multiple at or above the scale low. Levels on either bound, and lines within 3
    /// of the top or bottom edge, are skipped, with at most 6 lines. Example: scale 100 to 110
    /// gives a raw step of 3.33 and a rounded step of 5. Only 105 is drawn; 100 and 110 sit on the
    /// bounds.
    /// </summary>
    private IReadOnlyList<PriceChartGridLineViewModel> BuildPriceChartGridLines(
        decimal scaleLow,
        decimal scaleHigh,
        decimal scaleRange,
        double priceHeight)
    {
        if (scaleRange <= 0m)
        {
            return Array.Empty<PriceChartGridLineViewModel>();
        }

        decimal rawStep = scaleRange / 3m;
        decimal step = ResolveNicePriceStep(rawStep);
        if (step <= 0m)
        {
            return Array.Empty<PriceChartGridLineViewModel>();
        }

        decimal firstLevel = DecimalCeiling(scaleLow / step) * step;
        List<PriceChartGridLineViewModel> lines = new();
        for (decimal level = firstLevel; level <= scaleHigh && lines.Count < 6; level += step)
        {
            if (level <= scaleLow || level >= scaleHigh)
            {
                continue;
            }

            double raw = StableNumerics.ToDouble((scaleHigh - level) / scaleRange);
            double y = StableNumerics.Round(Math.Clamp(raw, 0d, 1d) * priceHeight, 2);
            if (y < 3d || y > (priceHeight - 3d))
            {
                continue;
            }

            lines.Add(new PriceChartGridLineViewModel(
                y,
                StableNumerics.Round(Math.Clamp(y - 8d, 0d, priceHeight - 10d), 2),
                FormatPrice(level)));
        }

        return lines;
    }

    /// <summary>
    /// Rounds the raw step up to 1, 2, 2.5 or 5 times a power of ten. A normalized value above 5
    /// uses ExtremeSignalPulseSteps times the magnitude. Example: 0.37 has magnitude 0.1,
    /// normalized 3.7, which gives 5 and a step of 0.5.
    /// </summary>
    private static decimal ResolveNicePriceStep(decimal rawStep)
    {
        if (rawStep <= 0m)
        {
            return 0m;
        }

        double log10 = Math.Floor(Math.Log10(StableNumerics.ToDouble(rawStep)));
        decimal magnitude = StableNumerics.ToDecimal(Math.Pow(10d, log10));
        decimal normalized = rawStep / magnitude;
        decimal niceNormalized = normalized <= 1m
            ? 1m
            : normalized <= 2m
                ? 2m
                : normalized <= 2.5m
                    ? 2.5m
                    : normalized <= 5m
                        ? 5m
                        : ExtremeSignalPulseSteps;
        return niceNormalized * magnitude;
    }

    private static decimal DecimalCeiling(decimal value)
    {
        return Math.Ceiling(value);
    }

    /// <summary>
    /// A span of up to 2 hours labels every hour, up to 12 hours every 2 hours, and anything longer
    /// every 4 hours.
    /// </summary>
    private static int ResolvePriceChartLabelHourStep(TimeSpan span)
    {
        if (span.TotalHours <= 2)
        {
            return 1;
        }

        if (span.TotalHours <= 12)
        {
            return 2;
        }

        return 4;
    }

    /// <summary>
    /// Rounds up to the next multiple of hourStep counted from that day's local midnight in the
    /// same offset; an exact multiple stays unchanged. Examples: 09:40 with step 2 gives 10:00, and
    /// 23:30 with step 4 gives 24, the next midnight.
    /// </summary>
    private static DateTimeOffset RoundUpToHourStep(DateTimeOffset value, int hourStep)
    {
        DateTimeOffset midnight = new(value.Year, value.Month, value.Day, 0, 0, 0, value.Offset);
        double elapsedHours = (value - midnight).TotalHours;
        int bucketHour = (int)Math.Ceiling(elapsedHours / hourStep) * hourStep;
        return midnight.AddHours(bucketHour);
    }

    /// <summary>
    /// A linear scan where only a strictly smaller distance replaces the best, so ties keep the
    /// earlier index. An empty list returns 0.
    /// </summary>
    private static int ResolveClosestBucketIndex(IReadOnlyList<MiniPriceChartBucket> buckets, DateTimeOffset targetLocal)
    {
        int best = 0;
        TimeSpan bestDistance = TimeSpan.MaxValue;
        for (int index = 0; index < buckets.Count; index++)
        {
            TimeSpan distance = (buckets[index].TimestampUtc.ToLocalTime() - targetLocal).Duration();
            if (distance >= bestDistance)
            {
                continue;
            }

            bestDistance = distance;
            best = index;
        }

        return best;
    }

    /// <summary>
    /// Any value not listed maps to 5 minutes.
    /// </summary>
    private static TimeSpan ResolveChartBarInterval(QuoteChartBarInterval interval) => interval switch
    {
        QuoteChartBarInterval.FiveSeconds => TimeSpan.FromSeconds(5),
        QuoteChartBarInterval.OneMinute => TimeSpan.FromMinutes(1),
        QuoteChartBarInterval.FifteenMinutes => TimeSpan.FromMinutes(15),
        QuoteChartBarInterval.OneHour => TimeSpan.FromHours(1),
        _ => TimeSpan.FromMinutes(5)
    };

    /// <summary>
    /// Picks hours, then minutes, then seconds. 1.5 h gives "1.5 h", 90 s gives "1.5 min" and 5 s
    /// gives "5 sec". The decimal separator follows the current culture.
    /// </summary>
    private static string FormatNativeChartInterval(TimeSpan interval)
    {
        if (interval.TotalHours >= 1d)
        {
            return $"{interval.TotalHours:0.#} h";
        }

        return interval.TotalMinutes >= 1d
            ? $"{interval.TotalMinutes:0.#} min"
            : $"{interval.TotalSeconds:0} sec";
    }

    /// <summary>
    /// Each pair of consecutive close points becomes a segment, coloured positive when the close
    /// rose or held and negative otherwise. A pair touching an empty bucket leaves a gap. Fewer
    /// than two points, or mismatched counts, yield no segments.
    /// </summary>
    private IReadOnlyList<PriceChartLineSegmentViewModel> BuildPriceChartCloseSegments(
        IReadOnlyList<Point> points,
        IReadOnlyList<MiniPriceChartBucket> buckets)
    {
        if (points.Count < 2 || points.Count != buckets.Count)
        {
            return Array.Empty<PriceChartLineSegmentViewModel>();
        }

        List<PriceChartLineSegmentViewModel> segments = new(points.Count - 1);
        for (int index = 1; index < points.Count; index++)
        {
            if (buckets[index].IsEmpty || buckets[index - 1].IsEmpty)
            {
                continue;
            }

            bool risen = buckets[index].Close >= buckets[index - 1].Close;
            segments.Add(new PriceChartLineSegmentViewModel(
                new AvaloniaList<Point> { points[index - 1], points[index] },
                risen
                    ? _appearanceTheme.PositiveBrush
                    : _appearanceTheme.NegativeBrush));
        }

        return segments;
    }

    /// <summary>
    /// The cleared state means a null signature and all four trend collections empty. When that
    /// already holds, the collections are not replaced again.
    /// </summary>
    private void ClearTrendPanelDataIfNeeded()
    {
        TrendRenderSignature? previous = _lastTrendRenderSignature;
        bool alreadyCleared = previous is null
            && TrendPoints.Count == 0
            && TrendBars.Count == 0
            && TrendPolylinePoints.Count == 0
            && TrendPolylineSegments.Count == 0;
        if (alreadyCleared)
        {
            return;
        }

        ClearTrendPanelData(resetSignature: true);
    }

    /// <summary>
    /// Passing resetSignature false empties the trend visuals but keeps _lastTrendRenderSignature.
    /// </summary>
    private void ClearTrendPanelData(bool resetSignature = true)
    {
        if (resetSignature)
        {
            _lastTrendRenderSignature = null;
        }

        TrendBars = Array.Empty<TrendBarViewModel>();
        TrendPoints = Array.Empty<RelativeStrengthPoint>();
        TrendPolylinePoints = new AvaloniaList<Point>();
        TrendPolylineSegments = Array.Empty<TrendLineSegmentViewModel>();
        TrendZeroTop = 66.5;
    }

    /// <summary>
    /// The check mirrors every value ClearPriceChartPanelData writes, including the "-"
    /// placeholders and the empty range text. Any mismatch triggers a full clear.
    /// </summary>
    private void ClearPriceChartPanelDataIfNeeded()
    {
        PriceChartRenderSignature? previous = _lastPriceChartRenderSignature;
        bool alreadyCleared = previous is null
            && ChartBars.Count == 0
            && ChartBuckets.Count == 0
            && _priceChartBuckets.Count == 0
            && ChartCandles.Count == 0
            && ChartVolumes.Count == 0
            && ChartCloseLineSegments.Count == 0
            && ChartTimeLabels.Count == 0
            && ChartGridLines.Count == 0
            && ChartHighText == "-"
            && ChartLowText == "-"
            && ChartLastText == "-"
            && ChartTimeRangeText.Length == 0;
        if (alreadyCleared)
        {
            return;
        }

        ClearPriceChartPanelData(resetSignature: true);
    }

    /// <summary>
    /// This also empties _priceChartBuckets, so a later RenderPriceChartPanel takes its empty path.
    /// </summary>
    private void ClearPriceChartPanelData(bool resetSignature = true)
    {
        if (resetSignature)
        {
            _lastPriceChartRenderSignature = null;
        }

        _priceChartBuckets = Array.Empty<MiniPriceChartBucket>();
        ChartBars = Array.Empty<RealtimeBarSnapshot>();
        ChartBuckets = Array.Empty<MiniPriceChartBucket>();
        PriceTrendChannels = Array.Empty<MiniPriceTrendChannel>();
        ChartCandles = Array.Empty<PriceChartCandleViewModel>();
        ChartVolumes = Array.Empty<PriceChartVolumeViewModel>();
        ChartCloseLineSegments = Array.Empty<PriceChartLineSegmentViewModel>();
        ChartTimeLabels = Array.Empty<PriceChartAxisLabelViewModel>();
        ChartGridLines = Array.Empty<PriceChartGridLineViewModel>();
        ChartHighText = "-";
        ChartLowText = "-";
        ChartLastText = "-";
        ChartTimeRangeText = string.Empty;
        ClearPriceChartHover();
    }

    /// <summary>
    /// Both IfNeeded clear methods require a null signature as part of their cleared-state check.
    /// </summary>
    private void InvalidateOptionalPanelRenderCaches()
    {
        _lastTapeRowsSignature = null;
        _lastTrendRenderSignature = null;
        _lastPriceChartRenderSignature = null;
    }

    /// <summary>
    /// Builds a four-line tooltip: local time and interval label, then open and high, low and
    /// close, and finally volume.
    /// </summary>
    private string FormatPriceChartToolTip(MiniPriceChartBucket bucket)
    {
        DateTimeOffset localTime = bucket.TimestampUtc.ToLocalTime();
        return $"{localTime:HH:mm}  {bucket.IntervalLabel}{Environment.NewLine}" +
               $"O {FormatPrice(bucket.Open)}  H {FormatPrice(bucket.High)}{Environment.NewLine}" +
               $"L {FormatPrice(bucket.Low)}  C {FormatPrice(bucket.Close)}{Environment.NewLine}" +
               $"V {FormatWholeNumber(bucket.Volume)}";
    }

    /// <summary>
    /// A null value gives "Unavailable" and an exact zero gives "Neutral".
    /// </summary>
    private static string ResolveTrendDirectionText(decimal? value) => value switch
    {
        > 0m => "Leading",
        < 0m => "Lagging",
        not null => "Neutral",
        _ => "Unavailable"
    };

    private string ResolveTrendBrush(decimal? value) => value switch
    {
        > 0m => _appearanceTheme.PositiveBrush,
        < 0m => _appearanceTheme.NegativeBrush,
        _ => _appearanceTheme.TextMutedBrush
    };

    private static string FormatSignedTrendValue(decimal? value)
    {
        // The three format sections prefix "+" to positives and "-" to negatives and print exactly
        // "0" for zero, with up to four decimals. A null value gives an em dash.
        return value?.ToString("+0.####;-0.####;0", DeskNumberFormat) ?? "—";
    }

    private static string FormatTrendPointToolTip(RelativeStrengthPoint point)
    {
        DateTimeOffset localTime = point.MarketTimestamp.ToLocalTime();
        return $"{localTime:HH:mm}  Δ {FormatSignedTrendValue(point.Delta)}{Environment.NewLine}" +
               $"Source {point.SourceBase100.ToString("0.####", DeskNumberFormat)}{Environment.NewLine}" +
               $"Benchmark {point.BenchmarkBase100.ToString("0.####", DeskNumberFormat)}";
    }

    /// <summary>
    /// Fills rows in tape order up to the smaller of the tape and row counts and returns that
    /// count; later rows are left untouched. A non-positive price shows "-".
    /// </summary>
    private int UpdateTradeRows(InstrumentRuntimeState state, DeskPriceFormat precision)
    {
        int count = Math.Min(state.Tape.Count, TapeRows.Count);
        for (int i = 0; i < count; i++)
        {
            TradePrint trade = state.Tape[i];
            TapePrintRowViewModel row = TapeRows[i];
            row.Update(
                trade.TimestampUtc.ToLocalTime().ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                precision.Format(trade.Price > 0m ? trade.Price : null, "-"),
                FormatWholeNumber(trade.Size));
        }

        return count;
    }

    /// <summary>
    /// Bars with no positive volume are skipped. Rows fill in bar order until every row is used,
    /// and the number filled is returned.
    /// </summary>
    private int UpdateFiveSecondBarRows(InstrumentRuntimeState state, DeskPriceFormat precision)
    {
        int rowCount = 0;
        foreach (RealtimeBarSnapshot bar in state.Bars)
        {
            if (bar.Volume <= 0)
            {
                continue;
            }

            TapePrintRowViewModel row = TapeRows[rowCount++];
            row.Update(
                bar.TimestampUtc.ToLocalTime().ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                precision.Format(bar.Close > 0m ? bar.Close : null, "-"),
                FormatWholeNumber(bar.Volume));

            if (rowCount == TapeRows.Count)
            {
                break;
            }
        }

        return rowCount;
    }

    private static System.Globalization.NumberFormatInfo CreateDeskNumberFormat()
    {
        // InvariantCulture's NumberFormat is read-only, so separators can only be changed on a
        // clone.
        var format = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone();
        format.NumberGroupSeparator = " ";
        format.NumberDecimalSeparator = ".";
        return format;
    }

    /// <summary>
    /// Resets every dot to the base brush, then marks the dot at lowIndex with the reference brush.
    /// With a last price, it puts '|' at referenceIndex in the strip text. It then colours the span
    /// from ResolveColoredRange up or down, depending on which index is larger.
    /// </summary>
    private void UpdateRangeDots(InstrumentRuntimeState state)
    {
        foreach (RangeDotViewModel dot in RangeDots)
        {
            dot.Brush = _appearanceTheme.DotBaseBrush;
        }

        decimal? low = ResolveRangeValue(state, useHigh: false);
        decimal? high = ResolveRangeValue(state, useHigh: true);
        decimal? last = ResolveCurrentSessionLast(state);
        decimal reference = state.Quote?.PreviousClose ?? 0m;
        // A missing, flat or inverted range, or a previous close that is not positive, clears the
        // strip and leaves every dot at the base brush.
        if (low is null || high is null || high <= low || reference <= 0m)
        {
            RangeStripText = string.Empty;
            return;
        }

        (int lowIndex, int referenceIndex) = WorkspaceRangeRail.ResolvePosition(
            low.Value,
            high.Value,
            last ?? reference,
            reference);
        RangeDots[lowIndex].Brush = _appearanceTheme.DotReferenceBrush;

        // Without a last price, only the lowIndex dot is marked and the strip text stays empty.
        if (last is null)
        {
            RangeStripText = string.Empty;
            return;
        }

        // The strip has one '.' per dot with '|' at referenceIndex. For example, 7 dots with index
        // 4 give "....|..".
        char[] reel = new string('.', RangeDots.Count).ToCharArray();
        reel[referenceIndex] = '|';
        RangeStripText = new string(reel);

        // When both indices match, no span is coloured.
        if (referenceIndex == lowIndex)
        {
            return;
        }

        string brush = referenceIndex > lowIndex
            ? _appearanceTheme.DotUpBrush
            : _appearanceTheme.DotDownBrush;
        (int first, int second) filledRange = WorkspaceRangeRail.ResolveColoredRange(referenceIndex, lowIndex);
        for (int index = filledRange.first; index <= filledRange.second; index++)
        {
            RangeDots[index].Brush = brush;
        }
    }

    /// <summary>
    /// With an error code, label "Quote" and code 42 give "Quote error (42)"; without a code, just
    /// "Quote error".
    /// </summary>
    private static string FormatFeedError(InstrumentFeedStatus status, string label)
    {
        return status.ErrorCode is { } code
            ? $"{label} error ({code})"
            : $"{label} error";
    }
}
