/*
 * Starts the Avalonia desktop application and builds its whole object graph by hand. On framework
 * start it creates the data directory, adds a startup update controller outside development
 * builds, and shows a startup window; when that window continues, local market archives are
 * reconciled and then either the main window opens at once or an activation panel gates it.
 * CreateMainWindow asks CreateRuntime for an AppRuntime of shared services and stores under the
 * data directory, then configures the window with them. Cloud-backed parts are built only when the
 * commercial bootstrap result supplies the settings client or API origin they need, so a null
 * commercial result gives a purely local runtime. ShowPreparedWindow keeps the process alive under
 * explicit shutdown while a window prepares, and switches to last-window-close shutdown once it is
 * shown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using TALRIVO.Application.Commercial;
using System.Text.Json;
using AvaloniaApplication = Avalonia.Application;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Coordinators;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Commercial;
using TALRIVO.Commercial;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using DorneRa.Desktop.Updates;
using TALRIVO.Application.Updates;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.Updater;

namespace DorneRa.Desktop;

/// <summary>
/// The application object keeps no instance state; the startup and access flow lives in locals and
/// closures of static methods, so each window transition carries its own flags.
/// </summary>
public class App : AvaloniaApplication
{
    /// <summary>
    /// Bundles the services CreateRuntime builds so CreateMainWindow can hand them to windows.
    /// CloudSettings is null when no cloud settings client is given, and SessionDesk is null
    /// without a session desk. MarketRecorder is the buffered archive wrapper, while MarketArchive
    /// is the daily SQLite store beneath it.
    /// </summary>
    private sealed record AppRuntime(
        IQuoteWorkspaceService WorkspaceService,
        IRuntimeTraceStore TraceStore,
        CloudSynchronizedSettingsStore? CloudSettings,
        TALRIVO.Application.Abstractions.IBrokerSessionClient SessionClient,
        PortfolioService PortfolioService,
        TradingObservationService TradingService,
        OrderCommandService OrderCommands,
        TALRIVO.Application.Abstractions.IManualOrderAmountsStore ManualOrderAmounts,
        ITradingDeskStore TradingDesk,
        CloudSessionDesk? SessionDesk,
        TALRIVO.Application.Abstractions.IPrimedCommittedMarketSource MarketRecorder,
        DailySqliteMarketDataArchiveStore MarketArchive,
        TradeClosureNotifier TradeClosures);

    public override void Initialize()
    {
        // Loads the application's XAML resources and styles; this runs before
        // OnFrameworkInitializationCompleted.
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Chooses an owner for the About dialog: the active window if there is one, otherwise the main
    /// window. Under a non-desktop lifetime both lookups give null and the dialog is shown without
    /// an owner.
    /// </summary>
    private void OnAboutMenuClick(object? sender, EventArgs args)
    {
        var source = ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        var owner = source?.Windows.FirstOrDefault(window => window.IsActive) ?? source?.MainWindow;
        ProductAbout.Show(owner);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Only the classic desktop lifetime is handled; under any other lifetime no window is
        // created and only the base method runs.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var dataDirectory = GetApplicationDataDirectory();
            // Creates the data directory and any missing parents, and does nothing if it already
            // exists. It must run before the update attempt file and the SQLite and JSON stores
            // are opened beneath it.
            Directory.CreateDirectory(dataDirectory);
            // Explicit shutdown keeps the process running while windows are swapped between
            // startup, activation and main window. Without it, closing the startup window during
            // hand-off could end the app.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Shared by the update controller's predicate and the continue callback. The predicate
            // passed below turns false once access has started.
            var accessStarted = false;
            StartupUpdateController? updates = null;
            // Development builds get no startup updater, so updates stays null and the startup
            // window receives null.
            if (!DesktopUpdateBootstrap.IsDevelopmentBuild)
            {
                // Keeps the informational version text before the first '+', so build metadata
                // after a plus sign is dropped, and a value with no '+' is kept whole. Single
                // throws if the attribute is missing or appears more than once.
                var installedVersion = typeof(App).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), inherit: false)
                    .Cast<System.Reflection.AssemblyInformationalVersionAttribute>().Single().InformationalVersion.Split('+')[0];
                updates = new StartupUpdateController(
                    DesktopUpdateBootstrap.Create(),
                    new FileStartupUpdateAttemptStore(Path.Combine(dataDirectory, "updates", "startup-attempt.json")),
                    installedVersion,
                    () => !accessStarted);
            }
            // Declared before assignment so the continue callback can capture it. The callback
            // only runs after CreateStartupWindow has returned, which is why the null-forgiving
            // use is valid.
            StartupWindow? startup = null;
            startup = CreateStartupWindow(desktop, dataDirectory, updates, () =>
            {
                // The startup window may invoke the continue callback more than once; this flag
                // makes commercial access start only on the first call.
                if (accessStarted)
                {
                    return;
                }

                accessStarted = true;
                StartCommercialAccess(desktop, dataDirectory, startup!);
            });
            // The window is shown before StartAsync is posted, so it is visible before its
            // asynchronous startup work begins. The posted delegate awaits the task on the UI
            // thread.
            startup.Show();
            Avalonia.Threading.Dispatcher.UIThread.Post(async () => await startup.StartAsync());
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Creates the startup window with the update controller, the continue callback and a shutdown
    /// callback, and restores its placement from workspace.json. The same helper is reused after
    /// commercial access is revoked, with no updater and a do-nothing continue callback.
    /// </summary>
    private static StartupWindow CreateStartupWindow(
        IClassicDesktopStyleApplicationLifetime desktop,
        string dataDirectory,
        StartupUpdateController? updates,
        Action continueToAccess)
    {
        var startup = new StartupWindow(
            updates,
            continueToAccess,
            () => desktop.Shutdown());
        startup.ApplySavedPlacement(Path.Combine(dataDirectory, "workspace.json"));
        // Closing the startup window ends the app unless it has handed off to the main window.
        // HandedOff is what tells a user close apart from a normal hand-off.
        startup.Closed += (_, _) =>
        {
            if (!startup.HandedOff)
            {
                desktop.Shutdown();
            }
        };
        // The startup window becomes the lifetime's main window until ShowPreparedWindow replaces
        // it.
        desktop.MainWindow = startup;
        return startup;
    }

    /// <summary>
    /// Runs on the UI thread once continuing is allowed. It reconciles local archives, then chooses
    /// between opening the workspace directly in development-disabled mode and starting the
    /// activation flow.
    /// </summary>
    private static void StartCommercialAccess(
        IClassicDesktopStyleApplicationLifetime desktop,
        string applicationDataDirectory,
        StartupWindow startup)
    {
        var commercial = CommercialBootstrap.Create(applicationDataDirectory);
        // A storage client for cleanup exists only when the bootstrap has an API origin; it uses
        // an 8 second HTTP timeout. With no origin, reconciliation receives null.
        var startupStorage = commercial.ApiOrigin is { } apiOrigin
            ? new CloudStorageClient(new MarketCloudClient(
                new HttpClient { Timeout = TimeSpan.FromSeconds(8) },
                apiOrigin,
                PlatformInstallationCredentialStore.CreateDefault(applicationDataDirectory)))
            : null;
        try
        {
            // Runs the asynchronous reconciliation on a thread-pool thread and blocks until it
            // finishes. Running it through Task.Run keeps its continuations off the UI
            // synchronization context, which would otherwise deadlock against the blocking
            // GetResult.
            Task.Run(() => LocalMarketArchiveCleanup.ReconcileAsync(
                applicationDataDirectory,
                startupStorage,
                activeMaximum: 3650))
                .GetAwaiter().GetResult();
        }
        catch (Exception error)
        {
            // A cleanup failure is only traced, and startup continues.
            System.Diagnostics.Trace.WriteLine("Storage cleanup retained pending files: " + error.Message);
        }

        // With the commercial gate disabled there is no activation step: the main window is built
        // with no commercial result, grant or status, so its runtime has no cloud parts.
        if (commercial.Mode == CommercialGateMode.DevelopmentDisabled)
        {
            startup.ShowWorkspace();
            ShowPreparedWindow(
                desktop,
                CreateMainWindow(desktop, applicationDataDirectory, null, null, null),
                shown: startup.HandOff,
                transitionOwner: startup);
            return;
        }

        BeginAccess(desktop, applicationDataDirectory, commercial, startup);
    }

    private static void BeginAccess(
        IClassicDesktopStyleApplicationLifetime desktop,
        string applicationDataDirectory,
        CommercialBootstrapResult commercial,
        StartupWindow startup)
    {
            // Guards this panel's events so that only one grant or retry is acted on at a time.
            // Each call to BeginAccess has its own flag.
            var transitioned = false;
            var panel = new ActivationPanel(
                commercial.Gate,
                commercial.Registration,
                new DesktopUriLauncher(),
                commercial.ConfigurationError);
            // On a grant, the startup window switches to its workspace state, and building the
            // main window is posted at Background priority, behind higher-priority dispatcher work
            // already queued.
            panel.AccessGranted += (grant, status) =>
            {
                if (transitioned)
                {
                    return;
                }

                transitioned = true;
                startup.ShowWorkspace();
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    // If the startup window was closed before the posted work ran, no main window
                    // is built. The startup window's Closed handler has already shut the app down
                    // unless it handed off.
                    if (!startup.IsVisible)
                    {
                        return;
                    }

                    ShowPreparedWindow(
                        desktop,
                        CreateMainWindow(desktop, applicationDataDirectory, commercial, grant, status),
                        shown: startup.HandOff,
                        failed: error =>
                        {
                            transitioned = false;
                            startup.ShowStartupFailure(error.Message);
                            desktop.ShutdownMode = ShutdownMode.OnLastWindowClose;
                        },
                        transitionOwner: startup);
                }, Avalonia.Threading.DispatcherPriority.Background);
            };
            // A retry builds a fresh bootstrap result and recurses into BeginAccess with a new
            // panel and a new flag. This panel's flag stays true, so it ignores any further
            // events.
            panel.RetryBootstrapRequested += () =>
            {
                if (transitioned)
                {
                    return;
                }

                transitioned = true;
                BeginAccess(
                    desktop,
                    applicationDataDirectory,
                    CommercialBootstrap.Create(applicationDataDirectory),
                    startup);
            };
            startup.ShowAccess(panel);
    }

    /// <summary>
    /// Shows a window without blocking the caller. MainWindow instances are prepared asynchronously
    /// first. If transitionOwner closes while preparation is pending, the transition is cancelled
    /// and the app shuts down. Success calls shown, and failure calls failed or exits with code 1.
    /// </summary>
    private static void ShowPreparedWindow(
        IClassicDesktopStyleApplicationLifetime desktop,
        Window window,
        Action? shown = null,
        Action<Exception>? failed = null,
        Window? transitionOwner = null)
    {
        // Cancelled only from CancelWhenOwnerCloses. It is disposed in Show's finally block.
        var transition = new CancellationTokenSource();
        // Set to false once the window is shown or the attempt has ended, so a later close of the
        // owner no longer cancels anything.
        var pending = true;
        void CancelWhenOwnerCloses(object? sender, EventArgs e)
        {
            if (pending)
            {
                transition.Cancel();
            }
        }
        if (transitionOwner is not null)
        {
            transitionOwner.Closed += CancelWhenOwnerCloses;
        }
        desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        // The task is discarded because Show catches its own exceptions and does its own cleanup
        // in finally.
        _ = Show();

        async Task Show()
        {
            try
            {
                // Only MainWindow has a preparation step; any other window is shown at once.
                if (window is MainWindow main)
                {
                    await main.PreparePresentationAsync(transition.Token);
                }
                // Checked after preparation so that an owner close during preparation stops the
                // show, even if preparation completed without observing the token.
                transition.Token.ThrowIfCancellationRequested();
                desktop.MainWindow = window;
                window.Show();
                // Cleared before the shutdown mode changes, so from here on an owner close is
                // treated as a normal close and not as a cancelled transition.
                pending = false;
                desktop.ShutdownMode = ShutdownMode.OnLastWindowClose;
                // For the startup flow this is HandOff, which marks the startup window as handed
                // off so its Closed handler does not shut the app down.
                shown?.Invoke();
            }
            catch (OperationCanceledException) when (transition.IsCancellationRequested)
            {
                await CloseCancelledStartup();
                desktop.Shutdown();
            }
            catch (Exception error)
            {
                System.Diagnostics.Trace.WriteLine(error);
                await CloseCancelledStartup();
                if (failed is not null && (transitionOwner?.IsVisible ?? true))
                {
                    desktop.ShutdownMode = ShutdownMode.OnLastWindowClose;
                    failed(error);
                }
                else
                {
                    desktop.Shutdown(1);
                }
            }
            finally
            {
                // Runs on every path. It unsubscribes from the owner so the handler does not
                // outlive this attempt, then disposes the token source.
                pending = false;
                if (transitionOwner is not null)
                {
                    transitionOwner.Closed -= CancelWhenOwnerCloses;
                }
                transition.Dispose();
            }
        }

        // A MainWindow that was never shown gets its own cancellation routine, and other windows
        // are simply closed. Errors here are traced and swallowed so that shutdown or the failure
        // callback still runs.
        async Task CloseCancelledStartup()
        {
            try
            {
                if (window is MainWindow startup)
                {
                    await startup.CancelBeforeFirstShowAsync();
                }
                else
                {
                    window.Close();
                }
            }
            catch (Exception error)
            {
                System.Diagnostics.Trace.WriteLine("Startup cleanup failed: " + error.Message);
            }
        }
    }

    /// <summary>
    /// Builds the runtime and wires every main-window feature to it. With a null commercial result
    /// all cloud factories return null, and every ApiOrigin-gated block below is skipped.
    /// </summary>
    internal static MainWindow CreateMainWindow(
        IClassicDesktopStyleApplicationLifetime desktop,
        string applicationDataDirectory,
        CommercialBootstrapResult? commercial,
        EntitlementAccessDecision? commercialAccess,
        string? commercialStatus)
    {
        var runtime = CreateRuntime(
            applicationDataDirectory,
            commercial?.SettingsClient,
            CreateConnectionSelection(commercial, applicationDataDirectory),
            CreateStrategyProfileSync(commercial, applicationDataDirectory),
            CreateSessionDesk(commercial, applicationDataDirectory),
            CreateWorkspacePresetSync(commercial, applicationDataDirectory));
        var mainWindow = new MainWindow();
        // The session tape reads the unbuffered daily archive, not the buffered recorder.
        mainWindow.ConfigureSessionTape(runtime.MarketArchive);
        // Trade journal sync needs only an API origin. It uses a 20 second timeout, the trading
        // store from the runtime, and a state file under cloud.
        if (commercial?.ApiOrigin is { } tradeApiOrigin)
        {
            mainWindow.ConfigureTradeSync(new TradeJournalSync(
                new HttpClient { Timeout = TimeSpan.FromSeconds(20) },
                tradeApiOrigin,
                PlatformInstallationCredentialStore.CreateDefault(applicationDataDirectory),
                runtime.TradingService.Store,
                Path.Combine(applicationDataDirectory, "cloud", "trade-sync.json")));
        }
        // CreateRuntime always constructs a QuoteWorkspaceService, so this cast holds. The
        // concrete type is needed for members beyond the interface, such as SessionBarCache and
        // SessionRecovery.
        var workspace = (QuoteWorkspaceService)runtime.WorkspaceService;
        MarketCloudSync? marketCloudSync = null;
        MarketReplayClient? marketReplay = null;
        ICloudStorageClient? storageClient = null;
        // One market client with a 35 second timeout is shared by replay, storage and market sync,
        // all using the same credential store.
        if (commercial?.ApiOrigin is { } marketApiOrigin)
        {
            var credentialStore = PlatformInstallationCredentialStore.CreateDefault(applicationDataDirectory);
            var marketClient = new MarketCloudClient(
                new HttpClient { Timeout = TimeSpan.FromSeconds(35) },
                marketApiOrigin,
                credentialStore);
            marketReplay = new MarketReplayClient(marketClient);
            storageClient = new CloudStorageClient(marketClient);
            // Interval, archive-keeping and retention are passed as lambdas, so the sync reads the
            // workspace's current settings each time instead of values fixed at construction.
            marketCloudSync = new MarketCloudSync(
                marketClient,
                credentialStore,
                new MarketCloudJournal(Path.Combine(applicationDataDirectory, "archives", "market")),
                Path.Combine(applicationDataDirectory, "cloud"),
                workspace.RestoreSessionEventsAsync,
                () => workspace.MarketSyncIntervalSeconds,
                () => workspace.KeepLocalMarketArchives,
                () => workspace.LocalMarketRetentionDays)
            {
                ReadLoadedSessionBars = workspace.TryReadLoadedSessionBars
            };
            // Stays unset when there is no API origin.
            workspace.SessionBarCache = marketCloudSync;
        }
        // Session recovery receives the buffered recorder through the archive store interface, a
        // market sync that may be null, and workspace callbacks for restoring events, marking
        // empty coverage, hydrating bars and reading loaded bars.
        workspace.SessionRecovery = new SessionRecoveryService(
            runtime.SessionClient,
            (TALRIVO.Application.Abstractions.IMarketDataArchiveStore)runtime.MarketRecorder,
            workspace.RestoreSessionEventsAsync,
            marketCloudSync,
            onVerifiedEmptyBars: workspace.ApplySessionEmptyCoverage,
            sessionBarHydrator: workspace.EnsureSessionBarsAsync,
            readLoadedSessionBars: workspace.TryReadLoadedSessionBars);
        mainWindow.ConfigureSessionRecovery(workspace.SessionRecovery, marketCloudSync);
        // The retirement acknowledgement reader is supplied only when a cloud storage client
        // exists; otherwise it is null.
        mainWindow.ConfigureStorage(new LocalMarketStorage(
            applicationDataDirectory,
            retirementAcknowledgementReader: storageClient is null
                ? null
                : storageClient.RemovedSourcesAsync), marketCloudSync, storageClient);
        // The factory builds a new snapshot coordinator, observation controller and window each
        // time it runs, all on the shared runtime services.
        mainWindow.ConfigureTrading(runtime.TradingService, () =>
        {
            var observationStore = Path.Combine(applicationDataDirectory, "observations");
            var snapshots = new TALRIVO.Application.Services.StrategyPaperSnapshotCoordinator(
                runtime.PortfolioService,
                runtime.TradingService,
                runtime.OrderCommands);
            var desk = runtime.SessionDesk;
            var observations = new StrategyObservationController(
                observationStore,
                runtime.MarketRecorder,
                () => TALRIVO.Application.Services.ObservationAccountCapture.Capture(
                    () => runtime.WorkspaceService.Session,
                    () => runtime.PortfolioService.Snapshot,
                    () => runtime.TradingService.Snapshot),
                async (account, token) =>
                {
                    runtime.PortfolioService.Start();
                    await runtime.PortfolioService.SelectAsync(account, token);
                    await runtime.TradingService.ObserveAsync(account, token);
                },
                runtime.OrderCommands,
                snapshots,
                desk is null
                    ? null
                    : () => TALRIVO.Application.Services.SessionExecutionPolicy.AutomaticTradingBlock(desk.IsExecutor, desk.ExecutorName));
            return new StrategyObservationWindow(
                observations,
                runtime.WorkspaceService.GetRuntimeSnapshot,
                mainWindow.ReviewStrategyIntentionAsync,
                new SqliteStrategyProfileStore(Path.Combine(applicationDataDirectory, "strategy-profiles.sqlite")));
        });
        mainWindow.ConfigureOrderDesk(runtime.OrderCommands, runtime.ManualOrderAmounts);
        // The session is read through a lambda, so the trading desk always sees the workspace's
        // current session.
        mainWindow.ConfigureTradingDesk(workspace.Opportunities, runtime.TradingDesk, () => workspace.Session);
        mainWindow.ConfigurePortfolio(runtime.PortfolioService, runtime.WorkspaceService);
        // The markets and heat map factories each build a new window per call, and both toggle
        // heat map quotes through the main window.
        mainWindow.ConfigureMarkets(() => new MarketsWindow(
            runtime.WorkspaceService,
            mainWindow.ToggleHeatMapQuote));
        mainWindow.ConfigureHeatMap(() => new HeatMapWindow(
            runtime.WorkspaceService,
            mainWindow.ToggleHeatMapQuote));
        // The instrument list is taken from the runtime snapshot when the factory runs. The live
        // snapshot method is also passed as displayWorkspace for later reads. Cloud replay is null
        // without an API origin.
        mainWindow.ConfigureReplay(() => new ReplayRecordsWindow(
            Path.Combine(applicationDataDirectory, "archives"),
            runtime.WorkspaceService.GetRuntimeSnapshot()
                .Select(state => new ReplayInstrument(
                    state.Instrument,
                    state.Preferences,
                    null,
                    state.IsSystemInstrument,
                    null))
                .ToArray(),
            runtime.SessionClient,
            new SqliteStrategyProfileStore(Path.Combine(applicationDataDirectory, "strategy-profiles.sqlite")),
            cloud: marketReplay,
            displayWorkspace: runtime.WorkspaceService.GetRuntimeSnapshot));

        // Audio playback goes through a queued wrapper, and the file picker is parented to the
        // main window.
        mainWindow.DataContext = new MainWindowViewModel(
            runtime.WorkspaceService,
            new QueuedDesktopAudioService(new DesktopAudioService()),
            new DesktopAudioFilePicker(mainWindow),
            runtime.TraceStore,
            runtime.MarketArchive);

        if (commercial?.ApiOrigin is { } connectionApiOrigin)
        {
            // The connection catalog needs only an API origin; its client is created with
            // desktopBackupProbeAllowed set and caches to connection-catalog.json.
            mainWindow.ConfigureConnectionCatalog(new CloudConnectionCatalog(
                new CommercialSettingsApiClient(
                    new HttpClient { Timeout = TimeSpan.FromSeconds(20) },
                    new CommercialApiOptions { BaseUri = connectionApiOrigin },
                    PlatformInstallationCredentialStore.CreateDefault(applicationDataDirectory),
                    desktopBackupProbeAllowed: true),
                Path.Combine(applicationDataDirectory, "cloud", "connection-catalog.json")));
        }
        // The DataContext was set to a MainWindowViewModel just above, so these casts hold.
        // Bracket orders play the entry sound and trade closures play the exit sound.
        runtime.OrderCommands.BracketSent += ((MainWindowViewModel)mainWindow.DataContext).PlayTradeEntrySound;
        runtime.TradeClosures.Closed += ((MainWindowViewModel)mainWindow.DataContext).PlayTradeExitSound;
        // The controller opens its own plan store on session-desk.sqlite in WAL mode, the same
        // file used by CloudSessionDesk and the workspace preset sync. Cloud is null without a
        // session desk.
        mainWindow.ConfigureSessionDesk(new SessionDeskController(
            new SqliteSessionPlanStore(
                Path.Combine(applicationDataDirectory, "session-desk.sqlite"),
                useWalJournal: true),
            runtime.WorkspaceService,
            (MainWindowViewModel)mainWindow.DataContext,
            runtime.OrderCommands,
            runtime.TradingService,
            runtime.PortfolioService)
        {
            WorkstationRoot = applicationDataDirectory,
            Cloud = runtime.SessionDesk
        });
        // The execution computer is configured only when a cloud session desk exists.
        if (runtime.SessionDesk is not null)
        {
            ((MainWindowViewModel)mainWindow.DataContext).ConfigureExecutionComputer(runtime.SessionDesk);
        }
        // Restart safety is a lambda, so it is checked against the current broker state whenever
        // the updater asks.
        var updateController = new DesktopUpdateShellController(
            DesktopUpdateBootstrap.Create(),
            () => IsBrokerSafeToRestart(runtime.WorkspaceService));
        mainWindow.ConfigureUpdater(updateController);
        if (runtime.CloudSettings is not null)
        {
            mainWindow.ConfigureCloudSettings(runtime.CloudSettings);
        }
        // A null, empty or whitespace status leaves the window's commercial status untouched.
        if (!string.IsNullOrWhiteSpace(commercialStatus))
        {
            mainWindow.SetCommercialStatus(commercialStatus);
        }

        // The session guard is set up only when a commercial service exists and the access
        // decision allows access; denied or missing decisions skip it.
        if (commercial?.Service is { } commercialService
            && commercialAccess?.IsAllowed == true)
        {
            var guard = new CommercialSessionGuard(
                commercialService,
                commercial.Registration.AppVersion);
            mainWindow.ConfigureCommercialSessionGuard(
                guard,
                commercialAccess);
            // After a revocation shuts the main window down, a new startup window without updates
            // restarts the activation flow with the same bootstrap result. Its continue callback
            // does nothing because access begins directly.
            mainWindow.CommercialAccessRevokedAfterShutdown += () =>
            {
                var startup = CreateStartupWindow(
                    desktop,
                    applicationDataDirectory,
                    updates: null,
                    continueToAccess: () => { });
                startup.Show();
                BeginAccess(
                    desktop,
                    applicationDataDirectory,
                    commercial,
                    startup);
            };
        }

        return mainWindow;
    }

    /// <summary>
    /// Returns true only when the session is Disconnected or Faulted and every operation is neither
    /// Pending nor Running. An empty operation list counts as safe.
    /// </summary>
    internal static bool IsBrokerSafeToRestart(IQuoteWorkspaceService workspaceService)
    {
        // The session state is read once. For example, a Connected session returns false before
        // any operation is examined.
        var session = workspaceService.Session.State;
        return (session == BrokerConnectionState.Disconnected
            || session == BrokerConnectionState.Faulted)
            && workspaceService.GetOperationsSnapshot()
                .All(operation =>
                    operation.State != TALRIVO.Domain.BrokerOperationState.Pending
                    && operation.State != TALRIVO.Domain.BrokerOperationState.Running);
    }

    private static string GetApplicationDataDirectory() => LocalDataDirectory.Root;

    /// <summary>
    /// Needs both a settings client and an API origin, and returns null otherwise. The installation
    /// id is read from the credential store on a thread-pool thread and is null when nothing is
    /// stored.
    /// </summary>
    private static TALRIVO.Application.Commercial.IConnectionSelection? CreateConnectionSelection(
        CommercialBootstrapResult? commercial,
        string applicationDataDirectory)
    {
        if (commercial?.SettingsClient is null || commercial.ApiOrigin is not { } apiOrigin)
        {
            return null;
        }

        var credentials = PlatformInstallationCredentialStore.CreateDefault(applicationDataDirectory);
        var resources = new CommercialSettingsApiClient(
            new HttpClient { Timeout = TimeSpan.FromSeconds(20) },
            new CommercialApiOptions { BaseUri = apiOrigin },
            credentials,
            resources: TALRIVO.Commercial.CloudSettingsResource.ConnectionEndpointCatalog);
        return new CloudConnectionSelection(
            resources,
            Path.Combine(applicationDataDirectory, "cloud", "connection-selection.json"),
            async token =>
            {
                var state = await Task.Run(() => credentials.LoadAsync(token), token);
                return state?.InstallationId;
            });
    }

    /// <summary>
    /// Needs both a settings client and an API origin. It pairs the session desk resource with a
    /// plan store on session-desk.sqlite, a state file, the installation id lookup, and the machine
    /// name from registration.
    /// </summary>
    private static CloudSessionDesk? CreateSessionDesk(
        CommercialBootstrapResult? commercial,
        string applicationDataDirectory)
    {
        if (commercial?.SettingsClient is null || commercial.ApiOrigin is not { } apiOrigin)
        {
            return null;
        }

        var credentials = PlatformInstallationCredentialStore.CreateDefault(applicationDataDirectory);
        var resources = new CommercialSettingsApiClient(
            new HttpClient { Timeout = TimeSpan.FromSeconds(20) },
            new CommercialApiOptions { BaseUri = apiOrigin },
            credentials,
            resources: CloudSettingsResource.SessionDesk);
        return new CloudSessionDesk(
            resources,
            new SqliteSessionPlanStore(
                Path.Combine(applicationDataDirectory, "session-desk.sqlite"),
                useWalJournal: true),
            Path.Combine(applicationDataDirectory, "cloud", "session-desk.json"),
            async token =>
            {
                var state = await Task.Run(() => credentials.LoadAsync(token), token);
                return state?.InstallationId;
            },
            commercial.Registration.MachineName);
    }

    /// <summary>
    /// Needs both a settings client and an API origin. Profiles are synced between the profiles
    /// API, with a 60 second timeout, and the local strategy-profiles.sqlite store.
    /// </summary>
    private static CloudStrategyProfileSync? CreateStrategyProfileSync(
        CommercialBootstrapResult? commercial,
        string applicationDataDirectory)
    {
        if (commercial?.SettingsClient is null || commercial.ApiOrigin is not { } apiOrigin)
        {
            return null;
        }

        var credentials = PlatformInstallationCredentialStore.CreateDefault(applicationDataDirectory);
        return new CloudStrategyProfileSync(
            new TALRIVO.Commercial.StrategyProfilesApiClient(
                new HttpClient { Timeout = TimeSpan.FromSeconds(60) },
                new CommercialApiOptions { BaseUri = apiOrigin },
                credentials),
            new SqliteStrategyProfileStore(
                Path.Combine(applicationDataDirectory, "strategy-profiles.sqlite")),
            Path.Combine(applicationDataDirectory, "cloud", "strategy-profiles.json"));
    }

    /// <summary>
    /// Needs both a settings client and an API origin. The local workspace layout is loaded from
    /// workspace.json each time the sync asks for it.
    /// </summary>
    private static CloudWorkspacePresetSync? CreateWorkspacePresetSync(
        CommercialBootstrapResult? commercial,
        string applicationDataDirectory)
    {
        if (commercial?.SettingsClient is null || commercial.ApiOrigin is not { } apiOrigin)
        {
            return null;
        }

        var localWorkspace = new JsonWorkspaceLayoutStore(
            Path.Combine(applicationDataDirectory, "workspace.json"));
        var credentials = PlatformInstallationCredentialStore.CreateDefault(applicationDataDirectory);
        return new CloudWorkspacePresetSync(
            new WorkspacePresetsApiClient(
                new HttpClient { Timeout = TimeSpan.FromSeconds(60) },
                new CommercialApiOptions { BaseUri = apiOrigin },
                credentials),
            new SqliteSessionPlanStore(
                Path.Combine(applicationDataDirectory, "session-desk.sqlite"),
                useWalJournal: true),
            Path.Combine(applicationDataDirectory, "cloud", "workspace-presets.json"),
            async token => await localWorkspace.LoadAsync(token));
    }

    /// <summary>
    /// Builds every runtime service from files under basePath. The cloud-related parameters are
    /// optional, and each one given contributes a synchronization step.
    /// </summary>
    private static AppRuntime CreateRuntime(
        string basePath,
        TALRIVO.Application.Commercial.ICloudSettingsClient? cloudSettingsClient,
        TALRIVO.Application.Commercial.IConnectionSelection? connectionSelection = null,
        CloudStrategyProfileSync? strategyProfiles = null,
        CloudSessionDesk? sessionDesk = null,
        CloudWorkspacePresetSync? workspacePresets = null)
    {
        var databasePath = Path.Combine(basePath, "workspace.sqlite");
        var workspacePath = Path.Combine(basePath, "workspace.json");
        var marketArchivePath = Path.Combine(basePath, "archives");
        var legacyDiagnosticsPath = Path.Combine(basePath, "logs", "diagnostics.log");
        var runtimeTracePath = Path.Combine(basePath, "logs", "daily");
        // Layout, trading desk and instrument state start as local stores. When a cloud settings
        // client is given, all three are replaced below by cloud-backed wrappers, so every
        // coordinator built afterwards uses the wrappers.
        IWorkspaceLayoutStore workspaceLayoutStore =
            new JsonWorkspaceLayoutStore(workspacePath);
        var tradingDeskStore = new JsonTradingDeskStore(Path.Combine(basePath, "trading-desk.json"));
        ITradingDeskStore tradingDesk = tradingDeskStore;
        IInstrumentStateStore instrumentStateStore =
            new SqliteInstrumentStateStore(databasePath);
        CloudSynchronizedSettingsStore? cloudSettings = null;
        if (cloudSettingsClient is not null)
        {
            // Collects the SynchronizeAsync delegates of whichever syncs were given, with OfType
            // dropping the nulls. For example, with only strategyProfiles given, the array has one
            // entry.
            var resourceSynchronizations = new Func<CancellationToken, Task>?[]
            {
                strategyProfiles is null ? null : strategyProfiles.SynchronizeAsync,
                workspacePresets is null ? null : workspacePresets.SynchronizeAsync,
                sessionDesk is null ? null : sessionDesk.SynchronizeAsync
            }.OfType<Func<CancellationToken, Task>>().ToArray();
            // The cloud store wraps the local stores and is handed the raw JSON trading desk
            // store. It then replaces the trading desk, layout and instrument stores used below.
            cloudSettings = new CloudSynchronizedSettingsStore(
                workspaceLayoutStore,
                instrumentStateStore,
                cloudSettingsClient,
                Path.Combine(basePath, "cloud", "settings-cache.json"),
                connectionSelection: connectionSelection,
                tradingDeskStore: tradingDeskStore,
                resourceSynchronizations: resourceSynchronizations);
            tradingDesk = new CloudTradingDeskStore(cloudSettings);
            workspaceLayoutStore = cloudSettings;
            instrumentStateStore = cloudSettings;
        }
        var runtimeTraceStore = new DailySqliteRuntimeTraceStore(runtimeTracePath);
        // Diagnostics go to three stores: the workspace SQLite database, the text log and the
        // daily runtime trace store that the runtime also exposes.
        var diagnosticsStore = new CompositeDiagnosticsStore([
            new SqliteDiagnosticsStore(databasePath),
            new TextFileDiagnosticsStore(legacyDiagnosticsPath),
            runtimeTraceStore
        ]);
        var coordinator = new InstrumentRuntimeCoordinator();
        var diagnosticsCoordinator = new DiagnosticsCoordinator(diagnosticsStore);
        var marketArchive = new DailySqliteMarketDataArchiveStore(marketArchivePath);
        // The buffered archive reports its traces to diagnostics. Its byte cap is 1024 × 1024 ×
        // 1024 = 1,073,741,824 bytes.
        var bufferedMarketArchive = new BufferedMarketDataArchiveStore(
            marketArchive,
            onTrace: trace => RecordArchiveTrace(diagnosticsCoordinator, trace),
            maximumArchiveBytes: 1024L * 1024 * 1024);
        // Instruments the workspace subscribes are journalled with their definition and status.
        _ = bufferedMarketArchive.RecordInstrumentsAsync(coordinator.ReadUpdatesAsync());
        // One broker session client is shared by trading, portfolio, the session coordinator,
        // orders and the runtime record.
        var sessionClient = new TALRIVO.IB.Session.OfficialBrokerSessionClient();
        var tradingStore = new SqliteTradingStore(Path.Combine(basePath, "trading.sqlite"), useWalJournal: true);
        // Trading observation and all order stores below share one WAL-mode trading.sqlite store.
        var tradingService = new TradingObservationService(sessionClient, tradingStore)
        {
            AutoObserveSingleRealAccount = true
        };
        var portfolioService = new PortfolioService(
            sessionClient,
            new SqlitePortfolioStore(Path.Combine(basePath, "portfolio.sqlite"), useWalJournal: true));
        var sessionCoordinator = new BrokerSessionCoordinator(
            sessionClient,
            diagnosticsCoordinator,
            coordinator,
            instrumentStateStore,
            bufferedMarketArchive);
        var workspaceCoordinator = new WorkspaceCoordinator(
            workspaceLayoutStore,
            instrumentStateStore);

        // The three null arguments are passed positionally. The scan settings are reloaded from
        // the trading desk store on each call, and trade evidence verification uses a 30 second
        // HTTP timeout.
        var workspaceService = new QuoteWorkspaceService(
            workspaceCoordinator,
            sessionCoordinator,
            coordinator,
            diagnosticsCoordinator,
            bufferedMarketArchive,
            null,
            null,
            null,
            async token => (await tradingDesk.LoadAsync(token)).Scan,
            new CboeTradeEvidenceVerifier(new HttpClient { Timeout = TimeSpan.FromSeconds(30) }));
        // The risk context is rebuilt on every call from the latest session, portfolio, trading
        // and workspace snapshots, with the current UTC time.
        var orders = new OrderCommandService(
            sessionClient,
            new SqliteOrderIntentStore(tradingStore),
            () => new OrderRiskContext(
                sessionClient.Snapshot,
                portfolioService.Snapshot,
                tradingService.Snapshot,
                workspaceService.GetRuntimeSnapshot(),
                DateTimeOffset.UtcNow),
            cancellationStore: new SqliteOrderCancellationStore(tradingStore),
            amendmentStore: new SqliteOrderAmendmentStore(tradingStore),
            tradingStore: tradingStore,
            liquidationStore: new SqliteOrderLiquidationStore(tradingStore),
            protectionStore: new SqliteOrderProtectionStore(tradingStore));
        // Trade closure detection builds the same kind of fresh risk context for each check.
        var tradeClosures = new TradeClosureNotifier(
            tradingStore,
            () => new OrderRiskContext(
                sessionClient.Snapshot,
                portfolioService.Snapshot,
                tradingService.Snapshot,
                workspaceService.GetRuntimeSnapshot(),
                DateTimeOffset.UtcNow));
        // Holds the last closure error message so a repeated failure is recorded only once. If the
        // same message appears on consecutive runs, one warning is written; a successful poll
        // clears it, so the next failure is recorded again.
        string? tradeClosureError = null;
        // Each reconciliation reconciles orders first and then polls for trade closures. A closure
        // failure does not fail the reconciliation, which still returns the order count.
        tradingService.ConfigureReconciliation(async token =>
        {
            var orderCount = await orders.ReconcileObservedAsync(token);
            try
            {
                await tradeClosures.PollAsync(token);
                tradeClosureError = null;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception error)
            {
                if (tradeClosureError != error.Message)
                {
                    tradeClosureError = error.Message;
                    // Recording the warning is best effort. Apart from cancellation of this run, a
                    // diagnostics failure is swallowed so the order count is still returned.
                    try
                    {
                        await diagnosticsCoordinator.RecordAsync(new TALRIVO.Domain.IBrokerDiagnosticsEvent
                        {
                            Severity = TALRIVO.Domain.BrokerDiagnosticSeverity.Warning,
                            Kind = TALRIVO.Domain.BrokerDiagnosticKind.State,
                            Source = "TradeClosureNotifier",
                            Message = "Trade closure notification deferred: " + error.Message
                        }, token);
                    }
                    catch (OperationCanceledException) when (token.IsCancellationRequested)
                    {
                        throw;
                    }
                    catch
                    {
                    }
                }
            }

            return orderCount;
        });

        return new AppRuntime(
            workspaceService,
            runtimeTraceStore,
            cloudSettings,
            sessionClient,
            portfolioService,
            tradingService,
            orders,
            new SqliteManualOrderAmountsStore(tradingStore),
            tradingDesk,
            sessionDesk,
            bufferedMarketArchive,
            marketArchive,
            tradeClosures);
    }

    /// <summary>
    /// Adapts the archive's synchronous trace callback by starting the asynchronous recording and
    /// discarding its task.
    /// </summary>
    private static void RecordArchiveTrace(
        DiagnosticsCoordinator diagnostics,
        BufferedMarketDataArchiveTrace trace) =>
        _ = RecordArchiveTraceAsync(diagnostics, trace);

    /// <summary>
    /// Turns an archive trace into a diagnostics event, with its counters, timings and exception
    /// type serialized as a JSON payload. Any failure is swallowed, so the discarded task never
    /// faults.
    /// </summary>
    private static async Task RecordArchiveTraceAsync(
        DiagnosticsCoordinator diagnostics,
        BufferedMarketDataArchiveTrace trace)
    {
        try
        {
            await diagnostics.RecordAsync(new TALRIVO.Domain.IBrokerDiagnosticsEvent
            {
                TimestampUtc = trace.TimestampUtc,
                Severity = trace.Severity,
                Kind = TALRIVO.Domain.BrokerDiagnosticKind.State,
                Source = trace.EventName,
                Message = trace.Message,
                Payload = JsonSerializer.Serialize(new
                {
                    queueDepth = trace.QueueDepth,
                    batchSize = trace.BatchSize,
                    enqueuedCount = trace.EnqueuedCount,
                    droppedCount = trace.DroppedCount,
                    flushCount = trace.FlushCount,
                    elapsedMs = trace.ElapsedMs,
                    droppedItemKind = trace.DroppedItemKind,
                    exceptionType = trace.ExceptionType
                })
            });
        }
        catch
        {
        }
    }
}
