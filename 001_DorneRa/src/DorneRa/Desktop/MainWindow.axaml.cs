/*
 * Opens the trading workspace once the main window is on screen and manages the windows around it:
 * clock, week view, heat map, markets, portfolio, session desk, replay and one trade window per
 * instrument. The Configure methods hand services and window factories to the window. OnOpened
 * subscribes to view model events and starts OpenWorkspaceAsync, which starts the market upload
 * pump, loads cards with startup progress, reopens saved desk windows and then starts background
 * synchronization. Floating windows save their layout through the view model as it changes and
 * when they close, and each save is tracked so FinishFloatingWindowTasksAsync or
 * FinishTradeWindowTasksAsync can wait for it. While backup positions are recovered or shutdown
 * has started, FloatingPositionsFrozen stops those saves.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Commercial;
using TALRIVO.Application.Services;
using TALRIVO.Application.Updates;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using DorneRa.Desktop.Updates;
using DorneRa.Desktop.Controls;
using TALRIVO.Domain;
using TALRIVO.Commercial;
using TALRIVO.Persistence;
using TALRIVO.Updater;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// Open trade windows keyed by instrument stable key, case-insensitively; an entry is added
    /// when a window is created and removed by that window's Closed handler.
    /// </summary>
    private readonly Dictionary<string, ManualTradeWindow> _manualTradeWindows = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Layout saves still running for the floating windows; TrackFloatingWindowTaskAsync adds and
    /// removes entries, and FinishFloatingWindowTasksAsync waits until the set is empty.
    /// </summary>
    private readonly HashSet<Task> _floatingWindowTasks = [];
    /// <summary>
    /// Layout saves still running for trade windows, kept apart from the floating-window saves so
    /// each group can be awaited on its own.
    /// </summary>
    private readonly HashSet<Task> _tradeWindowTasks = [];
    private string _lastChartStatusSignature = string.Empty;
    private ChartBridgeBar[] _lastSentChartBars = [];
    /// <summary>
    /// Trimmed commercial status text, never null, shown again whenever the update card tooltip is
    /// rebuilt.
    /// </summary>
    private string _commercialStatus = string.Empty;
    /// <summary>
    /// Accumulates session recovery progress reports into the counts, summary and messages the
    /// recovery panel shows.
    /// </summary>
    private readonly SessionRecoveryProgressTracker _sessionRecoveryProgress = new();
    private Task _startupHeaderTask = Task.CompletedTask;
    /// <summary>
    /// Cancelled by CancelBeforeFirstShowAsync; its token goes to the market upload pump and to
    /// view model initialization, so an opening still in progress stops.
    /// </summary>
    private readonly CancellationTokenSource _openingCancellation = new();
    private string _chartContextId = string.Empty;
    private string _lastChartExecutionJson = string.Empty;
    private DateTimeOffset[] _chartExecutionStarts = [];
    private string _chartExecutionJson = string.Empty;
    /// <summary>
    /// Starts as a completed task, so awaiting it before any synchronization has begun returns at
    /// once.
    /// </summary>
    private Task _connectionCatalogSyncTask = Task.CompletedTask;
    private Task _cloudSettingsRefreshTask = Task.CompletedTask;
    /// <summary>
    /// Desk windows keyed case-insensitively by name, each with the placement state kept for it.
    /// </summary>
    private readonly Dictionary<string, (Window Window, DeskWindowPlacementState Placement)> _deskWindows =
        new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _deskWindowsClosedWhileFrozen = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, SessionTapeWindow> _sessionTapeWindows =
        new(StringComparer.OrdinalIgnoreCase);

    public MainWindow()
    {
        InitializeComponent();
        // The localization service outlives this window, so the handler is removed on Closed to
        // stop the service holding a closed window.
        LocalizationService.Current.LanguageChanged += OnUiLanguageChanged;
        Closed += (_, _) => LocalizationService.Current.LanguageChanged -= OnUiLanguageChanged;
        Opened += OnOpened;
        // Closing this window does not close its owned windows first: the shutdown in Closing
        // closes them itself.
        ClosingBehavior = WindowClosingBehavior.OwnerWindowOnly;
        Closing += MainWindow_Closing;
        UpdateVersionText.Text = BuildIdentity.Version;
    }

    private Task? _openingTask;
    private bool _startupLayoutApplied;

    /// <summary>
    /// The workspace opens once the prepared window is on screen: the view model loads its cards
    /// under the startup overlay, the desk windows left open reopen, and the desk becomes usable.
    /// </summary>
    private void OnOpened(object? sender, EventArgs e)
    {
        // Unsubscribes first so the workspace opens once even if Opened is raised again.
        Opened -= OnOpened;
        if (DataContext is not MainWindowViewModel viewModel)
        {
            // With no workspace view model there is nothing to open; clearing the lifecycle
            // progress keeps the startup overlay from staying up.
            ResetLifecycleProgress();
            return;
        }

        viewModel.PropertyChanged += OnViewModelPropertyChanged;
        viewModel.WorkspaceCardRevealRequested += OnWorkspaceCardRevealRequested;
        viewModel.RecoveryControlRequested += OnRecoveryControlRequested;
        viewModel.Instruments.CollectionChanged += OnTradeUniverseChanged;
        viewModel.DisplayProfileChanged += OnDisplayProfileChanged;
        // The handler cannot await, so the opening task is kept in a field instead of being
        // dropped.
        _openingTask = OpenWorkspaceAsync(viewModel);
    }

    private async Task OpenWorkspaceAsync(MainWindowViewModel viewModel)
    {
        // Read once before initialization, so every startup step of this opening shows or hides
        // the TWS step the same way.
        var includeTws = viewModel.StartupAutoConnectPlanned;
        var token = _openingCancellation.Token;
        try
        {
            // The market upload pump starts before a session recovery can queue bars for it; a
            // failed start leaves the desk usable and says why in the market sync status.
            try { if (_marketCloud is not null) await _marketCloud.StartAsync(token); }
            catch (Exception error) when (error is not OperationCanceledException) { viewModel.MarketSyncStatus = error.Message; }
            // Cards load on the thread pool, so their progress is shown from the UI thread.
            await viewModel.InitializeAsync(
                token,
                onCardsProgress: (_, _) => Dispatcher.UIThread.InvokeAsync(
                    () => ShowStartupStepAsync(StartupProgressStep.Cards, includeTws)),
                onAutoConnect: () => ShowStartupStepAsync(StartupProgressStep.Tws, includeTws));
            // Cards are loaded and any auto-connect has run by this point, so the progress moves
            // to the dashboard step.
            await ShowStartupStepAsync(StartupProgressStep.Dashboard, includeTws);
            // Iterates a copy, so changes to SavedDeskWindows while desk windows open cannot break
            // the loop.
            foreach (var (key, layout) in viewModel.SavedDeskWindows.ToArray())
            {
                if (layout.IsOpen)
                    OpenDeskWindow(key);
            }
            // Set only after the saved desk windows have reopened; a failed or cancelled opening
            // leaves it false.
            _startupLayoutApplied = true;
            // These background services start only when the opening succeeded; a failure above
            // skips all four.
            StartConnectionCatalogSynchronization();
            StartAutoShutdown(viewModel);
            StartCommercialSessionGuard();
            _tradeSync?.Start();
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // A cancelled opening means the window is being released before it was shown, so the
            // header and progress are left as they are.
            return;
        }
        catch (Exception error)
        {
            // A failed opening leaves the desk usable and says why in the status line.
            viewModel.StatusMessage = error.Message;
        }

        // Reached after both success and a reported failure, so the header is revealed and the
        // overlay cleared either way.
        WorkspaceHeaderBand.Opacity = 1;
        ResetLifecycleProgress();
        SyncWorkspaceViewport(viewModel);
    }

    /// <summary>
    /// A prepared window that is never shown releases what it holds through the same shutdown as
    /// a close, without waiting for a user.
    /// </summary>
    internal async Task CancelBeforeFirstShowAsync()
    {
        // Cancelling first stops the opening work before the shutdown begins releasing services.
        _openingCancellation.Cancel();
        if (await PrepareShutdownAsync())
        {
            // Marks the shutdown as done before Close raises Closing; when preparation reports
            // false the window stays open.
            _shutdownCompleted = true;
            Close();
        }
    }

    private Task PresentLifecycleProgressAsync() =>
        Dispatcher.UIThread.InvokeAsync(static () => { }, DispatcherPriority.Background).GetTask();

    private void OnWorkspaceCardRevealRequested(InstrumentCardViewModel card)
    {
        if (DataContext is not MainWindowViewModel viewModel)
            return;
        var scale = ResolveWorkspaceScale(viewModel);
        // The offset is the card's canvas position times the workspace scale, with a negative top
        // clamped to zero; for example left 120, top -10 at scale 1.5 scrolls to (180, 0).
        WorkspaceScrollViewer.Offset = new Avalonia.Vector(card.CanvasLeft * scale, Math.Max(0, card.CanvasTop) * scale);
    }

    /// <summary>
    /// The recovery button pauses a running session recovery and resumes a paused one.
    /// </summary>
    private void OnRecoveryControlRequested()
    {
        // Does nothing until ConfigureSessionRecovery has supplied a recovery service.
        if (_sessionRecovery is null || DataContext is not MainWindowViewModel viewModel)
            return;
        if (_sessionRecovery.IsPaused)
            _sessionRecovery.Resume();
        else
            _sessionRecovery.Pause();
        // The button text names the action the next click performs: Resume while paused, Pause
        // while running.
        viewModel.RecoveryControlText = _sessionRecovery.IsPaused ? Loc.Text("Core_Resume_d640c7") : Loc.Text("Core_Pause_858e4b");
    }

    /// <summary>
    /// A trade window belongs to a listed instrument, so one whose instrument left the workspace
    /// closes.
    /// </summary>
    private void OnTradeUniverseChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel)
            return;
        // Uses the same case-insensitive comparison as the trade window dictionary, so keys
        // differing only in case still match.
        var listed = viewModel.Instruments.Select(card => card.Instrument.StableKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Iterates a copy because closing a window removes its entry through the Closed handler.
        foreach (var (key, window) in _manualTradeWindows.ToArray())
        {
            if (!listed.Contains(key))
                window.Close();
        }
    }

    /// <summary>
    /// A display profile with a market region moves the markets and heat-map layouts to that
    /// market, so the open windows take the new layouts.
    /// </summary>
    private void OnDisplayProfileChanged(WorkspaceDisplayMode previousMode, bool resolved)
    {
        if (DataContext is not MainWindowViewModel viewModel)
            return;
        // Windows that are not open are null and skipped; they pick up the new layout when they
        // next open.
        _marketsWindow?.ApplyLayout(viewModel.MarketsLayout);
        _heatMapWindow?.ApplyLayout(viewModel.HeatMapLayout);
    }

    private void OnOpenClock(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        // One clock window exists at a time; a hidden one is shown again instead of creating
        // another.
        if (_clockWindow is not null)
        {
            if (!_clockWindow.IsVisible)
            {
                _clockWindow.Show();
            }
            _clockWindow.Activate();
            return;
        }

        // Each value is passed as a getter, so the clock reads the view model's current data every
        // time instead of the values at creation.
        _clockWindow = new ClockWindow(
            () => viewModel.MarketPulseItems,
            () => viewModel.ClockSession,
            () => viewModel.ClockTrendValue,
            () => viewModel.QuoteHighlightMode?.Mode ?? QuoteHighlightMode.ValueBackground,
            () => viewModel.QuoteHighlightDurationMs,
            () => viewModel.SelectedAppearanceTheme);
        // Dragging is locked while positions are frozen or the workspace layout is locked.
        _clockWindow.IsPositionLocked = () => FloatingPositionsFrozen || viewModel.LayoutLocked;
        _clockWindow.ApplyLayout(viewModel.FloatingClockLayout);

        var window = _clockWindow;
        FloatingClockLayoutDocument? closingLayout = null;
        // The layout is captured in Closing while the window still has its bounds, and saved after
        // Closed.
        window.Closing += (_, _) => closingLayout = window.CaptureLayout(viewModel.FloatingClockLayout);
        window.LayoutChanged += (_, _) =>
        {
            // Every layout change is saved at once unless positions are frozen, and the save is
            // tracked so pending work can be awaited.
            if (!FloatingPositionsFrozen)
            {
                _ = TrackFloatingWindowTaskAsync(viewModel.SaveFloatingClockLayoutAsync(window.CaptureLayout(viewModel.FloatingClockLayout)));
            }
        };
        window.Closed += (_, _) =>
        {
            // Cleared first so a later open creates a new window instead of reusing the closed
            // one.
            _clockWindow = null;
            var layout = closingLayout;
            // Nothing is saved when positions are frozen or no layout was captured while closing.
            if (!FloatingPositionsFrozen && layout is not null)
            {
                _ = TrackFloatingWindowTaskAsync(viewModel.SaveFloatingClockLayoutAsync(layout));
            }
        };
        window.Show(this);
    }

    private void OpenWeekView(
        MainWindowViewModel viewModel,
        InstrumentCardViewModel card)
    {
        if (_weekViewWindow is not null)
        {
            // An open week view is switched to the card just chosen rather than a second window
            // being created.
            _weekViewWindow.SetInstrument(() => card.LatestState);
            if (!_weekViewWindow.IsVisible)
            {
                _weekViewWindow.Show();
            }
            _weekViewWindow.Activate();
            return;
        }

        _weekViewWindow = new WeekViewWindow();
        // Same lock rule as the clock: frozen positions or a locked workspace layout.
        _weekViewWindow.IsPositionLocked = () => FloatingPositionsFrozen || viewModel.LayoutLocked;
        _weekViewWindow.SetInstrument(() => card.LatestState);
        _weekViewWindow.ApplyLayout(viewModel.FloatingWeekViewLayout);

        var window = _weekViewWindow;
        FloatingWeekViewLayoutDocument? closingLayout = null;
        // Captured in Closing while bounds are valid, then saved from Closed unless positions are
        // frozen.
        window.Closing += (_, _) => closingLayout = window.CaptureLayout(viewModel.FloatingWeekViewLayout);
        window.LayoutChanged += (_, _) =>
        {
            if (!FloatingPositionsFrozen)
            {
                _ = TrackFloatingWindowTaskAsync(viewModel.SaveFloatingWeekViewLayoutAsync(window.CaptureLayout(viewModel.FloatingWeekViewLayout)));
            }
        };
        window.Closed += (_, _) =>
        {
            // Cleared before the save so the next request opens a fresh window.
            _weekViewWindow = null;
            var layout = closingLayout;
            if (!FloatingPositionsFrozen && layout is not null)
            {
                _ = TrackFloatingWindowTaskAsync(viewModel.SaveFloatingWeekViewLayoutAsync(layout));
            }
        };
        window.Show(this);
    }

    private void OnOpenInstrumentWeekView(object? sender, RoutedEventArgs e)
    {
        if (DataContext is MainWindowViewModel viewModel &&
            sender is MenuItem { CommandParameter: InstrumentCardViewModel card })
        {
            OpenWeekView(viewModel, card);
        }
    }

    private void OnOpenInstrumentTrade(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel ||
            sender is not MenuItem { CommandParameter: InstrumentCardViewModel card })
        {
            return;
        }
        // A card no longer in the workspace, for example from a menu opened before it was removed,
        // gets a status message instead of a window.
        if (!viewModel.Instruments.Contains(card))
        {
            viewModel.StatusMessage = Loc.Text("Core_TradeWindowIsUnavailableFor_58a674");
            return;
        }
        var key = card.Instrument.StableKey;
        if (_manualTradeWindows.TryGetValue(key, out var existing))
        {
            // Reusing a window still rebinds it, so its commercial and paper-ticket state reflect
            // the current access.
            ApplyCommercialManualTradeState(existing, viewModel, key);
            if (!existing.IsVisible)
            {
                existing.Show(this);
            }
            existing.Activate();
            return;
        }

        var window = new ManualTradeWindow();
        window.IsPositionLocked = () => FloatingPositionsFrozen || viewModel.LayoutLocked;
        ApplyCommercialManualTradeState(window, viewModel, key);
        // Trade layouts are stored per instrument key, so each instrument's window keeps its own
        // position.
        window.ApplyLayout(viewModel.FloatingTradeLayout, key);
        _manualTradeWindows.Add(key, window);
        window.LayoutChanged += (_, _) =>
        {
            if (!FloatingPositionsFrozen)
            {
                _ = TrackTradeWindowTaskAsync(viewModel.SaveFloatingTradeLayoutAsync(window.CaptureLayout(viewModel.FloatingTradeLayout, key)));
            }
        };
        // Moving or resizing changes Bounds, and those changes are saved as well as LayoutChanged
        // ones, both in the trade task set.
        window.PropertyChanged += (_, propertyChanged) =>
        {
            if (propertyChanged.Property == Window.BoundsProperty && !FloatingPositionsFrozen)
            {
                _ = TrackTradeWindowTaskAsync(viewModel.SaveFloatingTradeLayoutAsync(window.CaptureLayout(viewModel.FloatingTradeLayout, key)));
            }
        };
        // No layout is captured on close; the saves made during moves and layout changes hold the
        // last position.
        window.Closed += (_, _) => _manualTradeWindows.Remove(key);
        window.Show(this);
    }

    /// <summary>
    /// Positions freeze while backup window positions are being recovered or once shutdown has
    /// started, so their intermediate moves are not saved over the layout.
    /// </summary>
    private bool FloatingPositionsFrozen => _recoveringBackupPositions || _shutdownStarted;

    private IEnumerable<Window> FloatingWorkspaceWindows =>
        new Window?[] { _clockWindow, _dashboardWindow, _weekViewWindow, _heatMapWindow, _debugWindow, _eventsWindow }.OfType<Window>();

    private async Task TrackFloatingWindowTaskAsync(Task task)
    {
        // Added before awaiting and removed in finally, so a failed save also leaves the set; the
        // failure still reaches the returned task.
        _floatingWindowTasks.Add(task);
        try
        {
            await task;
        }
        finally
        {
            _floatingWindowTasks.Remove(task);
        }
    }

    private async Task FinishFloatingWindowTasksAsync()
    {
        // Waits on a snapshot and then checks again, because saves started while waiting join the
        // set; if any awaited save failed, WhenAll rethrows and the wait ends with that exception.
        while (_floatingWindowTasks.Count > 0)
        {
            await Task.WhenAll(_floatingWindowTasks.ToArray());
        }
    }

    private async Task TrackTradeWindowTaskAsync(Task task)
    {
        _tradeWindowTasks.Add(task);
        try
        {
            await task;
        }
        finally
        {
            _tradeWindowTasks.Remove(task);
        }
    }

    private async Task FinishTradeWindowTasksAsync()
    {
        // Same loop as the floating-window wait, applied to trade-window saves.
        while (_tradeWindowTasks.Count > 0)
        {
            await Task.WhenAll(_tradeWindowTasks.ToArray());
        }
    }

    /// <summary>
    /// A paper draft needs the order commands, a card still in the workspace, and a connected clock
    /// session.
    /// </summary>
    private bool CanOpenPaperDraft(MainWindowViewModel viewModel, InstrumentCardViewModel card) =>
        _orderCommands is not null &&
        viewModel.Instruments.Contains(card) &&
        viewModel.ClockSession.State == BrokerConnectionState.Connected;

    /// <summary>
    /// Binds a trade window to its instrument's card, looked up again on every call. Paper tickets
    /// open only while the commercial access the workspace opened with still allows.
    /// </summary>
    private void ApplyCommercialManualTradeState(ManualTradeWindow window, MainWindowViewModel viewModel, string key)
    {
        // Looks the card up by key on each call, so a removed card yields null and the current
        // instance is always used.
        InstrumentCardViewModel? Card() => viewModel.Instruments.FirstOrDefault(
            item => item.Instrument.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase));
        window.SetInstrument(
            () => Card()?.LatestState,
            () => _commercialAccess?.IsAllowed != false && Card() is { } card && CanOpenPaperDraft(viewModel, card),
            direction => Card() is { } card && OpenPaperDraftFromCard(viewModel, card, key, direction));
    }

    private bool OpenPaperDraftFromCard(MainWindowViewModel viewModel, InstrumentCardViewModel card, string key, OrderDirection direction)
    {
        // Checked again at click time because the workspace or order commands may have changed
        // since the ticket was enabled.
        if (_orderCommands is null || !viewModel.Instruments.Contains(card) || card.Instrument.StableKey != key)
        {
            viewModel.StatusMessage = Loc.Text("Core_PaperOrderDeskIsUnavailable_ff8d2e");
            return false;
        }

        try
        {
            var context = _orderCommands.GetContext();
            // Takes the live market entry for this instrument, skipping system instruments; it may
            // be null, and the quote projection gets it as is.
            var live = context.Market.FirstOrDefault(item => !item.IsSystemInstrument && item.Instrument.StableKey == key);
            var quote = ManualTradeQuoteProjection.Build(live, DateTimeOffset.UtcNow);
            // A buy needs an ask to buy at and a sell needs a bid to sell at; a missing side or a
            // disconnected session stops here with a status message.
            if (context.Session.State != BrokerConnectionState.Connected || (direction == OrderDirection.Buy ? quote.BuyAtAsk : quote.SellAtBid) is null)
            {
                viewModel.StatusMessage = Loc.Format("Core_LiveBidAskIsUnavailable_3ecd44", card.DisplaySymbol);
                return false;
            }
            // Opens or activates the order desk through the same handler the menu uses.
            OnOpenOrderDesk(this, new RoutedEventArgs());
            // True only when the desk window exists and accepted the seeded quote; a null desk
            // counts as failure.
            if (_orderDeskWindow?.SeedManualQuote(key, direction) == true)
            {
                return true;
            }

            viewModel.StatusMessage = Loc.Format("Core_LiveBidAskIsUnavailable_3ecd44", card.DisplaySymbol);
        }
        catch (Exception exception)
        {
            // Any error while building the draft becomes a status message, and the method returns
            // false.
            viewModel.StatusMessage = Loc.Format("Core_PaperOrderDeskCouldNot_af33bf", exception.Message);
        }

        return false;
    }

    private async void OnToggleInstrumentPrecision(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel ||
            sender is not MenuItem { CommandParameter: InstrumentCardViewModel card } item)
        {
            return;
        }
        await viewModel.ToggleInstrumentPrecisionAsync(card);
        // The check mark is set after the awaited toggle from the card's actual state, not from
        // the menu click.
        item.IsChecked = card.TransactionPrecisionEnabled;
    }

    private async void OnSelectInstrumentAcquisitionHours(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel ||
            sender is not MenuItem { CommandParameter: InstrumentCardViewModel card, Tag: string mode })
        {
            return;
        }
        // A Tag of "TradingHours" selects trading hours; any other string tag passes false.
        await viewModel.SetInstrumentAcquisitionHoursAsync(card, mode == "TradingHours");
    }

    private async void OnToggleInstrumentAutoHide(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel ||
            sender is not MenuItem { CommandParameter: InstrumentCardViewModel card } item)
        {
            return;
        }

        await viewModel.ToggleCardAutoHideCommand.ExecuteAsync(card);
        // Like precision, the check mark follows the card's state after the command finishes.
        item.IsChecked = card.AutoHideEnabled;
    }

    private async void OnHideInstrumentCard(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel ||
            sender is not MenuItem { CommandParameter: InstrumentCardViewModel card })
        {
            return;
        }

        await viewModel.ToggleWorkspaceCardVisibilityCommand.ExecuteAsync(card);
    }

    private void OnToggleInstrumentLegend(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel ||
            sender is not MenuItem item)
        {
            return;
        }
        // The legend flag lives in the view model; the menu item only mirrors it.
        viewModel.QuoteLegendVisible = !viewModel.QuoteLegendVisible;
        item.IsChecked = viewModel.QuoteLegendVisible;
    }

    public void ConfigurePortfolio(PortfolioService service, IQuoteWorkspaceService workspace)
    {
        _portfolioService = service;
        // The factory closes over both services, so each open creates a new portfolio window bound
        // to them.
        _createPortfolio = () => new PortfolioWindow(service, workspace);
    }

    private void OnOpenPortfolio(object? sender, RoutedEventArgs e)
    {
        if (_createPortfolio is null)
        {
            return;
        }

        if (_portfolioWindow is not null)
        {
            _portfolioWindow.Activate();
            return;
        }

        _portfolioWindow = _createPortfolio();
        // Legacy account history is configured only when a session desk with a non-blank
        // workstation root exists.
        if (!string.IsNullOrWhiteSpace(_sessionDesk?.WorkstationRoot))
        {
            _portfolioWindow.ConfigureLegacyAccountHistory(_sessionDesk.WorkstationRoot);
        }
        // Cleared on Closed so the next open calls the factory again.
        _portfolioWindow.Closed += (_, _) => _portfolioWindow = null;
        RegisterDeskWindow(_portfolioWindow, "Accounts");
        _portfolioWindow.Show(this);
    }

    public void ConfigureSessionDesk(SessionDeskController controller)
    {
        _sessionDesk = controller;
        // Saved tasks run by themselves from here on; PrepareShutdownAsync stops the scheduler.
        controller.Start();
        // Session desk hooks let the desk recover window positions and prepare a workspace backup
        // through this window.
        controller.RecoverWindowPositions = RestoreBackupPositionsAsync;
        controller.PrepareWorkspaceBackup = async () =>
        {
            if (DataContext is not MainWindowViewModel viewModel)
            {
                return;
            }
            // Pane height and desk window layouts are captured before the view model persists
            // window state, so the saved state includes them; without a view model nothing is
            // backed up.
            CaptureToolPaneHeight(viewModel);
            CaptureDeskWindowLayouts();
            await viewModel.PersistWindowStateAsync(this);
        };
    }

    private void OnOpenSessionDesk(object? sender, RoutedEventArgs e)
    {
        if (_sessionDesk is null)
        {
            return;
        }

        if (_sessionDeskWindow is not null)
        {
            _sessionDeskWindow.Activate();
            return;
        }

        // One session desk window at a time; it is registered as the "Session" desk window.
        _sessionDeskWindow = new SessionDeskWindow(_sessionDesk);
        _sessionDeskWindow.Closed += (_, _) => _sessionDeskWindow = null;
        RegisterDeskWindow(_sessionDeskWindow, "Session");
        _sessionDeskWindow.Show(this);
    }

    public void ConfigureMarkets(Func<MarketsWindow> factory)
    {
        _createMarkets = factory;
    }

    public void ConfigureHeatMap(Func<HeatMapWindow> factory)
    {
        _createHeatMap = factory;
    }

    private void OnOpenHeatMap(object? sender, RoutedEventArgs e)
    {
        if (_createHeatMap is null)
        {
            return;
        }

        if (_heatMapWindow is not null)
        {
            if (!_heatMapWindow.IsVisible)
            {
                _heatMapWindow.Show();
            }
            _heatMapWindow.Activate();
            return;
        }

        _heatMapWindow = _createHeatMap();
        // Uses the same lock rule as the other floating windows.
        _heatMapWindow.IsPositionLocked = () => FloatingPositionsFrozen || ViewModel.LayoutLocked;
        if (DataContext is MainWindowViewModel viewModel)
        {
            _heatMapWindow.ApplyLayout(viewModel.HeatMapLayout);
        }
        var window = _heatMapWindow;
        HeatMapLayoutDocument? closingLayout = null;
        // Captured in Closing and saved after Closed unless positions are frozen, as for the
        // clock.
        window.Closing += (_, _) => closingLayout = window.CaptureLayout(ViewModel.HeatMapLayout);
        window.LayoutChanged += (_, _) =>
        {
            if (!FloatingPositionsFrozen)
            {
                _ = TrackFloatingWindowTaskAsync(ViewModel.SaveHeatMapLayoutAsync(window.CaptureLayout(ViewModel.HeatMapLayout)));
            }
        };
        window.Closed += (_, _) =>
        {
            // Cleared first so a later open creates a new heat map through the factory.
            _heatMapWindow = null;
            var layout = closingLayout;
            if (!FloatingPositionsFrozen && layout is not null)
            {
                _ = TrackFloatingWindowTaskAsync(ViewModel.SaveHeatMapLayoutAsync(layout));
            }
        };
        RegisterDeskWindow(_heatMapWindow, "HeatMap");
        _heatMapWindow.Show(this);
    }

    /// <summary>
    /// Returns null when there is no workspace view model or no card with this key,
    /// case-insensitively.
    /// </summary>
    public bool? ToggleHeatMapQuote(string instrumentKey)
    {
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return null;
        }

        var card = viewModel.Instruments.FirstOrDefault(item =>
            item.Instrument.StableKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase));
        if (card is null)
        {
            return null;
        }

        // The toggle is not awaited, so the visibility returned below is read right after the
        // toggle starts and reflects only what it changed before its first await.
        _ = viewModel.ToggleCardFromMarketsAsync(instrumentKey);
        if (card.WorkspaceVisible)
        {
            // The main window comes forward only when the card is shown on the workspace.
            Activate();
        }

        return card.WorkspaceVisible;
    }

    private void OnOpenMarkets(object? sender, RoutedEventArgs e)
    {
        if (_createMarkets is null)
        {
            return;
        }

        // An open markets window is activated without Show.
        if (_marketsWindow is not null)
        {
            _marketsWindow.Activate();
            return;
        }

        _marketsWindow = _createMarkets();
        if (!string.IsNullOrWhiteSpace(_sessionDesk?.WorkstationRoot))
        {
            _marketsWindow.ConfigureLegacyHistory(_sessionDesk.WorkstationRoot);
        }
        // Selecting an instrument in markets opens the selection drawer for its card and activates
        // the main window; unknown keys are ignored.
        _marketsWindow.ConfigureInstrumentNavigation(key =>
        {
            if (DataContext is not MainWindowViewModel viewModel)
            {
                return;
            }

            var card = viewModel.Instruments.FirstOrDefault(item =>
                item.Instrument.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase));
            if (card is null)
            {
                return;
            }

            viewModel.OpenSelectionDrawerForInstrument(card);
            Activate();
        });
        if (DataContext is MainWindowViewModel windowViewModel)
        {
            _marketsWindow.ApplyLayout(windowViewModel.MarketsLayout);
        }

        var window = _marketsWindow;
        // Layout is captured in Closing while the window still has its bounds, then saved in
        // Closed.
        MarketsLayoutDocument? closingLayout = null;
        window.Closing += (_, _) =>
        {
            if (DataContext is MainWindowViewModel closingViewModel)
            {
                closingLayout = window.CaptureLayout(closingViewModel.MarketsLayout);
            }
        };
        // The async handler catches save errors so a failed save becomes a status message instead
        // of escaping the event.
        window.Closed += async (_, _) =>
        {
            _marketsWindow = null;
            // Nothing is saved without a view model or when Closing captured no layout.
            if (DataContext is not MainWindowViewModel viewModel || closingLayout is null)
            {
                return;
            }
            try
            {
                await viewModel.SaveMarketsLayoutAsync(closingLayout);
            }
            catch (Exception exception)
            {
                viewModel.StatusMessage = Loc.Format("Core_MarketsLayoutCouldNotBe_7ee537", exception.Message);
            }
        };
        RegisterDeskWindow(_marketsWindow, "Markets");
        _marketsWindow.Show(this);
    }

    public void ConfigureReplay(Func<Window> factory)
    {
        _createReplay = factory;
    }

    private void OnOpenReplay(object? sender, RoutedEventArgs e)
    {
        if (_createReplay is null)
        {
            return;
        }

        if (_replayWindow is not null)
        {
            _replayWindow.Activate();
            return;
        }

        // Replay windows come from the configured factory, one at a time, registered as "Replay".
        _replayWindow = _createReplay();
        _replayWindow.Closed += (_, _) => _replayWindow = null;
        RegisterDeskWindow(_replayWindow, "Replay");
        _replayWindow.Show(this);
    }

    public void SetCommercialStatus(string status)
    {
        // Null becomes empty and surrounding white space is trimmed.
        _commercialStatus = status?.Trim() ?? string.Empty;
        // The tooltip is rebuilt with the current update message, or null when no updater is
        // configured.
        RefreshUpdateCardToolTip(_updateController?.Snapshot.UserMessage);
    }

    public void ConfigureUpdater(DesktopUpdateShellController controller)
    {
        _updateController = controller;
        // The controller's current snapshot is shown immediately instead of waiting for its next
        // change.
        PresentUpdate(controller.Snapshot);
    }

    public void ConfigureCommercialSessionGuard(CommercialSessionGuard sessionGuard, EntitlementAccessDecision initialAccess)
    {
        (_commercialSessionGuard, _commercialAccess) = (sessionGuard, initialAccess);
    }

    public void ConfigureCloudSettings(CloudSynchronizedSettingsStore cloudSettings)
    {
        _cloudSettings = cloudSettings;
        // The store may raise these events off the UI thread; the handlers marshal their work as
        // needed.
        _cloudSettings.SynchronizationStateChanged += OnCloudSettingsSynchronizationStateChanged;
        _cloudSettings.SharedSettingsChanged += OnSharedSettingsChanged;
    }

    private void OnCloudSettingsSynchronizationStateChanged(CloudSettingsSynchronizationState state) =>
        Dispatcher.UIThread.Post(() =>
        {
            if (DataContext is MainWindowViewModel viewModel)
            {
                viewModel.StatusMessage = state.Message;
            }
        });

    public void ConfigureSessionRecovery(SessionRecoveryService recovery, MarketCloudSync? cloud)
    {
        _marketCloud = cloud;
        _sessionRecovery = recovery;
        if (DataContext is MainWindowViewModel viewModel)
        {
            // The recovery button becomes usable once a recovery service exists.
            viewModel.RecoveryControlEnabled = true;
        }
        if (cloud is not null)
        {
            // Market upload status messages are posted to the UI thread before reaching the view
            // model.
            cloud.StatusChanged += message => Dispatcher.UIThread.Post(() =>
            {
                if (DataContext is MainWindowViewModel viewModel)
                {
                    viewModel.MarketSyncStatus = message;
                }
            });
        }
        recovery.Progress += progress => Dispatcher.UIThread.Post(() =>
        {
            if (DataContext is not MainWindowViewModel viewModel)
            {
                return;
            }
            // The tracker combines this report with earlier ones into the loaded, total and
            // incomplete counts and the messages shown.
            var observed = _sessionRecoveryProgress.Observe(progress);
            viewModel.SessionRecoverySummary = observed.Summary;
            viewModel.SessionRecoveryCount = Loc.Format("Core_Checked_0f8286", observed.Loaded, observed.Total) +
                (observed.Incomplete > 0 ? Loc.Format("Core_Incomplete_49606a", observed.Incomplete) : "");
            viewModel.SessionRecoveryMessage = observed.Message;
            viewModel.SessionRecoveryDetails = observed.Details;
            // The recovery panel stays visible until the tracker reports completion.
            viewModel.SessionRecoveryVisible = !observed.IsComplete;
            // Refreshed on every report so the button matches whether recovery is paused.
            viewModel.RecoveryControlText = recovery.IsPaused ? Loc.Text("Core_Resume_d640c7") : Loc.Text("Core_Pause_858e4b");
        });
    }
}
