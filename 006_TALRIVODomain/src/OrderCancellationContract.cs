/*
 * Decides whether a reviewed cancellation plan really owns the order it targets, and rejects
 * cancellation intents whose identity, quantities or evidence do not agree. Validate performs a
 * single short-circuited sweep of null, range and consistency checks, calling OwnsTarget and
 * CancellableStatus along the way, and then separately requires transmission and paper-session
 * evidence for states past Prepared and Discarded. Any failed check throws InvalidDataException.
 */
namespace TALRIVO.Domain;

public static class OrderCancellationContract
{
    /// <summary>
    /// Without a replacement stop, ownership is a direct match of the parent intent id. With one,
    /// the live order must match the stop's liquidation reservation, connection, account,
    /// instrument and opposite side.
    /// </summary>
    public static bool OwnsTarget(OrderCancellationPlan plan)
    {
        // The order reference carries the parent intent id when no protective stop replaces it.
        if (plan.ReplacementStop is not { } stop)
            return plan.ParentIntentId == plan.Target.Order.OrderReference;
        // The stop passes its own contract checks before any of its plan fields are read.
        OrderProtectionContract.Validate(stop);
        var liquidation = stop.Plan.Exposure;
        var order = plan.Target.Order;
        return OrderProtectionContract.CanCancel(stop)
            && liquidation.Parent.Id == plan.ParentIntentId
            && liquidation.Connection.Key == plan.Connection.Key
            && order.OrderReference == stop.Id
            && (order.OrderId == liquidation.Reservation.FirstOrderId || order.OrderId == stop.Plan.OcaTarget?.Reservation.FirstOrderId)
            && order.ClientId == liquidation.Connection.ClientId
            && order.ParentId == 0
            && order.Account == liquidation.Parent.Plan.Draft.Account
            && order.Instrument.ConId == liquidation.Parent.Plan.Draft.Instrument.ConId
            && order.Side == (liquidation.Parent.Plan.Draft.Direction == OrderDirection.Buy ? "SELL" : "BUY");
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so null, "Filled" or "submitted" all return false.
    /// </summary>
    public static bool CancellableStatus(string status) => status is "ApiPending" or "PendingSubmit" or "PreSubmitted" or "Submitted";

    public static void Validate(OrderCancellationIntent intent)
    {
        var plan = intent.Plan;
        // Null-conditional reads turn a missing plan, target or status into null, which the
        // combined check below rejects instead of dereferencing.
        var order = plan?.Target?.Order;
        var target = plan?.Target?.LastStatus;
        // Short-circuiting order matters: plan, order and target nulls are rejected before later
        // terms dereference them. For quantities, an order of 10 with Filled 4 needs Remaining
        // exactly 6. Remaining 0 fails, and Filled 11 fails.
        if (string.IsNullOrWhiteSpace(intent.Id) || !Enum.IsDefined(intent.State)
            || intent.CreatedAtUtc == DateTimeOffset.MinValue || intent.UpdatedAtUtc == DateTimeOffset.MinValue
            || plan?.Connection is null || order?.Instrument is null || target is null
            || plan.Protection?.Reasons is null || plan.Protection.Reasons.Any(item => item is null)
            || !Enum.IsDefined(plan.Protection.State) || plan.Protection.IntentId != plan.ParentIntentId
            || string.IsNullOrWhiteSpace(plan.ParentIntentId) || !OwnsTarget(plan) || string.IsNullOrWhiteSpace(plan.TradingGeneration)
            || !plan.LinkedOrderRiskAcknowledged || !plan.Target.ObservedInCurrentSnapshot
            || plan.ReviewedAtUtc == DateTimeOffset.MinValue || plan.Connection.ConnectedAtUtc == DateTimeOffset.MinValue
            || string.IsNullOrWhiteSpace(plan.Connection.Host) || plan.Connection.Port is < 1 or > 65535
            || order.PermanentId <= 0 || order.OrderId < 0 || order.ClientId < 0 || order.ClientId != plan.Connection.ClientId
            || string.IsNullOrWhiteSpace(order.Account) || order.Instrument.ConId <= 0 || order.Completed
            || order.Quantity is not > 0m || !CancellableStatus(target.Status)
            || target.PermanentId != order.PermanentId || target.OrderId != order.OrderId || target.ClientId != order.ClientId
            || target.ParentId != order.ParentId || target.Filled is null || target.Filled < 0m || target.Filled > order.Quantity
            || target.Remaining is not > 0m || target.Remaining != order.Quantity - target.Filled)
            throw new InvalidDataException("Invalid reviewed cancellation identity, quantities or evidence.");
        // Only the Prepared and Discarded states may lack a transmission claim and
        // paper-session confirmation. Any other state needs both, and the confirmation must name
        // this connection and account.
        if (intent.State != OrderCancellationState.Prepared && intent.State != OrderCancellationState.Discarded
            && (intent.TransmissionClaimedAtUtc is not { } claimedAt || claimedAt == DateTimeOffset.MinValue
                || intent.PaperConfirmation is not { } evidence
                || evidence.Connection != plan.Connection || evidence.Account != order.Account
                || evidence.ConfirmedAtUtc == DateTimeOffset.MinValue))
            throw new InvalidDataException("Missing cancellation claim or paper-session evidence.");
    }
}
