using System.Globalization;
using System.Text.Json;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using TALRIVO.Collector;
using TALRIVO.Collector.Desktop;

namespace TALRIVO.Tests.Collector;

public sealed class CollectorJobsTests
{
    private static CancellationToken Token => TestContext.Current.CancellationToken;

    /// <summary>
    /// Polls up to 200 times at 50 ms, about 10 s. Between polls it runs queued UI-thread jobs so
    /// posted work takes effect. The final assert fails the test if the condition never held.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
        {
            await Task.Delay(50, Token);
            Dispatcher.UIThread.RunJobs();
        }
        Assert.True(done());
    }

    [AvaloniaFact]
    public async Task SettingsSavedTwiceInOneWindowAreKept()
    {
        // The collector reads its data folder under XDG_DATA_HOME once, when its window is first built.
        var dataHome = Directory.CreateTempSubdirectory("collector-home-").FullName;
        var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        var window = new CollectorWindow(startInTray: false);
        // The variable is restored straight after construction. The window has already taken its
        // folder, and other tests are not pointed at the temporary one.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
        window.Show();
        var controls = window.GetLogicalDescendants().ToArray();
        var label = controls.OfType<TextBox>().Single(t => AutomationProperties.GetName(t) == "Profile name");
        var save = controls.OfType<Button>().Single(b => b.Content as string == "Save settings");
        var tab = controls.OfType<TabItem>().Single(t => t.Header is string h && h.StartsWith("Settings"));
        var file = Path.Combine(dataHome, "TALRIVO.v4", "market-collector", "settings.json");
        // Waiting for the loaded profile name keeps the edit below from racing the initial load.
        await Until(() => !string.IsNullOrEmpty(label.Text));

        foreach (var (name, revision) in new[] { ("First gateway", 1), ("Second gateway", 2) })
        {
            label.Text = name;
            // The dot in the header marks unsaved changes. Saving before it appears could save
            // nothing new.
            await Until(() => "Settings •".Equals(tab.Header));
            save.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Revision counts saves: 1 after the first, 2 after the second. A second save that was
            // dropped would time out here.
            await Until(() => File.Exists(file) && JsonSerializer.Deserialize<CollectorSettings>(File.ReadAllText(file), CollectorApiClient.JsonOptions)!.Revision == revision);
            await Until(() => "Settings".Equals(tab.Header));
        }
        // The second label surviving proves the later save in the same window is kept.
        Assert.Equal("Second gateway", JsonSerializer.Deserialize<CollectorSettings>(File.ReadAllText(file), CollectorApiClient.JsonOptions)!.Profiles[0].Label);
        window.Close();
    }

    [AvaloniaFact]
    public void CollectionWindowIsSavedInHoursAndMinutesWhateverTheCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // Finnish formatting uses a period as the time separator. The saved window must still come
        // back with colons.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("fi-FI");
        try
        {
            var settings = new CollectorSettingsView(TimeZoneInfo.Utc);
            settings.Load(new CollectorConfiguration { CollectionWindow = new CollectorRequestWindow("00:15", "07:45", "UTC") });
            var window = settings.ReadSettings().CollectionWindow;
            Assert.Equal(("00:15", "07:45"), (window.Start, window.End));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public async Task FinishedSessionStoresItsCompleteProgress()
    {
        var backend = new CollectorApiClient(Directory.CreateTempSubdirectory("collector-").FullName);
        // A fresh store with no settings, claimed with empty ids.
        var job = await backend.ClaimAsync("", "", Token);
        CollectionContract[] plan = [new() { ConId = 1, LocalSymbol = "ESH7", Exchange = "CME" }, new() { ConId = 2, LocalSymbol = "ESM7", Exchange = "CME" }];
        await backend.PlanAsync(job, plan, Token);
        // Every planned contract is reported with all three streams available.
        await backend.FinishAsync(job, [.. plan.Select(c => new CapabilityReport
            { ConId = c.ConId, Exchange = c.Exchange, BidAsk = "AVAILABLE", Trades = "AVAILABLE", Bars = "AVAILABLE" })], "COMPLETE", null!, Token);

        var progress = (await backend.QueueDetailAsync(job.Id, Token)).Progress;
        Assert.Equal(CollectionStage.Finished, progress.Stage);
        // A fraction of 1 means fully done.
        Assert.Equal(1, progress.Fraction);
        Assert.Equal(2, progress.Contracts.Count(c => c.Complete));
    }

    [AvaloniaFact]
    public void ResumedSessionRowListsItsContracts()
    {
        var queue = new CollectionQueueView(new CollectionProgressView());
        new Window { Content = queue }.Show();
        var contracts = new[] { "AAPL", "MSFT", "NVDA" }.Select((s, i) => new ContractProgress(i + 1, s, [new StreamProgress("BARS", .5, "ACTIVE")])).ToArray();
        var stored = new CollectionProgress { Stage = CollectionStage.Paused, JobId = "us-tech-2026-12-10", PlanKnown = true, Contracts = contracts };
        queue.Update([new CollectionQueueItem { Id = stored.JobId, Status = "LEASED", Members = ["AAPL", "MSFT", "NVDA"], Progress = stored }], false, null);

        // A resumed run starts with an update that has no contracts yet.
        queue.Live(new CollectionProgress { Stage = CollectionStage.Connecting, JobId = stored.JobId });
        // The full progress that follows the contract-less update must bring every contract row
        // back.
        queue.Live(stored with { Stage = CollectionStage.Downloading });

        var listed = queue.GetLogicalDescendants().OfType<Button>().Select(AutomationProperties.GetName).Where(n => n is not null).ToArray();
        // Row names start with the symbol and a comma. The comma keeps one symbol from matching a
        // longer one that begins the same way.
        Assert.All(contracts, c => Assert.Contains(listed, n => n!.StartsWith(c.Symbol + ",")));
    }
}
