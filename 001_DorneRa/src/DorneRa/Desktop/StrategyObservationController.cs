/*
 * Runs one live strategy observation over a committed market source, and also lists, verifies and
 * exports recorded SQLite observation journals. Most operations that change session or file state
 * go through Work, which admits one at a time through a one-slot semaphore, runs it on the thread
 * pool with a linked cancellation source, and copies failures into Status. A separate lock object
 * guards the fields so that UI property reads never wait on that semaphore. StartAsync waits for a
 * ready account snapshot, subscribes with history, creates a journal and launches the session loop
 * as a background task. Enabling proposals, paper activation and manual preparation then require
 * that loop to be observing and warmed up. StopAsync, ReleaseSessionAsync and DisposeCoreAsync
 * cancel and await the loop before the session and journal are disposed.
 */
namespace DorneRa.Desktop;

using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;

public sealed class StrategyObservationController : IAsyncDisposable {
  /// <summary>
  /// One-slot gate held by Work, StopAsync and DisposeCoreAsync, so none of them overlaps another.
  /// </summary>
  private readonly SemaphoreSlim _operation = new(1, 1);
  /// <summary>
  /// Guards every mutable field below. It is taken only briefly and is released before any await.
  /// </summary>
  private readonly object _sync = new();
  private string _directory;
  private IPrimedCommittedMarketSource _source;
  private Func<OrderRiskContext> _capture;
  private Func<string, CancellationToken, Task> _refreshAccount;
  private OrderCommandService _commands;
  private StrategyPaperSnapshotCoordinator _snapshots;
  private Func<string> _executionBlock;
  /// <summary>
  /// Linked source of the operation currently inside Work. CancelWork and disposal cancel it, and
  /// Work clears it on exit.
  /// </summary>
  private CancellationTokenSource _work;
  /// <summary>
  /// Cancels only the background session loop, so cancelling a scan or an export leaves a running
  /// observation untouched.
  /// </summary>
  private CancellationTokenSource _observation;
  private StrategyObservationSession _session;
  /// <summary>
  /// Created on the first StartAsync when the command service supports strategy paper. It is kept
  /// across sessions and disposed only during controller disposal.
  /// </summary>
  private StrategyPaperExecution _paper;
  private SqliteStrategyObservationJournal _journal;
  private Task _running;
  private Task _disposeTask;
  private bool _busy;
  private bool _disposed;
  private bool _proposalsWereEnabled;
  /// <summary>
  /// Set when CheckAccountBinding withdraws proposals. Cleared by EnableProposals or when the
  /// session is released.
  /// </summary>
  private bool _recoveryRequired;
  private string _status = Loc.Text("Trade_Readout_Choose_a_connected_account_and_a_recorded_UTC_282fb42c");
  private string _path = "";
  /// <summary>
  /// Result of the last successful VerifyAsync. Report and recording exports refuse to run while it
  /// is null.
  /// </summary>
  private StrategyObservationReport _report;
  private StrategyObservationPrefix _prefix;

  public StrategyObservationController(
    string directory,
    IPrimedCommittedMarketSource source,
    Func<OrderRiskContext> capture,
    Func<string, CancellationToken, Task> refreshAccount,
    OrderCommandService commands = null,
    StrategyPaperSnapshotCoordinator snapshots = null,
    Func<string> executionBlock = null) {
    _directory = directory;
    _source = source;
    _capture = capture;
    _refreshAccount = refreshAccount;
    _commands = commands;
    _snapshots = snapshots;
    _executionBlock = executionBlock;
  }

  public bool Busy { get { lock (_sync) return _busy; } }
  public string Status { get { lock (_sync) return _status; } }
  public string RecordingPath { get { lock (_sync) return _path; } }
  public StrategyObservationSnapshot Snapshot { get { lock (_sync) return _session?.Snapshot; } }
  public AutoTradeLegacySignalProjection.DashboardObservation DashboardObservation {
    get { lock (_sync) return AutoTradeLegacySignalProjection.Project(_journal?.Header.Configuration, _session?.Snapshot); }
  }
  public AutoTradeLegacySignalProjection.DashboardCapacity DashboardCapacity {
    get { lock (_sync) return AutoTradeLegacySignalProjection.ProjectCapacity(_journal?.Header.Configuration, _session?.Snapshot); }
  }
  public StrategyObservationReport Report { get { lock (_sync) return _report; } }
  public StrategyObservationPrefix ReportPrefix { get { lock (_sync) return _prefix; } }
  public StrategyObservationConfiguration Configuration { get { lock (_sync) return _journal?.Header.Configuration; } }
  public OrderRiskContext CaptureAccount() => _capture();
  /// <summary>
  /// A null configuration is "not AutoTradeLegacy", so this is true whenever a command service
  /// exists and nothing is loaded yet.
  /// </summary>
  public bool SupportsPreparation => _commands is not null &&
    Configuration?.Signals.Strategy is not BacktestStrategy.AutoTradeLegacy;
  /// <summary>
  /// AutoTradeLegacy additionally needs the snapshot coordinator before automatic paper is offered.
  /// </summary>
  public bool SupportsAutomaticPaper => _commands?.SupportsStrategyPaper is true && (
    Configuration?.Signals.Strategy is not BacktestStrategy.AutoTradeLegacy || _snapshots is not null);
  public bool SupportsOwnedPaperSnapshots => _snapshots is not null;
  public bool RefreshingPaperSnapshots => _snapshots?.IsRefreshing is true;
  /// <summary>
  /// True only while paper is enabled and the coordinator is refreshing yet still holds authority
  /// for the current configuration.
  /// </summary>
  public bool OwnedPaperCapturePaused =>
    Configuration is { } configuration && AutomaticPaperEnabled && _snapshots?.IsRefreshing is true &&
    _snapshots.RetainsAuthority(configuration);
  public StrategyPaperProgress PaperSnapshot { get { lock (_sync) return _paper?.Snapshot; } }
  public bool AutomaticPaperEnabled { get { lock (_sync) return _paper?.Enabled is true; } }
  public bool ProposalsWereEnabled { get { lock (_sync) return _proposalsWereEnabled; } }
  public bool RecoveryRequired { get { lock (_sync) return _recoveryRequired; } }

  /// <summary>
  /// Returns null when no journal is open. Otherwise it projects health against the bound
  /// configuration read under the lock.
  /// </summary>
  public StrategyObservationInterruptionView ProjectInterruption(OrderRiskContext context) {
    StrategyObservationConfiguration configuration;
    lock (_sync) configuration = _journal?.Header.Configuration;
    return configuration is null ? null : StrategyObservationInterruptionProjection.Project(context, configuration);
  }

  /// <summary>Activates automatic paper entries for the running, fully warmed observation with enabled proposals.</summary>
  public Task ActivatePaperAsync(string typedAccount, bool confirmed, int attempts, TimeSpan duration, CancellationToken token = default) =>
    Work(async cancellation => {
      // The execution block text becomes the exception message, which Work also places in Status.
      var blocked = _executionBlock?.Invoke(); if (blocked is not null) throw new InvalidOperationException(blocked);
      StrategyObservationHeader header; long committed; StrategyPaperExecution paper;
      lock (_sync) {
        // Activation needs a paper executor, an open journal and a snapshot that is observing,
        // warmed up and has proposals enabled.
        if (_paper is null || _journal is null || _session?.Snapshot is not { State: StrategyObservationState.Observing, ProposalsEnabled: true, WarmupComplete: true })
          throw new InvalidOperationException(Loc.Text("Trade_CS_Start_and_enable_the_warmed_observation_before_89093a"));
        // Values are copied under the lock so that the await below runs without holding it.
        header = _journal.Header; committed = _session.Snapshot.EventsCommitted; paper = _paper;
      }
      await paper.ActivateAsync(header, committed, typedAccount, confirmed, attempts, duration, cancellation);
      SetStatus(Loc.Text("Trade_Readout_Paper_activation_recorded_Current_authority_l_17837541"));
    }, token);

  /// <summary>
  /// Bypasses the Work gate, so the operator can stop paper while another operation runs. It
  /// completes immediately when no executor exists.
  /// </summary>
  public Task StopPaperAsync() => _paper?.StopAsync("Automatic paper entries stopped by the operator.") ?? Task.CompletedTask;

  /// <summary>Builds but never transmits one exact bracket from the active fully warmed observation. The caller owns final review.</summary>
  public async Task<OrderIntent> PrepareLatestAsync(long expectedFrameIndex, CancellationToken token = default) {
    // Assigned inside the Work lambda; it stays null if Work throws, and the exception then
    // propagates.
    OrderIntent prepared = null;
    await Work(async cancellation => {
      StrategyObservationHeader header; StrategyObservationFrame frame; string recording;
      lock (_sync) {
        // Manual preparation is refused while automatic paper entries could place orders from the
        // same decisions.
        if (_paper?.Enabled is true) throw new InvalidOperationException(Loc.Text("Trade_CS_Stop_automatic_paper_entries_before_manually_p_b2c554"));
        // A completed _running task means the loop has ended, even if the last snapshot still
        // reads Observing.
        if (_commands is null || _running is not { IsCompleted: false } || _journal is null || _session?.Snapshot is not { State: StrategyObservationState.Observing, ProposalsEnabled: true, WarmupComplete: true })
          throw new InvalidOperationException(Loc.Text("Trade_CS_Preparation_requires_an_active_observation_wit_9f2e4b"));
        frame = _session.LastCommittedDecision ?? throw new InvalidOperationException(Loc.Text("Trade_CS_No_committed_decision_is_available_c28041"));
        // Guards against preparing a decision the operator never saw. If the UI reviewed frame 41
        // but frame 42 has committed, this throws instead of preparing 42.
        if (frame.Index != expectedFrameIndex) throw new InvalidOperationException(Loc.Text("Trade_CS_A_newer_decision_arrived_Review_it_before_prep_da1ec8"));
        header = _journal.Header; recording = _path;
      }
      prepared = await _commands.PrepareObservedAsync(header, frame, recording, cancellation);
      SetStatus(Loc.Format("Trade_Readout_Prepared_0_Review_the_exact_bracket_in_the_or_40d252a8", prepared.Id));
    }, token);
    return prepared;
  }

  public void ValidateExportDestination(string destination) {
    lock (_sync) AtomicFileExport.ValidateDestination(destination, ProtectedExportSources());
  }

  private string[] ProtectedExportSources() {
    // Collects the current recording, the verified prefix and every history part path of both the
    // live journal and the verified report.
    string[] sources = [
      _path,
      _prefix?.Path ?? "",
      .. _journal?.Header.History?.Parts.Select(p => p.RecordingPath) ?? Array.Empty<string>(),
      .. _report?.Header.History?.Parts.Select(p => p.RecordingPath) ?? Array.Empty<string>()
    ];
    // Drops blank paths and removes duplicates case-insensitively, so differently cased spellings
    // of one path collapse to one entry.
    return sources.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
  }

  public bool Running { get { lock (_sync) return _running is { IsCompleted: false }; } }

  public Task StartAsync(StrategyObservationConfiguration configuration, DateOnly fromDate, CancellationToken token = default) =>
    Work(async cancellation => {
      // Only one observation can run; a finished one is released below before a new one starts.
      lock (_sync) if (_running is { IsCompleted: false }) throw new InvalidOperationException(Loc.Text("Trade_CS_End_the_current_observation_before_starting_an_a7f1ba"));
      // Stops paper, awaits and disposes any previous session and journal, and resets the proposal
      // and recovery flags.
      await ReleaseSessionAsync();
      lock (_sync) {
        _paper ??= _commands?.SupportsStrategyPaper is true
          ? _commands.CreateStrategyPaperExecution(AutomaticObservationReady, _snapshots, _snapshots is not null, AutomaticObservationBlockReason)
          : null;
      }
      SetStatus(Loc.Text("Trade_Readout_Loading_the_selected_account_and_order_snapsh_94f60acd"));
      await _refreshAccount(configuration.Account, cancellation);
      // Polls every 100 ms for up to 20 seconds, about 200 attempts. An identity mismatch fails at
      // once, while an incomplete snapshot is waited on.
      var timeout = DateTimeOffset.UtcNow.AddSeconds(20);
      OrderRiskContext capturedContext;
      while (true) {
        cancellation.ThrowIfCancellationRequested();
        capturedContext = _capture();
        if (!IdentityMatches(capturedContext, configuration))
          throw new InvalidOperationException(Loc.Text("Trade_CS_The_selected_account_connection_changed_while__d51601"));
        if (AccountReady(capturedContext, configuration.Account)) break;
        if (DateTimeOffset.UtcNow >= timeout)
          throw new InvalidOperationException(Loc.Text("Trade_CS_A_complete_portfolio_and_order_snapshot_was_no_b6e3c9"));
        await Task.Delay(100, cancellation);
      }
      SetStatus(Loc.Text("Trade_Readout_Capturing_the_complete_recorded_prefix_a7294924"));
      IPrimedCommittedMarketSubscription subscription = null;
      SqliteStrategyObservationJournal journal = null;
      try {
        subscription = await _source.SubscribeWithHistoryAsync(fromDate, 100000, cancellation);
        var sessionUid = Guid.NewGuid().ToString("N");
        // The file name starts with the UTC time in yyyyMMdd-HHmmss form followed by the hex
        // session GUID, so ordinal name order is chronological; ListAsync relies on this to show
        // the newest first.
        var path = Path.Combine(_directory, $"{DateTimeOffset.UtcNow:yyyyMMdd-HHmmss}-{sessionUid}.sqlite");
        // The header records which decision method the session uses, and it depends on whether the
        // strategy is AutoTradeLegacy.
        journal = await SqliteStrategyObservationJournal.CreateAsync(path,
          new StrategyObservationHeader(sessionUid, BuildIdentity.Version, configuration) {
            Schema = 4, History = subscription.History,
            Method = configuration.Signals.Strategy is BacktestStrategy.AutoTradeLegacy
              ? "committed-combined-account-priority-v4"
              : "committed-signal-component-freshness-v3"
          }, cancellation);
        // A cancellation here leaves subscription and journal non-null, so the finally block
        // closes the journal as Faulted.
        cancellation.ThrowIfCancellationRequested();
        var observation = new CancellationTokenSource();
        // Paper callbacks use the header as it was when the journal was created.
        var frozenHeader = journal.Header;
        // The frame callback reads _paper at call time and yields a completed task when no
        // executor exists.
        var session = new StrategyObservationSession(subscription, journal, _capture,
          (frame, paperCancellation) => _paper?.OnCommittedAsync(frozenHeader, frame, path, paperCancellation) ?? Task.CompletedTask,
          () => new SqliteBenchmarkPriceIndex(null, 8192));
        lock (_sync) {
          _observation = observation;
          _session = session; _journal = journal; _path = path;
          // Cancellation through the observation source is swallowed as a normal end, and any
          // other failure goes to Status. In both cases paper authority is stopped in the finally
          // block.
          _running = Task.Run(async () => {
            try {
              try { await session.RunAsync(observation.Token); }
              catch (OperationCanceledException) when (observation.IsCancellationRequested) { }
              catch (Exception exception) { SetStatus(exception.Message); }
            } finally {
              if (_paper is not null) await _paper.StopAsync(Loc.Text("Trade_Readout_Observation_ended_automatic_paper_authority_e_0945529a"));
            }
          });
          _status = Loc.Text("Trade_Readout_Recorded_history_is_loading_New_proposals_rem_9ecc20da");
        }
        // Ownership now belongs to the session, so clearing these locals keeps the finally block
        // from disposing them.
        subscription = null; journal = null;
      } finally {
        if (subscription is not null) await subscription.DisposeAsync();
        if (journal is not null) {
          // Close errors are ignored so that disposal still runs and the original exception
          // surfaces.
          try { await journal.CloseAsync(new StrategyObservationTerminal(StrategyObservationState.Faulted, Loc.Text("Trade_Readout_Startup_did_not_finish_ce1aef14"))); } catch { }
          await journal.DisposeAsync();
        }
      }
    }, token);

  /// <summary>Enables new proposals after re-validating the bound account and order snapshots.</summary>
  public void EnableProposals() {
    lock (_sync) {
      // Refused while any Work operation is busy, so it cannot interleave with a start, a verify
      // or an export.
      if (_disposed || _busy || _session is null || _journal is null)
        throw new InvalidOperationException(Loc.Text("Trade_CS_Start_an_observation_and_finish_its_warm_up_fi_ce8143"));
      // The account is captured inside the lock so that the checks and the enable act on one
      // consistent state.
      var context = _capture();
      if (!IdentityMatches(context, _journal.Header.Configuration) || !AccountReady(context, _journal.Header.Configuration.Account))
        throw new InvalidOperationException(Loc.Text("Trade_CS_Refresh_the_complete_account_and_order_snapsho_253287"));
      _session.EnableProposals();
      _proposalsWereEnabled = true; _recoveryRequired = false;
      _status = _journal.Header.Configuration.Signals.Strategy is BacktestStrategy.AutoTradeLegacy
        ? Loc.Text("Trade_Readout_Combined_proposals_enabled_Coordinated_paper__f305a659")
        : Loc.Text("Trade_Readout_New_proposals_enabled_Automatic_paper_entries_9e0a03ef");
    }
  }

  public void StopNewProposals() {
    lock (_sync) {
      // Paper stop is only requested, not awaited. Observation keeps running and committing
      // frames.
      _paper?.RequestStop();
      _session?.StopNewProposals();
      _status = Loc.Text("Trade_Readout_New_proposals_disabled_observations_continue_68be8c97");
    }
  }

  public void CancelWork() {
    lock (_sync) _work?.Cancel();
  }

  public async Task StopAsync() {
    lock (_sync) {
      // Cancels before waiting for the gate so that an in-flight Work operation releases it
      // promptly.
      _paper?.RequestStop();
      _work?.Cancel(); _observation?.Cancel();
    }
    await _operation.WaitAsync();
    try {
      Task running;
      // Cancels again under the gate: a StartAsync that held the gate may have installed a new
      // observation source after the first cancel.
      lock (_sync) { _observation?.Cancel(); running = _running; }
      if (running is not null) await running;
      SetStatus(Loc.Text("Trade_Readout_Observation_ended_Its_committed_prefix_can_be_12b792f5"));
    } finally {
      _operation.Release();
    }
  }

  /// <summary>
  /// Passed to the paper executor as its readiness callback; a null reason means ready.
  /// </summary>
  private bool AutomaticObservationReady() => AutomaticObservationBlockReason() is null;

  private string AutomaticObservationBlockReason() {
    StrategyObservationConfiguration configuration;
    // The lock covers the whole if-else, so the journal and snapshot are read together.
    lock (_sync) if (_journal is not { } || _session?.Snapshot is not { State: StrategyObservationState.Observing, WarmupComplete: true, ProposalsEnabled: true })
      return Loc.Text("Trade_Readout_Enable_proposals_on_a_running_fully_warmed_ob_9653f66d");
    else configuration = _journal.Header.Configuration;
    // Captured outside the lock; later checks use this single context.
    var context = _capture();
    if (!IdentityMatches(context, configuration))
      return Loc.Text("Trade_Readout_The_bound_broker_connection_or_account_is_no__f67a0533");
    if (!BoundSnapshotsReady(context, configuration))
      return Loc.Text("Trade_Readout_The_bound_account_order_snapshots_are_not_com_9bb29643");
    // While the coordinator refreshes, only identity and bound snapshots are checked, and
    // interruption health is not projected.
    if (_snapshots?.IsRefreshing is true) return null;
    var interruption = StrategyObservationInterruptionProjection.Project(context, configuration);
    return interruption.IsHealthy ? null : interruption.Reason;
  }

  /// <summary>Started-state half of the same gate. It observes account/order
  /// identity only and never forwards a refresh or account request.</summary>
  public void CheckAccountBinding() {
    string reason;
    // Cheap precheck; nothing is withdrawn unless proposals are currently enabled on an observing
    // session.
    lock (_sync) if (_session?.Snapshot is not { State: StrategyObservationState.Observing, ProposalsEnabled: true } || _journal is null) return;
    // Computed outside the lock because it takes the lock itself and calls the capture delegate.
    reason = AutomaticObservationBlockReason();
    if (reason is null) return;
    lock (_sync) {
      // Rechecked because the session may have stopped or been replaced while the reason was
      // computed.
      if (_session?.Snapshot is not { State: StrategyObservationState.Observing, ProposalsEnabled: true } || _journal is null) return;
      // Withdraws proposals and marks recovery as required; EnableProposals must then pass the
      // full checks again.
      _paper?.RequestStop(); _session.StopNewProposals(); _recoveryRequired = true; _status = reason;
    }
  }

  public async Task<IReadOnlyList<ObservationRecording>> ListAsync(CancellationToken token = default) {
    var rows = new List<ObservationRecording>();
    await Work(async cancellation => {
      if (!Directory.Exists(_directory)) return;
      var failures = new List<string>();
      // Newest first, by the timestamped file names.
      foreach (var path in Directory.GetFiles(_directory, "*.sqlite").OrderDescending(StringComparer.Ordinal)) {
        cancellation.ThrowIfCancellationRequested();
        try {
          // Cancellation is rethrown, but any other per-file failure is recorded and the scan
          // continues with the next file.
          var prefix = await SqliteStrategyObservationJournal.CaptureAsync(path, cancellation);
          var header = JsonSerializer.Deserialize<StrategyObservationHeader>(prefix.HeaderJson);
          var terminal = prefix.TerminalJson is null ? null : JsonSerializer.Deserialize<StrategyObservationTerminal>(prefix.TerminalJson);
          rows.Add(new ObservationRecording(path, prefix, header,
            Loc.Format("Trade_Readout_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_N0_events_4_02e723aa",
              File.GetLastWriteTimeUtc(path), header.Configuration.Account, header.Configuration.StrategyLabel, prefix.Count, terminal?.State.ToString() ?? "Open prefix")));
        } catch (OperationCanceledException) { throw; }
        catch (Exception exception) { failures.Add(Path.GetFileName(path) + ": " + exception.Message); }
      }
      // With any failure, Status shows only the failure lines joined by newlines, not the
      // recording count.
      SetStatus(failures.Count == 0 ? Loc.Format("Trade_Readout_0_recordings_found_Select_one_to_verify_its_c_d760166b", rows.Count) : string.Join("\n", failures));
    }, token);
    return rows;
  }

  public async Task VerifyAsync(string path, CancellationToken token = default) => await Work(async cancellation => {
    // Clears the previous result first, so a failed verification leaves nothing stale to export.
    lock (_sync) { _report = null; _prefix = null; }
    SetStatus(Loc.Text("Trade_Readout_Reconstructing_every_event_and_checking_all_r_a1f4099f"));
    var prefix = await SqliteStrategyObservationJournal.CaptureAsync(path, cancellation);
    var report = await SqliteStrategyObservationJournal.ReplayVerifiedAsync(prefix, cancellation);
    // A cancellation that arrives after replay still discards the result rather than publishing
    // it.
    cancellation.ThrowIfCancellationRequested();
    lock (_sync) {
      _report = report; _prefix = prefix;
      _status = Loc.Format("Trade_Readout_Verified_0_N0_events_and_1_N0_decision_events_f1c48100",
        report.EventsVerified, report.Decisions.Count, report.Terminal?.State.ToString() ?? "Open prefix");
    }
  }, token);

  /// <summary>
  /// Same as an export that refuses to overwrite an existing destination.
  /// </summary>
  public Task CopyVerifiedRecordingAsync(string destination, CancellationToken token = default) =>
    ExportRecordingAsync(destination, false, token);

  public Task ExportRecordingAsync(string destination, bool overwrite, CancellationToken token = default) =>
    Work(async cancellation => {
      StrategyObservationPrefix prefix; string[] protectedPaths;
      // The prefix and protected paths are taken under the lock, so the export uses one consistent
      // verified state.
      lock (_sync) { prefix = _prefix ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Verify_a_recorded_prefix_before_exporting_it_c82e12")); protectedPaths = ProtectedExportSources(); }
      SetStatus(Loc.Text("Trade_Readout_Creating_and_verifying_the_complete_prefix_be_ce7007cf"));
      // The writer fills a temporary path, and publication to the destination is delegated
      // together with the protected paths that ValidateExportDestination also checks.
      await AtomicFileExport.PublishAsync(destination,
        (temporary, ct) => SqliteStrategyObservationJournal.ExportPrefixAsync(prefix, temporary, ct),
        protectedPaths,
        overwrite, cancellation);
      SetStatus(Loc.Text("Trade_Readout_The_complete_recorded_prefix_was_verified_and_832f9e45"));
    }, token);

  public Task ExportReportAsync(string destination, bool csv, bool overwrite, CancellationToken token = default) =>
    ExportVerifiedReportAsync(destination, overwrite,
      Loc.Text("Trade_Readout_Preparing_the_complete_decision_export_ce884d8f"),
      (report, temporary, ct) => csv
        ? File.WriteAllTextAsync(temporary, StrategyObservationCsv.Write(report), new UTF8Encoding(false), ct)
        : WriteReportJsonAsync(temporary, report, ct),
      Loc.Text("Trade_Readout_The_complete_decision_export_was_published_04bcf033"),
      token);

  public Task ExportAutoTradeEvidenceCsvAsync(string destination, bool overwrite, CancellationToken token = default) =>
    ExportVerifiedReportAsync(destination, overwrite,
      Loc.Text("Trade_Readout_Preparing_the_complete_AutoTrade_candidate_an_6562506c"),
      (report, temporary, ct) => File.WriteAllTextAsync(temporary, StrategyObservationAutoTradeEvidenceCsv.Write(report), new UTF8Encoding(false), ct),
      Loc.Text("Trade_Readout_The_complete_AutoTrade_candidate_and_group_ev_75670cae"),
      token);

  /// <summary>
  /// Shared by every report export: it requires a verified report, posts the preparing and
  /// published messages, and publishes through a temporary file.
  /// </summary>
  private Task ExportVerifiedReportAsync(string destination, bool overwrite, string preparingMessage,
    Func<StrategyObservationReport, string, CancellationToken, Task> write, string publishedMessage, CancellationToken token) =>
    Work(async cancellation => {
      StrategyObservationReport report; string[] protectedPaths;
      lock (_sync) { report = _report ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Verify_a_session_before_exporting_its_report_6e4b18")); protectedPaths = ProtectedExportSources(); }
      SetStatus(preparingMessage);
      await AtomicFileExport.PublishAsync(destination, (temporary, ct) => write(report, temporary, ct), protectedPaths, overwrite, cancellation);
      SetStatus(publishedMessage);
    }, token);

  private static async Task WriteReportJsonAsync(string destination, StrategyObservationReport report, CancellationToken token) {
    // CreateNew throws if the temporary path already exists instead of appending to or truncating
    // it.
    await using var stream = new FileStream(destination, FileMode.CreateNew, FileAccess.Write, FileShare.None);
    await JsonSerializer.SerializeAsync(stream, report, new JsonSerializerOptions { WriteIndented = true }, token);
  }

  private async Task Work(Func<CancellationToken, Task> action, CancellationToken token) {
    // Waiting uses only the caller's token. A cancellation while queued throws here, before the
    // try block, so Status is not changed.
    await _operation.WaitAsync(token);
    // Linked so that CancelWork and disposal can cancel this operation without the caller's token.
    using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(token);
    try {
      // The disposed check runs after the gate is acquired, so an operation queued behind disposal
      // fails here.
      lock (_sync) { if (_disposed) throw new ObjectDisposedException(nameof(StrategyObservationController)); _busy = true; _work = cancellation; }
      // Runs on the thread pool, and a token cancelled before the start skips the action.
      await Task.Run(() => action(cancellation.Token), cancellation.Token);
    } catch (OperationCanceledException) { SetStatus(Loc.Text("Trade_Readout_Operation_cancelled_No_new_verified_result_wa_65f28a74")); throw; }
    catch (Exception exception) { SetStatus(exception.Message); throw; }
    finally { lock (_sync) { _work = null; _busy = false; } _operation.Release(); }
  }

  private void SetStatus(string status) { lock (_sync) _status = status; }

  /// <summary>
  /// Requires a live connection with a known start time and an equal connection identity. The
  /// account must appear in the comma-separated managed list after trimming: "A1, B2" yields A1 and
  /// B2.
  /// </summary>
  private static bool IdentityMatches(OrderRiskContext c, StrategyObservationConfiguration config) =>
    c.Session.State == BrokerConnectionState.Connected && c.Session.ConnectedAtUtc.HasValue &&
    BrokerConnectionIdentity.From(c.Session) == config.Connection &&
    c.Session.ManagedAccounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains(config.Account);

  /// <summary>
  /// With no coordinator, or an idle coordinator and no enabled paper, the direct account checks
  /// apply. Otherwise the coordinator decides whether its snapshots are usable.
  /// </summary>
  private bool BoundSnapshotsReady(OrderRiskContext context, StrategyObservationConfiguration config) =>
    _snapshots is not { } snapshots || (!snapshots.IsRefreshing && _paper?.Enabled is not true)
      ? AccountReady(context, config.Account)
      : snapshots.CanUseSnapshots(config);
  /// <summary>
  /// Portfolio and ledger must name the account and the current connection, which is formatted as
  /// host, port and client id (host h, port 1, client 2 gives "h:1/client:2"). Both must have
  /// started no earlier than the connection, so snapshots from an earlier connection fail, and
  /// every completeness flag must be set.
  /// </summary>
  private static bool AccountReady(OrderRiskContext c, string account) =>
    c.Portfolio.Account == account && c.Ledger.Account == account &&
    c.Portfolio.Connection == $"{c.Session.Host}:{c.Session.Port}/client:{c.Session.ClientId}" &&
    c.Ledger.Connection == c.Portfolio.Connection &&
    c.Portfolio.StartedAtUtc >= c.Session.ConnectedAtUtc && c.Ledger.StartedAtUtc >= c.Session.ConnectedAtUtc &&
    c.Portfolio.State == PortfolioState.Ready && c.Portfolio.AccountReady && c.Portfolio.ValuesComplete && c.Portfolio.PositionsComplete &&
    c.Ledger.State == TradingLedgerState.Ready && c.Ledger.OpenOrdersComplete && c.Ledger.CompletedOrdersComplete && c.Ledger.ExecutionsComplete;

  /// <summary>
  /// Order matters: paper is stopped first, then the loop is cancelled and awaited before the
  /// session and journal are disposed. The cancellation source is disposed last, after the loop has
  /// ended.
  /// </summary>
  private async Task ReleaseSessionAsync() {
    if (_paper is not null) await _paper.StopAsync(Loc.Text("Trade_Readout_Observation_session_replaced_or_closed_37097a9e"));
    StrategyObservationSession session; SqliteStrategyObservationJournal journal;
    Task running; CancellationTokenSource observation;
    lock (_sync) { session = _session; journal = _journal; running = _running; observation = _observation; observation?.Cancel(); }
    if (running is not null) await running;
    if (session is not null) await session.DisposeAsync();
    if (journal is not null) await journal.DisposeAsync();
    // Fields are cleared only after disposal, so property readers see the old session until it is
    // gone.
    lock (_sync) { _session = null; _journal = null; _running = null; _observation = null; _proposalsWereEnabled = false; _recoveryRequired = false; }
    observation?.Dispose();
  }

  /// <summary>
  /// Repeated calls return the same disposal task, and _disposed makes later Work calls throw.
  /// </summary>
  public ValueTask DisposeAsync() {
    lock (_sync) {
      _disposed = true;
      return new ValueTask(_disposeTask ??= DisposeCoreAsync());
    }
  }

  private async Task DisposeCoreAsync() {
    // Cancels before waiting for the gate so that a queued or running operation ends and releases
    // it.
    lock (_sync) { _paper?.RequestStop(); _work?.Cancel(); _observation?.Cancel(); }
    // The UI may still be awaiting scan/verify/export. Disposal must not mutate
    // journal or session state from outside that operation.
    await _operation.WaitAsync();
    try {
      await ReleaseSessionAsync();
      // Disposed after the session release, which has already stopped paper authority.
      if (_paper is not null) await _paper.DisposeAsync();
    } finally {
      _operation.Release();
    }
  }
}
