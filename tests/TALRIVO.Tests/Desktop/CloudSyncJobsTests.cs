using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using CloudApi;
using DorneRa.Desktop;
using DorneRa.Desktop.Commercial;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.Persistence;

namespace TALRIVO.Tests.Desktop;

/// <summary>
/// The cloud jobs behind the access gate: main windows built as App.CreateMainWindow builds them
/// after a grant (settings client and API origin at the cloud stand-in, no gate, no entitlement
/// service), each on its own data folder and installation of one account.
/// </summary>
public sealed class CloudSyncJobsTests(CloudSyncJobsTests.Cloud cloud) : IClassFixture<CloudSyncJobsTests.Cloud>
{
    /// <summary>
    /// The stand-in, one for the test process (each test keeps to an account of its own), its
    /// certificate trusted through the current user's Root store while a class uses it. The
    /// process rereads that store when it changes; a read racing another process's change of it
    /// can miss the certificate, so it is added again until a request is trusted.
    /// </summary>
    public sealed class Cloud : IAsyncDisposable
    {
        private static readonly object Gate = new();
        private static CloudServer? _shared;
        private static int _users;

        public CloudServer Server { get; }

        public Cloud()
        {
            lock (Gate)
            {
                if (_users++ == 0) Trust(_shared = new CloudServer().Start());
                Server = _shared!;
            }
        }

        /// <summary>A new data folder whose installation credential holds a token the stand-in issued for the account.</summary>
        public async Task<string> InstallationAsync(string account)
        {
            var data = Directory.CreateTempSubdirectory("talrivo-cloud-").FullName;
            var id = Guid.NewGuid();
            await PlatformInstallationCredentialStore.CreateDefault(data).SaveAsync(new InstallationCredentialState
            {
                InstallationId = id,
                InstallationToken = Server.IssueToken(id, account),
                DeviceKey = DeviceKeyDerivation.CreateRawKey(),
                HighestTrustedTimeUtc = DateTimeOffset.UtcNow,
            });
            return data;
        }

        private static void Trust(CloudServer server)
        {
            using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            roots.Open(OpenFlags.ReadWrite);
            using var http = new HttpClient();
            for (var attempt = 0; attempt < 20; attempt++)
            {
                roots.Remove(Certificate(server));
                roots.Add(Certificate(server));
                try { http.GetAsync(server.Origin).GetAwaiter().GetResult(); return; }
                catch (HttpRequestException) { Thread.Sleep(500); }
            }
        }

        private static X509Certificate2 Certificate(CloudServer server) => X509CertificateLoader.LoadCertificate(server.Certificate.RawData);

        public async ValueTask DisposeAsync()
        {
            lock (Gate)
                if (--_users > 0) return;
            await Server.DisposeAsync();
            using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            roots.Open(OpenFlags.ReadWrite);
            roots.Remove(Certificate(Server));
        }
    }

    private readonly string _account = Guid.NewGuid().ToString("N");

    private Task<string> InstallationAsync() => cloud.InstallationAsync(_account);

    private async Task<MainWindow> OpenAsync(string data)
    {
        var commercial = CommercialBootstrap.Create(data) with
        {
            SettingsClient = new CommercialSettingsApiClient(new HttpClient { Timeout = TimeSpan.FromSeconds(20) },
                new CommercialApiOptions { BaseUri = cloud.Server.Origin }, PlatformInstallationCredentialStore.CreateDefault(data),
                resources: CloudSettingsResource.Settings),
            ApiOrigin = cloud.Server.Origin,
            ConfigurationError = null,
        };
        return (await GatewayWorkspace.OpenWindowAsync(data, commercial)).Window;
    }

    private static MainWindowViewModel Model(MainWindow window) => Assert.IsType<MainWindowViewModel>(window.DataContext);

    /// <summary>Closes the window as a user does, through its own shutdown.</summary>
    private static async Task CloseAsync(MainWindow window)
    {
        var closed = false;
        window.Closed += (_, _) => closed = true;
        window.Close();
        await UntilAsync(() => closed);
    }

    /// <summary>A sync state file the program keeps in the data folder's cloud folder ("" before its first sync).</summary>
    private static string State(string data, string name) =>
        File.Exists(Path.Combine(data, "cloud", name)) ? File.ReadAllText(Path.Combine(data, "cloud", name)) : "";

    private static Task UntilAsync(Func<bool> condition) => GatewayWorkspace.Until(condition, 15);

    /// <summary>A workspace setting changed in one window reaches a second window on another computer of the account.</summary>
    [AvaloniaFact]
    public async Task DesktopSettingsWrittenByOneWindowAreReadBackByAnother()
    {
        var first = await OpenAsync(await InstallationAsync());
        var legend = !Model(first).QuoteLegendVisible;
        Model(first).QuoteLegendVisible = legend;
        await CloseAsync(first);

        var second = await OpenAsync(await InstallationAsync());
        await UntilAsync(() => Model(second).QuoteLegendVisible == legend);
        await CloseAsync(second);
    }

    /// <summary>A login profile saved in one window's connection settings is offered by a window on another computer.</summary>
    [AvaloniaFact]
    public async Task ConnectionProfileReachesAnotherComputer()
    {
        var data = await InstallationAsync();
        var first = await OpenAsync(data);
        Model(first).NewServerConnectionCommand.Execute(null);
        Model(first).ConnectionEditorNameText = "Cloud desk";
        Model(first).ConnectionEditorPortText = "4002";
        await Model(first).SaveServerConnectionCommand.ExecuteAsync(null);
        await CloseAsync(first);
        var reopened = await OpenAsync(data);
        await UntilAsync(() => State(data, "connection-catalog.json").Contains("\"pending\":false"));
        await CloseAsync(reopened);

        var second = await OpenAsync(await InstallationAsync());
        await UntilAsync(() => Model(second).ServerProfiles.Any(profile => profile is { Name: "Cloud desk", Port: 4002 }));
        await CloseAsync(second);
    }

    /// <summary>The execution computer's button in the window's settings pane, opened through the toolbar's Settings button.</summary>
    private static Button DesignateButton(MainWindow window)
    {
        window.GetLogicalDescendants().OfType<Button>().Single(button => Equals(button.CommandParameter, "Settings"))
            .Command!.Execute("Settings");
        window.UpdateLayout();
        var button = window.DeskSettings.DesignateExecutionComputerButton;
        Assert.Same(window, TopLevel.GetTopLevel(button));
        Assert.True(button.IsEffectivelyVisible);
        return button;
    }

    /// <summary>
    /// The session plan and the computer designated to execute it, through the settings pane's
    /// card, are shared with the account's other computers: the other's card names it.
    /// </summary>
    [AvaloniaFact]
    public async Task SessionPlanAndItsExecutorAreShared()
    {
        var data = await InstallationAsync();
        await new SqliteSessionPlanStore(Path.Combine(data, "session-desk.sqlite"), useWalJournal: true)
            .SavePlanAsync(new SessionPlanDocument { Tasks = [new SessionTaskDefinition { Name = "Open the desk" }] });
        var first = await OpenAsync(data);
        var designate = DesignateButton(first);
        designate.Command!.Execute(designate.CommandParameter);
        await UntilAsync(() => Model(first).IsExecutionComputer && !designate.IsEffectivelyEnabled);
        await UntilAsync(() => State(data, "session-desk.json").Contains("Open the desk"));
        await CloseAsync(first);

        var other = await InstallationAsync();
        var second = await OpenAsync(other);
        var plans = new SqliteSessionPlanStore(Path.Combine(other, "session-desk.sqlite"), useWalJournal: true);
        await UntilAsync(() => plans.LoadPlanAsync().Result.Tasks.Any(task => task.Name == "Open the desk")
            && Model(second).ExecutionComputerText == Loc.Format("Execution_OtherComputer", Environment.MachineName));
        Assert.False(Model(second).IsExecutionComputer);
        Assert.True(DesignateButton(second).IsEffectivelyEnabled);
        await CloseAsync(second);
    }

    /// <summary>
    /// A strategy profile goes from one computer to the other and a workspace preset back; a
    /// profile deleted on the second computer is deleted on the first.
    /// </summary>
    [AvaloniaFact]
    public async Task StrategyProfilesAndWorkspacePresetsSyncBothWays()
    {
        var data = await InstallationAsync();
        var profiles = new SqliteStrategyProfileStore(Path.Combine(data, "strategy-profiles.sqlite"));
        await profiles.SaveAsync("Cloud trend", new StrategyProfileSettings("Trend", new BacktestConfiguration(), new TradingRiskPolicy()));
        var first = await OpenAsync(data);
        await UntilAsync(() => State(data, "strategy-profiles.json").Contains("Cloud trend"));
        await CloseAsync(first);

        var other = await InstallationAsync();
        var otherProfiles = new SqliteStrategyProfileStore(Path.Combine(other, "strategy-profiles.sqlite"));
        var otherPlans = new SqliteSessionPlanStore(Path.Combine(other, "session-desk.sqlite"), useWalJournal: true);
        var second = await OpenAsync(other);
        await UntilAsync(() => otherProfiles.ListAsync().Result.Any(profile => profile.Name == "Cloud trend"));
        var preset = await Model(second).CaptureWorkspacePresetAsync(null, "Cloud preset");
        await otherPlans.SavePresetAsync(preset);
        await otherProfiles.DeleteAsync(Assert.Single(await otherProfiles.ListAsync()));
        await CloseAsync(second);
        var reopened = await OpenAsync(other);
        await UntilAsync(() => State(other, "workspace-presets.json").Contains(preset.Id) && !State(other, "strategy-profiles.json").Contains("Cloud trend"));
        await CloseAsync(reopened);

        var plans = new SqliteSessionPlanStore(Path.Combine(data, "session-desk.sqlite"), useWalJournal: true);
        var again = await OpenAsync(data);
        await UntilAsync(() => plans.ReadPresetsAsync().Result.Any(item => item.Name == "Cloud preset") && profiles.ListAsync().Result.Count == 0);
        await CloseAsync(again);
    }

    /// <summary>
    /// A window whose settings went stale meanwhile is answered 412 on its write; it takes the
    /// other computer's document, stays pending and sends its own change on the next pass.
    /// </summary>
    [AvaloniaFact]
    public async Task StaleSettingsWriteIsMergedAndSentAgain()
    {
        var data = await InstallationAsync();
        var other = await InstallationAsync();
        var first = await OpenAsync(data);
        var second = await OpenAsync(other);
        Model(first).QuoteLegendVisible = !Model(first).QuoteLegendVisible;
        await CloseAsync(first);
        var duration = Model(second).QuoteHighlightDurationMs + 250;
        Model(second).QuoteHighlightDurationMs = duration;
        await CloseAsync(second);
        // Its closing write went out with the ETag it had before the first window's: the answer
        // 412 left it holding the current document's ETag, still pending.
        using (var mine = JsonDocument.Parse(State(other, "settings-cache.json")))
        using (var theirs = JsonDocument.Parse(State(data, "settings-cache.json")))
        {
            Assert.True(mine.RootElement.GetProperty("pending").GetBoolean());
            Assert.Equal(theirs.RootElement.GetProperty("eTag").GetString(), mine.RootElement.GetProperty("eTag").GetString());
        }

        await CloseAsync(await OpenAsync(other));
        var again = await OpenAsync(data);
        await UntilAsync(() => Model(again).QuoteHighlightDurationMs == duration);
        await CloseAsync(again);
    }

    /// <summary>
    /// A fill on the gateway stand-in, observed through the Trading window, enters the trading
    /// journal; the trade sync of the next window on that computer uploads the journal.
    /// </summary>
    [AvaloniaFact]
    public async Task TradeJournalIsUploadedAfterAFill()
    {
        using var gateway = new IbGateway.GatewayServer();
        gateway.Start(0);
        using var bound = CancellationTokenSource.CreateLinkedTokenSource(TestContext.Current.CancellationToken);
        bound.CancelAfter(TimeSpan.FromSeconds(30));
        var token = bound.Token;
        await using (var other = new OfficialBrokerSessionClient())
        {
            // Another client of the paper account buys NVDA; its entry fills.
            await other.ConnectAsync(new BrokerSessionOptions { Host = "127.0.0.1", Port = gateway.Port, ClientId = 40 }, token);
            await other.ObserveTradingAsync(other.Snapshot.ManagedAccounts, "other", token);
            var instrument = await other.ResolveAsync(new ResolvedInstrument { Symbol = "NVDA", SecurityType = "STK", Exchange = "SMART", Currency = "USD" }, token);
            await other.SubscribeAsync(instrument, token);
            var ask = 0m;
            await foreach (var tick in other.ReadQuoteTicksAsync(token))
                if (tick.Ask is > 0 and var price) { ask = price; break; }
            var reservation = await other.ReserveBracketIdsAsync(token);
            await other.SendBracketAsync(new PreparedBracket("IBD-cloud", new BracketDraft
            {
                Account = other.Snapshot.ManagedAccounts, Instrument = instrument, Direction = OrderDirection.Buy, Quantity = 5,
                EntryLimit = ask + 1, StopPrice = ask - 5, TargetPrice = ask + 5, GoodTillUtc = DateTimeOffset.UtcNow.AddHours(1)
            }, BrokerConnectionIdentity.From(other.Snapshot), reservation), token);
            await foreach (var item in other.ReadTradingEventsAsync(token))
                if (item.Kind == TradingEventKind.Execution) break;
        }

        var data = await InstallationAsync();
        var window = await OpenAsync(data);
        var model = Model(window);
        await GatewayWorkspace.ConnectAsync(model, gateway);
        window.OpenDeskWindowsMenuItem.Items.OfType<MenuItem>().Single(item => Equals(item.Header, Loc.Text("Shell_Trading_4935219")))
            .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        var trading = window.OwnedWindows.OfType<TradingWindow>().Single();
        await UntilAsync(() => trading.AccountInput.SelectedItem is string);
        trading.RefreshButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var journal = new SqliteTradingStore(Path.Combine(data, "trading.sqlite"), useWalJournal: true);
        await UntilAsync(() => journal.ReadAfterAsync(0).ToBlockingEnumerable().Any(entry => entry.Event.Kind == TradingEventKind.Execution));
        await CloseAsync(window);

        var last = journal.ReadAfterAsync(0).ToBlockingEnumerable().Last().Sequence;
        var again = await OpenAsync(data);
        await UntilAsync(() => Model(again).TradeSyncStatus.Contains("journal entries confirmed"));
        Assert.Contains($"\"sequence\":{last}", State(data, "trade-sync.json"));
        await CloseAsync(again);
    }
}
