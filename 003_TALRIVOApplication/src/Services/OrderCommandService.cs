/*
 * Moves manual changes to working broker orders, meaning amendments and cancellations of bracket
 * legs and replacement stops, through a stored life cycle: prepare, claim, transmit, then
 * reconcile. Each public command awaits EnterCommandAsync and releases the _gate semaphore in a
 * finally block, so these commands run one at a time. A send re-runs the review against a fresh
 * risk context, stores a claim, re-runs the review again, and then calls the broker. Afterwards it
 * records a sent, uncertain or stopped state, depending on whether the broker call was reached.
 * Reconciliation reads a complete ledger snapshot that started after the claim and maps the
 * observed order state to a final state. Sending requires a paper consent that has not expired and
 * that matches the plan's account and connection.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using System.Reflection;
using System.Text.Json;

namespace TALRIVO.Application.Services;

public sealed partial class OrderCommandService
{
    /// <summary>
    /// Broker client. Its Snapshot is read when confirming consent, and it carries the native amend
    /// and cancel calls.
    /// </summary>
    private readonly IBrokerOrderClient broker;
    /// <summary>
    /// Intent store for transmitted brackets. Parent intents are loaded through it, and Store
    /// exposes it.
    /// </summary>
    private readonly IOrderIntentStore journal;
    /// <summary>
    /// Called on every GetContext, so each caller gets the context as it is at that moment rather
    /// than a cached one.
    /// </summary>
    private readonly Func<OrderRiskContext> riskContext;
    /// <summary>
    /// Optional stores. When one is null, its Supports flag is false and its accessor property
    /// throws before any review or broker call.
    /// </summary>
    private readonly IOrderCancellationStore? cancellations;
    private readonly IOrderAmendmentStore? amendments;
    /// <summary>
    /// Receives an amendment risk-check event for every amendment review whose parent has an
    /// account stop-risk budget. Such reviews refuse to run when this is null.
    /// </summary>
    private readonly ITradingStore? amendmentRisk;
    private readonly IOrderLiquidationStore? liquidations;
    private readonly IOrderProtectionStore? protections;
    /// <summary>
    /// A single permit, so at most one command holds the gate at a time.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly TimeProvider _time = TimeProvider.System;
    /// <summary>
    /// Read and written through Volatile. Confirming replaces the whole object instead of mutating
    /// it, so readers see either the old consent or the new one.
    /// </summary>
    private PaperSessionConsent _consent = PaperSessionConsent.Inactive;
    /// <summary>
    /// Read only through StrategyConsent here, with the same expiry filter as the manual consent.
    /// </summary>
    private PaperSessionConsent _strategyConsent = PaperSessionConsent.Inactive;
    /// <summary>
    /// Lock object for _stopping. ConfirmPaperSession reads the flag under this lock before writing
    /// consent.
    /// </summary>
    private readonly object _shutdownSync = new();
    private bool _stopping;

    /// <summary>
    /// A manual paper confirmation lasts ten minutes and covers one account on one connection.
    /// </summary>
    private static readonly TimeSpan ManualConsentDuration = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Only the broker, the journal and the context factory are required. Each optional store
    /// defaults to null, which disables its command family.
    /// </summary>
    public OrderCommandService(
        IBrokerOrderClient broker,
        IOrderIntentStore journal,
        Func<OrderRiskContext> riskContext,
        IOrderCancellationStore? cancellationStore = null,
        IOrderAmendmentStore? amendmentStore = null,
        ITradingStore? tradingStore = null,
        IOrderLiquidationStore? liquidationStore = null,
        IOrderProtectionStore? protectionStore = null)
    {
        this.broker = broker;
        this.journal = journal;
        this.riskContext = riskContext;
        cancellations = cancellationStore;
        amendments = amendmentStore;
        // The trading store is held as the journal for amendment risk checks.
        amendmentRisk = tradingStore;
        liquidations = liquidationStore;
        protections = protectionStore;
    }

    /// <summary>
    /// Raised once per bracket whose native send call returned.
    /// </summary>
    public event Action<OrderIntent>? BracketSent;

    /// <summary>
    /// The manual paper confirmation while it has not expired; null otherwise.
    /// </summary>
    public PaperSessionConsent? Consent => Current(Volatile.Read(ref _consent));

    /// <summary>
    /// The strategy paper confirmation while it has not expired; null otherwise.
    /// </summary>
    public PaperSessionConsent? StrategyConsent => Current(Volatile.Read(ref _strategyConsent));

    public IOrderIntentStore Store => journal;

    /// <summary>
    /// The account, order and market context the risk checks use, without stored intents.
    /// </summary>
    public OrderRiskContext GetContext() => riskContext();

    /// <summary>
    /// Expiry is strict. A consent expiring at 10:10:00 is already null when the clock reads
    /// exactly 10:10:00.
    /// </summary>
    private PaperSessionConsent? Current(PaperSessionConsent? consent) =>
        consent is not null && consent.ExpiresAtUtc > _time.GetUtcNow() ? consent : null;

    /// <summary>
    /// Same checks as the strategy confirmation, for manual commands on one account; it does not
    /// touch a strategy confirmation.
    /// </summary>
    public void ConfirmPaperSession(string account, string typedAccount, bool operatorConfirmedPaperInTws)
    {
        // Holding the lock means no new consent can be written once _stopping is observed true.
        lock (_shutdownSync)
        {
            ObjectDisposedException.ThrowIf(_stopping, this);
            // The snapshot is read once, so every check below sees the same connection state.
            var s = broker.Snapshot;
            // All conditions must hold. The operator flag is set, the typed account equals the
            // account, the account appears in the comma-separated managed list (for example "A1,
            // B2" splits into A1 and B2 after trimming and dropping empties), and the broker is
            // Connected with a connection time.
            if (!operatorConfirmedPaperInTws || typedAccount != account || !s.ManagedAccounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains(account) || s.State != BrokerConnectionState.Connected || s.ConnectedAtUtc is null)
                throw new InvalidOperationException("Confirm the exact account and its paper environment in TWS before enabling order submission.");
            // A single clock read makes ConfirmedAtUtc and the expiry exactly
            // ManualConsentDuration apart.
            var t = _time.GetUtcNow();
            // The consent is bound to the identity of this snapshot's connection. Cancellation and
            // amendment sends later require that identity to equal the plan's connection.
            Volatile.Write(ref _consent, new PaperSessionConsent(account, BrokerConnectionIdentity.From(s), t + ManualConsentDuration) { ConfirmedAtUtc = t });
        }
    }

    public bool SupportsAmendment => amendments is not null;
    /// <summary>
    /// Every amendment command reaches storage through this property, so an unconfigured store
    /// fails before any broker call.
    /// </summary>
    public IOrderAmendmentStore Amendments => amendments
        ?? throw new InvalidOperationException("Amendment storage is not configured.");

    /// <summary>
    /// Leg amendment of a bracket, addressed by the parent intent and a leg offset. All three
    /// prepare variants share one path.
    /// </summary>
    public Task<OrderAmendmentIntent> PrepareAmendmentAsync(
        string parentIntentId, int legOffset, OrderAmendmentChange change,
        bool linkedOrderRiskAcknowledged,
        CancellationToken cancellationToken = default)
        => PrepareAmendmentSelectionAsync(parentIntentId, legOffset, change,
            linkedOrderRiskAcknowledged, cancellationToken);

    /// <summary>
    /// A replacement stop has no parent id here. The offset is 1 for its OCA target leg and 0 for
    /// the stop itself, and the protection id selects the order.
    /// </summary>
    public Task<OrderAmendmentIntent> PrepareProtectionAmendmentAsync(
        string protectionId, OrderAmendmentChange change, bool acknowledged,
        CancellationToken token = default, bool targetLeg = false)
    {
        return PrepareAmendmentSelectionAsync("", targetLeg ? 1 : 0, change, acknowledged,
            token, protectionId);
    }

    /// <summary>
    /// Null offset and null change select the next computed exit-quantity repair instead of a
    /// caller-specified change.
    /// </summary>
    public Task<OrderAmendmentIntent> PrepareNextExitQuantityRepairAsync(
        string parentIntentId, bool linkedOrderRiskAcknowledged,
        CancellationToken cancellationToken = default)
        => PrepareAmendmentSelectionAsync(parentIntentId, null, null,
            linkedOrderRiskAcknowledged, cancellationToken);

    public async Task<OrderAmendmentIntent> SendAmendmentAsync(
        string id, CancellationToken cancellationToken = default)
    {
        // The gate is held until the finally block, so no other command can change stored state
        // between the checks and the claim.
        await EnterCommandAsync(cancellationToken);
        try
        {
            OrderAmendmentIntent intent = await Amendment(id, cancellationToken);
            // Only a Prepared amendment may be sent. Any later state may already have reached the
            // broker, so it is reconciled rather than sent again.
            if (intent.State != OrderAmendmentState.Prepared)
                throw new InvalidOperationException("This amendment was already claimed or resolved. Reconcile it; never resend it.");

            OrderIntent parent = await Get(intent.Plan.ParentIntentId, cancellationToken);
            // The consent is read once. The same value is stored on the claim and is compared
            // again just before transport.
            PaperSessionConsent confirmation = Consent;
            RequireAmendmentConsent(intent.Plan, confirmation);
            // The first re-review runs before the claim. A mismatch here leaves the intent
            // Prepared, so it can still be discarded.
            await CheckAmendmentUnchanged(parent, intent.Plan, intent.Id, cancellationToken,
                intent.Id, OrderAmendmentRiskStage.BeforeClaim);
            DateTimeOffset now = _time.GetUtcNow();
            // The claim carries the consent that authorised it, so the record shows which
            // confirmation allowed the send.
            OrderAmendmentIntent claimed = intent with
            {
                State = OrderAmendmentState.TransmissionClaimed,
                TransmissionClaimedAtUtc = now,
                UpdatedAtUtc = now,
                PaperConfirmation = confirmation,
                Message = "Amendment claimed durably. An interruption now requires broker reconciliation."
            };
            // Prepared is passed as the state being replaced. The claim is stored before any
            // broker call, so an interruption after this point leaves a durable record that must
            // be reconciled.
            await Amendments.TransitionAsync(claimed, OrderAmendmentState.Prepared, cancellationToken);
            // Tells the failure path whether the broker call was reached. That decides between
            // Uncertain and StoppedBeforeSend.
            var invoked = false;
            try
            {
                // Caller cancellation is honoured only up to this point and in the review below.
                // After the broker call it no longer stops the outcome from being recorded.
                cancellationToken.ThrowIfCancellationRequested();
                // The second re-review runs at the BeforeTransport stage. When a risk budget
                // applies, it can re-evaluate and retry if account risk moves while the check is
                // being recorded.
                await CheckAmendmentUnchanged(parent, intent.Plan, intent.Id, cancellationToken,
                    intent.Id, OrderAmendmentRiskStage.BeforeTransport);
                // A consent that expired, or was replaced, after the claim stops the send while it
                // is still known that nothing was transmitted.
                if (Consent != confirmation)
                    throw new InvalidOperationException("Paper confirmation expired or was disabled before amendment.");
                // Set before the call, so any exception raised from inside it is treated as a
                // possible transmission and recorded as Uncertain.
                invoked = true;
                await broker.AmendOrderAsync(intent.Id, intent.Plan, cancellationToken);
                OrderAmendmentIntent sent = claimed with
                {
                    State = OrderAmendmentState.SentAwaitingBroker,
                    UpdatedAtUtc = _time.GetUtcNow(),
                    Message = "Native amendment call returned. Refresh the broker snapshot to observe the requested parameters; acceptance and executions remain separate."
                };
                // CancellationToken.None keeps a late cancellation from preventing the sent state
                // being stored once the broker call has returned.
                await Amendments.TransitionAsync(sent, OrderAmendmentState.TransmissionClaimed, CancellationToken.None);
                return sent;
            }
            catch (Exception exception)
            {
                // Disarm runs on every failure after the claim, whether before or after the broker
                // call.
                Disarm();
                // Example: a consent change detected at the check above gives StoppedBeforeSend,
                // while a timeout thrown by AmendOrderAsync gives Uncertain.
                OrderAmendmentIntent sent = claimed with
                {
                    State = invoked ? OrderAmendmentState.Uncertain : OrderAmendmentState.StoppedBeforeSend,
                    UpdatedAtUtc = _time.GetUtcNow(),
                    Message = (invoked ? "Amendment outcome uncertain. Reconcile with IB. " : "Stopped before the transport call. ")
                        + exception.Message
                };
                // Storage errors here are swallowed so the original failure is what reaches the
                // caller. The record then stays TransmissionClaimed, which reconciliation still
                // accepts.
                try { await Amendments.TransitionAsync(sent, OrderAmendmentState.TransmissionClaimed, CancellationToken.None); }
                catch { }
                throw new InvalidOperationException(sent.Message, exception);
            }
        }
        finally { _gate.Release(); }
    }

    public async Task<OrderAmendmentIntent> DiscardAmendmentAsync(
        string id, CancellationToken cancellationToken = default)
    {
        // Discarding takes the same gate, so it cannot race a concurrent send of the same id.
        await EnterCommandAsync(cancellationToken);
        try
        {
            OrderAmendmentIntent intent = await Amendment(id, cancellationToken);
            // Once claimed, an amendment may have been transmitted, so only Prepared records can
            // be discarded. Discarding makes no broker call.
            if (intent.State != OrderAmendmentState.Prepared)
                throw new InvalidOperationException("Only a never-claimed amendment can be discarded.");
            OrderAmendmentIntent discarded = intent with
            {
                State = OrderAmendmentState.Discarded,
                UpdatedAtUtc = _time.GetUtcNow(),
                Message = "Unsent amendment discarded. No amendment was sent by this request."
            };
            await Amendments.TransitionAsync(discarded, OrderAmendmentState.Prepared, cancellationToken);
            return discarded;
        }
        finally { _gate.Release(); }
    }

    public async Task<OrderAmendmentIntent> ReconcileAmendmentAsync(
        string id, CancellationToken cancellationToken = default)
    {
        await EnterCommandAsync(cancellationToken);
        try
        {
            OrderAmendmentIntent intent = await Amendment(id, cancellationToken);
            // Prepared and the final states are refused. A Prepared amendment was never claimed,
            // so there is nothing to confirm.
            if (intent.State is not (OrderAmendmentState.TransmissionClaimed or OrderAmendmentState.SentAwaitingBroker or OrderAmendmentState.Uncertain))
                throw new InvalidOperationException("Select a transmitted or uncertain amendment.");
            OrderIntent parent = await Get(intent.Plan.ParentIntentId, cancellationToken);
            OrderRiskContext snapshot = await WithStoredIntents(cancellationToken);
            TradingLedgerSnapshot ledger = snapshot.Ledger;
            // The ledger must be complete and must belong to the plan's account and connection.
            // The amendment plan is reduced to its cancellation baseline for that check.
            RequireCancellationLedger(OrderAmendmentContract.Baseline(intent.Plan), snapshot);
            // The snapshot must start strictly after the claim. With a claim at 10:00:05, a
            // snapshot started at 10:00:05 is refused and one started at 10:00:06 is used.
            if (intent.TransmissionClaimedAtUtc is null
                || ledger.StartedAtUtc <= intent.TransmissionClaimedAtUtc)
                throw new InvalidOperationException("Refresh and complete the broker snapshot after this amendment attempt.");

            BrokerOrder expected = intent.Plan.Target.Order;
            // Candidates are matched on the permanent id among orders seen in this snapshot.
            // Exactly one must exist and its full identity must be unchanged.
            ObservedOrder[] matches = [.. ledger.Orders.Where(item =>
                item.ObservedInCurrentSnapshot && item.Order.PermanentId == expected.PermanentId)];
            if (matches.Length != 1 || !SameOrderIdentity(matches[0].Order, expected))
                throw new InvalidOperationException("The exact order is absent or rebound. No resend is allowed.");
            ObservedOrder observed = matches[0];
            BrokerOrderStatus? status = observed.LastStatus;
            // A missing status fails the first comparison, because the null-conditional gives null
            // against the expected id. So status.Status further down is reached only when a status
            // exists.
            if (status?.PermanentId != expected.PermanentId || status.ClientId != expected.ClientId
                || status.OrderId != expected.OrderId || status.ParentId != expected.ParentId)
                throw new InvalidOperationException("A consistent broker status is required.");
            // A completed order reports its own final status. A working order uses its last status
            // event.
            string state = observed.Order.Completed ? observed.Order.Status : status.Status;
            var terminal = state is "Cancelled" or "ApiCancelled" or "Filled";
            // Rebalanced is considered only for a working order, because a terminal state takes
            // precedence.
            var rebalanced = !terminal && RebalancedExitQuantity(parent, intent.Plan, observed, snapshot);
            // Applies only to a replacement stop with an OCA target. The observed
            // quantity-independent fingerprint must equal the expected one, the quantity must be
            // positive but below the reviewed quantity, the order must be working, and no
            // parameter issue may be reported.
            var partiallyEffective = !terminal
                && intent.Plan.ReplacementStop?.Plan.OcaTarget is not null
                && OrderAmendmentContract.Fingerprint(intent.Plan.ExpectedNativeQuantityIndependentFingerprint)
                && observed.Order.NativeQuantityIndependentFingerprint is
                    { } effectiveFingerprint
                && effectiveFingerprint == intent.Plan.ExpectedNativeQuantityIndependentFingerprint
                && observed.Order.Quantity is > 0m and var effectiveQuantity
                && effectiveQuantity < expected.Quantity
                && state is "Submitted" or "PreSubmitted"
                && string.IsNullOrEmpty(observed.Order.NativeParametersIssue);
            // Requires the full native fingerprint to match, the quantity to equal the requested
            // total (or the original quantity when unchanged), and every requested price or
            // trailing amount to equal the observed one.
            var exactNativeParameters = !terminal && !rebalanced && !partiallyEffective
                && state is "Submitted" or "PreSubmitted"
                && observed.Order.NativeParametersFingerprint == intent.Plan.ExpectedNativeFingerprint
                && string.IsNullOrEmpty(observed.Order.NativeParametersIssue)
                && observed.Order.Quantity == (intent.Plan.Change.TotalQuantity ?? expected.Quantity)
                && (intent.Plan.Change.LimitPrice is not decimal limitPrice
                    || observed.Order.LimitPrice == limitPrice)
                && (intent.Plan.Change.StopPrice is not decimal stopPrice
                    || observed.Order.StopPrice == stopPrice)
                && (intent.Plan.Change.TrailingAmount is not decimal trailingAmount
                    || observed.Order.TrailingAmount == trailingAmount);
            // When no outcome applies, nothing is stored and the intent keeps its state, so
            // reconciliation can be tried again after another refresh.
            if (!terminal && !rebalanced && !partiallyEffective && !exactNativeParameters)
                throw new InvalidOperationException("IB has not reported the complete requested native parameters on an accepted order. A different echo, PendingSubmit, Inactive or absence is not confirmation.");
            // Replacement stops must additionally pass RequireProtectionAmendmentResult before any
            // state is recorded.
            if (intent.Plan.ReplacementStop is not null)
                RequireProtectionAmendmentResult(intent, observed, snapshot);
            // Both the partially effective and the exact outcome map to
            // ObservedRequestedParameters. Only the message tells them apart.
            OrderAmendmentIntent reconciled = intent with
            {
                State = terminal ? OrderAmendmentState.TerminalBeforeConfirmation
                    : rebalanced ? OrderAmendmentState.ObservedRebalancedQuantity
                    : OrderAmendmentState.ObservedRequestedParameters,
                UpdatedAtUtc = _time.GetUtcNow(),
                Message = terminal
                    ? "The exact order is terminal. This does not establish whether the amendment was accepted before termination; inspect executions and protections."
                    : rebalanced ? "New exit executions changed the exposure. The accepted exit now matches that exposure with all other native parameters preserved. Recalculate any remaining repair; this does not prove that this request caused the change."
                    : partiallyEffective ? "The requested OCA price parameters are observed with a proportionally reduced quantity. Effective linked fills and the fresh account explain the reduction; other native parameters match."
                    : "A fresh accepted order observation matches the complete requested native parameters. This does not establish causality, execution or continued protection."
            };
            // The state read at the start is passed as the one being replaced.
            await Amendments.TransitionAsync(reconciled, intent.State, cancellationToken);
            return reconciled;
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Tells whether a working exit now shows a quantity matching the exposure left after new exit
    /// fills, while its quantity-independent parameters equal the reviewed target's.
    /// </summary>
    private static bool RebalancedExitQuantity(OrderIntent parent,
        OrderAmendmentPlan plan, ObservedOrder observed, OrderRiskContext snapshot)
    {
        // Any failed precondition means not rebalanced. These include the plan changing no
        // quantity, no positive open quantity in the reviewed protection, or invalid or differing
        // fingerprints.
        if (plan.Change.TotalQuantity is null
            || plan.Protection.OpenQuantity is not decimal openQuantity
            || openQuantity <= 0m
            || !OrderAmendmentContract.Fingerprint(observed.Order.NativeParametersFingerprint)
            || observed.Order.Completed
            || observed.LastStatus?.Status is not ("Submitted" or "PreSubmitted")
            || !OrderAmendmentContract.Fingerprint(plan.Target.Order.NativeQuantityIndependentFingerprint)
            || observed.Order.NativeQuantityIndependentFingerprint != plan.Target.Order.NativeQuantityIndependentFingerprint
            || !string.IsNullOrEmpty(observed.Order.NativeParametersIssue))
            return false;
        try
        {
            // The open quantity is recomputed from the fresh snapshot rather than taken from the
            // plan.
            ExitQuantityRepairReview repair = ExitQuantityRepairEvaluator.Evaluate(parent, snapshot);
            // The open quantity must have shrunk, and the order must hold exactly its fills plus
            // that open quantity. Example: reviewed open 10, now open 6, filled 4, quantity 10 and
            // remaining 6 passes. Quantity 11 does not.
            if (repair.OpenQuantity >= openQuantity
                || observed.LastStatus.Filled is not decimal filled
                || observed.Order.Quantity != filled + repair.OpenQuantity
                || observed.LastStatus.Remaining != repair.OpenQuantity)
                return false;
            // Every reviewed bracket order must still be observed now with fills not below those
            // reviewed. The entry, with ParentId 0, must keep its fill unchanged, while exit fills
            // may grow.
            foreach (ObservedOrder before in plan.Bracket)
            {
                // SingleOrDefault throws InvalidOperationException on duplicate identities, and
                // the catch below turns that into false.
                ObservedOrder? current = snapshot.Ledger.Orders.SingleOrDefault(
                    item => SameOrderIdentity(item.Order, before.Order));
                if (current?.ObservedInCurrentSnapshot != true
                    || current.LastStatus?.Filled < before.LastStatus.Filled)
                    return false;
                if (before.Order.ParentId != 0) continue;
                if (current.LastStatus?.Filled == before.LastStatus.Filled) continue;
                return false;
            }
            return true;
        }
        catch (InvalidOperationException) { return false; }
        catch (OverflowException) { return false; }
    }

    /// <summary>
    /// Builds a leg amendment plan. The leg checks come from the cancellation review, and the
    /// projected stop risk comes from the amendment risk validator.
    /// </summary>
    private static OrderAmendmentPlan ReviewAmendment(
        OrderIntent parent, int legOffset, OrderAmendmentChange change,
        bool acknowledged, OrderRiskContext snapshot,
        OrderAmendmentRiskTrace? trace = null)
    {
        OrderCancellationPlan baseline = ReviewCancellation(parent, legOffset,
            acknowledged, snapshot);
        decimal projectedStopRisk = OrderAmendmentRiskValidator.Validate(parent, legOffset, change,
            snapshot, trace);
        // Sorting by order id keeps the bracket order stable, which the JSON comparison in
        // RequireSameAmendmentReview depends on.
        ObservedOrder[] bracket = [.. snapshot.Ledger.Orders
            .Where(item => item.Order.OrderReference == parent.Id
                && item.Order.Account == baseline.Target.Order.Account)
            .OrderBy(item => item.Order.OrderId)];
        return new OrderAmendmentPlan(
            baseline.ParentIntentId, baseline.Connection, baseline.TradingGeneration,
            baseline.Target, baseline.AccountPosition, baseline.Protection,
            acknowledged, baseline.ReviewedAtUtc, change, bracket,
            projectedStopRisk);
    }

    private async Task CheckAmendmentUnchanged(OrderIntent parent, OrderAmendmentPlan plan,
        string ownId, CancellationToken token, string amendmentId,
        OrderAmendmentRiskStage stage)
    {
        OrderRiskContext snapshot = await AmendmentContext(ownId, token);
        // For a bracket leg, the offset is the target id minus the reserved first id; with first
        // id 100, order 102 gives offset 2. A replacement stop uses 1 for its target leg and 0
        // otherwise.
        var offset = plan.ReplacementStop is null
            ? plan.Target.Order.OrderId - parent.Plan.Reservation.FirstOrderId
            : (OrderProtectionContract.IsTarget(plan.ReplacementStop.Plan, plan.Target.Order) ? 1 : 0);
        await ReviewAmendmentWithEvidenceAsync(parent, plan.ReplacementStop, offset,
            plan.Change, plan.LinkedOrderRiskAcknowledged, snapshot, amendmentId, stage, plan, token);
    }

    private async Task<OrderRiskContext> AmendmentContext(string ownId, CancellationToken token)
    {
        // The amendment being re-checked is still pending in storage, so it is excluded by id
        // below.
        OrderRiskContext raw = await WithStoredIntents(token);
        OrderRiskContext snapshot = raw;
        // Any pending protection, liquidation, cancellation or other amendment on the account
        // blocks the amendment. So does any order intent still Prepared on it.
        if (snapshot.Ledger.Protections.Any(
            item => item.IsPending && item.Plan.Exposure.Parent.Plan.Draft.Account == snapshot.Ledger.Account)
            || snapshot.Ledger.Liquidations.Any(
                item => item.IsPending && item.Plan.Parent.Plan.Draft.Account == snapshot.Ledger.Account)
            || snapshot.Ledger.Cancellations.Any(
                item => item.IsPending && item.Plan.Target.Order.Account == snapshot.Ledger.Account)
            || snapshot.Ledger.Amendments.Any(item => item.Id != ownId && item.IsPending
                && item.Plan.Target.Order.Account == snapshot.Ledger.Account)
            || snapshot.Ledger.Intents.Any(
                item => item.Plan.Draft.Account == snapshot.Ledger.Account
                    && item.State == OrderIntentState.Prepared))
        {
            throw new InvalidOperationException(
                "Resolve other prepared or unresolved account commands before amending an order.");
        }
        // Removing the amendment's own record keeps it out of the review. This also keeps
        // ReplacementRevision equal to the value computed when it was prepared.
        return snapshot with
        {
            Ledger = snapshot.Ledger with
            {
                Amendments = [.. snapshot.Ledger.Amendments
                    .Where(item => item.Id != ownId)]
            }
        };
    }

    /// <summary>
    /// Amendment consent follows the cancellation rule applied to the plan's baseline.
    /// </summary>
    private static void RequireAmendmentConsent(OrderAmendmentPlan plan,
        PaperSessionConsent consent)
        => RequireCancellationConsent(OrderAmendmentContract.Baseline(plan), consent);

    private async Task<OrderAmendmentIntent> Amendment(string id, CancellationToken token)
        => await Amendments.GetAsync(id, token)
            ?? throw new InvalidOperationException("Amendment not found.");

    private async Task<OrderAmendmentPlan> ReviewAmendmentWithEvidenceAsync(
        OrderIntent parent, OrderProtectionIntent? replacement, int offset,
        OrderAmendmentChange change, bool acknowledged, OrderRiskContext snapshot,
        string amendmentId, OrderAmendmentRiskStage stage,
        OrderAmendmentPlan? expected, CancellationToken token,
        int stabilityRetries = 2)
    {
        // Without an account stop-risk budget, the review runs directly and nothing is recorded.
        if (parent.Policy.MaxAccountStopRisk is null)
        {
            OrderAmendmentPlan review = replacement is null
                ? ReviewAmendment(parent, offset, change, acknowledged, snapshot)
                : ReviewProtectionAmendment(parent, replacement, change, acknowledged,
                    snapshot, offset == 1);
            if (expected is not null) RequireSameAmendmentReview(review, expected);
            return review;
        }
        // With a budget, every check must be journaled, so a missing store refuses before any
        // review.
        if (amendmentRisk is null)
            throw new InvalidOperationException(
                "An amendment with an account stop-risk budget requires a durable risk journal. No command was sent.");
        // Captures the inputs the check will be recorded and replayed with.
        OrderRiskContext signed = CaptureAmendmentRiskInputs(snapshot);
        // Each check gets its own id. The parent is stored without its reconciliation, and the
        // informational version attribute is assumed present because of the null-forgiving
        // operator.
        OrderAmendmentRiskCheck check = Normalize(new OrderAmendmentRiskCheck
        {
            Id = "IBAR-" + Guid.NewGuid().ToString("N"), AmendmentId = amendmentId, Stage = stage,
            ProductVersion = typeof(OrderCommandService).Assembly
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion,
            Parent = parent with { Reconciliation = null }, ReplacementStop = replacement,
            LegOffset = offset, Change = change, LinkedRiskAcknowledged = acknowledged,
            Context = signed, ExpectedReview = expected
        });
        (OrderAmendmentPlan evaluated, OrderAmendmentRiskReport report) =
            EvaluateAmendmentRiskCheck(check);
        // The report is attached after Normalize, so it is kept alongside the detached inputs.
        check = check with { Report = report };
        // A generation derived from the check id gives every recorded check its own generation.
        var riskEvent = new TradingEvent
        {
            Id = check.Id, Kind = TradingEventKind.OrderAmendmentRiskChecked,
            Account = check.Parent.Plan.Draft.Account,
            Connection = BrokerConnectionIdentity.From(signed.Session).Key,
            Generation = "amend-risk:" + check.Id,
            ReceivedAtUtc = signed.NowUtc, AmendmentRiskCheck = check,
            Message = report.Allowed
                ? "Amendment risk check passed; this is not broker acceptance."
                : string.Join("\n", report.Reasons)
        };
        // The event is appended before the allowed result is acted on, so refused checks are
        // recorded too. A caller cancellation is rethrown as is, and any other storage failure is
        // wrapped.
        try { await amendmentRisk.AppendAsync(riskEvent, token); }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        { Disarm(); throw; }
        catch (Exception exception)
        {
            Disarm();
            throw new InvalidOperationException(
                "The amendment risk check could not be recorded. No command was sent by this attempt.", exception);
        }
        // A refusal is thrown only after it has been recorded.
        if (!report.Allowed) throw new InvalidOperationException(string.Join("\n", report.Reasons));
        // Just before transport, the same check is replayed against a newly read context.
        // Differing serialized reports mean account risk moved while the proof was being stored.
        if (stage == OrderAmendmentRiskStage.BeforeTransport)
        {
            OrderRiskContext latest = await AmendmentContext(amendmentId, token);
            (_, OrderAmendmentRiskReport latestReport) = EvaluateAmendmentRiskCheck(
                check with { Context = CaptureAmendmentRiskInputs(latest) });
            if (JsonSerializer.Serialize(latestReport)
                != JsonSerializer.Serialize<OrderAmendmentRiskReport>(check.Report))
            {
                // Starting from 2, a check can be recorded up to three times at this stage before
                // the send is refused.
                if (stabilityRetries == 0)
                    throw new InvalidOperationException(
                        "Account risk kept changing during proof persistence. Stopped before transport; reconcile and review again.");
                // The retry reviews and records again from the latest context and returns that
                // plan.
                return await ReviewAmendmentWithEvidenceAsync(parent, replacement, offset,
                    change, acknowledged, latest, amendmentId, stage, expected,
                    token, stabilityRetries - 1);
            }
        }
        return evaluated;
    }

    /// <summary>
    /// Amendments that are neither pending nor tied to a replacement stop are dropped before
    /// OrderRiskInputs.Capture.
    /// </summary>
    private static OrderRiskContext CaptureAmendmentRiskInputs(OrderRiskContext snapshot)
        => OrderRiskInputs.Capture(snapshot with
        {
            Ledger = snapshot.Ledger with
            {
                Amendments = [.. snapshot.Ledger.Amendments.Where(a => a.IsPending
                    || a.Plan.ReplacementStop is not null)]
            }
        });

    /// <summary>
    /// All three prepare variants go through ApplyExitQuantityRepairAsync. The null-forgiving
    /// operator lets the protection id pass as null for bracket legs.
    /// </summary>
    private Task<OrderAmendmentIntent> PrepareAmendmentSelectionAsync(
        string parentIntentId, int? legOffset, OrderAmendmentChange? change,
        bool linkedOrderRiskAcknowledged, CancellationToken cancellationToken,
        string? protectionId = null)
        => ApplyExitQuantityRepairAsync(protectionId!, parentIntentId, legOffset, change,
            linkedOrderRiskAcknowledged, cancellationToken);

    /// <summary>
    /// Replays one recorded amendment risk check from its captured inputs; a refused review gives
    /// no plan and a report carrying the refusal.
    /// </summary>
    internal static (OrderAmendmentPlan Plan, OrderAmendmentRiskReport Report) EvaluateAmendmentRiskCheck(
        OrderAmendmentRiskCheck check)
    {
        // The trace gathers the values the review computes, and its report is returned whether the
        // review passes or is refused.
        var trace = new OrderAmendmentRiskTrace();
        try
        {
            // The same review functions as a live send are used, so a replay follows the live
            // rules using only the recorded inputs.
            var plan = check.ReplacementStop is null
                ? ReviewAmendment(check.Parent, check.LegOffset, check.Change, check.LinkedRiskAcknowledged,
                    check.Context, trace)
                : ReviewProtectionAmendment(check.Parent, check.ReplacementStop, check.Change,
                    check.LinkedRiskAcknowledged, check.Context, check.LegOffset == 1, trace);
            if (check.ExpectedReview is not null) RequireSameAmendmentReview(plan, check.ExpectedReview);
            return (plan, trace.Report());
        }
        catch (InvalidOperationException exception)
        {
            // Only InvalidOperationException counts as a refusal. Any other exception propagates
            // to the caller.
            return (null!, trace.Report(exception.Message));
        }
    }

    /// <summary>
    /// A recorded check carries its inputs only: the captured ledger holds no earlier checks, and a
    /// JSON round trip detaches it from live state.
    /// </summary>
    private static OrderAmendmentRiskCheck Normalize(OrderAmendmentRiskCheck check) =>
        JsonSerializer.Deserialize<OrderAmendmentRiskCheck>(JsonSerializer.Serialize(check with
        {
            Context = check.Context with { Ledger = check.Context.Ledger with { AmendmentRiskChecks = null! } }
        }))!;

    /// <summary>
    /// The fresh review must equal the stored one in everything but its review time and the
    /// broker's fingerprints, which only the stored plan carries.
    /// </summary>
    private static void RequireSameAmendmentReview(OrderAmendmentPlan review, OrderAmendmentPlan expected)
    {
        // Review time and both expected fingerprints are copied from the stored plan. The JSON
        // comparison then covers everything else, including bracket order, other orders and
        // revision.
        var comparable = review with
        {
            ReviewedAtUtc = expected.ReviewedAtUtc,
            ExpectedNativeFingerprint = expected.ExpectedNativeFingerprint,
            ExpectedNativeQuantityIndependentFingerprint = expected.ExpectedNativeQuantityIndependentFingerprint
        };
        if (JsonSerializer.Serialize(comparable) != JsonSerializer.Serialize(expected))
            throw new InvalidOperationException(
                "Reviewed orders, executions, position or connection changed. Discard the unsent amendment and review again.");
    }

    private static OrderAmendmentPlan ReviewProtectionAmendment(
        OrderIntent parent, OrderProtectionIntent replacement, OrderAmendmentChange change,
        bool acknowledged, OrderRiskContext snapshot, bool targetLeg,
        OrderAmendmentRiskTrace? trace = null)
    {
        // Only a replacement stop in ObservedProtection state, belonging to this parent, can be
        // amended.
        if (replacement.State != OrderProtectionState.ObservedProtection || replacement.Plan.Exposure.Parent.Id != parent.Id)
            throw new InvalidOperationException("Reconcile the replacement stop of this bracket before amending it.");
        // The target-leg flag selects whether the stop itself or its OCA target is the order to
        // amend.
        OrderCancellationPlan baseline = ReviewProtectionCancellation(replacement, acknowledged, snapshot, targetLeg);
        BrokerOrder target = baseline.Target.Order;
        // InvalidDataException from the contract is turned into InvalidOperationException, the
        // exception type the command paths treat as a refusal.
        try { OrderAmendmentContract.ValidateChange(target, change); }
        catch (InvalidDataException exception) { throw new InvalidOperationException(exception.Message, exception); }
        // Owned orders are the bracket's orders plus the replacement's orders on the same account,
        // sorted for a stable comparison.
        ObservedOrder[] owned = [.. snapshot.Ledger.Orders
            .Where(item => item.Order.Account == target.Account
                && (item.Order.OrderReference == parent.Id || item.Order.OrderReference == replacement.Id))
            .OrderBy(item => item.Order.OrderId)];
        // The entry's average execution price values the stop risk, so a missing entry blocks the
        // review.
        ObservedOrder entry = owned.SingleOrDefault(item => item.Order.OrderId == parent.Plan.Reservation.FirstOrderId)
            ?? throw new InvalidOperationException("The bracket entry is required to value the replacement stop.");
        decimal projected;
        if (change.TotalQuantity is decimal desiredTotal)
        {
            // A quantity repair cannot be combined with price changes.
            if (change.LimitPrice is not null || change.StopPrice is not null || change.TrailingAmount is not null)
                throw new InvalidOperationException("Review price changes separately from exit quantity repair.");
            ExitQuantityRepairReview repair = ExitQuantityRepairEvaluator.Evaluate(parent, snapshot);
            // Only the first computed repair step may be requested. Any other total is refused
            // until the state is refreshed and the repair recalculated.
            if (repair.Steps.FirstOrDefault() is not { } step || step.DesiredTotal != desiredTotal)
                throw new InvalidOperationException("Only the next calculated exit repair is allowed. Refresh and recalculate after each observed result.");
            projected = repair.NominalStopRisk;
            if (trace != null) trace.NominalStopRisk = projected;
        }
        else
        {
            // Amending the target leg leaves the stop unchanged, so the stop's own observed price
            // and trailing amount are valued. For the stop leg, requested values override current
            // ones, which override the plan's.
            ObservedOrder stop = targetLeg
                ? owned.Single(item => item.Order.OrderId == OrderProtectionContract.OrderId(replacement.Plan, false))
                : baseline.Target;
            decimal stopPrice = targetLeg ? stop.Order.StopPrice ?? replacement.Plan.StopPrice : change.StopPrice ?? target.StopPrice ?? replacement.Plan.StopPrice;
            decimal? trailing = targetLeg ? stop.Order.TrailingAmount : change.TrailingAmount ?? target.TrailingAmount;
            // Keeps the target on the profit side of the stop. For a Buy with stop 95, a limit of
            // 95 is refused and 96 is allowed. For a Sell the order is reversed.
            if (targetLeg && change.LimitPrice is decimal limit
                && (parent.Plan.Draft.Direction == OrderDirection.Buy ? limit <= stopPrice : limit >= stopPrice))
                throw new InvalidOperationException("The target and stop must retain their directional price order.");
            // A missing open quantity is valued as zero.
            projected = OrderAmendmentRiskValidator.ValidateWorkingExitMarket(parent, stopPrice, trailing,
                entry.ExecutionAveragePrice, baseline.Protection.OpenQuantity ?? 0m, snapshot, trace);
        }
        // The revision is one above the highest revision stored for this replacement. With
        // revisions 1 and 2 present it is 3, and with none it is 1.
        return new OrderAmendmentPlan(
            baseline.ParentIntentId, baseline.Connection, baseline.TradingGeneration,
            baseline.Target, baseline.AccountPosition, baseline.Protection,
            acknowledged, baseline.ReviewedAtUtc, change, owned, projected)
        {
            ReplacementStop = replacement,
            ReplacementRevision = 1 + snapshot.Ledger.Amendments
                .Where(item => item.Plan.ReplacementStop?.Id == replacement.Id)
                .Select(item => item.Plan.ReplacementRevision).DefaultIfEmpty(0).Max(),
            OtherOrders = [.. snapshot.Ledger.Orders
                .Where(item => item.ObservedInCurrentSnapshot && item.Order.Account == target.Account
                    && item.Order.Instrument.ConId == target.Instrument.ConId && !owned.Contains(item))
                .OrderBy(item => item.Order.ClientId).ThenBy(item => item.Order.OrderId)]
        };
    }

    /// <summary>
    /// Reviews the cancellation of one working leg of a transmitted bracket, found by its reserved
    /// order id.
    /// </summary>
    private static OrderCancellationPlan ReviewCancellation(OrderIntent parent, int legOffset,
        bool acknowledged, OrderRiskContext snapshot)
    {
        // RequireLiquidationSnapshot runs before any other check.
        RequireLiquidationSnapshot(parent, snapshot);
        // The parent must have been sent or reconciled, and the linked-order risk must be
        // acknowledged.
        if (parent.State is not (OrderIntentState.SentAwaitingBroker or OrderIntentState.Reconciled) || !acknowledged)
            throw new InvalidOperationException(
                "Select a transmitted bracket and acknowledge the risk of changing one linked order.");
        // Offsets 0, 1 and 2 address the entry, target and stop legs.
        if (legOffset is < 0 or > 2)
            throw new InvalidOperationException("Select the entry, target or stop leg.");
        // With a reserved first id of 500, offset 2 selects order 502.
        var orderId = parent.Plan.Reservation.FirstOrderId + legOffset;
        // Account, order reference, order id and client id must all match. Exactly one order must
        // match, since absence or ambiguity cannot prove anything.
        ObservedOrder[] matches = [.. snapshot.Ledger.Orders.Where(item =>
            item.Order.Account == parent.Plan.Draft.Account && item.Order.OrderReference == parent.Id
            && item.Order.OrderId == orderId && item.Order.ClientId == parent.Plan.Connection.ClientId)];
        if (matches.Length != 1)
            throw new InvalidOperationException("The exact bracket leg is absent or ambiguous; absence never proves cancellation.");
        return ValidatedCancellation(new OrderCancellationPlan(parent.Id, BrokerConnectionIdentity.From(snapshot.Session),
            snapshot.Ledger.Generation, matches[0], Position(parent, snapshot),
            BracketProtectionEvaluator.Evaluate(parent, snapshot.Ledger), acknowledged, snapshot.NowUtc), snapshot);
    }

    /// <summary>
    /// Reviews the cancellation of a reconciled replacement stop, or of its OCA target leg.
    /// </summary>
    private static OrderCancellationPlan ReviewProtectionCancellation(OrderProtectionIntent replacement,
        bool acknowledged, OrderRiskContext snapshot, bool targetLeg)
    {
        // The replacement's exposure supplies the parent used for account, position and
        // protection.
        var parent = replacement.Plan.Exposure.Parent;
        RequireLiquidationSnapshot(parent, snapshot);
        if (!acknowledged || !OrderProtectionContract.CanCancel(replacement))
            throw new InvalidOperationException(
                "Select a reconciled replacement stop and acknowledge that cancelling it removes protection.");
        // A target leg can be addressed only when the replacement plan has an OCA target.
        if (targetLeg && replacement.Plan.OcaTarget is null)
            throw new InvalidOperationException("This replacement stop has no target leg.");
        var orderId = OrderProtectionContract.OrderId(replacement.Plan, targetLeg);
        // Replacement orders carry the replacement id as their reference, not the parent id.
        ObservedOrder[] matches = [.. snapshot.Ledger.Orders.Where(item =>
            item.Order.Account == parent.Plan.Draft.Account && item.Order.OrderReference == replacement.Id
            && item.Order.OrderId == orderId && item.Order.ClientId == replacement.Plan.Exposure.Connection.ClientId)];
        if (matches.Length != 1)
            throw new InvalidOperationException("The exact replacement order is absent or ambiguous; absence never proves cancellation.");
        return ValidatedCancellation(new OrderCancellationPlan(parent.Id, BrokerConnectionIdentity.From(snapshot.Session),
            snapshot.Ledger.Generation, matches[0], Position(parent, snapshot),
            BracketProtectionEvaluator.Evaluate(parent, snapshot.Ledger), acknowledged, snapshot.NowUtc)
            { ReplacementStop = replacement }, snapshot);
    }

    /// <summary>
    /// The plan is wrapped in a throwaway Prepared intent so the cancellation contract can validate
    /// it. The plan itself is returned unchanged.
    /// </summary>
    private static OrderCancellationPlan ValidatedCancellation(OrderCancellationPlan plan, OrderRiskContext snapshot)
    {
        try
        {
            OrderCancellationContract.Validate(new OrderCancellationIntent
            {
                Id = "review", Plan = plan, State = OrderCancellationState.Prepared,
                CreatedAtUtc = snapshot.NowUtc, UpdatedAtUtc = snapshot.NowUtc
            });
        }
        catch (InvalidDataException exception)
        {
            throw new InvalidOperationException(exception.Message, exception);
        }
        return plan;
    }

    private static void RequireCancellationConsent(OrderCancellationPlan plan, PaperSessionConsent? consent)
    {
        // A consent that is missing, scoped, or bound to another connection or account is refused.
        if (consent is null || consent.Scope is not null || consent.Connection != plan.Connection
            || consent.Account != plan.Target.Order.Account)
            throw new InvalidOperationException("Confirm this exact paper account and connection before changing its orders.");
    }

    /// <summary>
    /// Reconciliation reads only a complete order snapshot of the plan's account and connection.
    /// </summary>
    private static void RequireCancellationLedger(OrderCancellationPlan plan, OrderRiskContext snapshot)
    {
        var ledger = snapshot.Ledger;
        // All three order feeds must be complete, the ledger must be Ready, and the snapshot start
        // must lie at or before the context's current time.
        if (ledger.Account != plan.Target.Order.Account || ledger.Connection != plan.Connection.Key
            || ledger.State != TradingLedgerState.Ready || !ledger.OpenOrdersComplete
            || !ledger.CompletedOrdersComplete || !ledger.ExecutionsComplete
            || ledger.StartedAtUtc is not { } started || started > snapshot.NowUtc)
            throw new InvalidOperationException("A complete current order snapshot of the exact account and connection is required.");
    }

    /// <summary>
    /// Same broker order: permanent, client, order and parent ids, account, contract, side and
    /// reference all match.
    /// </summary>
    private static bool SameOrderIdentity(BrokerOrder left, BrokerOrder right) =>
        left.PermanentId == right.PermanentId && left.ClientId == right.ClientId && left.OrderId == right.OrderId
        && left.ParentId == right.ParentId && left.Account == right.Account
        && left.Instrument.ConId == right.Instrument.ConId && left.Side == right.Side
        && left.OrderReference == right.OrderReference;

    /// <summary>
    /// The same order by its durable identity, whatever the temporary ids a reconnect gave it.
    /// </summary>
    internal static bool SameEconomicOrder(BrokerOrder left, BrokerOrder right) =>
        left.PermanentId > 0 && left.PermanentId == right.PermanentId && left.Account == right.Account
        && left.Instrument.ConId == right.Instrument.ConId && left.Side == right.Side;

    /// <summary>
    /// True when an OCA exit's fills cannot be told apart: no cumulative fill, or one that differs
    /// from its effective executions.
    /// </summary>
    internal static bool BothOcaLegsIdentified(ObservedOrder order) =>
        order.LastStatus?.Filled is not { } filled || filled != order.ExecutionQuantity;

    public bool SupportsCancellation => cancellations is not null;

    public IOrderCancellationStore Cancellations => cancellations
        ?? throw new InvalidOperationException("Cancellation storage is not configured.");

    /// <summary>
    /// The parent is loaded before the context and review. The stored intent is created while the
    /// gate is still held.
    /// </summary>
    public async Task<OrderCancellationIntent> PrepareCancellationAsync(
        string parentIntentId, int legOffset, bool linkedOrderRiskAcknowledged,
        CancellationToken cancellationToken = default)
    {
        await EnterCommandAsync(cancellationToken);
        try
        {
            OrderIntent parent = await Get(parentIntentId, cancellationToken);
            // A null own id means no stored cancellation is excluded, so any pending cancellation
            // on the account blocks this one.
            OrderRiskContext snapshot = await CancellationContext(null, cancellationToken);
            return await CreateCancellationAsync(
                ReviewCancellation(parent, legOffset, linkedOrderRiskAcknowledged, snapshot), cancellationToken);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Same as PrepareCancellationAsync, but the target is a replacement stop or its target leg.
    /// </summary>
    public async Task<OrderCancellationIntent> PrepareProtectionCancellationAsync(
        string protectionId, bool acknowledged, CancellationToken token = default, bool targetLeg = false)
    {
        await EnterCommandAsync(token);
        try
        {
            OrderProtectionIntent replacement = await Protection(protectionId, token);
            OrderRiskContext snapshot = await CancellationContext(null, token);
            return await CreateCancellationAsync(
                ReviewProtectionCancellation(replacement, acknowledged, snapshot, targetLeg), token);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Creates and stores a Prepared intent only. No broker call is made.
    /// </summary>
    private async Task<OrderCancellationIntent> CreateCancellationAsync(OrderCancellationPlan plan, CancellationToken token)
    {
        DateTimeOffset now = _time.GetUtcNow();
        // The id is the prefix followed by 32 hex digits from the GUID.
        var intent = new OrderCancellationIntent
        {
            Id = "IBC-" + Guid.NewGuid().ToString("N"),
            Plan = plan,
            State = OrderCancellationState.Prepared,
            CreatedAtUtc = now,
            UpdatedAtUtc = now,
            Message = "Cancellation prepared for review. No broker command has been sent."
        };
        await Cancellations.CreateAsync(intent, token);
        return intent;
    }

    /// <summary>
    /// A manual send carries no scheduled target, so the scheduled re-check is skipped.
    /// </summary>
    public Task<OrderCancellationIntent> SendCancellationAsync(string id, CancellationToken cancellationToken = default)
        => SendCancellationCoreAsync(id, null, cancellationToken);

    /// <summary>
    /// Sends a scheduled close's cancellation only while a fresh scheduled review still selects
    /// this exact order.
    /// </summary>
    public Task<OrderCancellationIntent> SendScheduledCancellationAsync(string id, ScheduledCloseTarget target,
        CancellationToken cancellationToken = default)
        => SendCancellationCoreAsync(id, target, cancellationToken);

    /// <summary>
    /// Follows the same claim protocol as SendAmendmentAsync: re-review, claim, re-review, consent
    /// check, then the broker call, recording sent, uncertain or stopped.
    /// </summary>
    private async Task<OrderCancellationIntent> SendCancellationCoreAsync(string id, ScheduledCloseTarget? target,
        CancellationToken cancellationToken)
    {
        await EnterCommandAsync(cancellationToken);
        try
        {
            OrderCancellationIntent intent = await Cancellation(id, cancellationToken);
            // A claimed cancellation may already have reached the broker, so it is never sent
            // twice.
            if (intent.State != OrderCancellationState.Prepared)
                throw new InvalidOperationException("This cancellation was already claimed or resolved. Reconcile it; never resend it.");
            PaperSessionConsent? confirmation = Consent;
            RequireCancellationConsent(intent.Plan, confirmation);
            // This re-review runs before the claim. A change here leaves the intent Prepared and
            // discardable.
            await CheckCancellationUnchanged(intent, target, cancellationToken);
            DateTimeOffset now = _time.GetUtcNow();
            OrderCancellationIntent claimed = intent with
            {
                State = OrderCancellationState.TransmissionClaimed,
                TransmissionClaimedAtUtc = now,
                UpdatedAtUtc = now,
                PaperConfirmation = confirmation,
                Message = "Cancellation claimed durably. An interruption now requires broker reconciliation."
            };
            // The claim is stored before the cancel call, so an interruption leaves a record that
            // needs reconciliation.
            await Cancellations.TransitionAsync(claimed, OrderCancellationState.Prepared, cancellationToken);
            var invoked = false;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A second re-review narrows the window between the last check and transport.
                await CheckCancellationUnchanged(intent, target, cancellationToken);
                if (Consent != confirmation)
                    throw new InvalidOperationException("Paper confirmation expired or was disabled before cancellation.");
                // Set before the call, so a failure raised by the call itself is recorded as
                // Uncertain.
                invoked = true;
                await broker.CancelOrderAsync(intent.Id, intent.Plan, cancellationToken);
                OrderCancellationIntent sent = claimed with
                {
                    State = OrderCancellationState.SentAwaitingBroker,
                    UpdatedAtUtc = _time.GetUtcNow(),
                    Message = "Native cancel call returned. Refresh IB orders; a cancel request does not prove the order stopped working."
                };
                // The sent state is stored even if the caller cancels after the broker call
                // returned.
                await Cancellations.TransitionAsync(sent, OrderCancellationState.TransmissionClaimed, CancellationToken.None);
                return sent;
            }
            catch (Exception exception)
            {
                Disarm();
                OrderCancellationIntent failed = claimed with
                {
                    State = invoked ? OrderCancellationState.Uncertain : OrderCancellationState.StoppedBeforeSend,
                    UpdatedAtUtc = _time.GetUtcNow(),
                    Message = (invoked ? "Cancellation outcome uncertain. Reconcile with IB. " : "Stopped before the transport call. ")
                        + exception.Message
                };
                // The stored state is best effort. On a storage error the record stays
                // TransmissionClaimed, which reconciliation accepts.
                try { await Cancellations.TransitionAsync(failed, OrderCancellationState.TransmissionClaimed, CancellationToken.None); }
                catch { }
                throw new InvalidOperationException(failed.Message, exception);
            }
        }
        finally { _gate.Release(); }
    }

    public async Task<OrderCancellationIntent> DiscardCancellationAsync(string id, CancellationToken cancellationToken = default)
    {
        await EnterCommandAsync(cancellationToken);
        try
        {
            // Only a Prepared cancellation is discarded. Discarding makes no broker call.
            OrderCancellationIntent intent = await Cancellation(id, cancellationToken);
            if (intent.State != OrderCancellationState.Prepared)
                throw new InvalidOperationException("Only a never-claimed cancellation can be discarded.");
            OrderCancellationIntent discarded = intent with
            {
                State = OrderCancellationState.Discarded,
                UpdatedAtUtc = _time.GetUtcNow(),
                Message = "Unsent cancellation discarded. No order was cancelled by this request."
            };
            await Cancellations.TransitionAsync(discarded, OrderCancellationState.Prepared, cancellationToken);
            return discarded;
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Settles a sent or uncertain cancellation from a snapshot that started after its claim: the
    /// exact order must be reported cancelled or filled.
    /// </summary>
    public async Task<OrderCancellationIntent> ReconcileCancellationAsync(string id, CancellationToken cancellationToken = default)
    {
        await EnterCommandAsync(cancellationToken);
        try
        {
            OrderCancellationIntent intent = await Cancellation(id, cancellationToken);
            // Pending states other than Prepared are accepted.
            if (!intent.IsPending || intent.State == OrderCancellationState.Prepared)
                throw new InvalidOperationException("Select a transmitted or uncertain cancellation.");
            OrderRiskContext snapshot = await WithStoredIntents(cancellationToken);
            RequireCancellationLedger(intent.Plan, snapshot);
            // The snapshot must start strictly after the claim. An equal timestamp is refused.
            if (intent.TransmissionClaimedAtUtc is null || snapshot.Ledger.StartedAtUtc <= intent.TransmissionClaimedAtUtc)
                throw new InvalidOperationException("Refresh and complete the broker snapshot after this cancellation attempt.");
            BrokerOrder expected = intent.Plan.Target.Order;
            // The order is matched by permanent id among current observations, then by its full
            // identity.
            ObservedOrder[] matches = [.. snapshot.Ledger.Orders.Where(item =>
                item.ObservedInCurrentSnapshot && item.Order.PermanentId == expected.PermanentId)];
            if (matches.Length != 1 || !SameOrderIdentity(matches[0].Order, expected))
                throw new InvalidOperationException("The exact order is absent or rebound. No resend is allowed.");
            ObservedOrder observed = matches[0];
            // A missing status becomes an empty string, which falls to the default branch and
            // refuses.
            string state = observed.Order.Completed ? observed.Order.Status : observed.LastStatus?.Status ?? "";
            // Only Cancelled, ApiCancelled or Filled settle the cancellation. Anything else leaves
            // the intent unchanged for another attempt.
            OrderCancellationState result = state switch
            {
                "Cancelled" or "ApiCancelled" => OrderCancellationState.ConfirmedCancelled,
                "Filled" => OrderCancellationState.FilledBeforeCancellation,
                _ => throw new InvalidOperationException("IB has not reported the order cancelled or filled. A pending cancel or absence is not confirmation.")
            };
            OrderCancellationIntent reconciled = intent with
            {
                State = result,
                UpdatedAtUtc = _time.GetUtcNow(),
                Message = result == OrderCancellationState.ConfirmedCancelled
                    ? "IB reports the exact order cancelled. Fills before the cancellation remain; inspect executions and protection."
                    : "The exact order filled before it could be cancelled. Inspect the resulting exposure."
            };
            // The state read at the start is passed as the one being replaced.
            await Cancellations.TransitionAsync(reconciled, intent.State, cancellationToken);
            return reconciled;
        }
        finally { _gate.Release(); }
    }

    private async Task CheckCancellationUnchanged(OrderCancellationIntent intent, ScheduledCloseTarget? target,
        CancellationToken token)
    {
        // A scheduled target is checked first, so a scheduled send stops if a fresh scheduled
        // review no longer selects this order.
        if (target is not null) await CheckScheduledCancellationAsync(intent, target, token);
        OrderRiskContext snapshot = await CancellationContext(intent.Id, token);
        OrderCancellationPlan plan = intent.Plan;
        OrderIntent parent = await Get(plan.ParentIntentId, token);
        // Re-runs the same review the cancellation was prepared with. For a bracket leg, the
        // offset is recovered from the stored order id.
        OrderCancellationPlan current = plan.ReplacementStop is { } stop
            ? ReviewProtectionCancellation(await Protection(stop.Id, token), plan.LinkedOrderRiskAcknowledged, snapshot,
                OrderProtectionContract.IsTarget(stop.Plan, plan.Target.Order))
            : ReviewCancellation(parent, plan.Target.Order.OrderId - parent.Plan.Reservation.FirstOrderId,
                plan.LinkedOrderRiskAcknowledged, snapshot);
        // Connection key, ledger generation, position and the serialized target order must all
        // match the prepared plan. A fill or status change in the target makes the serializations
        // differ.
        if (current.Connection.Key != plan.Connection.Key || current.TradingGeneration != plan.TradingGeneration
            || current.AccountPosition != plan.AccountPosition
            || JsonSerializer.Serialize(current.Target) != JsonSerializer.Serialize(plan.Target))
            throw new InvalidOperationException(
                "Reviewed order, position or connection changed. Discard the unsent cancellation and review again.");
    }

    /// <summary>
    /// A cancellation waits for every other pending command on the account; its own record is
    /// excluded by id.
    /// </summary>
    private async Task<OrderRiskContext> CancellationContext(string? ownId, CancellationToken token)
    {
        // This blocks on pending amendments, liquidations and protections on the account. Unlike
        // the amendment context, order intents still in Prepared do not block it.
        OrderRiskContext snapshot = await WithStoredIntents(token);
        string account = snapshot.Ledger.Account;
        if (snapshot.Ledger.Cancellations.Any(item => item.Id != ownId && item.IsPending
                && item.Plan.Target.Order.Account == account)
            || snapshot.Ledger.Amendments.Any(item => item.IsPending && item.Plan.Target.Order.Account == account)
            || snapshot.Ledger.Liquidations.Any(item => item.IsPending && item.Plan.Parent.Plan.Draft.Account == account)
            || snapshot.Ledger.Protections.Any(item => item.IsPending && item.Plan.Exposure.Parent.Plan.Draft.Account == account))
            throw new InvalidOperationException("Resolve other prepared or unresolved account commands before cancelling an order.");
        // The cancellation's own record is removed so it does not count in the review.
        return snapshot with
        {
            Ledger = snapshot.Ledger with
            {
                Cancellations = [.. snapshot.Ledger.Cancellations.Where(item => item.Id != ownId)]
            }
        };
    }

    /// <summary>
    /// A missing id surfaces as InvalidOperationException, the type the command paths treat as a
    /// refusal.
    /// </summary>
    private async Task<OrderCancellationIntent> Cancellation(string id, CancellationToken token)
        => await Cancellations.GetAsync(id, token)
            ?? throw new InvalidOperationException("Cancellation not found.");
}
