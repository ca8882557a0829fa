/*
 * Immutable records describe auto-trade data: ranked industry or activity groups, per-instrument
 * candidate inputs, a decision with its quantity and exclusions, and account-wide gate conditions.
 */
namespace TALRIVO.Domain;

public sealed record AutoTradeGroupRank(
    string Currency, string Industry, string Activity, decimal? ChangePercent,
    int ObservedStocks, int TotalStocks, AutoTradeGroupDirection Direction);

/// <summary>
/// Nullable strength and shortability fields keep a missing value apart from zero.
/// </summary>
public sealed record AutoTradeCandidateInput(
    ResolvedInstrument Instrument, bool Enabled, bool Fresh, bool HaltAllowed, bool Occupied,
    decimal LastPrice, decimal Bid, decimal Ask, decimal? RelativeStrength,
    bool RecentHigh, bool RecentLow, decimal? Shortable, long? ShortableShares,
    AutoTradeLiquidity Liquidity, AutoTradeGroupDirection IndustryDirection,
    AutoTradeGroupDirection ActivityDirection);

public sealed record AutoTradeCandidateDecision(
    AutoTradeCandidateInput Input, decimal Quantity, IReadOnlyList<AutoTradeExclusion> Exclusions);

/// <summary>
/// A gate built with no initializers reads as open: both enabled flags and risk valuation are true,
/// one slot is free, no daily loss is hit and there is no prior accepted entry.
/// </summary>
public sealed record AutoTradeGate
{
    public bool TradingEnabled { get; init; } = true;
    public bool StrategyEnabled { get; init; } = true;
    public bool DailyLossHit { get; init; }
    public bool RiskValuationAvailable { get; init; } = true;
    public int FreeSlots { get; init; } = 1;
    public DateTimeOffset? LastAcceptedEntryUtc { get; init; }
}
