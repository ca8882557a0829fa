/*
 * Checks refresh evidence for an owned paper-trading account and throws InvalidDataException on
 * any mismatch. ValidateSnapshot requires a captured snapshot to be complete, recent, taken after
 * the request, and free of market data, journal entries or reconciled intents. The evidence
 * overload runs that check, binds the reconciled bracket intent to the snapshot's ledger, and
 * re-evaluates the bracket against the snapshot. The progress overload applies these checks to
 * idle and bracket refreshes and keeps both inside the mandate's active period.
 */
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class StrategyPaperRefresh
{
    public static void Validate(
        StrategyPaperRefreshEvidence evidence,
        StrategyObservationConfiguration configuration
    )
    {
        var snapshot = evidence.Context;
        var intent = evidence.ReconciledIntent;
        // The snapshot is checked first, so the ledger generation and times compared below come
        // from a complete, recent snapshot.
        ValidateSnapshot(evidence.RequestedAtUtc, snapshot, configuration);
        var reconciliation = intent.Reconciliation;
        // The reconciliation must come from the same ledger generation and fall between the
        // request and the snapshot time. For example, with a request at 10:00 and a snapshot at
        // 10:05, an evaluation at 09:59 or 10:06 fails. Exactly one ledger entry with this id may
        // be Reconciled.
        if (
            intent.State != OrderIntentState.Reconciled
            || intent.Plan.Draft.Account != configuration.Account
            || intent.Plan.Connection != configuration.Connection
            || reconciliation is null
            || reconciliation.Method != OrderReconciliationMethod.AutomaticProtectedBracketV1
            || reconciliation.Ledger.Generation != snapshot.Ledger.Generation
            || reconciliation.EvaluatedAtUtc > snapshot.NowUtc
            || reconciliation.EvaluatedAtUtc < evidence.RequestedAtUtc
            || snapshot.Ledger.Intents.Count(i => i.Id == intent.Id && i.State == OrderIntentState.Reconciled) != 1
        )
            throw new InvalidDataException(
                "Owned paper refresh evidence does not bind the reconciled bracket."
            );
        // Ledger intents never carry a Reconciliation, because ValidateSnapshot rejects them. The
        // proof's copy is stripped of it before the JSON strings are compared, so any other
        // differing field fails.
        if (
            JsonSerializer.Serialize(snapshot.Ledger.Intents.Single(i => i.Id == intent.Id))
            != JsonSerializer.Serialize(intent with { Reconciliation = null })
        )
            throw new InvalidDataException(
                "The captured ledger and refresh proof refer to different intention contents."
            );
        OrderReconciliation.Validate(intent);
        // The bracket is evaluated again without its stored reconciliation, against the snapshot's
        // session, ledger and time. It must therefore still hold now, not only when it was first
        // reconciled.
        var unreconciled = OrderReconciliation.Evaluate(
            intent with
            {
                State = OrderIntentState.Reconciled,
                Reconciliation = null,
            },
            snapshot.Session,
            snapshot.Ledger,
            snapshot.NowUtc,
            OrderReconciliationMethod.AutomaticProtectedBracketV1
        );
        if (!unreconciled.Allowed)
            throw new InvalidDataException(
                "The current owned snapshot no longer matches the reconciled bracket: "
                    + string.Join(" ", unreconciled.Reasons)
            );
    }

    public static void ValidateSnapshot(
        DateTimeOffset requestedAtUtc,
        OrderRiskContext context,
        StrategyObservationConfiguration configuration
    )
    {
        // Freshness example: portfolio data last received at 10:00, NowUtc at 10:03 and
        // MaxAccountAge of two minutes gives 3 > 2, so the check fails. Null receive or completion
        // times fail before any comparison.
        if (
            !StrategyPaperSnapshotCoordinator.SameConnection(context, configuration)
            || !StrategyPaperSnapshotCoordinator.Ready(context, configuration.Account)
            || string.IsNullOrWhiteSpace(context.Portfolio.Generation)
            || string.IsNullOrWhiteSpace(context.Ledger.Generation)
            || context.NowUtc < requestedAtUtc
            || context.Portfolio.StartedAtUtc < requestedAtUtc
            || context.Ledger.StartedAtUtc < requestedAtUtc
            || context.Portfolio.StartedAtUtc > context.NowUtc
            || context.Ledger.StartedAtUtc > context.NowUtc
            || (
                context.Portfolio.CompletedAtUtc is null
                || context.Portfolio.CompletedAtUtc > context.NowUtc
                || context.Portfolio.CompletedAtUtc < context.Portfolio.StartedAtUtc
            )
            || (
                context.Portfolio.LastReceivedAtUtc is null
                || context.Portfolio.LastReceivedAtUtc > context.NowUtc
                || context.NowUtc - context.Portfolio.LastReceivedAtUtc
                    > configuration.Risk.MaxAccountAge
            )
            || (
                context.Ledger.LastReceivedAtUtc is null
                || context.Ledger.LastReceivedAtUtc > context.NowUtc
                || context.NowUtc - context.Ledger.LastReceivedAtUtc
                    > configuration.Risk.MaxAccountAge
            )
            || context.Market.Count != 0
            || context.Ledger.Journal.Count != 0
            || context.Ledger.Intents.Any(i => i.Reconciliation is not null)
        )
            throw new InvalidDataException(
                "Owned paper account snapshot is incomplete, stale or contains unsupported evidence."
            );
    }

    public static void Validate(StrategyPaperProgress progress)
    {
        // The idle snapshot only gets the snapshot check, because it has no bracket intent to
        // bind.
        if (progress.IdleRefresh is { } idle)
        {
            ValidateSnapshot(
                idle.RequestedAtUtc,
                idle.Context,
                progress.Mandate.Observation.Configuration
            );
            // The snapshot must not postdate the progress update or predate activation. It must
            // also be taken strictly before expiry.
            if (
                idle.Context.NowUtc > progress.UpdatedAtUtc
                || idle.RequestedAtUtc < progress.Mandate.ActivatedAtUtc
                || idle.Context.NowUtc >= progress.Mandate.ExpiresAtUtc
            )
                throw new InvalidDataException(
                    "Periodic snapshot evidence lies outside this mandate's active period."
                );
        }
        // Without a bracket refresh, only the idle evidence applies.
        if (progress.Refresh is not { } refresh)
            return;
        Validate(refresh, progress.Mandate.Observation.Configuration);
        // The combined-batch contract is checked only for a completed refresh that belongs to a
        // combined batch.
        if (
            progress.Outcome == StrategyPaperOutcome.RefreshCompleted
            && progress.CombinedBatch is not null
        )
            CombinedPaperContract.ValidateIntent(refresh.ReconciledIntent, progress);
        // StrategySource is read with a null-conditional operator, so an intent without a source
        // compares null against the mandate id.
        if (
            refresh.ReconciledIntent.StrategySource?.PaperMandateId != progress.Mandate.Id
            || refresh.Context.NowUtc > progress.UpdatedAtUtc
            || refresh.RequestedAtUtc < progress.Mandate.ActivatedAtUtc
            || refresh.Context.NowUtc >= progress.Mandate.ExpiresAtUtc
        )
            throw new InvalidDataException(
                "Snapshot refresh evidence belongs to another paper mandate or a future transition."
            );
    }
}
