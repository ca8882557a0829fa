/*
 * Folds a stream of price, size, string and generic field updates into one running quote and
 * returns a complete QuoteTick after every update. All four Apply overloads write into the same
 * properties, which persist across calls, so each snapshot combines the latest value of every
 * field seen so far. Field numbers that a switch does not handle leave state unchanged but still
 * produce a snapshot. Several pairs of field numbers feed the same property, so whichever of the
 * pair arrives last wins.
 */
using System.Globalization;
using TALRIVO.Domain;
using TALRIVO.IB.Transport.Official;

namespace TALRIVO.IB.Session;

/// <summary>
/// Accumulates native IB field updates into complete scanner quote snapshots.
/// Prices, sizes, aggregate trades and Generic Tick values are kept separate.
/// </summary>
public sealed class OfficialQuoteAccumulator
{
    /// <summary>
    /// Non-nullable values start at 0, while nullable ones stay null until their field first
    /// arrives, which separates "never received" from a real zero.
    /// </summary>
    public decimal Last { get; private set; }
    public decimal LastSize { get; private set; }
    public decimal Bid { get; private set; }
    public decimal Ask { get; private set; }
    public decimal BidSize { get; private set; }
    public decimal AskSize { get; private set; }
    public decimal? PreviousClose { get; private set; }
    public decimal? SessionHigh { get; private set; }
    public decimal? SessionLow { get; private set; }
    public decimal? Open { get; private set; }
    public decimal? Low13Week { get; private set; }
    public decimal? High13Week { get; private set; }
    public decimal? Low26Week { get; private set; }
    public decimal? High26Week { get; private set; }
    public decimal? Low52Week { get; private set; }
    public decimal? High52Week { get; private set; }
    public long? AverageVolume { get; private set; }
    public long Volume { get; private set; }
    public decimal? Shortable { get; private set; }
    public long? ShortableShares { get; private set; }
    public TradingHaltState HaltState { get; private set; } = TradingHaltState.Unknown;

    public QuoteTick Apply(string instrumentKey, OfficialIbPriceTick tick)
    {
        // The tick's Price is stored for any listed field regardless of its value, so a zero price
        // overwrites the previous one.
        switch (tick.Field)
        {
            case 1:
            case 66: Bid = tick.Price; break;
            case 2:
            case 67: Ask = tick.Price; break;
            case 4:
            case 68: Last = tick.Price; break;
            case 9:
            case 75: PreviousClose = tick.Price; break;
            case 6:
            case 72: SessionHigh = tick.Price; break;
            case 7:
            case 73: SessionLow = tick.Price; break;
            case 14: Open = tick.Price; break;
            case 15: Low13Week = tick.Price; break;
            case 16: High13Week = tick.Price; break;
            case 17: Low26Week = tick.Price; break;
            case 18: High26Week = tick.Price; break;
            case 19: Low52Week = tick.Price; break;
            case 20: High52Week = tick.Price; break;
        }
        return Snapshot(instrumentKey, tick.TimestampUtc);
    }

    public QuoteTick Apply(string instrumentKey, OfficialIbSizeTick tick)
    {
        switch (tick.Field)
        {
            case 0:
            case 69: BidSize = tick.Size; break;
            case 3:
            case 70: AskSize = tick.Size; break;
            case 5:
            case 71: LastSize = tick.Size; break;
            case 8:
            // Volume fields are converted to long, unlike the decimal sizes above.
            case 74: Volume = Convert.ToInt64(tick.Size); break;
            case 21: AverageVolume = Convert.ToInt64(tick.Size); break;
            case 89: ShortableShares = Convert.ToInt64(tick.Size); break;
        }
        return Snapshot(instrumentKey, tick.TimestampUtc);
    }

    public QuoteTick Apply(string instrumentKey, OfficialIbStringTick tick)
    {
        // Field 48 updates last trade and volume from its payload and stamps the snapshot with the
        // tick time. Fields 45 and 88 change no state; when their value parses as an integer, the
        // snapshot is timestamped with that Unix-seconds value instead, otherwise the tick time is
        // used.
        if (tick.Field == 48)
            ApplyRtVolume(tick.Value);
        else if (tick.Field is 45 or 88 && long.TryParse(tick.Value, out var epoch))
            return Snapshot(instrumentKey, DateTimeOffset.FromUnixTimeSeconds(epoch));
        return Snapshot(instrumentKey, tick.TimestampUtc);
    }

    public QuoteTick Apply(string instrumentKey, OfficialIbGenericTick tick)
    {
        // Generic values 0, 1 and 2 map to specific halt states; any other value resets the state
        // to Unknown.
        if (tick.Field is 49 or 90)
            HaltState = tick.Value switch
            {
                0 => TradingHaltState.NotHalted,
                1 => TradingHaltState.GeneralHalt,
                2 => TradingHaltState.VolatilityHalt,
                _ => TradingHaltState.Unknown
            };
        else if (tick.Field == 46)
            Shortable = Convert.ToDecimal(tick.Value, CultureInfo.InvariantCulture);
        return Snapshot(instrumentKey, tick.TimestampUtc);
    }

    private void ApplyRtVolume(string payload)
    {
        // Entries are split on semicolons and trimmed; index 0 is read as price, 1 as size and 3
        // as volume, so a payload of "10.5;100;x;5000" sets Last 10.5, LastSize 100 and Volume
        // 5000.
        var parts = payload.Split(';', StringSplitOptions.TrimEntries);
        // With fewer than four entries the payload is ignored entirely; otherwise each entry is
        // parsed on its own, and one that fails leaves its previous value unchanged.
        if (parts.Length < 4) return;
        if (decimal.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var last))
            Last = last;
        if (decimal.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var size))
            LastSize = size;
        if (long.TryParse(parts[3], out var volume))
            Volume = volume;
    }

    /// <summary>
    /// A new QuoteTick is built from the current properties on each call, so later updates do not
    /// alter snapshots already returned.
    /// </summary>
    private QuoteTick Snapshot(string instrumentKey, DateTimeOffset timestampUtc) => new()
    {
        InstrumentKey = instrumentKey,
        TimestampUtc = timestampUtc,
        Last = Last,
        LastSize = LastSize,
        Bid = Bid,
        Ask = Ask,
        BidSize = BidSize,
        AskSize = AskSize,
        PreviousClose = PreviousClose,
        SessionHigh = SessionHigh,
        SessionLow = SessionLow,
        Open = Open,
        Low13Week = Low13Week,
        High13Week = High13Week,
        Low26Week = Low26Week,
        High26Week = High26Week,
        Low52Week = Low52Week,
        High52Week = High52Week,
        AverageVolume = AverageVolume,
        Volume = Volume,
        Shortable = Shortable,
        ShortableShares = ShortableShares,
        HaltState = HaltState
    };
}
