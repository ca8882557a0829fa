namespace TALRIVO.Domain;

/// <summary>The observer-owned mutation boundary for one historical feed.</summary>
public sealed record StrategyObservationSnapshot(
    StrategyObservationState State,
    long EventsCommitted,
    long DecisionsCommitted,
    bool ProposalsEnabled,
    StrategyObservationDecision? LastDecision,
    string Message)
{
    public long LastDecisionFrameIndex { get; init; }

    /// <summary>
    /// The number of committed events required before the warmup is complete.
    /// </summary>
    public long WarmupEventCount { get; init; }

    /// <summary>
    /// Warmup never counts as complete before the first event, even when WarmupEventCount is zero,
    /// because the state check comes before the count.
    /// </summary>
    public bool WarmupComplete =>
        State != StrategyObservationState.Idle &&
        EventsCommitted >= WarmupEventCount;
}
