using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorneRa.Desktop;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Shutdown;
using DorneRa.Desktop.ViewModels;
using IbGateway;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace TALRIVO.Tests.Desktop;

/// <summary>
/// The workspace's jobs from the main window as App.CreateMainWindow builds it behind the access
/// gate, against the in-process gateway stand-in: connection settings, quote cards, status and
/// clock, header, Storage and Other operations windows, volume and automatic close.
/// </summary>
public sealed class WorkspaceViewJobsTests
{
    /// <summary>
    /// Each call gets a fresh temporary data folder unless one is passed, so no test sees another's
    /// saved connections, watchlist or settings.
    /// </summary>
    private static Task<(MainWindow Window, MainWindowViewModel ViewModel)> OpenAsync(string? data = null) =>
        GatewayWorkspace.OpenWindowAsync(data ?? Directory.CreateTempSubdirectory("talrivo-workspace-").FullName);

    /// <summary>Runs the command a button of the settings view is bound to.</summary>
    private static void Press(Control view, string name)
    {
        var button = view.FindControl<Button>(name)!;
        // A disabled button fails the test here instead of its command running anyway.
        Assert.True(button.Command!.CanExecute(button.CommandParameter));
        button.Command.Execute(button.CommandParameter);
    }

    /// <summary>
    /// A menu item raises its own Click event rather than the button's, so handlers wired to the
    /// click and not to a command still run.
    /// </summary>
    private static void Click(Control control) =>
        control.RaiseEvent(new RoutedEventArgs(control is MenuItem ? MenuItem.ClickEvent : Button.ClickEvent));

    /// <summary>Saves a connection in the settings view's editor (new, or the selected one) and connects with it.</summary>
    private static async Task ConnectAsync(WorkspaceSettingsView settings, MainWindowViewModel viewModel, int port, bool edit = false)
    {
        Press(settings, edit ? "EditConnectionButton" : "NewConnectionButton");
        Assert.True(settings.FindControl<Border>("ConnectionEditorOverlay")!.IsVisible);
        // Only a new connection is named; editing keeps the selected connection's name and changes
        // just host and port.
        if (!edit) settings.FindControl<TextBox>("EditorNameInput")!.Text = "Stand-in";
        settings.FindControl<TextBox>("EditorHostInput")!.Text = "127.0.0.1";
        settings.FindControl<TextBox>("EditorPortInput")!.Text = port.ToString();
        Press(settings, "SaveConnectionButton");
        // The overlay closes only once the save is accepted, so the port check below reads the
        // saved connection.
        await GatewayWorkspace.Until(() => !settings.FindControl<Border>("ConnectionEditorOverlay")!.IsVisible);
        Assert.Equal(port.ToString(), settings.FindControl<TextBlock>("PortText")!.Text);
        Press(settings, "ConnectButton");
        // Either a connected or a failed state ends the wait, so the same helper also serves the
        // refused port.
        await GatewayWorkspace.Until(() => viewModel.ClockSession.State is not (BrokerConnectionState.Disconnected or BrokerConnectionState.Connecting));
    }

    private static async Task<(MainWindow Window, MainWindowViewModel ViewModel)> ConnectedAsync(GatewayServer gateway)
    {
        // Port 0 lets the system pick a free port; gateway.Port is read only after the start.
        gateway.Start(0);
        var (window, viewModel) = await OpenAsync();
        await ConnectAsync(window.DeskSettings, viewModel, gateway.Port);
        Assert.Equal(BrokerConnectionState.Connected, viewModel.ClockSession.State);
        return (window, viewModel);
    }

    private static async Task<InstrumentCardViewModel> AddCardAsync(MainWindowViewModel viewModel, string symbol)
    {
        await GatewayWorkspace.AddAsync(viewModel, symbol);
        await GatewayWorkspace.Until(() => viewModel.Instruments.Any(card => card.Instrument.Symbol == symbol));
        return viewModel.Instruments.First(card => card.Instrument.Symbol == symbol);
    }

    [AvaloniaFact]
    public async Task SettingsViewRefusesAClosedPortThenConnectsAndDisconnects()
    {
        var gateway = new GatewayServer();
        gateway.Start(0);
        try
        {
            var (window, viewModel) = await OpenAsync();
            var settings = window.DeskSettings;
            // Binding to port 0 and stopping at once yields a port on which nothing listens, so
            // connecting is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closed = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            await ConnectAsync(settings, viewModel, closed);
            Assert.NotEqual(BrokerConnectionState.Connected, viewModel.ClockSession.State);

            // Edits the connection that was just refused, moving it to the gateway's port.
            await ConnectAsync(settings, viewModel, gateway.Port, edit: true);
            Assert.Equal(BrokerConnectionState.Connected, viewModel.ClockSession.State);
            Assert.Equal(viewModel.SessionText, settings.FindControl<TextBlock>("SessionStateText")!.Text);

            Press(settings, "DisconnectButton");
            await GatewayWorkspace.Until(() => viewModel.ClockSession.State == BrokerConnectionState.Disconnected);
            Assert.Equal(viewModel.SessionText, settings.FindControl<TextBlock>("SessionStateText")!.Text);
        }
        finally { gateway.Stop(); }
    }

    [AvaloniaFact]
    public async Task TwoNewCardsArePlacedApart()
    {
        var gateway = new GatewayServer();
        try
        {
            var (_, viewModel) = await ConnectedAsync(gateway);
            var first = await AddCardAsync(viewModel, "AAPL");
            var second = await AddCardAsync(viewModel, "MSFT");

            Assert.NotEqual((first.CanvasLeft, first.CanvasTop), (second.CanvasLeft, second.CanvasTop));
        }
        finally { gateway.Stop(); }
    }

    [AvaloniaFact]
    public async Task QuoteCardShowsLastAndBidAskFromTheStandIn()
    {
        var gateway = new GatewayServer();
        try
        {
            var (window, viewModel) = await ConnectedAsync(gateway);
            var card = await AddCardAsync(viewModel, "AAPL");
            // Filtering on the card as DataContext keeps another card's text blocks with the same
            // name from matching.
            string? Text(string name) => window.GetVisualDescendants().OfType<TextBlock>()
                .FirstOrDefault(text => text.Name == name && text.DataContext == card)?.Text;

            // "-" is shown until a value arrives, so all three fields must be filled before
            // comparing.
            await GatewayWorkspace.Until(() => Text("CardLastText") is not (null or "-")
                && Text("CardBidText") is not (null or "-") && Text("CardAskText") is not (null or "-"));
            Assert.Equal(card.BidPriceText, Text("CardBidText"));
            Assert.Equal(card.AskPriceText, Text("CardAskText"));
        }
        finally { gateway.Stop(); }
    }

    /// <summary>
    /// Connected, the header keeps the session text and the clock runs on the broker's time, which
    /// is refreshed often enough for the Clock window's 5-second freshness.
    /// </summary>
    [AvaloniaFact]
    public async Task StatusAndBrokerClockShowAfterConnect()
    {
        var gateway = new GatewayServer();
        try
        {
            var (window, viewModel) = await ConnectedAsync(gateway);
            var connectedAt = DateTime.UtcNow;
            // "--:--:--" is shown until the first broker time arrives.
            await GatewayWorkspace.Until(() => viewModel.MarketPulseServerTimeText != "--:--:--");
            // Past 6 s, a reading taken only at connect would already be older than the 5-second
            // limit. The clock check below therefore passes only if the broker time was refreshed
            // since.
            await GatewayWorkspace.Until(() => DateTime.UtcNow - connectedAt > TimeSpan.FromSeconds(6), 10);

            Assert.True(window.StartupTwsStatus.IsVisible);
            Assert.Equal(viewModel.SessionText, window.StartupTwsStatus.Text);
            Assert.True(BrokerClockProjection.TryResolve(viewModel.ClockSession, DateTimeOffset.UtcNow, out var reading));
            Assert.True(Math.Abs((reading.TimeUtc - DateTimeOffset.UtcNow).TotalSeconds) < 5);
        }
        finally { gateway.Stop(); }
    }

    [AvaloniaFact]
    public async Task CustomisingTheHeaderKeepsTheBuiltInLabels()
    {
        var (window, viewModel) = await OpenAsync();
        var labels = viewModel.HeaderLayout.Blocks.Select(block => block.Label).ToArray();
        Click(window.CustomizeHeaderMenuItem);
        var editor = Assert.Single(window.OwnedWindows.OfType<HeaderSettingsWindow>());
        var list = editor.FindControl<ListBox>("BlockList")!;
        // Moving the selection without editing anything; applying must leave every built-in label
        // as it was.
        list.SelectedIndex = 1;
        list.SelectedIndex = 2;
        Click(editor.FindControl<Button>("ApplyButton")!);
        await GatewayWorkspace.Until(() => !editor.IsVisible);

        // The labels captured before the editor opened are the built-in set.
        Assert.Equal(["Clock", "CAC 40", "Dow Jones", "EUR/USD", "Oil", "Gold", "Bitcoin"], labels);
        Assert.Equal(labels, viewModel.HeaderLayout.Blocks.Select(block => block.Label));
    }

    /// <summary>An old log is planned for deletion in Windows › Storage and deleted at the next start.</summary>
    [AvaloniaFact]
    public async Task StorageWindowPlansACleanupDoneAtTheNextStart()
    {
        var data = Directory.CreateTempSubdirectory("talrivo-storage-").FullName;
        var log = Path.Combine(data, "logs", "old.log");
        Directory.CreateDirectory(Path.GetDirectoryName(log)!);
        await File.WriteAllTextAsync(log, "old diagnostics");
        // Back-dated three days so the log is an older file and not the current one.
        File.SetLastWriteTimeUtc(log, DateTime.UtcNow.AddDays(-3));
        var (window, _) = await OpenAsync(data);

        Click(window.OpenStorageMenuItem);
        var storage = Assert.Single(window.OwnedWindows.OfType<StorageWindow>());
        var logs = storage.FindControl<StackPanel>("CategoriesPanel")!.Children.OfType<Button>().Single(button => button.Name == "StorageCategory_logs");
        // The category button is shown and enabled only after the scan, so clicking earlier could
        // miss it.
        await GatewayWorkspace.Until(() => logs.IsVisible && logs.IsEnabled);
        Click(logs);
        var files = storage.FindControl<ListBox>("FilesList")!;
        files.SelectedItems!.Add(files.Items.OfType<StorageWindow.Row>().Single(row => row.Item.Key == Path.Combine("logs", "old.log")));
        Click(storage.FindControl<Button>("DeleteButton")!);
        // Deletion needs the confirmation box ticked before the confirm button goes through.
        storage.FindControl<CheckBox>("ConfirmInput")!.IsChecked = true;
        Click(storage.FindControl<Button>("ConfirmButton")!);
        // The cancel button shows only once the deletion is planned; the file still exists at this
        // point.
        await GatewayWorkspace.Until(() => storage.FindControl<Button>("CancelPlanButton")!.IsVisible);

        // Runs the reconciliation the next start would run, which carries out the planned
        // deletion.
        await LocalMarketArchiveCleanup.ReconcileAsync(data, null, 3650);
        Assert.False(File.Exists(log));
    }

    /// <summary>An archived print with IB conditions is listed by Windows › Other operations.</summary>
    [AvaloniaFact]
    public async Task OtherOperationsWindowListsArchivedUnqualifiedPrints()
    {
        var data = Directory.CreateTempSubdirectory("talrivo-otherops-").FullName;
        // The watchlist entry with ConId 11 gives the instrument picker its single item. It
        // matches the archive key "IB:11" below.
        await new SqliteInstrumentStateStore(Path.Combine(data, "workspace.sqlite")).SaveWatchlistAsync(
            [new ResolvedInstrument { ConId = 11, Symbol = "AAA", DisplaySymbol = "AAA", SecurityType = "STK", Currency = "USD", Exchange = "SMART", PrimaryExchange = "NYSE" }]);
        // Yesterday, so the print lands in a closed daily archive.
        var day = DateTime.UtcNow.Date.AddDays(-1);
        await new DailySqliteMarketDataArchiveStore(Path.Combine(data, "archives")).AppendTradePrintAsync(new TradePrint
        {
            InstrumentKey = "IB:11", TimestampUtc = new DateTimeOffset(day.AddHours(12), TimeSpan.Zero), ReceivedAtUtc = new DateTimeOffset(day.AddHours(12), TimeSpan.Zero),
            Price = 10m, Size = 5m, Exchange = "NYSE", SpecialConditions = "I"
        });
        var (window, viewModel) = await OpenAsync(data);
        // The picker is filled from the loaded watchlist; selecting index 0 earlier would select
        // nothing.
        await GatewayWorkspace.Until(() => viewModel.Instruments.Count == 1);

        // The menu item is found by the resource key its header contains.
        Click(window.OpenDeskWindowsMenuItem.Items.OfType<MenuItem>().First(item => $"{item.Header}".Contains("Shell_Other_operations")));
        var other = Assert.Single(window.OwnedWindows.OfType<OtherOperationsWindow>());
        other.FindControl<ComboBox>("InstrumentInput")!.SelectedIndex = 0;
        other.FindControl<DatePicker>("ArchiveDateInput")!.SelectedDate = new DateTimeOffset(day);
        Click(other.FindControl<Button>("LoadArchiveButton")!);

        await GatewayWorkspace.Until(() => other.FindControl<ListBox>("OperationsList")!.ItemCount == 1);
    }

    [AvaloniaFact]
    public async Task AudioVolumeKeepsItsValueAcrossReopening()
    {
        var (window, viewModel) = await OpenAsync();
        Slider Volume(Window audio) => audio.GetVisualDescendants().OfType<Slider>().Single(slider => slider.Name == "VolumeInput");

        Click(window.OpenAudioButton);
        var audio = Assert.Single(window.OwnedWindows.OfType<AudioSettingsWindow>());
        // A new setting starts at full volume.
        Assert.Equal(100, Volume(audio).Value);
        Volume(audio).Value = 65;
        // Reopening builds a new window, so the 65 can only come from the view model.
        audio.Close();
        Click(window.OpenAudioButton);
        audio = Assert.Single(window.OwnedWindows.OfType<AudioSettingsWindow>());

        Assert.Equal(65, Volume(audio).Value);
        Assert.Equal(65, viewModel.AudioVolume);
    }

    /// <summary>The automatic close set from the settings card warns five minutes ahead.</summary>
    [AvaloniaFact]
    public async Task AutomaticCloseSetFromTheSettingsCardShowsItsWarning()
    {
        var (window, viewModel) = await OpenAsync();
        var settings = window.DeskSettings;
        settings.FindControl<ToggleSwitch>("AutoShutdownInput")!.IsChecked = true;
        // Two minutes ahead falls inside the five-minute warning period. Seconds are dropped
        // because only hours and minutes are set.
        var soon = DateTime.Now.AddMinutes(2).TimeOfDay;
        settings.FindControl<TimePicker>("AutoShutdownTimeInput")!.SelectedTime = new TimeSpan(soon.Hours, soon.Minutes, 0);
        Assert.True(viewModel.AutoShutdownEnabled);
        Assert.Equal(new TimeSpan(soon.Hours, soon.Minutes, 0), viewModel.AutoShutdownTime);

        // The close timer's own tick (every 15 s), run at once.
        typeof(MainWindow).GetMethod("TickAutoShutdown", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(window, null);
        // Runs the queued UI-thread work so the warning window the tick schedules is open before
        // the checks.
        Dispatcher.UIThread.RunJobs();

        Assert.Single(window.OwnedWindows.OfType<AutoShutdownWarningWindow>());
        // The warning is shown without closing the main window.
        Assert.True(window.IsVisible);
    }
}
