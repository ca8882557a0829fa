using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;

namespace TALRIVO.Collector.Desktop;

/// <summary>
/// The Collector's window: the session queue with its live progress, the archive calendar, the
/// settings and the one-instrument test, over one collection loop that claims sessions from the
/// backend and downloads them from TWS / IB Gateway. Started in the tray it collects at once;
/// opened in front it starts paused.
/// </summary>
public sealed class CollectorWindow : Window
{
    /// <summary>
    /// SpecialFolderOption.Create makes the local application data folder if it does not exist yet;
    /// every file of the Collector lives under this folder.
    /// </summary>
    private static readonly string Data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TALRIVO.v4", "market-collector");
    private static readonly string CheckpointPath = Path.Combine(Data, "checkpoint.json");
    private readonly ICollectionBackend _backend = new CollectorApiClient(Data);
    private readonly CollectionProgressView _progress = new();
    private readonly CollectionQueueView _queue;
    private readonly CollectionHistoryView _history = new();
    private readonly CollectorSettingsView _settings = new();
    private readonly CollectorDiagnosticView _diagnostic = new();
    private readonly CollectorUpdateOverlay _overlay = new();
    private readonly CollectorUpdateController _updates;
    private readonly CollectorUpdateSafety _safety = new();
    private readonly CollectionRequestWindowGate _window = new();
    private readonly CollectionProgressEstimator _estimator = new();
    private readonly TextBlock _status = CollectorStyle.Text("Starting…", 13);
    private readonly TextBlock _update = CollectorStyle.Text("", 12);
    private readonly Button _pause = CollectorStyle.Button("Pause collection");
    private readonly Button _version = CollectorStyle.Button("v" + typeof(CollectorWindow).Assembly.GetName().Version?.ToString(3));
    private readonly NativeMenuItem _trayPause = new("Pause collection");
    private readonly CancellationTokenSource _stop = new();
    private readonly object _sync = new();
    private readonly bool _tray;
    /// <summary>
    /// Continuations run asynchronously, so a Wake from the UI thread never runs the collection
    /// loop inline on that thread.
    /// </summary>
    private TaskCompletionSource _wake = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private CollectorConfiguration? _config;
    private CancellationTokenSource? _run, _test;
    private CollectionProgress _last = new();
    private CollectionQueueItem[] _items = [];
    private int _nextOffset, _loadedRevision = -1;
    /// <summary>
    /// These flags are written on the UI thread and read by the collection loop on the thread pool.
    /// </summary>
    private volatile bool _paused, _hold, _idle, _exiting;

    public CollectorWindow(bool startInTray)
    {
        _tray = startInTray;
        _paused = !startInTray;
        Title = "DorneRa Collector";
        Width = 1120; Height = 780; MinWidth = 420; MinHeight = 480;
        CollectorStyle.Apply(this);
        Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://TALRIVO.Collector.Desktop/Assets/collector.png")));
        _queue = new CollectionQueueView(_progress);
        // The progress shows once a session is selected or collecting.
        _progress.IsVisible = false;

        var settingsTab = new TabItem { Header = "Settings", Content = Scroll(_settings) };
        var tabs = new TabControl
        {
            Items =
            {
                new TabItem { Header = "Sessions", Content = _queue },
                new TabItem { Header = "History", Content = Scroll(_history) },
                settingsTab,
                new TabItem { Header = "Test", Content = Scroll(_diagnostic) }
            }
        };
        var reduce = new CheckBox { Content = "Reduce motion", IsChecked = CollectorMotion.Reduced, MinHeight = 44 };
        reduce.IsCheckedChanged += (_, _) => CollectorMotion.SetReduced(reduce.IsChecked == true);
        var header = new Grid { ColumnDefinitions = new("*,Auto"), ColumnSpacing = 16 };
        header.Children.Add(new StackPanel { Spacing = 4, Children = { CollectorStyle.Text("MARKET COLLECTOR", 12, FontWeight.Bold), _status, _update } });
        var actions = new WrapPanel { ItemSpacing = 10, LineSpacing = 8, VerticalAlignment = VerticalAlignment.Center, Children = { reduce, _pause, _version } };
        Grid.SetColumn(actions, 1);
        header.Children.Add(actions);
        var body = new Grid { RowDefinitions = new("Auto,*"), RowSpacing = 12, Margin = new Thickness(24, 18) };
        Grid.SetRow(tabs, 1);
        body.Children.Add(header);
        body.Children.Add(tabs);
        Content = new Panel { Children = { body, _overlay } };

        _pause.Click += (_, _) => SetPaused(!_paused);
        _trayPause.Click += (_, _) => SetPaused(!_paused);
        _queue.ReloadRequested += more => _ = ReloadQueueAsync(more);
        _queue.Selected += async (id, conId) =>
        {
            try { _queue.Detail(await _backend.QueueDetailAsync(id, _stop.Token), conId); }
            catch (Exception e) when (e is not OperationCanceledException) { _queue.ShowError(e.Message); }
        };
        _queue.ActionRequested += async (id, action) =>
        {
            try { await _backend.QueueActionAsync(id, action, _stop.Token); }
            catch (Exception e) when (e is not OperationCanceledException) { _queue.ShowError(e.Message); }
            await ReloadQueueAsync(false);
            Wake();
        };
        _history.MonthRequested += () => _ = LoadMonthAsync();
        _history.Requested += async (group, dates) =>
        {
            _history.Busy(true);
            try
            {
                await _backend.EnqueueAsync([group], dates, _stop.Token);
                _history.Result($"{dates.Length} session{(dates.Length == 1 ? "" : "s")} added to the queue.");
                await LoadMonthAsync();
                await ReloadQueueAsync(false);
                Wake();
            }
            catch (Exception e) when (e is not OperationCanceledException) { _history.Result(e.Message); }
            finally { _history.Busy(false); }
        };
        _settings.Changed += () => settingsTab.Header = _settings.Dirty ? "Settings •" : "Settings";
        _settings.SaveRequested += async settings =>
        {
            try
            {
                var config = await _backend.SaveSettingsAsync(settings, _stop.Token);
                // Reset so that Apply below treats this revision as new and reloads the test view
                // as well.
                _loadedRevision = -1;
                _settings.Load(config);
                settingsTab.Header = "Settings";
                Apply(config);
                Wake();
            }
            catch (Exception e) when (e is InvalidDataException or IOException or NotSupportedException) { _settings.ShowError(e.Message); }
        };
        _diagnostic.Requested += async (group, date) => await TestAsync(group, date);
        _diagnostic.CancelRequested += () => _test?.Cancel();

        _updates = new CollectorUpdateController(CollectorUpdateBootstrap.Create(new HttpClient { Timeout = TimeSpan.FromSeconds(30) }),
            MayRestart, PrepareRestartAsync, () => { _exiting = true; Close(); },
            Path.Combine(Data, "update-postponement.json"), mayRestartManually: _ => _test is null);
        _updates.Changed += presentation => Ui(() => ShowUpdate(presentation));
        // Clears the hold set by PrepareRestartAsync so the loop claims sessions again.
        _updates.RestartAborted += () => { _hold = false; Wake(); };
        _overlay.CancelRequested += () => _ = _updates.CancelAsync(_stop.Token);
        _overlay.ApplyRequested += () => _ = _updates.ApplyNowAsync(_stop.Token);
        _version.Click += (_, _) => _ = _updates.CheckNowAsync(_stop.Token);
        var clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        clock.Tick += (_, _) => _ = _updates.TickAsync(_stop.Token);

        var open = new NativeMenuItem("Open Collector");
        open.Click += (_, _) => { Show(); Activate(); };
        var quit = new NativeMenuItem("Quit");
        quit.Click += (_, _) => { _exiting = true; Close(); };
        TrayIcon.SetIcons(Avalonia.Application.Current!, [new TrayIcon { Icon = Icon, ToolTipText = Title, Menu = new NativeMenu { Items = { open, _trayPause, quit } } }]);
        SetPaused(_paused);

        Opened += (_, _) =>
        {
            if (_tray) Hide();
            clock.Start();
            // The loop runs on the thread pool; every view change it makes goes through Ui.
            _ = Task.Run(() => CollectAsync(_stop.Token));
        };
        // Started in the tray, closing the window keeps collecting; Quit in the tray menu ends it.
        Closing += (_, e) => { if (_tray && !_exiting) { e.Cancel = true; Hide(); } };
        // Cancelling _stop ends the loop and every backend call that was passed its token.
        Closed += (_, _) => { clock.Stop(); _stop.Cancel(); };
    }

    private static ScrollViewer Scroll(Control content) => new() { Content = content, Padding = new Thickness(0, 8, 12, 8) };

    private static void Ui(Action action)
    {
        // Posting does not wait, so a caller off the UI thread goes on before the action has run.
        if (Dispatcher.UIThread.CheckAccess()) action();
        else Dispatcher.UIThread.Post(action);
    }

    private void Status(string text) => Ui(() => _status.Text = text);
    private void Wake() => _wake.TrySetResult();

    private void SetPaused(bool paused)
    {
        _paused = paused;
        _pause.Content = _trayPause.Header = paused ? "Resume collection" : "Pause collection";
        // A restart after an update keeps the paused state.
        _updates.RestartArguments = paused ? ["--paused"] : [];
        if (paused) CancelRun();
        Wake();
    }

    private void CancelRun()
    {
        // RunAsync clears _run under this lock before disposing the source, so this never cancels
        // a disposed source.
        lock (_sync) _run?.Cancel();
    }

    /// <summary>Stops the running session and waits until its Gateway connection is closed.</summary>
    private async Task StopRunAsync(CancellationToken ct)
    {
        CancelRun();
        while (_run is not null) await Task.Delay(100, ct);
    }

    /// <summary>Hands a configuration to the request-window gate, the update safety and the views.</summary>
    private void Apply(CollectorConfiguration config)
    {
        // The gate and the update safety are updated on the caller's thread, and only the views go
        // through the UI thread.
        _window.Update(config);
        _safety.Update(config);
        Ui(() =>
        {
            _config = config;
            // Views are reloaded only when the saved settings change, so a draft or a chosen test
            // instrument is not reset under the user.
            if (_loadedRevision != config.Revision)
            {
                _loadedRevision = config.Revision;
                if (!_settings.Dirty) _settings.Load(config);
                _diagnostic.Load(config);
            }
            _history.LoadGroups(config.Groups);
            _ = ReloadQueueAsync(false);
        });
    }

    private async Task CollectAsync(CancellationToken stop)
    {
        while (!stop.IsCancellationRequested)
        {
            // A fresh source each pass: a Wake that arrives while this pass works completes it, so
            // the wait at the end returns at once.
            _wake = new(TaskCreationOptions.RunContinuationsAsynchronously);
            var delay = TimeSpan.FromMinutes(1);
            try
            {
                var config = await _backend.ConfigurationAsync(stop);
                Apply(config);
                if (_paused || _hold || _test is not null)
                    Status(_paused ? "Collection is paused · saved progress resumes when you continue." : "Collection waits for the test or update to finish.");
                else if (!config.Enabled)
                    Status("Automatic collection is off. Choose your markets and enable it in Settings.");
                else if (!_window.IsOpen)
                    Status($"Outside the collection window{(config.WindowStatus?.NextOpenAt is { } next ? $" · opens at {next.ToLocalTime():HH:mm}" : "")}.");
                else
                {
                    // A policy that fails validation throws, shows its message as the status and
                    // is retried after the one-minute delay.
                    config.Policy.Validate();
                    var checkpoint = await CollectorFiles.ReadAsync<CollectionCheckpoint>(CheckpointPath, stop);
                    // The job and lease saved in the checkpoint, if any, are passed with the
                    // claim.
                    var job = await _backend.ClaimAsync(checkpoint?.Job.Id ?? "", checkpoint?.Job.LeaseId ?? "", stop);
                    // MayRestart reads this, so an update may restart while nothing is left to
                    // claim.
                    _idle = job is null;
                    if (job is null) Status("Up to date · the next sessions are collected after they close.");
                    else delay = await RunAsync(job, config, stop);
                }
            }
            catch (OperationCanceledException) when (stop.IsCancellationRequested) { return; }
            catch (Exception e) { Status(e.Message); }
            // WhenAny does not throw when the delay is cancelled, so a stop leaves the loop
            // through the while condition.
            await Task.WhenAny(_wake.Task, Task.Delay(delay, stop));
        }
    }

    /// <summary>
    /// The budget is counted in the collector's own file and also in a shared file one folder above
    /// the collector's data folder.
    /// </summary>
    private static HistoricalRequestLimiter Limiter(CollectorPolicy policy, Action<HistoricalWait?>? wait, Action? beforeRequest = null) => new(
        Path.Combine(Data, "historical-requests.json"), budget: policy.WeightedRequestsPerTenMinutes,
        interval: policy.MinimumRequestIntervalSeconds, progress: wait, beforeRequest: beforeRequest,
        sharedBudgetPath: Path.Combine(Data, "..", "historical-pacing.json"));

    /// <summary>Runs one claimed session and returns how long the loop waits before the next claim.</summary>
    private async Task<TimeSpan> RunAsync(CollectionJob job, CollectorConfiguration config, CancellationToken stop)
    {
        // Linked, so a stop also cancels the run, while a pause or a failed heartbeat cancels only
        // the run.
        var run = CancellationTokenSource.CreateLinkedTokenSource(stop);
        lock (_sync) _run = run;
        try
        {
            Ui(() => _ = ReloadQueueAsync(false));
            Live(new CollectionProgress { Stage = CollectionStage.Connecting, JobId = job.Id, Group = job.Label, SessionDate = job.SessionDate, Message = "Connecting to TWS / IB Gateway…" });
            Status($"Collecting {job.Label} · {job.SessionDate}");
            // A pacing wait shows in the progress as its own stage, with the time it ends.
            await using var broker = new HistoricalIbClient(Limiter(config.Policy, wait => Live(_last with
            {
                Stage = wait is null ? CollectionStage.Downloading : CollectionStage.Pacing,
                WaitUntil = wait?.Until, Message = wait?.Reason ?? _last.Message
            }), _window.EnsureOpen), _window.EnsureOpen);
            var executor = new CollectionExecutor(_backend, broker, CheckpointPath, Status, visualProgress: Live);
            // Not awaited; it ends when the finally below cancels run.
            _ = KeepLeaseAsync(job, run);
            await broker.ConnectAsync(job.Profile, run.Token);
            await executor.ExecuteAsync(job, run.Token);
            // Zero: the next session is claimed right away.
            return TimeSpan.Zero;
        }
        catch (OperationCanceledException) when (run.IsCancellationRequested && !stop.IsCancellationRequested)
        {
            // Paused: the session keeps its lease and checkpoint, so the next run resumes it; the
            // queue shows it as paused on this device.
            var paused = _last with { Stage = CollectionStage.Paused };
            await _backend.ReportProgressAsync(job, paused, stop);
            Ui(() => { _progress.Pause(); _queue.Live(paused); });
            return TimeSpan.Zero;
        }
        catch (InvalidDataException e)
        {
            // Invalid data finishes the session as FAILED with no results instead of putting it
            // back in the queue.
            await _backend.FinishAsync(job, [], "FAILED", e.Message, stop);
            Status(e.Message);
            return TimeSpan.Zero;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // A closed request window, a Gateway that is not reachable or an IB error puts the
            // session back in the queue; its checkpoint is kept for the retry.
            await _backend.YieldAsync(job, stop);
            Status(e is CollectionWindowClosedException ? "The collection window closed · progress is saved." : $"{e.Message} · retrying in a minute.");
            return TimeSpan.FromMinutes(1);
        }
        finally
        {
            // The broker was already disposed when the try block ended, so once _run is null its
            // connection is closed; the cancel also stops KeepLeaseAsync.
            lock (_sync) { _run = null; run.Cancel(); }
            run.Dispose();
            Ui(() => _ = ReloadQueueAsync(false));
        }
    }

    /// <summary>Renews the lease while the session runs; a session paused or cancelled in the queue stops the run.</summary>
    private async Task KeepLeaseAsync(CollectionJob job, CancellationTokenSource run)
    {
        var token = run.Token;
        try
        {
            while (true)
            {
                // The lease is renewed every 5 seconds.
                await Task.Delay(TimeSpan.FromSeconds(5), token);
                await _backend.HeartbeatAsync(job, token);
            }
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested) { CancelRun(); }
        catch (OperationCanceledException) { }
    }

    private void Live(CollectionProgress progress)
    {
        var value = _estimator.Update(progress);
        // Kept so that pacing and pause updates are built on the latest estimated progress.
        _last = value;
        Ui(() => _queue.Live(value));
    }

    private async Task TestAsync(CollectionGroup group, string date)
    {
        GatewayProfile profile;
        try { profile = _settings.ReadTestProfile(); }
        catch (FormatException e) { _diagnostic.Finish(e.Message, true); return; }
        // Set before the run is stopped, so the loop claims nothing and MayRestart is false while
        // the test runs.
        var test = _test = new CancellationTokenSource();
        _diagnostic.Begin();
        try
        {
            // Collection pauses while the test runs, so both never share the Gateway's pacing.
            await StopRunAsync(test.Token);
            // Passing null for the wait callback means pacing waits do not show in the progress;
            // the limiter uses the same budget files as collection. _config is assumed to have
            // been set by Apply.
            await using var broker = new HistoricalIbClient(Limiter(_config!.Policy, null));
            var results = await CollectionDiagnostic.RunAsync(new CollectionDiagnosticRequest(profile, group, date), _config.Policy, broker,
                result => Ui(() => _diagnostic.Report(result)), test.Token);
            _diagnostic.Finish(results.All(r => r.Status == "PASSED") ? "Every check passed." : "The test finished · see each step.");
        }
        catch (OperationCanceledException) { _diagnostic.Finish("The test was cancelled."); }
        catch (Exception e) { _diagnostic.Finish(e.Message, true); }
        finally
        {
            // Cleared before Wake so the loop sees no test on its next pass.
            _test = null;
            test.Dispose();
            Wake();
        }
    }

    private async Task ReloadQueueAsync(bool more)
    {
        try
        {
            // Loading more starts at the offset the last page returned; otherwise paging starts
            // again at 0 and the list is replaced.
            var page = await _backend.QueueAsync("", "", "", more ? _nextOffset : 0, _queue.IncludeCompleted, _stop.Token);
            // The queue counts come from a separate configuration request.
            var counts = (await _backend.ConfigurationAsync(_stop.Token)).Queue;
            _items = more ? [.. _items, .. page.Items] : page.Items;
            _nextOffset = page.NextOffset;
            _queue.Update(_items, page.HasMore, counts);
        }
        catch (Exception e) when (e is not OperationCanceledException) { _queue.ShowError(e.Message); }
    }

    private async Task LoadMonthAsync()
    {
        if (_history.GroupId is not { } group) return;
        try { _history.Sessions((await _backend.QueueAsync(group, _history.From, _history.To, 0, true, _stop.Token)).Items); }
        catch (Exception e) when (e is not OperationCanceledException) { _history.Result(e.Message); }
    }

    /// <summary>
    /// A restart may start while collection is paused, while the request window stays closed for
    /// the given time, or while nothing is left to collect.
    /// </summary>
    private bool MayRestart(TimeSpan reserve) =>
        _test is null && (_paused || _safety.OutsideCollectionWindow(reserve) || (_safety.Unrestricted && _idle));

    private async Task<bool> PrepareRestartAsync(CancellationToken ct)
    {
        // Stopping the run saves its checkpoint; the restarted Collector resumes from it.
        _hold = true;
        // _hold stays set until RestartAborted, so the loop claims nothing while the restart is
        // pending.
        await StopRunAsync(ct);
        return true;
    }

    private void ShowUpdate(CollectorUpdatePresentation presentation)
    {
        _update.Text = presentation.Notice ?? presentation.Update.UserMessage;
        var countdown = presentation.Remaining is not null || presentation.Applying;
        // True only when the overlay first appears, so focus moves to Cancel once and not on every
        // countdown tick.
        var opening = countdown && !_overlay.IsVisible;
        _overlay.IsVisible = countdown;
        if (countdown)
            _overlay.Update(presentation.Update.Candidate?.Version ?? "", presentation.Remaining ?? TimeSpan.Zero, presentation.Applying);
        if (opening) _overlay.FocusCancel();
    }
}
