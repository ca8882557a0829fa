/*
 * Runs a live strategy observation for one broker account and manages its SQLite recordings.
 * Starting an observation subscribes to primed market history, opens a journal and runs a session
 * in the background. Proposal and automatic paper authority depend on the account's bound
 * connection and on complete snapshots, and are revoked when these fail. Long operations go
 * through Work, which admits one at a time through a semaphore, marks the controller busy and
 * exposes a token that can be cancelled; StopAsync and disposal take the same semaphore after
 * cancelling. One lock guards all mutable fields, and each property reads them under it. Exports
 * use only the report and prefix from the last successful verification.
 */
using System.IO;
using System.Threading;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.Updater;

namespace TALRIVO.Desktop;

/// <summary>
/// The optional commands and snapshots decide which features exist: without commands there is no
/// preparation or paper execution, and without the snapshot coordinator combined-strategy paper is
/// unsupported.
/// </summary>
public sealed class StrategyObservationController(string directory,
    IPrimedCommittedMarketSource source,
    Func<OrderRiskContext> capture,
    Func<string, CancellationToken, Task> refreshAccount,
    OrderCommandService? commands = null,
    StrategyPaperSnapshotCoordinator? snapshots = null) : IAsyncDisposable
{
    /// <summary>
    /// Admits one Work operation at a time; StopAsync and DisposeCoreAsync also take it, so they
    /// wait for an in-flight operation to end after cancelling it.
    /// </summary>
    readonly SemaphoreSlim _operation = new(1, 1);
    /// <summary>
    /// Guards every mutable field below; since C# forbids awaiting inside a lock, each async method
    /// copies what it needs under the lock and awaits afterwards.
    /// </summary>
    readonly object _sync = new();
    /// <summary>
    /// _work is the linked source of the Work call in progress, cancelled by CancelWork, StopAsync
    /// and disposal; _observation cancels the background session run.
    /// </summary>
    CancellationTokenSource? _work, _observation;
    StrategyObservationSession? _session;
    StrategyPaperExecution? _paper;
    SqliteStrategyObservationJournal? _journal;
    /// <summary>
    /// _running is the background session task; _disposeTask holds the single shared disposal, so
    /// repeated DisposeAsync calls await the same work.
    /// </summary>
    Task? _running, _disposeTask;
    /// <summary>
    /// _recoveryRequired is set when CheckAccountBinding revokes proposals and cleared when
    /// proposals are enabled again or the session is released.
    /// </summary>
    bool _busy, _disposed, _proposalsWereEnabled, _recoveryRequired;
    string _status = "Choose a connected account and a recorded UTC start day.";
    string _path = "";
    StrategyObservationReport? _report;
    StrategyObservationPrefix? _prefix;
    public bool Busy { get { lock (_sync) return _busy; } }
    public string Status { get { lock (_sync) return _status; } }
    public string RecordingPath { get { lock (_sync) return _path; } }
    public StrategyObservationSnapshot? Snapshot { get { lock (_sync) return _session?.Snapshot; } }

    public AutoTradeLegacySignalProjection.DashboardObservation? DashboardObservation
    { get { lock (_sync) return AutoTradeLegacySignalProjection.Project(_journal?.Header.Configuration, _session?.Snapshot); } }
    public AutoTradeLegacySignalProjection.DashboardCapacity? DashboardCapacity
    { get { lock (_sync) return AutoTradeLegacySignalProjection.ProjectCapacity(_journal?.Header.Configuration, _session?.Snapshot); } }
    public StrategyObservationReport? Report { get { lock (_sync) return _report; } }
    public StrategyObservationPrefix? ReportPrefix { get { lock (_sync) return _prefix; } }
    public StrategyObservationConfiguration? Configuration { get { lock (_sync) return _journal?.Header.Configuration; } }
    public OrderRiskContext CaptureAccount() => capture();
    /// <summary>
    /// Also true with commands and no loaded configuration, because a null configuration does not
    /// compare equal to Combined; only a loaded Combined configuration disables manual preparation.
    /// </summary>
    public bool SupportsPreparation => commands is not null && !(Configuration?.Signals.Strategy == BacktestStrategy.Combined);
    /// <summary>
    /// Combined strategies need the owned snapshot coordinator for paper; other strategies, or no
    /// loaded configuration, need only paper support in the command service.
    /// </summary>
    public bool SupportsAutomaticPaper => (commands?.SupportsStrategyPaper ?? false)
        && ((Configuration?.Signals.Strategy != BacktestStrategy.Combined) || snapshots is not null);
    public bool SupportsOwnedPaperSnapshots => snapshots is not null;
    public bool RefreshingPaperSnapshots => snapshots?.IsRefreshing ?? false;
    public bool OwnedPaperCapturePaused
    {
        get
        {
            var config = Configuration;
            // Paused only while all of these hold: a loaded configuration, enabled paper, a
            // refresh in progress and the coordinator still retaining authority for this
            // configuration.
            return config is not null && AutomaticPaperEnabled && (snapshots?.IsRefreshing ?? false)
                && snapshots.RetainsAuthority(config);
        }
    }

    public StrategyPaperProgress? PaperSnapshot { get { lock (_sync) return _paper?.Snapshot; } }
    public bool AutomaticPaperEnabled { get { lock (_sync) return _paper?.Enabled ?? false; } }
    public bool ProposalsWereEnabled { get { lock (_sync) return _proposalsWereEnabled; } }
    public bool RecoveryRequired { get { lock (_sync) return _recoveryRequired; } }
    /// <summary>
    /// Returns null when no observation has been started, since there is no configuration to
    /// project against.
    /// </summary>
    public StrategyObservationInterruptionView? ProjectInterruption(OrderRiskContext context)
    {
        StrategyObservationConfiguration? configuration;
        lock (_sync) configuration = _journal?.Header.Configuration;
        return configuration is { } c ? StrategyObservationInterruptionProjection.Project(context, c) : null;
    }

    public Task ActivatePaperAsync(string typedAccount, bool confirmed, int attempts, TimeSpan duration,
        CancellationToken token = default)
    {
        // State checks and copies happen under the lock, then ActivateAsync runs outside it with
        // the copied header and execution, and the current committed event count as its minimum.
        return Work(async cancellation =>
        {
            StrategyObservationHeader header; long minimum; StrategyPaperExecution execution;
            lock (_sync)
            {
                if (_paper is null || _journal is null
                    || _session?.Snapshot is not { State: StrategyObservationState.Running, ProposalsEnabled: true, WarmupComplete: true } current)
                    throw new InvalidOperationException("Start and enable the warmed observation before automatic paper activation.");
                header = _journal.Header; minimum = current.EventsCommitted; execution = _paper;
            }
            await execution.ActivateAsync(header, minimum, typedAccount, confirmed, attempts, duration, cancellation);
            SetStatus("Paper activation recorded. Current authority, limits and progress are shown in Automatic paper.");
        }, token);
    }

    /// <summary>
    /// Not routed through Work, so stopping paper entries is never queued behind a long operation;
    /// it does nothing before a paper execution exists.
    /// </summary>
    public Task StopPaperAsync() => _paper?.StopAsync("Automatic paper entries stopped by the operator.") ?? Task.CompletedTask;
    public async Task<OrderIntent> PrepareLatestAsync(long expectedFrameIndex, CancellationToken token = default)
    {
        OrderIntent? prepared = null;
        await Work(async cancellation =>
        {
            StrategyObservationHeader header; StrategyObservationFrame frame; string path;
            lock (_sync)
            {
                // Manual preparation is refused while automatic entries are active, so the two
                // never act on the same observation at once.
                if (_paper?.Enabled ?? false) throw new InvalidOperationException(
                    "Stop automatic paper entries before manually preparing a proposal.");
                // Requires the background task to still be incomplete as well as the snapshot
                // state, so a stopped or saved recording cannot prepare entries.
                if (commands is null || _running is not { IsCompleted: false } || _journal is null
                    || _session?.Snapshot is not { State: StrategyObservationState.Running,
                        ProposalsEnabled: true, WarmupComplete: true })
                    throw new InvalidOperationException(
                        "Preparation requires an active observation with proposals enabled; saved or stopped recordings cannot prepare entries.");
                frame = _session.LastCommittedDecision ?? throw new InvalidOperationException("No committed decision is available.");
                // Rejects a stale request: if the operator saw frame 41 but decision 42 has since
                // committed, preparation fails so 42 is reviewed first.
                if (frame.Index != expectedFrameIndex) throw new InvalidOperationException("A newer decision arrived. Review it before preparing.");
                header = _journal.Header; path = _path;
            }
            prepared = await commands.PrepareObservedAsync(header, frame, path, cancellation);
            SetStatus($"Prepared {prepared.Id}. Review the exact bracket in the order desk. Nothing was transmitted.");
        }, token);
        // Work rethrows every failure, so reaching here means the action completed and assigned
        // prepared.
        return prepared!;
    }

    public void ValidateExportDestination(string destination)
    {
        // Runs under the lock so the protected path set reflects one consistent state.
        lock (_sync) AtomicFileExport.ValidateDestination(destination, ProtectedExportSources());
    }

    /// <summary>
    /// Collects the recording files the controller currently refers to: the live recording, the
    /// verified prefix, and the history part recordings of the live journal and of the verified
    /// report. Blank entries are dropped and duplicates removed case-insensitively, so A.sqlite and
    /// a.sqlite count once. Every caller holds _sync.
    /// </summary>
    string[] ProtectedExportSources() =>
        new[] { _path, _prefix?.Path ?? "" }
            .Concat(_journal?.Header.History?.Parts.Select(p => p.RecordingPath) ?? Array.Empty<string>())
            .Concat(_report?.Header.History?.Parts.Select(p => p.RecordingPath) ?? Array.Empty<string>())
            .Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    public bool Running { get { lock (_sync) return _running is { IsCompleted: false }; } }
    public Task StartAsync(StrategyObservationConfiguration configuration, DateOnly fromDate,
        CancellationToken token = default)
    {
        return Work(async cancellation =>
        {
            // Checked before ReleaseSessionAsync, which would otherwise cancel and tear down a
            // live observation.
            lock (_sync) { if (_running is { IsCompleted: false }) throw new InvalidOperationException("End the current observation before starting another."); }
            await ReleaseSessionAsync();
            lock (_sync)
            {
                // The paper execution is created once and reused across sessions; it receives this
                // controller's readiness callbacks so it can recheck authority itself.
                if (_paper is null && commands?.SupportsStrategyPaper == true)
                    _paper = commands.CreateStrategyPaperExecution(AutomaticObservationReady, snapshots, snapshots is not null,
                        AutomaticObservationBlockReason);
            }
            SetStatus("Loading the selected account and order snapshot…");
            await refreshAccount(configuration.Account, cancellation);
            // Gives the refreshed account up to 20 seconds, polling every 100 ms, to produce a
            // complete snapshot from the same connection; a connection change aborts at once
            // instead of waiting out the deadline.
            var timeout = DateTimeOffset.UtcNow.AddSeconds(20);
            OrderRiskContext context;
            while (true)
            {
                cancellation.ThrowIfCancellationRequested();
                context = capture();
                if (!IdentityMatches(context, configuration))
                    throw new InvalidOperationException(
                        "The selected account connection changed while loading. Start again with its current connection.");
                if (AccountReady(context, configuration.Account)) break;
                if (DateTimeOffset.UtcNow >= timeout)
                    throw new InvalidOperationException("A complete portfolio and order snapshot was not received within 20 seconds.");
                await Task.Delay(100, cancellation);
            }
            SetStatus("Capturing the complete recorded prefix…");
            TALRIVO.Application.Abstractions.IPrimedCommittedMarketSubscription? subscription = null;
            SqliteStrategyObservationJournal? journal = null;
            try
            {
                // Subscription and journal stay owned by these locals until they are handed to the
                // session under the lock; until then the finally block disposes them.
                subscription = await source.SubscribeWithHistoryAsync(fromDate, 100_000,
                    cancellation);
                var observationId = Guid.NewGuid().ToString("N");
                // File names start with a UTC timestamp in yyyyMMdd-HHmmss form followed by a
                // 32-digit GUID, so the ordinal descending sort in ListAsync puts newer recordings
                // from this method first.
                var path = System.IO.Path.Combine(directory, $"{DateTimeOffset.UtcNow:yyyyMMdd-HHmmss}-{observationId}.sqlite");
                journal = await SqliteStrategyObservationJournal.CreateAsync(path,
                    new StrategyObservationHeader(observationId, BuildIdentity.Version, configuration)
                    {
                        Schema = 4,
                        History = subscription.History,
                        Method = configuration.Signals.Strategy == BacktestStrategy.Combined
                            ? "committed-combined-account-priority-v4"
                            : "committed-signal-component-freshness-v3"
                    }, cancellation);
                // Cancellation arriving after the journal exists still reaches the finally block,
                // which closes the journal as Faulted.
                cancellation.ThrowIfCancellationRequested();
                var observation = new CancellationTokenSource();
                var header = journal.Header;
                // The committed-frame callback reads _paper on each call and passes it the header
                // and path captured here.
                var session = new StrategyObservationSession(subscription, journal, capture,
                    (frame, cancellation) => _paper?.OnCommittedAsync(header, frame, path, cancellation) ?? Task.CompletedTask,
                    () => new SqliteBenchmarkPriceIndex());
                lock (_sync)
                {
                    _observation = observation; _session = session; _journal = journal; _path = path;
                    // Started with CancellationToken.None so the task always runs and its finally
                    // always ends paper authority, whichever way the session stops. Cancellation
                    // through the observation source is a normal end and leaves the status alone;
                    // any other failure becomes the status text.
                    _running = Task.Run(async () =>
                    {
                        try { await session.RunAsync(observation.Token); }
                        catch (OperationCanceledException) when (observation.IsCancellationRequested) { return; }
                        catch (Exception exception) { SetStatus(exception.Message); }
                        finally { if (_paper is not null) await _paper.StopAsync("Observation ended; automatic paper authority ended."); }
                    }, CancellationToken.None);
                    // Set inside the same lock as the new session fields, so readers never see the
                    // new session with an older status.
                    _status = "Recorded history is loading. New proposals remain disabled.";
                }
                // Ownership has passed to the session and controller fields, so clearing the
                // locals keeps the finally block from disposing them.
                subscription = null;
                journal = null;
            }
            finally
            {
                if (subscription is not null) await subscription.DisposeAsync();
                if (journal is not null)
                {
                    // Close errors are swallowed so the journal is still disposed and the startup
                    // exception is the one that propagates.
                    try { await journal.CloseAsync(new StrategyObservationTerminal(
                        StrategyObservationState.Faulted, "Startup did not finish."), CancellationToken.None); }
                    catch { }
                    await journal.DisposeAsync();
                }
            }
        }, token);
    }

    /// <summary>
    /// Synchronous and under the lock, so it cannot interleave with field updates; it refuses while
    /// any Work operation is in progress, including a start that is still loading.
    /// </summary>
    public void EnableProposals()
    {
        lock (_sync)
        {
            if (_disposed || _busy || _session is null || _journal is null)
                throw new InvalidOperationException("Start an observation and finish its warm-up first.");
            var context = capture();
            // The account is checked again here because the snapshot accepted at start may have
            // gone stale or the connection may have changed.
            if (!IdentityMatches(context, _journal.Header.Configuration) || !AccountReady(context, _journal.Header.Configuration.Account))
                throw new InvalidOperationException("Refresh the complete account and order snapshot for this observation's bound connection.");
            _session.EnableProposals();
            _proposalsWereEnabled = true;
            _recoveryRequired = false;
            _status = _journal.Header.Configuration.Signals.Strategy == BacktestStrategy.Combined
                ? "Combined proposals enabled. Coordinated paper entries require a separately confirmed mandate and owned account snapshots."
                : "New proposals enabled. Automatic paper entries require a separate active mandate.";
        }
    }

    public void StopNewProposals()
    {
        // Only proposals and paper entries stop; the session keeps recording.
        lock (_sync) { _paper?.RequestStop(); _session?.StopNewProposals(); _status = "New proposals disabled; observations continue."; }
    }
    public void CancelWork() { lock (_sync) _work?.Cancel(); }
    public async Task StopAsync()
    {
        // Cancellation is requested before waiting for the semaphore, so an in-flight Work such as
        // a slow start ends promptly and releases it.
        lock (_sync) { _paper?.RequestStop(); _work?.Cancel(); _observation?.Cancel(); }
        await _operation.WaitAsync();
        try
        {
            // Cancelled again inside the semaphore because a StartAsync that held it may have
            // published a new observation after the first cancel.
            Task? running; lock(_sync) { _observation?.Cancel(); running = _running; }
            // Session and journal are left in place, so snapshot and configuration stay readable
            // until the next start or disposal releases them.
            if (running is not null) await running;
            lock (_sync)
            {
                _status = "Observation ended. Its committed prefix can be verified and exported.";
            }
        }
        finally { _operation.Release(); }
    }

    bool AutomaticObservationReady() => AutomaticObservationBlockReason() is null;
    /// <summary>
    /// Returns null when automatic entries may continue, otherwise the reason shown to the
    /// operator. The session check runs under the lock, while capture and the projections run
    /// outside it.
    /// </summary>
    string? AutomaticObservationBlockReason()
    {
        StrategyObservationConfiguration configuration;
        lock (_sync)
        {
            if (_journal is null || _session?.Snapshot is not
                { State: StrategyObservationState.Running, WarmupComplete: true, ProposalsEnabled: true })
                return "Enable proposals on a running, fully warmed observation first.";
            configuration = _journal.Header.Configuration;
        }
        var context = capture();
        if (!IdentityMatches(context, configuration))
            return "The bound broker connection or account is no longer current. Automatic entries are revoked; review the connection and start a new observation.";
        if (!BoundSnapshotsReady(context, configuration))
            return "The bound account/order snapshots are not complete and ready. Automatic entries are revoked; do not infer an empty account from a partial refresh.";
        // While the owned snapshot coordinator is refreshing, the interruption projection is
        // skipped and the observation counts as ready.
        if (snapshots?.IsRefreshing ?? false)
            return null;
        var interruption = StrategyObservationInterruptionProjection.Project(context, configuration);
        return interruption.IsHealthy ? null : interruption.Reason;
    }

    /// <summary>
    /// Reads the session state, computes the block reason outside the lock, then checks the state
    /// again before acting, because proposals may have stopped or the session been replaced in
    /// between; in that case nothing is revoked.
    /// </summary>
    public void CheckAccountBinding()
    {
        string? blockReason;
        lock (_sync)
        {
            if (_session?.Snapshot is not { State: StrategyObservationState.Running,
                    ProposalsEnabled: true } || _journal is null) return;
        }
        blockReason = AutomaticObservationBlockReason();
        if (blockReason is null) return;
        lock (_sync)
        {
            if (_session?.Snapshot is not { State: StrategyObservationState.Running,
                    ProposalsEnabled: true } || _journal is null) return;
            _paper?.RequestStop();
            // Revocation stops paper and proposals but keeps observing, and marks recovery as
            // required.
            _session.StopNewProposals(); _recoveryRequired = true;
            _status = blockReason;
        }
    }

    public async Task<IReadOnlyList<ObservationRecording>> ListAsync(CancellationToken token = default)
    {
        var rows = new List<ObservationRecording>();
        await Work(async cancellation =>
        {
            if (!Directory.Exists(directory)) return;
            var failures = new List<string>();
            // Each file is captured and decoded on its own; a failure is recorded with its file
            // name and the loop continues, while cancellation ends the whole listing.
            foreach (var path in Directory.GetFiles(directory, "*.sqlite").OrderDescending(StringComparer.Ordinal))
            {
                cancellation.ThrowIfCancellationRequested();
                try
                {
                    var prefix = await SqliteStrategyObservationJournal.CaptureAsync(path, cancellation);
                    var header = System.Text.Json.JsonSerializer.Deserialize<StrategyObservationHeader>(prefix.HeaderJson)!;
                    var terminal = prefix.TerminalJson is null ? null
                        : System.Text.Json.JsonSerializer.Deserialize<StrategyObservationTerminal>(prefix.TerminalJson);
                    rows.Add(new ObservationRecording(path, prefix, header, $"{File.GetLastWriteTimeUtc(path):yyyy-MM-dd HH:mm:ss} UTC · {header.Configuration.Account} · {header.Configuration.StrategyLabel} · {prefix.Count:N0} events · {terminal?.State.ToString() ?? "Open prefix"}"));
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception exception) { failures.Add($"{Path.GetFileName(path)}: {exception.Message}"); }
            }
            // With any failure the status lists only the failures, one per line, though the rows
            // read successfully are still returned.
            SetStatus(failures.Count == 0 ? $"{rows.Count} recordings found. Select one to verify its complete prefix." : string.Join("\n", failures));
        }, token);
        return rows;
    }

    public Task VerifyAsync(string path, CancellationToken token = default) => Work(async cancellation =>
    {
        // Cleared first so a failed or cancelled verification leaves nothing to export, rather
        // than an older verified result.
        lock (_sync) { _report = null; _prefix = null; }
        SetStatus("Reconstructing every event and checking all recorded decisions…");
        var prefix = await SqliteStrategyObservationJournal.CaptureAsync(path, cancellation);
        var report = await SqliteStrategyObservationJournal.ReplayVerifiedAsync(prefix, cancellation);
        cancellation.ThrowIfCancellationRequested();
        // Report and prefix are set together under one lock, so exports never pair a report with a
        // different recording.
        lock (_sync) { _report = report; _prefix = prefix; _status = $"Verified {report.EventsVerified:N0} events and {report.Decisions.Count:N0} decision events. State: {report.Terminal?.State.ToString() ?? "Open prefix"}."; }
    }, token);

    public Task CopyVerifiedRecordingAsync(string destination, CancellationToken token = default)
        => ExportRecordingAsync(destination, false, token);

    public Task ExportRecordingAsync(string destination, bool overwrite,
        CancellationToken token = default)
    {
        return Work(async cancellation =>
        {
            StrategyObservationPrefix current; string[] protectedSources;
            lock (_sync)
            {
                // The verified prefix is copied under the lock, so a later verification cannot
                // change what this export writes.
                current = _prefix ?? throw new InvalidOperationException("Verify a recorded prefix before exporting it.");
                protectedSources = ProtectedExportSources();
            }
            SetStatus("Creating and verifying the complete prefix before publishing the export…");
            // The callback writes the export to a temporary path, and AtomicFileExport receives it
            // with the protected sources and the overwrite flag.
            await AtomicFileExport.PublishAsync(destination,
                (temporary, ct) => SqliteStrategyObservationJournal.ExportPrefixAsync(current, temporary, ct),
                protectedSources, overwrite, cancellation);
            SetStatus("The complete recorded prefix was verified and published.");
        }, token);
    }

    /// <summary>
    /// CSV is written as UTF-8 without a byte order mark; otherwise the report is written as
    /// indented JSON.
    /// </summary>
    public Task ExportReportAsync(string destination, bool csv, bool overwrite,
        CancellationToken token = default) => ExportVerifiedReportAsync(destination, overwrite,
        "Preparing the complete decision export…", (report, temporary, ct) => csv
            ? File.WriteAllTextAsync(temporary, StrategyObservationCsv.Write(report), new System.Text.UTF8Encoding(false), ct)
            : WriteReportJsonAsync(temporary, report, ct), "The complete decision export was published.", token);

    public Task ExportAutoTradeEvidenceCsvAsync(string destination, bool overwrite,
        CancellationToken token = default) => ExportVerifiedReportAsync(destination, overwrite,
        "Preparing the complete AutoTrade candidate and group evidence export…",
        (report, temporary, ct) => File.WriteAllTextAsync(temporary,
            StrategyObservationAutoTradeEvidenceCsv.Write(report), new System.Text.UTF8Encoding(false), ct),
        "The complete AutoTrade candidate and group evidence export was published.", token);

    /// <summary>
    /// Shared by report exports: it requires a verified report, copies it under the lock and
    /// publishes whatever the write callback produces at the temporary path.
    /// </summary>
    Task ExportVerifiedReportAsync(string destination, bool overwrite, string preparingMessage,
        Func<StrategyObservationReport, string, CancellationToken, Task> write, string publishedMessage,
        CancellationToken token) => Work(async cancellation =>
    {
        StrategyObservationReport current; string[] protectedSources;
        lock (_sync) { current = _report ?? throw new InvalidOperationException("Verify a session before exporting its report."); protectedSources = ProtectedExportSources(); }
        SetStatus(preparingMessage);
        await AtomicFileExport.PublishAsync(destination,
            (temporary, ct) => write(current, temporary, ct), protectedSources,
            overwrite, cancellation);
        SetStatus(publishedMessage);
    }, token);

    static async Task WriteReportJsonAsync(string destination, StrategyObservationReport report, CancellationToken token)
    {
        // CreateNew makes the write fail if the temporary path already exists rather than
        // replacing it.
        await using var stream = new FileStream(destination, FileMode.CreateNew, FileAccess.Write, FileShare.None);
        await System.Text.Json.JsonSerializer.SerializeAsync(stream, report,
            new System.Text.Json.JsonSerializerOptions { WriteIndented = true }, token);
    }

    /// <summary>
    /// Waits for the semaphore with the caller's token, so a cancelled caller gives up without
    /// running. The disposed check comes after acquiring it, so operations queued behind disposal
    /// throw ObjectDisposedException. Every exit sets a status, clears busy and releases the
    /// semaphore.
    /// </summary>
    async Task Work(Func<CancellationToken, Task> action, CancellationToken token)
    {
        await _operation.WaitAsync(token);
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(token);
        try
        {
            lock (_sync) { if (_disposed) throw new ObjectDisposedException(nameof(StrategyObservationController)); _busy = true; _work = cancellation; }
            await Task.Run(() => action(cancellation.Token), cancellation.Token);
        }
        catch (OperationCanceledException) { SetStatus("Operation cancelled. No new verified result was published."); throw; }
        catch (Exception exception) { SetStatus(exception.Message); throw; }
        finally { lock (_sync) { _work = null; _busy = false; } _operation.Release(); }
    }

    void SetStatus(String status) { lock (_sync) _status = status; }
    /// <summary>
    /// Requires a connected session with a connect time, the connection identity the observation
    /// was bound to, and the account among the comma-separated managed accounts; " A1, A2 ," splits
    /// to A1 and A2 after trimming and dropping empties.
    /// </summary>
    static bool IdentityMatches(OrderRiskContext c, StrategyObservationConfiguration config)
    {
        if (c.Session.State != BrokerConnectionState.Connected || c.Session.ConnectedAtUtc is null) return false;
        return BrokerConnectionIdentity.From(c.Session) == config.Connection &&
            c.Session.ManagedAccounts.Split(',',
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains(config.Account);
    }

    /// <summary>
    /// Without a coordinator, or when it is neither refreshing nor backing enabled paper, readiness
    /// is the plain account snapshot check; otherwise the coordinator decides.
    /// </summary>
    bool BoundSnapshotsReady(OrderRiskContext context, StrategyObservationConfiguration config)
    {
        if (snapshots is null || (!snapshots.IsRefreshing && _paper?.Enabled != true)) return AccountReady(context, config.Account);
        return snapshots.CanUseSnapshots(config);
    }

    /// <summary>
    /// Portfolio and ledger must both belong to the account, share the session's
    /// host:port/client:id connection string, have started no earlier than the current connection
    /// and report every completeness flag, so a snapshot begun before a reconnect fails.
    /// </summary>
    static bool AccountReady(OrderRiskContext c, string account)
    {
        return c.Portfolio.Account == account && c.Ledger.Account == account &&
            c.Portfolio.Connection == $"{c.Session.Host}:{c.Session.Port}/client:{c.Session.ClientId}" &&
            c.Ledger.Connection == c.Portfolio.Connection && c.Portfolio.StartedAtUtc >= c.Session.ConnectedAtUtc &&
            c.Ledger.StartedAtUtc >= c.Session.ConnectedAtUtc &&
            c.Portfolio.State == PortfolioState.Complete && c.Portfolio.AccountReady &&
            c.Portfolio.ValuesComplete && c.Portfolio.PositionsComplete &&
            c.Ledger.State == TradingLedgerState.Complete && c.Ledger.OpenOrdersComplete &&
            c.Ledger.CompletedOrdersComplete && c.Ledger.ExecutionsComplete;
    }

    /// <summary>
    /// Stops paper, cancels the observation under the lock and awaits the background task so
    /// nothing still uses the session or journal, then disposes both and clears the fields. The
    /// cancellation source is disposed last, after the task using its token has finished; the paper
    /// execution itself is kept for reuse.
    /// </summary>
    async Task ReleaseSessionAsync()
    {
        if (_paper is not null) await _paper.StopAsync("Observation session replaced or closed.");
        StrategyObservationSession? session;
        SqliteStrategyObservationJournal? journal;
        CancellationTokenSource? observation;
        Task? running;
        lock (_sync)
        {
            session = _session; journal = _journal; running = _running; observation = _observation;
            observation?.Cancel();
        }
        if (running is not null) await running;
        if (session is not null) await session.DisposeAsync();
        if (journal is not null) await journal.DisposeAsync();
        lock (_sync)
        {
            _session = null; _journal = null; _running = null; _observation = null;
            _proposalsWereEnabled = false; _recoveryRequired = false;
        }
        observation?.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        // Marks disposal at once so queued Work fails, and the ??= lets concurrent callers share
        // one DisposeCoreAsync.
        lock (_sync) { _disposed = true; _disposeTask ??= DisposeCoreAsync(); }
        await _disposeTask;
    }

    async Task DisposeCoreAsync()
    {
        // Cancels first, then waits for the semaphore so any running Work finishes before the
        // session and paper execution are torn down.
        lock (_sync) { _paper?.RequestStop(); _work?.Cancel(); _observation?.Cancel(); }
        await _operation.WaitAsync();
        try
        {
            await ReleaseSessionAsync();
            if (_paper is not null) await _paper.DisposeAsync();
        }
        finally { _operation.Release(); }
    }
}
