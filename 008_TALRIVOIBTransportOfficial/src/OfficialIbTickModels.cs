namespace TALRIVO.IB.Transport.Official;

/// <summary>
/// Native IB market callbacks as the transport streams them. RequestId is the id the matching
/// Subscribe method returned; field and side codes are IB's own.
/// </summary>
public sealed record OfficialIbPriceTick(int RequestId, int Field, decimal Price, DateTimeOffset TimestampUtc) : OfficialIbMarketTick;
public sealed record OfficialIbSizeTick(int RequestId, int Field, decimal Size, DateTimeOffset TimestampUtc) : OfficialIbMarketTick;
public sealed record OfficialIbStringTick(int RequestId, int Field, string Value, DateTimeOffset TimestampUtc) : OfficialIbMarketTick;
public sealed record OfficialIbGenericTick(int RequestId, int Field, double Value, DateTimeOffset TimestampUtc) : OfficialIbMarketTick;
/// <summary>Side 1 is bid, 0 ask; operation 0 inserts, 1 updates, 2 deletes the row at Position.</summary>
public sealed record OfficialIbDepthTick(
    int RequestId, int Position, int Operation, int Side, decimal Price, decimal Size, DateTimeOffset TimestampUtc,
    string MarketMaker = "") : OfficialIbMarketTick;
public sealed record OfficialIbTradeTick(
    int RequestId, DateTimeOffset TimestampUtc, decimal Price, decimal Size, string Exchange, string SpecialConditions) : OfficialIbMarketTick;
/// <summary>A five-second bar; TimestampUtc is its start.</summary>
public sealed record OfficialIbRealtimeBarTick(
    int RequestId, DateTimeOffset TimestampUtc, decimal Open, decimal High, decimal Low, decimal Close,
    decimal Volume, decimal Wap, int Count) : OfficialIbMarketTick;

public enum OfficialIbSessionEventKind
{
    Connected,
    Disconnected,
    Error
}

/// <summary>
/// A change of the connection, or an error IB reported; RequestId is -1 for errors that belong to
/// no request.
/// </summary>
public sealed record OfficialIbSessionEvent(
    OfficialIbSessionEventKind Kind, DateTimeOffset TimestampUtc, string Message = "", int RequestId = -1, int ErrorCode = 0);

public sealed record OfficialIbHistoricalBar(
    DateTimeOffset TimestampUtc, decimal Open, decimal High, decimal Low, decimal Close, decimal Volume, decimal Wap, int Count);

public sealed record OfficialIbHistoricalDataRequest
{
    /// <summary>Empty asks for bars up to now; otherwise "yyyyMMdd HH:mm:ss UTC".</summary>
    public string EndDateTime { get; init; } = string.Empty;
    public string Duration { get; init; } = "1 D";
    public string BarSize { get; init; } = "5 secs";
    public string WhatToShow { get; init; } = "TRADES";
    public bool UseRegularTradingHours { get; init; }
}
