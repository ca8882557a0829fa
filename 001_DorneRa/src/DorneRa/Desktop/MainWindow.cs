/*
 * Runs the main window's desk windows and its nightly auto-shutdown. A 30-second dispatcher timer
 * polls an AutoShutdownPlanner and either shows a warning window, whose choice feeds back into the
 * planner, or closes the main window. The audio, order desk, trading and dashboard windows are
 * each kept as a single instance in a field that its Closed handler clears, so a second open
 * request only activates the existing one. Order desk and trading must be configured before their
 * open handlers do anything. The trading window receives delegates that reopen the order desk and
 * resolve price formats. The dashboard saves its layout when it closes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.Themes.Fluent;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Commercial;
using TALRIVO.Application.Updates;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Shutdown;
using DorneRa.Desktop.ViewModels;
using TALRIVO.IB.Session;
using TALRIVO.Persistence;
using TALRIVO.Commercial;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// The planner is only polled this often, so a warning or close it decides on can reach the
    /// window up to one interval late.
    /// </summary>
    private static readonly TimeSpan AutoShutdownTickInterval = TimeSpan.FromSeconds(30);

    /// <summary>
    /// A non-null timer means auto-shutdown is running, and StartAutoShutdown uses it as its guard.
    /// </summary>
    private DispatcherTimer? _autoShutdownTimer;
    private AutoShutdownPlanner? _autoShutdownPlanner;
    /// <summary>
    /// At most one warning is tracked; its Closed handler compares against this field to tell
    /// current from replaced warnings.
    /// </summary>
    private AutoShutdownWarningWindow? _autoShutdownWarning;
    private MainWindowViewModel? _autoShutdownModel;
    private AudioSettingsWindow? _audioWindow;

    private void StartAutoShutdown(MainWindowViewModel viewModel)
    {
        // Repeated calls return here, so the settings handler is never subscribed twice.
        if (_autoShutdownTimer is not null)
            return;

        _autoShutdownModel = viewModel;
        // Seeded with the current settings and local time; later settings changes go through Apply
        // instead of a new planner.
        _autoShutdownPlanner = new AutoShutdownPlanner(
            viewModel.AutoShutdownSettings,
            DateTime.Now);
        viewModel.AutoShutdownSettingsChanged += OnAutoShutdownSettingsChanged;
        _autoShutdownTimer = new DispatcherTimer(
            AutoShutdownTickInterval,
            DispatcherPriority.Background,
            (_, _) => TickAutoShutdown());
        _autoShutdownTimer.Start();
    }

    private void StopAutoShutdown()
    {
        // The planner is left as is, but with the timer stopped and the model cleared, neither the
        // tick nor the settings handler act on it.
        _autoShutdownTimer?.Stop();
        _autoShutdownTimer = null;
        if (_autoShutdownModel is not null)
            _autoShutdownModel.AutoShutdownSettingsChanged -= OnAutoShutdownSettingsChanged;
        _autoShutdownModel = null;
        CloseAutoShutdownWarning();
    }

    private void OnAutoShutdownSettingsChanged(object? sender, EventArgs e)
    {
        if (_autoShutdownPlanner is not null && _autoShutdownModel is not null)
        {
            // An open warning names a due time from the old settings, so it is dismissed before
            // re-planning.
            CloseAutoShutdownWarning();
            _autoShutdownPlanner.Apply(_autoShutdownModel.AutoShutdownSettings, DateTime.Now);
        }
    }

    private void TickAutoShutdown()
    {
        // Once a shutdown or update restart is underway, planner decisions are ignored.
        if (_autoShutdownPlanner is null || _shutdownStarted || _updateRestartRequested)
            return;

        switch (_autoShutdownPlanner.Tick(DateTime.Now))
        {
            case AutoShutdownAction.ShowWarning:
                // If the planner reports no due time, the warning shows the current time.
                ShowAutoShutdownWarning(_autoShutdownPlanner.Due ?? DateTime.Now);
                break;
            case AutoShutdownAction.CloseNow:
                CloseForAutoShutdown();
                break;
        }
    }

    private void ShowAutoShutdownWarning(DateTime due)
    {
        CloseAutoShutdownWarning();
        var warning = new AutoShutdownWarningWindow(due);
        warning.Closed += (_, _) =>
        {
            // CloseAutoShutdownWarning clears the field before closing, so a warning closed by
            // code fails this check and its Choice is not acted on.
            if (!ReferenceEquals(_autoShutdownWarning, warning))
                return;
            _autoShutdownWarning = null;
            switch (warning.Choice)
            {
                case AutoShutdownWarningChoice.CloseNow:
                    CloseForAutoShutdown();
                    break;
                case AutoShutdownWarningChoice.Postpone:
                    _autoShutdownPlanner?.Postpone(DateTime.Now);
                    break;
                case AutoShutdownWarningChoice.SkipTonight:
                    _autoShutdownPlanner?.SkipTonight();
                    break;
            }
        };
        _autoShutdownWarning = warning;
        warning.Show(this);
    }

    private void CloseAutoShutdownWarning()
    {
        // The field is cleared before Close so the warning's Closed handler sees a mismatch and
        // skips its choice.
        var warning = _autoShutdownWarning;
        _autoShutdownWarning = null;
        warning?.Close();
    }

    private void CloseForAutoShutdown()
    {
        // Also reached from a warning choice, so this repeats the tick's guard against a second
        // close.
        if (_shutdownStarted || _updateRestartRequested)
            return;
        CloseAutoShutdownWarning();
        Close();
    }

    private void OnOpenAudio(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel)
            return;
        if (_audioWindow is not null)
        {
            _audioWindow.Activate();
            return;
        }
        _audioWindow = new AudioSettingsWindow(viewModel);
        // Clearing the field lets the next open request build a fresh window.
        _audioWindow.Closed += (_, _) => _audioWindow = null;
        RegisterDeskWindow(_audioWindow, "Audio");
        _audioWindow.Show(this);
    }
}

public partial class MainWindow
{
    private TALRIVO.Application.Services.OrderCommandService? _orderCommands;
    private IManualOrderAmountsStore? _manualOrderAmounts;
    private OrderDeskWindow? _orderDeskWindow;

    public void ConfigureOrderDesk(
        TALRIVO.Application.Services.OrderCommandService service,
        IManualOrderAmountsStore? manualOrderAmounts = null)
    {
        // Nothing is validated here; until this runs, the order desk open handler returns without
        // opening anything.
        _orderCommands = service;
        _manualOrderAmounts = manualOrderAmounts;
    }

    public async Task ReviewStrategyIntentionAsync(string id)
    {
        // Opens or activates the desk first; if order commands are not configured the desk stays
        // null and the review is skipped.
        OnOpenOrderDesk(this, new RoutedEventArgs());
        if (_orderDeskWindow is not null)
            await _orderDeskWindow.ReviewIntentionAsync(id).ConfigureAwait(true);
    }

    private void OnOpenOrderDesk(object? sender, RoutedEventArgs e)
    {
        if (_orderCommands is null)
            return;

        if (_orderDeskWindow is not null)
        {
            _orderDeskWindow.Activate();
            return;
        }

        _orderDeskWindow = new OrderDeskWindow(_orderCommands, _manualOrderAmounts);
        _orderDeskWindow.Closed += (_, _) => _orderDeskWindow = null;
        RegisterDeskWindow(_orderDeskWindow, "OrderDesk");
        _orderDeskWindow.Show(this);
    }
}

public partial class MainWindow
{
    private TradingObservationService? _tradingService;
    private TradingWindow? _tradingWindow;
    private DashboardWindow? _dashboardWindow;
    private ClockWindow? _clockWindow;
    private WeekViewWindow? _weekViewWindow;
    private System.Func<StrategyObservationWindow>? _createStrategyObservation;

    public void ConfigureTrading(
        TALRIVO.Application.Services.TradingObservationService service,
        System.Func<StrategyObservationWindow>? observation = null)
    {
        ConfigureTradingAnalyses(service);
        _tradingService = service;
        // Wraps the factory so every strategy observation window it creates is registered like the
        // other desk windows.
        _createStrategyObservation = observation is null ? null : () =>
        {
            var window = observation();
            RegisterDeskWindow(window, "StrategyObservation");
            return window;
        };
    }

    private void OnOpenTrading(object? sender, RoutedEventArgs e)
    {
        if (_tradingService is null)
            return;

        if (_tradingWindow is not null)
        {
            _tradingWindow.Activate();
            return;
        }

        // Order-related delegates are null when order commands are not configured. The portfolio
        // path list holds one file only when the store is a SqlitePortfolioStore, and is otherwise
        // empty.
        _tradingWindow = new TradingWindow(
            _tradingService, _createStrategyObservation,
            _orderCommands is null ? null : _orderCommands.GetContext,
            _portfolioService?.Store is SqlitePortfolioStore portfolioStore
                ? new[] { portfolioStore.FilePath }
                : System.Array.Empty<string>(),
            _orderCommands is null ? null : OpenOrderTicketAsync,
            _orderCommands is null ? null : OpenObservedEntryAsync,
            ResolveInstrumentPriceFormat);
        // Legacy trade history is only configured when the workstation root is not blank.
        if (!string.IsNullOrWhiteSpace(_sessionDesk?.WorkstationRoot))
            _tradingWindow.ConfigureLegacyTradeHistory(_sessionDesk.WorkstationRoot!);
        _tradingWindow.Closed += (_, _) => _tradingWindow = null;
        RegisterDeskWindow(_tradingWindow, "Trading");
        _tradingWindow.Show(this);
    }

    /// <summary>
    /// Adapts the synchronous open handler to the Task-returning delegate the trading window
    /// expects.
    /// </summary>
    private Task OpenOrderTicketAsync()
    {
        OnOpenOrderDesk(this, new RoutedEventArgs());
        return Task.CompletedTask;
    }

    private async Task OpenObservedEntryAsync(ObservedOrder order, string connection)
    {
        OnOpenOrderDesk(this, new RoutedEventArgs());
        if (_orderDeskWindow is not null)
            await _orderDeskWindow.CopyObservedEntryAsync(order, connection).ConfigureAwait(true);
    }

    private DeskPriceFormat ResolveInstrumentPriceFormat(string instrumentKey)
    {
        // Matches StableKey case-insensitively and takes the first card; with no view model or no
        // match, the default format is returned.
        var card = (DataContext as MainWindowViewModel)?.Instruments
            .FirstOrDefault(candidate => StringComparer.OrdinalIgnoreCase.Equals(
                candidate.Instrument.StableKey, instrumentKey));
        return card?.PriceDisplayFormat ?? default;
    }
}

public partial class MainWindow
{
    private void OnOpenDashboard(object? sender, RoutedEventArgs e)
    {
        if (_tradingService is null)
            return;
        if (_dashboardWindow is not null)
        {
            // The dashboard can be hidden while still referenced, so it is shown again before
            // activation.
            if (!_dashboardWindow.IsVisible)
                _dashboardWindow.Show();
            _dashboardWindow.Activate();
            return;
        }

        // The last two delegates read _tradingWindow on each call, so they yield null after the
        // trading window closes.
        _dashboardWindow = new DashboardWindow(
            _tradingService,
            _orderCommands is null ? null : _orderCommands.GetContext,
            () => _tradingWindow?.DashboardObservation,
            () => _tradingWindow?.DashboardCapacity);
        // Evaluated on every call, so later changes to freezing or the layout lock take effect
        // without rebuilding the window.
        _dashboardWindow.IsPositionLocked = () =>
            FloatingPositionsFrozen || (DataContext as MainWindowViewModel)?.LayoutLocked == true;
        if (DataContext is MainWindowViewModel windowViewModel)
            _dashboardWindow.ApplyLayout(windowViewModel.FloatingDashboardLayout);
        EventHandler<WindowClosingEventArgs>? persistClosingLayout = null;
        // Handlers capture this local so they keep referring to this instance even after the field
        // is replaced or cleared.
        var dashboardWindow = _dashboardWindow;
        EventHandler? closedHandler = null;
        EventHandler layoutChanged = (_, _) => PersistDashboardLayout();
        FloatingDashboardLayoutDocument? closingLayout = null;
        // Captures the layout while the window is still open; once Closed fires, its controls may
        // no longer report the arrangement the user left. The Closed handler falls back to
        // a fresh capture only if Closing did not run.
        persistClosingLayout = (_, _) =>
            closingLayout = DashboardLayout(dashboardWindow);
        dashboardWindow.Closing += persistClosingLayout;
        dashboardWindow.LayoutChanged += layoutChanged;
        // The handler is assigned inside the expression so it can unsubscribe itself below.
        _dashboardWindow.Closed += closedHandler = (_, _) =>
        {
            // A Closed event from a window that is no longer the current dashboard is ignored.
            if (!ReferenceEquals(_dashboardWindow, dashboardWindow))
                return;
            _dashboardWindow = null;
            // Prefers the layout captured during Closing and clears it so the captured document is
            // not kept by the closure.
            var retired = closingLayout ?? DashboardLayout(dashboardWindow);
            closingLayout = null;
            dashboardWindow.Closing -= persistClosingLayout;
            dashboardWindow.LayoutChanged -= layoutChanged;
            dashboardWindow.Closed -= closedHandler!;
            // Saved after all handlers are detached, so layout events from the closing window
            // cannot trigger another save.
            PersistDashboardLayout(retired);
        };
        _dashboardWindow.Show(this);
    }
}
