/*
 * Checks combined paper-trading evidence and derives its batch and member identity keys. Keys are
 * uppercase hex SHA-256 digests of JSON-serialized anonymous objects, so the same session and
 * frame index always give the same batch id. Validate checks one progress snapshot on its own.
 * ValidateProgress checks a before/after pair and enforces a fixed phase chain: a batch starts at
 * member 0, then claims or skips members one at a time in recorded order, and finally completes.
 * ValidateIntent runs ValidateSource and then ties an order intent back to the claimed batch
 * member and its original draft.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace TALRIVO.Domain;

/// <summary>Pure identity and participant-transition contract for combined paper evidence.</summary>
public static class CombinedPaperContract
{
    /// <summary>
    /// Property names are part of the serialized JSON, so objects with different shapes hash
    /// differently even when their values match.
    /// </summary>
    public static string Hash<T>(T value) => Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(value)));
    public static string BatchKey(string session, long index) => Hash(new { session, index });
    /// <summary>
    /// Differs from BatchKey only by the added member field, so a member key never equals its batch
    /// key.
    /// </summary>
    public static string MemberKey(string session, long index, int member) => Hash(new { session, index, member });
    /// <summary>
    /// Structural equality by serialized form, used where records hold collections or nested
    /// objects that reference equality would miss.
    /// </summary>
    private static bool Same<T>(T a, T b) => JsonSerializer.Serialize(a) == JsonSerializer.Serialize(b);

    /// <summary>
    /// Throws InvalidDataException when a single progress record breaks the combined-batch rules;
    /// returns quietly for valid non-combined progress.
    /// </summary>
    public static void Validate(StrategyPaperProgress p)
    {
        var o = p.Mandate.Observation;
        var combined = o.Configuration.Signals.Strategy == BacktestStrategy.Combined;
        // Outcomes that only a combined mandate may produce.
        bool combinedPhase = p.Outcome is StrategyPaperOutcome.CombinedBatchStarted or StrategyPaperOutcome.CombinedMemberSkipped or StrategyPaperOutcome.CombinedBatchCompleted;
        if (!combined)
        {
            if (p.CombinedBatch is not null || combinedPhase)
                throw new InvalidDataException("Combined paper evidence requires its combined mandate.");
            return;
        }
        if (p.Mandate.RefreshMode != StrategyPaperRefreshMode.OwnedSnapshotsPeriodicV2)
            throw new InvalidDataException("Combined paper dispatch requires owned periodic account snapshots.");
        var b = p.CombinedBatch;
        // Outcomes not listed here (for example Activated or idle phases) may legitimately have no
        // batch.
        if (b is null && (combinedPhase || p.Outcome is StrategyPaperOutcome.AttemptClaimed or StrategyPaperOutcome.Prepared or StrategyPaperOutcome.Submitted or StrategyPaperOutcome.Completed or StrategyPaperOutcome.RefreshStarted or StrategyPaperOutcome.RefreshCompleted))
            throw new InvalidDataException("Combined dispatch is missing its original batch.");
        if (b is null) return;
        // Checks the batch frame against the observation header first, including warm-up history,
        // before its identity fields are trusted.
        StrategyObservationHistoryContract.ValidateFrame(o, b.Frame);
        // Member is 1-based: 0 means no member selected yet and k refers to Dispatches[k-1], so
        // the valid range is 0 through Dispatches.Count. The frame must be the latest one, come
        // after the mandate's start frame, have proposals enabled, not be a context event, and
        // become available after activation but no later than this update.
        if (string.IsNullOrWhiteSpace(b.ObservationPath) || b.Frame.Decision?.Combined is not { } d
            || b.Id != BatchKey(o.SessionId, b.Frame.Index) || b.Frame.Index != p.LastFrameIndex || b.Frame.Index <= p.Mandate.AfterFrameIndex || !b.Frame.ProposalsEnabled || b.Frame.MarketEvent.IsContext
            || b.Frame.MarketEvent.AvailableAtUtc <= p.Mandate.ActivatedAtUtc || b.Frame.MarketEvent.AvailableAtUtc > p.UpdatedAtUtc
            || b.Member < 0 || b.Member > d.Dispatches.Count)
            throw new InvalidDataException("Combined paper batch identity, boundary or member differs.");
        // Checks that the phase fits the selected member. With two dispatches, Prepared at Member
        // 2 requires Dispatches[1] to be Eligible, and CombinedBatchCompleted requires Member 2.
        // The earlier range check keeps Member - 1 in bounds.
        if ((p.Outcome == StrategyPaperOutcome.AttemptClaimed && (p.IntentId is not null || p.Attempts == 0))
            || (p.Outcome == StrategyPaperOutcome.CombinedBatchStarted && (b.Member != 0 || p.IntentId is not null))
            || (p.Outcome == StrategyPaperOutcome.CombinedBatchCompleted && b.Member != d.Dispatches.Count)
            || (p.Outcome is StrategyPaperOutcome.AttemptClaimed or StrategyPaperOutcome.Prepared or StrategyPaperOutcome.Submitted or StrategyPaperOutcome.RefreshStarted or StrategyPaperOutcome.RefreshCompleted
                && (b.Member == 0 || d.Dispatches[b.Member - 1].Decision.Disposition != StrategyObservationDisposition.Eligible))
            || (p.Outcome == StrategyPaperOutcome.CombinedMemberSkipped
                && (b.Member == 0 || p.IntentId is not null || d.Dispatches[b.Member - 1].Decision.Disposition == StrategyObservationDisposition.Eligible)))
            throw new InvalidDataException("Combined paper phase disagrees with its selected member.");
    }

    /// <summary>
    /// Validates one transition; it assumes each snapshot was already checked with Validate.
    /// </summary>
    public static void ValidateProgress(StrategyPaperProgress before, StrategyPaperProgress after)
    {
        var old = before.CombinedBatch;
        var candidate = after.CombinedBatch;
        // Once stopping, the batch and frame position are frozen exactly as they were.
        if (after.State is StrategyPaperState.StopRequired or StrategyPaperState.Stopped)
        {
            if (!Same(old, candidate) || before.LastFrameIndex != after.LastFrameIndex) throw new InvalidDataException("A stopped batch cannot change its proof.");
            return;
        }
        // Outcomes from Activated through Completed, plus the two idle completions, count as having
        // no batch in flight.
        bool oldIdle = before.Outcome is >= StrategyPaperOutcome.Activated and <= StrategyPaperOutcome.Completed
            or StrategyPaperOutcome.IdleRefreshCompleted or StrategyPaperOutcome.CombinedBatchCompleted;
        if (after.Outcome == StrategyPaperOutcome.CombinedBatchStarted)
        {
            // A new batch needs an idle predecessor, must start at member 0, must advance the
            // frame index, and must become available strictly after any resume time.
            if (!oldIdle || candidate is not { Member: 0 } || after.LastFrameIndex <= before.LastFrameIndex
                || after.ResumeAfterUtc is { } resume && candidate.Frame.MarketEvent.AvailableAtUtc <= resume)
                throw new InvalidDataException("A combined batch must begin at a new admitted decision boundary.");
            return;
        }
        if (after.Outcome is StrategyPaperOutcome.Skipped or StrategyPaperOutcome.IdleRefreshStarted or StrategyPaperOutcome.IdleRefreshCompleted)
        {
            // Skipped and IdleRefreshStarted need an idle predecessor; IdleRefreshCompleted is
            // accepted only straight after IdleRefreshStarted. None of these may carry a batch.
            if (((!oldIdle || after.Outcome == StrategyPaperOutcome.IdleRefreshCompleted)
                && (before.Outcome != StrategyPaperOutcome.IdleRefreshStarted || after.Outcome != StrategyPaperOutcome.IdleRefreshCompleted)) || candidate is not null)
                throw new InvalidDataException("An idle refresh or skipped decision cannot abandon an in-flight batch.");
            return;
        }
        // Every later phase keeps the original batch; only Member may differ, so comparing old
        // with candidate's Member isolates all other fields.
        if (old is null || candidate is null || !Same(old with { Member = candidate.Member }, candidate) || after.LastFrameIndex != before.LastFrameIndex)
            throw new InvalidDataException("Combined paper progress changed its original frame or batch.");
        if (after.Outcome is StrategyPaperOutcome.AttemptClaimed or StrategyPaperOutcome.CombinedMemberSkipped)
        {
            // Advancing is allowed only from a fully reconciled point and by exactly one member.
            // For example, Member 1 after RefreshCompleted becomes Member 2 under AttemptClaimed
            // or CombinedMemberSkipped.
            if (before.Outcome is not (StrategyPaperOutcome.RefreshCompleted or StrategyPaperOutcome.CombinedBatchStarted or StrategyPaperOutcome.CombinedMemberSkipped)
                || candidate.Member != old.Member + 1)
                throw new InvalidDataException("Combined members must be dispatched once in their recorded order after reconciliation.");
            return;
        }
        if (candidate.Member != old.Member)
            throw new InvalidDataException("A dispatch phase changed its member.");
        // The fixed chain for one member: AttemptClaimed, Prepared, Submitted, RefreshStarted,
        // RefreshCompleted, then either the next member, CombinedBatchCompleted or Completed.
        bool ok = before.Outcome switch
        {
            StrategyPaperOutcome.AttemptClaimed => after.Outcome == StrategyPaperOutcome.Prepared,
            StrategyPaperOutcome.Prepared => after.Outcome == StrategyPaperOutcome.Submitted,
            StrategyPaperOutcome.Submitted => after.Outcome == StrategyPaperOutcome.RefreshStarted,
            StrategyPaperOutcome.RefreshStarted => after.Outcome == StrategyPaperOutcome.RefreshCompleted,
            StrategyPaperOutcome.RefreshCompleted => after.Outcome is StrategyPaperOutcome.CombinedBatchCompleted or StrategyPaperOutcome.Completed,
            StrategyPaperOutcome.CombinedMemberSkipped => after.Outcome == StrategyPaperOutcome.CombinedBatchCompleted,
            StrategyPaperOutcome.CombinedBatchCompleted => after.Outcome == StrategyPaperOutcome.Completed,
            _ => false
        };
        if (!ok) throw new InvalidDataException("Combined paper progress skipped a required phase.");
    }
    /// <summary>
    /// Checks an intent's strategy source on its own, without progress.
    /// </summary>
    public static void ValidateSource(OrderIntent intent)
    {
        var s = intent.StrategySource;
        // A non-null method match also guarantees s is non-null in the code below.
        if (s?.Method != "committed-combined-account-priority-v4")
        {
            if (s?.CombinedMember is not null) throw new InvalidDataException("Combined member identity requires its observation method.");
            return;
        }
        var m = s.CombinedMember;
        // Accepts only members 1 or 2 of Signal or AutoTrade strategy. Batch id and key are
        // recomputed from the session and frame index rather than trusted.
        if (m is null || m.Member is < 1 or > 2 || m.Strategy is not (BacktestStrategy.Signal or BacktestStrategy.AutoTrade)
            || string.IsNullOrWhiteSpace(s.PaperMandateId) || m.Label != intent.Plan.Draft.Strategy
            || m.BatchId != BatchKey(s.SessionId, s.FrameIndex) || s.Key != MemberKey(s.SessionId, s.FrameIndex, m.Member))
            throw new InvalidDataException("Invalid combined strategy order source.");
    }
    /// <summary>
    /// Binds a combined intent to the progress's current batch member; non-combined intents pass
    /// once their source is valid.
    /// </summary>
    public static void ValidateIntent(OrderIntent intent, StrategyPaperProgress progress)
    {
        ValidateSource(intent);
        if (intent.StrategySource?.CombinedMember is not { } m) return;
        var s = intent.StrategySource;
        var o = progress.Mandate.Observation;
        var b = progress.CombinedBatch;
        var d = b?.Frame.Decision?.Combined;
        // Recomputes the frame and configuration hashes and compares every recorded source field
        // with the batch, so an intent copied from another frame or mandate fails.
        if (b is null || d is null || m.Member != b.Member || m.BatchId != b.Id
            || m.Member > d.Dispatches.Count || s.PaperMandateId != progress.Mandate.Id || s.SessionId != o.SessionId
            || s.FrameIndex != b.Frame.Index || s.FrameSha256 != Hash(b.Frame) || s.ConfigurationSha256 != Hash(o.Configuration)
            || s.ObservationPath != b.ObservationPath || s.MarketRecordingPath != b.Frame.RecordingPath
            || s.MarketSequence != b.Frame.MarketEvent.Sequence || s.AvailableAtUtc != b.Frame.MarketEvent.AvailableAtUtc
            || s.ObservedAtUtc != b.Frame.Context?.NowUtc)
            throw new InvalidDataException("The combined intention does not belong to the claimed batch member.");
        // Safe indexing: ValidateSource ensured Member is at least 1, and the check above ensured
        // it is at most Dispatches.Count.
        var x = d.Dispatches[m.Member - 1];
        // The draft and risk policy must serialize identically to the member's recorded decision.
        // The minimum entry interval is the configured AutoTrade value for AutoTrade members and
        // zero for Signal members.
        if (x.Strategy != m.Strategy || x.StrategyLabel != m.Label
            || !Same(x.Decision.Draft, intent.Plan.Draft) || !Same(o.Configuration.Risk, intent.Policy)
            || intent.Plan.Connection != o.Configuration.Connection
            || s.ValidUntilUtc != intent.Plan.Draft.GoodTillUtc
            || s.MinimumEntryInterval != (m.Strategy == BacktestStrategy.AutoTrade ? o.Configuration.Signals.AutoTrade.MinimumEntryInterval : TimeSpan.Zero))
            throw new InvalidDataException("The combined intention differs from its original member draft or limits.");
    }
}
