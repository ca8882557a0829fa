/*
 * Derives a bracket's protection state from a trading ledger by matching its three legs by exact
 * order identity. It cross-checks their statuses and executions, computes open quantity from
 * execution quantities, then classifies coverage from the stop and target remaining quantities.
 * EvaluateLive and EvaluateObserved both call Evaluate first and return NotApplicable or Resolved
 * results unchanged. They downgrade to Indeterminate when session or account evidence is
 * incomplete, and otherwise pass through ReconcilePosition, which compares the signed open
 * quantity with the account's net position in the contract.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Reconstructs bracket protection and position exposure from identity, not from peripheral status.
///
/// An absent broker order identity is not proof of cancellation.
/// </summary>
public static class BracketProtectionEvaluator
{
    public static BracketProtectionAssessment Evaluate(OrderIntent intent, TradingLedgerSnapshot ledger)
    {
        // The local function below captures these variables, so each return reports whatever has
        // been assigned by then: all null before the open quantity is computed, and partial values
        // on later exits.
        decimal? open = null, stopRemaining = null, targetRemaining = null;
        // Despite its name, every outcome is built here, including Protected and Resolved; the
        // reason argument sets the state.
        BracketProtectionAssessment Indeterminate(BracketProtectionState reason, string message) =>
            new(intent.Id, reason, open, stopRemaining, targetRemaining, [message]);

        // These states mean nothing reached transport, so no leg or execution evidence is sought.
        if (intent.State is OrderIntentState.Prepared or OrderIntentState.Discarded
            or OrderIntentState.StoppedBeforeSend)
            return Indeterminate(BracketProtectionState.NotApplicable, "No transport call was recorded for this intention.");

        var plan = intent.Plan;
        var draft = plan.Draft;
        if (ledger.Account != draft.Account || ledger.Connection != plan.Connection.Key)
            return Indeterminate(BracketProtectionState.Indeterminate,
                "This ledger does not belong to the intention's account and connection.");

        // Candidate legs are any ledger orders in the draft's account whose order reference equals
        // the intention's Id.
        ObservedOrder[] legs = [.. ledger.Orders.Where(item =>
            item.Order.Account == draft.Account && item.Order.OrderReference == intent.Id)];
        var first = plan.Reservation.FirstOrderId;
        // Exactly three legs are needed, with ids first, first+1 and first+2, each seen once under
        // the plan's client id. The upper bound keeps Enumerable.Range inside int range. Example:
        // first 100 requires ids 100, 101 and 102 and nothing else.
        if (legs.Length != 3 || first < 0 || first > int.MaxValue - 2
            || !Enumerable.Range(first, 3).All(id => legs.Count(item => item.Order.OrderId == id
                && item.Order.ClientId == plan.Connection.ClientId) == 1))
            return Indeterminate(BracketProtectionState.Indeterminate,
                "All three exact bracket identities are required; a missing leg is not proof of cancellation.");

        // After sorting by id, the reservation order fixes the roles: lowest is the entry, middle
        // the target, highest the stop.
        legs = [.. legs.OrderBy(item => item.Order.OrderId)];
        var entry = legs[0];
        var target = legs[1];
        var stop = legs[2];
        var entrySide = draft.Direction == OrderDirection.Buy ? "BUY" : "SELL";
        // The entry must carry the draft's side and parent id 0. Each child must carry the
        // opposite side and point at the entry's id through ParentId.
        if (legs.Any(item => item.Order.Instrument.ConId != draft.Instrument.ConId
            || item.Order.Side != (item == entry ? entrySide : entrySide == "BUY" ? "SELL" : "BUY")
            || item.Order.ParentId != (item == entry ? 0 : first)))
            return Indeterminate(BracketProtectionState.Indeterminate,
                "The observed contract, sides or parent links differ from the prepared bracket.");
        // A status whose ids disagree with its order invalidates the evidence. PermanentId is
        // compared only when the status reports a positive one.
        if (legs.Any(item => item.LastStatus is { } status && (status.OrderId != item.Order.OrderId
            || status.ClientId != item.Order.ClientId || status.ParentId != item.Order.ParentId
            || status.PermanentId > 0 && status.PermanentId != item.Order.PermanentId)))
            return Indeterminate(BracketProtectionState.Indeterminate,
                "A cumulative status has inconsistent order identities.");

        // Non-superseded executions are matched to legs by positive permanent id. Unmatched
        // executions are ignored unless they carry this intention's reference, which forces
        // Indeterminate.
        foreach (var execution in ledger.Executions.Where(item => !item.Superseded).Select(item => item.Execution))
        {
            var known = legs.FirstOrDefault(item => item.Order.PermanentId > 0
                && item.Order.PermanentId == execution.PermanentId);
            if (known is null)
            {
                if (execution.OrderReference == intent.Id)
                    return Indeterminate(BracketProtectionState.Indeterminate,
                        "An execution carrying this intention reference cannot be matched to a known permanent order identity.");
                continue;
            }
            // BOT and SLD are mapped to BUY and SELL; any other value is compared as it stands. An
            // empty execution reference is accepted.
            var side = execution.Side switch { "BOT" => "BUY", "SLD" => "SELL", var value => value };
            if (execution.Account != draft.Account
                || execution.Instrument.ConId != draft.Instrument.ConId
                || side != known.Order.Side
                || !string.IsNullOrEmpty(execution.OrderReference)
                    && execution.OrderReference != intent.Id)
                return Indeterminate(BracketProtectionState.Indeterminate,
                    "Execution contract, account, side or reference conflicts with its permanent order identity.");
        }

        // Every leg needs a cumulative Filled and a positive Quantity with 0 ≤ Filled ≤ Quantity.
        // ExecutionQuantity must equal Filled, and a Filled status needs a full fill. Example:
        // quantity 10, filled 4, executions 4 passes.
        if (legs.Any(item => item.LastStatus?.Filled is not { } filled || filled < decimal.Zero
            || item.Order.Quantity is not { } quantity || quantity < filled
            || quantity <= decimal.Zero || item.ExecutionQuantity != filled
            || Status(item) == "Filled" && filled != quantity))
            return Indeterminate(BracketProtectionState.Indeterminate,
                "Cumulative fills and effective executions are missing or disagree; reconcile execution history.");
        // Catches OverflowException from the decimal sums and subtractions that follow.
        try
        {
            IReadOnlyList<ObservedOrder> entryOrders, protections;
            // Failures of either evidence lookup become an Indeterminate result carrying the
            // exception's message.
            try
            {
                entryOrders = LiquidationEvidence.Orders(intent, ledger);
                protections = ProtectionEvidence.Orders(intent, ledger);
            }
            catch (InvalidOperationException error)
            {
                return Indeterminate(BracketProtectionState.Indeterminate, error.Message);
            }
            // Open exposure is entry executions minus executions of both children, the liquidation
            // orders and the extra protections. Example: entry 10, target 3, stop 0, liquidations
            // 2 gives open 5.
            open = entry.ExecutionQuantity - target.ExecutionQuantity - stop.ExecutionQuantity
                - entryOrders.Sum(item => item.ExecutionQuantity)
                - protections.Sum(item => item.ExecutionQuantity);
            if (open < decimal.Zero)
                return Indeterminate(BracketProtectionState.Overfilled,
                    "Exit executions exceed entry executions; inspect the current account position.");
            // Resolved needs every leg and protection closed, every liquidation order terminal,
            // and zero open. It is checked before snapshot completeness, so history alone can
            // resolve a bracket.
            if (legs.All(IsClosed) && entryOrders.All(OrderLiquidationContract.Terminal)
                && protections.All(IsClosed) && open == decimal.Zero)
            {
                // Zeros are assigned before the call so the captured values appear in the Resolved
                // assessment.
                open = stopRemaining = targetRemaining = decimal.Zero;
                return Indeterminate(BracketProtectionState.Resolved,
                    "Recorded terminal legs and reconciled executions leave no bracket exposure. "
                    + "This is historical evidence, not the current account position.");
            }

            // Every later outcome concerns outstanding orders, so they all require a Ready, fully
            // loaded ledger in which every involved order appears in the current snapshot.
            if (ledger.State != TradingLedgerState.Ready || !ledger.OpenOrdersComplete
                || !ledger.ExecutionsComplete || !ledger.CompletedOrdersComplete
                || legs.Any(item => !item.ObservedInCurrentSnapshot)
                || entryOrders.Concat(protections).Any(item => !item.ObservedInCurrentSnapshot))
                return Indeterminate(BracketProtectionState.Indeterminate,
                    "A complete current order/execution snapshot is required for outstanding exposure or orders.");

            // For each working leg, Remaining must exist, be non-negative and equal Quantity minus
            // Filled. Example: quantity 10, filled 4 requires remaining 6. LastStatus is non-null
            // here because the fill check above required Filled.
            if (legs.Any(item => !IsClosed(item) && (item.LastStatus?.Remaining is not { } remaining
                || remaining < decimal.Zero
                || remaining != item.Order.Quantity - item.LastStatus!.Filled)))
                return Indeterminate(BracketProtectionState.Indeterminate,
                    "Working-order remaining quantities are missing or inconsistent with cumulative fills.");

            // Working protections are split by order type: STP or TRAIL count as stops, LMT as
            // targets.
            var workingProtectionStops = protections.Where(item => !IsClosed(item)
                && item.Order.OrderType is "STP" or "TRAIL").ToArray();
            var workingProtectionTargets = protections.Where(item => !IsClosed(item) && item.Order.OrderType == "LMT").ToArray();
            // At most one working replacement target is allowed, and only once the original target
            // leg is closed. It then takes the target's place in the checks below.
            if (workingProtectionTargets.Length > 1
                || workingProtectionTargets.Length == 1 && !IsClosed(target))
                return Indeterminate(BracketProtectionState.PossibleReversal,
                    "Multiple working targets could reverse the position; coverage cannot be certified.");
            if (workingProtectionTargets.Length == 1) target = workingProtectionTargets[0];
            // The same rule applies to stops: one working replacement stop is allowed, and only
            // after the original stop leg closes.
            if (workingProtectionStops.Length > 1
                || workingProtectionStops.Length == 1 && !IsClosed(stop))
                return Indeterminate(BracketProtectionState.PossibleReversal,
                    "Multiple working stops could reverse the position; coverage cannot be certified.");
            if (workingProtectionStops.Length == 1) stop = workingProtectionStops[0];

            // A closed exit contributes zero remaining; a working one contributes its reported
            // Remaining.
            targetRemaining = IsClosed(target) ? 0M : target.LastStatus!.Remaining;
            stopRemaining = IsClosed(stop) ? 0M : stop.LastStatus!.Remaining;
            // Reaching here with zero open and a closed entry means some exit is still open, since
            // the all-closed case already returned Resolved.
            if (open == decimal.Zero && IsClosed(entry))
                return Indeterminate(BracketProtectionState.Inconsistent,
                    "Entry exposure is closed, but at least one exit is not confirmed cancelled or filled.");
            // Example: open 5 with stop remaining 6 could sell past flat, so the result is
            // PossibleReversal. Null remaining values make these comparisons false.
            if (open > decimal.Zero && (targetRemaining > open || stopRemaining > open))
                return Indeterminate(BracketProtectionState.PossibleReversal,
                    "An exit quantity exceeds the reconciled open exposure and could reverse the position.");
            // The supported shape is an entry no larger than the draft quantity, limit entry and
            // target with positive prices, and a stop accepted by SupportedStop.
            if (!(entry.Order.Quantity > draft.Quantity) && entry.Order.OrderType == "LMT"
                && entry.Order.LimitPrice > decimal.Zero && target.Order.OrderType == "LMT"
                && target.Order.LimitPrice > decimal.Zero && SupportedStop(stop, draft))
            {
                // The OCA group name is taken from the stop's order reference, which may differ
                // from the intention Id when the stop is a replacement protection.
                var expectedGroup = stop.Order.OrderReference == intent.Id ? intent.Id : stop.Order.OrderReference;
                if (!IsClosed(target) && !IsClosed(stop)
                    && (target.Order.OrderReference != expectedGroup
                        || target.Order.OcaGroup != expectedGroup || stop.Order.OcaGroup != expectedGroup
                        || target.Order.OcaType != 2 || stop.Order.OcaType != 2))
                    return Indeterminate(BracketProtectionState.Indeterminate,
                        "The expected proportional OCA group with blocking is not observed on both exits.");
                // Zero open here implies the entry is still working. PendingEntry then needs all
                // three accepted, with both exits sized to the entry's remaining. Example: entry
                // remaining 10, exits 10 each.
                if (open == decimal.Zero)
                {
                    if (Accepted(entry) && Accepted(target) && Accepted(stop)
                        && targetRemaining == entry.LastStatus!.Remaining
                        && stopRemaining == entry.LastStatus.Remaining)
                        return Indeterminate(BracketProtectionState.PendingEntry,
                            "No entry execution is recorded; the accepted bracket is awaiting entry. Child activation is not yet proven.");
                    return Indeterminate(BracketProtectionState.Indeterminate,
                        "The pending entry does not have two accepted exits sized for its remaining quantity.");
                }
                else if (Accepted(stop) && string.IsNullOrWhiteSpace(stop.LastStatus!.WhyHeld) && stopRemaining == open)
                {
                    // This branch has positive open and an accepted, unheld stop covering exactly
                    // that quantity. A still-working entry could add exposure, so Protected is
                    // withheld.
                    if (!IsClosed(entry))
                        return Indeterminate(BracketProtectionState.Indeterminate,
                            "The partially filled entry can still increase exposure. Review entry and child quantities before adding risk.");
                    // Target coverage only changes the message text; it does not affect the
                    // Protected state.
                    var companion = !(Accepted(target) && string.IsNullOrWhiteSpace(target.LastStatus!.WhyHeld) && targetRemaining == open)
                        ? "The target is absent, held or does not fully cover the exposure; inspect it separately."
                        : "Target quantity also matches.";
                    return Indeterminate(BracketProtectionState.Protected,
                        "An accepted, unheld stop matches the observed open exposure. "
                        + companion + " Execution price is not guaranteed.");
                }
                else
                    return Indeterminate(BracketProtectionState.NotProtected,
                        "The open exposure lacks an accepted, unheld stop with exactly matching remaining quantity.");
            }
            // Any bracket outside the supported shape falls through to Indeterminate.
            return Indeterminate(BracketProtectionState.Indeterminate,
                "Order sizing/type or stop parameters differ from the supported prepared protection.");
        }
        catch (OverflowException)
        {
            return Indeterminate(BracketProtectionState.Indeterminate,
                "Observed quantities exceed the supported numeric range.");
        }

    }

    /// <summary>
    /// Adds a current account snapshot to the exact-ledger protection derivation.
    ///
    /// Outstanding protection requires a complete ledger; an earlier complete
    /// observation cannot be borrowed after the account reconnects. Other
    /// history-backed states remain reportable without new account evidence.
    /// </summary>
    public static BracketProtectionAssessment EvaluateLive(
        OrderIntent intent, OrderRiskContext context)
    {
        // The ledger-only result is computed first. Only states that describe outstanding exposure
        // need live account confirmation.
        var assessment = Evaluate(intent, context.Ledger);
        if (assessment.State is BracketProtectionState.NotApplicable
            or BracketProtectionState.Resolved)
            return assessment;

        var session = context.Session;
        var portfolio = context.Portfolio;
        // The ledger and portfolio must both have started at or after the current session
        // connected, so a snapshot from before a reconnect is rejected. The last account receipt
        // must not be in the future and no older than MaxAccountAge. Example: a 30-second limit
        // with data 45 seconds old fails.
        if (session.State != BrokerConnectionState.Connected || session.ConnectedAtUtc is null
            || BrokerConnectionIdentity.From(session).Key != intent.Plan.Connection.Key
            || context.Ledger.StartedAtUtc is null || context.Ledger.StartedAtUtc < session.ConnectedAtUtc
            || portfolio.State != PortfolioState.Ready || !portfolio.AccountReady
            || !portfolio.PositionsComplete || !portfolio.ValuesComplete
            || portfolio.Account != intent.Plan.Draft.Account
            || portfolio.Connection != intent.Plan.Connection.Key
            || portfolio.StartedAtUtc is null || portfolio.StartedAtUtc < session.ConnectedAtUtc
            || portfolio.LastReceivedAtUtc is not { } received || received > context.NowUtc
            || context.NowUtc - received > intent.Policy.MaxAccountAge)
            return assessment with
            {
                State = BracketProtectionState.Indeterminate,
                Reasons = ["Live protection requires a connected session and complete current account and order snapshots."]
            };

        // The exposure check against the account position runs only after all session and snapshot
        // conditions pass.
        return ReconcilePosition(intent, portfolio, assessment);
    }

    /// <summary>
    /// Adds a retained account observation to exact-ledger protection
    /// derivation inside the signal's observation boundary.
    /// </summary>
    public static BracketProtectionAssessment EvaluateObserved(
        OrderIntent intent, PortfolioSnapshot portfolio, TradingLedgerSnapshot ledger,
        DateTimeOffset now, TimeSpan maxAge)
    {
        // Same flow as EvaluateLive, but completeness is judged by
        // ObservedAccountSnapshots.Complete at the supplied clock and age limit instead of the
        // live session.
        var assessment = Evaluate(intent, ledger);
        if (assessment.State is BracketProtectionState.NotApplicable
            or BracketProtectionState.Resolved)
            return assessment;
        if (!ObservedAccountSnapshots.Complete(intent.Plan.Draft.Account,
            portfolio, ledger, now, maxAge))
            return assessment with
            {
                State = BracketProtectionState.Indeterminate,
                Reasons = ["Observed protection needs complete, matching account and order snapshots at the analysis clock."]
            };

        return ReconcilePosition(intent, portfolio, assessment);
    }

    private static BracketProtectionAssessment ReconcilePosition(
        OrderIntent intent, PortfolioSnapshot portfolio, BracketProtectionAssessment result)
    {
        // Results without an open quantity, or whose BlocksNewEntries is true, are returned as
        // they are.
        if (result.OpenQuantity is not { } expectedQuantity || result.BlocksNewEntries)
            return result;

        try
        {
            // Net position sums every portfolio position with the draft's ConId. A sell bracket
            // expects it negative. Example: sell open 5 expects −5, and a net of −3 yields
            // Overfilled.
            var netQuantity = portfolio.Positions
                .Where(item => item.Instrument.ConId == intent.Plan.Draft.Instrument.ConId)
                .Sum(item => item.Quantity);
            var expectedExposure = intent.Plan.Draft.Direction == OrderDirection.Buy
                ? expectedQuantity
                : -expectedQuantity;
            return netQuantity == expectedExposure ? result : result with
            {
                State = BracketProtectionState.Overfilled,
                Reasons = ["The current account position differs from this bracket's signed execution exposure. External activity or incomplete history must be reconciled."]
            };
        }
        catch (OverflowException)
        {
            return result with
            {
                State = BracketProtectionState.Indeterminate,
                Reasons = ["Account position quantities exceed the supported numeric range."]
            };
        }
    }

    /// <summary>
    /// Completed orders report their own status. Otherwise the latest status event wins, falling
    /// back to the order's status when there is none.
    /// </summary>
    private static string Status(ObservedOrder order) => order.Order.Completed
        ? order.Order.Status : order.LastStatus?.Status ?? order.Order.Status;
    private static bool IsClosed(ObservedOrder order) => Status(order) is "Filled" or "Cancelled" or "ApiCancelled";
    /// <summary>
    /// A completed order never counts as accepted, even if its status text says Submitted.
    /// </summary>
    private static bool Accepted(ObservedOrder order) => !order.Order.Completed
        && Status(order) is "Submitted" or "PreSubmitted";

    /// <summary>
    /// The stop must be GTC and exclude extended hours. A trailing draft needs a TRAIL amount in
    /// (0, draft trail] with no percent. Otherwise an STP must be priced at or beyond the draft
    /// stop toward the entry: for a buy draft stop of 95, 96 passes and 94 fails.
    /// </summary>
    private static bool SupportedStop(ObservedOrder stop, BracketDraft draft) =>
        stop.Order.TimeInForce == "GTC" && !stop.Order.OutsideRegularHours &&
        (draft.TrailingAmount is { } trail
            ? stop.Order.OrderType == "TRAIL" && stop.Order.TrailingAmount > decimal.Zero
                && stop.Order.TrailingAmount <= trail && stop.Order.TrailingPercent is null
            : stop.Order.OrderType == "STP" && stop.Order.StopPrice > decimal.Zero
                && (draft.Direction == OrderDirection.Buy
                    ? stop.Order.StopPrice >= draft.StopPrice
                    : stop.Order.StopPrice <= draft.StopPrice));
}
