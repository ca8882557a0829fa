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
/// builds: the dashboard editor, the events window's rows and the session desk's plan.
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

    /// <summary>Markets › Detailed › Dashboard › Edit opens the editor; a metric added there is saved to the workspace.</summary>
    [AvaloniaFact]
    public async Task DashboardEditorOpensAndSavesAnAddedMetric()
    {
        var (window, _, data) = await OpenAsync();
        Click(window.OpenMarketsButton);
        var markets = window.OwnedWindows.OfType<MarketsWindow>().Single();
        // Opening queues a desk-window layout save (350 ms) that writes the main view-model's own
        // copy of the dashboard; it runs before the edit so it does not overwrite the saved one.
        await Settle(500);
        Click(markets.DetailButton);
        var analysis = markets.Analysis;
        analysis.GetLogicalDescendants().OfType<TabItem>().Single(tab => tab.Name == "DashboardTab").IsSelected = true;
        var edit = analysis.GetLogicalDescendants().OfType<Button>().Single(button => button.Name == "DashboardEditButton");
        await GatewayWorkspace.Until(() => edit.IsEnabled);

        Click(edit);
        await GatewayWorkspace.Until(() => markets.OwnedWindows.OfType<DashboardEditorWindow>().Any());
        var editor = markets.OwnedWindows.OfType<DashboardEditorWindow>().Single();
        var before = editor.IndicatorList.ItemCount;
        Click(editor.AddButton);
        editor.LabelInput.Text = "Coverage";
        editor.MetricInput.SelectedItem = editor.MetricInput.Items.Cast<object>().Last();
        Click(editor.ApplyButton);
        await GatewayWorkspace.Until(() => !editor.IsVisible);

        var saved = (await new JsonWorkspaceLayoutStore(Path.Combine(data, "workspace.json")).LoadAsync())!.Dashboard;
        Assert.Equal(before + 1, saved.Indicators.Count);
        Assert.Equal(TALRIVO.Domain.DashboardIndicatorMetricKind.FeedHealth, saved.Indicators.Single(item => item.Label == "Coverage").MetricKind);
        window.Close();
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
