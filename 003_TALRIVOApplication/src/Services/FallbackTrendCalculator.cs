/*
 * Computes fallback relative-strength readings for an instrument, optionally against a benchmark,
 * from today's quotes or intraday bars, labelled as not an anchored Base100 signal. Compute first
 * tries daily returns from fresh quotes, each quote's move from its previous close with the
 * benchmark's move subtracted. Otherwise it aligns the two bar series by timestamp and measures
 * moves over the most recent bars, and with a benchmark it also builds a point series from bars
 * stamped at second 55. ComputeInstantFromOrderedBars gives only the short-term figure, using a
 * merge walk over newest-first bars. Every result carries the earliest time its inputs pass their
 * freshness limits, and the session is the current calendar day in the resolved zone.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class FallbackTrendCalculator
{
    private static readonly TimeZoneInfo Zone =
        WorkspaceTimeZone.Resolve("Europe/Paris");
    /// <summary>
    /// Quote-based and short-term readings expire 30 seconds after their newest input, and
    /// bar-based main readings expire two minutes after theirs.
    /// </summary>
    public static readonly TimeSpan MaximumQuoteAge = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan MaximumMinuteAge = TimeSpan.FromMinutes(2);

    public sealed record Result(
        decimal? Instant,
        decimal? Main,
        IReadOnlyList<RelativeStrengthPoint> Points,
        string Status)
    {
        /// <summary>
        /// Earliest instant after which the figures count as stale; null when no figure was
        /// produced.
        /// </summary>
        public DateTimeOffset? ExpiresAfterUtc { get; init; }
    }

    public static Result Compute(
        InstrumentRuntimeState source,
        InstrumentRuntimeState? benchmark,
        DateTimeOffset now,
        bool requiresBenchmark,
        bool orderedUniqueBars = false)
    {
        if (requiresBenchmark && benchmark is null)
        {
            return new Result(
                null,
                null,
                [],
                "Fallback unavailable: benchmark missing.");
        }

        var sourceQuote = ValidQuote(source, now);
        var benchmarkQuote = benchmark is null ? null : ValidQuote(benchmark, now);
        // Without a benchmark, one fresh quote with a positive previous close is enough, and the
        // same daily move is returned as both figures, e.g. last 102 against previous close 100
        // gives 2.0000.
        if (benchmark is null
            && sourceQuote?.PreviousClose is > 0m)
        {
            var value = Move(
                sourceQuote.Last,
                sourceQuote.PreviousClose.Value);
            return new Result(
                value,
                value,
                [],
                "Fallback daily returns from fresh quotes; not an anchored Base100 signal.")
            {
                ExpiresAfterUtc = QuoteFreshness.LastAt(sourceQuote)!.Value
                    + MaximumQuoteAge
            };
        }
        // Without a benchmark only the newest 18 bars are kept, which is the most that
        // Observed(18, ...) reads.
        var sourceBars = SessionBars(
            source.Bars,
            now,
            orderedUniqueBars,
            benchmark is null ? 18 : null);
        var benchmarkBars = benchmark is null
            ? []
            : SessionBars(
                benchmark.Bars,
                now,
                orderedUniqueBars);
        // ToDictionary throws on a repeated key, so the benchmark bars must hold one bar per
        // timestamp; the unordered path of SessionBars guarantees this by grouping.
        var benchmarkByTime = benchmarkBars.ToDictionary(
            bar => bar.TimestampUtc);
        // Ascending source bars that have a benchmark bar at the same timestamp, or all source
        // bars when there is no benchmark.
        var common = sourceBars
            .Where(bar => benchmark is null
                || benchmarkByTime.ContainsKey(bar.TimestampUtc))
            .ToArray();
        // Reaching here with no benchmark means the source quote did not qualify, so instant is
        // non-null only when both quotes are fresh with positive previous closes.
        var instant = sourceQuote?.PreviousClose is > 0m
            && (benchmark is null || benchmarkQuote?.PreviousClose is > 0m)
            ? Move(
                sourceQuote.Last,
                sourceQuote.PreviousClose.Value)
                - (benchmark is null
                    ? 0m
                    : Move(
                        benchmarkQuote!.Last,
                        benchmarkQuote.PreviousClose!.Value))
            : (decimal?)null;
        var minuteBars = common
            .Where(bar => bar.TimestampUtc.Second == 55)
            .ToArray();
        var points = new List<RelativeStrengthPoint>();
        if (minuteBars.Length >= 2 && benchmark is not null)
        {
            // With quotes, the points share the previous-close reference; otherwise the first
            // minute bar is the base, so the first point's delta is 0.
            var sourceBase = instant is null
                ? minuteBars[0].Close
                : sourceQuote!.PreviousClose!.Value;
            var benchmarkBase = instant is null
                ? benchmarkByTime[minuteBars[0].TimestampUtc].Close
                : benchmarkQuote!.PreviousClose!.Value;
            decimal? low = null;
            decimal? high = null;
            foreach (var bar in minuteBars)
            {
                var sourceMove = Move(bar.Close, sourceBase);
                var benchmarkMove = Move(
                    benchmarkByTime[bar.TimestampUtc].Close,
                    benchmarkBase);
                var delta = Round(sourceMove - benchmarkMove);
                // The high and low flags compare with the extremes of earlier points, ties
                // included, so the first point is both, and deltas 0.5, 0.5, 0.2 give highs true,
                // true, false and lows true, true, true.
                points.Add(new RelativeStrengthPoint
                {
                    SourceInstrumentKey = source.Instrument.StableKey,
                    BenchmarkInstrumentKey = benchmark.Instrument.StableKey,
                    AnchorId = "fallback",
                    TimestampUtc = bar.TimestampUtc,
                    MarketTimestamp = TimeZoneInfo.ConvertTime(
                        bar.TimestampUtc,
                        Zone),
                    SourceBase100 = 100m + sourceMove,
                    BenchmarkBase100 = 100m + benchmarkMove,
                    Delta = delta,
                    IsDeltaHigh = high is null || delta >= high,
                    IsDeltaLow = low is null || delta <= low
                });
                high = high is null ? delta : Math.Max(high.Value, delta);
                low = low is null ? delta : Math.Min(low.Value, delta);
            }
        }

        // Returns the aligned move from the open of the count-th newest common bar to the close of
        // the newest one, or null when fewer than two bars align or the newest is older than
        // maximumAge.
        decimal? Observed(int count, TimeSpan maximumAge)
        {
            if (common.Length < 2
                || now - common[^1].TimestampUtc > maximumAge)
            {
                return null;
            }

            // With 5 common bars and count 3 this picks index 2; with only 2 bars it falls back to
            // index 0.
            var first = common[Math.Max(0, common.Length - count)];
            var last = common[^1];
            return Round(
                Move(last.Close, first.Open)
                - (benchmark is null
                    ? 0m
                    : Move(
                        benchmarkByTime[last.TimestampUtc].Close,
                        benchmarkByTime[first.TimestampUtc].Open)));
        }

        // Quote returns take priority; otherwise the short-term figure spans the last three
        // aligned bars and must be within 30 seconds.
        var shortTerm = instant ?? Observed(3, MaximumQuoteAge);
        // Without quotes, main is the newest point's delta if that point is at most two minutes
        // old, and only when no points exist does it fall back to the last 18 aligned bars.
        var main = instant
            ?? (points.Count > 0
                ? (now - points[^1].TimestampUtc <= MaximumMinuteAge
                    ? points[^1].Delta
                    : (decimal?)null)
                : Observed(18, MaximumMinuteAge));
        // A stale state on either side clears both figures, while the computed points are still
        // returned.
        if (source.IsStale || benchmark?.IsStale == true)
        {
            shortTerm = null;
            main = null;
        }
        // Expiry follows whatever fed the figures: the quote times for quote returns, otherwise
        // the newest aligned bar or point plus its age limit; the earliest wins.
        var expires = new List<DateTimeOffset>();
        if (shortTerm is not null || main is not null)
        {
            if (instant is not null)
            {
                expires.Add(
                    QuoteFreshness.LastAt(sourceQuote)!.Value
                    + MaximumQuoteAge);
                if (benchmarkQuote is not null)
                {
                    expires.Add(
                        QuoteFreshness.LastAt(benchmarkQuote)!.Value
                        + MaximumQuoteAge);
                }
            }
            else if (common.Length != 0)
            {
                if (shortTerm is not null)
                {
                    expires.Add(
                        common[^1].TimestampUtc
                        + MaximumQuoteAge);
                }
                if (main is not null)
                {
                    expires.Add(
                        (points.Count > 0
                            ? points[^1].TimestampUtc
                            : common[^1].TimestampUtc)
                        + MaximumMinuteAge);
                }
            }
        }
        var basis = instant is null
            ? "aligned observed bars"
            : "daily returns from fresh quotes";
        // Main decides the status text, so a short-term figure can be present alongside an
        // unavailable status.
        var result = new Result(
            shortTerm is null ? null : Round(shortTerm.Value),
            main is null ? null : Round(main.Value),
            points,
            main is null
                ? "Fallback unavailable: current aligned observations "
                    + "missing or stale."
                : $"Fallback {basis}; not an anchored Base100 signal.")
        {
            ExpiresAfterUtc = expires.Count == 0
                ? null
                : expires.Min()
        };
        return result;
    }

    /// <summary>
    /// Returns only the short-term relative move and its expiry, using fresh quotes first and
    /// otherwise up to three matching bars walked from the newest.
    /// </summary>
    public static (decimal? Instant, DateTimeOffset? ExpiresAfterUtc)
        ComputeInstantFromOrderedBars(
            InstrumentRuntimeState source,
            InstrumentRuntimeState benchmark,
            DateTimeOffset now)
    {
        if (source.IsStale || benchmark.IsStale)
        {
            return (null, null);
        }

        var sourceQuote = ValidQuote(source, now);
        var benchmarkQuote = ValidQuote(benchmark, now);
        // The expiry comes from whichever quote is older, plus 30 seconds.
        if (sourceQuote?.PreviousClose is > 0m
            && benchmarkQuote?.PreviousClose is > 0m)
        {
            return (
                Round(
                    Move(sourceQuote.Last, sourceQuote.PreviousClose.Value)
                    - Move(
                        benchmarkQuote.Last,
                        benchmarkQuote.PreviousClose.Value)),
                QuoteFreshness.LastAt(sourceQuote)!.Value < QuoteFreshness
                    .LastAt(benchmarkQuote)!.Value
                    ? QuoteFreshness.LastAt(sourceQuote)!.Value
                        + MaximumQuoteAge
                    : QuoteFreshness.LastAt(benchmarkQuote)!.Value
                        + MaximumQuoteAge);
        }

        var start = SessionStart(now);
        // TakeWhile stops at the first bar before session start, so this expects bars newest
        // first.
        IEnumerable<RealtimeBarSnapshot> Valid(
            IReadOnlyList<RealtimeBarSnapshot> bars)
        {
            return bars
                .TakeWhile(bar => bar.TimestampUtc >= start)
                .Where(bar => bar.TimestampUtc <= now
                    && bar.Open > 0m
                    && bar.Close > 0m);
        }

        using var source3 = Valid(source.Bars).GetEnumerator();
        using var benchmark3 = Valid(benchmark.Bars).GetEnumerator();
        var sBar3 = source3.MoveNext();
        var bBar3 = benchmark3.MoveNext();
        RealtimeBarSnapshot? sourceEarlier = null;
        RealtimeBarSnapshot? sourceLast = null;
        RealtimeBarSnapshot? benchEarlier = null;
        RealtimeBarSnapshot? benchLast = null;
        var found = 0;
        // Merge walk over two newest-first sequences: the side with the newer timestamp advances
        // until the timestamps match, and at most three matched pairs are collected.
        while (sBar3 && bBar3 && found < 3)
        {
            if (source3.Current.TimestampUtc
                > benchmark3.Current.TimestampUtc)
            {
                sBar3 = source3.MoveNext();
                continue;
            }
            if (source3.Current.TimestampUtc
                < benchmark3.Current.TimestampUtc)
            {
                bBar3 = benchmark3.MoveNext();
                continue;
            }
            // The newest matched pair must be within 30 seconds of now, otherwise no figure is
            // produced.
            if (found == 0 && now - source3.Current.TimestampUtc > MaximumQuoteAge)
            {
                return (null, null);
            }
            // The Earlier variables keep the first match, which is the newest, while the Last
            // variables end on the oldest of the matched pairs.
            sourceEarlier ??= source3.Current;
            benchEarlier ??= benchmark3.Current;
            sourceLast = source3.Current;
            benchLast = benchmark3.Current;
            found++;
            sBar3 = source3.MoveNext();
            bBar3 = benchmark3.MoveNext();
        }
        if (found < 2)
        {
            return (null, null);
        }
        // The move runs from the oldest matched open to the newest matched close, and it expires
        // 30 seconds after the newest matched bar.
        return (
            Round(
                Move(sourceEarlier!.Close, sourceLast!.Open)
                - Move(benchEarlier!.Close, benchLast!.Open)),
            sourceEarlier.TimestampUtc + MaximumQuoteAge);
    }

    /// <summary>
    /// A quote counts only if the state is not stale, its last price is positive, its feed state is
    /// absent or Live, it passes the 30-second freshness check, and its last time falls on today's
    /// date in the zone.
    /// </summary>
    private static QuoteTick? ValidQuote(
        InstrumentRuntimeState state,
        DateTimeOffset now)
    {
        var quote = state.Quote;
        var usable = !state.IsStale
            && quote is not null
            && quote.Last > 0m
            && quote.FeedState is null
                or InstrumentFeedStateKind.Live;
        return usable
            && QuoteFreshness.Last(quote, now, MaximumQuoteAge)
            && Date(QuoteFreshness.LastAt(quote)!.Value) == Date(now)
            ? quote
            : null;
    }

    /// <summary>
    /// Returns today's bars with positive open and close up to now, ascending, and when limit is
    /// set only the newest limit of them.
    /// </summary>
    private static RealtimeBarSnapshot[] SessionBars(
        IEnumerable<RealtimeBarSnapshot> bars,
        DateTimeOffset now,
        bool orderedUnique,
        int? limit = null)
    {
        var start = SessionStart(now);
        // Ordered input is taken to be newest first with unique timestamps, so TakeWhile ends at
        // the session start, Take keeps the newest bars, and Reverse restores ascending order.
        if (orderedUnique)
        {
            var values = bars.TakeWhile(
                    bar => bar.TimestampUtc >= start)
                .Where(
                    bar => bar.TimestampUtc <= now
                        && bar.Open > 0m
                        && bar.Close > 0m);
            return (limit is null ? values : values.Take(limit.Value))
                .Reverse()
                .ToArray();
        }

        // Unordered input is filtered, reduced to the first bar seen per timestamp, sorted
        // ascending, and TakeLast keeps the newest limit.
        var distinct = bars.Where(
                bar => bar.TimestampUtc >= start
                    && bar.TimestampUtc <= now
                    && bar.Open > 0m
                    && bar.Close > 0m)
            .GroupBy(bar => bar.TimestampUtc)
            .Select(group => group.First())
            .OrderBy(bar => bar.TimestampUtc);
        return (limit is null
                ? distinct
                : distinct.TakeLast(limit.Value))
            .ToArray();
    }

    /// <summary>
    /// Local midnight of today's zone date, converted to UTC; when the zone's offset is one hour
    /// ahead of UTC, this is 23:00 UTC on the previous day.
    /// </summary>
    private static DateTimeOffset SessionStart(DateTimeOffset now)
    {
        var local = Date(now).ToDateTime(TimeOnly.MinValue);
        return new DateTimeOffset(local, Zone.GetUtcOffset(local))
            .ToUniversalTime();
    }

    private static DateOnly Date(DateTimeOffset time) =>
        DateOnly.FromDateTime(
            TimeZoneInfo.ConvertTime(time, Zone).DateTime);

    /// <summary>
    /// Percentage change from the baseline, rounded, e.g. value 99 against baseline 100 gives
    /// -1.0000; callers only pass positive baselines.
    /// </summary>
    private static decimal Move(decimal value, decimal baseline) =>
        Round((value - baseline) / baseline * 100m);

    /// <summary>
    /// Four decimal places with midpoints away from zero, so 1.23445 becomes 1.2345 and -1.23445
    /// becomes -1.2345.
    /// </summary>
    private static decimal Round(decimal value) =>
        Math.Round(value, 4, MidpointRounding.AwayFromZero);
}
