using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using DorneRa.Desktop;
using DorneRa.Desktop.Commercial;
using DorneRa.Desktop.ViewModels;
using IbGateway;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace TALRIVO.Tests.Desktop;

/// <summary>
/// The market cloud jobs behind the access gate: main windows built as App.CreateMainWindow builds
/// them after a grant, pointed at the cloud stand-in, each on its own data folder and installation
/// of one account, connected through a saved profile to the gateway stand-in where they trade.
/// </summary>
public sealed class CloudMarketJobsTests(CloudSyncJobsTests.Cloud cloud) : IClassFixture<CloudSyncJobsTests.Cloud>
{
    private readonly string _account = Guid.NewGuid().ToString("N");
    private static string Today => DateTime.UtcNow.ToString("yyyy-MM-dd");

    private Task<string> InstallationAsync() => cloud.InstallationAsync(_account);

    /// <summary>The window on the data folder, connected to the gateway (when given) with the symbols added.</summary>
    private async Task<(MainWindow Window, MainWindowViewModel Model)> OpenAsync(string data, GatewayServer? gateway = null, Action<MainWindowViewModel>? beforeConnect = null, params string[] symbols)
    {
        var commercial = CommercialBootstrap.Create(data) with { ApiOrigin = cloud.Server.Origin, ConfigurationError = null };
        var (window, model) = await GatewayWorkspace.OpenWindowAsync(data, commercial);
        if (gateway is null) return (window, model);
        beforeConnect?.Invoke(model);
        await GatewayWorkspace.ConnectAsync(model, gateway);
        await GatewayWorkspace.AddAsync(model, symbols);
        return (window, model);
    }

    private static async Task CloseAsync(Window window)
    {
        var closed = false;
        window.Closed += (_, _) => closed = true;
        window.Close();
        await GatewayWorkspace.Until(() => closed, 40);
    }

    private static ResolvedInstrument Instrument(MainWindowViewModel model, string symbol) =>
        model.Instruments.Single(card => card.Instrument.Symbol == symbol).Instrument;

    /// <summary>Bars the data folder's market recording holds for the contract in the range.</summary>
    private static int Bars(string data, int conId, DateTimeOffset from, DateTimeOffset to) =>
        new MarketCloudJournal(Path.Combine(data, "archives", "market")).ReadBarsAsync(conId, from, to, CancellationToken.None).GetAwaiter().GetResult().Count;

    private static async Task Click(object target, string handler)
    {
        target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, [null, new RoutedEventArgs()]);
        await Task.Delay(50);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>A window records quotes and bars of two stocks; closing, the started sync uploads them and confirms.</summary>
    private async Task<(string Data, int[] ConIds)> RecordAsync(GatewayServer gateway, params string[] symbols)
    {
        var data = await InstallationAsync();
        var (window, model) = await OpenAsync(data, gateway, null, symbols);
        var conIds = symbols.Select(symbol => Instrument(model, symbol).ConId).ToArray();
        await GatewayWorkspace.Until(() => conIds.All(conId => Bars(data, conId, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddMinutes(1)) > 0), 40);
        await CloseAsync(window);
        Assert.True(model.MarketSyncStatus.EndsWith("confirmed."), model.MarketSyncStatus);
        return (data, conIds);
    }

    [AvaloniaFact]
    public async Task RecordedQuotesAndBarsAreUploadedByTheStartedSync()
    {
        using var gateway = new GatewayServer();
        gateway.Start(0);
        var (data, conIds) = await RecordAsync(gateway, "AAPL", "MSFT");

        var replay = new MarketReplayClient(new MarketCloudClient(new HttpClient(), cloud.Server.Origin, PlatformInstallationCredentialStore.CreateDefault(data)));
        var recordings = (await replay.ReadReplayRecordingsAsync(DateTime.UtcNow, DateTime.UtcNow, 0, 200, CancellationToken.None)).Recordings;
        foreach (var conId in conIds)
        {
            var recording = recordings.Single(item => item.ConId == conId && item.Origin == "DESKTOP");
            var events = new List<ReplayEvent>();
            for (IReadOnlyList<ReplayEvent> page = []; events.Count == 0 || page.Count > 0; events.AddRange(page))
                page = (await replay.ReadBatchAsync(recording, new ResolvedInstrument { ConId = conId }, events.Count, null, CancellationToken.None)).Events;
            Assert.Equal(long.Parse(recording.EventCount), events.Count);
            Assert.Contains(events, item => item.Quote is not null);
            Assert.Contains(events, item => item.Bar is not null);
        }
    }

    private static bool Recovering(string message) => message.StartsWith("Recovering 5-second bars", StringComparison.Ordinal);

    /// <summary>Runs the card's session recovery (Recover the full session) and collects its progress messages.</summary>
    private static List<string> Recover(MainWindowViewModel model, string symbol)
    {
        var messages = new List<string>();
        model.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(MainWindowViewModel.SessionRecoveryMessage)) messages.Add(model.SessionRecoveryMessage); };
        model.SelectedInstrument = model.Instruments.Single(card => card.Instrument.Symbol == symbol);
        _ = model.RecoverSelectedTransactionsCommand.ExecuteAsync(null);
        return messages;
    }

    /// <summary>
    /// A first computer recovers the session's first bars from the broker and uploads them; a second
    /// one, on a fresh data folder with its recovery paused before any broker request, restores
    /// them from the cloud into its folder, and its recovery asks the broker for a later range only.
    /// </summary>
    [AvaloniaFact]
    public async Task SessionRecoveryRestoresBarsFromTheCloudIntoAFreshFolder()
    {
        using var gateway = new GatewayServer();
        gateway.Start(0);
        var first = await OpenAsync(await InstallationAsync(), gateway, null, "AAPL");
        var messages = Recover(first.Model, "AAPL");
        await GatewayWorkspace.Until(() => messages.Where(Recovering).Distinct().Count() > 1 || first.Model.StatusMessage.StartsWith("Session chart"), 40);
        first.Model.RecoverSelectedTransactionsCancelCommand.Execute(null);
        var session = IntradayRealtimeBarBackfillPlanner.RecoveryWindows(Instrument(first.Model, "AAPL"), DateTimeOffset.UtcNow)[0].From;
        await CloseAsync(first.Window);

        var data = await InstallationAsync();
        var second = await OpenAsync(data, gateway, model => model.RequestRecoveryControl(), "AAPL");
        var restored = Recover(second.Model, "AAPL");
        await GatewayWorkspace.Until(() => restored.Any(Recovering) || second.Model.StatusMessage.StartsWith("Session chart"));
        Assert.DoesNotContain(messages.First(Recovering), restored);
        Assert.True(Bars(data, Instrument(second.Model, "AAPL").ConId, session, session.AddMinutes(30)) > 0);
        second.Model.RecoverSelectedTransactionsCancelCommand.Execute(null);
        await CloseAsync(second.Window);
    }

    /// <summary>The Storage window's cloud tab of the window, refreshed until it lists the day.</summary>
    private static async Task<CloudStorageView> CloudStorageAsync(MainWindow window, string day)
    {
        await Click(window, "OnOpenStorage");
        var view = window.OwnedWindows.OfType<StorageWindow>().Single().FindControl<CloudStorageView>("RemoteStorageView")!;
        for (var wait = 0; wait < 60 && DayButton(view, day)?.IsVisible != true; wait++)
        {
            await view.RefreshAsync();
            await Task.Delay(250);
        }
        Assert.True(DayButton(view, day)!.IsVisible);
        return view;
    }

    private static Button? DayButton(CloudStorageView view, string day) =>
        view.FindControl<Avalonia.Controls.Primitives.UniformGrid>("CloudCalendar")!.Children.OfType<Button>().SingleOrDefault(button => button.Name == "CloudDay_" + day);

    /// <summary>Selects the day, asks to remove it (the preview) and ticks the consent.</summary>
    private static async Task PreviewRemovalAsync(CloudStorageView view, string day)
    {
        DayButton(view, day)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await Click(view, "RemoveClicked");
        await GatewayWorkspace.Until(() => view.FindControl<Border>("CloudConfirmation")!.IsVisible);
        view.FindControl<CheckBox>("CloudConsent")!.IsChecked = true;
    }

    /// <summary>
    /// A day recorded yesterday is uploaded at start and listed by the Storage window's cloud tab of
    /// two computers of the account; both preview its removal, the second confirms and the day is
    /// removed, and the first one's now stale confirmation is refused.
    /// </summary>
    [AvaloniaFact]
    public async Task StorageWindowListsUploadedDaysAndRemovesOne()
    {
        var data = await InstallationAsync();
        var yesterday = DateTimeOffset.UtcNow.AddDays(-1);
        await new DailySqliteMarketDataArchiveStore(Path.Combine(data, "archives"))
            .AppendQuoteAsync(new QuoteTick { InstrumentKey = "IB:1001", TimestampUtc = yesterday, Bid = 189.9m, Ask = 190.1m, Last = 190m, LastSize = 100 });
        var day = yesterday.ToString("yyyy-MM-dd");
        var first = await OpenAsync(data);
        var stale = await CloudStorageAsync(first.Window, day);
        await PreviewRemovalAsync(stale, day);

        var second = await OpenAsync(await InstallationAsync());
        var storage = await CloudStorageAsync(second.Window, day);
        await PreviewRemovalAsync(storage, day);
        await Click(storage, "ConfirmClicked");
        await GatewayWorkspace.Until(() => DayButton(storage, day) is { } button && !((TextBlock)((StackPanel)button.Content!).Children[1]).Text!.Contains("iB"));

        await Click(stale, "ConfirmClicked");
        await GatewayWorkspace.Until(() => stale.FindControl<TextBlock>("CloudStatus")!.Text!.Contains("409"));
        await stale.RefreshAsync();
        Assert.Equal("—", ((TextBlock)((StackPanel)DayButton(stale, day)!.Content!).Children[1]).Text);
        await CloseAsync(second.Window);
        await CloseAsync(first.Window);
    }

    /// <summary>
    /// What one computer recorded is listed by the Replay records window's cloud source on another
    /// computer of the account, and one recording downloads, loads and plays.
    /// </summary>
    [AvaloniaFact]
    public async Task ReplayRecordsWindowReplaysACloudRecording()
    {
        using var gateway = new GatewayServer();
        gateway.Start(0);
        var (_, conIds) = await RecordAsync(gateway, "AAPL");
        var (window, _) = await OpenAsync(await InstallationAsync(), gateway, null, "AAPL");
        await Click(window, "OnOpenReplay");
        var replay = window.OwnedWindows.OfType<ReplayRecordsWindow>().Single();
        var recordings = replay.FindControl<ListBox>("RecordingInput")!;
        await GatewayWorkspace.Until(() => replay.IsLoaded);
        replay.FindControl<ComboBox>("RecordingSourceInput")!.SelectedIndex = 1;
        object? Recorded() => recordings.Items.SingleOrDefault(item => item!.GetType().GetProperty("Cloud")!.GetValue(item) is CloudMarketRecording { ConId: var conId } && conId == conIds[0]);
        await GatewayWorkspace.Until(() => Recorded() is not null);
        recordings.SelectedItem = Recorded();
        await Click(replay, "LoadRecording");
        var play = replay.FindControl<Button>("PlayButton")!;
        await GatewayWorkspace.Until(() => play.IsEnabled);
        await Click(replay, "Play");
        await GatewayWorkspace.Until(() => !play.IsEnabled, 10);
        await CloseAsync(window);
    }
}
