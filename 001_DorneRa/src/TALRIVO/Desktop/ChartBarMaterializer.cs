/*
 * Builds chart bars for one instrument, preferring bars already stored in the runtime state and
 * otherwise aggregating its trade tape into fixed-width time buckets. Each tape bucket becomes one
 * OHLC bar with volume-weighted price, size total and trade count; both paths return at most
 * maxBars, oldest first.
 */
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

public static class ChartBarMaterializer
{
    public static IReadOnlyList<RealtimeBarSnapshot> FromRuntimeState(InstrumentRuntimeState state, int maxBars = 720, int barSeconds = 5)
    {
        // Stored bars are only sorted and trimmed, never rebuilt from the tape.
        if (state.Bars.Count > 0)
        {
            return state.Bars
                .OrderBy(static bar => bar.TimestampUtc)
                .TakeLast(maxBars)
                .ToArray();
        }

        return FromTape(state, maxBars, barSeconds);
    }

    public static IReadOnlyList<RealtimeBarSnapshot> FromTape(InstrumentRuntimeState state, int maxBars = 720, int barSeconds = 5)
    {
        // A zero bucket width would divide by zero in FloorToBucket, so it returns empty instead.
        if (state.Tape.Count == 0 || barSeconds <= 0)
        {
            return Array.Empty<RealtimeBarSnapshot>();
        }

        return state.Tape
            .Where(trade => trade.Price > 0)
            .OrderBy(trade => trade.TimestampUtc)
            .GroupBy(trade => FloorToBucket(trade.TimestampUtc, barSeconds))
            .Select(group =>
            {
                var trades = group.OrderBy(trade => trade.TimestampUtc).ToArray();
                var open = trades.First().Price;
                var close = trades.Last().Price;
                var totalSize = trades.Sum(static trade => trade.Size);
                // If the sizes total zero, the weighted price would divide by zero, so it falls
                // back to the close.
                var wap = totalSize > 0
                    ? trades.Sum(static trade => trade.Price * trade.Size) / totalSize
                    : close;

                return new RealtimeBarSnapshot
                {
                    InstrumentKey = state.Instrument.StableKey,
                    TimestampUtc = DateTimeOffset.FromUnixTimeSeconds(group.Key),
                    Open = open,
                    High = trades.Max(static trade => trade.Price),
                    Low = trades.Min(static trade => trade.Price),
                    Close = close,
                    Wap = wap,
                    Volume = decimal.ToInt64(decimal.Round(totalSize, 0, MidpointRounding.AwayFromZero)),
                    TradeCount = trades.Length
                };
            })
            .TakeLast(maxBars)
            .ToArray();
    }

    private static long FloorToBucket(DateTimeOffset timestampUtc, int barSeconds)
    {
        var seconds = timestampUtc.ToUnixTimeSeconds();
        // Snaps down to the bucket start, for example 1003 seconds with 5-second bars gives 1000.
        return seconds - (seconds % barSeconds);
    }
}
