/*
 * Checks that broker-observed orders and executions agree with protective exits already claimed
 * for a parent entry, and throws InvalidOperationException on any mismatch rather than returning
 * partial evidence. Orders walks the parent's protection intents that may have transmitted. It
 * hands OCA-target intents to OcaOrders; otherwise it matches a single stop or trailing order and
 * checks its identity, shape, price, quantity, status and executions. An amendment observed at its
 * requested parameters replaces the expected stop and trail. RecentNotificationGuard is an
 * independent in-memory duplicate filter that evicts the oldest keys first.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Exact permanent and client proof for a previously claimed, transmissible protective
/// child. OCA children and original stops/time brackets are different evidence contracts.
/// </summary>
public static partial class ProtectionEvidence
{
    /// <summary>
    /// Returns the matched observed orders in the ledger's protection order. An OCA intent
    /// contributes both of its legs, and any failed check aborts the whole call.
    /// </summary>
    public static IReadOnlyList<ObservedOrder> Orders(
        OrderIntent parent,
        TradingLedgerSnapshot ledger)
    {
        var result = new List<ObservedOrder>();
        // Intents that cannot have been transmitted are skipped, so a missing order for them is
        // never treated as an error.
        foreach (var intent in ledger.Protections.Where(item =>
                     item.Plan.Exposure.Parent.Id == parent.Id && item.MayHaveTransmitted))
        {
            // OCA intents pass requireWorking false, so terminal legs are accepted here.
            if (intent.Plan.OcaTarget is not null)
            {
                result.AddRange(OcaOrders(intent, ledger, false));
                continue;
            }

            // Because && binds tighter than ||, an order matches by reference alone, or by the
            // connection's client id together with the reserved first order id.
            var claim = ledger.Orders.Where(item =>
                item.Order.OrderReference == intent.Id
                || item.Order.ClientId == intent.Plan.Exposure.Connection.ClientId
                && item.Order.OrderId == intent.Plan.Exposure.Reservation.FirstOrderId).ToArray();
            // Zero matches or more than one both throw.
            if (claim.Length != 1)
                throw new InvalidOperationException(
                    "A previously claimed protection is absent or ambiguous; absence never proves non-transmission.");
            // Takes the highest-revision amendment that targets this intent as its replacement
            // stop and was observed at its requested parameters.
            var amendment = ledger.Amendments
                .Where(item => item.Plan.ReplacementStop?.Id == intent.Id
                               && item.State == OrderAmendmentState.ObservedRequestedParameters)
                .OrderByDescending(item => item.Plan.ReplacementRevision)
                .FirstOrDefault();
            // A null field in the change means it was left unchanged, so the value falls back to
            // the amended target order. For example, a change with stop 101 and no trailing amount
            // keeps the target's trailing amount.
            var expectedStop = amendment is not null
                ? amendment.Plan.Change.StopPrice ?? amendment.Plan.Target.Order.StopPrice
                : intent.Plan.StopPrice;
            var expectedTrail = amendment is not null
                ? amendment.Plan.Change.TrailingAmount ?? amendment.Plan.Target.Order.TrailingAmount
                : intent.Plan.TrailingAmount;
            var observed = claim[0];
            var order = observed.Order;
            var status = observed.LastStatus;
            var parentDraft = parent.Plan.Draft;
            // Identity and shape must always match. Price checks apply only while the order is not
            // terminal. A trailing stop may only have moved in the protective direction: with a
            // buy parent and expected stop 95, a stop of 97 passes and 94 fails. A fixed stop must
            // equal the expected value exactly. The order type comes from the intent's original
            // TrailingAmount. A null status makes status?.OrderId differ from the order id, which
            // short-circuits before status is dereferenced. A working order of 100 with 30 filled
            // must report 70 remaining.
            if (order.OrderReference != intent.Id
                || order.OrderId != intent.Plan.Exposure.Reservation.FirstOrderId
                || order.ClientId != intent.Plan.Exposure.Connection.ClientId
                || order.Account != parentDraft.Account
                || order.Instrument.ConId != parentDraft.Instrument.ConId
                || order.PermanentId <= 0 || order.ParentId != 0
                || order.Side != (parentDraft.Direction == OrderDirection.Buy ? "SELL" : "BUY")
                || order.OrderType != (intent.Plan.TrailingAmount is null ? "STP" : "TRAIL")
                || order.TimeInForce != "GTC" || order.OutsideRegularHours
                || !order.Transmit || !string.IsNullOrEmpty(order.GoodTillDate)
                || !string.IsNullOrEmpty(order.OcaGroup) || order.OcaType != 0
                || order.TrailingPercent is not null
                || !OrderLiquidationContract.Terminal(observed)
                && (order.TrailingAmount != expectedTrail
                    || (expectedTrail is not null
                        ? order.StopPrice is null || order.StopPrice <= 0m
                          || (parentDraft.Direction == OrderDirection.Buy
                              ? order.StopPrice < expectedStop
                              : order.StopPrice > expectedStop)
                        : order.StopPrice != expectedStop))
                || order.Quantity != intent.Plan.Exposure.Quantity
                || status?.OrderId != order.OrderId
                || status.PermanentId != order.PermanentId
                || status.ClientId != order.ClientId || status.ParentId != 0
                || status.Filled is null || status.Filled < 0m
                || status.Filled > order.Quantity
                || status.Filled != observed.ExecutionQuantity
                || OrderLiquidationContract.Status(observed) == "Filled"
                && (status.Filled != order.Quantity || status.Remaining != 0m)
                || !OrderLiquidationContract.Terminal(observed)
                && (status.Remaining is null || status.Remaining < 0m
                    || status.Remaining != order.Quantity - status.Filled))
                throw new InvalidOperationException(
                    "Protection identity, requested quantity, cumulative fills or effective executions disagree.");
            // Looks up non-superseded executions by permanent id or by reference. A match by
            // reference alone must still carry the order's permanent id. BOT and SLD are mapped to
            // BUY and SELL before comparing sides, and an empty execution reference is tolerated.
            foreach (var execution in ledger.Executions
                         .Where(item => !item.Superseded && (
                                            item.Execution.PermanentId == order.PermanentId
                                            || item.Execution.OrderReference == intent.Id))
                         .Select(item => item.Execution))
                if (execution.PermanentId != order.PermanentId
                    || execution.Account != parentDraft.Account
                    || execution.Instrument.ConId != parentDraft.Instrument.ConId
                    || (execution.Side == "BOT" ? "BUY" : execution.Side == "SLD" ? "SELL" : execution.Side) != order.Side
                    || !string.IsNullOrEmpty(execution.OrderReference)
                    && execution.OrderReference != intent.Id)
                    throw new InvalidOperationException(
                        "Protection execution has conflicting permanent identity, account, contract or side.");
            result.Add(observed);
        }
        return result;
    }
}

public static partial class ProtectionEvidence
{
    /// <summary>
    /// The stop and target of an OCA replacement, each found exactly once by reference or reserved
    /// id. Both must share one OCA group, oppose the entry, size the full exposure and carry fills
    /// that agree with their executions; requireWorking also refuses a terminal leg.
    /// </summary>
    public static IReadOnlyList<ObservedOrder> OcaOrders(
        OrderProtectionIntent intent,
        TradingLedgerSnapshot ledger,
        bool requireWorking)
    {
        var plan = intent.Plan;
        // Calling this for a protection without an OCA target is an error.
        var target = plan.OcaTarget ?? throw new InvalidOperationException("This protection has no OCA target.");
        var draft = plan.Exposure.Parent.Plan.Draft;
        var clientId = plan.Exposure.Connection.ClientId;
        // A leg matches on client id and order id, and its reference must be the intent id or
        // empty. Exactly one match is required.
        ObservedOrder Leg(int orderId)
        {
            var claim = ledger.Orders.Where(item => item.Order.ClientId == clientId && item.Order.OrderId == orderId
                && (item.Order.OrderReference == intent.Id || string.IsNullOrEmpty(item.Order.OrderReference))).ToArray();
            if (claim.Length != 1)
                throw new InvalidOperationException(
                    "A previously claimed OCA exit is absent or ambiguous; absence never proves non-transmission.");
            return claim[0];
        }
        // legs[0] is the stop reserved for the exposure and legs[1] is the target's reserved
        // order.
        ObservedOrder[] legs = [Leg(plan.Exposure.Reservation.FirstOrderId), Leg(target.Reservation.FirstOrderId)];
        var side = draft.Direction == OrderDirection.Buy ? "SELL" : "BUY";
        // The first leg must carry a non-empty OCA group and both legs must share it. The property
        // pattern on Filled also rejects a missing status or a null fill. Unlike Orders, prices
        // and remaining quantity are not compared here.
        if (string.IsNullOrEmpty(legs[0].Order.OcaGroup) || legs.Any(item =>
                item.Order.OcaGroup != legs[0].Order.OcaGroup || item.Order.Side != side
                || item.Order.Account != draft.Account || item.Order.Instrument.ConId != draft.Instrument.ConId
                || item.Order.Quantity != plan.Exposure.Quantity
                || item.LastStatus?.Filled is not { } filled || filled != item.ExecutionQuantity
                || requireWorking && OrderLiquidationContract.Terminal(item)))
            throw new InvalidOperationException(
                "OCA exit identity, group, quantity or cumulative fills disagree.");
        return legs;
    }

    /// <summary>
    /// The quantity an exit still works: nothing once terminal, otherwise its reported remaining.
    /// </summary>
    public static decimal OwnedRemaining(ObservedOrder order) =>
        OrderLiquidationContract.Terminal(order) ? 0m : order.LastStatus?.Remaining ?? 0m;
}

/// <summary>
/// Checks on the OCA exits observed after a replacement amendment.
/// </summary>
internal static class ProtectionOrderContract
{
    /// <summary>
    /// An exit not seen in the current snapshot leaves the amended risk unproven.
    /// </summary>
    public static bool RiskAllowed(ObservedOrder order) => !order.ObservedInCurrentSnapshot;
}

/// <summary>
/// Bounded process-local repeat guard for broker callbacks. The durable immutable event id is the
/// ledger's correctness authority; this protects hot filtering from unbounded historical retention.
/// </summary>
public sealed class RecentNotificationGuard(int capacity = 2048)
{
    /// <summary>
    /// Read through Math.Max(1, ...), so a zero or negative capacity still retains one key.
    /// </summary>
    private int Capacity = capacity;
    /// <summary>
    /// Ordinal comparison, so keys that differ only in case are distinct.
    /// </summary>
    private readonly HashSet<string> _keys = new(StringComparer.Ordinal);
    /// <summary>
    /// Records claim order so the oldest key is evicted first.
    /// </summary>
    private readonly Queue<string> _order = new();

    /// <summary>
    /// Returns false for a key already held, and true after recording a new one. With capacity 2,
    /// claiming a, b, then c evicts a, so a can be claimed again.
    /// </summary>
    public bool TryClaim(string key)
    {
        if (!_keys.Add(key)) return false;
        _order.Enqueue(key);
        while (_order.Count > Math.Max(1, Capacity)) _keys.Remove(_order.Dequeue());
        return true;
    }
}
