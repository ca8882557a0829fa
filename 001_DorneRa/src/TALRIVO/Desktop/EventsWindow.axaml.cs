/*
 * Hosts an Avalonia window with market events, logs and a system tab for a shared workspace view
 * model, with optional automatic tab switching and per-operator display settings. The constructor
 * with arguments subscribes to workspace collection and property notifications, and the handlers
 * ask SmartTabNavigation whether to switch tabs. A one-second timer also advances that navigation
 * and refreshes the telemetry text. Settings flow from the workspace into the checkboxes through
 * LoadPreferences and back out through SavePreferences, and ApplySettings pushes them onto the
 * controls. On close the subscriptions are removed and the events view model is disposed.
 */
using TALRIVO.Application.Services;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using System.Collections.Specialized;

namespace TALRIVO.Desktop;

public partial class EventsWindow : Window
{
    private EventsViewModel? _events;
    private readonly SmartTabNavigation _navigation = new();
    private readonly OperatorTelemetryViewModel _telemetry = new();
    /// <summary>
    /// Each tick drives both the navigation clock and the telemetry refresh in RefreshTelemetry.
    /// </summary>
    private readonly Avalonia.Threading.DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };
    private System.Action? _openAudio, _openTrading;
    /// <summary>
    /// True only while SelectAutomatic changes the tab, so TabChanged can tell programmatic
    /// switches from operator clicks.
    /// </summary>
    private bool _automaticSelection;
    private EventsWindowSettings _settings = new();

    public EventsWindow()
    {
        InitializeComponent();
        _timer.Tick += RefreshTelemetry;
        // Removes the three handlers the second constructor adds; without this, the workspace
        // events would keep referencing and calling into a closed window.
        Closed += (_, _) =>
        {
            _timer.Stop();
            if (_events is not null)
            {
                _events.Workspace.Diagnostics.CollectionChanged -= LogsArrived;
                _events.Workspace.MarketAnalyses.CollectionChanged -= MarketsArrived;
                _events.Workspace.PropertyChanged -= WorkspaceSettingsChanged;
                _events.Dispose();
            }
        };
    }

    /// <summary>
    /// Chains to the parameterless constructor so the timer handler and Closed cleanup exist before
    /// any subscription is made here.
    /// </summary>
    public EventsWindow(MainWindowViewModel workspace, System.Action openAudio, System.Action openTrading) : this()
    {
        DataContext = _events = new(workspace);
        _openAudio = openAudio;
        _openTrading = openTrading;
        OpenEventsTradingButton.IsEnabled = openTrading is not null;
        LoadPreferences();
        workspace.PropertyChanged += WorkspaceSettingsChanged;
        workspace.Diagnostics.CollectionChanged += LogsArrived;
        workspace.MarketAnalyses.CollectionChanged += MarketsArrived;
        // Passing this as sender gets past the visibility check in RefreshTelemetry, so the
        // telemetry text is filled before the window is first shown.
        RefreshTelemetry(this, EventArgs.Empty);
        _timer.Start();
    }

    private void LoadPreferences()
    {
        // Requires _events to be set; both callers run only after the constructor assigns it.
        _settings = _events!.Workspace.EventsSettings;
        EventsLegendInput.IsChecked = _settings.LegendVisible;
        EventsNewsInput.IsChecked = _settings.NewsVisible;
        EventsSmartTabInput.IsChecked = _settings.SmartTab;
        EventsAutoScrollInput.IsChecked = _settings.AutoScrollEvents;
        EventsLogsAutoScrollInput.IsChecked = _settings.AutoScrollLogs;
        EventsScrollbarInput.IsChecked = _settings.EventsScrollbar;
        EventsLogsScrollbarInput.IsChecked = _settings.LogsScrollbar;
        ApplySettings();
        // Goes through SelectAutomatic so restoring the saved tab is not recorded as operator
        // activity.
        SelectAutomatic(_settings.ActiveTab);
    }

    private void WorkspaceSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(MainWindowViewModel.EventsSettings))
            return;
        _navigation.OperatorSelected();
        LoadPreferences();
    }

    /// <summary>
    /// Any other selection, including none, reads as "Events".
    /// </summary>
    private string CurrentTab =>
        EventsTabs.SelectedItem == EventsLogsTab ? "Logs" :
        EventsTabs.SelectedItem == EventsSystemTab ? "System" : "Events";

    private void SelectAutomatic(string tab)
    {
        _automaticSelection = true;
        try
        {
            // An unrecognised name falls back to the market events tab, and the finally clears the
            // flag even if the assignment throws.
            EventsTabs.SelectedItem = tab == "Logs" ? EventsLogsTab :
                tab == "System" ? EventsSystemTab : MarketEventsTab;
        }
        finally { _automaticSelection = false; }
    }

    /// <summary>
    /// SelectionChanged is a routed event, so lists inside the tabs raise it too; the source check
    /// keeps only the tab control's own changes.
    /// </summary>
    private void TabChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Automatic selection must not count as operator activity.
        if (!_automaticSelection && e.Source == EventsTabs)
            _navigation.OperatorSelected();
    }

    private void Notify(string target)
    {
        // While the window is hidden, new items never move the tab.
        if (!IsVisible)
            return;

        // A null result means the navigation chose to stay on the current tab.
        var next = _navigation.Notify(CurrentTab, target, System.DateTimeOffset.UtcNow, _settings.SmartTab);
        if (next is not null) SelectAutomatic(next);
    }

    private void LogsArrived(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action != NotifyCollectionChangedAction.Add || e.NewItems is null || _events is null)
            return;
        // A batch holding only News entries is ignored while news is hidden; one entry of any
        // other kind is enough to notify.
        if (!e.NewItems.OfType<DiagnosticEntryViewModel>()
                .Any(row => _settings.NewsVisible || row.Entry.Kind != BrokerDiagnosticKind.News))
            return;
        Notify("Logs");
        // Scrolls to the first row of the logs view.
        if (_settings.AutoScrollLogs && _events.Logs.Rows.Count > 0)
            EventsLogsList.ScrollIntoView(_events.Logs.Rows[0]);
    }

    private void MarketsArrived(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Unlike logs, any Add counts here, whatever the new items are.
        if (e.Action != NotifyCollectionChangedAction.Add || _events is null)
            return;
        Notify("Events");
        if (_settings.AutoScrollEvents && _events.Events.Count > 0)
            MarketEventsList.ScrollIntoView(_events.Events[0]);
    }

    private void RefreshTelemetry(object? sender, System.EventArgs e)
    {
        if (_events is null) return;
        // Navigation keeps ticking while hidden; only the telemetry update below is skipped then.
        var next = _navigation.Tick(CurrentTab, System.DateTimeOffset.UtcNow);
        if (next is not null) SelectAutomatic(next);
        if (!IsVisible && !ReferenceEquals(sender, this)) return;
        _telemetry.Refresh(_events.Workspace);
        EventsCpuText.Text = _telemetry.Cpu;
        EventsMemoryText.Text = _telemetry.Memory;
        EventsOperationsText.Text = _telemetry.Operations;
        EventsCaptureText.Text = _telemetry.Capture;
    }

    private void ApplySettings()
    {
        EventsLegend.IsVisible = _settings.LegendVisible;
        MarketEventsList.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty,
            _settings.EventsScrollbar ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden);
        EventsLogsList.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty,
            _settings.LogsScrollbar ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden);
        // The control settings above apply even without a view model, but news visibility and
        // filtering need one.
        if (_events is null)
            return;
        _events.NewsVisible = _settings.NewsVisible;
        // Re-runs the current search so a change in news visibility shows at once.
        _events.Filter(EventsSearchInput.Text);
    }

    private async void SavePreferences(object? sender, RoutedEventArgs e)
    {
        if (_events is null)
            return;
        // ActiveTab records whichever tab is open at save time, and LoadPreferences reselects it
        // later.
        _settings = new() { ActiveTab = CurrentTab,
            LegendVisible = EventsLegendInput.IsChecked == true,
            NewsVisible = EventsNewsInput.IsChecked == true,
            SmartTab = EventsSmartTabInput.IsChecked == true,
            AutoScrollEvents = EventsAutoScrollInput.IsChecked == true,
            AutoScrollLogs = EventsLogsAutoScrollInput.IsChecked == true };
        _settings = _settings with
        {
            EventsScrollbar = EventsScrollbarInput.IsChecked == true,
            LogsScrollbar = EventsLogsScrollbarInput.IsChecked == true
        };
        // Applied before saving, so the display changes even if the save fails; the button is
        // disabled during the save and re-enabled in the finally, even when the save throws.
        ApplySettings();
        SaveEventsSettingsButton.IsEnabled = false;
        try { await _events.Workspace.SaveOperatorSettingsAsync(_settings); }
        finally { SaveEventsSettingsButton.IsEnabled = true; }
    }

    /// <summary>
    /// These handlers use null-conditional calls because the parameterless constructor leaves
    /// _events and the callbacks null.
    /// </summary>
    private void SearchChanged(object? sender, RoutedEventArgs e) => _events?.Filter(EventsSearchInput.Text);
    private void ClearEvents(object? sender, RoutedEventArgs e) => _events?.ClearEvents();
    private void RestoreEvents(object? sender, RoutedEventArgs e) => _events?.RestoreEvents();
    private void AcknowledgeErrors(object? sender, RoutedEventArgs e) => _events?.AcknowledgeErrors();
    private void ClearLogs(object? sender, RoutedEventArgs e) => _events?.Logs.ClearView();
    private void RestoreLogs(object? sender, RoutedEventArgs e) => _events?.Logs.RestoreRecent();
    private void OpenAudio(object? sender, RoutedEventArgs e) => _openAudio?.Invoke();
    private void OpenTrading(object? sender, RoutedEventArgs e) => _openTrading?.Invoke();
    private void HideEvents(object? sender, RoutedEventArgs e) => Hide();
    private void CloseEvents(object? sender, RoutedEventArgs e) => Close();
}
