using TALRIVO.Domain;

namespace DorneRa.Desktop;

public static class ChartBarMaterializer
{
    // Upper bound on the bars presented for a tracked session, so a session that has accumulated
    // more history than a short fixed window is not cut at the left end of the chart.
    public const int SessionMaxBars = 30_000;

    // The chart presents the union of archived history and resident bars collected while
    // connected, keeping the better bar per timestamp. Without any bars, the tape is collapsed
    // into 5-second bars so the latest transaction is still visible.
    public static IReadOnlyList<RealtimeBarSnapshot> ForTrackedSession(InstrumentRuntimeState state, IReadOnlyList<RealtimeBarSnapshot>? archived = null, DateTimeOffset? nowUtc = null)
    {
        var calendar = new InstrumentSessionCalendar(state.Instrument);
        var feeds = state.Preferences.Feeds;
        // When the calendar returns overnight display windows, only those windows decide
        // visibility; otherwise the plain session calendar does.
        IReadOnlyList<MarketSessionWindow>? shown = calendar.OvernightDisplayWindows(feeds, nowUtc ?? DateTimeOffset.UtcNow);
        bool IsShown(DateTimeOffset at) => shown != null
            ? shown.Any(window => at >= window.StartUtc && at < window.EndUtc)
            : calendar.Includes(feeds, at);
        var byTime = new Dictionary<DateTimeOffset, RealtimeBarSnapshot>();
        // Archived bars come first, so a resident bar at the same timestamp replaces an archived
        // one only when MarketBarQuality.ShouldReplace prefers it.
        foreach (var bar in (archived ?? Array.Empty<RealtimeBarSnapshot>()).Concat(state.Bars))
        {
            if (!IsShown(bar.TimestampUtc)) continue;
            if (!byTime.TryGetValue(bar.TimestampUtc, out var existing) || MarketBarQuality.ShouldReplace(existing, bar))
                byTime[bar.TimestampUtc] = bar;
        }
        // Bars are sorted before trimming so TakeLast keeps the newest 30,000 timestamps.
        if (byTime.Count > 0) return byTime.Values.OrderBy(b => b.TimestampUtc).TakeLast(SessionMaxBars).ToArray();
        // Tape bars are built before filtering, so fewer than SessionMaxBars may remain once
        // hidden buckets are dropped.
        return FromTape(state, SessionMaxBars, barSeconds: 5).Where(b => IsShown(b.TimestampUtc)).ToArray();
    }

    // `maxBars` defaults to 720.
    public static IReadOnlyList<RealtimeBarSnapshot> FromRuntimeState(InstrumentRuntimeState state, int maxBars = 720, int barSeconds = 5)
    {
        // Any resident bar at all suppresses the tape fallback, even if the tape holds newer
        // trades.
        if (state.Bars.Count > 0)
            // Bars from the runtime pipeline. Prefer them over coarsening raw trades.
            return state.Bars.OrderBy(bar => bar.TimestampUtc).TakeLast(maxBars).ToArray();
        return FromTape(state, maxBars, barSeconds);
    }

    // Collapse the final trade window into candlestick bars. Both last-price and the
    // size-weighted average are retained so the desktop can present either basis.
    public static IReadOnlyList<RealtimeBarSnapshot> FromTape(InstrumentRuntimeState state, int maxBars = 720, int barSeconds = 5)
    {
        // A non-positive width would divide by zero in FloorToBucket, so it returns empty instead.
        if (state.Tape.Count == 0 || barSeconds <= 0) return Array.Empty<RealtimeBarSnapshot>();
        return state.Tape
            .Where(trade => trade.Price > 0m)
            .OrderBy(trade => trade.TimestampUtc)
            .GroupBy(trade => FloorToBucket(trade.TimestampUtc, barSeconds))
            .Select(group =>
            {
                var trades = group.OrderBy(trade => trade.TimestampUtc).ToArray();
                var open = trades.First().Price;
                var close = trades.Last().Price;
                var volume = trades.Sum(t => t.Size);
                // With zero total size the average falls back to the close; for example trades 10
                // x 2 and 12 x 1 give (20 + 12) / 3 ≈ 10.67.
                var wap = volume > 0m ? trades.Sum(t => t.Price * t.Size) / volume : close;
                return new RealtimeBarSnapshot
                {
                    InstrumentKey = state.Instrument.StableKey,
                    Source = MarketTradeSource.IbTimeAndSales,
                    IsPartial = true,
                    TimestampUtc = DateTimeOffset.FromUnixTimeSeconds(group.Key),
                    Open = open,
                    High = trades.Max(t => t.Price),
                    Low = trades.Min(t => t.Price),
                    Close = close,
                    Wap = wap,
                    Volume = decimal.ToInt64(decimal.Round(volume, 0, MidpointRounding.AwayFromZero)),
                    TradeCount = trades.Length,
                };
            })
            .TakeLast(maxBars)
            .ToArray();
    }

    // Fixed-width UTC buckets.
    private static long FloorToBucket(DateTimeOffset timestampUtc, int barSeconds)
    {
        // For pre-1970 times the remainder is negative, so the bucket rounds up toward zero rather
        // than down.
        var seconds = timestampUtc.ToUnixTimeSeconds();
        return seconds - (seconds % barSeconds);
    }
}
