/*
 * Manages the main window's satellite windows and background work. It restores and persists
 * placement for the Debug, OtherOperations and Events windows, stops the trading and portfolio
 * capture on close with a recovery path, and keeps the connection catalog and cloud settings
 * refreshed on timers. It also handles Escape and pointer gestures for cards on the workspace.
 * Desk-window geometry flows from window events into a per-key placement state, then into the view
 * model, then to disk through one debounced timer that freeze and resume can suspend around
 * quitting. Work raised on other threads is posted to the UI thread before it touches the view
 * model.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Channels;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using TALRIVO.Domain;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Application.Commercial;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;
using TALRIVO.Updater;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// Missing width or height leaves the current value in place. The state is set to Normal first
    /// so the bounds apply to the restored window, and maximizing comes last so it happens over
    /// those bounds.
    /// </summary>
    private static void ApplyPlacement(Window window, DeskWindowLayout placement)
    {
        window.WindowState = WindowState.Normal;
        if (placement.Width is { } width)
            window.Width = width;
        if (placement.Height is { } height)
            window.Height = height;
        // Position is applied only when both coordinates are present; a lone X or Y is ignored.
        if (placement.X is { } x && placement.Y is { } y)
            window.Position = new PixelPoint(x, y);
        if (placement.IsMaximized)
            window.WindowState = WindowState.Maximized;
    }

    /// <summary>
    /// Has two phases. Normal completion disposes the services and completes each SQLite store's
    /// capture, returning true. If that throws, the user is asked to confirm recovery; declining
    /// returns false and leaves the flag unset, so the next call retries normal completion.
    /// Confirming sets the flag, and this call and every later one go straight to abandoning the
    /// capture. Returns false only on a declined dialog or a failed abandon.
    /// </summary>
    private async Task<bool> TryStopBusinessCaptureAsync()
    {
        if (!_businessCaptureRecoveryRequested)
        {
            try
            {
                // Services are disposed before CaptureDrainCompleted is read, so the drain state
                // checked below is the state after disposal.
                if (_tradingService is not null) await _tradingService.DisposeAsync();
                if (_portfolioService is not null) await _portfolioService.DisposeAsync();
                if (_tradingService?.Store is SqliteTradingStore sqliteTrading)
                {
                    // A store that tracks the capture lifecycle but whose drain was never
                    // acknowledged is not completed; the IOException sends control to the recovery
                    // dialog instead.
                    if (sqliteTrading.TracksCaptureLifecycle && !_tradingService.CaptureDrainCompleted)
                        throw new IOException(Loc.Text("Core_TradingCaptureHasNoAcknowledged_524ae3"));
                    await sqliteTrading.CompleteCaptureAsync(CancellationToken.None);
                }
                if (_portfolioService?.Store is SqlitePortfolioStore sqlitePortfolio)
                {
                    if (sqlitePortfolio.TracksCaptureLifecycle && !_portfolioService.CaptureDrainCompleted)
                        throw new IOException(Loc.Text("Core_PortfolioCaptureHasNoAcknowledged_1ef4a7"));
                    await sqlitePortfolio.CompleteCaptureAsync(CancellationToken.None);
                }
                return true;
            }
            catch (Exception exception)
            {
                SetCaptureRecoveryStatus(Loc.Text("Core_ClosingStoppedBusinessCaptureCould_693b56") + exception.Message);
                var confirmed = await new CaptureRecoveryWindow(exception.Message).ShowDialog<bool>(this);
                if (!confirmed) return false;
                // Once set, this call and every later one skip normal completion and go straight
                // to abandonment.
                _businessCaptureRecoveryRequested = true;
            }
        }

        try
        {
            SetCaptureRecoveryStatus(Loc.Text("Core_StoppingReadersAndWaitingFor_ceb00f"));
            if (_tradingService is not null) await _tradingService.AbandonCaptureAsync(CancellationToken.None);
            if (_portfolioService is not null) await _portfolioService.AbandonCaptureAsync(CancellationToken.None);
            if (_tradingService?.Store is SqliteTradingStore sqliteTrading)
                await sqliteTrading.AbandonCaptureAsync(CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10));
            if (_portfolioService?.Store is SqlitePortfolioStore sqlitePortfolio)
                await sqlitePortfolio.AbandonCaptureAsync(CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10));
            return true;
        }
        catch (Exception exception)
        {
            SetCaptureRecoveryStatus(Loc.Text("Core_ClosingStoppedIncompleteCaptureRecovery_6c1b33") + exception.Message);
            return false;
        }
    }

    /// <summary>
    /// Does nothing when the data context is not the workspace view model, so status is simply
    /// dropped.
    /// </summary>
    private void SetCaptureRecoveryStatus(string message)
    {
        if (DataContext is MainWindowViewModel workspace) workspace.StatusMessage = message;
    }

    /// <summary>
    /// The environment switch is on only for the exact value "1". The Escape handler is registered
    /// for the tunnel phase, so the window sees the key before any focused child can handle it.
    /// </summary>
    static MainWindow()
    {
        AutoShutdownTickInterval = TimeSpan.FromSeconds(15);
        UpdatePollingInterval = TimeSpan.FromHours(1);
        ChartJsonOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        ChartTraceEnabled = string.Equals(
            System.Environment.GetEnvironmentVariable("TALRIVO_CHART_TRACE"),
            "1", StringComparison.OrdinalIgnoreCase);
        CloudSettingsRefreshInterval = TimeSpan.FromMinutes(1);
        CloudSettingsShutdownFlush = TimeSpan.FromSeconds(3);
        InputElement.KeyDownEvent.AddClassHandler<MainWindow>((window, e) => window.OnCardDragKeyDown(e), RoutingStrategies.Tunnel);
    }
    /// <summary>
    /// Clearing the local value on the hosting presenter removes any transitions override set there
    /// for the drag.
    /// </summary>
    private void RestoreCardDragTransitions()
    {
        (_dragControl?.Parent as ContentPresenter)?.ClearValue(Animatable.TransitionsProperty);
    }

    /// <summary>
    /// A panel-card drag takes priority over an events-card gesture; only one is cancelled per
    /// Escape press, and the key is marked handled in either case.
    /// </summary>
    private void OnCardDragKeyDown(KeyEventArgs e)
    {
        if (e.Key != Key.Escape || DataContext is not MainWindowViewModel workspace) return;
        if (_dragCard is not null && _dragControl is { } control)
        {
            // A press that never passed the drag threshold has nothing to revert in the view
            // model, so only a started drag is cancelled.
            if (_dragStarted) workspace.CancelPanelDrag(_dragCard);
            _releasingPointerCapture = true;
            // The flag is true only while capture is released and is reset in finally even if
            // Capture throws.
            try { _dragPointer?.Capture(null); } finally { _releasingPointerCapture = false; }
            ClearDragState(control);
            e.Handled = true;
            return;
        }
        if (_eventsCardGesture == EventsCardGesture.None) return;
        if (_eventsCardGestureStarted) workspace.CancelEventsCardEdit();
        // Clearing the local value restores the transitions that a move gesture nulled when it
        // started.
        EventsCardView.ClearValue(Animatable.TransitionsProperty);
        if (_eventsCardPointer is { } pointer) ReleaseEventsCardCapture(pointer);
        _eventsCardGesture = EventsCardGesture.None;
        _eventsCardGestureStarted = false;
        e.Handled = true;
    }
    /// <summary>
    /// Strings and the start list are reset to empty values rather than null, and both execution
    /// JSON fields are cleared together.
    /// </summary>
    private void ClearChartExecutionState()
    {
        _chartContextId = "";
        _chartPushingContext = null;
        _chartExecutionLedger = null;
        _chartExecutionInstrument = null;
        _chartExecutionStarts = Array.Empty<DateTimeOffset>();
        _chartExecutionBatch = null;
        _chartExecutionJson = _lastChartExecutionJson = "";
    }

    /// <summary>
    /// The view model gets the catalog only if it is already the data context. Each call subscribes
    /// both handlers again on the given catalog.
    /// </summary>
    public void ConfigureConnectionCatalog(IConnectionCatalog catalog)
    {
        _connectionCatalog = catalog;
        if (DataContext is MainWindowViewModel workspace) workspace.ConnectionCatalog = catalog;
        catalog.ProfilesChanged += OnConnectionCatalogChanged;
        catalog.SynchronizationFailed += OnConnectionCatalogFailure;
    }

    /// <summary>
    /// Both loops start without being awaited; their tasks are kept in fields and end when the
    /// opening cancellation token is cancelled.
    /// </summary>
    private void StartConnectionCatalogSynchronization()
    {
        _cloudSettingsRefreshTask = RefreshCloudSettingsAsync(_openingCancellation.Token);
        _connectionCatalogSyncTask = SynchronizeConnectionCatalogAsync();
    }

    /// <summary>
    /// Syncs once at once, then every 15 seconds until the field becomes null or the token is
    /// cancelled. Cancellation is swallowed only when this token caused it; any other failure
    /// faults the stored task.
    /// </summary>
    private async Task SynchronizeConnectionCatalogAsync()
    {
        var token = _openingCancellation.Token;
        if (_connectionCatalog is null) return;
        try
        {
            await _connectionCatalog.SynchronizeAsync(token);
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(15));
            while (_connectionCatalog is not null && await timer.WaitForNextTickAsync(token))
                await _connectionCatalog.SynchronizeAsync(token);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
    }

    /// <summary>
    /// The settings instance is read once, so the periodic refresh keeps using the same object even
    /// if the field changes later. After shutdown starts, ticks continue but are skipped until the
    /// token is cancelled.
    /// </summary>
    private async Task RefreshCloudSettingsAsync(CancellationToken token)
    {
        var settings = _cloudSettings;
        if (settings is null) return;
        try
        {
            await RefreshStartupCloudSettingsAsync(token);
            using var timer = new PeriodicTimer(CloudSettingsRefreshInterval);
            while (await timer.WaitForNextTickAsync(token))
                if (!_shutdownStarted) await settings.RefreshAsync(token);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
    }

    /// <summary>
    /// The change may be raised off the UI thread, so applying it is posted to the dispatcher.
    /// </summary>
    private void OnSharedSettingsChanged()
        => Dispatcher.UIThread.Post(ApplySharedSettings);

    private void ApplySharedSettings()
    {
        if (_shutdownStarted || _cloudSettings is not { } settings
            || DataContext is not MainWindowViewModel workspace) return;
        // Because of short-circuiting, shared settings are not taken until the startup layout is
        // applied. Until both conditions hold, this retries every 250 ms. A take that succeeds
        // with a null layout ends the retries without applying anything.
        if (!_startupLayoutApplied || !settings.TryTakeSharedSettings(out var layout))
        {
            DispatcherTimer.RunOnce(ApplySharedSettings, TimeSpan.FromMilliseconds(250));
            return;
        }
        if (layout is not null) workspace.ApplySharedSettings(layout);
    }

    private async Task RefreshStartupCloudSettingsAsync(CancellationToken token)
    {
        if (_cloudSettings is null) return;
        var result = await _cloudSettings.RefreshAsync(token);
        // No status is shown once shutdown has begun or the token is cancelled, even though the
        // refresh finished.
        if (_shutdownStarted || token.IsCancellationRequested) return;
        // Any result other than the four named ones, including values added later, shows the
        // unavailable key.
        SetStartupCloudStatus(result switch
        {
            CloudSettingsRefreshResult.Current => "Shell_StartupCloudCurrent",
            CloudSettingsRefreshResult.Applied => "Shell_StartupCloudRetrieved",
            CloudSettingsRefreshResult.Empty => "Shell_StartupCloudEmpty",
            CloudSettingsRefreshResult.Conflict => "Shell_StartupCloudConflict",
            _ => "Shell_StartupCloudUnavailable"
        });
    }

    private void SetStartupCloudStatus(string key)
        => LifecycleOverlay.SetStartupCloudStatus(key);

    /// <summary>
    /// The profile list passed in is not used; the view model reloads the catalog itself. Any
    /// failure other than this window's cancellation is reported as Unavailable, which posts a
    /// second status update.
    /// </summary>
    private void OnConnectionCatalogChanged(IReadOnlyList<BrokerConnectionProfile> profiles)
        => Dispatcher.UIThread.Post(async () =>
        {
            if (_shutdownStarted || !_startupLayoutApplied || DataContext is not MainWindowViewModel workspace) return;
            try { await workspace.RefreshConnectionCatalogAsync(_openingCancellation.Token); }
            catch (OperationCanceledException) when (_openingCancellation.IsCancellationRequested) { }
            catch (Exception) { OnConnectionCatalogFailure(ConnectionCatalogFailure.Unavailable); }
        });

    private void OnConnectionCatalogFailure(ConnectionCatalogFailure failure)
        => Dispatcher.UIThread.Post(() =>
        {
            // For a conflict the names are joined with ", ", and an empty list is used when the
            // catalog is null; every other failure shows the deferred text.
            if (!_shutdownStarted && DataContext is MainWindowViewModel workspace)
                workspace.StatusMessage = failure == ConnectionCatalogFailure.Conflict
                    ? Loc.Format("ConnectionCatalog_Conflict", string.Join(", ", _connectionCatalog?.ConflictingProfileNames ?? Array.Empty<string>()))
                    : Loc.Text("ConnectionCatalog_Deferred");
        });

    /// <summary>
    /// Keeps one Debug window. A hidden instance is shown again, and the Closed handler clears the
    /// field so the next click builds a new one.
    /// </summary>
    private void OnOpenDebug(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel workspace) return;
        if (_debugWindow is not null)
        {
            if (!_debugWindow.IsVisible)
                _debugWindow.Show();
            _debugWindow.Activate();
            return;
        }
        _debugWindow = new DebugWindow(workspace);
        _debugWindow.Closed += (_, _) => _debugWindow = null;
        // Registration happens before Show so the Opened handler is in place for the first open.
        RegisterDeskWindow(_debugWindow, "Debug");
        _debugWindow.Show(this);
    }

    /// <summary>
    /// The starting placement is the saved layout for the key, or the window's current geometry
    /// when none is saved. Each later change of state, position or size goes to the placement
    /// state, then to the view model, then to a debounced save.
    /// </summary>
    private void RegisterDeskWindow(Window window, string key)
    {
        if (DataContext is not MainWindowViewModel workspace) return;
        var saved = workspace.SavedDeskWindows.GetValueOrDefault(key);
        var hasOpened = false;
        var placement = new DeskWindowPlacementState(saved ?? Geometry(window));
        _deskWindows[key] = (window, placement);
        window.Opened += (_, _) =>
        {
            hasOpened = true;
            // While layouts are frozen the opening is not recorded; the save request is also
            // ignored then.
            if (!_deskWindowLayoutsFrozen) workspace.UpdateDeskWindowLayout(key, placement.Capture(true));
            QueueDeskWindowSave();
        };
        window.PropertyChanged += (_, e) =>
        {
            // Only window-state changes are handled here; size and position arrive through Resized
            // and PositionChanged.
            if (e.Property != Window.WindowStateProperty) return;
            placement.Observe(Geometry(window), window.WindowState);
            workspace.UpdateDeskWindowLayout(key, placement.Capture(window.IsVisible));
            QueueDeskWindowSave();
        };
        window.PositionChanged += (_, _) =>
        {
            var geometry = Geometry(window);
            placement.Observe(geometry, window.WindowState);
            workspace.UpdateDeskWindowLayout(key, placement.Capture(window.IsVisible));
            QueueDeskWindowSave();
        };
        window.Resized += (_, _) =>
        {
            var geometry = Geometry(window);
            placement.Observe(geometry, window.WindowState);
            workspace.UpdateDeskWindowLayout(key, placement.Capture(window.IsVisible));
            QueueDeskWindowSave();
        };
        window.Closed += (_, _) =>
        {
            // A window counts as user-closed only if it had opened and was still visible when
            // Closed fired; one closed before opening or while hidden does not.
            bool userClosed = hasOpened && window.IsVisible;
            // When not user-closed, the saved entry keeps its geometry and gets IsOpen false. When
            // user-closed, that entry is then replaced by the placement captured with visibility
            // false.
            workspace.UpdateDeskWindowLayout(key,
                workspace.SavedDeskWindows.GetValueOrDefault(key) with { IsOpen = userClosed });
            if (userClosed) workspace.UpdateDeskWindowLayout(key, placement.Capture(false));
            QueueDeskWindowSave();
            _deskWindows.Remove(key);
        };
    }

    /// <summary>
    /// ClientSize is used when positive and Width or Height otherwise; a window not yet laid out
    /// has a zero client size and falls back.
    /// </summary>
    private static DeskWindowLayout Geometry(Window window) => new()
    {
        Width = window.ClientSize.Width > 0 ? window.ClientSize.Width : window.Width,
        Height = window.ClientSize.Height > 0 ? window.ClientSize.Height : window.Height,
        X = window.Position.X,
        Y = window.Position.Y,
        IsOpen = window.IsVisible
    };

    /// <summary>
    /// Debounces saves to 350 ms after the last request. Requests at 0, 100 and 200 ms restart the
    /// timer each time and give one save at about 550 ms. The timer is created once, stops itself
    /// on tick, and checks the freeze again before saving. A failed save is shown as a status
    /// message.
    /// </summary>
    private void QueueDeskWindowSave()
    {
        if (_deskWindowLayoutsFrozen) return;
        _deskWindowSaveTimer ??= new DispatcherTimer(TimeSpan.FromMilliseconds(350), DispatcherPriority.Background, async (_, _) =>
        {
            _deskWindowSaveTimer.Stop();
            if (!_deskWindowLayoutsFrozen && DataContext is MainWindowViewModel workspace)
            {
                try { await workspace.PersistDeskWindowLayoutsAsync(); }
                catch (Exception exception)
                { workspace.StatusMessage = Loc.Text("Core_WindowLayoutSaveFailed_5e8a01") + exception.Message; }
            }
        });
        _deskWindowSaveTimer.Stop();
        _deskWindowSaveTimer.Start();
    }

    private void CaptureDeskWindowLayouts()
    {
        if (DataContext is not MainWindowViewModel workspace) return;
        // Updates the view model for every registered window without queuing a save.
        foreach (var (key, registered) in _deskWindows)
        {
            registered.Placement.Observe(Geometry(registered.Window), registered.Window.WindowState);
            workspace.UpdateDeskWindowLayout(key, registered.Placement.Capture(registered.Window.IsVisible));
        }
    }

    private void FreezeDeskWindowLayouts()
    {
        // The layout is captured before freezing, so the snapshot reflects the windows as they
        // were before quitting began.
        CaptureDeskWindowLayouts();
        _deskWindowsClosedWhileFrozen.Clear();
        _deskWindowLayoutsFrozen = true;
        _deskWindowSaveTimer?.Stop();
    }

    private void ResumeDeskWindowLayouts()
    {
        // Unfreezing must come first; otherwise the save queued at the end would be ignored.
        _deskWindowLayoutsFrozen = false;
        if (DataContext is MainWindowViewModel workspace)
        {
            // A user close which succeeded while quitting remains closed on the
            // next launch, and is not overwritten by an older exit snapshot.
            foreach (var window in workspace.SavedDeskWindows)
                if (_deskWindowsClosedWhileFrozen.Contains(window.Key) && !_deskWindows.ContainsKey(window.Key))
                    workspace.UpdateDeskWindowLayout(window.Key, window.Value with { IsOpen = false });
        }
        _deskWindowsClosedWhileFrozen.Clear();
        CaptureDeskWindowLayouts();
        QueueDeskWindowSave();
    }

    /// <summary>
    /// Closes every owned window and polls every 20 ms until none remain. The deadline is checked
    /// after each pass, so at least one pass always runs before a TimeoutException after 9 seconds.
    /// </summary>
    private async Task CloseOwnedDeskWindowsAsync()
    {
        var deadline = DateTimeOffset.UtcNow.AddSeconds(9);
        while (OwnedWindows.Count > 0)
        {
            // Empty the framework-owned collection in one pass.
            foreach (var child in OwnedWindows.ToArray()) child.Close();

            if (DateTimeOffset.UtcNow >= deadline)
                throw new TimeoutException(Loc.Text("Core_OwnedWindowCleanupIsStill_f826ce"));
            await Task.Delay(20);
        }
    }

    private void OnDisplayProfileSelectorClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button button
            || DataContext is not MainWindowViewModel workspace) return;
        BuildDisplayProfileMenu(workspace).ShowAt(button);
    }

    /// <summary>
    /// Builds the automatic entry, a separator, then one entry per display profile choice. Each
    /// entry shows its label with a dimmed suffix, and clicking it activates the profile by id.
    /// </summary>
    internal static MenuFlyout BuildDisplayProfileMenu(MainWindowViewModel workspace)
    {
        var menu = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
        MenuItem Item(string id, string label, string icon, bool selected, string suffix)
        {
            var item = new MenuItem
            {
                MinWidth = 260,
                Icon = new TextBlock
                {
                    Text = icon,
                    Width = 18,
                    HorizontalAlignment = HorizontalAlignment.Center
                },
                Header = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 16,
                    Children =
                    {
                        new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center },
                        new TextBlock
                        {
                            Text = suffix,
                            Opacity = .6,
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    }
                }
            };
            item.Click += async (_, _) => await workspace.ActivateDisplayProfileAsync(id);
            return item;
        }
        var autoId = workspace.NextAutomaticDisplayProfile;
        // With automatic mode on and label A and next id B, the suffix is "A · B", or just "A"
        // when the id is empty. With automatic mode off, it is the id alone.
        var automaticSuffix =workspace.AutomaticDisplayProfile ? (autoId.Length == 0
                ? workspace.ActiveDisplayLabel
                : workspace.ActiveDisplayLabel + " · " + autoId):autoId;
        menu.Items.Add(Item("auto", Loc.Text("Shell_DisplayProfileAuto"),
                "◷", workspace.AutomaticDisplayProfile, automaticSuffix));
        menu.Items.Add(new Separator());
        foreach (var profile in workspace.DisplayProfileChoices)
            menu.Items.Add(Item(profile.Id, profile.Name, profile.Icon, profile.Selected, ""));
        return menu;
    }

    private void OnOpenOtherOperations(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel workspace) return;
        // Unlike the Debug and Events handlers, Show is called whether or not the window is
        // visible.
        if (_otherOperationsWindow is not null)
        {
            _otherOperationsWindow.Show();
            _otherOperationsWindow.Activate();
            return;
        }

        _otherOperationsWindow = new OtherOperationsWindow(workspace);
        _otherOperationsWindow.Closed += (_, _) => _otherOperationsWindow = null;
        RegisterDeskWindow(_otherOperationsWindow, "OtherOperations");
        _otherOperationsWindow.Show(this);
    }

    private void OnOpenEvents(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel workspace) return;
        if (_eventsWindow is not null)
        {
            if (!_eventsWindow.IsVisible) _eventsWindow.Show();
            _eventsWindow.Activate();
            return;
        }
        // The trading callback is passed only when a trading service exists; otherwise the Events
        // window receives null.
        _eventsWindow = new EventsWindow(
            workspace,
            () => OnOpenAudio(this, new RoutedEventArgs()),
            _tradingService is null
                ? null
                : () => OnOpenTrading(this, new RoutedEventArgs()));
        _eventsWindow.Closed += (_, _) => _eventsWindow = null;
        RegisterDeskWindow(_eventsWindow, "Events");
        _eventsWindow.Show(this);
    }

    /// <summary>
    /// Only a left press outside the card's interactive parts counts. A double click opens the
    /// Events window. Otherwise, a press on an unlocked layout starts a pending resize from the
    /// grip or a move elsewhere, recording the pointer origin and the starting size or position.
    /// The pointer is captured so moves keep arriving outside the card.
    /// </summary>
    private void OnEventsCardPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel workspace) return;
        if (sender is not EventsCardControl card
            || !e.GetCurrentPoint(card).Properties.IsLeftButtonPressed
            || card.IsInteractive(e.Source)) return;
        if (e.ClickCount >= 2)
        {
            OnOpenEvents(this, new RoutedEventArgs());
            e.Handled = true;
            return;
        }

        // The press is consumed before the lock check, so a locked layout still swallows it.
        e.Handled = true;
        if (workspace.LayoutLocked) return;
        _eventsCardGesture = card.IsResizeGrip(e.Source)
            ? EventsCardGesture.Resize
            : EventsCardGesture.Move;
        _eventsCardGestureStarted = false;
        _eventsCardPointerOrigin = GetWorkspaceLogicalPoint(e);
        _eventsCardOrigin = _eventsCardGesture == EventsCardGesture.Resize
            ? new Point(workspace.EventsCard.Width, workspace.EventsCard.Height)
            : new Point(workspace.EventsCard.CanvasLeft, workspace.EventsCard.CanvasTop);
        _eventsCardPointer = e.Pointer;
        e.Pointer.Capture(card);
    }

    private void OnEventsCardPointerMoved(object? sender, PointerEventArgs e)
    {
        if (DataContext is not MainWindowViewModel workspace || _eventsCardGesture == EventsCardGesture.None) return;
        // A lock applied mid-gesture cancels any started edit and releases capture.
        if (workspace.LayoutLocked)
        {
            if (_eventsCardGestureStarted) workspace.CancelEventsCardEdit();
            ReleaseEventsCardCapture(e.Pointer);
            return;
        }

        var delta = GetWorkspaceLogicalPoint(e) - _eventsCardPointerOrigin;
        if (!_eventsCardGestureStarted)
        {
            // The gesture starts only when movement exceeds 4 units on an axis: a delta of (3, 4)
            // is ignored, while (5, 0) begins the edit.
            if (Math.Abs(delta.X) <= 4 && Math.Abs(delta.Y) <= 4) return;
            if (!workspace.BeginEventsCardEdit())
            {
                ReleaseEventsCardCapture(e.Pointer);
                return;
            }
            _eventsCardGestureStarted = true;
            // Transitions are removed only for moves, so the card follows the pointer without
            // animation; resizing keeps them.
            if (_eventsCardGesture == EventsCardGesture.Move) EventsCardView.Transitions = null;
        }
        // The new value is the start value plus the delta. A card 300 by 200 dragged by (40, −10)
        // previews 340 by 190.
        if (_eventsCardGesture == EventsCardGesture.Resize)
            workspace.PreviewEventsCardSize(
                _eventsCardOrigin.X + delta.X,
                _eventsCardOrigin.Y + delta.Y);
        else
            workspace.PreviewEventsCardPosition(
                _eventsCardOrigin.X + delta.X,
                _eventsCardOrigin.Y + delta.Y);

        e.Handled = true;
    }

}
