/*
 * Runs a scheduled session plan for the desk. A background loop wakes every 30 seconds, refreshes
 * trading calendars for the instruments that plan tasks depend on, and then lets the scheduler
 * evaluate due tasks against the workspace runtime snapshot, with those cached calendars laid over
 * it. The scheduler hands due tasks to the runner delegate built in the constructor. That delegate
 * sends window-position, workstation-backup and bracket-close actions to dedicated services, and
 * every other action to ExecuteAsync on the UI thread. Start must be called to begin the loop.
 * DisposeAsync cancels the shared lifetime token and waits for the loop, any calendar refresh and
 * the scheduler's own shutdown.
 */
using System.Collections.Concurrent;
using System.Linq;
using Avalonia.Threading;
using TALRIVO.Domain;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Application.Commercial;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Persistence;
using Loc = DorneRa.Desktop.Localization.Loc;

namespace DorneRa.Desktop;

/// <summary>
/// Start and DisposeAsync share one lock, so the loop cannot be started after shutdown has begun.
/// </summary>
public sealed class SessionDeskController : IAsyncDisposable
{
    private readonly IQuoteWorkspaceService _workspace;
    private readonly MainWindowViewModel _viewModel;
    private readonly CancellationTokenSource _lifetime = new();
    private readonly object _shutdownSync = new();
    /// <summary>
    /// Calendar cache keyed by instrument stable key, ignoring case. The second item is the time
    /// until which the entry is reused, not when it was fetched. RefreshCalendarsAsync sets it to
    /// now plus 5 minutes before resolving and to now plus 1 hour after a successful resolve.
    /// </summary>
    private readonly ConcurrentDictionary<string, (ResolvedInstrument Instrument, DateTimeOffset RefreshedAt)> _calendars
        = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Background loop task, created at most once by Start and awaited during disposal.
    /// </summary>
    private Task? _loop;
    /// <summary>
    /// Shared shutdown task, so repeated DisposeAsync calls await the same work.
    /// </summary>
    private Task? _disposeTask;
    /// <summary>
    /// Set under the lock but read by IsRunning without it, hence volatile.
    /// </summary>
    private volatile bool _stopping;
    /// <summary>
    /// Most recent calendar refresh, kept so disposal can wait for an in-flight broker request.
    /// </summary>
    private Task? _calendarRefresh;
    private readonly ISessionDeskCloud? _cloud;
    /// <summary>
    /// Stays null unless close commands, a trading observer and a portfolio service were all
    /// supplied.
    /// </summary>
    private readonly ScheduledCloseService? _scheduledClose;
    public ISessionPlanStore Store { get; }
    public MainWindowViewModel WorkspaceViewModel => _viewModel;
    public BrokerSessionSnapshot BrokerSession => _workspace.Session;
    public string WorkstationRoot { get; init; } = "";

    /// <summary>
    /// The init accessor runs after the constructor, so Scheduler already exists here. Supplying a
    /// cloud makes every scheduled execution consult SessionExecutionPolicy with the cloud's
    /// executor flag and name.
    /// </summary>
    public ISessionDeskCloud? Cloud
    {
        get => _cloud;
        init
        {
            _cloud = value;
            if (value is not null)
                Scheduler.ExecutionBlock = (rule, manual) => SessionExecutionPolicy.Block(
                    rule, manual, value.IsExecutor, value.ExecutorName);
        }
    }

    public Func<Task>? PrepareWorkspaceBackup { get; set; }

    // Apply only positions from the caller's reviewed preset snapshot.
    public Func<WindowLayoutDocument, CancellationToken, Task>? RecoverWindowPositions { get; set; }
    public SessionTaskScheduler Scheduler { get; }
    public OrderCommandService? CloseCommands { get; }

    /// <summary>
    /// Optional services decide which scheduled actions can run. Without the three close-related
    /// services, CloseBracket tasks fail at run time rather than at construction.
    /// </summary>
    public SessionDeskController(
        ISessionPlanStore store,
        IQuoteWorkspaceService workspace,
        MainWindowViewModel viewModel,
        OrderCommandService? closeCommands = null,
        TradingObservationService? trading = null,
        PortfolioService? portfolio = null,
        TimeProvider? clock = null)
    {
        Store = store;
        _workspace = workspace;
        _viewModel = viewModel;
        CloseCommands = closeCommands;
        // Construct close only when trading and portfolio snapshots exist together.
        if (closeCommands is not null && trading is not null && portfolio is not null)
            _scheduledClose = new(closeCommands, trading.Store,
                (account, token) => RefreshCloseSnapshotAsync(account, trading, portfolio, token));
        // The first trailing delegate receives each rule and occurrence the scheduler reports. It
        // forwards them to the scheduled-close service, when one exists, before any status is
        // published. The second delegate performs the run and returns its result.
        Scheduler = new(store,
            ExecuteAsync,
            clock,
            null,
            async (rule, occurrence, token) =>
            {
                if (_scheduledClose is not null)
                    await _scheduledClose.ObserveOccurrenceAsync(rule, occurrence, token);
                if (rule.Action is SessionTaskAction.ApplyWindowPositions
                    or SessionTaskAction.BackupWorkstation
                    or SessionTaskAction.CloseBracket)
                {
                    // Publish each runner's own bounded result, not this controller's last event.
                    if (occurrence.State is SessionRunState.Completed or SessionRunState.Failed or SessionRunState.Interrupted)
                    {
                        // LastError is overwritten both here and by the loop, so it holds
                        // whichever failure or finish was written most recently.
                        LastError = $"{rule.Name}: {occurrence.Message}";
                        // Posted rather than set directly, because this callback may run off the
                        // UI thread.
                        Dispatcher.UIThread.Post(() => _viewModel.StatusMessage = Loc.Text("Replay_Session_task_13dd2fa") + occurrence.Message);
                    }
                }
            },
            async (rule, occurrence, token) =>
            {
                // Window positions are applied on the UI thread. The text it returns becomes the
                // run result, and that text is never null when the call succeeds. Other actions
                // leave this null and fall through.
                var publishedCommit = rule.Action == SessionTaskAction.ApplyWindowPositions
                    ? await Dispatcher.UIThread.InvokeAsync(() => ApplyPresetWindowPositionsAsync(
                        rule.PresetId, rule.WindowPositionsFingerprint, token))
                    : null;
                if (publishedCommit is not null)
                    return new(publishedCommit, null);
                if (rule.Action == SessionTaskAction.BackupWorkstation)
                {
                    // WorkstationRoot defaults to an empty string, which counts as unconfigured.
                    if (string.IsNullOrWhiteSpace(WorkstationRoot))
                        throw new InvalidOperationException(Loc.Text("Replay_Workstation_storage_is_not_configured_7ea035a"));
                    // The current workspace is captured as a preset on the UI thread. Its name is
                    // the localized prefix plus the UTC time, formatted with a localized pattern,
                    // and it is handed to the backup service.
                    var captured = await Dispatcher.UIThread.InvokeAsync(() => CapturePresetAsync(
                        Loc.Text("Replay_Workspace_at_scheduled_backup_ab08516")
                        + DateTimeOffset.UtcNow.ToString(Loc.Text("Replay_yyyy_MM_dd_HH_mm_c0c0d69"))));
                    // A new backup service is built for each run from the configured root, the
                    // build version and the application base directory.
                    return await new ScheduledWorkstationBackupService(
                        WorkstationRoot, BuildIdentity.Version, AppContext.BaseDirectory)
                        .ExecuteAsync(rule, occurrence, captured, token);
                }
                if (rule.Action == SessionTaskAction.CloseBracket)
                {
                    if (_scheduledClose is null)
                        throw new InvalidOperationException(Loc.Text("Replay_Scheduled_paper_closure_is_unavailable_in_thi_2131b05"));
                    await _scheduledClose.ExecuteAsync(rule, occurrence, token);
                    return new(Loc.Text("Replay_Completed_2ba6dd8"), null);
                }
                // Every remaining action, including ApplyPreset and Notification, goes through
                // ExecuteAsync on the UI thread. Actions it does not handle surface as its
                // unsupported-action exception.
                await Dispatcher.UIThread.InvokeAsync(() => ExecuteAsync(rule, token));
                return new(Loc.Text("Replay_Completed_2ba6dd8"), null);
            });
    }

    /// <summary>
    /// Reports false as soon as disposal starts, even while the loop task is still winding down.
    /// </summary>
    public bool IsRunning => !_stopping && _loop is { IsCompleted: false };
    public CancellationToken Cancellation => _lifetime.Token;
    /// <summary>
    /// Builds a fresh array on every call. For each runtime entry with a cached calendar, it
    /// replaces the liquid hours, trading hours and time-zone ID and leaves the rest untouched. A
    /// placeholder cache entry holds the instrument's own values, so it changes nothing.
    /// </summary>
    public IReadOnlyList<InstrumentRuntimeState> Instruments
        => _workspace.GetRuntimeSnapshot().Select(state => _calendars.TryGetValue(state.Instrument.StableKey, out var calendar)
                ? state with {
                    Instrument = state.Instrument with {
                        LiquidHours = calendar.Instrument.LiquidHours,
                        TradingHours = calendar.Instrument.TradingHours,
                        TimeZoneId = calendar.Instrument.TimeZoneId }}
                : state).ToArray();
    public string LastError { get; private set; } = "";

    /// <summary>
    /// Requires that both the trading ledger and the portfolio already show the scheduled account.
    /// It then starts a new observe and refresh, records both snapshot generations and waits for
    /// Ready. A later change of account or generation means another load replaced the one being
    /// waited on, so the wait fails.
    /// </summary>
    private static async Task RefreshCloseSnapshotAsync(
        string account, TradingObservationService trading,
        PortfolioService portfolio, CancellationToken token)
    {
        if (trading.Snapshot.Account != account || portfolio.Snapshot.Account != account)
            throw new InvalidOperationException(Loc.Text("Replay_Select_and_load_the_scheduled_account_in_Trad_285c4f9"));
        // Linked to the caller's token so that caller cancellation still ends the wait, and capped
        // at 20 seconds.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(TimeSpan.FromSeconds(20));
        try
        {
            await trading.ObserveAsync(account, timeout.Token);
            await portfolio.RefreshAsync(timeout.Token);
            var tradingGeneration = trading.Snapshot.Generation;
            var portfolioGeneration = portfolio.Snapshot.Generation;
            // Polls every 100 ms until both ledgers report Ready or either fails. The linked
            // 20-second timeout bounds the whole wait, including the observe and refresh calls.
            while (true)
            {
                var ledger = trading.Snapshot;
                var holdings = portfolio.Snapshot;
                if (ledger.Account != account || holdings.Account != account
                    || ledger.Generation != tradingGeneration
                    || holdings.Generation != portfolioGeneration)
                    throw new InvalidOperationException(Loc.Text("Replay_The_selected_account_or_snapshot_changed_duri_3f99857"));
                if (ledger.State == TradingLedgerState.Ready
                    && holdings.State == PortfolioState.Ready)
                    return;
                if (ledger.State is TradingLedgerState.Faulted or TradingLedgerState.Unavailable
                    || holdings.State is PortfolioState.Faulted or PortfolioState.Unavailable)
                    throw new InvalidOperationException(Loc.Text("Replay_The_broker_could_not_complete_fresh_orders_an_9f68f3e"));
                await Task.Delay(100, timeout.Token);
            }
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        {
            throw new InvalidOperationException(Loc.Text("Replay_Fresh_orders_and_portfolio_were_not_completed_be1c312"));
        }
    }

    public void Start()
    {
        lock (_shutdownSync)
        {
            // Once disposal has begun, Start throws instead of reviving the loop. A repeated Start
            // before that is a no-op because of the null-coalescing assignment.
            ObjectDisposedException.ThrowIf(_stopping, this);
            _loop ??= Task.Run(RunAsync);
        }
    }

    public Task<IReadOnlyList<ResolvedInstrument>> FindFutureContractsAsync(
        ResolvedInstrument seed, CancellationToken token)
    {
        RequireConnection();
        return _workspace.FindFutureChainAsync(seed, token);
    }

    public Task<WorkspacePreset> CapturePresetAsync(string name, string? id = null)
        => _viewModel.CaptureWorkspacePresetAsync(id, name);

    /// <summary>
    /// Runs through the scheduler, so a manual preset apply takes the same runner path,
    /// ExecuteAsync's ApplyPreset case, as a scheduled one. It uses the controller's lifetime
    /// token, so only shutdown cancels it.
    /// </summary>
    public Task ApplyPresetAsync(WorkspacePreset preset)
        => Scheduler.RunNowAsync(
            new SessionTaskDefinition
            {
                Name = Loc.Text("Replay_Apply_preset_e3f2b03") + preset.Name,
                Action = SessionTaskAction.ApplyPreset,
                PresetId = preset.Id
            }, Cancellation);

    private async Task ExecuteAsync(SessionTaskDefinition task, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // The instrument is matched case-insensitively against the calendar-overlaid snapshot. It
        // is null when absent and is only checked by the actions that need it.
        var instrument = Instruments.FirstOrDefault(state => state.Instrument.StableKey.Equals(
            task.InstrumentKey, StringComparison.OrdinalIgnoreCase))?.Instrument;
        switch (task.Action)
        {
            case SessionTaskAction.Notification:
                // A blank message falls back to the task name.
                var message = string.IsNullOrWhiteSpace(task.Message) ? task.Name : task.Message;
                await _viewModel.AnnounceSessionTaskAsync(message, token);
                await Store.AppendEventAsync(new DeskEvent
                {
                    Category = DeskEventCategory.Recovery,
                    Source = Loc.Text("Replay_Scheduled_notification_1d876ec"),
                    Message = message
                }, token);
                break;
            case SessionTaskAction.ApplyPreset:
                // The preset list is reread from the store on each run, so a preset deleted after
                // scheduling fails here with a clear error.
                var presets = await Store.ReadPresetsAsync(token);
                var preset = presets.FirstOrDefault(item => item.Id == task.PresetId)
                    ?? throw new InvalidOperationException(Loc.Text("Replay_The_selected_preset_no_longer_exists_ce1a911"));
                await _viewModel.ApplyWorkspacePresetAsync(preset, token);
                break;
            case SessionTaskAction.Subscribe:
                RequireConnection();
                if (instrument is null)
                    throw new InvalidOperationException(Loc.Text("Replay_The_instrument_is_not_in_the_current_workspac_dd8f2c9"));
                // Subscribes unless an entry for this key is already subscribed and not stale, so
                // a stale subscription is renewed.
                if (!Instruments.Any(state => state.Instrument.StableKey == instrument.StableKey
                    && state.IsSubscribed && !state.IsStale))
                    await _workspace.SubscribeAsync(instrument, token);
                break;
            case SessionTaskAction.Unsubscribe:
                RequireConnection();
                if (instrument is null)
                    throw new InvalidOperationException(Loc.Text("Replay_The_instrument_is_not_in_the_current_workspac_dd8f2c9"));
                // Unsubscribes only when an entry for this key is currently subscribed, so
                // repeating the task is harmless.
                if (Instruments.Any(state => state.Instrument.StableKey == instrument.StableKey
                    && state.IsSubscribed))
                    await _workspace.UnsubscribeAsync(instrument.StableKey, token);
                break;
            case SessionTaskAction.RefreshDaily:
                RequireConnection();
                if (instrument is null)
                    throw new InvalidOperationException(Loc.Text("Replay_The_instrument_is_not_in_the_current_workspac_dd8f2c9"));
                // Requests 21 days of daily TRADES bars for regular trading hours, ending now, in
                // the instrument's possibly overlaid time zone.
                var backfill = await _workspace.BackfillHistoricalRealtimeBarsAsync(instrument, new HistoricalRealtimeBarBackfillRequest
                {
                    InstrumentKey = instrument.StableKey,
                    TimeZoneId = instrument.TimeZoneId,
                    BarSize = "1 day",
                    Duration = TimeSpan.FromDays(21),
                    EndTimestampUtc = DateTimeOffset.UtcNow,
                    WhatToShow = "TRADES",
                    UseRegularTradingHours = true,
                    Reason = "scheduled-daily-history"
                }, token);
                // An empty backfill counts as a failed run rather than a silent success.
                if (backfill.BarCount == 0)
                    throw new InvalidOperationException(Loc.Text("Replay_No_daily_bars_returned_df18ae6"));
                break;
            default:
                throw new InvalidOperationException(Loc.Text("Replay_Unsupported_task_action_0422071"));
        }
    }

    private void RequireConnection()
    {
        // Checked before each broker call, so a disconnected session fails the task immediately
        // instead of waiting on the broker.
        if (_workspace.Session.State != BrokerConnectionState.Connected)
            throw new InvalidOperationException(Loc.Text("Replay_The_broker_is_not_connected_701c186"));
    }

    private async Task RefreshCalendarsAsync()
    {
        // Skipped while disconnected. Cached entries then stay as they are and keep overlaying the
        // snapshot.
        if (_workspace.Session.State != BrokerConnectionState.Connected)
            return;
        var plan = await Store.LoadPlanAsync(Cancellation);
        // Only enabled tasks with an instrument key count, and of those only tasks that either use
        // a non-local-time trigger or require a trading day.
        var required = plan.Tasks
            .Where(task => task.Enabled && (task.Trigger != SessionTaskTrigger.LocalTime || task.RequireTradingDay))
            .Select(task => task.InstrumentKey).Where(key => key.Length > 0)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var state in _workspace.GetRuntimeSnapshot().Where(state => required.Contains(state.Instrument.StableKey)))
        {
            var now = DateTimeOffset.UtcNow;
            // An unexpired entry is reused. For example, a success at 10:00 is reused until 11:00.
            if (_calendars.TryGetValue(state.Instrument.StableKey, out var cached) && cached.RefreshedAt > now)
                continue;
            // Share one near-expiry observation across concurrently resumed tasks.
            _calendars[state.Instrument.StableKey] = (state.Instrument, now.AddMinutes(5));
            try
            {
                // Each resolve is limited to 30 seconds and is also cancelled by controller
                // shutdown. Instruments are refreshed one after another.
                using var request = CancellationTokenSource.CreateLinkedTokenSource(Cancellation);
                request.CancelAfter(TimeSpan.FromSeconds(30));
                var refreshed = await _workspace.ResolveAsync(state.Instrument, request.Token);
                // The replacement must name the session contract that requested it.
                if (refreshed.StableKey != state.Instrument.StableKey)
                    throw new InvalidOperationException(Loc.Text("Replay_Calendar_refresh_resolved_a_different_contrac_5df203c"));
                _calendars[state.Instrument.StableKey] = (refreshed, now.AddHours(1));
            }
            catch (Exception exception) when (!Cancellation.IsCancellationRequested)
            {
                await Store.AppendEventAsync(new DeskEvent
                {
                    Category = DeskEventCategory.Time,
                    Level = DeskEventLevel.Error,
                    Source = "Calendar",
                    InstrumentKey = state.Instrument.StableKey,
                    Message = Loc.Format("Replay_Calendar_refresh_unavailable_for_0_1_acaec6b",
                        state.Instrument.DisplaySymbol, ReplayLocalization.Text(exception.Message))
                }, Cancellation);
            }
        }
    }
    private async Task RunAsync()
    {
        // The first tick arrives 30 seconds after Start. When the lifetime token is cancelled,
        // WaitForNextTickAsync throws, and that exception ends the loop, as DisposeCoreAsync
        // expects.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(30));
        var token = _lifetime.Token;
        while (await timer.WaitForNextTickAsync(token))
        {
            try
            {
                // Calendars are refreshed before each tick so the scheduler sees current trading
                // hours. The task is stored so disposal can await it.
                _calendarRefresh = RefreshCalendarsAsync();
                await _calendarRefresh;
                await Scheduler.TickAsync(Instruments, token);
            }
            catch (Exception exception) when (!token.IsCancellationRequested)
            {
                LastError = exception.Message;
                await Store.AppendEventAsync(new DeskEvent
                {
                    Category = DeskEventCategory.Recovery,
                    Level = DeskEventLevel.Error,
                    Source = "Session",
                    Message = Loc.Text("Replay_Session_plan_98ae09a") + ReplayLocalization.Text(exception.Message)
                }, token);
                Dispatcher.UIThread.Post(() => _viewModel.StatusMessage = Loc.Text("Replay_Session_plan_98ae09a") + ReplayLocalization.Text(exception.Message));
            }
        }
    }

    public ValueTask DisposeAsync()
    {
        lock (_shutdownSync)
        {
            // Set under the lock that Start also takes, so no new loop can start after this point.
            _stopping = true;
            // Share one shutdown so Close and an explicit caller reuse its cancellation and result.
            if (_disposeTask is null || _disposeTask.IsFaulted)
                _disposeTask = DisposeCoreAsync();
            return new(_disposeTask);
        }
    }

    private async Task DisposeCoreAsync()
    {
        // Run scheduler shutdown beside loop cancellation, then observe both before returning.
        var schedulerShutdown = Scheduler.ShutdownAsync();
        await _lifetime.CancelAsync();
        try
        {
            // The loop ends by its cancellation; that is its normal end here.
            if (_loop is not null)
                try { await _loop; }
                catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
            if (_calendarRefresh is not null)
            {
                // Requests use linked work tokens and must observe broker cancellation before disposal.
                try { await _calendarRefresh; }
                catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { return; }
            }
        }
        finally { await schedulerShutdown; }
    }

    /// <summary>
    /// Linking the caller's token with the controller lifetime lets either one cancel the apply.
    /// Verification guarantees that RecoverWindowPositions is set before it is called.
    /// </summary>
    public async Task<string> ApplyPresetWindowPositionsAsync(
        string presetId, string reviewedFingerprint, CancellationToken token)
    {
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(token, Cancellation);
        token = lifetime.Token;
        // Resolve the exact reviewed preset before mutating the desk layout.
        var preset = await VerifyPresetWindowPositionsAsync(presetId, reviewedFingerprint, token);
        await RecoverWindowPositions!(preset.Layout.Window, token);
        var message = Loc.Format("Replay_Window_positions_applied_from_0_Existing_wind_df80720", preset.Name);
        // Once positions are applied, a failure to record the event, including cancellation, is
        // appended to the returned message instead of being thrown.
        try
        {
            await Store.AppendEventAsync(new DeskEvent
            {
                Category = DeskEventCategory.Recovery,
                Source = Loc.Text("Replay_Preset_window_positions_c60071a"),
                Message = message
            }, token);
            return message;
        }
        catch (Exception exception)
        {
            // The layout is already published, so keep the committed operation usable.
            return message
                + Loc.Text("Replay_The_event_could_not_be_recorded_e4a355b") + ReplayLocalization.Text(exception.Message);
        }
    }

    /// <summary>
    /// Confirms that the window positions still match the fingerprint the user reviewed, comparing
    /// without regard to case. It also needs the recovery delegate to be set. SingleOrDefault
    /// throws if two presets share the ID, so an ambiguous match fails instead of picking one.
    /// </summary>
    public async Task<WorkspacePreset> VerifyPresetWindowPositionsAsync(
        string presetId, string reviewedFingerprint, CancellationToken token)
    {
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(token, Cancellation);
        token = lifetime.Token;
        token.ThrowIfCancellationRequested();
        if (RecoverWindowPositions is null)
            throw new InvalidOperationException(Loc.Text("Replay_Open_Presets_from_the_main_desk_to_apply_wind_1a33999"));
        var preset = (await Store.ReadPresetsAsync(token)).SingleOrDefault(item => item.Id == presetId)
            ?? throw new InvalidOperationException(Loc.Text("Replay_The_selected_preset_no_longer_exists_Reload_P_02265cb"));
        if (!string.Equals(PresetWindowPositionReadout.Fingerprint(preset.Layout.Window),
            reviewedFingerprint, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException(Loc.Text("Replay_The_preset_s_saved_positions_changed_Reload_P_7501219"));
        // Checked again after the store read, so a cancellation during the read does not return a
        // preset.
        token.ThrowIfCancellationRequested();
        return preset;
    }
}
