/*
 * Tracks realtime bar volume per instrument for the current calendar day in the configured time
 * zone. Events arrive one at a time through OnEvent, and results are read through Snapshot. A new
 * local day, seen from an event of any kind, clears every instrument. Each accumulator counts
 * distinct positive-volume bars, sums their volume and records their time span. It also rebuilds
 * the latest minute from its 5-second bars to give a completed-minute volume. Snapshot reports
 * averages only while the data is fresh against the caller's clock.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Incrementally reconstructs recorded volumes without retaining or scanning
/// the observation's entire market-event history.
/// </summary>
public sealed class AutoTradeRecordedLiquidity
{
    private readonly TimeZoneInfo _zone;
    private readonly Dictionary<string, Accumulator> _instruments;
    private DateOnly? _day;

    public AutoTradeRecordedLiquidity(string timeZoneId)
    {
        // Throws if the system does not know the time zone id.
        _zone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
        // Instrument keys are matched case-insensitively.
        _instruments = new(StringComparer.OrdinalIgnoreCase);
    }

    public void Remove(string key) => _instruments.Remove(key);

    public void Reset()
    {
        _instruments.Clear();
        _day = null;
    }

    public void OnEvent(ReplayEvent item)
    {
        var eastern = TimeZoneInfo.ConvertTime(item.AvailableAtUtc, _zone);
        var day = DateOnly.FromDateTime(eastern.DateTime);
        // The day rollover is checked before the kind filter, so non-bar events also trigger the
        // reset.
        if (_day != day)
        {
            _instruments.Clear();
            _day = day;
        }
        if (item.Kind is not ReplayEventKind.RealtimeBar) return;
        var bar = item.Bar;
        // A bar is skipped if its volume is negative, if it arrives before its 5-second interval
        // ends, if its timestamp is not on a 5-second boundary, or if it falls on a different
        // local day.
        if (bar is null || bar.Volume < 0 || bar.TimestampUtc.AddSeconds(5) > item.AvailableAtUtc
            || bar.TimestampUtc.UtcTicks % TimeSpan.FromSeconds(5).Ticks != 0
            || DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(bar.TimestampUtc, _zone).DateTime) != day) return;
        if (!_instruments.TryGetValue(item.InstrumentKey, out var accumulator))
            _instruments[item.InstrumentKey] = accumulator = new();
        // A bar with a repeated timestamp is ignored, so it is counted once.
        if (!accumulator.Seen.Add(bar.TimestampUtc)) return;

        // A zero-volume bar still fills a minute slot, but it does not count toward the averages.
        if (bar.Volume > 0)
        {
            accumulator.Count++;
            accumulator.Volume += bar.Volume;
            accumulator.First = accumulator.First is null || bar.TimestampUtc < accumulator.First
                ? bar.TimestampUtc : accumulator.First;
            accumulator.Last = accumulator.Last is null || bar.TimestampUtc > accumulator.Last
                ? bar.TimestampUtc : accumulator.Last;
        }

        // Truncates to the start of the minute, so 14:03:25 becomes 14:03:00.
        var minute = new DateTimeOffset(
            bar.TimestampUtc.UtcTicks - bar.TimestampUtc.UtcTicks % TimeSpan.TicksPerMinute,
            TimeSpan.Zero);
        // A newer minute restarts the slots. A bar from an older minute is dropped below.
        if (accumulator.Minute is null || minute > accumulator.Minute)
        {
            accumulator.Minute = minute;
            accumulator.MinuteBars.Clear();
        }
        if (minute != accumulator.Minute) return;

        // Slots are keyed by second 0, 5, … 55. Twelve filled slots complete the minute.
        accumulator.MinuteBars[bar.TimestampUtc.Second] = bar.Volume;
        if (accumulator.MinuteBars.Count != (int)(TimeSpan.FromMinutes(1) / TimeSpan.FromSeconds(5))) return;
        // The completed stamp is the minute's end, so bars for 14:03 complete at 14:04.
        accumulator.CompletedMinute = minute.AddMinutes(1);
        accumulator.CompletedVolume = accumulator.MinuteBars.Values.Sum();
    }

    public AutoTradeLiquidity Snapshot(string key, DateTimeOffset now, TimeSpan maximumAge)
    {
        if (!_instruments.TryGetValue(key, out var accumulator))
            return new(0, null, null, null, null, null);
        // The last bar must not be later than now and must be within maximumAge of it.
        var fresh = accumulator.Last is { } last && last <= now && now - last <= maximumAge;
        var minuteFresh = accumulator.CompletedMinute is { } minute && minute <= now && now - minute <= maximumAge;
        // Averages need more than two counted bars. For example, volumes 10, 20 and 31 give 61/3,
        // truncated to 20. A span from 14:00:00 to 14:00:10 gives 10s/3, truncated to 3.
        return new(
            accumulator.Count,
            accumulator.Count > 2 && fresh ? decimal.Truncate(accumulator.Volume / accumulator.Count) : null,
            accumulator.Count > 2 && fresh ? decimal.Truncate((decimal)(accumulator.Last!.Value - accumulator.First!.Value).TotalSeconds / accumulator.Count) : null,
            minuteFresh ? accumulator.CompletedVolume : null,
            accumulator.Last,
            accumulator.CompletedMinute);
    }

    /// <summary>
    /// The Seen set grows for the whole day until a rollover, Reset or Remove discards the
    /// accumulator.
    /// </summary>
    private sealed class Accumulator
    {
        public HashSet<DateTimeOffset> Seen { get; } = new();
        public long Count;
        public decimal Volume;
        public DateTimeOffset? First, Last, Minute, CompletedMinute;
        public decimal? CompletedVolume;
        public Dictionary<int, decimal> MinuteBars { get; } = new();
    }
}
