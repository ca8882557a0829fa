using TALRIVO.Domain;

namespace TALRIVO.Persistence;

public enum MarketDataArchiveRecordKind
{
    Instrument, Quote, RealtimeBar, HistoricalRealtimeBar, HistoricalBar, DailyBar, TradePrint, MarketDepth
}

/// <summary>
/// One record bound for the market archive, carrying the payload of its kind. Context records
/// restate an instrument's runtime state and, like instrument records, reach only the replay
/// journal.
/// </summary>
public sealed record MarketDataArchiveRecord
{
    public MarketDataArchiveRecordKind Kind { get; init; }
    public bool IsContext { get; init; }
    public DateTimeOffset TimestampUtc { get; init; }
    public string InstrumentKey { get; init; } = string.Empty;
    public MarketIngressStamp? Ingress { get; init; }
    public ReplayInstrument? Instrument { get; init; }
    public QuoteTick? Quote { get; init; }
    public RealtimeBarSnapshot? RealtimeBar { get; init; }
    public HistoricalBarSnapshot? HistoricalBar { get; init; }
    public DailyBarSnapshot? DailyBar { get; init; }
    public TradePrint? TradePrint { get; init; }
    public MarketDepthSnapshot? MarketDepth { get; init; }

    public static MarketDataArchiveRecord FromMarketEvent(BrokerMarketEvent item)
    {
        item.Validate();
        var record = item.Quote is { } quote ? FromQuote(quote)
            : item.Bar is { } bar ? FromRealtimeBar(bar)
            : item.Trade is { } trade ? FromTradePrint(trade)
            : FromMarketDepth(item.Depth!);
        return record with { Ingress = item.Ingress };
    }

    public static MarketDataArchiveRecord FromQuote(QuoteTick quote) =>
        new() { Kind = MarketDataArchiveRecordKind.Quote, TimestampUtc = quote.TimestampUtc, InstrumentKey = quote.InstrumentKey, Quote = quote };

    public static MarketDataArchiveRecord FromRealtimeBar(RealtimeBarSnapshot bar) =>
        new() { Kind = MarketDataArchiveRecordKind.RealtimeBar, TimestampUtc = bar.TimestampUtc, InstrumentKey = bar.InstrumentKey, RealtimeBar = bar };

    public static MarketDataArchiveRecord FromHistoricalRealtimeBar(RealtimeBarSnapshot bar) =>
        FromRealtimeBar(bar) with { Kind = MarketDataArchiveRecordKind.HistoricalRealtimeBar };

    public static MarketDataArchiveRecord FromHistoricalBar(HistoricalBarSnapshot bar) =>
        new() { Kind = MarketDataArchiveRecordKind.HistoricalBar, TimestampUtc = bar.TimestampUtc, InstrumentKey = bar.InstrumentKey, HistoricalBar = bar };

    public static MarketDataArchiveRecord FromDailyBar(DailyBarSnapshot bar) =>
        new() { Kind = MarketDataArchiveRecordKind.DailyBar, TimestampUtc = bar.TimestampUtc, InstrumentKey = bar.InstrumentKey, DailyBar = bar };

    public static MarketDataArchiveRecord FromTradePrint(TradePrint trade) =>
        new() { Kind = MarketDataArchiveRecordKind.TradePrint, TimestampUtc = trade.TimestampUtc, InstrumentKey = trade.InstrumentKey, TradePrint = trade };

    public static MarketDataArchiveRecord FromMarketDepth(MarketDepthSnapshot depth) =>
        new() { Kind = MarketDataArchiveRecordKind.MarketDepth, TimestampUtc = depth.TimestampUtc, InstrumentKey = depth.InstrumentKey, MarketDepth = depth };

    public static MarketDataArchiveRecord FromInstrument(
        ResolvedInstrument instrument,
        QuotePreferences preferences,
        IReadOnlyList<BenchmarkRelation>? benchmarks = null,
        bool isSystemInstrument = false,
        ReplayRuntimeStatus? runtimeStatus = null) =>
        new()
        {
            Kind = MarketDataArchiveRecordKind.Instrument,
            TimestampUtc = DateTimeOffset.UtcNow,
            InstrumentKey = instrument.StableKey,
            Instrument = new ReplayInstrument(instrument, preferences, benchmarks, isSystemInstrument, runtimeStatus)
        };

    /// <summary>
    /// The state's latest quote, bars, tape and depth, each marked as context.
    /// </summary>
    public static IEnumerable<MarketDataArchiveRecord> FromRuntimeContext(InstrumentRuntimeState state)
    {
        var records = new List<MarketDataArchiveRecord>();
        if (state.Quote is { } quote) records.Add(FromQuote(quote));
        records.AddRange(state.Bars.Select(FromRealtimeBar));
        records.AddRange(state.HistoricalBars.Select(FromHistoricalBar));
        records.AddRange(state.DailyBars.Select(FromDailyBar));
        records.AddRange(state.Tape.Select(FromTradePrint));
        if (state.MarketDepth is { } depth) records.Add(FromMarketDepth(depth));
        return records.Select(record => record with { IsContext = true });
    }

    /// <summary>
    /// The event is available when it was received, or now when it carries no ingress stamp.
    /// </summary>
    public ReplayEvent ToReplayEvent() => new()
    {
        Ingress = Ingress,
        AvailableAtUtc = Ingress?.ReceivedAtUtc ?? DateTimeOffset.UtcNow,
        Kind = Kind switch
        {
            MarketDataArchiveRecordKind.Instrument => ReplayEventKind.Instrument,
            MarketDataArchiveRecordKind.Quote => ReplayEventKind.Quote,
            MarketDataArchiveRecordKind.RealtimeBar => ReplayEventKind.RealtimeBar,
            MarketDataArchiveRecordKind.HistoricalRealtimeBar => ReplayEventKind.HistoricalRealtimeBar,
            MarketDataArchiveRecordKind.HistoricalBar => ReplayEventKind.HistoricalBar,
            MarketDataArchiveRecordKind.DailyBar => ReplayEventKind.DailyBar,
            MarketDataArchiveRecordKind.TradePrint => ReplayEventKind.TradePrint,
            _ => ReplayEventKind.MarketDepth
        },
        InstrumentKey = InstrumentKey,
        IsContext = IsContext,
        Definition = Instrument,
        Quote = Quote,
        Bar = RealtimeBar,
        HistoricalBar = HistoricalBar,
        DailyBar = DailyBar,
        Trade = TradePrint,
        Depth = MarketDepth
    };
}
