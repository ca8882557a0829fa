using System.Text.Json;
using System.Text.Json.Serialization;
namespace TALRIVO.Domain;

/// <summary>Audit columns continuously owned by the supervised host.</summary>
public sealed record StrategyPaperProgress(StrategyPaperMandate Mandate,
    StrategyPaperState State,
    StrategyPaperOutcome Outcome,
    int Attempts,
    long LastFrameIndex,
    string IntentId,
    DateTimeOffset UpdatedAtUtc,
    string Message)
{
    /// <summary>Replay boundary consumed by one owned recovery after capture uncertainty.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public DateTimeOffset? ResumeAfterUtc { get; init; }
    /// <summary>Recorded observation refresh.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public StrategyPaperRefreshEvidence? Refresh { get; init; }
    /// <summary>Recorded idle observation refresh, with no signal or attempt.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public StrategyPaperIdleRefreshEvidence? IdleRefresh { get; init; }
    /// <summary>Recorded Combined-specific batch evidence.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public CombinedPaperBatchEvidence? CombinedBatch { get; init; }
}

/// <summary>Replayable decision context requested for an idle refresh.</summary>
public sealed record StrategyPaperIdleRefreshEvidence(DateTimeOffset RequestedAtUtc,
    OrderRiskContext Context);

/// <summary>Pure invariants for the sole sequential competition host.</summary>
public static class StrategyPaperContract
{
    /// <summary>
    /// Throws unless a strategy-paper event carries progress whose account, connection, generation
    /// ("strategy-paper:" plus the mandate id) and time are the event's own.
    /// </summary>
    public static void Validate(TradingEvent item)
    {
        var progress = item.StrategyPaper ?? throw new InvalidDataException("Missing strategy paper progress.");
        var mandate = progress.Mandate;
        var configuration = mandate?.Observation?.Configuration;
        if (item.Kind != TradingEventKind.StrategyPaperChanged || configuration?.Connection is null
            || string.IsNullOrWhiteSpace(mandate!.Id) || !Enum.IsDefined(progress.State) || !Enum.IsDefined(progress.Outcome)
            || progress.Attempts < 0 || progress.Attempts > mandate.MaximumAttempts
            || item.Account != configuration.Account || item.Connection != configuration.Connection.Key
            || item.Generation != "strategy-paper:" + mandate.Id || item.ReceivedAtUtc != progress.UpdatedAtUtc)
            throw new InvalidDataException("Strategy paper event identity, progress or time differs.");
        CombinedPaperContract.Validate(progress);
    }

    /// <summary>Throws unless a durable transition keeps the immutable mandate and attempt contract.</summary>
    public static void ValidateProgress(StrategyPaperProgress before, StrategyPaperProgress after)
    {
        // Identical serialized forms mean no durable change, so a same-value rewrite is accepted
        // even when the state is no longer Active.
        if (JsonSerializer.Serialize(before) == JsonSerializer.Serialize(after)) return;
        // In periodic v2 mode, only a completed capture may move ResumeAfterUtc, and only a
        // started or completed capture may change Refresh or IdleRefresh. A completed outcome
        // exempts both checks here.
        if (after.Mandate.RefreshMode == StrategyPaperRefreshMode.OwnedSnapshotsPeriodicV2
            && after.Outcome is not StrategyPaperOutcome.RefreshCompleted and not StrategyPaperOutcome.IdleRefreshCompleted
            && (after.ResumeAfterUtc != before.ResumeAfterUtc
                || after.Outcome is not StrategyPaperOutcome.RefreshStarted and not StrategyPaperOutcome.IdleRefreshStarted
                    && (JsonSerializer.Serialize(after.Refresh) != JsonSerializer.Serialize(before.Refresh)
                        || JsonSerializer.Serialize(after.IdleRefresh) != JsonSerializer.Serialize(before.IdleRefresh))))
            throw new InvalidDataException("Snapshot evidence or its boundary changed outside a recorded capture phase.");
        // Only an Active row may change, and the mandate must serialize identically. Attempts rise
        // by exactly one on AttemptClaimed and stay put otherwise, so 3 becomes 4 only on a claim.
        // Frame index and update time never move backwards.
        if (JsonSerializer.Serialize(before.Mandate) != JsonSerializer.Serialize(after.Mandate)
            || after.Attempts != before.Attempts + (after.Outcome == StrategyPaperOutcome.AttemptClaimed ? 1 : 0)
            || after.LastFrameIndex < before.LastFrameIndex || after.UpdatedAtUtc < before.UpdatedAtUtc
            || before.State != StrategyPaperState.Active
            || (before.ResumeAfterUtc is not null && (after.ResumeAfterUtc is null || after.ResumeAfterUtc < before.ResumeAfterUtc))
            || after.Outcome == StrategyPaperOutcome.RefreshStarted
                && (before.Outcome != StrategyPaperOutcome.Submitted || after.IntentId != before.IntentId)
            || after.Outcome == StrategyPaperOutcome.RefreshCompleted
                && (before.Outcome != StrategyPaperOutcome.RefreshStarted || after.IntentId != before.IntentId))
            throw new InvalidDataException("Strategy paper progress changed its mandate or regressed after termination.");
        // Combined strategies use their own phase rules, and every other owned mode must follow
        // the OwnedTransition graph. Rows with no refresh mode skip the phase graph altogether.
        if (after.Mandate.Observation.Configuration.Signals.Strategy == BacktestStrategy.Combined) CombinedPaperContract.ValidateProgress(before, after);
        else if (after.Mandate.RefreshMode is not null && !OwnedTransition(before.Outcome, after.Outcome))
            throw new InvalidDataException("Owned paper progress skipped a required dispatch or snapshot phase.");
        // A completed capture must carry Refresh evidence, because the null-forgiving access
        // throws when it is missing. Its request time may not precede the prior durable update, so
        // evidence stamped 10:00 fails against a row last updated at 10:05.
        if (after.Outcome == StrategyPaperOutcome.RefreshCompleted && after.Refresh!.RequestedAtUtc < before.UpdatedAtUtc)
            throw new InvalidDataException("Owned snapshot evidence predates its durable refresh request.");
        // Idle captures happen without a decision, so they may not advance LastFrameIndex. Their
        // completion must carry IdleRefresh requested no earlier than the prior update.
        if (after.Outcome is StrategyPaperOutcome.IdleRefreshStarted or StrategyPaperOutcome.IdleRefreshCompleted
            && (after.LastFrameIndex != before.LastFrameIndex
                || after.Outcome == StrategyPaperOutcome.IdleRefreshCompleted && after.IdleRefresh!.RequestedAtUtc < before.UpdatedAtUtc))
            throw new InvalidDataException("Periodic snapshot progress changed the decision boundary or predates its request.");
    }

    /// <summary>Owned-v2 branch containment independent of symbol count or subscription scope.</summary>
    private static bool OwnedTransition(StrategyPaperOutcome before, StrategyPaperOutcome after)
        => after is StrategyPaperOutcome.Stopped or StrategyPaperOutcome.Faulted
            || before switch
            {
                StrategyPaperOutcome.Activated or StrategyPaperOutcome.Skipped =>
                    after is StrategyPaperOutcome.AttemptClaimed or StrategyPaperOutcome.Skipped or StrategyPaperOutcome.IdleRefreshStarted,
                StrategyPaperOutcome.AttemptClaimed => after is StrategyPaperOutcome.Prepared,
                StrategyPaperOutcome.Prepared => after is StrategyPaperOutcome.Submitted,
                StrategyPaperOutcome.Submitted => after is StrategyPaperOutcome.RefreshStarted,
                StrategyPaperOutcome.RefreshStarted => after is StrategyPaperOutcome.RefreshCompleted,
                StrategyPaperOutcome.RefreshCompleted =>
                    after is StrategyPaperOutcome.AttemptClaimed or StrategyPaperOutcome.Skipped or StrategyPaperOutcome.Completed or StrategyPaperOutcome.IdleRefreshStarted,
                StrategyPaperOutcome.IdleRefreshStarted => after is StrategyPaperOutcome.IdleRefreshCompleted,
                StrategyPaperOutcome.IdleRefreshCompleted =>
                    after is StrategyPaperOutcome.AttemptClaimed or StrategyPaperOutcome.Skipped or StrategyPaperOutcome.IdleRefreshStarted,
                _ => false
            };
}

/// <summary>Immutable settings common to every strategy profile in a competition set.</summary>
public sealed record StrategyProfileSettings([property: JsonRequired] string StrategyLabel,
    [property: JsonRequired] BacktestConfiguration Signals, [property: JsonRequired] TradingRiskPolicy Risk)
{
    /// <summary>Optional signal-family label set.</summary>
    public CombinedObservationLabels CombinedLabels { get; init; }
    /// <summary>Binds the profile to one account and same-run proof.</summary>
    public StrategyObservationConfiguration Bind(string account, BrokerConnectionIdentity connection)
        => new() { Account = account, Connection = connection, StrategyLabel = StrategyLabel, Signals = Signals, Risk = Risk, CombinedLabels = CombinedLabels };
}
