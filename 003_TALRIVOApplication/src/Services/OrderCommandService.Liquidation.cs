/*
 * Reconciles market liquidations and sends or discards replacement protection orders, with every
 * public command serialized by entering the command gate first and releasing `_gate` in `finally`.
 * A liquidation plan comes from `ReviewLiquidation`, which runs three checks against a risk
 * snapshot: `RequireLiquidationSnapshot` for connection, ledger and portfolio completeness, an
 * exposure and terminal-order check, and `RequireLiquidationMarket` for a usable quote.
 * `CheckLiquidationUnchanged` repeats that review on a fresh context from `LiquidationContext` and
 * compares the results. Reconciliation turns a claimed or uncertain liquidation into `Filled` or
 * `Discarded` once fresh data explains the position. Sending protection stores a durable claim
 * before any broker call, then records whether the send completed, stopped before transport or has
 * an unknown outcome.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed partial class OrderCommandService
{
    /// <summary>
    /// Resolves a liquidation after transmission from a snapshot taken after its claim. It checks
    /// that earlier orders are unchanged, that the liquidation order itself is terminal, and that
    /// the account position equals the exposure left after its executions.
    /// </summary>
    public async Task<OrderLiquidationIntent> ReconcileLiquidationAsync(
        string id,
        CancellationToken token = default)
    {
        // The gate is entered before `try`, so the `finally` only releases a gate this call
        // acquired.
        await EnterCommandAsync(token);
        try
        {
            OrderLiquidationIntent intent = await Liquidation(id, token);
            // Only claimed or uncertain intents reach reconciliation. Non-pending ones are already
            // resolved. `Prepared` ones were never claimed, so no broker order can exist to
            // reconcile.
            if (!intent.IsPending
                || intent.State == OrderLiquidationState.Prepared)
            {
                throw new InvalidOperationException(
                    "Select a claimed or uncertain liquidation.");
            }

            OrderRiskContext snapshot = await WithStoredIntents(token);
            OrderIntent parent = intent.Plan.Parent;
            RequireLiquidationSnapshot(parent, snapshot);
            // Both the ledger and the portfolio must have started strictly after the claim. With a
            // claim at time t, a ledger started at t or earlier is rejected because it could
            // predate the liquidation's effects.
            if (intent.TransmissionClaimedAtUtc is not { } claimedAt
                || snapshot.Ledger.StartedAtUtc <= claimedAt
                || snapshot.Portfolio.StartedAtUtc <= claimedAt)
            {
                throw new InvalidOperationException(
                    "Refresh complete orders, executions and portfolio after the liquidation attempt.");
            }

            // Each prior order must still be in the current snapshot, be terminal, and report the
            // same filled and execution quantities as at review. Any difference means exposure
            // moved outside this liquidation, so the remaining-exposure arithmetic below would be
            // wrong.
            foreach (ObservedOrder before in intent.Plan.PriorOrders)
            {
                // `SingleOrDefault` throws if two ledger entries share the identity, so duplicates
                // fail loudly instead of one being picked.
                ObservedOrder? current = snapshot.Ledger.Orders.SingleOrDefault(
                    item => SameOrderIdentity(item.Order, before.Order));
                if (current is not null
                    && current.ObservedInCurrentSnapshot
                    && OrderLiquidationContract.Terminal(current)
                    && current.LastStatus?.Filled == before.LastStatus.Filled
                    && current.ExecutionQuantity == before.ExecutionQuantity)
                {
                    continue;
                }

                throw new InvalidOperationException(
                    "Earlier order identities or executions changed; reconcile the exposure before resolving this liquidation.");
            }

            // `Single` throws unless exactly one evidence order carries this liquidation's id as
            // its order reference.
            ObservedOrder exact = LiquidationEvidence.Orders(
                    parent,
                    snapshot.Ledger)
                .Single(item => item.Order.OrderReference == intent.Id);
            if (!exact.ObservedInCurrentSnapshot
                || !OrderLiquidationContract.Terminal(exact))
            {
                throw new InvalidOperationException(
                    "The exact liquidation is not confirmed filled or cancelled. Missing, Inactive and pending statuses are not completion.");
            }

            // For example, an open quantity of 100 with 60 executed leaves 40. The position must
            // then be +40 for a Buy parent or −40 for a Sell parent. If all 100 executed, the
            // position must be 0.
            decimal remaining = intent.Plan.OpenQuantity - exact.ExecutionQuantity;
            if (Position(parent, snapshot)
                != (parent.Plan.Draft.Direction == OrderDirection.Buy
                    ? remaining
                    : -remaining))
            {
                throw new InvalidOperationException(
                    "Current account position does not match the remaining execution exposure.");
            }

            // A terminal status other than "Filled", such as a cancellation, is recorded as
            // `Discarded`. The executed quantity and remaining exposure are still stored, and the
            // message depends on whether anything remains.
            OrderLiquidationIntent result = intent with
            {
                State = OrderLiquidationContract.Status(exact) == "Filled"
                    ? OrderLiquidationState.Filled
                    : OrderLiquidationState.Discarded,
                UpdatedAtUtc = _time.GetUtcNow(),
                ExecutedQuantity = exact.ExecutionQuantity,
                RemainingExposure = remaining,
                Message = remaining == decimal.Zero
                    ? "Terminal orders, effective executions and the fresh account position agree: this bracket has no remaining exposure."
                    : "Market exit is terminal. Remaining exposure is unprotected; restore a stop or explicitly review a further liquidation. No continuation is sent automatically."
            };
            // The prior state is passed with the new record, matching how every other transition
            // in this class names the state it expects to leave.
            await Liquidations!.TransitionAsync(
                result,
                intent.State,
                token);
            return result;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Builds a liquidation plan, or throws if a precondition fails. The parent must be reconciled
    /// and the risk acknowledged. Exposure must be positive and fully explained. No working order
    /// may exist on the contract. The market must be live.
    /// </summary>
    private static OrderLiquidationPlan ReviewLiquidation(
        OrderIntent parent,
        string id,
        decimal quantity,
        bool acknowledged,
        OrderRiskContext snapshot,
        OrderIdReservation reservation)
    {
        RequireLiquidationSnapshot(parent, snapshot);
        if (parent.State != OrderIntentState.Reconciled || !acknowledged)
        {
            throw new InvalidOperationException(
                "Reconcile the parent intention and acknowledge market execution and unprotected residual exposure.");
        }

        BracketProtectionAssessment exposure = BracketProtectionEvaluator.Evaluate(
            parent,
            snapshot.Ledger);
        // Rejects an exposure that is missing, zero or negative, or that the evaluator marks
        // `Unreconciled` or `Ambiguous`; the evaluator's reasons are appended to the message.
        if (exposure.OpenQuantity is not { } open || open <= 0m
            || exposure.State is BracketProtectionState.Unreconciled
                or BracketProtectionState.Ambiguous)
        {
            throw new InvalidOperationException(
                "A positive, fully explained bracket exposure is required for liquidation. "
                    + string.Join(" ", exposure.Reasons));
        }

        IEnumerable<ObservedOrder> parentOrders = snapshot.Ledger.Orders.Where(
            item => item.Order.OrderReference == parent.Id
                && item.Order.Account == parent.Plan.Draft.Account);
        // Prior orders are the parent's own orders plus earlier liquidation and protection
        // evidence. Sorting by `OrderId` gives a stable order, so `CheckLiquidationUnchanged` can
        // compare plans with `SequenceEqual`.
        ObservedOrder[] prior = parentOrders
            .Concat(LiquidationEvidence.Orders(parent, snapshot.Ledger))
            .Concat(ProtectionEvidence.Orders(parent, snapshot.Ledger))
            .OrderBy(item => item.Order.OrderId)
            .ToArray();
        // The second check is wider than the first. Any non-terminal order on the same account and
        // contract blocks liquidation, even one unrelated to this parent.
        if (prior.Any(item => !OrderLiquidationContract.Terminal(item))
            || snapshot.Ledger.Orders.Any(
                item => item.Order.Account == parent.Plan.Draft.Account
                    && item.Order.Instrument.ConId == parent.Plan.Draft.Instrument.ConId
                    && !OrderLiquidationContract.Terminal(item)))
        {
            throw new InvalidOperationException(
                "First cancel and reconcile all working entry/exit orders on this contract. Keep the stop until the other cancellations are confirmed; cancelling it removes protection.");
        }

        RequireLiquidationMarket(parent, snapshot);
        ResolvedInstrument instrument = parent.Plan.Draft.Instrument;
        // The plan records the connection, ledger generation, current position and order lists, so
        // a later re-review can detect drift. `OtherOrders` holds observed orders on the contract
        // outside the prior set, sorted by `ClientId` then `OrderId` for stable comparison.
        OrderLiquidationPlan plan = new(
            parent,
            id,
            BrokerConnectionIdentity.From(snapshot.Session),
            snapshot.Ledger.Generation,
            reservation,
            quantity,
            exposure.OpenQuantity.Value,
            Position(parent, snapshot),
            prior,
            snapshot.NowUtc,
            acknowledged)
        {
            OtherOrders = snapshot.Ledger.Orders.Where(
                    item => item.ObservedInCurrentSnapshot
                        && item.Order.Account == parent.Plan.Draft.Account
                        && item.Order.Instrument.ConId == instrument.ConId
                        && !prior.Contains(item))
                .OrderBy(item => item.Order.ClientId)
                .ThenBy(item => item.Order.OrderId)
                .ToArray()
        };
        // Validation failures are rewrapped as `InvalidOperationException`, so every review
        // rejection in this method surfaces as the same exception type.
        try
        {
            OrderLiquidationContract.ValidatePlan(plan);
        }
        catch (InvalidDataException exception)
        {
            throw new InvalidOperationException(exception.Message, exception);
        }

        return plan;
    }

    private static void RequireLiquidationMarket(
        OrderIntent parent,
        OrderRiskContext snapshot)
    {
        ResolvedInstrument instrument = parent.Plan.Draft.Instrument;
        InstrumentRuntimeState? state = snapshot.Market.FirstOrDefault(
            item => item.Instrument.ConId == instrument.ConId);
        // Only stock or future contracts qualify, during an open session with a subscribed,
        // non-stale live feed whose contract details match. The quote must not be future-dated or
        // older than `MaxQuoteAge`; with a 5-second limit, a 6-second-old quote is rejected. Bid
        // must be positive and ask at least bid, so a locked quote (ask equal to bid) passes but a
        // crossed one fails. Both sizes must be positive.
        if (instrument.SecurityType is not ("STK" or "FUT")
            || string.IsNullOrWhiteSpace(instrument.Exchange)
            || state is null
            || MarketSessionResolver.Resolve(state.Instrument, snapshot.NowUtc)
                != MarketSessionState.Open
            || !state.IsSubscribed
            || state.IsStale
            || state.QuoteStatus.State != InstrumentFeedStateKind.Live
            || state.Instrument.Currency != instrument.Currency
            || state.Instrument.SecurityType != instrument.SecurityType
            || state.Instrument.Exchange != instrument.Exchange
            || state.Quote is not { } quote
            || quote.TimestampUtc > snapshot.NowUtc
            || snapshot.NowUtc - quote.TimestampUtc > parent.Policy.MaxQuoteAge
            || quote.HaltState != TradingHaltState.NotHalted
            || quote.Bid <= 0m
            || quote.Ask < quote.Bid
            || quote.BidSize <= 0m
            || quote.AskSize <= 0m)
        {
            throw new InvalidOperationException(
                "Market liquidation requires a resolved stock/future, open regular session and fresh live non-halted bid/ask.");
        }
    }

    /// <summary>
    /// Signed net position on the parent's contract: long is positive, short negative, as the
    /// comparison in reconciliation assumes. It is 0 when no position line exists. The account
    /// match is enforced separately by `RequireLiquidationSnapshot`.
    /// </summary>
    private static decimal Position(OrderIntent parent, OrderRiskContext snapshot) =>
        snapshot.Portfolio.Positions
            .Where(item => item.Instrument.ConId == parent.Plan.Draft.Instrument.ConId)
            .Sum(item => item.Quantity);

    /// <summary>
    /// Requires a connected session with the same connection key as the parent's plan, and an
    /// account listed among the managed accounts. The ledger and portfolio must be ready, complete,
    /// and bound to that account and connection.
    /// </summary>
    private static void RequireLiquidationSnapshot(
        OrderIntent parent,
        OrderRiskContext snapshot)
    {
        BrokerSessionSnapshot session = snapshot.Session;
        TradingLedgerSnapshot ledger = snapshot.Ledger;
        PortfolioSnapshot portfolio = snapshot.Portfolio;
        string account = parent.Plan.Draft.Account;
        if (session.State != BrokerConnectionState.Connected
            || session.ConnectedAtUtc is not { } connectedAt
            || BrokerConnectionIdentity.From(session).Key
                != parent.Plan.Connection.Key
            || !session.ManagedAccounts.Split(
                    ',',
                    StringSplitOptions.RemoveEmptyEntries
                        | StringSplitOptions.TrimEntries)
                .Contains(account)
            || ledger.Account != account
            || ledger.Connection != parent.Plan.Connection.Key
            || ledger.State != TradingLedgerState.Ready
            || !ledger.OpenOrdersComplete
            || !ledger.CompletedOrdersComplete
            || !ledger.ExecutionsComplete
            || ledger.StartedAtUtc is not { } openedAt
            || openedAt < connectedAt
            || openedAt > snapshot.NowUtc
            || portfolio.Account != account
            || portfolio.Connection != parent.Plan.Connection.Key
            || portfolio.State != PortfolioState.Ready
            || !portfolio.AccountReady
            || !portfolio.PositionsComplete
            || !portfolio.ValuesComplete
            || portfolio.StartedAtUtc is not { } observedAt
            || observedAt < connectedAt
            || observedAt > snapshot.NowUtc
            || portfolio.LastReceivedAtUtc is not { } received
            || received > snapshot.NowUtc
            || snapshot.NowUtc - received > parent.Policy.MaxAccountAge)
        {
            throw new InvalidOperationException(
                "Complete current orders, executions and portfolio for the exact account and connection are required.");
        }
    }

    /// <summary>
    /// Refuses to proceed while any other command on the account is pending. The returned snapshot
    /// omits the caller's own liquidation from `Ledger.Liquidations`, so later checks see only the
    /// other records.
    /// </summary>
    private async Task<OrderRiskContext> LiquidationContext(
        string ownId,
        CancellationToken token,
        string? ownCancellationId = null)
    {
        OrderRiskContext snapshot = await WithStoredIntents(token);
        string account = snapshot.Ledger.Account;
        // Intents count as pending when their state is at or before `TransmissionClaimed` in the
        // enum's order. When `ownCancellationId` is null, no pending cancellation is excluded.
        if (snapshot.Ledger.Intents.Any(
                item => item.Plan.Draft.Account == account
                    && item.State <= OrderIntentState.TransmissionClaimed)
            || snapshot.Ledger.Cancellations.Any(
                item => item.Id != ownCancellationId
                    && item.Plan.Target.Order.Account == account
                    && item.IsPending)
            || snapshot.Ledger.Amendments.Any(
                item => item.Plan.Target.Order.Account == account
                    && item.IsPending)
            || snapshot.Ledger.Protections.Any(
                item => item.IsPending
                    && item.Plan.Exposure.Parent.Plan.Draft.Account == account)
            || snapshot.Ledger.Liquidations.Any(
                item => item.Id != ownId
                    && item.Plan.Parent.Plan.Draft.Account == account
                    && item.IsPending))
        {
            throw new InvalidOperationException(
                "Resolve or discard pending account commands before liquidation.");
        }

        return snapshot with
        {
            Ledger = snapshot.Ledger with
            {
                Liquidations = snapshot.Ledger.Liquidations
                    .Where(item => item.Id != ownId)
                    .ToArray()
            }
        };
    }

    /// <summary>
    /// Re-runs the review with the plan's original inputs on a fresh context. It throws if the
    /// connection, ledger generation, position, open quantity, prior orders or other orders differ
    /// from what was reviewed.
    /// </summary>
    private async Task CheckLiquidationUnchanged(
        OrderLiquidationPlan plan,
        string ownId,
        CancellationToken token)
    {
        OrderIntent parent = plan.Parent;
        string id = plan.Reference;
        decimal quantity = plan.Quantity;
        bool acknowledged = plan.UnprotectedRiskAcknowledged;
        OrderRiskContext context = await LiquidationContext(ownId, token);
        OrderLiquidationPlan current = ReviewLiquidation(
            parent,
            id,
            quantity,
            acknowledged,
            context,
            plan.Reservation);
        if (current.Connection != plan.Connection
            || current.TradingGeneration != plan.TradingGeneration
            || current.AccountPosition != plan.AccountPosition
            || current.OpenQuantity != plan.OpenQuantity
            || !current.PriorOrders.SequenceEqual(plan.PriorOrders)
            || !current.OtherOrders.SequenceEqual(plan.OtherOrders))
        {
            throw new InvalidOperationException(
                "Reviewed orders, executions, position or connection changed. Discard the unsent liquidation and review again.");
        }
    }

    /// <summary>
    /// Consent must exist and name the same connection and account as the plan.
    /// </summary>
    private static void RequireLiquidationConsent(
        OrderLiquidationPlan plan,
        PaperSessionConsent? consent)
    {
        if (consent is null
            || consent.Connection != plan.Connection
            || consent.Account != plan.Parent.Plan.Draft.Account)
        {
            throw new InvalidOperationException(
                "Confirm this exact paper account and connection before liquidation.");
        }
    }

    /// <summary>
    /// A null lookup result becomes "Liquidation not found." The null-forgiving `id!` passes a null
    /// id straight to the store.
    /// </summary>
    private async Task<OrderLiquidationIntent> Liquidation(
        string? id,
        CancellationToken token) =>
        await Liquidations!.GetAsync(id!, token)
            ?? throw new InvalidOperationException("Liquidation not found.");

    /// <summary>
    /// Lets callers test for protection storage before the `Protections` property would throw.
    /// </summary>
    public bool SupportsProtection => protections is not null;

    public IOrderProtectionStore Protections => protections ?? throw new InvalidOperationException(
        "Protection storage is not configured.");

    /// <summary>
    /// Sends a prepared protection plan in a fixed order: consent and drift checks, a reservation
    /// check, a durable claim, re-checks, the broker call, then recording the outcome. A plan that
    /// has left `Prepared` is never resent.
    /// </summary>
    public async Task<OrderProtectionIntent> SendProtectionAsync(
        string id,
        CancellationToken token = default)
    {
        await EnterCommandAsync(token);
        try
        {
            OrderProtectionIntent intent = await Protection(id, token);
            if (intent.State != OrderProtectionState.Prepared)
            {
                throw new InvalidOperationException(
                    "Protection already claimed or resolved. Reconcile it; never resend.");
            }

            // Consent is captured once so the later comparison can detect that it changed or was
            // cleared during the send.
            PaperSessionConsent consent = Consent!;
            RequireLiquidationConsent(intent.Plan.Exposure, consent);
            await CheckProtectionUnchanged(intent.Plan, intent.Id, token);
            if (!broker.IsProtectionReservationCurrent(intent.Plan))
            {
                throw new InvalidOperationException(
                    "Protection IDs or connection changed. Discard this unsent plan.");
            }

            DateTimeOffset claimed = _time.GetUtcNow();
            OrderProtectionIntent inFlight = intent with
            {
                State = OrderProtectionState.TransmissionClaimed,
                TransmissionClaimedAtUtc = claimed,
                UpdatedAtUtc = claimed,
                PaperConfirmation = consent,
                Message = "Protection claimed durably; interruption requires broker reconciliation."
            };
            // The claim is persisted before any broker call, so an interruption leaves a
            // `TransmissionClaimed` record that demands reconciliation rather than an unrecorded
            // send.
            await Protections!.TransitionAsync(
                inFlight,
                OrderProtectionState.Prepared,
                token);
            // This flag separates failures before the broker call (reservations released,
            // `StoppedBeforeSend`) from failures during or after it (`Uncertain`, reservations
            // kept because orders may exist).
            bool invoked = false;
            try
            {
                token.ThrowIfCancellationRequested();
                // The checks repeat after the claim because state may have changed while the claim
                // was being written.
                await CheckProtectionUnchanged(intent.Plan, intent.Id, token);
                if (Consent != consent)
                {
                    throw new InvalidOperationException(
                        "Paper confirmation expired before protection.");
                }

                invoked = true;
                await broker.SendProtectionAsync(intent.Plan, token);
                OrderProtectionIntent sent = inFlight with
                {
                    State = OrderProtectionState.SentAwaitingBroker,
                    UpdatedAtUtc = _time.GetUtcNow(),
                    Message = "Native protection calls returned. Refresh IB orders, executions and portfolio; submission does not prove protection."
                };
                // `CancellationToken.None` ensures the sent state is recorded even if the caller
                // cancels after the broker call has returned.
                await Protections.TransitionAsync(
                    sent,
                    OrderProtectionState.TransmissionClaimed,
                    CancellationToken.None);
                return sent;
            }
            catch (Exception ex)
            {
                Disarm();
                if (!invoked)
                {
                    ReleaseProtectionReservations(intent.Plan);
                }

                // Records the failure against the claimed state, so the intent never silently
                // reverts to `Prepared`.
                OrderProtectionIntent uncertain = inFlight with
                {
                    State = invoked
                        ? OrderProtectionState.Uncertain
                        : OrderProtectionState.StoppedBeforeSend,
                    UpdatedAtUtc = _time.GetUtcNow(),
                    Message = (invoked
                        ? "Protection outcome uncertain; reconcile without resending. "
                        : "Protection stopped before transport. ") + ex.Message
                };
                // Recording the failure is best-effort. Whether or not it succeeds, the original
                // error is rethrown wrapped in the recorded message.
                try
                {
                    await Protections.TransitionAsync(
                        uncertain,
                        OrderProtectionState.TransmissionClaimed,
                        CancellationToken.None);
                }
                catch
                {
                    // Preserve the send failure while retaining the durable claim.
                }

                throw new InvalidOperationException(uncertain.Message, ex);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Discards only unclaimed protection. Reservations are released after the discard is stored,
    /// so a failed write leaves them held.
    /// </summary>
    public async Task<OrderProtectionIntent> DiscardProtectionAsync(
        string id,
        CancellationToken token = default)
    {
        await EnterCommandAsync(token);
        try
        {
            OrderProtectionIntent intent = await Protection(id, token);
            if (intent.State != OrderProtectionState.Prepared)
            {
                throw new InvalidOperationException(
                    "Only an unclaimed protection can be discarded.");
            }

            OrderProtectionIntent discarded = intent with
            {
                State = OrderProtectionState.Discarded,
                UpdatedAtUtc = _time.GetUtcNow(),
                Message = "Unsent replacement protection discarded. No broker order was cancelled."
            };
            await Protections.TransitionAsync(
                discarded,
                OrderProtectionState.Prepared,
                token);
            ReleaseProtectionReservations(intent.Plan);
            return discarded;
        }
        finally
        {
            _gate.Release();
        }
    }
}
