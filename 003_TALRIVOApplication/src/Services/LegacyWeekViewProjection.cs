/*
 * Builds a week view for one instrument: up to five completed daily rows from stored bars, plus an
 * optional row for the current market day taken from the live quote. Stored bars are trimmed and
 * deduplicated first, and each completed row is compared with the bar before it. The today row
 * needs a subscribed, non-stale, live and fresh quote, and each of its fields is gated by its own
 * timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed record LegacyWeekViewDay(
    DateOnly Date,
    bool Today,
    decimal? Last,
    decimal? VariationPercent,
    long? Volume,
    decimal? Open,
    decimal? High,
    decimal? Low,
    decimal? TrendPercent);

public sealed record LegacyWeekViewSnapshot(
    string InstrumentKey,
    string DisplaySymbol,
    IReadOnlyList<LegacyWeekViewDay> Days,
    decimal? FiveDayPerformancePercent);

public static class LegacyWeekViewProjection
{
    /// <summary>
    /// Age limit for the live last price in today's row.
    /// </summary>
    private static readonly TimeSpan MaximumLastAge = TimeSpan.FromSeconds(30);

    public static LegacyWeekViewSnapshot Build(InstrumentRuntimeState state, DateTimeOffset nowUtc)
    {
        var today = MarketAnalysisService.MarketDate(state.Instrument, nowUtc);
        // Drops today's and future-stamped bars and keeps the latest-stamped bar per date. Six are
        // kept so the oldest can serve as the basis for the first of five completed rows.
        var persisted = state.DailyBars
            .Where(bar => bar.Date < today && bar.TimestampUtc <= nowUtc)
            .GroupBy(bar => bar.Date)
            .Select(group => group.MaxBy(bar => bar.TimestampUtc)!)
            .OrderBy(bar => bar.Date)
            .TakeLast(6)
            .ToArray();
        var completed = persisted.TakeLast(5).ToArray();
        var days = new List<LegacyWeekViewDay>(6);
        foreach (var bar in completed)
        {
            // For the first completed row this is the sixth, older bar; with five or fewer bars it
            // is null, so that row's variation is null.
            var previous = persisted.LastOrDefault(item => item.Date < bar.Date);
            days.Add(new LegacyWeekViewDay(
                Date: bar.Date,
                Today: false,
                Last: Positive(bar.Close),
                VariationPercent: Percent(Positive(bar.Close), Positive(previous?.Close)),
                Volume: bar.Volume >= 0L ? bar.Volume : null,
                Open: Positive(bar.Open),
                High: Positive(bar.High),
                Low: Positive(bar.Low),
                TrendPercent: Percent(Positive(bar.Close), Positive(bar.Open))));
        }

        // Needs six bars. For example, an oldest close of 100 and a latest close of 105 give 5.
        var fivePerformance = completed.Length != 5 || persisted.Length < 6
            ? null
            : Percent(Positive(completed[^1].Close), Positive(persisted[0].Close));
        if (today.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday)
            && state.IsSubscribed
            && !state.IsStale
            && state.Quote is { } liveQuote
            && (liveQuote.FeedState ?? state.QuoteStatus.State) == InstrumentFeedStateKind.Live
            && QuoteFreshness.Fresh(liveQuote.TimestampUtc, nowUtc, TimeSpan.FromDays(1))
            && MarketAnalysisService.MarketDate(state.Instrument, liveQuote.TimestampUtc) == today)
        {
            // Kept only if positive, at most 30 seconds old and stamped on today's market date.
            decimal? last = liveQuote.Last > 0m
                && QuoteFreshness.Last(liveQuote, nowUtc, MaximumLastAge)
                && MarketillAt(QuoteFreshness.LastAt(liveQuote))
                ? liveQuote.Last
                : null;
            // With no completed bars, the quote's own previous close becomes the basis.
            var previous = Positive(completed.LastOrDefault()?.Close) ?? Positive(liveQuote.PreviousClose);
            days.Add(new LegacyWeekViewDay(
                Date: today,
                Today: true,
                Last: last,
                VariationPercent: Percent(last, previous),
                Volume: liveQuote.Volume >= 0L && MarketillAt(QuoteFreshness.VolumeAt(liveQuote)) ? liveQuote.Volume : null,
                Open: MarketillAt(QuoteFreshness.OpenAt(liveQuote)) ? Positive(liveQuote.Open) : null,
                High: MarketillAt(QuoteFreshness.SessionHighAt(liveQuote)) ? Positive(liveQuote.SessionHigh) : null,
                Low: MarketillAt(QuoteFreshness.SessionLowAt(liveQuote)) ? Positive(liveQuote.SessionLow) : null,
                TrendPercent: last is null ? null : state.Indicators.MainTrend));
        }

        return new LegacyWeekViewSnapshot(
            state.Instrument.StableKey,
            state.Instrument.DisplaySymbol,
            days,
            fivePerformance);

        // Accepts a timestamp only if it is set, not the default value, not after now, and on
        // today's market date.
        bool MarketillAt(DateTimeOffset? at) =>
            at is { } value
            && value != default
            && value <= nowUtc
            && MarketAnalysisService.MarketDate(state.Instrument, value) == today;
    }

    private static decimal? Positive(decimal? value) =>
        value is > 0m ? value : null;

    /// <summary>
    /// Null unless the basis is positive. For example, 105 over 100 gives (1.05 - 1) * 100 = 5.
    /// </summary>
    private static decimal? Percent(decimal? value, decimal? basis) =>
        value is decimal numerator && basis is > 0m
            ? (numerator / basis.Value - 1m) * 100m
            : null;
}
