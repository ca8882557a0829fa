/*
 * Classifies stock chart timestamps as regular, extended, closed or unknown session time, using an
 * instrument's liquid-hours and trading-hours schedules. The constructor resolves the exchange
 * time zone, for stock instruments only, and compiles each schedule into a Calendar of known
 * dates, closed dates and UTC session windows sorted by start. Classify and IsBeforeRegularOpen
 * test a timestamp against those windows. GetExtendedHoursSegments subtracts regular windows from
 * trading windows inside one chart bucket. Without a time zone both calendars are empty, so
 * Classify returns Unknown, IsBeforeRegularOpen false and GetExtendedHoursSegments an empty list.
 */
using System.Runtime.Versioning;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;

namespace DorneRa.Desktop;
public sealed class StockChartSessionPolicy
{
    private readonly TimeZoneInfo? _timeZone;
    private readonly Calendar _regular;
    private readonly Calendar _trading;

    public StockChartSessionPolicy(ResolvedInstrument instrument)
    {
        _timeZone = IsSupported(instrument) ? MarketSessionResolver.ResolveTimeZone(instrument.TimeZoneId) : null;
        _regular = _timeZone is null ? Calendar.Empty : Compile(instrument, instrument.LiquidHours);
        _trading = _timeZone is null ? Calendar.Empty : Compile(instrument, instrument.TradingHours);
        // Needs at least one date that both schedules describe, since extended time is only
        // reported on dates that also have regular hours.
        HasKnownHours = _timeZone is not null && _regular.KnownDates.Overlaps(_trading.KnownDates);
    }

    public static bool IsSupported(ResolvedInstrument instrument) => instrument.SecurityType.Equals(
        "STK", StringComparison.OrdinalIgnoreCase);

    public bool HasKnownHours { get; }

    public bool IsBeforeRegularOpen(DateTimeOffset timestampUtc)
    {
        // A timestamp inside any regular window is never before the open, whatever its date.
        if (_timeZone is null || _regular.Windows.Any(window => Contains(window, timestampUtc)))
        {
            return false;
        }

        // The exchange-local date picks the session. Because windows are sorted by start, the
        // first match is that day's earliest regular window. With regular hours 09:30 to 16:00
        // local, 08:00 gives true and 17:00 gives false, and a date with no regular window gives
        // false.
        var date = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(timestampUtc, _timeZone).DateTime);
        var regular = _regular.Windows.FirstOrDefault(window => window.SessionDate == date);
        return regular is not null && timestampUtc < regular.StartUtc;
    }

    public StockChartSessionPhase Classify(DateTimeOffset timestampUtc)
    {
        if (_timeZone is null)
        {
            return StockChartSessionPhase.Unknown;
        }

        // Regular windows are checked first, so a timestamp covered by both schedules counts as
        // Regular.
        foreach (var window in _regular.Windows)
        {
            if (Contains(window, timestampUtc))
            {
                return StockChartSessionPhase.Regular;
            }
        }

        foreach (var window in _trading.Windows)
        {
            // Trading time on a date with no regular-hours entry is not called Extended; it falls
            // through to Closed or Unknown.
            if (Contains(window, timestampUtc) && _regular.KnownDates.Contains(window.SessionDate))
            {
                return StockChartSessionPhase.Extended;
            }
        }

        if (_trading.ClosedDates.Count > 0)
        {
            var date = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(timestampUtc, _timeZone).DateTime);
            if (_trading.ClosedDates.Contains(date))
            {
                return StockChartSessionPhase.Closed;
            }
        }

        return StockChartSessionPhase.Unknown;
    }

    /// <summary>
    /// Unknown and Closed timestamps count as regular bars; only Extended is excluded.
    /// </summary>
    public bool IsRegularBar(DateTimeOffset timestampUtc) => Classify(timestampUtc)
        is not StockChartSessionPhase.Extended;

    public IReadOnlyList<ChartSessionBand> GetExtendedHoursSegments(DateTimeOffset bucketStartUtc, TimeSpan interval)
    {
        if (interval <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(interval));
        }

        if (!HasKnownHours)
        {
            return [];
        }

        var bucketEndUtc = bucketStartUtc.Add(interval);
        List<(DateTimeOffset Start, DateTimeOffset End)> extended = [];
        foreach (var trading in _trading.Windows)
        {
            if (!_regular.KnownDates.Contains(trading.SessionDate))
            {
                continue;
            }

            // Clips the trading window to the half-open bucket, and skips it when the overlap is
            // empty.
            var cursor = trading.StartUtc > bucketStartUtc ? trading.StartUtc : bucketStartUtc;
            var end = trading.EndUtc < bucketEndUtc ? trading.EndUtc : bucketEndUtc;
            if (cursor >= end)
            {
                continue;
            }

            // Walks regular windows in start order, adds each gap before one as extended time, and
            // moves the cursor past that window; the early break relies on the sort done in
            // Compile. For example, a one-hour bucket from 09:00 with trading 04:00–20:00 and
            // regular 09:30–16:00 yields 09:00–09:30, then the cursor jumps to 16:00, past the
            // bucket end.
            foreach (var regular in _regular.Windows)
            {
                if (regular.EndUtc <= cursor)
                {
                    continue;
                }

                if (regular.StartUtc >= end)
                {
                    break;
                }

                if (regular.StartUtc > cursor)
                {
                    extended.Add((cursor, regular.StartUtc));
                }

                if (regular.EndUtc > cursor)
                {
                    cursor = regular.EndUtc;
                }

                if (cursor >= end)
                {
                    break;
                }
            }

            if (cursor < end)
            {
                extended.Add((cursor, end));
            }
        }

        if (extended.Count == 0)
        {
            return [];
        }

        // Ranges from separate trading windows may overlap or touch; after sorting, such ranges
        // merge into one band.
        extended.Sort((left, right) => left.Start.CompareTo(right.Start));
        var result = new List<ChartSessionBand>();
        var current = extended[0];
        for (var index = 1; index < extended.Count; index++)
        {
            var next = extended[index];
            if (next.Start <= current.End)
            {
                if (next.End > current.End)
                {
                    current.End = next.End;
                }

                continue;
            }

            Flush(current);
            current = next;
        }

        Flush(current);
        return result;

        // Expresses a range as fractions of the interval from the bucket start, so 09:00–09:30 in
        // a one-hour bucket from 09:00 becomes 0 to 0.5.
        void Flush((DateTimeOffset Start, DateTimeOffset End) range) => result.Add(new(
            (range.Start - bucketStartUtc).Ticks / (double)interval.Ticks,
            (range.End - bucketStartUtc).Ticks / (double)interval.Ticks));
    }

    /// <summary>
    /// Half-open range: a timestamp equal to the window end is outside this window.
    /// </summary>
    private static bool Contains(MarketSessionWindow window, DateTimeOffset timestampUtc) =>
        timestampUtc >= window.StartUtc && timestampUtc < window.EndUtc;

    private static Calendar Compile(ResolvedInstrument instrument, string schedule)
    {
        HashSet<DateOnly> known = [];
        HashSet<DateOnly> closed = [];
        List<MarketSessionWindow> windows = [];
        Dictionary<DateOnly, List<string>> byDate = [];

        // Entries are a yyyyMMdd date, a colon and the hours text. Entries without a parsable date
        // prefix are dropped, and several entries for one date are grouped.
        foreach (var entry in schedule.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var separator = entry.IndexOf(':');
            if (separator > 0 && DateOnly.TryParseExact(
                    entry[..separator], "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var date))
            {
                if (!byDate.TryGetValue(date, out var values))
                {
                    byDate[date] = values = [];
                }

                values.Add(entry[(separator + 1)..].Trim());
            }
        }

        // Putting the schedule in LiquidHours lets the regular-session resolver build windows for
        // either schedule.
        var daySchedule = instrument with { LiquidHours = schedule };
        foreach (var (date, entries) in byDate)
        {
            var isClosed = entries.Any(entry => entry.Equals("CLOSED", StringComparison.OrdinalIgnoreCase));
            // A date marked CLOSED that also has hours is left out entirely, so it is neither
            // known nor closed.
            if (isClosed && entries.Any(entry => !entry.Equals("CLOSED", StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            if (isClosed)
            {
                _ = known.Add(date);
                _ = closed.Add(date);
                continue;
            }

            // A date whose hours yield no windows is not added to the known dates.
            var dailyWindows = MarketSessionResolver.GetRegularSessionWindows(daySchedule, date);
            if (dailyWindows.Count > 0)
            {
                _ = known.Add(date);
                windows.AddRange(dailyWindows);
            }
        }

        return new Calendar(known, closed, windows.OrderBy(window => window.StartUtc).ToArray());
    }

    private sealed record Calendar(
        HashSet<DateOnly> KnownDates,
        HashSet<DateOnly> ClosedDates,
        IReadOnlyList<MarketSessionWindow> Windows)
    {
        public static Calendar Empty { get; } = new([], [], Array.Empty<MarketSessionWindow>());
    }
}
