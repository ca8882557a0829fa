/*
 * Immutable records describe a historical-ticks query and its reply. The request carries the query
 * settings and instrument identity, each tick record holds one timestamped sample of trade,
 * bid/ask or midpoint data, and the result keeps the three kinds in separate lists.
 */
namespace TALRIVO.IB.Transport.Official;

public sealed record OfficialIbHistoricalTicksRequest
{
    public string EndDateTime { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to 1000 ticks when the caller sets no count; no range is checked here.
    /// </summary>
    public int NumberOfTicks { get; init; } = 1000;
    /// <summary>
    /// Defaults to "Trades"; any string is accepted, since nothing here validates it.
    /// </summary>
    public string WhatToShow { get; init; } = "Trades";
    public bool UseRegularTradingHours { get; init; }
    public bool IgnoreSize { get; init; }
    public string InstrumentKey { get; init; } = string.Empty;
    public string InstrumentLabel { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to "historical-ticks", so a request built without an operation still carries that
    /// value.
    /// </summary>
    public string Operation { get; init; } = "historical-ticks";
}

public sealed record OfficialIbHistoricalTradeTick
{
    public long UnixTimeSeconds { get; init; }
    public decimal Price { get; init; }
    public decimal Size { get; init; }
    public string Exchange { get; init; } = string.Empty;
    public string SpecialConditions { get; init; } = string.Empty;
}

public sealed record OfficialIbHistoricalBidAskTick
{
    public long UnixTimeSeconds { get; init; }
    public decimal BidPrice { get; init; }
    public decimal AskPrice { get; init; }
    public decimal BidSize { get; init; }
    public decimal AskSize { get; init; }
}

public sealed record OfficialIbHistoricalMidpointTick
{
    public long UnixTimeSeconds { get; init; }
    public decimal Price { get; init; }
}

public sealed record OfficialIbHistoricalTicksResult
{
    /// <summary>
    /// Each list defaults to an empty array, so a result that fills only one kind of tick still
    /// exposes the other two as empty rather than null.
    /// </summary>
    public IReadOnlyList<OfficialIbHistoricalTradeTick> Trades { get; init; } = Array.Empty<OfficialIbHistoricalTradeTick>();
    public IReadOnlyList<OfficialIbHistoricalBidAskTick> BidAsk { get; init; } = Array.Empty<OfficialIbHistoricalBidAskTick>();
    public IReadOnlyList<OfficialIbHistoricalMidpointTick> Midpoints { get; init; } = Array.Empty<OfficialIbHistoricalMidpointTick>();
}
