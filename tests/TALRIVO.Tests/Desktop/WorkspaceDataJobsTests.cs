using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorneRa.Desktop;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Persistence;

namespace TALRIVO.Tests.Desktop;

/// <summary>
/// Behind the gate (no commercial result), the main window connected to the gateway stand-in with
/// AAPL on the workspace: its order book, session tape and week view show their data.
/// </summary>
public sealed class WorkspaceDataJobsTests
{
    /// <summary>Clicks the card's context-menu item whose header names the key, as the user does.</summary>
    private static void ClickCardMenu(GatewayWorkspace workspace, string key)
    {
        var border = workspace.Window.GetVisualDescendants().OfType<Border>()
            .First(item => item.Classes.Contains("card") && item.DataContext == workspace.Card("AAPL"));
        var menu = border.ContextMenu!;
        menu.Open(border);
        Dispatcher.UIThread.RunJobs();
        var item = menu.Items.OfType<MenuItem>().First(entry => entry.Header?.ToString()?.Contains(key) == true);
        item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        menu.Close();
    }

    [AvaloniaFact]
    public async Task LiveOrderBookBuildsTheCardsDepthRows()
    {
        using var workspace = await GatewayWorkspace.OpenAsync("AAPL");
        workspace.ViewModel.SelectedInstrument = workspace.Card("AAPL");
        workspace.ViewModel.SelectedInstrumentDepthEnabled = true;
        await GatewayWorkspace.Until(() => workspace.Card("AAPL").DepthRows.Count > 0);

        Assert.Equal(TALRIVO.Domain.InstrumentFeedStateKind.Live, workspace.Card("AAPL").LatestState.DepthStatus.State);
        Assert.True(workspace.Card("AAPL").DepthPanelVisible);
    }

    [AvaloniaFact]
    public async Task SessionTapeListsAnArchivedAndLivePrintOnce()
    {
        using var workspace = await GatewayWorkspace.OpenAsync("AAPL");
        // The stand-in prints once a second; wait until the archive holds prints the live tape also holds.
        var archive = new DailySqliteMarketDataArchiveStore(Path.Combine(workspace.Data, "archives"));
        var key = workspace.Card("AAPL").Instrument.StableKey;
        var archived = new List<DateTimeOffset>();
        await GatewayWorkspace.Until(() =>
        {
            archived = archive.ReadTradePrintsAsync(DateOnly.FromDateTime(DateTime.UtcNow), key).ToBlockingEnumerable().Select(print => print.TimestampUtc).ToList();
            var live = workspace.Card("AAPL").LatestState.Tape.Select(print => print.TimestampUtc).ToHashSet();
            return archived.Count(live.Contains) >= 2;
        });

        ClickCardMenu(workspace, "Tape");
        var tape = workspace.Window.OwnedWindows.OfType<SessionTapeWindow>().Single();
        var rows = Assert.IsAssignableFrom<IReadOnlyList<TapePrintRowViewModel>>(tape.TapeList.ItemsSource);
        await GatewayWorkspace.Until(() => rows.Count >= 2);

        // One print a second: every shown second stands once.
        Assert.Equal(rows.Count, rows.Select(row => row.TimeText).Distinct().Count());
    }

    [AvaloniaFact]
    public async Task WeekViewShowsTheDailySessionsFetchedFromTheGateway()
    {
        using var workspace = await GatewayWorkspace.OpenAsync("AAPL");
        // Markets › Detailed › Daily sessions: "Load 90 days" for the selected AAPL row.
        workspace.Window.OpenMarketsButton.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        var markets = workspace.Window.OwnedWindows.OfType<MarketsWindow>().Single();
        markets.DetailButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var rows = markets.Analysis.FindControl<ListBox>("RowsList")!;
        var fetch = markets.Analysis.FindControl<Button>("FetchButton")!;
        await GatewayWorkspace.Until(() => rows.Items.Count > 0);
        rows.SelectedIndex = 0;
        await GatewayWorkspace.Until(() => fetch.IsVisible && fetch.IsEnabled);
        fetch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await GatewayWorkspace.Until(() => workspace.Card("AAPL").LatestState.DailyBars.Count >= 6);

        ClickCardMenu(workspace, "WeekView");
        var week = workspace.Window.OwnedWindows.OfType<WeekViewWindow>().Single();
        // The row labels' column and the five completed days before today, each headed by its date.
        await GatewayWorkspace.Until(() => week.ValuesGrid.ColumnDefinitions.Count >= 6);
        var headings = week.ValuesGrid.Children.OfType<Border>().Where(cell => Grid.GetRow(cell) == 0 && Grid.GetColumn(cell) > 0)
            .Select(cell => ((TextBlock)cell.Child!).Text).ToArray();
        Assert.Equal(5, headings.Count(text => DateOnly.TryParseExact(text, "dd/MM/yyyy", out _)));
    }
}
