/*
 * Runs the main window view model's lifecycle work: it starts the background listeners, applies
 * workspace presets and reloaded layouts, places and persists the window, loads and backfills
 * chart history, handles panel dragging, forwards property changes from child view models,
 * connects to the broker and disposes asynchronously. Layout state lives in _layout, which preset
 * application and workspace synchronization replace from the workspace service and then push into
 * the bound properties. While a preset is pushed, _initialized is lowered, so the handlers that
 * check it before persisting the layout skip those changes. _presetApplicationFinished rejects a
 * second preset run and _synchronizingWorkspace makes a nested synchronization return at once.
 * Rollover revisions decide when a refresh runs and which revision layout saves are tagged with.
 */
using System.ComponentModel;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.Updater;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    /// <summary>
    /// Hands the five listener loops to the shared lifecycle object, which DisposeAsync later
    /// disposes.
    /// </summary>
    private void StartWorkspaceListeners()
        => _listenerLifecycle.Start(
            ListenRuntimeAsync,
            ListenSessionAsync,
            ListenDiagnosticsAsync,
            ListenOperationsAsync,
            ListenMarketSessionMarkersAsync);

    /// <summary>
    /// Shows the message in the status bar and speaks it with the layout's default voice and
    /// volume; the returned task is the audio service's play call.
    /// </summary>
    public ValueTask AnnounceSessionTaskAsync(
        string message,
        CancellationToken cancellationToken = default)
    {
        StatusMessage = message;
        return _audioService.PlayAsync(new AudioCue
        {
            Kind = AudioCueKind.Speech,
            SpeechText = message,
            VoiceId = _layout.Audio.DefaultVoiceId,
            Volume = _layout.Audio.Volume,
            TimestampUtc = DateTimeOffset.UtcNow
        }, cancellationToken);
    }

    public async Task ApplyWorkspacePresetAsync(
        WorkspacePreset preset,
        CancellationToken cancellationToken = default)
    {
        // Only one preset may be applied at a time, and none while window positions are being
        // recovered; a second call throws instead of queuing.
        if (_presetApplicationFinished is not null || _recoveringWindowPositions)
        {
            throw new InvalidOperationException("Wait for the current desk layout operation to finish.");
        }

        // RunContinuationsAsynchronously stops code awaiting this source from running inline
        // inside the finally block that completes it.
        var finished = new TaskCompletionSource(
            TaskCreationOptions.RunContinuationsAsynchronously);
        _presetApplicationGeneration++;
        _presetApplicationFinished = finished;
        try
        {
            // Saves the current layout before the preset replaces it.
            await PersistLayoutOnlyAsync(false);
            try
            {
                await _workspaceService.ApplyPresetAsync(preset, cancellationToken);
            }
            finally
            {
                // The layout is reloaded even when applying the preset throws, so the view model
                // shows whatever the service holds afterwards.
                var wasInitialized = _initialized;
                // With _initialized cleared, the property handlers that check it, such as the tool
                // pane and server session ones, don't persist each value assigned below; the old
                // value is restored in the inner finally.
                _initialized = false;
                try
                {
                    _layout = WorkspaceLayouts.Normalize(await _workspaceService.LoadLayoutAsync());
                    // The freshly loaded layout also becomes the shared baseline.
                    _sharedBaseline = _layout;
                    NotifyOperatorWindowSettingsChanged();
                    OnPropertyChanged(nameof(ReopenWindowsOnStartup));
                    WorkspaceTitle = _initialization.ResolveWorkspaceTitle(_layout);
                    SelectedAppearanceTheme = AppearanceThemeOption.Resolve(_layout.Theme);
                    LoadCardHeaderAppearance();
                    QuoteLegendVisible = _layout.QuoteLegendVisible;
                    _appearance.HighlightMode = _layout.QuoteHighlightMode;
                    QuoteHighlightDurationMs = _layout.QuoteHighlightDurationMs;
                    QuoteBidAskPriceHighlightEnabled = _layout.QuoteBidAskPriceHighlightEnabled;
                    QuoteBidAskSizeHighlightEnabled = _layout.QuoteBidAskSizeHighlightEnabled;
                    QuoteLastPriceHighlightEnabled = _layout.QuoteLastPriceHighlightEnabled;
                    ApplyAudioSettings(_layout.Audio, false);
                    WorkspaceZoom = _layout.Window.WorkspaceZoom;
                    _toolPane.ApplyWindowLayout(_layout.Window);
                    SelectedTimeZone = TimeZoneOptionViewModel.Resolve(
                        AvailableTimeZones,
                        _layout.Window.DisplayTimeZoneId);
                    ApplyOperationSettingsToUi(_layout.Operations);
                    // Synchronization runs while _initialized is still lowered; it returns without
                    // rebuilding cards if a rollover is running or a sync is already active.
                    await SynchronizeWorkspaceAfterConnectAsync();
                    ProjectActiveLayout();
                }
                finally
                {
                    _initialized = wasInitialized;
                }
            }
            // Reached only when both the preset and the reload succeed.
            StatusMessage = $"Workspace preset applied: {preset.Name}.";
        }
        finally
        {
            // Desk window updates held back while the preset ran are replayed once _layout holds
            // the preset, then cleared; iterating a copy keeps the loop valid if
            // UpdateDeskWindowLayout changes the dictionary.
            foreach (var layout in _deskWindowUpdatesDuringPreset.ToArray())
            {
                UpdateDeskWindowLayout(layout.Key, layout.Value);
            }

            _deskWindowUpdatesDuringPreset.Clear();
            // The marker is cleared before the completion source is signalled, so anything resumed
            // by it sees no preset in progress.
            _presetApplicationFinished = null;
            finished.TrySetResult();
        }
    }

    public void ApplyWindowLayout(Avalonia.Controls.Window window)
    {
        // Each screen's working area, scaling and primary flag goes to the placement service with
        // the window's minimum size; width, height and position in the result are optional and
        // only the present ones are applied.
        var placement = _windowPlacement.Apply(_layout.Window, [.. window.Screens.All.Select(screen =>
                new WorkspaceScreenArea(
                    screen.WorkingArea.X,
                    screen.WorkingArea.Y,
                    screen.WorkingArea.Width,
                    screen.WorkingArea.Height,
                    screen.Scaling,
                    screen.IsPrimary))], window.MinWidth, window.MinHeight);
        if (placement.Width is { } width)
        {
            window.Width = width;
        }

        if (placement.Height is { } height)
        {
            window.Height = height;
        }

        if (placement.Position is { } position)
        {
            window.Position = new PixelPoint(position.X, position.Y);
        }

        // Maximizing is applied after the normal bounds have been set.
        if (placement.ShouldMaximize)
        {
            window.WindowState = WindowState.Maximized;
        }
    }

    public void SetWorkspaceViewportSize(double width, double height)
    {
        _workspaceCanvas.SetViewportSize(width, height);
        // Canvas bounds are recomputed right away so they match the new viewport.
        UpdateWorkspaceCanvasBounds();
    }

    public void SetToolPaneHeightFromView(double height) =>
        SyncToolPaneHeightFromView(height);

    public void SyncToolPaneHeightFromView(double height) =>
        _toolPane.SyncHeightFromView(height);

    public void SetToolPaneContentWidth(double width) =>
        _toolPane.SetContentWidth(width);

    /// <summary>
    /// Whatever engine is passed, the pane is set to the lightweight engine with a matching title,
    /// and the card also becomes the selected instrument.
    /// </summary>
    public void ShowChart(InstrumentCardViewModel card, string engine)
    {
        engine = "lightweight";
        activeChartInstrument = card;
        ChartPaneEngine = engine;
        ChartPaneTitle = card.PanelTitle + " · Lightweight Charts";
        ChartPaneVisible = true;
        SelectInstrument(card);
    }

    public void SwitchChartEngine(string engine)
    {
        // Nothing happens until a chart has been shown at least once.
        if (activeChartInstrument is null)
        {
            return;
        }

        ShowChart(activeChartInstrument, engine);
    }

    public void CloseChartPane() =>
        ChartPaneVisible = false;

    /// <summary>
    /// Requests 5-second TRADES bars covering the planner's recovery windows, with the span clamped
    /// between 60 seconds and ChartHistoricalBackfillDuration.
    /// </summary>
    public async Task<HistoricalRealtimeBarBackfillResult> BackfillChartAsync(
        InstrumentCardViewModel card)
    {
        var now = DateTimeOffset.UtcNow;
        var recoveryWindows = IntradayRealtimeBarBackfillPlanner.RecoveryWindows(
            card.Instrument,
            now,
            card.LatestState.Preferences.Feeds);
        var calendar = new InstrumentSessionCalendar(card.Instrument);
        // When nothing needs recovering and the session for today's display date is known, there
        // is no gap, so no request is sent.
        if (recoveryWindows.Count == 0
            && calendar.Day(card.ExtendedSessionEnabled, calendar.DisplayDate(now)).Known)
        {
            StatusMessage = "No completed interval in the tracked session.";
            return new HistoricalRealtimeBarBackfillResult
            {
                InstrumentKey = card.Instrument.StableKey,
                Message = StatusMessage
            };
        }

        // For windows 09:30–09:40 and 10:00–10:05, end is 10:05 and the span 35 minutes before
        // clamping; with no windows the request ends now and spans the full default duration.
        var end = recoveryWindows.Count > 0
            ? recoveryWindows.Max(range => range.To)
            : now;
        var duration = recoveryWindows.Count > 0
            ? end - recoveryWindows.Min(range => range.From)
            : ChartHistoricalBackfillDuration;
        if (duration > ChartHistoricalBackfillDuration)
        {
            duration = ChartHistoricalBackfillDuration;
        }

        // Short spans are raised to one minute, so a 20-second window becomes 60 seconds ending at
        // the same time.
        if (duration < TimeSpan.FromSeconds(60))
        {
            duration = TimeSpan.FromSeconds(60);
        }

        // Regular-hours-only is requested when the card's feed preferences have the extended
        // session off; timestamps use the display time zone.
        var request = new HistoricalRealtimeBarBackfillRequest
        {
            InstrumentKey = card.Instrument.StableKey,
            EndTimestampUtc = end,
            Duration = duration,
            BarSize = "5 secs",
            WhatToShow = "TRADES",
            UseRegularTradingHours = !card.LatestState.Preferences.Feeds.ExtendedSessionEnabled,
            TimeZoneId = ResolveDisplayTimeZone().Id,
            Reason = "chart-backfill"
        };
        var result = await _workspaceService.BackfillHistoricalRealtimeBarsAsync(
            card.Instrument,
            request);
        StatusMessage = result.Message;
        RefreshWorkspaceSummaryForRuntimeFlush();
        return result;
    }

    public async Task<IReadOnlyList<RealtimeBarSnapshot>> LoadChartHistoryAsync(
        InstrumentCardViewModel card)
    {
        var now = DateTimeOffset.UtcNow;
        var calendar = new InstrumentSessionCalendar(card.Instrument);
        var day = calendar.Day(card.ExtendedSessionEnabled, calendar.DisplayDate(now));
        // Falls back to the workspace default zone when the instrument calendar has none.
        var timeZone = calendar.TimeZone
            ?? WorkspaceTimeZone.Resolve(WorkspaceTimeZone.DefaultId);
        var localDate = TimeZoneInfo.ConvertTime(now, timeZone).Date;
        var overnight = calendar.OvernightSession(now);
        // The start is the active overnight session's start, else the earliest window of today's
        // session, else local midnight of today's date in that zone.
        var sessionStart = overnight is not null
            ? overnight.StartUtc
            : day.Windows.Count > 0
                ? day.Windows.Min(sessionWindow => sessionWindow.StartUtc)
                : new DateTimeOffset(localDate, timeZone.GetUtcOffset(localDate));
        // A known session that is closed, or that starts after now, has nothing to load.
        if (day.Known && (day.Closed || sessionStart >= now))
        {
            return Array.Empty<RealtimeBarSnapshot>();
        }

        var bars = await _workspaceService.LoadSessionBarsAsync(
            card.Instrument,
            sessionStart,
            now,
            ChartHistoryMaxBars);
        if (bars.Count > 0)
        {
            StatusMessage = $"{card.PanelTitle}: {bars.Count} session 5 sec bars available.";
            return bars;
        }

        // With no archived bars and a live connection, scheduled recovery comes first; if the
        // service won't schedule it, an immediate backfill runs and its bars are returned.
        if (_workspaceService.Session.State == BrokerConnectionState.Connected)
        {
            if (!_workspaceService.ScheduleSessionBarRecovery(card.Instrument))
            {
                var backfill = await BackfillChartAsync(card);
                return backfill.Bars;
            }

            StatusMessage = $"{card.PanelTitle}: recovering session bars.";
            return Array.Empty<RealtimeBarSnapshot>();
        }

        // Offline with no archive yields an empty list and a hint in the status bar.
        StatusMessage = $"{card.PanelTitle}: no archived chart bars; connect broker or use BF to backfill.";
        return Array.Empty<RealtimeBarSnapshot>();
    }

    public void BeginPanelDrag(InstrumentCardViewModel card)
    {
        // A locked layout ignores drag starts.
        if (LayoutLocked)
        {
            return;
        }

        ApplyPanelDragResult(card, _panelDrag.Begin(card));
        if (card is not null)
        {
            // The layout drag is keyed by the card's stable instrument key, the same key used when
            // the drop completes.
            BeginLayoutDrag(card.Instrument.StableKey);
        }
    }

    public void UpdatePanelPreviewPosition(InstrumentCardViewModel card, double x, double y)
    {
        // A lock that appears mid-drag cancels the drag instead of moving the panel.
        if (LayoutLocked)
        {
            CancelPanelDrag(card);
            return;
        }

        var result = _panelDrag.Preview(card);
        // The card moves only when the drag controller allows the preview, but its result is
        // applied either way.
        if (result.ShouldApply)
        {
            card.SetCanvasPosition(x, y);
            PreviewLayoutDrag(x, y);
        }

        ApplyPanelDragResult(card, result);
    }

    public void CancelPanelDrag(InstrumentCardViewModel card)
    {
        ApplyPanelDragResult(card, _panelDrag.Cancel(card));
        CancelLayoutDrag();
    }

    /// <summary>
    /// Completion has two stages: the drag controller decides whether the drop counts, then the
    /// layout drag commits the target; status and summary change only if both succeed.
    /// </summary>
    public async Task CompletePanelDragAsync(InstrumentCardViewModel card, double targetX, double targetY)
    {
        if (LayoutLocked)
        {
            CancelPanelDrag(card);
            return;
        }

        var result = _panelDrag.Complete(card);
        if (!result.ShouldApply)
        {
            // A rejected drop still ends the layout drag, so it isn't left open.
            CancelLayoutDrag();
            return;
        }

        var completed = await CompleteLayoutDragAsync(
            card.Instrument.StableKey,
            targetX,
            targetY);
        if (!completed)
        {
            return;
        }

        if (result.HasStatusMessage)
        {
            StatusMessage = result.StatusMessage;
        }

        if (result.ShouldRefreshSummary)
        {
            RefreshWorkspaceSummary();
        }
    }

    /// <summary>
    /// Saves the size, position and maximized state after initial placement into the layout loaded
    /// for presentation, tagged with the applied rollover revision; _layout itself is not changed.
    /// </summary>
    public async Task PersistInitialWindowPlacementAsync(Avalonia.Controls.Window window)
    {
        // Skipped when no presentation layout was kept or the layout is locked.
        if (_presentationSourceLayout is not { } savedLayout || LayoutLocked)
        {
            return;
        }

        var layout = _layoutConfiguration.ApplyWindowState(
            savedLayout,
            window.Width,
            window.Height,
            window.Position.X,
            window.Position.Y,
            window.WindowState == WindowState.Maximized);
        await _workspaceService.SaveLayoutAtRolloverRevisionAsync(
            layout,
            _appliedRolloverRevision);
    }

    public async Task PersistWindowStateAsync(Avalonia.Controls.Window window)
    {
        RefreshLayoutConfiguration();
        // Window bounds are folded into _layout only when unlocked, but the layout and watchlist
        // are saved either way.
        if (!LayoutLocked)
        {
            _layout = _layoutConfiguration.ApplyWindowState(
                _layout,
                window.Width,
                window.Height,
                window.Position.X,
                window.Position.Y,
                window.WindowState == WindowState.Maximized);
        }

        // Capturing the revision once tags both the layout and the watchlist save with the same
        // revision, even if another rollover is applied during the await.
        var revision = _appliedRolloverRevision;
        await _persistence.PersistWindowStateAsync(
            _layout,
            _instrumentCards.BuildWatchlist(),
            layout => _workspaceService.SaveLayoutAtRolloverRevisionAsync(layout, revision),
            watchlist => _workspaceService.SaveWatchlistAtRolloverRevisionAsync(
                watchlist,
                revision));
    }

    public async Task StopTransactionRecoveryAsync()
    {
        // Cancels the recovery command and waits for its running task, if any, to end.
        RecoverSelectedTransactionsCommand.Cancel();
        var recovery = RecoverSelectedTransactionsCommand.ExecutionTask;
        if (recovery is not null)
        {
            await recovery;
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Pending catalog and instrument presentation saves finish first, while the services they
        // use are still running.
        await _catalogSaveTask;
        await Task.WhenAll(_instrumentPresentationSaves.ToArray());
        Localization.LocalizationService.Current.LanguageChanged -=
            OnInterfaceLanguageChanged;
        await StopTransactionRecoveryAsync();
        // The flags are set before cancellation, so the rollover refresh and workspace
        // synchronization return early if they run afterwards.
        _operatorWindowsDisposed = true;
        _disposing = true;
        await _clockCancellation.CancelAsync();
        _clockCancellation.Dispose();
        await _audioTimerCancellation.CancelAsync();
        // The startup voice task is awaited after its cancellation is signalled and before the
        // token source is disposed.
        await _startupVoicesTask;
        _audioTimerCancellation.Dispose();
        await _audioService.StopAsync();
        if (_audioService is IAsyncDisposable disposableAudioService)
        {
            await disposableAudioService.DisposeAsync();
        }

        // Listeners stop before the broker disconnects.
        await _listenerLifecycle.DisposeAsync();
        _marketPulse.PropertyChanged -= OnMarketPulsePropertyChanged;
        try
        {
            if (_workspaceService.Session.State != BrokerConnectionState.Disconnected)
            {
                await _workspaceService.DisconnectAsync();
            }
        }
        finally
        {
            // The workspace service is disposed even if disconnecting throws.
            if (_workspaceService is IAsyncDisposable disposableWorkspaceService)
            {
                await disposableWorkspaceService.DisposeAsync();
            }
        }
    }

    private void OnServerSessionPropertyChanged(
        object? sender,
        PropertyChangedEventArgs e)
    {
        // Both session text properties feed the window title, so either one raises it.
        if (e.PropertyName is nameof(ServerSessionViewModel.SessionText)
            or nameof(ServerSessionViewModel.SessionAccountTypeText))
        {
            OnPropertyChanged(nameof(SessionWindowTitle));
        }

        if (e.PropertyName == nameof(ServerSessionViewModel.CanChangeTradingPermission))
        {
            ToggleRealAccountApiWritesCommand?.NotifyCanExecuteChanged();
        }

        // Each named property is raised again under the same name; null or blank names, which mean
        // all properties, are not forwarded.
        if (!string.IsNullOrWhiteSpace(e.PropertyName))
        {
            OnPropertyChanged(e.PropertyName);
        }

        if (e.PropertyName == nameof(ServerSessionViewModel.SelectedServerProfile))
        {
            EditServerConnectionCommand.NotifyCanExecuteChanged();
            DeleteServerConnectionCommand.NotifyCanExecuteChanged();
        }

        if (_propertyRouter.ShouldRefreshWorkspaceSummaryForServerSessionProperty(
                e.PropertyName))
        {
            RefreshWorkspaceSummary();
        }

        // Layout is persisted only after initialization and not while a connection catalog is
        // being applied; the save is fire-and-forget so the handler stays synchronous.
        if (_initialized
            && !_applyingConnectionCatalog
            && _propertyRouter.ShouldPersistServerSessionProperty(e.PropertyName))
        {
            RefreshLayoutConfiguration();
            _ = PersistLayoutOnlyAsync(false);
        }
    }

    private void OnWorkspaceSummaryPropertyChanged(
        object? sender,
        PropertyChangedEventArgs e)
    {
        // The router maps the child's name to this view model's name; unmapped names come back
        // blank and are dropped.
        var propertyName = _propertyRouter.ResolveWorkspaceSummaryProperty(e.PropertyName);
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            OnPropertyChanged(propertyName);
        }
    }

    private void OnMarketPulsePropertyChanged(
        object? sender,
        PropertyChangedEventArgs e)
    {
        // For example, ServerTimeText is raised as MarketPulseServerTimeText; any other name maps
        // to empty and is ignored.
        var propertyName = e.PropertyName switch
        {
            nameof(MarketPulseViewModel.ServerTimeText) => nameof(MarketPulseServerTimeText),
            nameof(MarketPulseViewModel.EventText) => nameof(MarketPulseEventText),
            nameof(MarketPulseViewModel.EventVisible) => nameof(MarketPulseEventVisible),
            nameof(MarketPulseViewModel.EventBrush) => nameof(MarketPulseEventBrush),
            nameof(MarketPulseViewModel.ClockAccentBrush) => nameof(MarketPulseClockAccentBrush),
            _ => string.Empty
        };
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            OnPropertyChanged(propertyName);
        }
    }

    private void OnToolPanePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(e.PropertyName))
        {
            OnPropertyChanged(e.PropertyName);
        }

        // Routed tool pane properties are saved once initialization is done, fire-and-forget like
        // the server session ones.
        if (_initialized && _propertyRouter.ShouldPersistToolPaneProperty(e.PropertyName))
        {
            RefreshLayoutConfiguration();
            _ = PersistLayoutOnlyAsync(false);
        }
    }

    private void OnWorkspaceCanvasPropertyChanged(
        object? sender,
        PropertyChangedEventArgs e)
    {
        var propertyName = _propertyRouter.ResolveWorkspaceCanvasProperty(e.PropertyName);
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            OnPropertyChanged(propertyName);
        }
    }

    private void OnSelectedDetailPropertyChanged(
        object? sender,
        PropertyChangedEventArgs e)
    {
        // A FeedRows change fans out to the four per-feed properties.
        if (e.PropertyName == nameof(SelectedInstrumentDetailViewModel.FeedRows))
        {
            OnPropertyChanged(nameof(SelectedInstrumentQuoteFeed));
            OnPropertyChanged(nameof(SelectedInstrumentBarsFeed));
            OnPropertyChanged(nameof(SelectedInstrumentPrecisionFeed));
            OnPropertyChanged(nameof(SelectedInstrumentDepthFeed));
        }

        var propertyName = _propertyRouter.ResolveSelectedDetailProperty(e.PropertyName);
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            OnPropertyChanged(propertyName);
        }

        // Any property whose name starts with Voice refreshes the instrument voice presentation.
        if (e.PropertyName?.StartsWith("Voice", StringComparison.Ordinal) == true)
        {
            NotifyInstrumentVoicePresentation();
        }
    }

    private void OnSearchPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var propertyName = _propertyRouter.ResolveSearchProperty(e.PropertyName);
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            OnPropertyChanged(propertyName);
        }

        // A selection change re-evaluates whether the add command can run.
        if (e.PropertyName == "SelectedSearchResult")
        {
            AddSelectedSearchResultCommand.NotifyCanExecuteChanged();
        }
    }

    private void OnAppearancePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var propertyName =
            _propertyRouter.ResolveAppearanceProperty(e.PropertyName);
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            OnPropertyChanged(propertyName);
        }

        // Appearance handling goes to the command object, which gets the initialization flag and
        // the current theme label; its result is then applied.
        var result = _appearanceCommand.HandlePropertyChanged(
            e.PropertyName,
            _initialized,
            SelectedAppearanceTheme.Label);
        ApplyAppearanceCommandResult(result);
    }

    private Task ConnectAsync() => ConnectCoreAsync();

    /// <summary>
    /// Connects with the options of the selected server profile; a successful connect brings the
    /// workspace in line with the service, as after a rollover.
    /// </summary>
    private async Task ConnectCoreAsync(CancellationToken cancellationToken = default)
    {
        // Invalid profile options stop here, and their validation message goes to the status bar.
        if (!_serverSession.TryCreateOptions(out var options, out var message))
        {
            StatusMessage = message;
            return;
        }

        var result = await _sessionCommands.ConnectAsync(
            options,
            _workspaceService.ConnectAsync,
            () => _workspaceService.Session,
            cancellationToken);
        StatusMessage = result.StatusMessage;
        if (result.Succeeded)
        {
            await SynchronizeWorkspaceAfterConnectAsync();
        }
    }

    public async Task RefreshWorkspaceAfterRolloverAsync()
    {
        var state = _workspaceService.RolloverState;
        // Runs only when a finished rollover has a revision not yet applied here and no sync or
        // disposal is under way.
        if (_disposing
            || _synchronizingWorkspace
            || state.IsRunning
            || state.Revision == _appliedRolloverRevision)
        {
            return;
        }

        var previousStatus = StatusMessage;
        try
        {
            await SynchronizeWorkspaceAfterConnectAsync();
            // A previous failure message becomes a success note only if the sync applied the new
            // revision and nothing else changed the status meanwhile.
            if (!_disposing
                && _appliedRolloverRevision == state.Revision
                && StatusMessage == previousStatus
                && previousStatus.StartsWith("Workspace refresh failed:", StringComparison.Ordinal))
            {
                StatusMessage = "Workspace configuration refreshed.";
            }
        }
        catch (Exception exception)
        {
            // Failures go to the status bar instead of being thrown; that prefix lets the next
            // successful refresh clear them.
            StatusMessage = $"Workspace refresh failed: {exception.Message}";
        }
    }

    private async Task SynchronizeWorkspaceAfterConnectAsync()
    {
        // Nested calls return at once instead of waiting; the flag is cleared even if the sync
        // throws.
        if (_synchronizingWorkspace)
        {
            return;
        }

        _synchronizingWorkspace = true;
        try
        {
            await SynchronizeWorkspaceCoreAsync();
        }
        finally
        {
            _synchronizingWorkspace = false;
        }
    }

    private async Task SynchronizeWorkspaceCoreAsync()
    {
        // The rollover state is taken as a snapshot; the load below is abandoned if it stops
        // matching the snapshot or disposal has begun.
        var revision = _workspaceService.RolloverState;
        if (revision.IsRunning)
        {
            return;
        }

        var layout = WorkspaceLayouts.Normalize(await _workspaceService.LoadLayoutAsync());
        if (_disposing || _workspaceService.RolloverState != revision)
        {
            return;
        }

        // The display mode and profile from before the reload are kept so a profile change can be
        // reported afterwards.
        var sourceDisplayMode = _activeDisplayMode;
        var sourceProfileId = _activeDisplayProfileId;
        _layout = layout;
        NotifyOperatorWindowSettingsChanged();
        OnPropertyChanged(nameof(AutoHideMinutes));
        LoadDisplayProfiles();
        var displayLayoutChanged = AlignDisplayMarketsAfterLoad();
        ClearPendingRuntimeStates();
        _marketPulse.ApplyLayout(_layout.MarketPulse);
        RefreshHeaderLayout();
        var runtimeStates = _workspaceService.GetRuntimeSnapshot();
        // Keys of non-system instruments, compared case-insensitively, decide which cards and
        // layout items remain.
        var runtimeKeys = runtimeStates
            .Where(state => !state.IsSystemInstrument)
            .Select(state => state.Instrument.StableKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        _marketAnalysisObserver.Retain(runtimeKeys);
        var selectedKey = SelectedInstrument?.Instrument.StableKey;
        var cardCollectionChanged = _instrumentCards.RemoveMissing(runtimeKeys);
        // Card items for instruments no longer in the runtime are removed from the layout; the
        // copy is needed because _layout is replaced inside the loop.
        foreach (var item in _layout.Items.Where(
            item => TALRIVO.Domain.WorkspaceLayouts.IsCard(item)
                && !runtimeKeys.Contains(item.ReferenceKey)).ToArray())
        {
            _layout = TALRIVO.Domain.WorkspaceLayouts.RemoveCard(_layout, item.ReferenceKey);
            cardCollectionChanged = true;
        }
        if (selectedKey is not null && !runtimeKeys.Contains(selectedKey))
        {
            SelectedInstrument = null;
        }
        var positionChanged = false;
        // States are applied in case-insensitive display symbol order; system instruments update
        // the pulse and header but get no card.
        foreach (var state in runtimeStates.OrderBy(
            state => state.Instrument.DisplaySymbol,
            StringComparer.OrdinalIgnoreCase))
        {
            _marketPulse.ApplyRuntime(state);
            ApplyHeaderRuntime(state);
            if (!state.IsSystemInstrument)
            {
                positionChanged |= UpsertCard(state, false);
            }
        }
        // Falls back to the first card when the selection was removed or never set.
        if (SelectedInstrument is null)
        {
            SelectedInstrument = _instrumentCards.FirstOrDefault();
        }
        ProjectActiveLayout();
        // Profile-change notices go out only when the reload switched the active display profile.
        if (sourceProfileId != _activeDisplayProfileId)
        {
            if (ActiveDisplayProfile.Region is not null)
            {
                DisplayProfileChanged?.Invoke(sourceDisplayMode, false);
            }

            OnWorkspaceArrangementProfileChanged();
            OnPropertyChanged(nameof(MarketsLayout));
            OnPropertyChanged(nameof(HeatMapLayout));
        }

        // Recording the revision marks this rollover as applied, which
        // RefreshWorkspaceAfterRolloverAsync compares against.
        _appliedRolloverRevision = revision.Revision;
        RefreshWorkspaceSummary();
        // The layout is saved only when an upsert reported a position change, the card set
        // changed, or display markets were realigned.
        if (positionChanged || cardCollectionChanged || displayLayoutChanged)
        {
            await PersistLayoutOnlyAsync(false);
        }
    }
}
