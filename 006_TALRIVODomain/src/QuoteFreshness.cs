namespace TALRIVO.Domain;

/// <summary>Observation time of each quote component.</summary>
public sealed record QuoteComponentTimestamps
{
    public DateTimeOffset? Bid { get; init; }
    public DateTimeOffset? Ask { get; init; }
    public DateTimeOffset? BidSize { get; init; }
    public DateTimeOffset? AskSize { get; init; }
    public DateTimeOffset? Last { get; init; }
    public DateTimeOffset? LastSize { get; init; }
    public DateTimeOffset? Volume { get; init; }
    public DateTimeOffset? Open { get; init; }
    public DateTimeOffset? SessionHigh { get; init; }
    public DateTimeOffset? SessionLow { get; init; }
}

public static class QuoteFreshness
{
    /// <summary>Every price/size component must be live. A static cached size cannot stay fresh because the tick timestamp changed.</summary>
    public static bool Book(QuoteTick quote, DateTimeOffset now, TimeSpan maximumAge, bool requireSizes = true)
    {
        if (!Fresh(quote.TimestampUtc, now, maximumAge)) return false;
        var timestamps = quote.Components;
        // With no per-component timestamps, only the tick time decides.
        return timestamps is null || (Fresh(timestamps.Bid, now, maximumAge) && Fresh(timestamps.Ask, now, maximumAge) &&
            (!requireSizes || (Fresh(timestamps.BidSize, now, maximumAge) && Fresh(timestamps.AskSize, now, maximumAge))));
    }

    public static IReadOnlyList<string> MissingBookComponents(QuoteTick quote, DateTimeOffset now, TimeSpan maximumAge)
    {
        var timestamps = quote.Components;
        // Without component timestamps nothing is listed, even when the tick itself is stale.
        if (timestamps is null) return Array.Empty<string>();
        (string Name, DateTimeOffset? Timestamp)[] components =
        [
            ("bid", timestamps.Bid), ("ask", timestamps.Ask),
            ("bid size", timestamps.BidSize), ("ask size", timestamps.AskSize)
        ];
        return components.Where(item => !Fresh(item.Timestamp, now, maximumAge))
            .Select(item => item.Name).ToArray();
    }

    /// <summary>Last price needs a live quote and its own live timestamp.</summary>
    public static bool Last(QuoteTick quote, DateTimeOffset now, TimeSpan maximumAge) =>
        Fresh(quote.TimestampUtc, now, maximumAge) && Fresh(LastAt(quote), now, maximumAge);

    /// <summary>
    /// When Components exists, a missing Last timestamp stays null and is not replaced by the tick
    /// time.
    /// </summary>
    public static DateTimeOffset? LastAt(QuoteTick quote) => quote.Components is { } timestamps ? timestamps.Last : quote.TimestampUtc;

    public static DateTimeOffset? VolumeAt(QuoteTick quote) => quote.Components is { } timestamps ? timestamps.Volume : quote.TimestampUtc;
    /// <summary>
    /// Unlike LastAt and VolumeAt, a null component here falls back to the tick time even when
    /// Components exists.
    /// </summary>
    public static DateTimeOffset? OpenAt(QuoteTick quote) => quote.Components?.Open ?? quote.TimestampUtc;
    public static DateTimeOffset? SessionHighAt(QuoteTick quote) => quote.Components?.SessionHigh ?? quote.TimestampUtc;
    public static DateTimeOffset? SessionLowAt(QuoteTick quote) => quote.Components?.SessionLow ?? quote.TimestampUtc;

    /// <summary>
    /// True when the newest five-second bar started at most ten seconds (two bar periods) before
    /// now and not after it.
    /// </summary>
    public static bool BarHeartbeat(IReadOnlyList<RealtimeBarSnapshot> bars, DateTimeOffset now) =>
        bars.Count > 0 && Fresh(bars.Max(bar => bar.TimestampUtc), now, TimeSpan.FromSeconds(10));

    /// <summary>True when the quote carries any market value: a last, bid or ask above zero.</summary>
    public static bool HasMarketObservation(QuoteTick quote) => quote.Last > 0m || quote.Bid > 0m || quote.Ask > 0m;

    /// <summary>
    /// Zero or negative maximumAge, a missing or default timestamp, or a timestamp later than now
    /// all count as stale. Exactly maximumAge old is still fresh.
    /// </summary>
    public static bool Fresh(DateTimeOffset? timestamp, DateTimeOffset now, TimeSpan maximumAge) =>
        maximumAge > TimeSpan.Zero && timestamp is { } value && value != default && value <= now && now - value <= maximumAge;
}
