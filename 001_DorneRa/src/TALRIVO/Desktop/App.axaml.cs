/*
 * Builds the desktop startup flow. When the commercial gate mode is Disabled, the main window
 * opens directly. Otherwise an activation window is shown first and is swapped for the main window
 * once access is granted. CreateRuntime wires the persistence stores, diagnostics, buffered
 * market-data archive and broker session into one workspace service, which the main window's view
 * model and the updater both use. Windows hand control to each other through event handlers that
 * reassign desktop.MainWindow and show the new window.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Commercial;
using TALRIVO.Application.Coordinators;
using TALRIVO.Application.Services;
using TALRIVO.Application.Updates;
using TALRIVO.Desktop.Commercial;
using TALRIVO.Desktop.Updates;
using TALRIVO.IB.Session;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Persistence;

namespace TALRIVO.Desktop;

public partial class App : Avalonia.Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var applicationDataDirectory = GetApplicationDataDirectory();
            // The data directory must exist before the commercial bootstrap and the runtime stores
            // receive paths inside it. An existing folder is left as it is.
            Directory.CreateDirectory(applicationDataDirectory);
            var commercial = CommercialBootstrap.Create(applicationDataDirectory);
            // Disabled mode skips activation, so the main window gets no settings client, status
            // text or session guard, because all three commercial arguments are null.
            if (commercial.Mode == CommercialGateMode.Disabled)
            {
                desktop.MainWindow = CreateMainWindow(desktop, applicationDataDirectory, commercial: null, commercialAccess: null, commercialStatus: null);
            }
            else
            {
                desktop.MainWindow = CreateActivationWindow(desktop, applicationDataDirectory, commercial);
            }
        }

        base.OnFrameworkInitializationCompleted();
    }

    private static ActivationWindow CreateActivationWindow(
        IClassicDesktopStyleApplicationLifetime desktop,
        string applicationDataDirectory,
        CommercialBootstrapResult commercial)
    {
        var window = new ActivationWindow(
            commercial.Gate,
            commercial.Registration,
            new DesktopUriLauncher(),
            commercial.ConfigurationError);
        window.Title = "DorneRa activation";
        // Both handlers below share this flag, so only the first AccessGranted or
        // RetryBootstrapRequested event swaps windows. Any later event from the same activation
        // window is ignored, which stops a second main window or replacement from being created.
        var transitioned = false;
        window.AccessGranted += (access, status) =>
        {
            if (transitioned)
                return;
            transitioned = true;
            // The new window is assigned and shown before the activation window closes, so a
            // window stays open throughout the switch.
            var main = CreateMainWindow(desktop, applicationDataDirectory, commercial, access, status);
            desktop.MainWindow = main;
            main.Show();
            window.Close();
        };
        window.RetryBootstrapRequested += () =>
        {
            if (transitioned)
                return;
            transitioned = true;
            // A retry runs CommercialBootstrap.Create again and wraps the fresh result in a new
            // activation window instead of reusing the old gate.
            var replacement = CreateActivationWindow(
                desktop,
                applicationDataDirectory,
                CommercialBootstrap.Create(applicationDataDirectory));
            desktop.MainWindow = replacement;
            replacement.Show();
            window.Close();
        };
        return window;
    }

    private static MainWindow CreateMainWindow(
        IClassicDesktopStyleApplicationLifetime desktop,
        string applicationDataDirectory,
        CommercialBootstrapResult? commercial,
        EntitlementAccessDecision? commercialAccess,
        string? commercialStatus)
    {
        // The cloud settings client is passed only when a commercial bootstrap exists; with null,
        // CreateRuntime keeps the local layout and state stores.
        var runtime = CreateRuntime(
            applicationDataDirectory,
            commercial?.SettingsClient);
        var mainWindow = new MainWindow { Title = BuildIdentity.WindowTitle };
        mainWindow.DataContext = new MainWindowViewModel(
            runtime.WorkspaceService,
            new DesktopAudioService(),
            new DesktopAudioFilePicker(mainWindow),
            runtime.TraceStore);
        // The restart check is a closure, so it reads the live session and operations each time
        // the updater asks.
        var updater = new DesktopUpdateShellController(
            DesktopUpdateBootstrap.Create(),
            () => IsBrokerSafeToRestart(runtime.WorkspaceService));
        mainWindow.ConfigureUpdater(updater);
        if (runtime.CloudSettings is not null)
            mainWindow.ConfigureCloudSettings(runtime.CloudSettings);
        if (!string.IsNullOrWhiteSpace(commercialStatus))
            mainWindow.SetCommercialStatus(commercialStatus);
        // The guard is wired only when there is an entitlement service and the access decision
        // allowed entry. On revocation, activation reopens with the same bootstrap result rather
        // than a new one.
        if (commercial?.Service is { } entitlementService && commercialAccess is { IsAllowed: true })
        {
            var guard = new CommercialSessionGuard(
                entitlementService,
                commercial.Registration.AppVersion);
            mainWindow.ConfigureCommercialSessionGuard(guard, commercialAccess);
            mainWindow.CommercialAccessRevokedAfterShutdown += () =>
            {
                var revokedWindow = CreateActivationWindow(
                    desktop,
                    applicationDataDirectory,
                    commercial);
                desktop.MainWindow = revokedWindow;
                revokedWindow.Show();
            };
        }

        return mainWindow;
    }

    private static bool IsBrokerSafeToRestart(IQuoteWorkspaceService workspaceService)
    {
        // A restart counts as safe only when the session is Disconnected or Error and no operation
        // is still Requested or Accepted. A Connected session returns false, and so does one
        // Accepted operation. Because All is true on an empty sequence, a disconnected session
        // with no operations returns true.
        var sessionIsQuiescent =
            workspaceService.Session.State is TALRIVO.Domain.BrokerConnectionState.Disconnected
                or TALRIVO.Domain.BrokerConnectionState.Error;
        return sessionIsQuiescent &&
               workspaceService.GetOperationsSnapshot().All(operation =>
                   operation.State is not TALRIVO.Domain.BrokerOperationState.Requested
                       and not TALRIVO.Domain.BrokerOperationState.Accepted);
    }

    private static string GetApplicationDataDirectory()
    {
        // Data is stored per user under local application data, in a fixed "TALRIVO.v4" folder.
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "TALRIVO.v4");
    }

    private static AppRuntime CreateRuntime(
        string basePath,
        ICloudSettingsClient? cloudSettingsClient)
    {
        // These limits become the archive buffer's emergencyCapacity and maximumBatchSize
        // arguments below.
        const int archiveEmergencyBufferCount = 100_000;
        const int archiveBatchSize = 2_000;
        var sqlitePath = Path.Combine(basePath, "workspace.sqlite");
        var legacyJsonPath = Path.Combine(basePath, "workspace.json");
        var archiveRootPath = Path.Combine(basePath, "archives");
        var legacyDiagnosticsPath = Path.Combine(basePath, "logs", "diagnostics.log");
        var runtimeTraceRootPath = Path.Combine(basePath, "logs", "daily");
        IWorkspaceLayoutStore layoutStore = new JsonWorkspaceLayoutStore(legacyJsonPath);
        IInstrumentStateStore stateStore = new SqliteInstrumentStateStore(sqlitePath);
        CloudSynchronizedSettingsStore? cloudSettingsStore = null;
        if (cloudSettingsClient is not null)
        {
            cloudSettingsStore = new CloudSynchronizedSettingsStore(
                layoutStore,
                stateStore,
                cloudSettingsClient,
                Path.Combine(basePath, "cloud", "settings-cache.json"));
            // With a cloud client, both variables point at the one CloudSynchronizedSettingsStore
            // that wraps the local stores. Every coordinator created after this therefore reads
            // and writes through the cloud store.
            layoutStore = cloudSettingsStore;
            stateStore = cloudSettingsStore;
        }
        var runtimeTraceStore = new DailySqliteRuntimeTraceStore(runtimeTraceRootPath);
        // Diagnostics go to three sinks: SQLite in the same workspace.sqlite file as instrument
        // state, the plain-text log, and the daily trace store. That same trace store is returned
        // for the view model.
        var diagnosticsStore = new CompositeDiagnosticsStore(
            new SqliteDiagnosticsStore(sqlitePath),
            new TextFileDiagnosticsStore(legacyDiagnosticsPath),
            runtimeTraceStore);
        var runtimeCoordinator = new InstrumentRuntimeCoordinator();
        var diagnosticsCoordinator = new DiagnosticsCoordinator(diagnosticsStore);
        var archiveStore = new BufferedMarketDataArchiveStore(
            new DailySqliteMarketDataArchiveStore(archiveRootPath),
            emergencyCapacity: archiveEmergencyBufferCount,
            maximumBatchSize: archiveBatchSize,
            observe: trace => RecordArchiveTrace(diagnosticsCoordinator, trace));
        // The session coordinator and the workspace service receive the same runtime coordinator,
        // diagnostics coordinator and archive store instances, so they share state.
        var sessionCoordinator = new BrokerSessionCoordinator(
            new OfficialBrokerSessionClient(),
            diagnosticsCoordinator,
            runtimeCoordinator,
            stateStore,
            archiveStore);
        var workspaceCoordinator = new WorkspaceCoordinator(layoutStore, stateStore);
        var workspaceService = new QuoteWorkspaceService(
            workspaceCoordinator,
            sessionCoordinator,
            runtimeCoordinator,
            diagnosticsCoordinator,
            archiveStore);
        return new AppRuntime(
            workspaceService,
            runtimeTraceStore,
            cloudSettingsStore);
    }

    private static void RecordArchiveTrace(
        DiagnosticsCoordinator diagnostics,
        BufferedMarketDataArchiveTrace trace)
    {
        // The task is discarded so the archive store's observe callback returns without waiting on
        // diagnostics. Failures are swallowed inside the async method.
        _ = RecordArchiveTraceAsync(diagnostics, trace);
    }

    private static async Task RecordArchiveTraceAsync(
        DiagnosticsCoordinator diagnostics,
        BufferedMarketDataArchiveTrace trace)
    {
        try
        {
            // The trace counters are serialized as an anonymous object, so the JSON property names
            // are the trace member names, such as QueueDepth and DroppedCount.
            await diagnostics.RecordAsync(new TALRIVO.Domain.IBrokerDiagnosticsEvent
            {
                TimestampUtc = trace.TimestampUtc,
                Severity = trace.Severity,
                Kind = TALRIVO.Domain.BrokerDiagnosticKind.Runtime,
                Source = trace.EventName,
                Message = trace.Message,
                Payload = JsonSerializer.Serialize(new
                {
                    trace.QueueDepth,
                    trace.BatchSize,
                    trace.EnqueuedCount,
                    trace.DroppedCount,
                    trace.FlushCount,
                    trace.ElapsedMs,
                    trace.DroppedItemKind,
                    trace.ExceptionType,
                })
            });
        }
        catch
        {
            // Diagnostics must never take down market-data recording.
        }
    }

    /// <summary>
    /// CloudSettings is null when no cloud client was supplied, which tells CreateMainWindow to
    /// skip ConfigureCloudSettings.
    /// </summary>
    private sealed record AppRuntime(
        IQuoteWorkspaceService WorkspaceService,
        IRuntimeTraceStore TraceStore,
        CloudSynchronizedSettingsStore? CloudSettings);
}
