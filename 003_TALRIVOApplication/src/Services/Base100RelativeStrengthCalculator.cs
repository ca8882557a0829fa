/*
 * Turns raw realtime bar snapshots into one-minute bars per instrument in a market time zone. It
 * then rescales those bars so that the anchor minute's average price equals 100, and compares a
 * source series with a benchmark series minute by minute. BuildOneMinuteBars produces the bars
 * that ComputeBase100SeriesFromMinuteBars reads, and the relative-strength methods call that
 * method once for each side. The snapshot overloads only build bars first, using the anchor's time
 * zone. Minute grouping, anchor lookup and source-to-benchmark matching all use market-local
 * timestamps, while output ordering uses UTC.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed class Base100RelativeStrengthCalculator
{
    /// <summary>
    /// Bars are bucketed by trimmed, upper-cased instrument key and market-local calendar minute,
    /// and bars with blank keys are dropped. A bucket is kept only if some bar in it falls on
    /// second 55 of market time. For example, AAPL bars at 09:30:05, 09:30:30 and 09:30:55 with
    /// closes 10, 11 and 12 give one bar stamped 09:30:55. It has the open of the 09:30:05 bar,
    /// close 12, AveragePrice 11 (the mean of closes, rounded to six decimals) and SourceBarCount
    /// 3.
    /// </summary>
    public IReadOnlyList<Base100OneMinuteBar> BuildOneMinuteBars(
        IEnumerable<RealtimeBarSnapshot> bars,
        string? timeZoneId = null)
    {
        var timeZone = WorkspaceTimeZone.Resolve(timeZoneId);
        return bars
            .Where(bar => !string.IsNullOrWhiteSpace(bar.InstrumentKey))
            .Select(bar => new TimedRealtimeBar(
                bar,
                TimeZoneInfo.ConvertTime(bar.TimestampUtc, timeZone)))
            .GroupBy(timed => new
            {
                Key = timed.Bar.InstrumentKey.Trim().ToUpperInvariant(),
                timed.MarketTimestamp.Year,
                timed.MarketTimestamp.Month,
                timed.MarketTimestamp.Day,
                timed.MarketTimestamp.Hour,
                timed.MarketTimestamp.Minute
            })
            .Select(group =>
            {
                // Ordering by UTC inside the bucket is what makes first and last supply the open
                // and the close.
                var grouped = group.OrderBy(timed => timed.Bar.TimestampUtc).ToArray();
                if (!grouped.Any(timed => timed.MarketTimestamp.Second == 55))
                    return null;

                var first = grouped[0];
                var last = grouped[^1];
                // The canonical stamp keeps the earliest bar's local offset, so ToUniversalTime
                // below yields the matching UTC instant.
                var canonicalMarketTimestamp = CreateCanonicalMinuteTimestamp(first.MarketTimestamp);
                return new Base100OneMinuteBar
                {
                    InstrumentKey = group.Key.Key,
                    TimestampUtc = canonicalMarketTimestamp.ToUniversalTime(),
                    MarketTimestamp = canonicalMarketTimestamp,
                    Open = first.Bar.Open,
                    High = grouped.Max(timed => timed.Bar.High),
                    Low = grouped.Min(timed => timed.Bar.Low),
                    Close = last.Bar.Close,
                    AveragePrice = Math.Round(grouped.Average(timed => timed.Bar.Close), 6, MidpointRounding.AwayFromZero),
                    Volume = grouped.Sum(timed => timed.Bar.Volume),
                    TradeCount = grouped.Sum(timed => timed.Bar.TradeCount),
                    SourceBarCount = grouped.Length
                };
            })
            .Where(bar => bar != null)
            .Select(bar => bar!)
            .OrderBy(bar => bar.TimestampUtc)
            .ToArray();
    }

    public Base100Series ComputeBase100Series(
        IEnumerable<RealtimeBarSnapshot> bars,
        Base100Anchor anchor)
    {
        return ComputeBase100SeriesFromMinuteBars(BuildOneMinuteBars(bars, anchor.TimeZoneId), anchor);
    }

    /// <summary>
    /// The anchor is the earliest bar whose market hour and minute equal the anchor time,
    /// restricted to marketDate when one is given; without marketDate, input spanning several days
    /// anchors on the first day. The instrument key comes from the earliest bar. A missing anchor,
    /// or one with a non-positive average price, returns the ordered bars with a message and no
    /// points.
    /// </summary>
    public Base100Series ComputeBase100SeriesFromMinuteBars(
        IEnumerable<Base100OneMinuteBar> minuteBars,
        Base100Anchor anchor,
        DateOnly? marketDate = null)
    {
        var ordered = minuteBars.OrderBy(bar => bar.TimestampUtc).ToArray();
        var instrumentKey = ordered.FirstOrDefault()?.InstrumentKey ?? string.Empty;
        var anchorBar = ordered.FirstOrDefault(bar => MatchesAnchor(bar, anchor)
            && (marketDate is null || DateOnly.FromDateTime(bar.MarketTimestamp.DateTime) == marketDate));
        if (anchorBar == null)
        {
            return new Base100Series
            {
                InstrumentKey = instrumentKey,
                Anchor = anchor,
                MinuteBars = ordered,
                MissingAnchorMessage = CreateMissingAnchorMessage(instrumentKey, anchor)
            };
        }

        if (anchorBar.AveragePrice <= 0m)
        {
            return new Base100Series
            {
                InstrumentKey = instrumentKey,
                Anchor = anchor,
                AnchorBar = anchorBar,
                MinuteBars = ordered,
                MissingAnchorMessage = $"Anchor {anchor.Id} for {instrumentKey} has a non-positive average price."
            };
        }

        // Points start at the anchor minute and skip bars with a non-positive average price. With
        // an anchor average of 50 and a later average of 51.23, Value is 51.23 * 100 / 50 =
        // 102.46, rounded to four decimals.
        var points = ordered
            .Where(bar => bar.TimestampUtc >= anchorBar.TimestampUtc && bar.AveragePrice > 0m)
            .Select(bar => new Base100SeriesPoint
            {
                InstrumentKey = bar.InstrumentKey,
                AnchorId = anchor.Id,
                TimestampUtc = bar.TimestampUtc,
                MarketTimestamp = bar.MarketTimestamp,
                AveragePrice = bar.AveragePrice,
                Value = Round(bar.AveragePrice * 100m / anchorBar.AveragePrice)
            })
            .ToArray();

        return new Base100Series
        {
            InstrumentKey = instrumentKey,
            Anchor = anchor,
            AnchorBar = anchorBar,
            MinuteBars = ordered,
            Points = points
        };
    }

    public RelativeStrengthSeries ComputeRelativeStrength(
        IEnumerable<RealtimeBarSnapshot> sourceBars,
        IEnumerable<RealtimeBarSnapshot> benchmarkBars,
        Base100Anchor anchor)
    {
        return ComputeRelativeStrengthFromMinuteBars(
            BuildOneMinuteBars(sourceBars, anchor.TimeZoneId),
            BuildOneMinuteBars(benchmarkBars, anchor.TimeZoneId),
            anchor);
    }

    /// <summary>
    /// Both sides are anchored independently with the same anchor and date. If either side has no
    /// anchor, the result carries only the non-blank missing-anchor messages joined by spaces.
    /// </summary>
    public RelativeStrengthSeries ComputeRelativeStrengthFromMinuteBars(
        IEnumerable<Base100OneMinuteBar> sourceMinuteBars,
        IEnumerable<Base100OneMinuteBar> benchmarkMinuteBars,
        Base100Anchor anchor,
        DateOnly? marketDate = null)
    {
        var source = ComputeBase100SeriesFromMinuteBars(sourceMinuteBars, anchor, marketDate);
        var benchmark = ComputeBase100SeriesFromMinuteBars(benchmarkMinuteBars, anchor, marketDate);
        var sourceKey = source.InstrumentKey;
        var benchmarkKey = benchmark.InstrumentKey;

        if (!source.AnchorFound || !benchmark.AnchorFound)
        {
            return new RelativeStrengthSeries
            {
                Anchor = anchor,
                SourceInstrumentKey = sourceKey,
                BenchmarkInstrumentKey = benchmarkKey,
                SourceSeries = source,
                BenchmarkSeries = benchmark,
                MissingDataMessage = string.Join(
                    " ",
                    new[] { source.MissingAnchorMessage, benchmark.MissingAnchorMessage }
                        .Where(message => !string.IsNullOrWhiteSpace(message)))
            };
        }

        // Benchmark points are keyed by market-local timestamp, so source minutes without a
        // benchmark minute are skipped. ToDictionary throws if two benchmark points share a market
        // timestamp.
        var benchmarkByMarketTimestamp = benchmark.Points.ToDictionary(
            point => point.MarketTimestamp,
            point => point);
        var points = new List<RelativeStrengthPoint>();
        // minDelta holds the running maximum delta and maxDelta the running minimum. A point is
        // flagged high when it equals or exceeds every earlier delta, and low when it equals or
        // undercuts every earlier one, so the first point is both. For example, deltas 1.2, 0.8
        // and 1.2 are flagged high and low, then low, then high.
        decimal? minDelta = null;
        decimal? maxDelta = null;

        foreach (var sourcePoint in source.Points.OrderBy(point => point.TimestampUtc))
        {
            if (!benchmarkByMarketTimestamp.TryGetValue(sourcePoint.MarketTimestamp, out var benchmarkPoint))
                continue;

            // Delta is the source Base100 value minus the benchmark value: 102.46 against 101.1
            // gives 1.36.
            var delta = Round(sourcePoint.Value - benchmarkPoint.Value);
            var isHigh = minDelta == null || delta >= minDelta.Value;
            var isLow = maxDelta == null || delta <= maxDelta.Value;
            minDelta = minDelta == null ? delta : Math.Max(minDelta.Value, delta);
            maxDelta = maxDelta == null ? delta : Math.Min(maxDelta.Value, delta);

            points.Add(new RelativeStrengthPoint
            {
                SourceInstrumentKey = sourcePoint.InstrumentKey,
                BenchmarkInstrumentKey = benchmarkPoint.InstrumentKey,
                AnchorId = anchor.Id,
                TimestampUtc = sourcePoint.TimestampUtc,
                MarketTimestamp = sourcePoint.MarketTimestamp,
                SourceBase100 = sourcePoint.Value,
                BenchmarkBase100 = benchmarkPoint.Value,
                Delta = delta,
                IsDeltaHigh = isHigh,
                IsDeltaLow = isLow
            });
        }

        return new RelativeStrengthSeries
        {
            Anchor = anchor,
            SourceInstrumentKey = sourceKey,
            BenchmarkInstrumentKey = benchmarkKey,
            SourceSeries = source,
            BenchmarkSeries = benchmark,
            Points = points
        };
    }

    /// <summary>
    /// Only hour and minute are compared, so an anchor at 09:30:00 matches the bar stamped
    /// 09:30:55.
    /// </summary>
    private static bool MatchesAnchor(Base100OneMinuteBar bar, Base100Anchor anchor)
    {
        var marketTime = TimeOnly.FromDateTime(bar.MarketTimestamp.DateTime);
        return marketTime.Hour == anchor.LocalTime.Hour &&
               marketTime.Minute == anchor.LocalTime.Minute;
    }

    private static DateTimeOffset CreateCanonicalMinuteTimestamp(DateTimeOffset marketTimestamp)
    {
        return new DateTimeOffset(
            new DateTime(
                marketTimestamp.Year,
                marketTimestamp.Month,
                marketTimestamp.Day,
                marketTimestamp.Hour,
                marketTimestamp.Minute,
                55,
                DateTimeKind.Unspecified),
            marketTimestamp.Offset);
    }

    /// <summary>
    /// A blank key falls back to the word "instrument" in the message.
    /// </summary>
    private static string CreateMissingAnchorMessage(string instrumentKey, Base100Anchor anchor)
    {
        var key = string.IsNullOrWhiteSpace(instrumentKey) ? "instrument" : instrumentKey;
        return $"Missing Base100 anchor {anchor.Id} at {anchor.LocalTime:HH:mm:ss} {anchor.TimeZoneId} for {key}.";
    }

    /// <summary>
    /// Rounds to four decimals with midpoints away from zero, so 1.23455 becomes 1.2346.
    /// </summary>
    private static decimal Round(decimal value) => Math.Round(value, 4, MidpointRounding.AwayFromZero);

    private sealed record TimedRealtimeBar(RealtimeBarSnapshot Bar, DateTimeOffset MarketTimestamp);
}
