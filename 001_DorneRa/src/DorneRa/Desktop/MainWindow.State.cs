using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Commercial;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

/// <summary>
/// The window's own state: the fields its pieces read and write, and the trade journal sync the
/// program hands in.
/// </summary>
public partial class MainWindow
{
    private static readonly TimeSpan CloudSettingsRefreshInterval;
    private static readonly TimeSpan CloudSettingsShutdownFlush;

    /// <summary>Raised after a shutdown that access revocation asked for, so access runs again.</summary>
    public event Action? CommercialAccessRevokedAfterShutdown;

    private readonly CancellationTokenSource _lifecycleCancellation = new();
    private bool _shutdownStarted, _shutdownCompleted, _shutdownPrepared, _shutdownIncludesCloud;
    private bool _updateCloseInProgress, _returnToActivationAfterShutdown, _businessCaptureRecoveryRequested;
    private bool _initialPresentationApplied, _recoveringBackupPositions, _deskWindowLayoutsFrozen;
    private Task? _workspaceShutdownTask;
    private CancellationTokenSource? _updateMonitoringCancellation, _commercialSessionCancellation;
    private CommercialSessionGuard? _commercialSessionGuard;
    private EntitlementAccessDecision? _commercialAccess;
    private CloudSynchronizedSettingsStore? _cloudSettings;
    private IConnectionCatalog? _connectionCatalog;
    private SessionRecoveryService? _sessionRecovery;
    private MarketCloudSync? _marketCloud, _storageCloud;
    private LocalMarketStorage? _storage;
    private ICloudStorageClient? _remoteStorage;
    private TradeJournalSync? _tradeSync;
    private SessionTapeHistory? _sessionTapeHistory;
    private SessionDeskController? _sessionDesk;
    private PortfolioService? _portfolioService;
    private Action<TradingJournalEntry, TradingLedgerSnapshot>? _onTradingAnalysis;

    private Func<PortfolioWindow>? _createPortfolio;
    private Func<MarketsWindow>? _createMarkets;
    private Func<HeatMapWindow>? _createHeatMap;
    private Func<Window>? _createReplay;
    private Func<TradingDeskWindow>? _createTradingDesk;
    private PortfolioWindow? _portfolioWindow;
    private MarketsWindow? _marketsWindow;
    private HeatMapWindow? _heatMapWindow;
    private Window? _replayWindow;
    private TradingDeskWindow? _tradingDeskWindow;
    private SessionDeskWindow? _sessionDeskWindow;
    private StorageWindow? _storageWindow;
    private EventsWindow? _eventsWindow;
    private DebugWindow? _debugWindow;
    private ParametersWindow? _parametersWindow;
    private OtherOperationsWindow? _otherOperationsWindow;
    private HeaderSettingsWindow? _headerSettings;
    private LegacyExchangeWindow? _legacyExchangeWindow;
    private WorkstationBackupWindow? _workspaceBackupsWindow;
    private DispatcherTimer? _deskWindowSaveTimer;

    private InstrumentCardViewModel? _dragCard;
    private Control? _dragControl;
    private IPointer? _dragPointer;
    private Point _dragPointerOrigin, _dragCardOrigin;
    private bool _dragStarted, _releasingPointerCapture, _releasingEventsCardCapture;
    private EventsCardGesture _eventsCardGesture;
    private bool _eventsCardGestureStarted;
    private IPointer? _eventsCardPointer;
    private Point _eventsCardPointerOrigin, _eventsCardOrigin;

    private InstrumentCardViewModel? _activeChartCard;
    private IReadOnlyList<RealtimeBarSnapshot> _pendingChartBars = [];
    private DispatcherTimer? _chartRefreshTimer;
    private bool _chartDocumentLoaded;
    private int _chartDocumentVersion;
    private string? _chartPushingContext;
    private DeskPriceFormat? _lastSentChartPriceFormat, _chartExecutionPriceFormat;
    private ChartExecutionBatch? _chartExecutionBatch;
    private TradingLedgerSnapshot? _chartExecutionLedger;
    private ResolvedInstrument? _chartExecutionInstrument;
    private DateTimeOffset _chartExecutionEvaluatedAt, _chartExecutionNextClock;
    private long _chartExecutionRevision;

    /// <summary>
    /// The trade journal is synchronized with the product's cloud once the workspace has opened.
    /// </summary>
    public void ConfigureTradeSync(TradeJournalSync sync)
    {
        _tradeSync = sync;
        // The sync reports from its own thread; its status is shown as the market sync's is.
        sync.StatusChanged += message => Dispatcher.UIThread.Post(() =>
        {
            if (DataContext is MainWindowViewModel viewModel)
                viewModel.TradeSyncStatus = message;
        });
    }

    private MainWindowViewModel ViewModel => (MainWindowViewModel)DataContext!;

    /// <summary>
    /// Runs the commercial session guard while the workspace is open. When access ends, the
    /// workspace shuts down and the access flow runs again (CommercialAccessRevokedAfterShutdown).
    /// </summary>
    private async void StartCommercialSessionGuard()
    {
        if (_commercialSessionGuard is not { } guard || _commercialAccess is not { } access) return;
        _commercialSessionCancellation = new CancellationTokenSource();
        try
        {
            await guard.RunAsync(access, result => Dispatcher.UIThread.InvokeAsync(() =>
            {
                _commercialAccess = result.Access;
                _returnToActivationAfterShutdown = true;
                Close();
            }).GetTask(), _commercialSessionCancellation.Token);
        }
        catch (OperationCanceledException) { }
        catch (Exception error) { System.Diagnostics.Trace.WriteLine($"Commercial session check failed: {error.Message}"); }
    }

    /// <summary>Fits a saved window layout onto the screens the window sees now, keeping its minimum size.</summary>
    private static DeskWindowLayout Placement(Window window, WindowLayoutDocument saved)
    {
        var placement = new WorkspaceWindowPlacementWorkflow().Apply(
            saved,
            window.Screens.All.Select(screen => new WorkspaceScreenArea(
                screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width,
                screen.WorkingArea.Height, screen.Scaling, screen.IsPrimary)).ToArray(),
            window.MinWidth, window.MinHeight);
        return new()
        {
            Width = placement.Width, Height = placement.Height,
            X = placement.Position?.X, Y = placement.Position?.Y,
            IsMaximized = placement.ShouldMaximize
        };
    }

    /// <summary>The dashboard's floating layout as the window shows it now.</summary>
    private FloatingDashboardLayoutDocument? DashboardLayout(DashboardWindow window) =>
        DataContext is MainWindowViewModel viewModel ? window.CaptureLayout(viewModel.FloatingDashboardLayout) : null;

    /// <summary>
    /// Saves the dashboard's floating layout (the one captured while closing, else the open window's),
    /// unless positions are frozen.
    /// </summary>
    private void PersistDashboardLayout(FloatingDashboardLayoutDocument? layout = null)
    {
        layout ??= _dashboardWindow is { } window ? DashboardLayout(window) : null;
        if (layout is null || FloatingPositionsFrozen || DataContext is not MainWindowViewModel viewModel) return;
        _ = TrackFloatingWindowTaskAsync(viewModel.SaveFloatingDashboardLayoutAsync(layout));
    }
}
