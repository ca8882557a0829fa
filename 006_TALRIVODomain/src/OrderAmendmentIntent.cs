namespace TALRIVO.Domain;

/// <summary>
/// A durable amendment/cancel intent for a submitted order.
/// </summary>
public sealed record OrderAmendmentIntent
{
    public string Id { get; init; } = "";
    /// <summary>
    /// The null-forgiving default means an instance built without Plan holds null despite the
    /// non-nullable type.
    /// </summary>
    public OrderAmendmentPlan Plan { get; init; } = null!;
    public OrderAmendmentState State { get; init; }
    public DateTimeOffset CreatedAtUtc { get; init; }
    public DateTimeOffset UpdatedAtUtc { get; init; }
    public DateTimeOffset? TransmissionClaimedAtUtc { get; init; }
    public PaperSessionConsent? PaperConfirmation { get; init; }
    public string Message { get; init; } = "";

    /// <summary>
    /// Pending until the broker's answer is known: prepared, claimed, sent or uncertain.
    /// </summary>
    public bool IsPending =>
        State is OrderAmendmentState.Prepared or OrderAmendmentState.TransmissionClaimed
            or OrderAmendmentState.SentAwaitingBroker or OrderAmendmentState.Uncertain;
}
