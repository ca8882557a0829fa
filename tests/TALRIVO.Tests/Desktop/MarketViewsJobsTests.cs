using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorneRa.Desktop;
using DorneRa.Desktop.ViewModels;
using IbGateway;
using TALRIVO.Persistence;

namespace TALRIVO.Tests.Desktop;

/// <summary>
/// The market views behind the gate (no commercial result), from the main window the program
/// builds: the dashboard, the events window's rows and the session desk's plan.
/// </summary>
public sealed class MarketViewsJobsTests
{
    private static async Task Settle(int milliseconds)
    {
        await Task.Delay(milliseconds);
        Dispatcher.UIThread.RunJobs();
    }

    private static void Click(Control control) =>
        control.RaiseEvent(new RoutedEventArgs(control is MenuItem ? MenuItem.ClickEvent : Button.ClickEvent));

    private static IEnumerable<string> Texts(Control control) =>
        control.GetVisualDescendants().OfType<TextBlock>().Select(text => text.Text ?? "");

    private static async Task<(MainWindow Window, MainWindowViewModel ViewModel, string Data)> OpenAsync(GatewayServer? gateway = null)
    {
        var data = Directory.CreateTempSubdirectory("talrivo-market-views-").FullName;
        var (window, viewModel) = await GatewayWorkspace.OpenWindowAsync(data);
        if (gateway is not null) await GatewayWorkspace.ConnectAsync(viewModel, gateway);
        return (window, viewModel, data);
    }

    private static T Named<T>(Control root, string name) where T : Control =>
        root.GetLogicalDescendants().OfType<T>().Distinct().Single(control => control.Name == name);

    /// <summary>
    /// Markets › Detailed › Dashboard › Edit, connected to the gateway stand-in: the indicators
    /// applied show on the tab at once and outlive the main window's next layout save.
    /// </summary>
    [AvaloniaFact]
    public async Task SavedDashboardShowsAndSurvivesTheMainWindowsNextSave()
    {
        using var workspace = await GatewayWorkspace.OpenAsync("AAPL", "MSFT", "SPY");
        var markets = await OpenDashboardAsync(workspace);
        await ApplyIndicatorsAsync(workspace, markets, "AAPL", "MSFT");

        var cards = Named<Grid>(markets.Analysis, "DashboardGrid");
        await GatewayWorkspace.Until(() => cards.Children.Count == 2);
        Assert.False(Named<TextBlock>(markets.Analysis, "DashboardEmptyLabel").IsVisible);

        // The main window's next layout save: a zoom change, once its clock has had a tick to reload.
        await Settle(1000);
        workspace.ViewModel.ZoomInWorkspaceCommand.Execute(null);
        var store = new JsonWorkspaceLayoutStore(Path.Combine(workspace.Data, "workspace.json"));
        var saved = await store.LoadAsync();
        for (var wait = 0; wait < 100 && saved!.Window.WorkspaceZoom != workspace.ViewModel.WorkspaceZoom; wait++)
        {
            await Settle(50);
            saved = await store.LoadAsync();
        }
        Assert.Equal(workspace.ViewModel.WorkspaceZoom, saved!.Window.WorkspaceZoom);
        Assert.Equal(["AAPL vs SPY", "MSFT vs SPY"], saved.Dashboard.Indicators.Select(item => item.Label));
    }

    private static async Task<MarketsWindow> OpenDashboardAsync(GatewayWorkspace workspace)
    {
        Click(workspace.Window.OpenMarketsButton);
        var markets = workspace.Window.OwnedWindows.OfType<MarketsWindow>().Single();
        Click(markets.DetailButton);
        Named<TabItem>(markets.Analysis, "DashboardTab").IsSelected = true;
        await GatewayWorkspace.Until(() => Named<Button>(markets.Analysis, "DashboardEditButton").IsEnabled);
        return markets;
    }

    /// <summary>Dashboard › Edit, one "symbol vs SPY" indicator added for each symbol, then Apply.</summary>
    private static async Task ApplyIndicatorsAsync(GatewayWorkspace workspace, MarketsWindow markets, params string[] symbols)
    {
        Click(Named<Button>(markets.Analysis, "DashboardEditButton"));
        await GatewayWorkspace.Until(() => markets.OwnedWindows.OfType<DashboardEditorWindow>().Any(editor => editor.IsVisible));
        var editor = markets.OwnedWindows.OfType<DashboardEditorWindow>().Single(window => window.IsVisible);
        var spy = workspace.Card("SPY").Instrument.StableKey;
        foreach (var symbol in symbols)
        {
            Click(editor.AddButton);
            editor.LabelInput.Text = $"{symbol} vs SPY";
            editor.MetricInput.SelectedIndex = 0;
            editor.SourceInput.Text = workspace.Card(symbol).Instrument.StableKey;
            editor.BenchmarkInput.Text = spy;
        }
        Click(editor.ApplyButton);
        await GatewayWorkspace.Until(() => !editor.IsVisible);
    }

    /// <summary>
    /// A preset applied as the session desk applies it, with the Markets window open: the tab shows
    /// the preset's dashboard, and the window's next save doesn't put the replaced indicators back.
    /// </summary>
    [AvaloniaFact]
    public async Task AppliedPresetReplacesTheOpenMarketsWindowsDashboard()
    {
        using var workspace = await GatewayWorkspace.OpenAsync("AAPL", "MSFT", "SPY");
        var preset = await workspace.ViewModel.CaptureWorkspacePresetAsync(null, "Empty dashboard");
        var markets = await OpenDashboardAsync(workspace);
        var cards = Named<Grid>(markets.Analysis, "DashboardGrid");
        await ApplyIndicatorsAsync(workspace, markets, "AAPL");
        await GatewayWorkspace.Until(() => cards.Children.Count == 1);

        await workspace.ViewModel.ApplyWorkspacePresetAsync(preset);
        await GatewayWorkspace.Until(() => cards.Children.Count == 0);
        await ApplyIndicatorsAsync(workspace, markets, "MSFT");
        await GatewayWorkspace.Until(() => cards.Children.Count == 1);

        var saved = await new JsonWorkspaceLayoutStore(Path.Combine(workspace.Data, "workspace.json")).LoadAsync();
        Assert.Equal(["MSFT vs SPY"], saved!.Dashboard.Indicators.Select(item => item.Label));
    }

    /// <summary>Windows › Events › Logs, searched: the row of a gateway diagnostic shows its type, sender and message.</summary>
    [AvaloniaFact]
    public async Task EventsSearchRowShowsItsSenderAndMessage()
    {
        var gateway = new GatewayServer();
        gateway.Start(0);
        var (window, _, _) = await OpenAsync(gateway);
        try
        {
            Click(window.OpenEventsButton);
            var events = window.OwnedWindows.OfType<EventsWindow>().Single();
            events.EventsTabs.SelectedItem = events.EventsLogsTab;
            events.EventsSearchInput.Text = "disabled for CAC40";
            await GatewayWorkspace.Until(() => events.EventsLogsList.GetVisualDescendants().OfType<ListBoxItem>().Count() == 1);

            var row = Texts(events.EventsLogsList.GetVisualDescendants().OfType<ListBoxItem>().Single()).ToList();
            Assert.Contains("Info", row);
            Assert.Contains("depth", row);
            Assert.Contains("Depth feed disabled for CAC40.", row);
        }
        finally { window.Close(); gateway.Stop(); }
    }

    private static async Task<(MainWindow Window, MainWindowViewModel ViewModel, SessionDeskController Controller, SessionDeskWindow Desk)> OpenSessionDeskAsync()
    {
        var (window, viewModel, _) = await OpenAsync();
        var controller = (SessionDeskController)typeof(MainWindow).GetField("_sessionDesk", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(window)!;
        Click(window.OpenSessionDeskButton);
        var desk = window.OwnedWindows.OfType<SessionDeskWindow>().Single();
        await GatewayWorkspace.Until(() => desk.SchedulerStateLabel.Text?.Length > 0);
        return (window, viewModel, controller, desk);
    }

    /// <summary>Windows › Clock &amp; session: the scheduler runs, and a saved notification fires at its time and its row reads the outcome.</summary>
    [AvaloniaFact]
    public async Task SessionDeskTaskFiresByItselfAtItsTime()
    {
        var (window, viewModel, controller, desk) = await OpenSessionDeskAsync();
        Assert.True(controller.IsRunning);
        Assert.Contains("Scheduler_running", desk.SchedulerStateLabel.Text);

        var due = DateTimeOffset.UtcNow.AddSeconds(2);
        desk.NameInput.Text = "Bell";
        desk.MessageInput.Text = "Opening bell";
        desk.EnabledInput.IsChecked = true;
        desk.TimeInput.Text = due.ToString("HH:mm:ss");
        desk.ZoneInput.Text = "UTC";
        foreach (var day in desk.WeekdayInputs.Children.OfType<CheckBox>()) day.IsChecked = true;
        Click(desk.SaveTaskButton);
        await GatewayWorkspace.Until(() => desk.OverviewTasksList.ItemCount == 1);

        // The scheduler's loop ticks every 30 s; its tick is driven here once the time has come.
        await GatewayWorkspace.Until(() => DateTimeOffset.UtcNow >= due);
        await controller.Scheduler.TickAsync(controller.Instruments, controller.Cancellation);
        Assert.Equal("Opening bell", viewModel.StatusMessage);
        await GatewayWorkspace.Until(() => Texts(desk.OverviewTasksList).Any(text => text.StartsWith("Last recorded: Completed")));
        Assert.Contains("Notification", Texts(desk.OverviewTasksList));
        Assert.Contains("Enabled", Texts(desk.OverviewTasksList));
        window.Close();
    }

    /// <summary>A task with an empty name is refused where it is saved, with the scheduler's message in the window.</summary>
    [AvaloniaFact]
    public async Task SessionDeskRefusesATaskWithAnEmptyName()
    {
        var (window, _, controller, desk) = await OpenSessionDeskAsync();
        desk.NameInput.Text = "";
        Click(desk.SaveTaskButton);
        await GatewayWorkspace.Until(() => desk.StatusLabel.Text?.StartsWith("Invalid schedule settings") == true);

        Assert.Empty((await controller.Store.LoadPlanAsync()).Tasks);
        window.Close();
    }
}
