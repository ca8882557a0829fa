namespace TALRIVO.Domain;

/// <summary>Where a trade print came from.</summary>
public enum MarketTradeSource
{
    Unknown = 0,
    IbTimeAndSales = 1,
    SentDeletion = 2
}

/// <summary>One five-second (or aggregated) bar of an instrument, starting at TimestampUtc.</summary>
public sealed record RealtimeBarSnapshot
{
    public string InstrumentKey { get; init; } = string.Empty;
    public DateTimeOffset TimestampUtc { get; init; }
    public decimal Open { get; init; }
    public decimal High { get; init; }
    public decimal Low { get; init; }
    public decimal Close { get; init; }
    public decimal Wap { get; init; }
    public long Volume { get; init; }
    public int TradeCount { get; init; }
    public MarketTradeSource Source { get; init; }
    public bool IsPartial { get; init; }
}

/// <summary>One bar returned by a historical data request.</summary>
public sealed record HistoricalBarSnapshot
{
    public string InstrumentKey { get; init; } = string.Empty;
    public DateTimeOffset TimestampUtc { get; init; }
    public string BarSize { get; init; } = string.Empty;
    public string WhatToShow { get; init; } = string.Empty;
    public bool UseRegularTradingHours { get; init; }
    public decimal Open { get; init; }
    public decimal High { get; init; }
    public decimal Low { get; init; }
    public decimal Close { get; init; }
    public decimal Wap { get; init; }
    public long Volume { get; init; }
    public int TradeCount { get; init; }
}

/// <summary>One daily session bar of an instrument.</summary>
public sealed record DailyBarSnapshot
{
    public string InstrumentKey { get; init; } = string.Empty;
    public DateOnly Date { get; init; }
    public DateTimeOffset TimestampUtc { get; init; }
    public decimal Open { get; init; }
    public decimal High { get; init; }
    public decimal Low { get; init; }
    public decimal Close { get; init; }
    public long Volume { get; init; }
}

/// <summary>One trade print from time and sales.</summary>
public sealed record TradePrint
{
    public string InstrumentKey { get; init; } = string.Empty;
    public DateTimeOffset TimestampUtc { get; init; }
    public decimal Price { get; init; }
    public decimal Size { get; init; }
    public string Exchange { get; init; } = string.Empty;
    public string SpecialConditions { get; init; } = string.Empty;
    public MarketTradeSource Source { get; init; }
    public string? ObservationId { get; init; }
    public DateTimeOffset ReceivedAtUtc { get; init; }
    public string? RequestedExchange { get; init; }
    public string? PrimaryExchange { get; init; }
    public TradeQualificationEvidence? QualificationEvidence { get; init; }
}

/// <summary>One numbered row of a market depth book; a missing side reads as zero.</summary>
public sealed record MarketDepthLevel
{
    public int Position { get; init; }
    public decimal BidPrice { get; init; }
    public decimal BidSize { get; init; }
    public decimal AskPrice { get; init; }
    public decimal AskSize { get; init; }
}

/// <summary>Full book of an instrument at TimestampUtc; a reset carries no levels.</summary>
public sealed record MarketDepthSnapshot
{
    public string InstrumentKey { get; init; } = string.Empty;
    public DateTimeOffset TimestampUtc { get; init; }
    public IReadOnlyList<MarketDepthLevel> Levels { get; init; } = Array.Empty<MarketDepthLevel>();
    public bool IsReset { get; init; }
}
