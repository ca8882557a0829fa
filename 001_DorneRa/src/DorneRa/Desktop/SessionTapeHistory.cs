/*
 * Pages backward through an instrument's quote tape for one session, merging trade prints or bars
 * from the archive store with those still held in the instrument's live state. ResolveSession
 * yields the session windows, and ReadPageAsync walks them newest first in time slices, calling
 * ReadTradesAsync or ReadBarsAsync for each slice until enough rows collect. Both readers split a
 * slice at day boundaries with SplitDays, drop duplicate copies, filter through TradePricePolicy
 * and return rows newest first. Each Page carries the cursor to pass back as the next call's
 * before.
 */
using TALRIVO.Application;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

internal sealed class SessionTapeHistory
{
    /// <summary>
    /// Zone in which archived trades and realtime bars are keyed by day, and the fallback when the
    /// instrument calendar gives no zone.
    /// </summary>
    private static readonly TimeZoneInfo ArchiveZone = WorkspaceTimeZone
        .Resolve(WorkspaceTimeZone.DefaultId);
    /// <summary>
    /// Largest slice one page read asks for at once; trade reads start smaller and grow toward it.
    /// </summary>
    private static readonly TimeSpan MaxSlice = TimeSpan.FromMinutes(10);
    private DailySqliteMarketDataArchiveStore archive;

    public SessionTapeHistory(DailySqliteMarketDataArchiveStore archive)
    {
        this.archive = archive;
    }

    /// <summary>
    /// Returns the session windows for the display date of now, following the extended-session
    /// preference.
    /// </summary>
    internal static IReadOnlyList<MarketSessionWindow> ResolveSession(
        InstrumentRuntimeState state,
        DateTimeOffset now)
    {
        var calendar = new InstrumentSessionCalendar(state.Instrument);
        var zone = calendar.TimeZone ?? ArchiveZone;
        var date = calendar.DisplayDate(now);
        var day = calendar.Day(state.Preferences.Feeds.ExtendedSessionEnabled, date);
        // When the calendar does not know the day, the whole date from midnight to midnight in the
        // instrument zone becomes one window.
        if (!day.Known)
        {
            return [new MarketSessionWindow(date, Midnight(date, zone), Midnight(date.AddDays(1), zone))];
        }
        return day.Windows;
    }

    /// <summary>
    /// Row count at which ReadPageAsync stops; the last slice is added whole, so a page can hold
    /// more.
    /// </summary>
    private const int MinimumPageRows = 32;

    /// <summary>
    /// Reads backward from before, clamping the cursor to each window's end so gaps between windows
    /// are skipped. With an empty session, floor equals before, nothing is read, and an empty page
    /// with no more rows is returned.
    /// </summary>
    internal async Task<Page> ReadPageAsync(
        InstrumentRuntimeState state,
        QuoteTapeDisplayMode mode,
        IReadOnlyList<MarketSessionWindow> session,
        DateTimeOffset before,
        CancellationToken token)
    {
        var rows = new List<Entry>();
        var cursor = before;
        // Trades start at 30-second slices, while bars use the full ten minutes from the start.
        var slice = mode == QuoteTapeDisplayMode.Trades ? TimeSpan.FromSeconds(30) : MaxSlice;
        var floor = session.FirstOrDefault()?.StartUtc ?? before;
        foreach (var window in session.Reverse())
        {
            cursor = Min(cursor, window.EndUtc);
            // No window is read below floor, the first window's start.
            var start = window.StartUtc > floor ? window.StartUtc : floor;
            while (cursor > start)
            {
                token.ThrowIfCancellationRequested();
                var from = cursor - slice > start ? cursor - slice : start;
                rows.AddRange(mode == QuoteTapeDisplayMode.Trades
                    ? await ReadTradesAsync(state, from, cursor, token)
                    : await ReadBarsAsync(state, from, cursor, token));
                cursor = from;
                if (rows.Count >= MinimumPageRows)
                {
                    // Before is the cursor for the next call, and more remains only while the
                    // cursor is above floor.
                    return new Page(rows, cursor, cursor > floor);
                }
                if (slice < MaxSlice)
                {
                    // Trade slices grow fourfold after each step that leaves the page short: 30 s,
                    // 120 s, 480 s, then capped at 600 s.
                    slice = TimeSpan.FromSeconds(Math.Min(slice.TotalSeconds * 4, MaxSlice.TotalSeconds));
                }
            }
        }
        // Running out of windows exhausts the session, so the cursor is set to floor.
        return new Page(rows, floor, false);
    }

    private async Task<IEnumerable<Entry>> ReadTradesAsync(
        InstrumentRuntimeState state,
        DateTimeOffset from,
        DateTimeOffset to,
        CancellationToken token)
    {
        var stored = new List<TradePrint>();
        foreach (var (day, start, end) in SplitDays(from, to, ArchiveZone))
        {
            await foreach (var trade in archive.ReadTradePrintsAsync(
                day,
                state.Instrument.StableKey,
                start,
                end,
                token))
            {
                // Keeps the range half-open, so a print exactly at end is left to the neighbouring
                // slice.
                if (trade.TimestampUtc < end)
                {
                    stored.Add(trade);
                }
            }
        }

        // The SkipWhile/TakeWhile pair takes one contiguous run of Tape, which matches [from, to)
        // only when Tape is ordered newest first; OtherOperations are filtered directly.
        var current = state.Tape.SkipWhile(t => t.TimestampUtc >= to)
            .TakeWhile(t => t.TimestampUtc >= from)
            .Concat(state.OtherOperations.Where(t => t.TimestampUtc >= from && t.TimestampUtc < to)).ToArray();
        // Archived prints carry no original identity, so one whose time, price, size and exchange
        // match a live print is that print: the live copy, which keeps its identity, stands for it.
        var live = current.Select(LegacyTradeKey).ToHashSet();
        stored.RemoveAll(t => live.Contains(LegacyTradeKey(t)));
        stored.AddRange(current);
        // Prints sharing a non-empty original identity collapse to one, preferring a copy with
        // qualification evidence, then the latest received.
        var deletions = stored.Where(t => TradePricePolicy.OriginalIdentity(t).Length > 0)
            .GroupBy(TradePricePolicy.OriginalIdentity, StringComparer.Ordinal)
            .Select(group => group.OrderByDescending(t => t.QualificationEvidence != null)
                .ThenByDescending(t => t.ReceivedAtUtc)
                .First());
        // Within each whole second, a sent deletion that is eligible or carries evidence hides
        // every other print of that second, leaving only the deletions.
        return deletions
            .Concat(stored.Where(t => TradePricePolicy.OriginalIdentity(t).Length == 0))
            .GroupBy(t => t.TimestampUtc.ToUnixTimeSeconds())
            .SelectMany(group => !group.Any(t => t.Source == MarketTradeSource.SentDeletion &&
                    (TradePricePolicy.IsEligible(t) || t.QualificationEvidence != null))
                ? (IEnumerable<TradePrint>)group
                : group.Where(t => t.Source == MarketTradeSource.SentDeletion))
            .Where(TradePricePolicy.IsEligible)
            .OrderByDescending(t => t.TimestampUtc)
            .ThenByDescending(t => t.ReceivedAtUtc)
            .Select(t => new Entry(t.TimestampUtc, t.Price, t.Size))
            .ToArray();
    }

    private static (DateTimeOffset Timestamp, decimal Price, decimal Size, string Exchange) LegacyTradeKey(
        TradePrint trade) => (trade.TimestampUtc, trade.Price, trade.Size, trade.Exchange);

    /// <summary>
    /// Merges archived realtime bars, restored bars and live bars for [from, to); restored bars are
    /// read by UTC day, the others by archive-zone day.
    /// </summary>
    private async Task<IEnumerable<Entry>> ReadBarsAsync(
        InstrumentRuntimeState state,
        DateTimeOffset from,
        DateTimeOffset to,
        CancellationToken token)
    {
        var stored = new List<RealtimeBarSnapshot>();
        foreach (var (day, start, end) in SplitDays(from, to, ArchiveZone))
        {
            await foreach (var bar in archive.ReadRealtimeBarsAsync(
                day,
                state.Instrument.StableKey,
                start,
                end,
                token))
            {
                if (bar.TimestampUtc < end)
                {
                    stored.Add(bar);
                }
            }
        }
        foreach (var (day, start, end) in SplitDays(from, to, TimeZoneInfo.Utc))
        {
            await foreach (var bar in archive.ReadRestoredRealtimeBarsAsync(
                day,
                state.Instrument.StableKey,
                start,
                end,
                token))
            {
                if (bar.TimestampUtc < end)
                {
                    stored.Add(bar);
                }
            }
        }

        var current = state.Bars.SkipWhile(b => b.TimestampUtc >= to)
            .TakeWhile(b => b.TimestampUtc >= from);
        // Bars with equal timestamps collapse to the one with the highest MarketBarQuality
        // priority, and only eligible bars with volume remain.
        return current.Concat(stored)
            .GroupBy(b => b.TimestampUtc)
            .Select(group => group.MaxBy(MarketBarQuality.Priority)!)
            .Where(b => TradePricePolicy.IsEligible(b) && b.Volume > 0)
            .OrderByDescending(b => b.TimestampUtc)
            .Select(b => new Entry(b.TimestampUtc, b.Close, b.Volume))
            .ToArray();
    }

    /// <summary>
    /// Cuts [from, to) at each midnight of zone into pieces labelled by local date. In UTC, 23:50
    /// to 00:10 gives (day one, 23:50, 00:00) and (day two, 00:00, 00:10); from at or after to
    /// gives nothing.
    /// </summary>
    private static IEnumerable<(DateOnly, DateTimeOffset, DateTimeOffset)> SplitDays(
        DateTimeOffset from,
        DateTimeOffset to,
        TimeZoneInfo zone)
    {
        while (from < to)
        {
            var day = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(from, zone).Date);
            var end = Min(to, Midnight(day.AddDays(1), zone));
            yield return (day, from, end);
            from = end;
        }
    }

    /// <summary>
    /// UTC instant of midnight on date, using the offset the zone reports for that wall-clock time.
    /// </summary>
    private static DateTimeOffset Midnight(DateOnly date, TimeZoneInfo zone)
    {
        var local = date.ToDateTime(TimeOnly.MinValue);
        return new DateTimeOffset(local, zone.GetUtcOffset(local)).ToUniversalTime();
    }

    private static DateTimeOffset Min(DateTimeOffset left, DateTimeOffset right) =>
        left < right ? left : right;

    /// <summary>
    /// Before is the exclusive upper bound for the next page's read.
    /// </summary>
    internal sealed record Page(IReadOnlyList<Entry> Rows, DateTimeOffset Before, bool HasMore);

    /// <summary>
    /// For bars, Price is the close and Size the volume.
    /// </summary>
    internal sealed record Entry(DateTimeOffset Time, decimal Price, decimal Size);
}
