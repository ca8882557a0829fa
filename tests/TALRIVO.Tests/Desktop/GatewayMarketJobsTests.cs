using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorneRa.Desktop;
using DorneRa.Desktop.ViewModels;
using IbGateway;
using TALRIVO.Persistence;

namespace TALRIVO.Tests.Desktop;

/// <summary>
/// The jobs the gateway stand-in's market unblocks, behind the gate: the main window as the
/// program builds it, connected to the stand-in.
/// </summary>
public sealed class GatewayMarketJobsTests
{
    /// <summary>
    /// Polls every 50 ms and runs the UI dispatcher's queued jobs on each pass, so work posted to
    /// the UI thread keeps moving in the headless run. It returns the last check instead of
    /// asserting, so each caller's Assert can carry its own failure message.
    /// </summary>
    private static async Task<bool> Until(Func<bool> done, int seconds = 30)
    {
        // The deadline is wall-clock UTC. With the default 30 s that is at most about 600 polls,
        // plus the time the jobs take to run.
        for (var end = DateTime.UtcNow.AddSeconds(seconds); !done() && DateTime.UtcNow < end;)
        {
            await Task.Delay(50);
            Dispatcher.UIThread.RunJobs();
        }
        return done();
    }

    /// <summary>
    /// Start(0) binds a port the system picks. The caller owns the returned gateway and disposes
    /// it.
    /// </summary>
    private static async Task<(MainWindow Window, MainWindowViewModel ViewModel, GatewayServer Gateway)> ConnectAsync(string data)
    {
        var gateway = new GatewayServer();
        gateway.Start(0);
        var (window, viewModel) = await GatewayWorkspace.OpenWindowAsync(data);
        await GatewayWorkspace.ConnectAsync(viewModel, gateway);
        return (window, viewModel, gateway);
    }

    /// <summary>The header tiles resolve their markets at the stand-in and show live prices.</summary>
    [AvaloniaFact]
    public async Task HeaderTilesQuoteTheirMarkets()
    {
        var (window, viewModel, gateway) = await ConnectAsync(Directory.CreateTempSubdirectory("talrivo-tiles-").FullName);
        using var _ = gateway;
        // The failure message lists each tile's role and quote detail, so a tile still without a
        // price shows which market did not resolve.
        Assert.True(await Until(() => viewModel.MarketPulseItems.Count == 6 && viewModel.MarketPulseItems.All(tile => tile.HasPrice)),
            string.Join("\n", viewModel.MarketPulseItems.Select(tile => tile.Role + ": " + tile.QuoteDetail)));
    }

    private static async Task AddAsync(MainWindowViewModel viewModel, string query, Func<TALRIVO.Domain.ResolvedInstrument, bool> pick)
    {
        viewModel.SearchText = query;
        await viewModel.SearchCommand.ExecuteAsync(null);
        viewModel.SelectedSearchResult = viewModel.SearchResults.First(result => pick(result.Instrument));
        await viewModel.AddSelectedSearchResultCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Calls a private handler by name, as a click would, with a null sender. It throws if no
    /// private instance method has that name.
    /// </summary>
    private static async Task Click(object target, string handler)
    {
        target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, [null, new RoutedEventArgs()]);
        await Task.Delay(50);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Windows › Trading › Strategy observation: an FTF observation on the live FCE and YM front
    /// months, then an AutoTrade one on the FCE (EUR) future as market source, each started on the
    /// paper account, recording its events, stopped, and its recording verified.
    /// </summary>
    [AvaloniaFact]
    public async Task StrategyObservationsStartRecordAndStop()
    {
        var (window, viewModel, gateway) = await ConnectAsync(Directory.CreateTempSubdirectory("talrivo-observation-").FullName);
        using var _ = gateway;
        // Takes the first future among the results. AAPL is the only stock added, and SelectStocks
        // below uses it for AutoTrade.
        await AddAsync(viewModel, "CAC", instrument => instrument.SecurityType == "FUT");
        await AddAsync(viewModel, "YM", instrument => instrument.SecurityType == "FUT");
        await AddAsync(viewModel, "AAPL", instrument => instrument.SecurityType == "STK");
        // Opens through the main window's private menu handler. Single then requires exactly one
        // Trading window to be owned.
        typeof(MainWindow).GetMethod("OnOpenTrading", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(window, [window, new RoutedEventArgs()]);
        var trading = window.OwnedWindows.OfType<TradingWindow>().Single();
        trading.ShowObservationWindow();
        var observation = trading.OwnedWindows.OfType<StrategyObservationWindow>().Single();
        var controller = Field<StrategyObservationController>(observation, "_controller");
        foreach (var strategy in new[] { TALRIVO.Domain.BacktestStrategy.FutureTrendFollowing, TALRIVO.Domain.BacktestStrategy.AutoTrade })
        {
            observation.StrategyInput.SelectedItem = observation.StrategyInput.Items.OfType<StrategyObservationWindow.StrategyChoice>().Single(choice => choice.Value == strategy);
            // Only AutoTrade has stocks selected, and that happens before the wait for Start to
            // enable.
            if (strategy == TALRIVO.Domain.BacktestStrategy.AutoTrade) await Click(observation, "SelectStocks");
            Assert.True(await Until(() => observation.StartButton.IsEnabled), observation.StatusLabel.Text + " | " + observation.ContractPairSummary.Text);
            await Click(observation, "Start");
            // Needs more committed events than warm-up events, so at least one event is recorded
            // after warm-up ends.
            Assert.True(await Until(() => controller.Snapshot is { State: TALRIVO.Domain.StrategyObservationState.Observing, WarmupComplete: true } snapshot
                && snapshot.EventsCommitted > snapshot.WarmupEventCount), strategy + ": " + observation.StatusLabel.Text);

            await Click(observation, "End");
            Assert.True(await Until(() => !controller.Running && observation.StartButton.IsEnabled), observation.StatusLabel.Text);
            // Keeps the prior report so the wait below accepts only the report this verification
            // produces. On the first pass it is whatever the controller already held.
            var earlier = controller.Report;
            await Click(observation, "VerifyCurrent");
            // Idle UI, a terminal record and a new report together mark the verification as
            // finished.
            Assert.True(await Until(() => !Field<bool>(observation, "_uiBusy") && controller.Report is { Terminal: not null } report && report != earlier), controller.Status);
            Assert.Equal(TALRIVO.Domain.StrategyObservationState.Stopped, controller.Report!.Terminal!.State);
            // Every event committed while observing must be verified, with none missing or extra.
            Assert.Equal(controller.Snapshot!.EventsCommitted, controller.Report.EventsVerified);
        }
    }

    /// <summary>
    /// The name must match a private instance field, or this throws.
    /// </summary>
    private static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(target)!;

    /// <summary>
    /// Windows › Replay › Recording tools: MSFT's session of a past weekday is added to that
    /// day's recording, its windows read from the stand-in's contract schedule.
    /// </summary>
    [AvaloniaFact]
    public async Task RecordingToolsAddAPastWeekdaysSession()
    {
        var data = Directory.CreateTempSubdirectory("talrivo-recovery-").FullName;
        // Goes three days back, then steps back to a weekday. From a Tuesday, -3 lands on Saturday
        // and ends on Friday.
        var day = DateTime.UtcNow.Date.AddDays(-3);
        while (day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) day = day.AddDays(-1);
        var aapl = new TALRIVO.Domain.ResolvedInstrument { ConId = 1001, Symbol = "AAPL", DisplaySymbol = "AAPL", SecurityType = "STK", Currency = "USD", Exchange = "SMART", PrimaryExchange = "NASDAQ" };
        // UtcNow.Date keeps its UTC kind, so this is 15:00 at offset zero on that day.
        var at = new DateTimeOffset(day.AddHours(15));
        // That day's recording, as the recorder left it: AAPL's definition and one bar.
        await new SqliteReplayJournal(Path.Combine(data, "archives", "market")).AppendAsync(
        [
            MarketDataArchiveRecord.FromInstrument(aapl, new TALRIVO.Domain.QuotePreferences()) with { Ingress = new("seed", 1, at) },
            MarketDataArchiveRecord.FromRealtimeBar(new TALRIVO.Domain.RealtimeBarSnapshot { InstrumentKey = aapl.StableKey, TimestampUtc = at, Open = 190, High = 190, Low = 190, Close = 190, Volume = 10 })
                with { Ingress = new("seed", 2, at.AddSeconds(5)) }
        ], CancellationToken.None);
        // Path of the day's file the journal wrote: archives/market/yyyy-MM-dd.sqlite. The
        // recording list is matched against it.
        var recording = Path.Combine(data, "archives", "market", day.ToString("yyyy-MM-dd") + ".sqlite");
        // The window opens on a data folder that already holds the seeded recording.
        var (window, _, gateway) = await ConnectAsync(data);
        using var _ = gateway;
        typeof(MainWindow).GetMethod("OnOpenReplay", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(window, [window, new RoutedEventArgs()]);
        var replay = window.OwnedWindows.OfType<ReplayRecordsWindow>().Single();
        var recordings = Field<ListBox>(replay, "RecordingInput");
        // Recording entries are found by their text containing the file path.
        Assert.True(await Until(() => recordings.Items.OfType<object>().Any(item => item.ToString()!.Contains(recording))));
        recordings.SelectedItem = recordings.Items.OfType<object>().First(item => item.ToString()!.Contains(recording));
        await Click(replay, "LoadRecording");
        var dates = Field<ComboBox>(replay, "SessionDateInput");
        // A selected session date with _busy false marks the load as finished.
        Assert.True(await Until(() => dates.SelectedItem is not null && !Field<bool>(replay, "_busy")));
        Field<TextBox>(replay, "ManualSearchInput").Text = "MSFT";
        Assert.True(await Until(() => Field<Button>(replay, "SearchInstrumentsButton").IsEnabled));
        await Click(replay, "SearchInstruments");
        var results = Field<ListBox>(replay, "ManualSearchResultsInput");
        Assert.True(await Until(() => results.SelectedItem is not null && !Field<bool>(replay, "_busy")));
        Assert.True(await Until(() => Field<Button>(replay, "AddSelectedInstrumentButton").IsEnabled));
        await Click(replay, "AddSelectedInstrument");
        // The addition runs in the background: wait for it to start, then to end.
        await Until(() => Field<bool>(replay, "_busy"), 5);
        Assert.True(await Until(() => !Field<bool>(replay, "_busy"), 60));

        // The stand-in's New York session of that day, 00:00 to 24:00: one 5-second bar each.
        var archive = new V4ReplayArchive();
        var bars = 0;
        // Counts only realtime bars of key IB:1002, which leaves out the one seeded bar of AAPL
        // (IB:1001).
        await foreach (var item in archive.ReadAsync(await archive.InspectAsync(recording)))
            if (item is { InstrumentKey: "IB:1002", Kind: TALRIVO.Domain.ReplayEventKind.RealtimeBar }) bars++;
        // 24 hours × 720 five-second bars an hour (3600 / 5) = 17,280 bars.
        Assert.Equal(24 * 720, bars);
    }
}
