namespace TALRIVO.Domain;

/// <summary>
/// A reviewed market exit of a bracket's residual exposure: the parent intention, the reserved order
/// id, the quantity and the exact orders and position it was reviewed against.
/// </summary>
public sealed record OrderLiquidationPlan(
    OrderIntent Parent,
    string Reference,
    BrokerConnectionIdentity Connection,
    string TradingGeneration,
    OrderIdReservation Reservation,
    decimal Quantity,
    decimal OpenQuantity,
    decimal AccountPosition,
    IReadOnlyList<ObservedOrder> PriorOrders,
    DateTimeOffset ReviewedAtUtc,
    bool UnprotectedRiskAcknowledged)
{
    /// <summary>Other observed orders on the same account and contract when the plan was reviewed.</summary>
    public IReadOnlyList<ObservedOrder> OtherOrders { get; init; } = [];
}

/// <summary>Durable state of one liquidation order.</summary>
public sealed record OrderLiquidationIntent
{
    public string Id { get; init; } = "";
    public OrderLiquidationPlan Plan { get; init; } = null!;
    public OrderLiquidationState State { get; init; }
    public DateTimeOffset CreatedAtUtc { get; init; }
    public DateTimeOffset UpdatedAtUtc { get; init; }
    public DateTimeOffset? TransmissionClaimedAtUtc { get; init; }
    public PaperSessionConsent? PaperConfirmation { get; init; }
    public decimal? ExecutedQuantity { get; init; }
    public decimal? RemainingExposure { get; init; }
    public string Message { get; init; } = "";
    public bool IsPending => State is OrderLiquidationState.Prepared
        or OrderLiquidationState.TransmissionClaimed or OrderLiquidationState.SentAwaitingBroker
        or OrderLiquidationState.Uncertain;
    public bool MayHaveTransmitted => State is not (OrderLiquidationState.Prepared
        or OrderLiquidationState.StoppedBeforeSend or OrderLiquidationState.Discarded);
}

/// <summary>Order status rules and the identity checks of reviewed liquidations.</summary>
public static class OrderLiquidationContract
{
    /// <summary>The latest broker status of an observed order, falling back to the open-order status.</summary>
    public static string Status(ObservedOrder order) =>
        !string.IsNullOrWhiteSpace(order.LastStatus?.Status) ? order.LastStatus.Status : order.Order.Status;

    /// <summary>True once the broker can no longer fill any more of the order.</summary>
    public static bool Terminal(ObservedOrder order) =>
        order.Order.Completed || Status(order) is "Filled" or "Cancelled" or "ApiCancelled" or "Inactive";

    /// <summary>Throws InvalidDataException unless the plan exits exactly the reviewed exposure.</summary>
    public static void ValidatePlan(OrderLiquidationPlan plan)
    {
        var draft = plan?.Parent?.Plan?.Draft;
        if (plan is null || draft?.Instrument is null || plan.Connection is null || plan.Reservation is null
            || plan.PriorOrders is null || plan.OtherOrders is null
            || string.IsNullOrWhiteSpace(plan.Parent.Id) || string.IsNullOrWhiteSpace(plan.Reference)
            || string.IsNullOrWhiteSpace(plan.TradingGeneration) || !plan.UnprotectedRiskAcknowledged
            || plan.ReviewedAtUtc == DateTimeOffset.MinValue || draft.Instrument.ConId <= 0
            || plan.Quantity <= 0m || plan.OpenQuantity <= 0m || plan.Quantity > plan.OpenQuantity
            || plan.Reservation.Count < 1 || plan.Reservation.ClientId != plan.Connection.ClientId
            || plan.PriorOrders.Any(item => item is null || item.Order.Account != draft.Account || !Terminal(item))
            || plan.OtherOrders.Any(item => item is null || item.Order.Account != draft.Account
                || item.Order.Instrument.ConId != draft.Instrument.ConId))
            throw new InvalidDataException("Invalid liquidation exposure, identity or prior orders.");
    }

    /// <summary>Throws InvalidDataException unless the intent, its plan and its claim evidence agree.</summary>
    public static void Validate(OrderLiquidationIntent intent)
    {
        if (intent is null || string.IsNullOrWhiteSpace(intent.Id) || !Enum.IsDefined(intent.State)
            || intent.CreatedAtUtc == DateTimeOffset.MinValue || intent.UpdatedAtUtc < intent.CreatedAtUtc)
            throw new InvalidDataException("Invalid liquidation identity or time.");
        ValidatePlan(intent.Plan);
        // A claimed liquidation carries its claim time and the paper-session confirmation of
        // this connection and account.
        if (intent.State is not (OrderLiquidationState.Prepared or OrderLiquidationState.Discarded)
            && (intent.TransmissionClaimedAtUtc is not { } claimedAt || claimedAt == DateTimeOffset.MinValue
                || intent.PaperConfirmation is not { } evidence || evidence.Connection != intent.Plan.Connection
                || evidence.Account != intent.Plan.Parent.Plan.Draft.Account))
            throw new InvalidDataException("Missing liquidation claim or paper-session evidence.");
    }
}
