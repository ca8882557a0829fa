namespace TALRIVO.Domain;

/// <summary>
/// A reviewed cancellation of one working bracket order, bound to the observed order, the account
/// position and the bracket protection it was reviewed against.
/// </summary>
public sealed record OrderCancellationPlan(
    string ParentIntentId,
    BrokerConnectionIdentity Connection,
    string TradingGeneration,
    ObservedOrder Target,
    decimal AccountPosition,
    BracketProtectionAssessment Protection,
    bool LinkedOrderRiskAcknowledged,
    DateTimeOffset ReviewedAtUtc)
{
    /// <summary>Set when the target is the stop (or OCA pair) of a replacement protection.</summary>
    public OrderProtectionIntent? ReplacementStop { get; init; }
}

/// <summary>Durable state of one cancellation request.</summary>
public sealed record OrderCancellationIntent
{
    public string Id { get; init; } = "";
    public OrderCancellationPlan Plan { get; init; } = null!;
    public OrderCancellationState State { get; init; }
    public DateTimeOffset CreatedAtUtc { get; init; }
    public DateTimeOffset UpdatedAtUtc { get; init; }
    public DateTimeOffset? TransmissionClaimedAtUtc { get; init; }
    public PaperSessionConsent? PaperConfirmation { get; init; }
    public string Message { get; init; } = "";
    public bool IsPending => State is OrderCancellationState.Prepared
        or OrderCancellationState.TransmissionClaimed or OrderCancellationState.SentAwaitingBroker
        or OrderCancellationState.Uncertain;
}
