/*
 * Runs the lifecycle of bracket order intentions and of market-exit liquidation intentions:
 * paper-session consent, preparation, sending, discarding and reconciliation. Each public command
 * first awaits EnterCommandAsync and releases _gate in a finally block, so these commands run one
 * at a time. Consent lives in _consent and _strategyConsent, published and read with Volatile so
 * other threads see it without the lock. A send uses two journal writes: it stores a
 * TransmissionClaimed state before calling the broker, then records SentAwaitingBroker, Uncertain
 * or StoppedBeforeSend. Risk checks use WithStoredIntents, which merges the in-memory ledger with
 * every persisted store.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed partial class OrderCommandService
{
    public void ConfirmStrategyPaperSession(string account, string typedAccount, bool operatorConfirmedPaperInTws, TimeSpan duration)
    {
        // Zero, negative and over-limit durations are rejected before any lock or broker read. The
        // message formats the limit's TotalHours with N0, so it shows whole hours with no
        // decimals.
        if (duration <= TimeSpan.Zero || duration > StrategyPaperAuthorityContract.MaximumDuration)
            throw new ArgumentOutOfRangeException(nameof(duration), $"Strategy paper consent must be bounded to {StrategyPaperAuthorityContract.MaximumDuration.TotalHours:N0} hours or less.");
        // Consent can only be installed while holding _shutdownSync, so it cannot race the
        // _stopping flag that shutdown sets; once stopping, this throws ObjectDisposedException.
        lock (_shutdownSync)
        {
            ObjectDisposedException.ThrowIf(_stopping, this);
            var s = broker.Snapshot;
            // Every condition must hold. The operator flag must be set, the typed account must
            // equal the account exactly (ordinal string compare), and the account must appear in
            // the comma-separated ManagedAccounts list after trimming, so "A1, B2" yields A1 and
            // B2. The broker must also be Connected with a ConnectedAtUtc timestamp.
            if (!operatorConfirmedPaperInTws || typedAccount != account || !s.ManagedAccounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains(account) || s.State != BrokerConnectionState.Connected || s.ConnectedAtUtc is null)
                throw new InvalidOperationException("Confirm the exact account and its paper environment in TWS before enabling automatic strategy entries.");
            // One clock read serves both the confirmation time and the end of the window, so they
            // cannot drift apart.
            var t = _time.GetUtcNow();
            // Enabling strategy consent clears the ordinary manual consent first. Any manual send
            // that captured the old consent then fails its reference check before transport.
            Disarm();
            // The consent is bound to the account, to the exact connection identity in this
            // snapshot and to t + duration. A confirmation at 10:00 with a two-hour duration gives
            // 12:00. A reconnect produces a different identity, so SendCoreAsync's connection
            // comparison stops matching.
            Volatile.Write(ref _strategyConsent, new PaperSessionConsent(account, BrokerConnectionIdentity.From(s), t + duration) { ConfirmedAtUtc = t, Scope = PaperSessionConsentScope.StrategyMandate });
        }
    }
    /// <summary>
    /// Only the manual consent is cleared; strategy consent is left alone. Sends compare consent by
    /// reference, so replacing it with null blocks any send that has not yet reached its transport
    /// call.
    /// </summary>
    public void Disarm() => Volatile.Write(
            ref _consent, null);
    public void DisarmStrategyPaperSession(PaperSessionConsent? expected = null)
    {
        // With no expected value the strategy consent is cleared unconditionally. With one, it is
        // cleared only while the stored instance is still that same object. A failing send that
        // captured an older consent therefore does not wipe a newer confirmation made since.
        if (expected is null || ReferenceEquals(Volatile.Read(ref _strategyConsent), expected)) Volatile.Write(ref _strategyConsent, null);
    }
    /// <summary>
    /// Evaluates against riskContext() alone, without merging the persisted journal and ledger
    /// stores, so the result can differ from the check PrepareCoreAsync performs.
    /// </summary>
    public OrderRiskReport Preview(BracketDraft
                                       draft,
                                   TradingRiskPolicy policy) =>
                                       OrderRiskValidator.Evaluate(draft,
                                            policy,
                                            riskContext());
    /// <summary>
    /// The manual path passes no strategy source and no bound connection, so the strategy
    /// validation and duplicate-decision check in PrepareCoreAsync are skipped.
    /// </summary>
    public Task<OrderIntent> PrepareAsync(BracketDraft
                                              draft,
                                          TradingRiskPolicy
                                              policy,
                                          CancellationToken
                                              cancellationToken =
                                                  default) =>
        PrepareCoreAsync(draft, policy, null, null, cancellationToken);
    private async Task<OrderIntent>
        PrepareCoreAsync(BracketDraft draft, TradingRiskPolicy policy, StrategyOrderSource? source, BrokerConnectionIdentity? boundConnection, CancellationToken cancellationToken)
    {
        // Entry happens before the try, so the finally releases _gate only when entry succeeded; a
        // cancelled entry releases nothing.
        await EnterCommandAsync(
            cancellationToken);
        try
        {
            // The risk context includes every stored intent, cancellation, amendment, protection
            // and liquidation, not just the in-memory ledger.
            var snapshot = await WithStoredIntents(cancellationToken);
            if (source is not null)
            {
                // The strategy source is checked against the connection it was bound to, the draft
                // and this context before any risk evaluation.
                ValidateStrategySource(source, boundConnection, draft, snapshot);
                // Any stored intent carrying the same source key blocks this, whatever its state.
                // A decision that was prepared and later discarded still cannot be prepared a
                // second time.
                if (snapshot.Ledger.Intents.Any(i => i.StrategySource?.Key == source.Key)) throw new InvalidOperationException("This observed decision has already prepared an intention. Review that intention; do not prepare it again.");
            }
            var report = OrderRiskValidator.Evaluate(
            draft,
            policy,
            snapshot);
            // The Preparation stage passes a null intent id because no intent exists yet; a
            // refusal is expected to surface as an exception from RequireAllowedAsync.
            await RequireAllowedAsync(
                report,
                draft,
                policy,
                snapshot,
                OrderRiskCheckStage
                    .Preparation,
                null,
                cancellationToken);
            // IDs are reserved only after the risk check passes, so a refused draft consumes no
            // broker order IDs.
            var reservation =
                await
                broker
                    .ReserveBracketIdsAsync(
                        cancellationToken);
            var now = _time.GetUtcNow();
            // The "N" format gives 32 hex digits with no hyphens, so ids look like "IBD-" followed
            // by 32 characters.
            var id =
                "IBD-" +
                Guid.NewGuid().ToString(
                    "N");
            // The plan pins the draft to the session identity seen in this context and to the
            // reserved IDs. Sending later requires both the consent connection and the reservation
            // to still match.
            var intent =
                new OrderIntent
                {
                    Id = id,
                    Plan =
                    new PreparedBracket
                        (id, draft,
                         BrokerConnectionIdentity.From
                         (snapshot.Session),
                         reservation),
                    Policy =
                    policy,
                    PreparationRisk =
                    Evidence(report,
                    snapshot,
                    draft),
                    StrategySource =
                    source,
                    CreatedAtUtc =
                    now,
                    UpdatedAtUtc =
                    now,
                    State =
                    OrderIntentState
                        .Prepared,
                    Message =
                    "Prepared for review; nothing has been transmitted."
                };
            // If the journal write fails, the reserved IDs are handed back and the exception
            // propagates, so no intent is returned without a stored record.
            try
            {
                await
                journal
                    .CreateAsync(intent,
                    cancellationToken);
                return intent;
            }
            catch
            {
                broker
                    .ReleaseReservation(
                    reservation);
                throw;
            }
        }
        finally
        {
            _gate.Release();
        }
    }
    public
        Task<OrderIntent>
        SendAsync
        (
        string id,
        CancellationToken
            cancellationToken =
                default) =>
        SendCoreAsync
        (id,
            cancellationToken,
            null);
    /// <summary>
    /// The strategy path supplies requireAuthority, which is expected to throw when the mandate no
    /// longer holds. It is invoked at several points up to the transport call.
    /// </summary>
    internal Task<OrderIntent> SendObservedPaperAsync(string id, Action requireAuthority, CancellationToken cancellationToken) =>
        SendCoreAsync(id, cancellationToken, requireAuthority);
    private async Task<OrderIntent> SendCoreAsync(string id, CancellationToken cancellationToken, Action? requireAuthority)
    {
        await EnterCommandAsync(
            cancellationToken);
        try
        {
            // Whether this is a strategy send depends only on whether a callback was supplied.
            var strategyPaper = requireAuthority is not null;
            var intent =
                await
                Get(id,
                    cancellationToken);
            // Only Prepared intents may be sent. Any later state, including a claim left by a
            // crashed send, must go through reconciliation instead.
            if (intent.State !=
                OrderIntentState.Prepared)
                throw
                    new
                    InvalidOperationException
                    ("This intention has already been claimed or resolved. Reconcile it; never resend it.");
            // The path must match the intent. A manual call on an intent with a PaperMandateId
            // gives false != true and throws, and so does a strategy call on an intent without
            // one.
            if (strategyPaper != (intent.StrategySource?.PaperMandateId is not null))
                throw new InvalidOperationException("Automatic strategy intentions can only be sent by their active, explicitly confirmed paper mandate.");
            requireAuthority?.Invoke();
            // Manual sends need the manual consent with a null Scope; strategy sends need the
            // strategy consent with the StrategyMandate scope. A strategy consent placed in the
            // wrong slot therefore fails the scope test.
            var consent = strategyPaper ? StrategyConsent : Consent;
            PaperSessionConsentScope? expectedScope = strategyPaper ? PaperSessionConsentScope.StrategyMandate : null;
            // The consent must also name the draft's account and the connection captured when the
            // intent was prepared, so a reconnect since preparation blocks the send.
            if (consent is null || consent.Scope != expectedScope || consent.Account != intent.Plan.Draft.Account || consent.Connection != intent.Plan.Connection)
                throw new InvalidOperationException("Explicit paper-session confirmation is required for this account and connection.");
            var sendContext =
                await
                WithStoredIntents(
                cancellationToken);
            // The intention itself is not existing exposure: as before transport, it is left out.
            sendContext = sendContext with { Ledger = sendContext.Ledger with { Intents = sendContext.Ledger.Intents.Where(item => item.Id != intent.Id).ToArray() } };
            // Strategy intents are revalidated against fresh state, because conditions can change
            // between preparation and sending.
            if (intent.StrategySource is { } source)
                ValidateStrategySource(source, intent.Plan.Connection, intent.Plan.Draft, sendContext);
            var sendReport =
                OrderRiskValidator.Evaluate
                (
                    intent.Plan.Draft,
                    intent.Policy,
                    sendContext
                );
            // This check runs at the BeforeClaim stage and carries the intent id, unlike the
            // preparation check.
            await
                RequireAllowedAsync(sendReport,
                                    intent.Plan.Draft,
                                    intent.Policy,
                                    sendContext,
                                    OrderRiskCheckStage
                                        .BeforeClaim,
                                    intent.Id,
                                    cancellationToken);
            // Authority is checked again because the stored-intent reads and risk check above
            // awaited and may have taken time.
            requireAuthority?.Invoke();
            // A reservation is no longer current when, for example, the broker session changed
            // after preparation. The only recovery is to discard and prepare again, which reserves
            // fresh IDs.
            if (!broker
                       .IsReservationCurrent
                       (intent.Plan))
                throw
                    new
                    InvalidOperationException
                    ("Prepared IDs are no longer valid. Discard this unsent intention and prepare again.");
            var now =
                _time
                    .GetUtcNow();
            // The claimed record carries the consent actually used and the risk evidence for this
            // check, so reconciliation can see what authorised the send.
            var claimed =
                intent with
                {
                    State =
                    OrderIntentState
                        .TransmissionClaimed,
                    TransmissionClaimedAtUtc
                    =
                                                    now,
                    UpdatedAtUtc =
                                                    now,
                    PaperConfirmation =
                                                    consent,
                    SubmissionRisk =
                                                    Evidence(sendReport,
                                                    sendContext,
                                                    intent.Plan.Draft),
                    Message =
                    "Transmission claimed durably. Any interruption now requires broker reconciliation."
                };
            // The transition names Prepared as the expected prior state, and it completes before
            // any transport. If the process stops after this line, the intent stays
            // TransmissionClaimed and ReconcileObservedAsync picks it up.
            await
                journal
                    .TransitionAsync
                    (claimed,
                        OrderIntentState
                            .Prepared,
                        cancellationToken);
            // This flag decides the failure state: false means no transport was attempted and the
            // IDs can be released; true means the broker may have received the order.
            var transportInvoked = false;
            OrderIntent sent;
            try
            {
                // Any Disarm or new confirmation after the consent was read replaces the instance,
                // so this reference test stops the send.
                if (!ReferenceEquals(strategyPaper ? StrategyConsent : Consent, consent))
                    throw new InvalidOperationException("Paper submission was disabled before the transport call.");
                // The context is rebuilt once more after the claim, excluding this intent for the
                // same reason as before the claim.
                var finalOrders =
                    await WithStoredIntents(
                    cancellationToken);
                finalOrders = finalOrders with
                    {
                        Ledger =
                    finalOrders
                        .Ledger with
                        { Intents = finalOrders.Ledger.Intents.Where(item => item.Id != intent.Id).ToArray() }
                    };
                if (intent.StrategySource is { } claimedSource)
                    ValidateStrategySource(claimedSource, intent.Plan.Connection, intent.Plan.Draft, finalOrders);
                // This third risk evaluation, at the BeforeTransport stage, is the last check
                // before the broker call.
                await
                    RequireAllowedAsync(OrderRiskValidator.Evaluate(intent.Plan.Draft,
                                                                    intent.Policy,
                                                                    finalOrders),
                                        intent.Plan.Draft,
                                        intent.Policy,
                                        finalOrders,
                                        OrderRiskCheckStage
                                            .BeforeTransport,
                                        intent.Id,
                                        cancellationToken);
                // Consent is checked again because the final risk check awaited and consent may
                // have been revoked meanwhile.
                if (!ReferenceEquals(strategyPaper ? StrategyConsent : Consent, consent))
                    throw new InvalidOperationException("Paper submission was disabled during the final risk check.");
                cancellationToken
                    .ThrowIfCancellationRequested();
                requireAuthority?.Invoke();
                // The flag is set immediately before the broker call, so any exception thrown by
                // SendBracketAsync itself leads to Uncertain rather than StoppedBeforeSend.
                transportInvoked =
                    true;
                await
                    broker
                        .SendBracketAsync
                        (intent.Plan,
                        cancellationToken);
                // SentAwaitingBroker records only that the send call returned; acceptance and
                // fills are left to reconciliation.
                sent =
                    claimed with
                {
                    State =
                    OrderIntentState
                    .SentAwaitingBroker,
                    UpdatedAtUtc =
                    _time.GetUtcNow(),
                    Message =
                    "Native send calls returned. Broker acceptance/execution is not yet reconciled."
                };
                // CancellationToken.None keeps cancellation from skipping this record after
                // transport. If the write throws, the catch below tries to store Uncertain
                // instead.
                await
                    journal
                        .TransitionAsync
                        (sent,
                            OrderIntentState
                                .TransmissionClaimed,
                            CancellationToken
                                .None);
                // The event delegate is copied to a local first. Each subscriber is then called
                // separately, and its exceptions are swallowed, so one failing observer neither
                // skips the rest nor turns a completed send into a failure.
                var observers =
                    BracketSent;
                if (observers is not null)
                    foreach
                        (Action<OrderIntent> observer in
                            observers
                            .
                            GetInvocationList
                            ())
                        try
                        {
                            observer
                                (sent);
                        }
                        catch
                        {
                        }
                return sent;
            }
            catch (Exception exception)
            {
                // Any failure after the claim revokes the consent that was used. The strategy path
                // passes the captured instance, so a newer confirmation survives.
                if (strategyPaper)
                    DisarmStrategyPaperSession(consent);
                else
                    Disarm();
                sent =
                    claimed with
                {
                    State =
                    transportInvoked
                    ?
                    OrderIntentState
                    .Uncertain
                    :
                    OrderIntentState
                    .StoppedBeforeSend,
                    UpdatedAtUtc =
                    _time.GetUtcNow(),
                    Message =
                    transportInvoked
                        ?
                        "Submission outcome uncertain: " +
                        exception
                            .Message +
                                                            " Reconcile with IB before further action."
                        :
                        "Stopped before any transport call: " +
                        exception
                            .Message
                };
                // Reserved IDs are returned only when the broker was never called; after a
                // transport attempt they may already be in use at the broker.
                if (!transportInvoked)
                    broker
                        .ReleaseReservation
                        (intent
                        .Plan
                        .Reservation);
                // The failure state is written on a best-effort basis. If the write fails, the
                // intent remains TransmissionClaimed, which reconciliation also handles, and the
                // original error is still thrown.
                try
                {
                    await
                        journal
                            .TransitionAsync
                            (sent,
                                OrderIntentState
                                    .TransmissionClaimed,
                                CancellationToken
                                    .None);
                }
                catch
                {
                }
                // The caller gets the state message, with the original exception as the inner
                // exception.
                throw
                    new
                    InvalidOperationException
                    (sent.Message,
                        exception);
            }
        }
        finally
        {
            _gate.Release();
        }
    }
    public
        async
        Task<OrderIntent>
        DiscardAsync
        (
        string id,
        CancellationToken
            cancellationToken =
                default)
    {
        await
            EnterCommandAsync
            (cancellationToken);
        try
        {
            var intent =
                await
                Get(id,
                    cancellationToken);
            // Discarding is limited to Prepared intents; anything already claimed may exist at the
            // broker and must be reconciled.
            if (intent.State !=
                OrderIntentState
                    .Prepared)
                throw
                    new
                    InvalidOperationException
                    ("Only a never-claimed intention can be discarded. This does not cancel a broker order.");
            var retired =
                intent with
                {
                    State =
                    OrderIntentState
                        .Discarded,
                    UpdatedAtUtc =
                    _time.GetUtcNow(),
                    Message =
                    "Unsent intention discarded. No broker cancellation was requested."
                };
            // The journal transition comes first; if it fails, the reservation stays held and the
            // intent stays Prepared.
            await
                journal
                    .TransitionAsync
                    (retired,
                        OrderIntentState
                            .Prepared,
                        cancellationToken);
            broker
                .ReleaseReservation
                (intent.Plan
                    .Reservation);
            return retired;
        }
        finally
        {
            _gate.Release();
        }
    }
    public
        async
        Task<OrderIntent>
        ReconcileAsync
        (string id,
            CancellationToken
                cancellationToken =
                    default)
    {
        await
            EnterCommandAsync
            (cancellationToken);
        try
        {
            var i =
                await
                Get(id,
                    cancellationToken);
            // Manual reconciliation always uses the AutomaticProtectedBracketV1 method, which
            // produces the three-leg message in PersistReconciliationAsync.
            return await ReconcileCoreAsync(i, OrderReconciliationMethod.AutomaticProtectedBracketV1, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }
    public async
        Task<int>
        ReconcileObservedAsync
        (CancellationToken token =
             default)
    {
        // The flag starts at 1 so the loop can run; the listener sets it back to 1 whenever the
        // journal raises Changed.
        var orderChanged = 1;
        void listener(OrderIntent _) => Volatile.Write(ref orderChanged, 1);
        journal.Changed += listener;
        var count = 0;
        try
        {
            while (true)
            {
                // The flag is reset after listing, so any Changed event raised during the pass,
                // from any source, forces another full pass.
                var current = await journal.ListAsync(token);
                Volatile.Write(ref orderChanged, 0);
                // Only the three states that may have reached the broker are candidates:
                // TransmissionClaimed, SentAwaitingBroker and Uncertain.
                foreach (var candidate in current.Where(i => i.State is OrderIntentState.TransmissionClaimed or OrderIntentState.SentAwaitingBroker or OrderIntentState.Uncertain))
                {
                    // Each ReconcileAsync call takes the command gate on its own. A failure on one
                    // intent is ignored so the others are still tried, but cancellation
                    // propagates.
                    try { await ReconcileAsync(candidate.Id, token); count++; }
                    catch (Exception exception) when (exception is not OperationCanceledException) { }
                }

                // The loop ends only after a full pass sees no journal change. The count totals
                // successful calls across passes, so an intent reconciled in two passes counts
                // twice.
                if (Volatile.Read(ref orderChanged) == 0) break;
            }

            return count;
        }
        finally { journal.Changed -= listener; }
    }
    private async
        Task<OrderIntent>
        ReconcileCoreAsync
        (OrderIntent intent,
            OrderReconciliationMethod
                method,
            CancellationToken
                token)
    {
        // Evidence is captured from riskContext() with NowUtc replaced by the current clock time,
        // so the proof carries the time of this evaluation.
        var proof =
            OrderReconciliation.Capture(intent,
                                        riskContext() with
                                        { NowUtc = _time.GetUtcNow() },
                                        method);
        // When the assessment is not allowed, the intent is left in its current state and the
        // reasons are joined with single spaces into the exception message.
        if (!proof.Assessment
                  .Allowed)
            throw
                new
                InvalidOperationException
                (string
                    .Join
                    (" ",
                        proof.Assessment
                             .Reasons));
        return await PersistReconciliationAsync(intent, proof, token);
    }
    private
        async
        Task<OrderIntent>
        PersistReconciliationAsync
        (OrderIntent intent,
            OrderReconciliationEvidence
                proof,
            CancellationToken token)
    {
        // The stored time is the proof's evaluation time, not a new clock read, so the record and
        // its evidence agree.
        var reconciled =
            intent with
        {
            State =
                                        OrderIntentState
                                            .Reconciled,
            UpdatedAtUtc =
                                        proof
                                            .EvaluatedAtUtc,
            Reconciliation =
                                        proof,
            Message =
                                        proof.Method
                                         ==
                                     OrderReconciliationMethod
                                         .AutomaticProtectedBracketV1
                                            ?
                                     "All three bracket legs were observed in a fresh broker snapshot. This does not mean they were filled or the position is closed."
                                            :
                                     "Automatically reconciled from the complete post-transmission snapshot: " +
                                     proof
                                      .Assessment
                                      .Protection
                                      .State +
                                     ". Recorded evidence does not authorize a resend or certify the current portfolio."
        };
        // The expected prior state is the one the intent had when loaded, so a concurrent change
        // makes the transition fail instead of overwriting it.
        await
            journal
                .TransitionAsync
                (reconciled,
                 intent.State,
                    token);
        return reconciled;
    }
    private
        async
        Task<OrderRiskContext>
        WithStoredIntents
        (CancellationToken token)
    {
        // Each optional store that is not configured contributes an empty list rather than
        // failing.
        var
            persisted =
                await
                journal
                    .ListAsync(token);
        var cancelResult = cancellations is null ? [] : await cancellations.ListAsync(token);
        var amendResult = amendments is null ? [] : await amendments.ListAsync(token);
        var protectionResult = protections is null ? [] : await protections.ListAsync(token);
        var liquidationResult = liquidations is null ? [] : await liquidations.ListAsync(token);
        var
            existing =
                riskContext();
        // Records are keyed by Id with ordinal comparison, and persisted records overwrite
        // in-memory ones. If memory holds "IBD-x" as Prepared and the journal holds it as
        // TransmissionClaimed, the merged ledger shows TransmissionClaimed.
        var
            combined =
                existing
                    .Ledger
                    .Intents
                    .ToDictionary
                    (item =>
                         item
                             .Id,
                        StringComparer
                            .Ordinal);
        foreach
            (var item in persisted)
            combined[
                item
                    .Id] =
                item;
        var ledgerCancellations = existing.Ledger.Cancellations.ToDictionary(item => item.Id, StringComparer.Ordinal);
        foreach (var item in cancelResult) ledgerCancellations[item.Id] = item;
        var ledgerAmendments = existing.Ledger.Amendments.ToDictionary(item => item.Id, StringComparer.Ordinal);
        foreach (var item in amendResult) ledgerAmendments[item.Id] = item;
        var ledgerLiquidations = existing.Ledger.Liquidations.ToDictionary(item => item.Id, StringComparer.Ordinal);
        foreach (var item in liquidationResult) ledgerLiquidations[item.Id] = item;
        var ledgerProtections = existing.Ledger.Protections.ToDictionary(item => item.Id, StringComparer.Ordinal);
        foreach (var item in protectionResult) ledgerProtections[item.Id] = item;
        // All five ledger collections are replaced together, while the rest of the context,
        // including time, portfolio and market data, comes from riskContext() unchanged.
        return existing with { Ledger = existing.Ledger with { Protections = ledgerProtections.Values.ToArray(), Liquidations = ledgerLiquidations.Values.ToArray(), Amendments = ledgerAmendments.Values.ToArray(), Intents = combined.Values.ToArray(), Cancellations = ledgerCancellations.Values.ToArray() } };
    }
    /// <summary>
    /// A missing intent becomes an InvalidOperationException rather than a null return, so callers
    /// never check for null.
    /// </summary>
    private
        async
        Task<OrderIntent>
        Get
        (string id,
            CancellationToken
                token) =>
        await
            journal
                .GetAsync(id,
                    token) ??
                                        throw
                                            new
                                            InvalidOperationException
                                            ("Order intention not found.");
    /// <summary>
    /// Evidence records the evaluation time, the portfolio and ledger generations, and the quote
    /// timestamp and components for the first market entry whose ConId matches the draft's
    /// instrument. With no matching entry, both quote values are null.
    /// </summary>
    private static
        OrderRiskEvidence
        Evidence
        (OrderRiskReport
             report,
            OrderRiskContext
                context,
            BracketDraft draft) =>
        new
        (report,
            context
                .NowUtc,
            context
                .Portfolio
                .Generation,
            context
                .Ledger
                .Generation,
            context
                .Market
                .FirstOrDefault
                (item =>
                     item
                         .Instrument
                         .ConId ==
                     draft
                         .Instrument
                         .ConId)
                ?.Quote
                ?.TimestampUtc)
        {
            QuoteComponents =
        context
            .Market
            .FirstOrDefault
            (item =>
                 item
                     .Instrument
                     .ConId ==
                 draft
                     .Instrument
                     .ConId)
            ?.Quote
            ?.Components
        };
    public
        bool
        SupportsLiquidation =>
        liquidations
        is
        not
        null;
    /// <summary>
    /// Any liquidation command reaching this accessor throws when no liquidation store was
    /// configured; SupportsLiquidation lets callers test this first.
    /// </summary>
    public
        IOrderLiquidationStore
        Liquidations =>
        liquidations
        ?? throw
        new
        InvalidOperationException
        ("Liquidation storage is not configured.");
    public
        async
        Task<OrderLiquidationIntent>
        PrepareLiquidationAsync
        (string parentId,
            decimal quantity,
            bool
                unprotectedRiskAcknowledged,
            CancellationToken
                token =
                    default)
    {
        await
            EnterCommandAsync
            (token);
        try
        {
            // The parent must exist in the journal; Get throws when it does not.
            var
                parent =
                    await
                    Get(parentId,
                        token);
            var
                diskContext =
                    await
                    LiquidationContext(null,
                        token,
                        null);
            var
                orderId =
                    "IBL-" +
                    Guid.NewGuid()
                        .ToString
                        ("N");
            // The review runs with a fixed OrderIdReservation before any broker IDs are reserved,
            // so a rejected review consumes none. The real reservation replaces it in the plan
            // below.
            var review = ReviewLiquidation(parent, orderId, quantity,
                           unprotectedRiskAcknowledged,
                          diskContext,
                          new
                          OrderIdReservation
                          ("review",
                           "review",
                          2147483646,
                          1,
                          diskContext
                              .Session
                              .ClientId));
            // From here on, any failure inside the try returns these IDs to the broker.
            var
            reservation =
                await
                broker
                    .ReserveLiquidationIdAsync
                    (token);
            try
            {
                var plan = review with
                {
                    Reservation = reservation
                };
                // The plan is checked again with the real reservation before it is stored, so
                // state changes made while the IDs were being reserved are caught.
                await
                    CheckLiquidationUnchanged
                    (plan,
                     null,
                     token);
                var
            now =
                _time
                    .GetUtcNow();
                var
            intent =
                new
                OrderLiquidationIntent
                {
                    Id =
                                                            orderId,
                    Plan =
                                                            plan,
                    CreatedAtUtc =
                                                            now,
                    UpdatedAtUtc =
                                                            now,
                    Message =
                                                            "Market exit prepared. Existing bracket orders are terminal. " +
                                                            "Any position remaining after this exit is unprotected until a new stop is established. No exit was sent."
                };
                // This is the first use of the Liquidations accessor in this method. A missing
                // store throws inside the try, so the reservation is still released.
                await
                    Liquidations
                        .CreateAsync
                        (intent,
                            token);
                return intent;
            }
            catch
            {
                broker
                    .ReleaseReservation
                    (reservation);
                throw;
            }
        }
        finally
        {
            _gate.Release();
        }
    }
    public
        async
        Task<OrderLiquidationIntent>
        SendLiquidationAsync
        (string id,
            CancellationToken
                token =
                    default)
    {
        await
            EnterCommandAsync
            (token);
        try
        {
            var
                intent =
                    await
                    Liquidation(id,
                        token);
            // Only Prepared liquidations may be sent; claimed ones must be reconciled, never
            // resent.
            if (intent.State !=
                OrderLiquidationState
                    .Prepared)
                throw
                    new
                    InvalidOperationException
                    ("Liquidation already claimed or resolved. Reconcile it; never resend.");
            // Liquidations use the ordinary manual consent, never the strategy consent.
            var consent = Consent;
            RequireLiquidationConsent(intent.Plan,
                                       consent);
            await
                CheckLiquidationUnchanged
                (intent.Plan,
                 intent.Id,
                    token);
            // The reserved liquidation IDs and the connection must still match, or the plan has to
            // be discarded unsent.
            if (!broker
                        .IsLiquidationReservationCurrent
                        (intent.Plan))
                throw
                    new
                    InvalidOperationException
                    ("Liquidation IDs or connection changed. Discard this unsent plan.");
            var
            now =
                _time
                    .GetUtcNow();
            var
            claimed =
                intent with
                {
                    State =
                    OrderLiquidationState
                        .TransmissionClaimed,
                    TransmissionClaimedAtUtc
                    =
                                                            now,
                    UpdatedAtUtc =
                                                            now,
                    PaperConfirmation =
                                                            consent,
                    Message =
                    "Liquidation claimed durably; interruption requires broker reconciliation."
                };
            // The claim is stored before transport with Prepared as the expected prior state, so
            // an interrupted send leaves a TransmissionClaimed record.
            await
                Liquidations
                    .TransitionAsync
                    (claimed,
                        OrderLiquidationState
                            .Prepared,
                        token);
            var
            invoked =
                false;
            OrderLiquidationIntent
                sent;
            try
            {
                // Cancellation is honoured only before the final recheck and the broker call,
                // never after transport.
                token
                    .ThrowIfCancellationRequested();
                await
                    CheckLiquidationUnchanged
                    (intent.Plan,
                     intent.Id,
                        token);
                // Consent must still equal the value captured before the claim; any change since
                // then stops the exit before transport.
                if (Consent != consent) throw new
                        InvalidOperationException
                        ("Paper confirmation expired before liquidation.");
                // As with brackets, the flag is set just before the broker call, so a throw from
                // SendLiquidationAsync leads to Uncertain.
                invoked =
                    true;
                await
                    broker
                        .SendLiquidationAsync
                        (intent.Plan,
                            token);
                sent =
                    claimed with
                {
                    State =
                    OrderLiquidationState
                        .SentAwaitingBroker,
                    UpdatedAtUtc =
                    _time.GetUtcNow(),
                    Message =
                    "Native market exit call returned. Refresh IB orders and portfolio; submission does not prove execution or a flat position."
                };
                // This write ignores cancellation so a completed transport is always recorded
                // where possible.
                await
                    Liquidations
                        .TransitionAsync
                        (sent,
                            OrderLiquidationState
                                .TransmissionClaimed,
                            CancellationToken
                                .None);
                return sent;
            }
            catch
            (Exception
                 exception)
            {
                // Every liquidation failure clears the manual consent, even one that occurred
                // before transport.
                Disarm();
                if (!invoked)
                    broker
                        .ReleaseReservation
                        (intent
                        .Plan
                        .Reservation);
                // The message prefix tells whether the exit may have reached the broker, followed
                // by the original exception's message.
                sent =
                    claimed with
                {
                    State =
                    invoked
                    ?
                    OrderLiquidationState
                    .Uncertain
                    :
                    OrderLiquidationState
                    .StoppedBeforeSend,
                    UpdatedAtUtc =
                    _time.GetUtcNow(),
                    Message =
                    (invoked
                        ?
                        "Liquidation outcome uncertain; reconcile without resending. "
                        :
                        "Liquidation stopped before transport. ") +
                    exception
                        .Message
                };
                // The failure state is stored on a best-effort basis so the original error is
                // still thrown.
                try
                {
                    await
                        Liquidations
                            .TransitionAsync
                            (sent,
                                OrderLiquidationState
                                    .TransmissionClaimed,
                                CancellationToken
                                    .None);
                }
                catch
                {
                }
                throw
                    new
                    InvalidOperationException
                    (sent.Message,
                        exception);
            }
        }
        finally
        {
            _gate.Release();
        }
    }
    public
        async
        Task<OrderLiquidationIntent>
        DiscardLiquidationAsync
        (string id,
            CancellationToken
                token =
                    default)
    {
        await
            EnterCommandAsync
            (token);
        try
        {
            var
                intent =
                    await
                    Liquidation(id,
                        token);
            // Only unclaimed liquidations can be discarded; claimed ones may already be at the
            // broker.
            if (intent.State !=
                OrderLiquidationState
                    .Prepared)
                throw
                    new
                    InvalidOperationException
                    ("Only an unclaimed liquidation can be discarded.");
            var
                retired =
                    intent with
                {
                    State =
                    OrderLiquidationState
                        .Discarded,
                    UpdatedAtUtc =
                    _time.GetUtcNow(),
                    Message =
                    "Unsent market exit discarded. No broker order was cancelled."
                };
            // As with bracket discards, the transition runs before the IDs are released, so a
            // failed write keeps the reservation.
            await
                Liquidations
                    .TransitionAsync
                    (retired,
                        OrderLiquidationState
                            .Prepared,
                        token);
            broker
                .ReleaseReservation
                (intent.Plan
                    .Reservation);
            return retired;
        }
        finally
        {
            _gate.Release();
        }
    }
}
