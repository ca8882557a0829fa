/*
 * Holds at most one active paper mandate and turns committed observation decisions into paper
 * order intentions through the command service, journaling each progress step before the next one
 * starts. ActivateAsync checks the header, the broker connection, unresolved earlier intentions
 * and consent, then writes an Active record and enables dispatch. OnCommittedAsync handles each
 * later frame, and DispatchCombinedAsync handles combined batches. Two background loops poll every
 * 200 ms: one re-checks authority and the other takes due account snapshots. State such as
 * progress, enabled flag, stop token and stop revision is guarded by _sync, while _gate admits one
 * progress-writing operation at a time.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using System.Text.Json;

namespace TALRIVO.Application.Services;

/// <summary>
/// Explicitly authorized, observation-driven execution. Every accepted decision
/// is committed by the owned engine before this service interprets it.
/// Decisions stop on loss, expiry, replay, confirmation change, clock error,
/// exhausted attempts or observation shutdown. Prepared intentions are never
/// retried automatically.
/// </summary>
public sealed class StrategyPaperExecution : IAsyncDisposable
{
    /// <summary>
    /// Supplies the broker context, the consent object, and the prepare and send calls for
    /// intentions.
    /// </summary>
    private readonly OrderCommandService _commands;
    /// <summary>
    /// Durable journal that receives every progress change before the in-memory copy is updated.
    /// </summary>
    private readonly ITradingStore _journal;
    private readonly Func<bool> _observationReady;
    private readonly Func<string>? _observationBlockReason;
    private readonly TimeProvider _time;
    /// <summary>
    /// Optional snapshot owner; null means no refresh after submission and no periodic refresh.
    /// </summary>
    private readonly StrategyPaperSnapshotCoordinator? _snapshots;
    private readonly Task _monitor;
    private readonly Task _periodic;
    private readonly bool _periodicRefresh;
    /// <summary>
    /// Admits one of activation, dispatch, stop, monitor termination or periodic refresh at a time,
    /// so progress records are written in a single sequence.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Guards _progress, _enabled, _dispatchStop, _stopRevision, _activating and the disposal
    /// flags; it is only held briefly and never across an await.
    /// </summary>
    private readonly object _sync = new();
    /// <summary>
    /// Cancelled only during disposal; it ends both background loops and is linked into every
    /// dispatch and refresh.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Cancelled by RequestStop to abort in-flight dispatch; a successful activation replaces it so
    /// the new mandate starts with an uncancelled token.
    /// </summary>
    private CancellationTokenSource _dispatchStop = new();
    /// <summary>
    /// Last journaled progress, set by WriteAsync after a successful append or directly by
    /// TerminateCoreAsync when it cannot append.
    /// </summary>
    private StrategyPaperProgress? _progress;
    private PaperSessionConsent? _consent;
    private bool _enabled, _disposed, _activating;
    private bool _combinedJournalWriteUncertain;
    /// <summary>
    /// Incremented by every RequestStop; ActivateAsync compares it with the value captured before
    /// waiting, so a stop during activation prevents enabling.
    /// </summary>
    private long _stopRevision;
    private Task? _disposeTask;
    /// <summary>
    /// Once set, RequestStop returns early because both token sources have been disposed and
    /// cancelling them would throw.
    /// </summary>
    private bool _disposeCompleted;

    /// <summary>
    /// Both background loops start here, before any activation; the periodic loop is a completed
    /// task when periodic refresh is off.
    /// </summary>
    public StrategyPaperExecution(OrderCommandService commands, ITradingStore journal,
        Func<bool> observationReady, TimeProvider? time = null,
        StrategyPaperSnapshotCoordinator? snapshots = null, bool periodicRefresh = false,
        Func<string>? observationBlockReason = null)
    {
        // The periodic path dereferences _snapshots with the null-forgiving operator, so it cannot
        // run without a coordinator.
        if (periodicRefresh && snapshots is null)
            throw new ArgumentException("Periodic refresh requires an owned snapshot coordinator.");
        _commands = commands;
        _journal = journal;
        _observationReady = observationReady;
        _observationBlockReason = observationBlockReason;
        _time = time ?? TimeProvider.System;
        _snapshots = snapshots;
        _periodicRefresh = periodicRefresh;
        _monitor = Task.Run(MonitorAsync);
        _periodic = periodicRefresh ? Task.Run(PeriodicRefreshAsync) : Task.CompletedTask;
    }

    /// <summary>
    /// Returns a JSON deep copy, so callers never share or change the stored progress instance.
    /// </summary>
    public StrategyPaperProgress? Snapshot { get { lock (_sync) return _progress is null ? null : Copy(_progress); } }
    public bool Enabled { get { lock (_sync) return _enabled; } }

    public async Task ActivateAsync(StrategyObservationHeader header, long afterFrameIndex,
        string typedAccount, bool confirmedPaper, int maximumAttempts, TimeSpan duration,
        CancellationToken token = default)
    {
        // The copy fixes the mandate header; OnCommittedAsync later requires each committed header
        // to serialize identically to it.
        header = Copy(header);
        if (header.Configuration.Signals.Strategy == BacktestStrategy.CombinedIntraday &&
            (!_periodicRefresh || _snapshots is null))
            throw new InvalidOperationException(
                "Combined paper execution requires owned periodic snapshots.");
        StrategyObservationHistoryContract.ValidateHeader(header);
        // The engine is built only so its constructor rejects an invalid configuration and method;
        // the instance is discarded.
        _ = new StrategyObservationEngine(header.Configuration, header.Method, null); // validates
        if (header.Configuration.Signals.Strategy == BacktestStrategy.AutoTrade &&
            !StrategyObservationMethods.SelectsUsingAccount(header.Method))
            throw new ArgumentException("AutoTrade paper activation requires the account-selection observation method.");
        // The chosen prefix must cover the history already recorded: with 10 recorded events,
        // afterFrameIndex 9 is rejected and 10 is accepted; a missing history counts as 0.
        if (afterFrameIndex < (header.History?.EventCount ?? 0))
            throw new ArgumentException("Choose a completed observation prefix.");
        StrategyPaperAuthorityContract.ValidateActivation(maximumAttempts, duration);
        if (_periodicRefresh)
            StrategyPaperAuthorityContract.ValidatePeriodicSnapshots(
                header.Configuration.Risk.MaxAccountAge);
        // Captured before waiting on the gate so a stop requested while waiting still cancels this
        // activation.
        long revision;
        lock (_sync)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(StrategyPaperExecution));
            revision = _stopRevision;
        }
        await _gate.WaitAsync(token);
        lock (_sync)
        {
            // The gate is released by hand here and at the active-mandate check because the
            // try/finally that normally releases it has not been entered yet.
            if (_disposed)
            {
                _gate.Release();
                throw new ObjectDisposedException(nameof(StrategyPaperExecution));
            }
        }
        var cleanPrevious = Snapshot;
        // Only an Active mandate blocks; Stopped, Completed or StopRequired progress may be
        // replaced by a new mandate.
        if (cleanPrevious is { State: StrategyPaperState.Active })
        {
            _gate.Release();
            throw new InvalidOperationException(
                "Stop the current paper mandate before activating another.");
        }
        try
        {
            // While this is set, MonitorAsync skips its checks: the Active record is written
            // before _enabled becomes true, and RequireAuthority would otherwise stop it at once.
            lock (_sync) _activating = true;
            // Each activation starts with no pending journal uncertainty from an earlier combined
            // batch.
            _combinedJournalWriteUncertain = false;
            if (!_observationReady()) throw new InvalidOperationException(
                ObservationBlockReason("Enable proposals on a running, fully warmed observation first."));
            var context = _commands.GetContext();
            if (context.Session.State != BrokerConnectionState.Connected ||
                context.Session.ConnectedAtUtc is null ||
                BrokerConnectionIdentity.From(context.Session) != header.Configuration.Connection)
                throw new InvalidOperationException(
                    "Observation and current account connection differ.");
            // Refuses to proceed while an earlier mandate's intention on this account and
            // connection is still open.
            await RequireResolvedPaperIntentsAsync(header.Configuration, token);
            _snapshots?.Reset();
            _snapshots?.Bind(header.Configuration);
            // The command service records the operator's typed confirmation; the consent is then
            // read back, and a missing consent aborts activation.
            _commands.ConfirmStrategyPaperSession(header.Configuration.Account, typedAccount,
                confirmedPaper, duration);
            var consent = _commands.StrategyConsent ??
                throw new InvalidOperationException(
                    "Automatic paper confirmation is no longer current.");
            _consent = consent;
            var now = _time.GetUtcNow();
            // The effective expiry is derived by the authority contract from the current time, the
            // requested duration and the consent's own expiry.
            var expiry = StrategyPaperAuthorityContract.EffectiveExpiry(
                now, duration, consent.ExpiresAtUtc);
            // RefreshMode is null without snapshots, periodic when the loop is on, and otherwise
            // refresh-after-submission; RefreshInterval is set only in periodic mode.
            var mandate = new StrategyPaperMandate(Guid.NewGuid().ToString("N"), header,
                now, expiry, afterFrameIndex, maximumAttempts, consent)
            {
                RefreshMode = _snapshots is null
                    ? null
                    : _periodicRefresh
                        ? StrategyPaperRefreshMode.OwnedSnapshotsPeriodicV2
                        : StrategyPaperRefreshMode.OwnedSnapshotsAfterSubmissionV1,
                RefreshInterval = _periodicRefresh
                    ? StrategyPaperAuthorityContract.PeriodicRefreshInterval(
                        header.Configuration.Risk.MaxAccountAge)
                    : null
            };
            // Starts with zero attempts and LastFrameIndex equal to the prefix, so only frames
            // after it can be dispatched.
            var progress = new StrategyPaperProgress(mandate, StrategyPaperState.Active,
                StrategyPaperOutcome.Activated, 0, afterFrameIndex, null, now,
                "Automatic paper entries explicitly enabled for future committed decisions under a session-bounded authorization.");
            // The mandate id is new, so the periodic-mode transition check in WriteAsync has no
            // earlier record of this mandate to compare against.
            await WriteAsync(progress, token);
            lock (_sync)
            {
                _consent = consent;
                // Dispatch is enabled only if no stop arrived since the revision was captured and
                // disposal has not begun; the cancelled stop source is swapped for a fresh one.
                if (revision == _stopRevision && !_disposed)
                {
                    _dispatchStop.Dispose();
                    _dispatchStop = new();
                    _enabled = true;
                }
            }
            // When enabling was skipped, the Active record just journaled is closed as Stopped so
            // it does not remain Active.
            if (!Enabled)
                await TerminateCoreAsync(StrategyPaperState.Stopped,
                    "Activation was stopped before authority became active.");
        }
        catch (Exception)
        {
            // Any failure disarms consent first; a mandate that already reached Active is then
            // closed as StopRequired before the exception is rethrown.
            RequestStop();
            var terminal = Snapshot;
            if (terminal is { State: StrategyPaperState.Active })
                await TerminateCoreAsync(StrategyPaperState.StopRequired,
                    "Paper activation failed. No automatic dispatch is authorized.");
            throw;
        }
        finally
        {
            lock (_sync) _activating = false;
            _gate.Release();
        }
    }

    /// <summary>
    /// Synchronous and gate-free, so it can be called while a dispatch holds the gate; cancelling
    /// _dispatchStop is what makes that dispatch release it.
    /// </summary>
    public void RequestStop()
    {
        lock (_sync)
        {
            if (_disposeCompleted) return;
            _enabled = false; _stopRevision++; _dispatchStop.Cancel();
        }
        var consent = _consent;
        // Consent is disarmed only if the command service still holds this exact consent object,
        // leaving any newer consent in place.
        if (consent is not null && ReferenceEquals(_commands.StrategyConsent, consent))
            _commands.DisarmStrategyPaperSession(consent);
    }

    public async Task StopAsync(string reason = "Automatic paper entries stopped by the operator.")
    {
        // Stopping before waiting on the gate cancels any running dispatch, which otherwise could
        // hold the gate until it finishes.
        RequestStop();
        await _gate.WaitAsync();
        try
        {
            if (Snapshot is { State: StrategyPaperState.Active })
                await TerminateCoreAsync(StrategyPaperState.Stopped, reason);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Called for each committed frame; frames without a decision, or arriving while disabled,
    /// return without waiting on the gate.
    /// </summary>
    public async Task OnCommittedAsync(StrategyObservationHeader header,
        StrategyObservationFrame frame, string observationPath,
        CancellationToken token = default)
    {
        if (!Enabled || frame.Decision is null) return;
        await _gate.WaitAsync(token);
        try
        {
            StrategyPaperProgress progress;
            CancellationToken dispatch;
            lock (_sync)
            {
                // Rechecked under the lock after the gate wait, because a stop may have happened
                // while waiting.
                if (!_enabled) return;
                progress = _progress!;
                dispatch = _dispatchStop.Token;
            }
            if (progress is null) return;
            // Dispatch stops when the caller cancels, the operator stops, or the owner is
            // disposed.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(
                token, dispatch, _lifetime.Token);
            try
            {
                // A due periodic snapshot runs before the decision, which can advance
                // ResumeAfterUtc, so progress is re-read afterwards.
                await RefreshIfDueAsync(linked.Token);
                progress = Snapshot!;
                RequireAuthority(progress);
                // Headers are compared by their serialized JSON, so any difference in
                // configuration, method or history ends the mandate.
                if (JsonSerializer.Serialize(header) != JsonSerializer.Serialize(progress.Mandate.Observation))
                    throw new InvalidOperationException("The committed observation does not match the paper mandate.");
                // Frames in the activation prefix or available no later than activation are
                // ignored without a record; with AfterFrameIndex 10, frame 10 returns here and
                // frame 11 continues.
                if (frame.Index <= progress.Mandate.AfterFrameIndex
                    || frame.MarketEvent.AvailableAtUtc <= progress.Mandate.ActivatedAtUtc)
                    return;
                if (frame.MarketEvent.AvailableAtUtc > _time.GetUtcNow())
                    throw new InvalidOperationException("The paper decision is future-dated.");
                // Frame indices must strictly increase; a repeated or lower index ends the mandate
                // rather than being skipped.
                if (frame.Index <= progress.LastFrameIndex)
                    throw new InvalidOperationException("A paper decision was replayed or reordered.");
                if (!frame.ProposalsEnabled)
                    throw new InvalidOperationException("Observed proposals were disabled.");
                if (frame.Decision is null) return;
                // The new LastFrameIndex is stored only by whichever write follows on this path.
                progress = progress with
                {
                    LastFrameIndex = frame.Index,
                    IntentId = null,
                    CombinedBatch = null
                };
                // A decision available at or before the last snapshot capture is journaled as
                // Skipped, so nothing catches up on older decisions.
                if (progress.ResumeAfterUtc is { } resumeAfter &&
                    frame.MarketEvent.AvailableAtUtc <= resumeAfter)
                {
                    await WriteAsync(progress with
                    {
                        Outcome = StrategyPaperOutcome.Skipped,
                        UpdatedAtUtc = Now(progress),
                        Message = "This decision was available before the owned snapshots completed. It is recorded without catch-up execution."
                    }, linked.Token);
                    return;
                }

                // Combined strategies take the batch path, which handles eligibility per member
                // instead of for the whole decision.
                if (header.Configuration.Signals.Strategy == BacktestStrategy.CombinedIntraday)
                {
                    await DispatchCombinedAsync(progress, header, frame, observationPath,
                        linked.Token);
                    return;
                }

                if (frame.Decision.Disposition != StrategyObservationDisposition.Eligible)
                {
                    await WriteAsync(progress with
                    {
                        Outcome = StrategyPaperOutcome.Skipped,
                        UpdatedAtUtc = Now(progress),
                        Message = "Recorded decision is not eligible: " + string.Join(" ", frame.Decision.Reasons)
                    }, linked.Token);
                    return;
                }
                // Reaching the limit here throws, and the generic handler below closes the
                // mandate.
                if (progress.Attempts >= progress.Mandate.MaximumAttempts)
                    throw new InvalidOperationException("The mandate attempt limit has been reached.");

                // The durable transition below happens before preparation or
                // transmission. A crash afterwards therefore cannot retry.
                progress = progress with
                {
                    Attempts = progress.Attempts + 1,
                    Outcome = StrategyPaperOutcome.AttemptClaimed,
                    UpdatedAtUtc = Now(progress),
                    Message = "Attempt recorded before preparation or transmission."
                };
                await WriteAsync(progress, linked.Token);
                RequireAuthority(progress);
                // The mandate id is passed to preparation; RequireResolvedPaperIntentsAsync looks
                // for open intentions that carry a paper mandate id.
                var intent = await _commands.PrepareObservedAsync(header, frame, observationPath,
                    linked.Token, progress.Mandate.Id);
                progress = progress with
                {
                    IntentId = intent.Id,
                    Outcome = StrategyPaperOutcome.Prepared,
                    UpdatedAtUtc = Now(progress),
                    Message = "Exact observed bracket prepared; no transport call yet."
                };
                await WriteAsync(progress, linked.Token);
                RequireAuthority(progress);
                // The authority check is handed to the send call as a callback, together with the
                // linked cancellation token.
                await _commands.SendObservedPaperAsync(intent.Id, () => RequireAuthority(progress), linked.Token);
                progress = progress with
                {
                    Outcome = StrategyPaperOutcome.Submitted,
                    UpdatedAtUtc = Now(progress),
                    Message = "Transport returned. Broker acceptance and protection still require reconciliation."
                };
                // Written without cancellation so that once transport has returned, a stop cannot
                // prevent recording the submission.
                await WriteAsync(progress, CancellationToken.None);
                // With snapshots present, each submission is followed by a reconciling refresh
                // before any further decision can be dispatched.
                if (_snapshots is not null)
                {
                    RequireAuthority(progress);
                    progress = progress with
                    {
                        Outcome = StrategyPaperOutcome.RefreshStarted,
                        Refresh = null,
                        IdleRefresh = null,
                        UpdatedAtUtc = Now(progress),
                        Message = "Entries paused while this mandate refreshes and reconciles its account/order snapshots."
                    };
                    await WriteAsync(progress, linked.Token);
                    RequireAuthority(progress);
                    var refresh = await _snapshots.RefreshAsync(header.Configuration,
                        intent.Id, linked.Token);
                    RequireAuthority(progress);
                    progress = progress with
                    {
                        Outcome = StrategyPaperOutcome.RefreshCompleted,
                        Refresh = refresh,
                        ResumeAfterUtc = refresh.Context.NowUtc,
                        UpdatedAtUtc = Now(progress),
                        Message = "Owned account/order snapshots completed and the submitted bracket was reconciled. Only decisions becoming available after this capture can create another entry."
                    };
                    await WriteAsync(progress, linked.Token);
                    RequireAuthority(progress);
                }
                // Consuming the final attempt completes the mandate right after the submission is
                // recorded.
                if (progress.Attempts >= progress.Mandate.MaximumAttempts)
                    await TerminateCoreAsync(StrategyPaperState.Completed,
                        "The maximum number of paper attempts was consumed.");
            }
            catch (OperationCanceledException) when (linked.IsCancellationRequested)
            {
                await TerminateCoreAsync(StrategyPaperState.Stopped,
                    "Automatic dispatch stopped. Inspect any prepared or claimed intention before further action.",
                    Snapshot?.IntentId ?? progress.IntentId);
            }
            catch (Exception ex)
            {
                await TerminateCoreAsync(FailureState(ex, linked.Token),
                    "Automatic paper stopped: " + ex.Message +
                    " Inspect the intention and broker outcome; no retry is scheduled.",
                    Snapshot?.IntentId ?? progress.IntentId);
            }
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Processes a combined decision's members in list order, each with its own attempt,
    /// preparation, submission and owned refresh.
    /// </summary>
    private async Task DispatchCombinedAsync(StrategyPaperProgress p,
        StrategyObservationHeader header, StrategyObservationFrame frame, string path,
        CancellationToken token)
    {
        // Works on a copy of the frame, which must pass history validation against the mandate
        // header before anything is recorded.
        frame = Copy(frame);
        StrategyObservationHistoryContract.ValidateFrame(header, frame);
        var batch = frame.Decision!.Combined!;
        p = p with
        {
            CombinedBatch = new CombinedPaperBatchEvidence(
                CombinedPaperContract.BatchKey(header.SessionId, frame.Index), path, frame, 0),
            Outcome = StrategyPaperOutcome.CombinedBatchStarted,
            UpdatedAtUtc = Now(p),
            Message = "Combined batch recorded with both original decisions and explicit priority."
        };
        await WriteAsync(p, token);
        try
        {
            for (var index = 0; index < batch.Dispatches.Count; index++)
            {
                RequireAuthority(p);
                var member = batch.Dispatches[index];
                // The limit is checked before each member, including ineligible ones, and ends the
                // batch without touching the remaining members.
                if (p.Attempts >= p.Mandate.MaximumAttempts)
                {
                    await TerminateCoreAsync(StrategyPaperState.Completed,
                        "The member attempt limit was consumed. Remaining original batch members were not transmitted.");
                    return;
                }
                // Members are numbered from 1 in the evidence, and each member starts without an
                // intention id.
                p = p with { CombinedBatch = p.CombinedBatch with { Member = index + 1 }, IntentId = null };
                if (member.Decision.Disposition != StrategyObservationDisposition.Eligible)
                {
                    p = p with
                    {
                        Outcome = StrategyPaperOutcome.CombinedMemberSkipped,
                        UpdatedAtUtc = Now(p),
                        Message = member.StrategyLabel + ": recorded member is not eligible. " + string.Join(" ", member.Decision.Reasons)
                    };
                    await WriteAsync(p, token);
                    continue;
                }
                p = p with
                {
                    Attempts = p.Attempts + 1,
                    Outcome = StrategyPaperOutcome.AttemptClaimed,
                    UpdatedAtUtc = Now(p),
                    Message = member.StrategyLabel + ": member attempt recorded before preparation or transmission."
                };
                await WriteAsync(p, token);
                RequireAuthority(p);
                // The 1-based member number is passed to preparation, matching the member field
                // already in the evidence.
                var intent = await _commands.PrepareCombinedObservedAsync(header, frame, path, index + 1, p.Mandate.Id, token);
                p = p with
                {
                    IntentId = intent.Id,
                    Outcome = StrategyPaperOutcome.Prepared,
                    UpdatedAtUtc = Now(p),
                    Message = member.StrategyLabel + ": original batch member prepared against current account risk."
                };
                // The prepared intention is checked against the batch evidence before the Prepared
                // step is journaled.
                CombinedPaperContract.ValidateIntent(intent, p);
                await WriteAsync(p, token);
                RequireAuthority(p);
                await _commands.SendObservedPaperAsync(intent.Id, () => RequireAuthority(p), token);
                p = p with
                {
                    Outcome = StrategyPaperOutcome.Submitted,
                    UpdatedAtUtc = Now(p),
                    Message = member.StrategyLabel + ": transport returned; waiting for owned account reconciliation."
                };
                await WriteAsync(p, CancellationToken.None);
                RequireAuthority(p);
                p = p with
                {
                    Outcome = StrategyPaperOutcome.RefreshStarted,
                    Refresh = null,
                    IdleRefresh = null,
                    UpdatedAtUtc = Now(p),
                    Message = "Batch paused for owned portfolio/order snapshots and reconciliation before any later member."
                };
                await WriteAsync(p, token);
                RequireAuthority(p);
                // Activation requires owned snapshots for combined strategies, so the coordinator
                // is present; every submitted member is reconciled before the next one.
                var refresh = await _snapshots!.RefreshAsync(header.Configuration, intent.Id, token);
                RequireAuthority(p);
                p = p with
                {
                    Outcome = StrategyPaperOutcome.RefreshCompleted,
                    Refresh = refresh,
                    ResumeAfterUtc = refresh.Context.NowUtc,
                    UpdatedAtUtc = Now(p),
                    Message = member.StrategyLabel + ": reconciled. A remaining member of this already claimed batch retains its original deadline and requires current risk approval."
                };
                await WriteAsync(p, token);
                RequireAuthority(p);
            }
            p = p with
            {
                Outcome = StrategyPaperOutcome.CombinedBatchCompleted,
                UpdatedAtUtc = Now(p),
                Message = "All recorded batch members were considered in priority order. Future batches require decisions after the latest owned snapshot."
            };
            await WriteAsync(p, token);
            // The attempt limit is checked again after the batch record, so the last member's
            // attempt can complete the mandate.
            if (p.Attempts >= p.Mandate.MaximumAttempts)
                await TerminateCoreAsync(StrategyPaperState.Completed,
                    "The maximum number of member attempts was consumed.");
        }
        catch (Exception ex)
        {
            await TerminateCoreAsync(FailureState(ex, token),
                "Combined paper batch stopped: " + ex.Message +
                " Remaining members are not retried. Inspect recorded intentions and broker outcomes.", p.IntentId);
            throw;
        }
    }

    /// <summary>
    /// Checks, in order, that dispatch is enabled, the observation is ready, the clock has not gone
    /// backwards, the mandate has not expired and the consent is unchanged; each failure throws.
    /// </summary>
    private void RequireAuthority(StrategyPaperProgress p)
    {
        if (!Enabled || !_observationReady())
            throw new InvalidOperationException(
                ObservationBlockReason("The observation no longer authorizes automatic paper entries."));
        // Compares the clock with the last recorded update, so any backward step since the
        // previous write stops the mandate.
        if (_time.GetUtcNow() < p.UpdatedAtUtc)
            throw new InvalidOperationException(
                "The clock moved backwards during this mandate. Start a new observation after checking the workstation clock.");
        if (_time.GetUtcNow() >= p.Mandate.ExpiresAtUtc)
            throw new InvalidOperationException("Paper mandate expired.");
        // Consent must be the very object the command service holds and must also compare equal to
        // the one stored in the mandate.
        if (!ReferenceEquals(_commands.StrategyConsent, _consent) || _consent != p.Mandate.Confirmation)
            throw new InvalidOperationException(
                "Automatic paper confirmation expired, changed or was stopped.");
    }

    private async Task RequireResolvedPaperIntentsAsync(
        StrategyObservationConfiguration configuration, CancellationToken token)
    {
        // Picks the oldest intention that has a paper mandate id, matches this account and
        // connection, and is still Prepared, TransmissionClaimed or Uncertain.
        var unresolved = (await _commands.Store.ListAsync(token))
            .Where(intent => intent.StrategySource?.PaperMandateId != null &&
                intent.Plan.Draft.Account == configuration.Account &&
                intent.Plan.Connection == configuration.Connection &&
                intent.State is OrderIntentState.Prepared or OrderIntentState.TransmissionClaimed or
                    OrderIntentState.Uncertain)
            .OrderBy(intent => intent.CreatedAtUtc)
            .FirstOrDefault();
        if (unresolved is not null)
            throw new InvalidOperationException(
                $"Automatic paper activation is blocked by unresolved intention {unresolved.Id} ({unresolved.State}). Reconcile, discard before send, or otherwise resolve it in Orders & executions before authorizing a new session.");
    }

    /// <summary>
    /// Timestamps never decrease: if the last update was 10:00:05 and the clock reads 10:00:03,
    /// this returns 10:00:05.
    /// </summary>
    private DateTimeOffset Now(StrategyPaperProgress p)
    {
        var now = _time.GetUtcNow();
        return now < p.UpdatedAtUtc ? p.UpdatedAtUtc : now;
    }

    /// <summary>
    /// Uses the callback's reason when it gives non-blank text; if the callback throws, its message
    /// is appended to the fallback.
    /// </summary>
    private string ObservationBlockReason(string fallback)
    {
        try
        {
            var value = _observationBlockReason?.Invoke();
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }
        catch (Exception ex) { return fallback + " Diagnostic unavailable: " + ex.Message; }
    }

    /// <summary>
    /// Appends the progress to the journal first and updates the in-memory copy only after the
    /// append succeeds, so a failed write leaves the previous progress current.
    /// </summary>
    private async Task WriteAsync(StrategyPaperProgress progress, CancellationToken token)
    {
        // In periodic mode each step of the same mandate must be a valid transition from the
        // previous progress, as judged by the progress contract.
        if (progress.Mandate.RefreshMode == StrategyPaperRefreshMode.OwnedSnapshotsPeriodicV2)
        {
            var previous = Snapshot;
            if (previous is not null && previous.Mandate.Id == progress.Mandate.Id)
                StrategyPaperContract.ValidateProgress(previous, progress);
        }
        var config = progress.Mandate.Observation.Configuration;
        try
        {
            await _journal.AppendAsync(new TradingEvent
            {
                Kind = TradingEventKind.StrategyPaperChanged,
                Account = config.Account,
                Connection = config.Connection.Key,
                Generation = "strategy-paper:" + progress.Mandate.Id,
                ReceivedAtUtc = progress.UpdatedAtUtc,
                StrategyPaper = progress,
                Message = progress.Message
            }, token);
        }
        catch
        {
            // Workstation prefix discovery can legitimately contain older
            // independent batch summaries. Do not write a competing terminal state.
            if (config.Signals.Strategy == BacktestStrategy.CombinedIntraday)
                _combinedJournalWriteUncertain = true;
            throw;
        }
        // Reached only after a successful append, which keeps memory behind or equal to the
        // journal, never ahead.
        lock (_sync) _progress = progress;
    }

    /// <summary>
    /// Stops dispatch and closes an Active mandate once; later calls find no Active progress and
    /// return.
    /// </summary>
    private async Task TerminateCoreAsync(StrategyPaperState state, string reason,
        string? intentId = null)
    {
        RequestStop();
        var p = Snapshot;
        if (p is not { State: StrategyPaperState.Active }) return;
        var terminal = p with
        {
            State = state,
            IntentId = intentId ?? p.IntentId,
            Outcome = state switch
            {
                StrategyPaperState.Completed => StrategyPaperOutcome.Completed,
                StrategyPaperState.Stopped => StrategyPaperOutcome.Stopped,
                _ => StrategyPaperOutcome.Stopped
            },
            UpdatedAtUtc = Now(p),
            Message = reason
        };
        // After an uncertain combined write, the terminal state is kept in memory as StopRequired
        // and nothing is appended to the journal.
        if (_combinedJournalWriteUncertain)
        {
            lock (_sync)
                _progress = terminal with
                {
                    State = StrategyPaperState.StopRequired,
                    Outcome = StrategyPaperOutcome.Stopped,
                    Message = reason +
                        " Journal completion is uncertain; no terminal event was appended from an older batch state. Inspect the durable prefix before starting a new mandate."
                };
            return;
        }

        try
        {
            // Uses no cancellation token so the terminal record is attempted even while the stop
            // or lifetime token is cancelled.
            await WriteAsync(terminal, CancellationToken.None);
        }
        catch (Exception failure)
        {
            // A failed terminal write still closes the mandate in memory as StopRequired, with the
            // failure text added to the reason.
            lock (_sync)
                _progress = terminal with
                {
                    State = StrategyPaperState.StopRequired,
                    Outcome = StrategyPaperOutcome.Stopped,
                    Message = reason + " Terminal journal write failed: " +
                        failure.Message
                };
        }
    }

    /// <summary>
    /// Every 200 ms, re-checks authority for an Active mandate without holding the gate, so expiry,
    /// lost consent or clock errors end a mandate even with no new decisions.
    /// </summary>
    private async Task MonitorAsync()
    {
        try
        {
            while (true)
            {
                await Task.Delay(200, _lifetime.Token);
                var p = Snapshot;
                lock (_sync) if (_activating) continue;
                if (p is not { State: StrategyPaperState.Active }) continue;
                try { RequireAuthority(p); }
                catch (Exception ex)
                {
                    // Dispatch is cut at once, before the gate wait, and only if the same mandate
                    // is still enabled.
                    lock (_sync) if (_enabled && _progress?.Mandate.Id == p.Mandate.Id) RequestStop();
                    await _gate.WaitAsync(_lifetime.Token);
                    // After getting the gate, the mandate is closed only if it is still the one
                    // that failed the check, not a newer activation.
                    try { if (Snapshot?.Mandate.Id == p.Mandate.Id) await TerminateCoreAsync(StrategyPaperState.Stopped, ex.Message); }
                    finally { _gate.Release(); }
                }
            }
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
    }

    /// <summary>
    /// Every 200 ms, runs a due periodic snapshot; when a dispatch holds the gate, OnCommittedAsync
    /// performs the refresh itself at its start.
    /// </summary>
    private async Task PeriodicRefreshAsync()
    {
        try
        {
            while (true)
            {
                await Task.Delay(200, _lifetime.Token);
                // A zero timeout takes the gate only if it is free, so this loop never queues
                // behind dispatch or activation.
                if (!PeriodicRefreshDue() || !await _gate.WaitAsync(0, _lifetime.Token))
                    continue;
                try
                {
                    var p = Snapshot;
                    if (!Enabled || p is not { State: StrategyPaperState.Active } ||
                        p.Mandate is not { RefreshInterval: { } refreshEvery }) continue;
                    // Due time is the last capture, or activation if none, plus the interval:
                    // activated at 10:00 with 5 minutes gives 10:05; a capture at 10:05:02 moves
                    // it to 10:10:02.
                    var due = (p.ResumeAfterUtc ?? p.Mandate.ActivatedAtUtc) + refreshEvery;
                    if (_time.GetUtcNow() < due) continue;
                    CancellationToken dispatch;
                    lock (_sync) dispatch = _dispatchStop.Token;
                    using var linked = CancellationTokenSource.CreateLinkedTokenSource(
                        dispatch, _lifetime.Token);
                    try { await RefreshIfDueAsync(linked.Token); }
                    catch (Exception ex)
                    {
                        // A failed periodic snapshot ends the mandate; this path passes no
                        // intention id.
                        await TerminateCoreAsync(FailureState(ex, linked.Token),
                            "Periodic account snapshot stopped: " + ex.Message +
                            " No retry or catch-up entry is scheduled.");
                    }
                }
                finally { _gate.Release(); }
            }
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
    }

    /// <summary>
    /// A timeout, or any failure while the token is not cancelled, needs operator attention
    /// (StopRequired); failures after cancellation count as Stopped.
    /// </summary>
    private static StrategyPaperState FailureState(Exception exception, CancellationToken token) =>
        exception is TimeoutException || !token.IsCancellationRequested
            ? StrategyPaperState.StopRequired
            : StrategyPaperState.Stopped;

    /// <summary>
    /// Cheap due check under the lock; a mandate without a RefreshInterval is never due.
    /// </summary>
    private bool PeriodicRefreshDue()
    {
        lock (_sync)
        {
            return _enabled && _progress is { State: StrategyPaperState.Active } p &&
                p.Mandate is { RefreshInterval: { } refreshEvery } &&
                _time.GetUtcNow() >= (p.ResumeAfterUtc ?? p.Mandate.ActivatedAtUtc) + refreshEvery;
        }
    }

    /// <summary>
    /// Repeats the due check on a fresh snapshot, then journals a started and a completed idle
    /// refresh around the coordinator call; exceptions go to the caller.
    /// </summary>
    private async Task RefreshIfDueAsync(CancellationToken token)
    {
        if (!PeriodicRefreshDue()) return;
        var p = Snapshot;
        if (p is not { State: StrategyPaperState.Active } ||
            p.Mandate is not { RefreshInterval: { } refreshEvery } ||
            _time.GetUtcNow() < (p.ResumeAfterUtc ?? p.Mandate.ActivatedAtUtc) + refreshEvery)
            return;
        RequireAuthority(p);
        // The idle refresh clears intention, refresh and batch evidence, so the record describes
        // only this snapshot.
        p = p with
        {
            Outcome = StrategyPaperOutcome.IdleRefreshStarted,
            IntentId = null,
            Refresh = null,
            IdleRefresh = null,
            CombinedBatch = null,
            UpdatedAtUtc = Now(p),
            Message = "Entries paused for this mandate's periodic account/order snapshot. No order is submitted by this refresh."
        };
        await WriteAsync(p, token);
        RequireAuthority(p);
        var refresh = await _snapshots!.RefreshIdleAsync(p.Mandate.Observation.Configuration, token);
        RequireAuthority(p);
        p = p with
        {
            Outcome = StrategyPaperOutcome.IdleRefreshCompleted,
            IdleRefresh = refresh,
            ResumeAfterUtc = refresh.Context.NowUtc,
            UpdatedAtUtc = Now(p),
            Message = "Periodic account/order snapshot recorded. Entries require a new decision available strictly after this capture and current risk approval."
        };
        await WriteAsync(p, token);
        RequireAuthority(p);
    }

    /// <summary>
    /// Deep copy by JSON round trip; only state that serializes survives the copy.
    /// </summary>
    private static T Copy<T>(T value) =>
        JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value))!;

    /// <summary>
    /// Idempotent: the first call starts the core disposal and every call returns that same task;
    /// _disposed makes new activations fail.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        lock (_sync)
        {
            _disposed = true;
            return new(_disposeTask ??= DisposeCoreAsync());
        }
    }

    /// <summary>
    /// Order matters: stop the mandate under the gate, cancel the lifetime, wait for both loops to
    /// end, and only then dispose the token sources under the lock.
    /// </summary>
    private async Task DisposeCoreAsync()
    {
        await StopAsync("Observation owner closed; automatic paper authority ended.");
        await _lifetime.CancelAsync();
        await Task.WhenAll(_monitor, _periodic);
        lock (_sync)
        {
            // Set in the same lock as the disposals, so RequestStop either cancels live sources or
            // returns without touching disposed ones.
            _disposeCompleted = true;
            _dispatchStop.Dispose(); _lifetime.Dispose();
        }
    }
}
