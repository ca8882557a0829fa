/*
 * Names the dashboard indicator metrics: relative-strength measures, feed health, liquidity
 * pressure, parity ratio and cash-future structure.
 */
namespace TALRIVO.Domain;

public enum DashboardIndicatorMetricKind
{
    RelativeStrengthDelta = 0,
    RelativeStrengthVelocity = 1,
    RelativeStrengthHighLow = 2,
    StrongestRelativeStrength = 3,
    WeakestRelativeStrength = 4,
    FeedHealth = 5,
    StockFceLiquidityPressurePercent = 6,
    ParityRatio = 7,
    CashFutureStructure = 8
}
