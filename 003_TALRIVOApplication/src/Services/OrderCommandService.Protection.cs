/*
 * Manages replacement protective stops, with an optional OCA target, for a parent order's open
 * exposure. ProtectionContext loads a snapshot, refuses it while other commands for the account
 * are pending, and hides the stop's own intent. ReviewProtection checks the stop against live
 * contract data and quotes and builds the plan. CheckProtectionUnchanged re-runs that review to
 * catch drift before sending. ReconcileProtectionAsync, run under the shared command gate,
 * compares a claimed or uncertain stop with fresh orders, executions and position before it
 * records the outcome in the Protections store. RequireProtectionAmendmentResult checks the same
 * kind of evidence after an amended stop.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed partial class OrderCommandService
{
    /// <summary>
    /// Confirms a sent or uncertain replacement stop only from evidence gathered after its
    /// transmission claim. Any mismatch throws and leaves the stored intent untouched. On success
    /// it moves the intent to a terminal or observed-coverage state.
    /// </summary>
    public async Task<OrderProtectionIntent> ReconcileProtectionAsync(string id, CancellationToken token = default)
    {
        // Serialises commands; every path after this point releases the gate in the finally block.
        await EnterCommandAsync(token);
        try
        {
            var intent = await Protection(id, token);
            // A stop that was halted before sending has nothing at the broker to reconcile, so
            // only claimed or uncertain intents qualify.
            if (!intent.IsPending || intent.State == OrderProtectionState.StoppedBeforeSend) throw new InvalidOperationException("Select a claimed or uncertain replacement protection.");
            var context = await WithStoredIntents(token);
            var attempt = intent.Plan.Exposure;
            var parent = attempt.Parent;
            RequireLiquidationSnapshot(parent, context);
            // Both the order ledger and the portfolio must have started strictly after the claim.
            // A snapshot begun at or before the claim could miss the stop's effects.
            if (!intent.TransmissionClaimedAtUtc.HasValue || context.Ledger.StartedAtUtc <= intent.TransmissionClaimedAtUtc || context.Portfolio.StartedAtUtc <= intent.TransmissionClaimedAtUtc)
                throw new InvalidOperationException("Refresh complete orders, executions and portfolio after the protection attempt.");
            // Orders that existed at review time must still be terminal with identical fills,
            // quantities and average price; otherwise the exposure baseline is no longer valid.
            foreach (var before in attempt.PriorOrders)
            {
                var observed = context.Ledger.Orders.SingleOrDefault(item => SameOrderIdentity(item.Order, before.Order));
                if (observed is not { ObservedInCurrentSnapshot: true } || !OrderLiquidationContract.Terminal(observed) ||
                    observed.LastStatus?.Filled != before.LastStatus.Filled || observed.ExecutionQuantity != before.ExecutionQuantity ||
                    observed.ExecutionAveragePrice != before.ExecutionAveragePrice)
                    throw new InvalidOperationException("Earlier order identities or executions changed; reconcile exposure before confirming protection.");
            }
            // A pending cancel aimed at this stop could remove its coverage, so it has to settle
            // first.
            if (context.Ledger.Cancellations.Any(item => item.IsPending && item.Plan.ReplacementStop?.Id == id))
                throw new InvalidOperationException("Reconcile the pending cancellation of this protection before confirming its remaining coverage.");
            // Exits carrying this stop's order reference are the new protection orders created by
            // this attempt.
            var current = ProtectionEvidence.Orders(parent, context.Ledger).Where(item => item.Order.OrderReference == id).ToArray();
            if (current.Any(item => !item.ObservedInCurrentSnapshot)) throw new InvalidOperationException("Every new protection exit must be observed in the current snapshot.");
            var newlyExecuted = current.Sum(item => item.ExecutionQuantity);
            // Example: OpenQuantity 10 and 4 units executed by the new exits leave 6.
            var remaining = attempt.OpenQuantity - newlyExecuted;
            // Signed check: a buy parent leaves a long position, so the account must show +6; a
            // sell parent must show -6.
            if (Position(parent, context) != (parent.Plan.Draft.Direction == OrderDirection.Buy ? remaining : -remaining))
                throw new InvalidOperationException("Current account position does not match the remaining execution exposure.");
            // With no matching exits, All returns true, so an empty set counts as terminal and
            // skips the live coverage check.
            var terminal = current.All(OrderLiquidationContract.Terminal);
            var validation = BracketProtectionEvaluator.EvaluateLive(parent, context);
            if (!terminal && validation.State != BracketProtectionState.ProtectiveStopCovered)
                throw new InvalidOperationException("The exact stop is not accepted, unheld and sized for the current exposure. " + string.Join(" ", validation.Reasons));
            // Identity set of every order accounted for at review plus the new exits, keyed by
            // client and order id.
            var known = attempt.PriorOrders.Concat(attempt.OtherOrders).Concat(current).Select(item => (item.Order.ClientId, item.Order.OrderId)).ToHashSet();
            // Rejects any order on this account and contract that is unknown. It also rejects a
            // known order that is still active and is not one of the new exits.
            if (context.Ledger.Orders.Any(item => item.Order.Account == parent.Plan.Draft.Account && item.Order.Instrument.ConId == parent.Plan.Draft.Instrument.ConId &&
                (!known.Contains((item.Order.ClientId, item.Order.OrderId)) || (!current.Contains(item) && !OrderLiquidationContract.Terminal(item)))))
                throw new InvalidOperationException("A competing order appeared or became active; review this contract before confirming protection.");
            // ExecutedQuantity and RemainingExposure repeat the figures that were checked against
            // the position above.
            var confirmed = intent with
            {
                State = terminal ? OrderProtectionState.TerminalBeforeProtection : OrderProtectionState.ObservedProtection,
                UpdatedAtUtc = _time.GetUtcNow(),
                ExecutedQuantity = current.Sum(item => item.ExecutionQuantity),
                RemainingExposure = remaining,
                Message = terminal
                    ? remaining == 0 ? "The replacement protection is terminal. Effective executions and the fresh account position agree: no remaining exposure."
                        : "The replacement protection is terminal with residual exposure. The position is unprotected; review another stop or liquidation."
                    : intent.Plan.OcaTarget is null
                        ? "An accepted, unheld stop matches the fresh position and effective executions. This records coverage at this snapshot; later broker changes can remove it. No target was recreated."
                        : "Replacement OCA exits and effective fills are reconciled against the fresh position. " + string.Join(" ", validation.Reasons)
            };
            // The intent's prior state is passed along with the new record, so the store receives
            // both the old and the new state.
            await Protections!.TransitionAsync(confirmed, intent.State, token);
            return confirmed;
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Pure review step: derives the liquidation plan from the evaluated open quantity, then adds
    /// stop, trailing amount and optional target. Rule violations surface as
    /// InvalidOperationException.
    /// </summary>
    private static OrderProtectionPlan ReviewProtection(OrderIntent parent, string id, decimal stop, decimal? trailing,
        bool acknowledged, OrderRiskContext snapshot, OrderIdReservation reservation, OrderProtectionTarget? target = null)
    {
        // A missing open quantity is treated as zero exposure.
        var exposed = BracketProtectionEvaluator.Evaluate(parent, snapshot.Ledger).OpenQuantity ?? 0m;
        var plan = ReviewLiquidation(parent, id, exposed, acknowledged, snapshot, reservation);
        var instrument = parent.Plan.Draft.Instrument;
        // Single throws unless the snapshot holds exactly one quote for the contract.
        var market = snapshot.Market.Single(item => item.Instrument.ConId == instrument.ConId);
        // For a buy parent (long) the stop must sit below the bid; for a sell parent (short) it
        // must sit above the ask. Tick size, multiplier and price rule must match the live
        // contract.
        if (market.Instrument.MinTick != instrument.MinTick || market.Instrument.Multiplier != instrument.Multiplier ||
            !ContractPriceGrid.HasSameRule(market.Instrument, instrument) || (parent.Plan.Draft.Direction == OrderDirection.Buy ? stop >= market.Quote.Bid : stop <= market.Quote.Ask))
            throw new InvalidOperationException("A replacement stop must use current contract metadata and remain beyond the live bid/ask in the protective direction.");
        // A target needs a fresh book with sizes and must lie on the profit side: above the bid
        // when long, below the ask when short.
        if (target is not null && (!QuoteFreshness.Book(market.Quote, snapshot.NowUtc, parent.Policy.MaxQuoteAge, requireSizes: true) ||
            (parent.Plan.Draft.Direction == OrderDirection.Buy ? target.Price <= market.Quote.Bid : target.Price >= market.Quote.Ask)))
            throw new InvalidOperationException("The restored target must remain beyond a fresh live book in the profit-taking direction.");
        try
        {
            var result = new OrderProtectionPlan(plan, stop, trailing, OrderProtectionContract.NominalRisk(plan, stop, trailing)) { OcaTarget = target };
            OrderProtectionContract.ValidatePlan(result);
            return result;
        }
        catch (Exception exception) when (exception is InvalidDataException or OverflowException)
        {
            throw new InvalidOperationException(exception.Message, exception);
        }
    }

    private async Task<OrderRiskContext> ProtectionContext(string ownId, CancellationToken token)
    {
        var context = await WithStoredIntents(token);
        var account = context.Ledger.Account;
        // Blocks while any intent on this account is claimed, awaiting the broker or uncertain.
        // Pending cancellations, amendments, liquidations and other protections on the account
        // block too.
        if (context.Ledger.Intents.Any(item => item.Plan.Draft.Account == account && item.State is OrderIntentState.TransmissionClaimed or OrderIntentState.SentAwaitingBroker or OrderIntentState.Uncertain) ||
            context.Ledger.Cancellations.Any(item => item.Plan.Target.Order.Account == account && item.IsPending) ||
            context.Ledger.Amendments.Any(item => item.Plan.Target.Order.Account == account && item.IsPending) ||
            context.Ledger.Liquidations.Any(item => item.Plan.Parent.Plan.Draft.Account == account && item.IsPending) ||
            context.Ledger.Protections.Any(item => item.Id != ownId && item.Plan.Exposure.Parent.Plan.Draft.Account == account && item.IsPending))
            throw new InvalidOperationException("Resolve or discard pending account commands before restoring protection.");
        // Removes this stop's own intent so that re-reviewing it does not count its own record as
        // existing protection.
        return context with { Ledger = context.Ledger with { Protections = context.Ledger.Protections.Where(item => item.Id != ownId).ToArray() } };
    }

    /// <summary>
    /// Guards transmission. It rebuilds the plan from a fresh snapshot with the stored stop,
    /// trailing amount, target and reservation, and throws when anything that fed the original
    /// review has moved.
    /// </summary>
    private async Task CheckProtectionUnchanged(OrderProtectionPlan plan, string ownId, CancellationToken token)
    {
        var before = plan.Exposure;
        var snapshot = await ProtectionContext(ownId, token);
        var fresh = ReviewProtection(before.Parent, before.Reference, plan.StopPrice, plan.TrailingAmount, before.UnprotectedRiskAcknowledged, snapshot, before.Reservation, plan.OcaTarget);
        var questioned = fresh.Exposure;
        // SequenceEqual is order-sensitive, so the same orders in a different sequence also count
        // as a change.
        if (questioned.Connection != before.Connection || questioned.TradingGeneration != before.TradingGeneration || questioned.AccountPosition != before.AccountPosition ||
            questioned.OpenQuantity != before.OpenQuantity || fresh.NominalStopRisk != plan.NominalStopRisk ||
            !questioned.PriorOrders.SequenceEqual(before.PriorOrders) || !questioned.OtherOrders.SequenceEqual(before.OtherOrders))
            throw new InvalidOperationException("Reviewed orders, executions, position, risk or connection changed. Discard the unsent stop and review again.");
    }

    /// <summary>
    /// Frees the order id reserved for the stop and, when a target exists, the target's separate
    /// reservation.
    /// </summary>
    private void ReleaseProtectionReservations(OrderProtectionPlan plan)
    {
        broker.ReleaseReservation(plan.Exposure.Reservation);
        if (plan.OcaTarget is not null) broker.ReleaseReservation(plan.OcaTarget.Reservation);
    }

    private async Task<OrderProtectionIntent> Protection(string id, CancellationToken token) =>
        await Protections!.GetAsync(id, token) ?? throw new InvalidOperationException("Replacement stop not found.");

    /// <summary>
    /// Checks that an amended replacement stop's fills agree with a fresh position. Stops paired
    /// with an OCA target are handled by the OCA-specific check instead.
    /// </summary>
    private static void RequireProtectionAmendmentResult(OrderAmendmentIntent intent, ObservedOrder observed, OrderRiskContext snapshot)
    {
        var plan = intent.Plan;
        var parent = plan.ReplacementStop.Plan.Exposure.Parent;
        if (plan.ReplacementStop.Plan.OcaTarget is not null) { RequireOcaAmendmentResult(intent, observed, snapshot); return; }
        RequireLiquidationSnapshot(parent, snapshot);
        // The claim time is compared directly, and a missing claim time also triggers this
        // refresh error.
        if (!intent.TransmissionClaimedAtUtc.HasValue || snapshot.Portfolio.StartedAtUtc <= intent.TransmissionClaimedAtUtc)
            throw new InvalidOperationException("Refresh a complete portfolio after the replacement-stop amendment attempt.");
        // Earlier incarnations of this stop in the reviewed bracket must remain terminal with
        // unchanged fills.
        foreach (var before in plan.Bracket.Where(item => item.Order.OrderReference == plan.ReplacementStop.Id))
        {
            var evidence = snapshot.Ledger.Orders.SingleOrDefault(item => SameOrderIdentity(item.Order, before.Order));
            if (evidence is not { ObservedInCurrentSnapshot: true } || !OrderLiquidationContract.Terminal(evidence) ||
                evidence.LastStatus?.Filled != before.LastStatus.Filled || evidence.ExecutionQuantity != before.ExecutionQuantity)
                throw new InvalidOperationException("Earlier exposure evidence changed after amendment review.");
        }
        var status = observed.LastStatus;
        // Example: quantity 10 and filled 3 require 3 executed units and, while the stop is not
        // terminal, remaining 7. A Filled status requires filled 10 and remaining 0. The quantity
        // must also equal the amendment target's.
        if (status.Filled is null || status.Filled < 0 || status.Filled > observed.Order.Quantity || observed.Order.Quantity != plan.Target.Order.Quantity ||
            status.Filled != observed.ExecutionQuantity || OrderLiquidationContract.Status(observed) == "Filled" && (status.Filled != observed.Order.Quantity || status.Remaining != 0) ||
            !OrderLiquidationContract.Terminal(observed) && (status.Remaining is null || status.Remaining < 0 || status.Remaining != observed.Order.Quantity - status.Filled))
            throw new InvalidOperationException("The amended stop's cumulative and effective fills must agree.");
        foreach (var execution in snapshot.Ledger.Executions.Select(item => item.Execution)
            .Where(item => item.OrderReference == plan.ReplacementStop.Id))
        {
            // Execution sides BOT and SLD are mapped to the order sides BUY and SELL before
            // comparison; other values are compared as given.
            if (execution.PermanentId != observed.Order.PermanentId || execution.Instrument.ConId != observed.Order.Instrument.ConId || execution.Account != observed.Order.Account ||
                (execution.Side == "BOT" ? "BUY" : execution.Side == "SLD" ? "SELL" : execution.Side) != observed.Order.Side ||
                (!string.IsNullOrEmpty(execution.OrderReference) && execution.OrderReference != observed.Order.OrderReference))
                throw new InvalidOperationException("The amended stop's execution identity is contradictory.");
        }
        // The target's earlier executions are added back because the observed cumulative fills
        // include them. Example: open 8 after the target had 2 fills, now 5 filled: 8 + 2 − 5 = 5.
        var remaining = plan.Protection.OpenQuantity!.Value + plan.Target.ExecutionQuantity - observed.ExecutionQuantity;
        if (remaining < 0 || Position(parent, snapshot) != (parent.Plan.Draft.Direction == OrderDirection.Buy ? remaining : -remaining))
            throw new InvalidOperationException("The fresh signed account position does not match the amended stop's effective fills.");
    }
}
