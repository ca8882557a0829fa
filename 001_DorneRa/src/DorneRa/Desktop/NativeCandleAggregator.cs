/*
 * Turns a series of five-second realtime bars into candles of a longer interval and picks an
 * interval suited to the chart width. SelectAutoInterval measures the time covered by the valid
 * bars and chooses from a fixed ladder of intervals, and Aggregate then groups bars into
 * epoch-aligned buckets of that interval. IsProvisional tells whether a bucket can still receive
 * source bars, given the newest source timestamp, which LatestValidSourceTimestamp supplies. Bars
 * with non-positive prices or a high or low that does not enclose the open and close are ignored
 * throughout.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Domain;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using Avalonia.Controls;

namespace DorneRa.Desktop;

public static class NativeCandleAggregator {
    /// <summary>
    /// Length of one source bar; every candle interval must be a whole multiple of it.
    /// </summary>
    private static readonly TimeSpan SourceInterval = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan[] AutoIntervals = [
        TimeSpan.FromSeconds(5),
        TimeSpan.FromSeconds(15),
        TimeSpan.FromSeconds(30),
        TimeSpan.FromMinutes(1),
        TimeSpan.FromMinutes(2),
        TimeSpan.FromMinutes(5),
        TimeSpan.FromMinutes(10),
        TimeSpan.FromMinutes(15),
        TimeSpan.FromMinutes(30),
        TimeSpan.FromHours(1),
        TimeSpan.FromHours(2),
        TimeSpan.FromHours(4),
        TimeSpan.FromDays(1)
    ];

    public static TimeSpan SelectAutoInterval(
        IReadOnlyList<RealtimeBarSnapshot> bars,
        double plotWidth,
        TimeSpan? previousInterval = null,
        DateTimeOffset? rangeStartUtc = null,
        DateTimeOffset? rangeEndUtc = null) {
        DateTimeOffset? minimum = null;
        DateTimeOffset? maximum = null;
        foreach (var bar in bars) {
            if (!IsValid(bar)) continue;
            var timestamp = bar.TimestampUtc.ToUniversalTime();
            if (minimum is null || timestamp < minimum.Value) minimum = timestamp;
            if (maximum is null || timestamp > maximum.Value) maximum = timestamp;
        }

        if (minimum is null || maximum is null) return SourceInterval;
        var start = minimum.Value;
        // The last bar covers five more seconds, so the span runs to its end rather than its
        // start.
        var end = maximum.Value.Add(SourceInterval);
        if (rangeStartUtc is DateTimeOffset requestedStart && requestedStart < start) start = requestedStart;
        if (rangeEndUtc is DateTimeOffset requestedEnd && requestedEnd > end) end = requestedEnd;

        var span = (end - start).TotalSeconds;
        var width = double.IsFinite(plotWidth) && plotWidth > 0 ? plotWidth : 456d;
        // Aims for about one candle per six pixels, between 24 and 100; with the fallback width of
        // 456 the target is 76.
        var target = Math.Clamp(width / 6d, 24d, 100d);
        if (previousInterval is TimeSpan previous && Array.IndexOf(AutoIntervals, previous) >= 0) {
            var count = span / previous.TotalSeconds;
            // Hysteresis: a previous interval is kept while its candle count stays within 60% to
            // 135% of the target, so small resizes do not make the interval flip.
            if (count >= target * 0.6d && count <= target * 1.35d) return previous;
        }

        // If every interval would give too many candles, the longest, one day, remains selected.
        var selected = AutoIntervals[^1];
        var score = double.PositiveInfinity;
        foreach (var interval in AutoIntervals) {
            var count = span / interval.TotalSeconds;
            if (count > target * 1.35d) continue;
            // Scores by log ratio so too few and too many candles weigh alike; for a one-hour span
            // and target 76, 30 seconds gives 120 (over 102.6, skipped), one minute gives 60 and
            // two minutes 30, so one minute wins.
            var candidate = Math.Abs(Math.Log(count / target));
            if (candidate >= score) continue;
            selected = interval;
            score = candidate;
        }
        return selected;
    }

    public static IReadOnlyList<RealtimeBarSnapshot> Aggregate(IReadOnlyList<RealtimeBarSnapshot> bars, TimeSpan interval) {
        ValidateInterval(interval);
        var source = new List<RealtimeBarSnapshot>(bars.Count);
        var sorted = true;
        var reverseSorted = true;

        foreach (var bar in bars) {
            if (!IsValid(bar)) continue;
            if (source.Count > 0) {
                // Mixing instruments throws an ArgumentException instead of blending their prices.
                if (!StringComparer.Ordinal.Equals(source[0].InstrumentKey, bar.InstrumentKey)) {
                    throw new ArgumentException("A candle series must contain only one instrument.", nameof(bars));
                }
                sorted &= source[^1].TimestampUtc <= bar.TimestampUtc;
                reverseSorted &= source[^1].TimestampUtc >= bar.TimestampUtc;
                // A bar with the same timestamp as the one just kept replaces it, so the later
                // copy wins.
                if (source[^1].TimestampUtc == bar.TimestampUtc) {
                    source[^1] = bar;
                    continue;
                }
            }
            source.Add(bar);
        }
        if (source.Count == 0) return Array.Empty<RealtimeBarSnapshot>();
        // A descending series is reversed rather than sorted; a mixed order falls back to a stable
        // sort.
        if (!sorted && reverseSorted) source.Reverse();
        IEnumerable<RealtimeBarSnapshot> ordered = sorted || reverseSorted
            ? source
            : source.OrderBy(bar => bar.TimestampUtc);

        var result = new List<RealtimeBarSnapshot>();
        RealtimeBarSnapshot? previous = null;
        DateTimeOffset? bucketStart = null;
        decimal open = 0, high = 0, low = 0, close = 0;
        long volume = 0;
        var tradeCount = 0;
        decimal weightedPrice = 0;
        var wapKnown = true;

        void Append(RealtimeBarSnapshot bar) {
            var currentStart = FloorUtc(bar.TimestampUtc, interval);
            if (bucketStart is null || bucketStart != currentStart) {
                if (bucketStart is not null) FinishCandle();
                bucketStart = currentStart;
                open = bar.Open;
                high = bar.High;
                low = bar.Low;
                close = bar.Close;
                // A negative volume or trade count is stored as −1, meaning unknown, and stays −1
                // for the whole candle.
                volume = Math.Max(-1L, bar.Volume);
                tradeCount = Math.Max(-1, bar.TradeCount);
                // Keeps price times volume so the candle's average price is weighted by volume;
                // bars without volume add nothing.
                weightedPrice = bar.Volume > 0 && bar.Wap > 0m ? bar.Wap * bar.Volume : 0m;
                wapKnown = bar.Volume <= 0 || bar.Wap > 0m;
                return;
            }

            high = Math.Max(high, bar.High);
            low = Math.Min(low, bar.Low);
            close = bar.Close;
            // Sums are checked, so an overflow throws OverflowException rather than wrapping.
            volume = volume < 0 || bar.Volume < 0 ? -1 : checked(volume + bar.Volume);
            tradeCount = tradeCount < 0 || bar.TradeCount < 0 ? -1 : checked(tradeCount + bar.TradeCount);
            if (bar.Volume > 0) {
                // One bar with volume but no average price makes the candle's average unknown,
                // reported as zero.
                wapKnown &= bar.Wap > 0m;
                if (bar.Wap > 0m) weightedPrice += bar.Wap * bar.Volume;
            }
        }

        void FinishCandle() {
            result.Add(new RealtimeBarSnapshot {
                InstrumentKey = source[0].InstrumentKey,
                TimestampUtc = bucketStart!.Value,
                Open = open,
                High = high,
                Low = low,
                Close = close,
                Volume = volume,
                TradeCount = tradeCount,
                Wap = wapKnown && volume > 0 ? weightedPrice / volume : 0m
            });
        }

        foreach (var bar in ordered) {
            // Each bar is held back one step and appended only once a different timestamp follows,
            // so among equal timestamps left by the sort only the last reaches a candle.
            if (previous is not null && previous.TimestampUtc != bar.TimestampUtc) Append(previous);
            previous = bar;
        }
        // The list is never empty here, so the held-back bar exists; it is appended and the open
        // candle is closed.
        Append(previous!);
        FinishCandle();
        return result;
    }

    public static bool IsProvisional(DateTimeOffset bucketStartUtc, TimeSpan interval, DateTimeOffset latestSourceTimestampUtc) {
        ValidateInterval(interval);
        // A one-minute bucket at 10:00:00 stays provisional while the newest source bar is at
        // 10:00:50 (ending 10:00:55), and is complete once a bar starts at 10:00:55.
        return latestSourceTimestampUtc.Add(SourceInterval) < bucketStartUtc.Add(interval);
    }

    public static DateTimeOffset? LatestValidSourceTimestamp(IReadOnlyList<RealtimeBarSnapshot> bars) {
        DateTimeOffset? latest = null;
        foreach (var bar in bars) {
            if (!IsValid(bar)) continue;
            var timestamp = bar.TimestampUtc.ToUniversalTime();
            if (latest is null || timestamp > latest.Value) latest = timestamp;
        }
        return latest;
    }

    private static bool IsValid(RealtimeBarSnapshot bar) =>
        bar.Open > 0m && bar.High > 0m && bar.Low > 0m && bar.Close > 0m &&
        bar.High >= Math.Max(bar.Open, bar.Close) &&
        bar.Low <= Math.Min(bar.Open, bar.Close);

    private static void ValidateInterval(TimeSpan interval) {
        // Rejects zero, negative and sub-five-second intervals, and any interval that is not a
        // whole multiple of five seconds.
        if (interval < SourceInterval || interval.Ticks % SourceInterval.Ticks != 0) {
            throw new ArgumentOutOfRangeException(nameof(interval), "Candle intervals must be positive multiples of five seconds.");
        }
    }

    private static DateTimeOffset FloorUtc(DateTimeOffset timestamp, TimeSpan interval) {
        // Buckets are aligned to the Unix epoch in UTC, so 10:07:23 with five minutes floors to
        // 10:05:00 whatever the input offset.
        var value = timestamp.UtcTicks - DateTimeOffset.UnixEpoch.UtcTicks;
        var remainder = value % interval.Ticks;
        // Before 1970 the remainder is negative; adding the interval keeps the floor at or before
        // the timestamp.
        if (remainder < 0) remainder += interval.Ticks;
        return new DateTimeOffset(timestamp.UtcTicks - remainder, TimeSpan.Zero);
    }
}
