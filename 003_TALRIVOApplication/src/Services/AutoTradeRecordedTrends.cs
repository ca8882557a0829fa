/*
 * Builds one-minute average closes per instrument from replayed five-second realtime bars, then
 * compares an instrument against a benchmark from a daily anchor minute. OnEvent fills
 * per-instrument minute buckets and wipes everything whenever an event falls on a new local day in
 * the configured zone, so stored data never spans days. Snapshot reads those buckets and returns
 * the newest fresh minute where both series have a complete average, expressed as base-100 values
 * against the anchor.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed class AutoTradeRecordedTrends
{
    private readonly TimeZoneInfo _zone;
    /// <summary>
    /// Maps each instrument key, matched case-insensitively, to minute buckets keyed by the UTC
    /// start of each minute and kept in ascending order.
    /// </summary>
    private readonly Dictionary<string, SortedDictionary<DateTimeOffset, Minute>> _minutes;
    private DateOnly? _day;

    public AutoTradeRecordedTrends(string timeZoneId)
    {
        _zone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
        _minutes = new(StringComparer.OrdinalIgnoreCase);
    }

    public void Remove(string key) => _minutes.Remove(key);

    public void Reset()
    {
        _minutes.Clear();
        _day = null;
    }

    public void OnEvent(ReplayEvent item)
    {
        var time = TimeZoneInfo.ConvertTime(item.AvailableAtUtc, _zone);
        var day = DateOnly.FromDateTime(time.DateTime);
        // The day switch uses each event's availability time, so even an event that is rejected
        // below can clear the stored data.
        if (!_day.HasValue || _day.Value != day)
        {
            _minutes.Clear();
            _day = day;
        }

        // Keeps only bars that start on a five-second boundary, are at least five seconds old when
        // made available, and lie on the current local day.
        if (item.Kind is not ReplayEventKind.RealtimeBar
            || item.Bar is not { } bar
            || bar.TimestampUtc.AddSeconds(5) > item.AvailableAtUtc
            || bar.TimestampUtc.UtcTicks % TimeSpan.FromSeconds(5).Ticks != 0
            || DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(bar.TimestampUtc, _zone).DateTime) != day)
            return;

        if (!_minutes.TryGetValue(item.InstrumentKey, out var rows))
            _minutes[item.InstrumentKey] = rows = [];
        var minuteTicks = bar.TimestampUtc.UtcTicks - bar.TimestampUtc.UtcTicks % TimeSpan.FromMinutes(1).Ticks;
        var minute = new DateTimeOffset(minuteTicks, TimeSpan.Zero);
        if (!rows.TryGetValue(minute, out var value))
            rows[minute] = value = new();
        // Duplicate seconds are ignored. The average is set once, when the twelfth distinct second
        // (0, 5, ... 55) completes the minute, and stays null if any close is zero or negative.
        if (value.Prices.TryAdd(bar.TimestampUtc.Second, bar.Close) && value.Prices.Count == 12)
            value.Average = value.Prices.Values.Any(static price => price <= 0)
                ? null
                : Math.Round(value.Prices.Values.Average(), 6, MidpointRounding.AwayFromZero);
    }

    public RelativeStrengthPoint? Snapshot(
        ResolvedInstrument instrument,
        string benchmarkKey,
        DateTimeOffset now,
        TimeSpan maximumAge)
    {
        var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, _zone).DateTime);
        if (!_day.HasValue || today != _day.Value
            || !_minutes.TryGetValue(instrument.StableKey, out var source)
            || !_minutes.TryGetValue(benchmarkKey, out var benchmark))
            return null;
        // The anchor is a local wall-clock minute: 15:30 for USD stocks, 9:00 for other stocks and
        // 8:00 otherwise. The first bucket whose start converts to that time is used.
        var anchorTime = instrument.SecurityType == "STK"
            ? instrument.Currency.Equals("USD", StringComparison.OrdinalIgnoreCase)
                ? new TimeOnly(15, 30)
                : new TimeOnly(9, 0)
            : new TimeOnly(8, 0);
        bool isAnchor(DateTimeOffset time) => TimeOnly.FromDateTime(
            TimeZoneInfo.ConvertTime(time, _zone).DateTime) == anchorTime;
        var anchor = source.FirstOrDefault(pair => isAnchor(pair.Key));
        var benchmarkAnchor = benchmark.FirstOrDefault(pair => isAnchor(pair.Key));
        if (anchor.Value?.Average is not { } sourceAnchor
            || benchmarkAnchor.Value?.Average is not { } benchmarkPrice
            || sourceAnchor <= 0 || benchmarkPrice <= 0)
            return null;
        // Walks newest first, so the result is the latest minute that has ended, lies within
        // maximumAge of now, is not before the anchor, and has a benchmark average under the same
        // key.
        foreach (var pair in source.Reverse())
        {
            var observed = pair.Key.AddMinutes(1);
            if (observed <= now && now - observed <= maximumAge && pair.Key >= anchor.Key
                && pair.Value.Average is { } sourcePrice
                && benchmark.TryGetValue(pair.Key, out var benchmarkRow)
                && benchmarkRow.Average is { } benchmarkValue)
            {
                // For a source price of 102 against an anchor of 100 and a benchmark of 101
                // against 100, the base-100 values are 102 and 101 and Delta is 1.
                return new()
                {
                    SourceInstrumentKey = instrument.StableKey,
                    BenchmarkInstrumentKey = benchmarkKey,
                    AnchorId = $"recorded-{instrument.StableKey}-{benchmarkKey}-{today:yyyy-MM-dd}-{anchorTime:HHmm}",
                    TimestampUtc = observed,
                    MarketTimestamp = TimeZoneInfo.ConvertTime(observed, _zone),
                    SourceBase100 = sourcePrice / sourceAnchor * 100m,
                    BenchmarkBase100 = benchmarkValue / benchmarkPrice * 100m,
                    Delta = (sourcePrice / sourceAnchor - benchmarkValue / benchmarkPrice) * 100m
                };
            }
        }
        return null;
    }

    private sealed class Minute
    {
        public Dictionary<int, decimal> Prices { get; } = [];
        public decimal? Average;
    }
}
