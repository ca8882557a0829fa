/*
 * Immutable record of boolean entry conditions; by default the feed, trading, strategy and risk
 * valuation flags are true, and the daily-loss and both slot flags are false.
 */
namespace TALRIVO.Domain;

public sealed record FutureTrendEntryGate
{
    public bool FeedAlive { get; init; } = true;
    public bool TradingEnabled { get; init; } = true;
    public bool StrategyEnabled { get; init; } = true;
    public bool DailyLossHit { get; init; }
    public bool RiskValuationAvailable { get; init; } = true;
    public bool SourceSlotOccupied { get; init; }
    public bool BenchmarkSlotOccupied { get; init; }
}
