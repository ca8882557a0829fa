/*
 * Builds trend channels for the mini price chart from realtime bars and declares the records the
 * chart uses for level labels and trade markers. Bars are aggregated to one-minute candles and
 * still-forming candles are dropped. Closes are then scaled so the first traded minute equals 100.
 * Channels are found on that scaled series, and their boundaries are converted back to prices.
 */
using Avalonia;
using Avalonia.Media;
using TALRIVO.Domain;

namespace DorneRa.Desktop.Controls;

internal sealed record MiniPriceChartLevel(
    string Kind,
    decimal Price,
    double Y,
    IBrush Brush,
    FormattedText Text);

internal sealed record MiniPriceChartPlacedLevel(
    MiniPriceChartLevel Level,
    MiniPriceChartLabelPlacement Placement);

public sealed record MiniPriceChartMarker(
    string Id,
    DateTimeOffset BarStartUtc,
    decimal Price,
    bool IsBuy,
    bool Simulated,
    string Description);

/// <summary>
/// Normalised base-100 channel, interpolated back to prices for rendering.
/// </summary>
public sealed record MiniPriceTrendChannel(
    DateTimeOffset StartUtc,
    DateTimeOffset EndUtc,
    TimeSpan DisplayInterval,
    decimal LowerStart,
    decimal LowerEnd,
    decimal UpperStart,
    decimal UpperEnd,
    decimal? BreakPrice,
    bool ExitsAbove)
{
    /// <summary>
    /// Channels are always computed on one-minute candles, whatever display interval is passed in.
    /// </summary>
    private static readonly TimeSpan Minute = TimeSpan.FromMinutes(1);

    internal static IReadOnlyList<MiniPriceTrendChannel> FromBars(
        IReadOnlyList<RealtimeBarSnapshot> bars,
        TimeSpan displayInterval)
    {
        // With no valid source timestamp, no candle can be judged complete, so no channels are
        // returned.
        if (NativeCandleAggregator.LatestValidSourceTimestamp(bars) is not { } latest)
        {
            return [];
        }

        // Candles still provisional relative to the latest source timestamp are removed, so
        // channels rest only on completed minutes.
        var minutes = NativeCandleAggregator.Aggregate(bars, Minute)
            .Where(bar => !NativeCandleAggregator.IsProvisional(bar.TimestampUtc, Minute, latest))
            .ToArray();
        if (Array.Find(minutes, HasTrade) is not { } firstTrade)
        {
            return [];
        }

        // If the first traded close is 250, a later close of 255 becomes 102.
        var basePrice = StableNumerics.ToDouble(firstTrade.Close);
        return Base100TrendChannels.Find(minutes, bar => bar.TimestampUtc, bar =>
                StableNumerics.ToDouble(bar.Close) / basePrice * 100.0, HasTrade)
            .Select(channel =>
            {
                // This reverses the scaling: 102 / 100 * 250 gives back 255.
                decimal Price(double normalized) => StableNumerics.ToDecimal(normalized / 100.0 * basePrice);
                // Both ends are placed 55 seconds into their minute. BreakPrice is the end
                // minute's close only when the channel has an exit.
                return new MiniPriceTrendChannel(
                    minutes[channel.FirstPivot].TimestampUtc.AddSeconds(55),
                    minutes[channel.End].TimestampUtc.AddSeconds(55),
                    displayInterval,
                    Price(channel.LowerAt(channel.FirstPivot)),
                    Price(channel.LowerAt(channel.End)),
                    Price(channel.UpperAt(channel.FirstPivot)),
                    Price(channel.UpperAt(channel.End)),
                    channel.Break == Base100TrendChannels.Exit.None ? null : minutes[channel.End].Close,
                    channel.Break == Base100TrendChannels.Exit.Above);
            })
            .ToArray();

        // A minute counts as traded if either its volume or its trade count is nonzero.
        static bool HasTrade(RealtimeBarSnapshot bar) =>
            bar.Volume != 0 || bar.TradeCount != 0;
    }
}
