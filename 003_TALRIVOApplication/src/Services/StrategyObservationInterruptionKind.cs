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
    MarketQuotesStale,
    /// <summary>
    /// The benchmark interruptions: the benchmark's origin cannot be shown, or its feed is
    /// unavailable, unreadable or stale while the observation runs.
    /// </summary>
    BenchmarkProvenanceUnavailable,
    BenchmarkUnavailableWhileObserving,
    BenchmarkUnreadableWhileObserving,
    BenchmarkStaleWhileObserving
}
