namespace TALRIVO.Domain;

/// <summary>
/// Where one trading-desk opportunity stands. The desk's filter and sort spellings are aliases of
/// the state they name.
/// </summary>
public enum MarketOpportunityState
{
    Suspended,
    Rejected,
    WaitingForTrigger,
    Candidate,
    TriggeredPendingAuthorization,
    Triggered,
    Blocked = WaitingForTrigger,
    Watching = WaitingForTrigger,
    Ready = Candidate,
    Armed = Candidate,
    Missing = Rejected,
    RequiresRepair = Rejected,
    Expired = Triggered
}

/// <summary>One instrument row of the trading desk: its state, direction, strength and trigger window.</summary>
public sealed record MarketOpportunity
{
    public string InstrumentKey { get; init; } = "";
    public string Symbol { get; init; } = "";
    public string Currency { get; init; } = "";
    public MarketSessionState SessionState { get; init; }
    public MarketOpportunityState State { get; init; }
    /// <summary>+1 buy, -1 sell, 0 none.</summary>
    public int Direction { get; init; }
    public decimal? Strength { get; init; }
    public bool Preselected { get; init; }
    public IReadOnlyList<string> Reasons { get; init; } = [];
    public DateTimeOffset? TriggerUtc { get; init; }
    public DateTimeOffset? ValidUntilUtc { get; init; }
    public DateTimeOffset? NewHighUntilUtc { get; init; }
    public DateTimeOffset? NewLowUntilUtc { get; init; }
    public string TrendEvidence { get; init; } = "";
    public AutoTradeCandidateInput? CurrentInput { get; init; }
    public AutoTradeCandidateInput? CapturedInput { get; init; }
}
