/*
 * Verifies fresh broker and ledger evidence before scheduled closes, amended OCA exits and
 * risk-refused entries are allowed to proceed, and coordinates shutdown with command execution.
 * ReviewScheduledCloseAsync builds a review from a new liquidation snapshot and picks the next leg
 * or protection to cancel. CheckScheduledCancellationAsync repeats that review just before
 * transport, passing its own cancellation ID, and accepts a cancellation intent only if the review
 * names the same order. The _shutdownSync lock guards _stopping, and the _gate command slot
 * serialises commands: BeginShutdown and CreateStrategyPaperExecution share the lock, while
 * ShutdownAsync and EnterCommandAsync share the gate.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace TALRIVO.Application.Services;

public sealed partial class OrderCommandService
{
    /// <summary>
    /// Returns normally only when the snapshot was taken after the amendment was claimed, earlier
    /// terminal bracket evidence is unchanged, and the OCA exits, remaining quantity, account
    /// position and competing orders all agree with the amended plan; any mismatch throws.
    /// </summary>
    static void RequireOcaAmendmentResult(OrderAmendmentIntent intent, ObservedOrder observed, OrderRiskContext snapshot)
    {
        var plan = intent.Plan;
        var source = plan.ReplacementStop;
        var parent = source.Plan.Exposure.Parent;
        RequireLiquidationSnapshot(parent, snapshot);
        // A missing claim time is rejected, and so is an equal time, because the snapshot must
        // start strictly after the claim.
        if (!intent.TransmissionClaimedAtUtc.HasValue || snapshot.Portfolio.StartedAtUtc <= intent.TransmissionClaimedAtUtc)
            throw new InvalidOperationException("Refresh complete account and order snapshots after the OCA amendment.");
        foreach (var before in plan.Bracket.Where(OrderLiquidationContract.Terminal))
        {
            // SingleOrDefault throws if two ledger orders match the same economic order, so
            // duplicates also fail here.
            var now = snapshot.Ledger.Orders.SingleOrDefault(order => OrderCommandService.SameEconomicOrder(order.Order, before.Order));
            if (now is not null && now.ObservedInCurrentSnapshot && OrderLiquidationContract.Terminal(now) && now.ExecutionQuantity == before.ExecutionQuantity &&
                now.ExecutionAveragePrice == before.ExecutionAveragePrice && now.LastStatus?.Filled == before.LastStatus.Filled) continue;
            throw new InvalidOperationException("Prior exposure evidence changed after OCA amendment review.");
        }
        // The OCA orders are evaluated against a copy of the ledger in which this intent, in
        // ObservedRequestedParameters state, replaces any amendment with the same Id; the
        // snapshot's own ledger is left as it was.
        var amendment = intent with { State = OrderAmendmentState.ObservedRequestedParameters };
        var ledger = snapshot.Ledger with { Amendments = snapshot.Ledger.Amendments.Where(item => item.Id != intent.Id).Append(amendment).ToArray() };
        var orders = ProtectionEvidence.OcaOrders(source, ledger, false);
        if (orders.Any(ProtectionOrderContract.RiskAllowed)) throw new InvalidOperationException("Refresh both OCA exits after amendment.");
        // For example, an open exposure of 100 with OCA exits owning 40 remaining gives 60; that
        // value must not exceed the protection's open quantity or drop below zero, and a Buy
        // parent needs position +60 while a Sell parent needs -60.
        var remaining = source.Plan.Exposure.OpenQuantity - orders.Sum(ProtectionEvidence.OwnedRemaining);
        if (orders.Any(OrderCommandService.BothOcaLegsIdentified) || remaining > plan.Protection.OpenQuantity)
            throw new InvalidOperationException("Linked OCA fills and remaining quantities do not explain the amended exposure.");
        if (remaining < 0 || Position(parent, snapshot) != (parent.Plan.Draft.Direction == OrderDirection.Buy ? remaining : -remaining))
            throw new InvalidOperationException("The account position does not match the OCA exits' effective fills.");
        // Orders are matched by the (ClientId, OrderId) pair, so any order on the same account and
        // contract outside the bracket and other orders counts as a competing order.
        var known = plan.Bracket.Concat(plan.OtherOrders).Select(order => (order.Order.ClientId, order.Order.OrderId)).ToHashSet();
        if (snapshot.Ledger.Orders.Any(order => order.Order.Account == parent.Plan.Draft.Account &&
            order.Order.Instrument.ConId == parent.Plan.Draft.Instrument.ConId && !known.Contains((order.Order.ClientId, order.Order.OrderId))))
            throw new InvalidOperationException("A competing order appeared after OCA amendment review.");
        // Live protection is checked only while the observed order is still working, using the
        // amended ledger copy.
        if (!OrderLiquidationContract.Terminal(observed) &&
            BracketProtectionEvaluator.EvaluateLive(parent, snapshot with { Ledger = ledger }).State != BracketProtectionState.Protected)
            throw new InvalidOperationException("The amended OCA protection no longer covers the fresh exposure.");
    }

    /// <summary>
    /// Returns only when the report allows the entry; every other path throws. When a journal store
    /// exists, the rejection is appended before throwing.
    /// </summary>
    async Task RequireAllowedAsync(OrderRiskReport report, BracketDraft draft, TradingRiskPolicy policy, OrderRiskContext snapshot, OrderRiskCheckStage stage, string intentId, CancellationToken token)
    {
        if (report.Allowed) return;
        var reasons = string.Join("\n", report.Reasons);
        var store = amendmentRisk;
        if (store is not null)
        {
            var contextSnapshot = OrderRiskInputs.Capture(snapshot);
            // The copied context has its amendment risk checks set to null before it is stored in
            // the rejection.
            contextSnapshot = contextSnapshot with { Ledger = contextSnapshot.Ledger with { AmendmentRiskChecks = null } };
            var rejection = new OrderRiskRejection
            {
                Id = "IBR-" + Guid.NewGuid().ToString("N"), Stage = stage, IntentId = intentId,
                ProductVersion = typeof(OrderCommandService).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion,
                Draft = draft, Policy = policy, Report = report, Context = contextSnapshot
            };
            var evt = new TradingEvent
            {
                Id = rejection.Id, Kind = TradingEventKind.OrderRiskRejected, Account = rejection.LedgerAccount,
                Connection = rejection.Connection, Generation = "risk:" + rejection.Id,
                ReceivedAtUtc = snapshot.NowUtc, RiskRejection = rejection, Message = reasons
            };
            try
            {
                await store.AppendAsync(evt, token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other append failure disarms the service before the refusal is reported,
                // keeping the original error as the inner exception.
                Disarm();
                throw new InvalidOperationException("Entry refused. The risk decision could not be recorded; no order was sent.\n" + reasons, ex);
            }
        }
        // Reached when no store is configured or after the rejection was recorded; the message
        // lists the report's reasons, one per line.
        throw new InvalidOperationException(reasons);
    }

    public Task<ScheduledCloseReview> ReviewScheduledCloseAsync(ScheduledCloseTarget target, CancellationToken token = default) =>
        ReviewScheduledCloseCore(target, ownCancellationId: null, token);

    /// <summary>
    /// A non-null ownCancellationId is passed to LiquidationContext so that the caller's own
    /// pending cancellation is not treated as a conflict.
    /// </summary>
    async Task<ScheduledCloseReview> ReviewScheduledCloseCore(ScheduledCloseTarget target, string? ownCancellationId, CancellationToken token)
    {
        var parent = await Get(target.ParentIntentId, token);
        if (!target.CancellationAndMarketRiskAcknowledged || parent.State != OrderIntentState.Reconciled ||
            parent.Plan.Draft.Account != target.Account || parent.Plan.Connection.Key != target.Connection ||
            parent.Plan.Draft.Instrument.StableKey != target.InstrumentKey)
            throw new InvalidOperationException("The scheduled bracket, account, connection or risk acknowledgement no longer matches its reconciled intention.");
        // Do not fail closed merely because this command's own earlier request
        // remains a current cancellation conflict; its precise identity is checked
        // below and planning excludes conflicts only for that exact conflict ID.
        var snapshot = await LiquidationContext(null, token, ownCancellationId);
        RequireLiquidationSnapshot(parent, snapshot);
        var protection = BracketProtectionEvaluator.Evaluate(parent, snapshot.Ledger);
        // The exposure must be known and non-negative, and the bracket must not be reversed,
        // before any leg can be chosen.
        if (protection.OpenQuantity is not { } quantity || quantity < 0 || protection.State == BracketProtectionState.Reversed)
            throw new InvalidOperationException("Scheduled close requires explained execution exposure. " + string.Join(" ", protection.Reasons));
        // Bracket legs are ordered by OrderId, so offsets 0 to 2 used below and by
        // CheckScheduledCancellationAsync refer to this order.
        var bracket = snapshot.Ledger.Orders.Where(order => order.Order.Account == target.Account && order.Order.OrderReference == parent.Id).OrderBy(order => order.Order.OrderId).ToArray();
        var evidence = LiquidationEvidence.Orders(parent, snapshot.Ledger);
        var protections = ProtectionEvidence.Orders(parent, snapshot.Ledger);
        var owned = bracket.Concat(evidence).Concat(protections).ToArray();
        // Requires exactly three bracket legs. Each owned order must be current, have a positive
        // permanent ID and execution matching Filled. A working order must be cancellable, not
        // completed, and have Remaining equal to Quantity minus Filled, for example 100 - 30 = 70.
        // Permanent IDs must be distinct across all lists, and all liquidation evidence must be
        // terminal.
        if (bracket.Length != 3 || owned.Any(order => !order.ObservedInCurrentSnapshot || order.Order.PermanentId <= 0 ||
            order.ExecutionQuantity != order.LastStatus?.Filled || (!OrderLiquidationContract.Terminal(order) && (order.Order.Completed || !OrderCancellationContract.CancellableStatus(OrderLiquidationContract.Status(order)) ||
            order.LastStatus?.Remaining is not { } remaining || remaining <= 0 || remaining != order.Order.Quantity - order.LastStatus.Filled))) || owned.Select(order => order.Order.PermanentId).Distinct().Count() != owned.Length ||
            evidence.Any(order => !OrderLiquidationContract.Terminal(order)))
            throw new InvalidOperationException("Every owned order needs a current, exact identity and consistent fills; pending or uncertain exits must be resolved first.");
        // Any other order on this account and contract that is not owned must be currently
        // observed and terminal.
        if (snapshot.Ledger.Orders.Where(order => order.Order.Account == target.Account && order.Order.Instrument.ConId == parent.Plan.Draft.Instrument.ConId && !owned.Contains(order)).ToArray().Any(order => !order.ObservedInCurrentSnapshot || !OrderLiquidationContract.Terminal(order)))
            throw new InvalidOperationException("Another working or unverified order exists on this contract. Review it before scheduled closure.");
        var position = Position(parent, snapshot);
        if (position != (parent.Plan.Draft.Direction == OrderDirection.Buy ? quantity : -quantity))
            throw new InvalidOperationException("The fresh account position differs from the scheduled bracket's execution exposure.");
        var parentEvidence = new ScheduledCloseEvidence(snapshot.Ledger.Generation, snapshot.Portfolio.Generation, snapshot.NowUtc, quantity, position, owned);
        // With every owned order terminal and zero exposure, the review reports nothing to cancel.
        if (owned.All(OrderLiquidationContract.Terminal) && quantity == 0)
            return new ScheduledCloseReview(parent, parentEvidence, null, null);
        RequireLiquidationMarket(parent, snapshot);
        // Consent must exist and match both the target account and the connection identity derived
        // from the current session.
        if (Consent is not { } consent || consent.Account != target.Account || consent.Connection != BrokerConnectionIdentity.From(snapshot.Session))
            throw new InvalidOperationException("Scheduled closure requires a current ten-minute paper confirmation for this exact account and connection. Enable it in Order desk before the due time.");
        var stops = protections.Where(order => order.Order.OrderType is "STP" or "TRAIL" && !OrderLiquidationContract.Terminal(order)).ToArray();
        var replacementTargets = protections.Where(order => order.Order.OrderType == "LMT" && !OrderLiquidationContract.Terminal(order)).ToArray();
        if (replacementTargets.Length > 1)
            throw new InvalidOperationException("Multiple working replacement targets need manual reconciliation.");
        // Because && binds tighter than ||, a single working stop is accepted only when owned[2],
        // the third bracket leg, is terminal.
        if (stops.Length > 1 || stops.Length == 1 && !OrderLiquidationContract.Terminal(owned[2]))
            throw new InvalidOperationException("Multiple working stops need manual reconciliation.");
        // Working bracket legs are cancelled first, lowest OrderId first, and no protection ID is
        // returned with them.
        for (var offset = 0; offset < bracket.Length; offset++) if (!OrderLiquidationContract.Terminal(bracket[offset])) return new ScheduledCloseReview(parent, parentEvidence, offset, null);
        // A working replacement target is preferred over a working stop; Single throws unless
        // exactly one protection intent carries the order's reference.
        if ((replacementTargets.FirstOrDefault() ?? stops.FirstOrDefault()) is { } next)
        {
            var intent = snapshot.Ledger.Protections.Single(item => item.Id == next.Order.OrderReference);
            if (intent.State != OrderProtectionState.ObservedProtection)
                throw new InvalidOperationException("Reconcile the replacement stop before scheduled closure.");
            // Offset 1 marks the protection plan's target order and 0 its stop, matching how
            // CheckScheduledCancellationAsync derives the order ID.
            return new ScheduledCloseReview(parent, parentEvidence, OrderProtectionContract.IsTarget(intent.Plan, next.Order) ? 1 : 0, intent.Id);
        }
        // Reached when all bracket legs are terminal and no protection order is working; the
        // evidence still carries the remaining quantity.
        return new ScheduledCloseReview(parent, parentEvidence, null, null);
    }

    async Task CheckScheduledCancellationAsync(OrderCancellationIntent intent, ScheduledCloseTarget target, CancellationToken token)
    {
        var review = await ReviewScheduledCloseCore(target, intent.Id, token);
        // For a bracket leg, the expected ID is FirstOrderId plus the offset, for example 500 + 2
        // = 502. Otherwise it comes from the intent's replacement stop plan, and it is null when
        // there is no stop.
        int? orderId = review.CancelProtectionId is null && review.CancelLegOffset is { } offset ? review.Parent.Plan.Reservation.FirstOrderId + offset : intent.Plan.ReplacementStop is { } stop ? OrderProtectionContract.OrderId(stop.Plan, review.CancelLegOffset == 1) : null;
        // The parent, the protection ID, the expected order ID and the target's presence in the
        // reviewed evidence must all still agree.
        if (review.Parent.Id == intent.Plan.ParentIntentId && review.CancelProtectionId == intent.Plan.ReplacementStop?.Id && orderId == intent.Plan.Target.Order.OrderId && review.Evidence.Orders.Contains(intent.Plan.Target))
            return;
        throw new InvalidOperationException("The scheduled cancellation sequence or reviewed target changed before transport.");
    }

    public bool IsStopping { get { lock (_shutdownSync) return _stopping; } }

    /// <summary>
    /// Setting the flag and disarming under the lock means CreateStrategyPaperExecution cannot
    /// start a session once shutdown has begun.
    /// </summary>
    public void BeginShutdown()
    {
        lock (_shutdownSync)
        {
            _stopping = true;
            Disarm();
            DisarmStrategyPaperSession(null);
        }
    }

    /// <summary>
    /// Blocks further commands and waits for an in-flight command.
    /// </summary>
    public async Task ShutdownAsync(CancellationToken cancellationToken = default)
    {
        BeginShutdown();
        // Acquiring the gate shows that no command holds it; it is released at once because later
        // commands are refused by the stopping flag. The wait is limited to ten seconds.
        if (!await _gate.WaitAsync(TimeSpan.FromSeconds(10), cancellationToken))
            throw new TimeoutException("An order command is still completing. Capture readers must remain active until it finishes.");
        _gate.Release();
    }

    /// <summary>
    /// The flag is checked before and after waiting, because shutdown can begin while a caller is
    /// queued. On the late refusal the gate is released so ShutdownAsync can acquire it; after a
    /// normal return, the caller owns the gate.
    /// </summary>
    async Task EnterCommandAsync(CancellationToken token)
    {
        ObjectDisposedException.ThrowIf(IsStopping, this);
        await _gate.WaitAsync(token);
        if (IsStopping) { _gate.Release(); throw new ObjectDisposedException(nameof(OrderCommandService)); }
    }

    /// <summary>
    /// True exactly when the journal store exists, which CreateStrategyPaperExecution also
    /// requires.
    /// </summary>
    public bool SupportsStrategyPaper => amendmentRisk is not null;

    public StrategyPaperExecution CreateStrategyPaperExecution(Func<bool> observationReady,
        StrategyPaperSnapshotCoordinator? snapshots = null, bool periodicRefresh = false,
        Func<string?>? observationBlockReason = null)
    {
        lock (_shutdownSync)
        {
            // Refuses creation once shutdown has begun; a missing journal store throws below.
            ObjectDisposedException.ThrowIf(_stopping, this);
            return new StrategyPaperExecution(this,
            amendmentRisk ?? throw new InvalidOperationException("A durable trading journal is required for automatic paper execution."), observationReady,
            _time, snapshots, periodicRefresh, observationBlockReason);
        }
    }

    /// <summary>
    /// Passes no member index; the paper mandate is optional.
    /// </summary>
    public Task<OrderIntent> PrepareObservedAsync(StrategyObservationHeader header,
        StrategyObservationFrame frame, string observationPath, CancellationToken token = default,
        string? paperMandateId = null)
        => PrepareObservedCoreAsync(header, frame, observationPath, token, paperMandateId, null);

    /// <summary>
    /// Both a mandate and a member index are required here, and they are forwarded to the same core
    /// method.
    /// </summary>
    internal Task<OrderIntent> PrepareCombinedObservedAsync(StrategyObservationHeader header,
        StrategyObservationFrame frame, string path, int member, string mandate,
        CancellationToken token)
        => PrepareObservedCoreAsync(header, frame, path, token, mandate, member);
}
