/*
 * Builds a snapshot of the current Paris market day's Base100 relative-strength points for one
 * instrument against its benchmark, and decides whether a current intraday Trend value may be
 * shown. Build keeps only today's recorded points and rejects the whole set if any point breaks
 * the identity, anchor or arithmetic rules. It then collapses repeated minutes and runs an ordered
 * status cascade that checks consistency with the latest indicators, source and benchmark quote
 * freshness, and the age of the last point. Historical separately computes an open-to-close
 * percentage return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>Selected-day readout derived only from the current anchor and aligned Base100 source/benchmark pair.</summary>
public sealed record MarketBase100Readout(string SourceKey, string SourceSymbol, string BenchmarkKey, string BenchmarkSymbol, string AnchorId, DateOnly MarketDate, DateTimeOffset CapturedAtUtc,
    IReadOnlyList<RelativeStrengthPoint> Points, DailyTrendReading CurrentTrend, string RuntimeStatus)
{
    /// <summary>
    /// Resolved once and shared by every Paris date and time conversion in this type.
    /// </summary>
    private static readonly TimeZoneInfo Zone = WorkspaceTimeZone.Resolve("Europe/Paris");

    /// <summary>Maximum age of the last common recorded minute for the current Trend to be available.</summary>
    public static readonly TimeSpan MaximumCommonMinuteAge = TimeSpan.FromSeconds(90);

    public static DateTimeOffset ParisTime(DateTimeOffset time) => TimeZoneInfo.ConvertTime(time, Zone);

    /// <summary>Last recorded common minute from the current Paris market date. Current Trend has no value unless both source and benchmark last quotes are independently current and the last recorded point is within <see cref="MaximumCommonMinuteAge"/>.</summary>
    public static MarketBase100Readout Build(InstrumentRuntimeState state, InstrumentRuntimeState? benchmark, DateTimeOffset now, System.Threading.CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        var indicators = state.Indicators;
        var source = state.Instrument.StableKey;
        var other = indicators.BenchmarkInstrumentKey;
        // The market date is the Paris calendar date of now, not the UTC date.
        var date = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, Zone).Date);
        // Points later than now, or whose Paris date differs from today, are dropped. A point at
        // 23:30 UTC already falls on the next Paris date.
        var sameDay = indicators.RelativeStrengthPoints.Where(p => p.TimestampUtc <= now && DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(p.TimestampUtc, Zone).Date) == date).OrderBy(p => p.TimestampUtc).ToArray();
        // A single bad point, or two unequal points sharing one timestamp, marks the whole day
        // malformed. The Delta identity means Source 101.5 and Benchmark 100.2 require a Delta of
        // exactly 1.3.
        var malformed = sameDay.Any(p => !p.SourceInstrumentKey.Equals(source, StringComparison.OrdinalIgnoreCase) || !p.BenchmarkInstrumentKey.Equals(other, StringComparison.OrdinalIgnoreCase) ||
                                         p.AnchorId != indicators.RelativeStrengthAnchorId || p.SourceBase100 <= 0 || p.BenchmarkBase100 <= 0 || p.MarketTimestamp.ToUniversalTime() != p.TimestampUtc.ToUniversalTime() ||
                                         p.Delta != p.SourceBase100 - p.BenchmarkBase100) || sameDay.GroupBy(p => p.TimestampUtc).Any(static g => g.Distinct().Count() > 1);
        // Malformed days keep no points, so the CSV gets no rows. Otherwise equal duplicates
        // collapse to one point per timestamp, and the timestamp order from the sort above is
        // kept.
        var points = malformed ? Array.Empty<RelativeStrengthPoint>() : sameDay.GroupBy(p => p.TimestampUtc).Select(g => g.Last()).ToArray();
        var point = points.LastOrDefault();
        // The first failing check decides the status, so a malformed day is Inconsistent even when
        // its quotes are stale. Age uses a strict greater-than: a last point at 10:00:00 is still
        // Available at 10:01:30 and becomes CommonMinuteStale at 10:01:31.
        var freshStatus = malformed ? DailyTrendStatus.Inconsistent
            : !(indicators.MainTrendUsesBase100 && !string.IsNullOrWhiteSpace(other) && !string.IsNullOrWhiteSpace(indicators.RelativeStrengthAnchorId) && point is not null) ? DailyTrendStatus.NotEstablished
            : indicators.MainTrend != point.Delta || indicators.SourceBase100 != point.SourceBase100 || indicators.BenchmarkBase100 != point.BenchmarkBase100 ? DailyTrendStatus.Inconsistent
            : !Fresh(state, now) ? DailyTrendStatus.Stale
            : benchmark is null || !benchmark.Instrument.StableKey.Equals(other, StringComparison.OrdinalIgnoreCase) || !Fresh(benchmark, now) ? DailyTrendStatus.InstrumentFeedStale
            : now - point.TimestampUtc > MaximumCommonMinuteAge ? DailyTrendStatus.CommonMinuteStale : DailyTrendStatus.Available;
        // The default arm covers CommonMinuteStale, and its text repeats the 90-second limit.
        var message = freshStatus switch
        {
            DailyTrendStatus.Available => "Intraday Trend: source Base100 minus benchmark Base100 at the last common recorded minute (percentage points).",
            DailyTrendStatus.Inconsistent => "Recorded Base100 identities, anchor, values or latest indicator disagree; current Trend is unavailable.",
            DailyTrendStatus.NotEstablished => "No established common-minute Base100 reconstruction; quote-based fallback Trend is not used here.",
            DailyTrendStatus.Stale => "Source last quote is missing, stale, future, inactive or from another Paris market date; retained Base100 points remain inspectable.",
            DailyTrendStatus.InstrumentFeedStale => "Benchmark last quote is missing, stale, future, inactive or from another Paris market date; retained Base100 points remain inspectable.",
            _ => "The last common Base100 minute is older than 90 seconds; retained points remain inspectable, current Trend is unavailable."
        };
        token.ThrowIfCancellationRequested();
        // Value is set only when the status is Available, which guarantees point is not null. The
        // last point's time and Base100 values are still reported when the status is not
        // Available. Without a benchmark state, the symbol falls back to the one stored in the
        // indicators.
        return new MarketBase100Readout(source, state.Instrument.DisplaySymbol, other, benchmark?.Instrument.DisplaySymbol ?? indicators.BenchmarkDisplaySymbol, indicators.RelativeStrengthAnchorId, date, now, Array.AsReadOnly(points),
        new DailyTrendReading { Kind = DailyTrendKind.IntradayBase100, Status = freshStatus, Value = freshStatus == DailyTrendStatus.Available ? point!.Delta : null, ObservedAtUtc = point?.TimestampUtc,
            SourceBase100 = point?.SourceBase100, BenchmarkBase100 = point?.BenchmarkBase100, AnchorId = indicators.RelativeStrengthAnchorId, BenchmarkKey = other, Description = message }, indicators.RelativeStrengthStatus);
    }

    /// <summary>
    /// A quote counts as fresh only if it is subscribed, not flagged stale, has a positive last
    /// price, and passes QuoteFreshness.Last within 30 seconds. It must also be Live, using the
    /// quote's own feed state before the runtime status, and its last time must fall on today's
    /// Paris date.
    /// </summary>
    private static bool Fresh(InstrumentRuntimeState state, DateTimeOffset now)
        => state.IsSubscribed && !state.IsStale && state.Quote is { Last: > 0 } quote && QuoteFreshness.Last(quote, now, TimeSpan.FromSeconds(30)) && (quote.FeedState ?? state.QuoteStatus.State) == InstrumentFeedStateKind.Live &&
           QuoteFreshness.LastAt(quote) is { } last && DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(last, Zone).Date) == DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, Zone).Date);

    /// <summary>Legacy-compatible historical return: rounded double percentage minus 100.</summary>
    public static DailyTrendReading Historical(decimal? open, decimal? close)
    {
        // Missing or non-positive prices give Unavailable with no Value.
        if (open is null || open <= 0m || close is null || close <= 0m)
            return new DailyTrendReading { Kind = DailyTrendKind.HistoricalOpenClose, Status = DailyTrendStatus.Unavailable, Description = "Historical Trend = round(close × 100 / open, 4) − 100, using legacy double arithmetic; distinct from dated close-to-close variation and intraday Base100 difference. Positive recorded open and close are required; legacy's missing-price −100 placeholder is not displayed as a return." };

        try
        {
            // With open 100 and close 101.23456, the double ratio rounds to 101.2346, and
            // subtracting 100 gives about 1.2346. The final decimal.Round removes any leftover
            // binary noise. The cast to decimal throws OverflowException when the result is beyond
            // decimal range.
            var value = decimal.Round((decimal)(Math.Round((double)close.Value * 100.0 / (double)open.Value, 4) - 100.0), 4);
            return new DailyTrendReading { Kind = DailyTrendKind.HistoricalOpenClose, Status = DailyTrendStatus.Available, Value = value, Description = "Historical Trend = round(close × 100 / open, 4) − 100, using legacy double arithmetic; distinct from dated close-to-close variation and intraday Base100 difference." };
        }
        catch (OverflowException)
        {
            return new DailyTrendReading { Kind = DailyTrendKind.HistoricalOpenClose, Status = DailyTrendStatus.Invalid, Description = "Historical Trend = round(close × 100 / open, 4) − 100, using legacy double arithmetic; distinct from dated close-to-close variation and intraday Base100 difference. The value exceeds decimal display range." };
        }
    }
}
