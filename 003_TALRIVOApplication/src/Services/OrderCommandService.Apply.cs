/*
 * Prepares exit-quantity amendments and protection intents for review, and reconciles journal
 * intents still awaiting the broker. Each command enters a shared command gate before its try
 * block and releases it in finally, so the three commands do not overlap on one service. The two
 * preparation paths review a plan, consult the broker for a native fingerprint or reserved order
 * IDs, recheck that nothing changed, and then persist the intent. The messages stored with these
 * intents say that no command was sent. Reconciliation persists evidence for each matching intent
 * whose assessment allows it, and counts those it stored.
 */
using System.Collections.Concurrent;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

// Trading orders must link their IDs atomically: no local label or broker
// rejection path may strand an independently reserved OCA target.
public sealed partial class OrderCommandService
{
    /// <summary>
    /// Prepares an exit quantity repair for review from the selected active exposure.
    /// Without a selected leg, the first step the repair evaluator proposes is used;
    /// when there is none, the preview is blocked.
    /// </summary>
    public async Task<OrderAmendmentIntent> ApplyExitQuantityRepairAsync(
        string protectionId,
        string parentIntentId = "",
        int? selectedOffset = null,
        OrderAmendmentChange? selectedChange = null,
        bool linkedOrderRiskAcknowledged = false,
        CancellationToken cancellationToken = default)
    {
        // The gate is entered outside the try block, so a failed entry does not release a gate it
        // never acquired.
        await EnterCommandAsync(cancellationToken);
        try
        {
            // A null protection ID means there is no existing protection, and the parent then
            // comes only from parentIntentId.
            var existing = protectionId is null
                ? null
                : await Protection(protectionId, cancellationToken);
            // The existing protection's parent ID takes precedence over the parentIntentId
            // argument.
            var parent = await Get(
                existing?.Plan.Exposure.Parent.Id ?? parentIntentId, cancellationToken);
            var risk = await AmendmentContext(null, cancellationToken);
            // Without an offset, any caller-supplied change is replaced. For example, a first step
            // with LegOffset 1 and DesiredTotal 50 becomes a change of TotalQuantity 50 on leg 1.
            if (!selectedOffset.HasValue)
            {
                var step = ExitQuantityRepairEvaluator.Evaluate(parent, risk)
                    .Steps.FirstOrDefault()
                    ?? throw new InvalidOperationException(
                        "The active exit quantities already match the reconciled exposure.");
                selectedOffset = step.LegOffset;
                selectedChange = new OrderAmendmentChange(TotalQuantity: step.DesiredTotal);
            }

            // This throws when an offset was supplied without a change.
            var change = selectedChange
                ?? throw new InvalidOperationException("Missing amendment changes.");
            // The ID is made before review so that the review, the later unchanged check and the
            // stored intent all share it.
            var id = "IBA-" + Guid.NewGuid().ToString("N");
            var plan = await ReviewAmendmentWithEvidenceAsync(
                parent, existing, selectedOffset.Value, change,
                linkedOrderRiskAcknowledged, risk, id, OrderAmendmentRiskStage.Preparation,
                null, cancellationToken, 2);
            // The quantity-aware broker review runs only when the replacement stop has an OCA
            // target, and its fingerprint is preferred over the plain review.
            var quantityReview = plan.ReplacementStop?.Plan.OcaTarget is null
                ? null
                : await broker.ReviewAmendmentWithQuantityEvidenceAsync(plan, cancellationToken);
            var nativeFingerprint = quantityReview?.Fingerprint
                ?? await broker.ReviewAmendmentAsync(plan, cancellationToken);
            // This rechecks the amendment after the broker round trip, so a change during that
            // await stops the intent from being stored.
            await CheckAmendmentUnchanged(parent, plan, null, cancellationToken, id,
                OrderAmendmentRiskStage.AfterNativeReview);
            // The quantity-independent fingerprint stays null whenever no quantity review ran.
            plan = plan with
            {
                ExpectedNativeFingerprint = nativeFingerprint,
                ExpectedNativeQuantityIndependentFingerprint = quantityReview?.QuantityIndependentFingerprint
            };
            var now = _time.GetUtcNow();
            // The message depends on whether the change sets a total quantity.
            var intent = new OrderAmendmentIntent
            {
                Id = id,
                Plan = plan,
                CreatedAtUtc = now,
                UpdatedAtUtc = now,
                Message = plan.Change.TotalQuantity is null
                    ? "Amendment prepared for review. No broker command has been sent."
                    : "Next exit quantity repair prepared. Confirm this result with IB, then recalculate the following step from fresh executions. No command has been sent."
            };
            await Amendments.CreateAsync(intent, cancellationToken);
            return intent;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Prepares a stop, plus an optional OCA limit target, for the parent's full exposure and
    /// persists it as a protection intent.
    /// </summary>
    public async Task<OrderProtectionIntent> ApplyProtectionAsync(
        string parentId,
        decimal stopPrice,
        decimal? trailingAmount,
        bool unprotectedRiskAcknowledged,
        decimal? targetPrice,
        CancellationToken token)
    {
        await EnterCommandAsync(token);
        try
        {
            var parent = await Get(parentId, token);
            var risk = await ProtectionContext(null, token);
            var id = "IBP-" + Guid.NewGuid().ToString("N");
            // The plan is first reviewed with fixed placeholder reservations, so an invalid plan
            // throws before any real broker ID is reserved.
            var plan = ReviewProtection(parent, id, stopPrice, trailingAmount,
                unprotectedRiskAcknowledged, risk,
                new OrderIdReservation("review", "review", 2147483646, 1, risk.Session.ClientId),
                targetPrice is null ? null : new OrderProtectionTarget(targetPrice.Value,
                    new OrderIdReservation("review-target", "review", 2147483645, 1, risk.Session.ClientId)));
            OrderIdReservation? stopId = null;
            OrderIdReservation? targetId = null;
            try
            {
                // The target ID is reserved before the stop ID. If the stop reservation fails,
                // only the target is released in the catch.
                if (targetPrice is not null) targetId = await broker.ReserveProtectionIdAsync(token);
                stopId = await broker.ReserveProtectionIdAsync(token);

                // The real reservations replace the placeholders; targetId is non-null here
                // whenever targetPrice is set.
                plan = plan with
                {
                    Exposure = plan.Exposure with { Reservation = stopId },
                    OcaTarget = targetPrice is null ? null : new OrderProtectionTarget(targetPrice.Value, targetId!)
                };
                // This rechecks the final plan with its real IDs before it is persisted.
                await CheckProtectionUnchanged(plan, null, token);
                var now = _time.GetUtcNow();
                var intent = new OrderProtectionIntent
                {
                    Id = id,
                    Plan = plan,
                    CreatedAtUtc = now,
                    UpdatedAtUtc = now,
                    Message = plan.OcaTarget is null
                        ? "New standalone stop prepared for the full remaining exposure. Earlier orders are terminal. Protection is absent until accepted and reconciled; no order was sent."
                        : "A replacement stop and limit target in one proportional OCA group are prepared for the full exposure. Earlier orders are terminal. Both exits require broker reconciliation; no order was sent."
                };
                await Protections.CreateAsync(intent, token);
                return intent;
            }
            catch
            {
                // Any failure releases every ID reserved so far and then rethrows, including a
                // failure during persistence, so no reservation is left without a stored intent.
                if (stopId is not null) broker.ReleaseReservation(stopId);
                if (targetId is not null) broker.ReleaseReservation(targetId);
                throw;
            }
        }
        finally
        {
            _gate.Release();
        }
    }

/// <summary>Confirms unchanged live work and persists any native terminal states.</summary>
    public async Task<int> ReconcileOpenAsync(CancellationToken token)
    {
        // While stopping, the method returns zero without taking the gate.
        if (IsStopping) return 0;
        // An ObjectDisposedException on entry counts as zero only while stopping; otherwise it
        // propagates.
        try { await EnterCommandAsync(token); }
        catch (ObjectDisposedException) when (IsStopping) { return 0; }
        try
        {
            var intents = await journal.ListAsync(token);
            var observations = 0;
            foreach (var intent in intents.Where(
                i => i.State == OrderIntentState.SentAwaitingBroker))
            {
                // Each intent gets a fresh risk context stamped with the current time.
                var risk = riskContext() with { NowUtc = _time.GetUtcNow() };
                // Intents from another account or connection are skipped.
                if (intent.Plan.Draft.Account != risk.Ledger.Account
                    || intent.Plan.Connection.Key != risk.Ledger.Connection) continue;
                var evidence = OrderReconciliation.Capture(
                    intent, risk, OrderReconciliationMethod.OperatorStructureV1);
                if (!evidence.Assessment.Allowed) continue;
                // Only persisted reconciliations are counted.
                try { await PersistReconciliationAsync(intent, evidence, token); observations++; }
                catch (InvalidOperationException)
                {
                    // An InvalidOperationException is tolerated only when the intent has meanwhile
                    // become StoppedBeforeSend; any other state rethrows.
                    var latest = await journal.GetAsync(intent.Id, token);
                    if (latest?.State != OrderIntentState.StoppedBeforeSend) throw;
                }
            }
            return observations;
        }
        finally { _gate.Release(); }
    }
}
