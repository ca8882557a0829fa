/*
 * Schedules and runs desk session tasks against the broker workspace and the main window view
 * model. Start launches a one-second loop. On each tick the loop starts a calendar refresh if none
 * is in flight, then asks the scheduler to process due tasks. Hooks passed to the scheduler route
 * each action to one of several handlers: preset application, subscription changes, daily
 * backfill, workstation backup, window-position recovery or paper-position closure. View-model
 * work is marshalled onto the UI dispatcher. Refreshed trading calendars live in a shared cache
 * that Instruments overlays on every runtime snapshot. DisposeAsync sets the stopping flag,
 * cancels the lifetime token, and awaits the loop, the calendar refresh and the scheduler
 * shutdown.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

/// <summary>Coordinates the workspace, scheduler and bounded historical backfill tasks.</summary>
public sealed class SessionDeskController : IAsyncDisposable
{
    private readonly IQuoteWorkspaceService _workspace;
    /// <summary>
    /// Cancelled only by DisposeCoreAsync. The loop's timer, the calendar refresh, ApplyPresetAsync
    /// and the preset and quote layout methods all link to it, so shutdown aborts their in-flight
    /// work.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    private readonly MainWindowViewModel _viewModel;
    /// <summary>
    /// Taken by Start and DisposeAsync so that a loop cannot be created after stopping has been
    /// set, and so that concurrent disposers share a single dispose task.
    /// </summary>
    private readonly object _shutdownSync = new();
    /// <summary>
    /// Calendar cache keyed case-insensitively by stable key. Each entry holds the last resolved
    /// instrument and the earliest time it may be refreshed again. A five-minute placeholder is
    /// written before resolving, and a successful resolve replaces it with a one-hour entry.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<
        string,
        (ResolvedInstrument Instrument, DateTimeOffset NextRefreshUtc)> _calendars =
        new(StringComparer.OrdinalIgnoreCase);
    private Task? _loop;
    private Task? _disposeTask;
    /// <summary>
    /// Volatile because IsRunning reads it without taking the shutdown lock.
    /// </summary>
    private volatile bool _stopping;
    /// <summary>
    /// Keeps at most one calendar refresh in flight. The loop replaces it only after it completes,
    /// and disposal awaits the last one.
    /// </summary>
    private Task? _calendarRefresh;
    private readonly ScheduledCloseService? _scheduledClose;

    public ISessionPlanStore Store { get; }
    public MainWindowViewModel WorkspaceViewModel => _viewModel;
    public string LastError { get; private set; } = "";
    public BrokerSessionSnapshot BrokerSession => _workspace.Session;
    public string? WorkstationRoot { get; init; }
    public Func<Task>? PrepareWorkspaceBackup { get; set; }
    public Func<WindowLayoutDocument, CancellationToken, Task>? RecoverWindowPositions { get; set; }
    public Func<string, CancellationToken, Task<string>>? CaptureQuoteCardSet { get; set; }
    public Func<string, string, CancellationToken, Task<string>>? ApplyQuoteCardSet { get; set; }

    public SessionTaskScheduler Scheduler { get; }
    public OrderCommandService? CloseCommands { get; }
    /// <summary>
    /// Reports false as soon as disposal begins, even while the loop task is still winding down.
    /// </summary>
    public bool IsRunning => !_stopping && _loop is { IsCompleted: false };
    public CancellationToken Cancellation => _lifetime.Token;
    /// <summary>
    /// Builds a new array on every read. For each runtime state whose key is cached, only the
    /// liquid hours, trading hours and time zone are taken from the cached instrument; all other
    /// fields come from the live snapshot.
    /// </summary>
    public IReadOnlyList<InstrumentRuntimeState> Instruments =>
        _workspace.GetRuntimeSnapshot()
            .Select(state => _calendars.TryGetValue(state.Instrument.StableKey, out var fresh)
                ? state with { Instrument = state.Instrument with {
                    LiquidHours = fresh.Instrument.LiquidHours,
                    TradingHours = fresh.Instrument.TradingHours,
                    TimeZoneId = fresh.Instrument.TimeZoneId } }
                : state)
            .ToArray();

    public SessionDeskController(ISessionPlanStore store, IQuoteWorkspaceService workspace,
        MainWindowViewModel viewModel, OrderCommandService? closeCommands = null,
        TradingObservationService? trading = null, PortfolioService? portfolio = null,
        TimeProvider? clock = null)
    {
        Store = store; _workspace = workspace; _viewModel = viewModel; CloseCommands = closeCommands;
        // Scheduled closing exists only when all three services are supplied. Without it,
        // ClosePaperPositions rules throw when they execute.
        if (closeCommands is not null && trading is not null && portfolio is not null)
        {
            this._scheduledClose = new ScheduledCloseService(
                closeCommands, trading.Store,
                async (account, token) =>
                {
                    await RefreshCloseSnapshotAsync(account, trading, portfolio, token);
                },
                clock: null);
        }
        // ExecuteAsync is the plain action runner. The two named hooks add pre-occurrence
        // observation and per-action routing.
        Scheduler = new SessionTaskScheduler(store, ExecuteAsync, clock,
            null,
            beforeDueTaskAsync: async (rule, occurrence, token) =>
                {
                    // Every due occurrence, whatever its action, is shown to the scheduled close
                    // service before any status handling.
                    if (_scheduledClose is not null)
                    {
                        await _scheduledClose.ObserveOccurrenceAsync(rule, occurrence, token);
                    }

                    // The pattern combinators bind tighter than &&, so the test reads as one of
                    // three actions and one of three terminal states. In that case, for example, a
                    // rule named "Backup" that completes with message "Done" sets LastError to
                    // "Backup: Done" even on success. Post queues the status update without
                    // waiting for the UI thread.
                    if (rule.Action is SessionTaskAction.ClosePaperPositions
                            or SessionTaskAction.PrepareWorkstationBackup
                            or SessionTaskAction.RevalidatePresetWindowPositions
                        && occurrence.State is SessionRunState.Complete
                            or SessionRunState.NeedsAttention
                            or SessionRunState.Failed)
                    {
                        LastError = $"{rule.Name}: {occurrence.Message}";
                        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                            this._viewModel.StatusMessage = $"Session task: {occurrence.Message}");
                    }
                },
            executeOccurrenceAsync: async (rule, occurrence, token) =>
                {
                    // Window positions run on the UI thread, and their message becomes the result.
                    // Backup returns its own result. Closing runs on the calling thread. Every
                    // other action goes through ExecuteAsync on the UI thread, and those fall
                    // through to "Completed.".
                    switch (rule.Action)
                    {
                        case SessionTaskAction.RevalidatePresetWindowPositions:
                            return new SessionActionResult(await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(
                                () => ApplyPresetWindowPositionsAsync(
                                    rule.PresetId,
                                    rule.WindowPositionsFingerprint,
                                    token)), null);
                        case SessionTaskAction.PrepareWorkstationBackup:
                            return await ExecuteWorkstationBackupAsync(rule, occurrence, token);
                        case SessionTaskAction.ClosePaperPositions:
                            // Throwing leaves the failure to be recorded by the scheduler like any
                            // other failed action.
                            if (_scheduledClose is null)
                            {
                                throw new InvalidOperationException(
                                    "Scheduled paper closure is unavailable in this runtime.");
                            }

                            await _scheduledClose.ExecuteAsync(rule, occurrence, token);
                            break;
                        default:
                            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(
                                () => ExecuteAsync(rule, token));
                            break;
                    }

                    return new SessionActionResult("Completed.", null);
                });
    }

    /// <summary>
    /// Requires a configured WorkstationRoot. It captures the current desk as a preset on the UI
    /// thread, with a UTC minute stamp in its name, then hands that preset to a persistence service
    /// created for this run.
    /// </summary>
    private async Task<SessionActionResult> ExecuteWorkstationBackupAsync(
        SessionTaskDefinition rule, SessionOccurrence occurrence, CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(this.WorkstationRoot))
        {
            throw new InvalidOperationException("Workstation storage is not configured.");
        }

        // Prepares the current desk on the UI thread and binds it to this schedule occurrence.
        var preset = await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(
            () => CapturePresetAsync(
                "Workspace at scheduled backup " + DateTimeOffset.UtcNow.ToString("yyyy-MM-dd HH:mm")));
        // The service receives the storage root, the build version and the application base
        // directory.
        var service = new TALRIVO.Persistence.ScheduledWorkstationBackupService(
            this.WorkstationRoot, BuildIdentity.Version, AppContext.BaseDirectory);
        return await service.ExecuteAsync(rule, occurrence, preset, token);
    }

    /// <summary>
    /// Requires that both Trading and Portfolio already show the scheduled account. It triggers a
    /// fresh observation and refresh, then polls every 100 ms until both report Current. The whole
    /// wait is capped at twenty seconds by a linked token. When the caller cancels, the filter
    /// below is false and the cancellation propagates unchanged. Only the timeout becomes an
    /// InvalidOperationException.
    /// </summary>
    private static async Task RefreshCloseSnapshotAsync(string account, TradingObservationService trading,
        PortfolioService portfolio, CancellationToken token)
    {
        if (trading.Snapshot.Account != account || portfolio.Snapshot.Account != account)
        {
            throw new InvalidOperationException(
                "Select and load the scheduled account in Trading and Portfolio before its due time.");
        }

        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(TimeSpan.FromSeconds(20));
        try
        {
            await trading.ObserveAsync(account, timeout.Token);
            await portfolio.RefreshAsync(timeout.Token);
            // Generations are captured after both refreshes return. A later change means another
            // load replaced a snapshot, so closing would act on data not fetched for this request.
            var tradingGeneration = trading.Snapshot.Generation;
            var portfolioGeneration = portfolio.Snapshot.Generation;
            while (true)
            {
                var orders = trading.Snapshot; var position = portfolio.Snapshot;
                if (orders.Account != account || position.Account != account
                    || orders.Generation != tradingGeneration || position.Generation != portfolioGeneration)
                {
                    throw new InvalidOperationException(
                        "The selected account or snapshot changed during scheduled closure.");
                }

                if (orders.State == TradingLedgerState.Current
                    && position.State == PortfolioState.Current)
                {
                    return;
                }

                // Stale or Unavailable are treated as final for this attempt, rather than polled
                // until the timeout.
                if (orders.State is TradingLedgerState.Unavailable or TradingLedgerState.Stale
                    || position.State is PortfolioState.Unavailable or PortfolioState.Stale)
                {
                    throw new InvalidOperationException(
                        "The broker could not complete fresh orders and portfolio for scheduled closure.");
                }

                // Uses the timeout token so that the twenty-second cap also ends the wait between
                // polls.
                await Task.Delay(100, timeout.Token);
            }
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        {
            throw new InvalidOperationException(
                "Fresh orders and portfolio were not completed within twenty seconds. Review the pending state.");
        }
    }

    /// <summary>
    /// Idempotent. The null-coalescing assignment creates a single loop on the thread pool, and a
    /// call after DisposeAsync throws ObjectDisposedException.
    /// </summary>
    public void Start()
    {
        lock (_shutdownSync)
        {
            ObjectDisposedException.ThrowIf(_stopping, this);
            _loop ??= Task.Run(RunAsync);
        }
    }

    /// <summary>
    /// The connection check runs synchronously, so a disconnected broker throws to the caller
    /// rather than inside the returned task.
    /// </summary>
    public Task<IReadOnlyList<ResolvedInstrument>> FindFutureContractsAsync(
        ResolvedInstrument seed, CancellationToken token)
    {
        RequireConnection();
        return _workspace.FindFutureChainAsync(seed, token);
    }

    public Task<WorkspacePreset> CapturePresetAsync(string name, string? id = null)
        => _viewModel.CapturePresetAsync(name, id);

    /// <summary>
    /// Builds a one-off ApplyPreset definition and runs it through the scheduler under the
    /// controller's lifetime token, instead of applying the preset directly.
    /// </summary>
    public Task ApplyPresetAsync(WorkspacePreset preset)
        => Scheduler.RunNowAsync(new SessionTaskDefinition
        {
            Name = "Apply preset " + preset.Name,
            Action = SessionTaskAction.ApplyPreset,
            PresetId = preset.Id,
        }, this.Cancellation);

    /// <summary>
    /// The instrument is looked up case-insensitively among the calendar-overlaid Instruments. It
    /// is null when the key is absent, and only the instrument actions reject null. Notify and
    /// ApplyPreset do not require a broker connection.
    /// </summary>
    private async Task ExecuteAsync(SessionTaskDefinition task, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var instrument = Instruments.FirstOrDefault(state =>
            state.Instrument.StableKey.Equals(task.InstrumentKey,
                StringComparison.OrdinalIgnoreCase))?.Instrument;
        switch (task.Action)
        {
            case SessionTaskAction.Notify:
                // A blank or whitespace message falls back to the task name, so the announcement
                // is never empty.
                var message = string.IsNullOrWhiteSpace(task.Message) ? task.Name : task.Message;
                await _viewModel.AnnounceSessionTaskAsync(message, token); await Store.AppendEventAsync(new DeskEvent
                {
                    Category = DeskEventCategory.Session, Source = "Scheduled notification", Message = message,
                }, token); break;
            case SessionTaskAction.ApplyPreset:
                var presets = await Store.ReadPresetsAsync(token);
                // A preset deleted after the rule was saved makes the task fail instead of
                // silently doing nothing.
                var selected = presets.FirstOrDefault(item => item.Id == task.PresetId) ?? throw new InvalidOperationException("The selected preset no longer exists.");
                await _viewModel.ApplyWorkspacePresetAsync(selected, token);
                break;
            case SessionTaskAction.SubscribeInstrument:
                RequireConnection();
                if (instrument is null) throw new InvalidOperationException("The instrument is not in the current workspace.");
                // Subscribes only when there is no live, non-stale subscription. A stale
                // subscription is therefore subscribed again.
                if (!Instruments.Any(state => state.Instrument.StableKey == instrument.StableKey && state.IsSubscribed && !state.IsStale))
                    await _workspace.SubscribeAsync(instrument, token); break;
            case SessionTaskAction.UnsubscribeInstrument:
                RequireConnection();
                if (instrument is null) throw new InvalidOperationException("The instrument is not in the current workspace.");
                // Unsubscribes only when currently subscribed, so repeated runs are no-ops.
                if (Instruments.Any(state => state.Instrument.StableKey == instrument.StableKey && state.IsSubscribed))
                    await _workspace.UnsubscribeAsync(instrument.StableKey, token); break;
            case SessionTaskAction.BackfillDailyBars:
                RequireConnection();
                if (instrument is null) throw new InvalidOperationException("The instrument is not in the current workspace.");
                // Requests 21 days of daily trade bars ending now, restricted to regular trading
                // hours and using the instrument's overlaid time zone. An empty result counts as
                // failure.
                var result = await _workspace.BackfillHistoricalRealtimeBarsAsync(instrument,
                    new HistoricalRealtimeBarBackfillRequest
                    {
                        InstrumentKey = instrument.StableKey,
                        TimeZoneId = instrument.TimeZoneId,
                        BarSize = "1 day",
                        Duration = TimeSpan.FromDays(21),
                        EndTimestampUtc = DateTimeOffset.UtcNow,
                        WhatToShow = "TRADES",
                        UseRegularTradingHours = true,
                        Reason = "scheduled-daily-history",
                    }, token);
                if (result.BarCount == 0)
                    throw new InvalidOperationException("No daily bars returned.");
                break;
            default:
                throw new InvalidOperationException("Unsupported task action.");
        }
    }

    private void RequireConnection()
    {
        if (_workspace.Session.State != BrokerConnectionState.Connected)
            throw new InvalidOperationException("The broker is not connected.");
    }

    /// <summary>Softly refreshes only active-rule instruments connected in this workspace.</summary>
    private async Task RefreshCalendarsAsync()
    {
        // Returns without touching the cache while disconnected, so existing entries keep their
        // expiry.
        if (_workspace.Session.State != BrokerConnectionState.Connected) return;
        var plan = await Store.LoadPlanAsync(Cancellation);
        // Only enabled rules that repeat, or one-off rules that require a trading day, need
        // calendars. Blank keys are dropped. For example, an enabled Once rule for "ES" without
        // RequireTradingDay does not cause ES to be refreshed.
        var required = plan.Tasks.Where(task => task.Enabled
                && (task.Trigger != SessionTaskTrigger.Once || task.RequireTradingDay))
            .Select(task => task.InstrumentKey)
            .Where(key => key.Length > 0)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var state in _workspace.GetRuntimeSnapshot().Where(state => required.Contains(state.Instrument.StableKey)))
        {
            var now = DateTimeOffset.UtcNow;
            // Throttle: skips any instrument whose next refresh time is still in the future.
            if (_calendars.TryGetValue(state.Instrument.StableKey, out var cached)
                && cached.NextRefreshUtc > now)
            {
                continue;
            }

            // The placeholder is written before resolving, so a failure leaves a five-minute
            // back-off. A failure at 10:00 retries no earlier than 10:05, while a success at 10:00
            // waits until 11:00.
            _calendars[state.Instrument.StableKey] = (state.Instrument, now.AddMinutes(5));
            try
            {
                // Each resolve is capped at 30 seconds and also stops on shutdown.
                using var request = CancellationTokenSource.CreateLinkedTokenSource(Cancellation);
                request.CancelAfter(TimeSpan.FromSeconds(30));
                var resolved = await _workspace.ResolveAsync(state.Instrument, request.Token);
                // A resolve that returns another contract is rejected, which leaves the
                // placeholder and its five-minute back-off in place.
                if (resolved.StableKey != state.Instrument.StableKey)
                {
                    throw new InvalidOperationException(
                        "Calendar refresh resolved a different contract.");
                }

                _calendars[state.Instrument.StableKey] = (resolved, now.AddHours(1));
            }
            catch (Exception exception) when (!Cancellation.IsCancellationRequested)
            {
                // Failures other than shutdown cancellation are logged as a calendar warning
                // instead of stopping the refresh of the remaining instruments.
                await Store.AppendEventAsync(new DeskEvent
                {
                    Category = DeskEventCategory.Calendar,
                    Level = DeskEventLevel.Warning,
                    Source = "Calendar",
                    InstrumentKey = state.Instrument.StableKey,
                    Message = $"Calendar refresh unavailable for {state.Instrument.DisplaySymbol}: {exception.Message}",
                }, Cancellation);
            }
        }
    }

    /// <summary>
    /// Ticks once per second. WaitForNextTickAsync throws on lifetime cancellation, and that
    /// exception ends the loop; DisposeCoreAsync swallows it. The calendar refresh is started but
    /// not awaited, so a slow resolve does not delay due tasks.
    /// </summary>
    private async Task RunAsync()
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        while (await timer.WaitForNextTickAsync(Cancellation))
        {
            if (_calendarRefresh is null || _calendarRefresh.IsCompleted)
            {
                _calendarRefresh = RefreshCalendarsAsync();
            }
            try
            {
                // When a backup-preparation callback is set, the scheduler overload receives a
                // wrapper. The wrapper checks its token and then runs the callback on the UI
                // thread at normal priority.
                if (this.PrepareWorkspaceBackup is null)
                {
                    await this.Scheduler.ProcessDueAsync(this.Cancellation);
                }
                else
                {
                    await this.Scheduler.ProcessDueAsync(
                        own =>
                        {
                            own.ThrowIfCancellationRequested();
                            return Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(
                                () => this.PrepareWorkspaceBackup(), Avalonia.Threading.DispatcherPriority.Normal);
                        },
                        this.Cancellation);
                }
            }
            catch (Exception exception)
            {
                // Any processing failure is recorded and posted to the status bar, and the loop
                // continues on the next tick.
                LastError = exception.Message;
                Avalonia.Threading.Dispatcher.UIThread.Post(() => _viewModel.StatusMessage = $"Session plan: {exception.Message}");
            }
        }
    }

    /// <summary>
    /// Sets stopping under the lock so Start can no longer create a loop. Every caller receives the
    /// same dispose task, and that task is recreated only if the previous one faulted.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        lock (_shutdownSync)
        {
            _stopping = true;
            if (_disposeTask is null || _disposeTask.IsFaulted)
            {
                _disposeTask = DisposeCoreAsync();
            }
            return new ValueTask(_disposeTask);
        }
    }

    private async Task DisposeCoreAsync()
    {
        // Start the scheduler shutdown first, then await both terminal tasks so either failure is observed.
        var schedulerShutdown = Scheduler.ShutdownAsync();
        // Cancelling ends the timer loop and every linked operation. The catches below swallow
        // cancellation only because the lifetime is cancelled. Any other failure propagates after
        // the finally block has awaited the scheduler shutdown.
        await _lifetime.CancelAsync();
        try
        {
            if (_loop is not null)
            {
                try { await _loop; }
                catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
            }
            if (_calendarRefresh is not null)
            {
                try { await _calendarRefresh; }
                catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
            }
        }
        finally { await schedulerShutdown; }
    }

    /// <summary>
    /// Links the caller's token to the lifetime token and verifies the preset before recovering
    /// windows. The verification has already rejected a missing RecoverWindowPositions delegate. A
    /// failure to record the event does not fail the operation; its text is appended to the
    /// returned message.
    /// </summary>
    public async Task<string> ApplyPresetWindowPositionsAsync(string presetId,
        string reviewedFingerprint, CancellationToken token)
    {
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(token, Cancellation);
        token = lifetime.Token;
        var preset = await VerifyPresetWindowPositionsAsync(presetId, reviewedFingerprint, token);
        await RecoverWindowPositions!(preset.Layout.Window, token);
        var message = "Window positions applied from " + preset.Name +
            ". Existing windows remain open; startup reopening and workspace settings are kept.";
        try
        {
            await Store.AppendEventAsync(new DeskEvent
            {
                Category = DeskEventCategory.Session, Source = "Preset window positions", Message = message,
            }, token);
        }
        catch (Exception failure)
        {
            message += " The event could not be recorded: " + failure.Message;
        }

        return message;
    }

    /// <summary>
    /// Rejects the preset unless the fingerprint of its stored window layout matches the one the
    /// user reviewed, compared case-insensitively. A layout changed after review therefore cannot
    /// be applied. Cancellation is checked again before returning.
    /// </summary>
    public async Task<WorkspacePreset> VerifyPresetWindowPositionsAsync(string presetId,
        string reviewedFingerprint, CancellationToken token)
    {
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(token, Cancellation);
        token = lifetime.Token;
        token.ThrowIfCancellationRequested();
        if (RecoverWindowPositions is null) throw new InvalidOperationException(
            "Open Presets from the main desk to apply window positions.");
        var presets = await Store.ReadPresetsAsync(token);
        var preset = presets.SingleOrDefault(item => item.Id == presetId)
            ?? throw new InvalidOperationException("The selected preset no longer exists. Reload Presets.");
        if (!string.Equals(PresetWindowPositionReadout.Fingerprint(preset.Layout.Window),
            reviewedFingerprint, StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException(
            "The preset's saved positions changed. Reload Presets and review them again.");
        token.ThrowIfCancellationRequested();
        return preset;
    }

    /// <summary>
    /// Set by the hosting view so that preset layouts can be adopted. While it is null,
    /// AdoptPresetQuoteCardSetAsync throws.
    /// </summary>
    public Func<string, string, QuoteCardSet, string, CancellationToken, Task<string>>?
        AdoptQuoteCardSet { get; set; }

    public async Task<string> AdoptPresetQuoteCardSetAsync(string presetId, string region,
        string fingerprint, CancellationToken token)
    {
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(token, Cancellation);
        token = lifetime.Token;
        token.ThrowIfCancellationRequested();
        // The region is normalised first, so the layout lookup and the fingerprint both use the
        // same canonical region.
        region = QuoteCardSetLayouts.Region(region);
        var adopt = AdoptQuoteCardSet ?? throw new InvalidOperationException(
            "Open Quote layouts from the main desk to adopt a preset layout.");
        var presets = await Store.ReadPresetsAsync(token);
        var preset = presets.SingleOrDefault(item => item.Id == presetId)
            ?? throw new InvalidOperationException("The selected preset no longer exists. Reload Presets.");
        var candidate = QuoteCardSetLayouts.Normalize(preset.Layout.Window.QuoteCardSets);
        var layout = QuoteCardSetLayouts.Get(candidate, region)
            ?? throw new InvalidOperationException("The selected preset has no saved layout for this region. Reload and review again.");
        // The fingerprint covers the preset id, the region, the preset layout, the current
        // destination set and the desk's instrument keys. It is compared as an exact string, so
        // any change since review aborts before adopt runs.
        if (QuoteCardSetReadout.AdoptionFingerprint(preset.Id, region, layout,
            WorkspaceViewModel.GetQuoteCardSet(region),
            WorkspaceViewModel.Instruments.Select(card => card.Instrument.StableKey)) != fingerprint)
        {
            throw new InvalidOperationException(
                "The preset quote layout, local destination or desk instruments changed. Reload and review again.");
        }

        token.ThrowIfCancellationRequested();
        var presetName = preset.Name;
        // The adopt result is prefixed with the preset name, and that combined text is what gets
        // logged and returned.
        var message = "From " + presetName + ": " + await adopt(region, preset.Id, layout, fingerprint, token);
        try
        {
            await Store.AppendEventAsync(new DeskEvent
            {
                Category = DeskEventCategory.Session,
                Source = "Preset quote layouts",
                Message = message,
            }, token);
        }
        catch (Exception failure) { message += " The event could not be recorded: " + failure.Message; }
        return message;
    }

    /// <summary>
    /// A capture stores the current region's cards. An apply requires the fingerprint the user
    /// reviewed, and a null fingerprint throws before ApplyQuoteCardSet is called. A missing
    /// delegate throws in either case. An event-log failure is appended to the returned message
    /// rather than thrown.
    /// </summary>
    public async Task<string> ChangeQuoteCardSetAsync(string region, bool capture, string? fingerprint,
        CancellationToken token)
    {
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(token, Cancellation);
        token = lifetime.Token;
        token.ThrowIfCancellationRequested();
        region = QuoteCardSetLayouts.Region(region);
        string message = capture
            ? await (CaptureQuoteCardSet ?? throw new InvalidOperationException(
                "Open Quote layouts from the main desk."))(region, token)
            : await (ApplyQuoteCardSet ?? throw new InvalidOperationException(
                "Open Quote layouts from the main desk."))(
                    region, fingerprint ?? throw new InvalidOperationException(
                        "Review the saved quote layout first."), token);
        try
        {
            await Store.AppendEventAsync(new DeskEvent
            {
                Category = DeskEventCategory.Session,
                Source = "Quote card layouts",
                Message = message,
            }, token);
        }
        catch (Exception failure) { message += " The event could not be recorded: " + failure.Message; }
        return message;
    }
}
