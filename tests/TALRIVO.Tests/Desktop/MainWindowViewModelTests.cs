using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using DorneRa.Desktop;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace TALRIVO.Tests.Desktop;

public sealed class MainWindowViewModelTests
{
    /// <summary>
    /// Opening the window loads the saved watchlist in startup batches: each instrument becomes a
    /// card, and the opening finishes with the workspace enabled.
    /// </summary>
    [AvaloniaFact]
    public async Task OpeningShowsEachSavedWatchlistInstrumentAsACard()
    {
        var data = Directory.CreateTempSubdirectory("talrivo-vm-").FullName;
        // The watchlist is saved in the folder's workspace.sqlite before the window opens, so the
        // opening has to load it.
        await new SqliteInstrumentStateStore(Path.Combine(data, "workspace.sqlite")).SaveWatchlistAsync(
        [
            new ResolvedInstrument { ConId = 11, Symbol = "AAA", DisplaySymbol = "AAA", SecurityType = "STK", Currency = "EUR", Exchange = "SMART", PrimaryExchange = "SBF" },
            new ResolvedInstrument { ConId = 12, Symbol = "BBB", DisplaySymbol = "BBB", SecurityType = "STK", Currency = "USD", Exchange = "SMART", PrimaryExchange = "NYSE" }
        ]);
        var window = App.CreateMainWindow(new ClassicDesktopStyleApplicationLifetime(), data, null, null, null);
        await window.PreparePresentationAsync(CancellationToken.None);
        window.Show();
        var viewModel = Assert.IsType<MainWindowViewModel>(window.DataContext);
        for (var i = 0; i < 200 && !window.RootLayoutGrid.IsEnabled; i++)
        {
            await Task.Delay(50);
            Dispatcher.UIThread.RunJobs();
        }

        Assert.True(window.RootLayoutGrid.IsEnabled);
        // Sorted because the order in which the startup batches add cards is not asserted. The
        // keys read "IB:" plus the ConId.
        Assert.Equal(["IB:11", "IB:12"], viewModel.Instruments.Select(card => card.Instrument.StableKey).Order());
    }

    /// <summary>
    /// With no connection, depth turned on and then the trend panel toggled on the same card: the
    /// stored preferences keep both changes.
    /// </summary>
    [AvaloniaFact]
    public async Task DepthTurnedOnWhileDisconnectedStaysStoredAfterAPanelToggle()
    {
        var data = Directory.CreateTempSubdirectory("talrivo-vm-").FullName;
        var store = new SqliteInstrumentStateStore(Path.Combine(data, "workspace.sqlite"));
        await store.SaveWatchlistAsync(
            [new ResolvedInstrument { ConId = 11, Symbol = "AAA", DisplaySymbol = "AAA", SecurityType = "STK", Currency = "EUR", Exchange = "SMART", PrimaryExchange = "SBF" }]);
        var (window, viewModel) = await GatewayWorkspace.OpenWindowAsync(data);
        viewModel.SelectedInstrument = viewModel.Instruments.Single();
        // Flips whatever the default is, so the toggle is a real change either way.
        var trend = !viewModel.SelectedInstrumentTrendPanelEnabled;

        // Depth first, then the trend panel. The second save must not overwrite the first change.
        viewModel.SelectedInstrumentDepthEnabled = true;
        viewModel.SelectedInstrumentTrendPanelEnabled = trend;
        // A status mentioning the trend panel marks the toggle's save as done.
        await GatewayWorkspace.Until(() => viewModel.StatusMessage.Contains("trend panel"));

        var stored = await store.LoadPreferencesAsync("IB:11");
        Assert.True(stored.Feeds.DepthEnabled);
        Assert.Equal(trend, stored.Trend.Visible);
        window.Close();
    }

    /// <summary>Saving the window's state keeps the stored debug-window flag off.</summary>
    [AvaloniaFact]
    public async Task SavingTheWindowStateLeavesTheDebugWindowClosed()
    {
        var data = Directory.CreateTempSubdirectory("talrivo-vm-").FullName;
        var (window, viewModel) = await GatewayWorkspace.OpenWindowAsync(data);

        // The layout is persisted from the window's current state, then read back from
        // workspace.json.
        await viewModel.PersistWindowStateAsync(window);

        var saved = await new JsonWorkspaceLayoutStore(Path.Combine(data, "workspace.json")).LoadAsync();
        Assert.False(saved!.Window.DebugWindowOpen);
        window.Close();
    }
}
