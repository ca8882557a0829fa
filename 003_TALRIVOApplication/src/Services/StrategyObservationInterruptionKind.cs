namespace TALRIVO.Application.Services;

public enum StrategyObservationInterruptionKind
{
    /// <summary>
    /// None means no interruption and has the value zero, which is also the default.
    /// </summary>
    None = 0,
    ConnectionLost,
    AccountUnavailable,
    AccountSnapshotStale,
    AccountRiskUnknown,
    LossLimitReached,
    MarketQuotesStale
}
