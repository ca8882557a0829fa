/*
 * Immutable records that carry simulated backtest results: single fills with optional fee
 * conversion and liquidity details, closed trades with entry and exit data and net profit, and
 * equity-curve points over time.
 */
namespace TALRIVO.Domain;

public sealed record SimulatedFill(
    long Sequence,
    DateTimeOffset TimeUtc,
    string InstrumentKey,
    string Side,
    decimal Quantity,
    decimal Price,
    decimal Fee,
    string Reason)
{
    /// <summary>
    /// These optional strings default to an empty string but are typed nullable, so an initializer
    /// can still set null, and readers must handle both.
    /// </summary>
    public string? BracketId { get; init; } = string.Empty;
    public string? Strategy { get; init; } = string.Empty;
    public string? Currency { get; init; } = string.Empty;
    public decimal? FeeInAccountAtEvent { get; init; }
    public FxConversionEvidence? FeeConversion { get; init; }
    public SimulatedLiquidityConsumption? Liquidity { get; init; }
}

public sealed record SimulatedClosedTrade(
    string InstrumentKey,
    DateTimeOffset EntryUtc,
    DateTimeOffset ExitUtc,
    decimal SignedQuantity,
    decimal EntryPrice,
    decimal ExitPrice,
    decimal GrossProfit,
    decimal Fees,
    decimal NetProfit)
{
    public string? BracketId { get; init; } = string.Empty;
    public string? Strategy { get; init; } = string.Empty;
    public string? Currency { get; init; } = string.Empty;
    /// <summary>
    /// Stays null unless an initializer sets it.
    /// </summary>
    public decimal? NetInAccountAtExit { get; init; }
    public FxConversionEvidence? NetConversion { get; init; }
}

/// <summary>
/// Every value except the time is nullable, so a point may carry a time with no figures.
/// </summary>
public sealed record BacktestEquityPoint(
    DateTimeOffset TimeUtc,
    decimal? Equity,
    decimal? RealizedNet,
    decimal? Unrealized);
