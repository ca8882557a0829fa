/*
 * Hosts a companion window over the main workspace view model that shows market events, diagnostic
 * logs and system telemetry in tabs. The workspace constructor wraps the workspace in an
 * EventsViewModel as data context, loads the stored settings and subscribes to workspace and
 * collection changes; closing the window reverses those subscriptions and disposes the view model.
 * New log or market rows ask SmartTabNavigation whether to switch tabs. A one-second timer lets it
 * switch on its own and refreshes the telemetry text.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Application.Services;
using DorneRa.Desktop.ViewModels;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

public partial class EventsWindow : Window
{
    private EventsViewModel? _events;
    private readonly SmartTabNavigation _navigation = new();
    private readonly OperatorTelemetryViewModel _telemetry = new();
    private readonly Avalonia.Threading.DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };
    private EventsWindowSettings _settings = new();
    private Action? _openAudio;
    private Action? _openTrading;
    /// <summary>
    /// True only while SelectAutomatic runs, so TabChanged can tell code-driven tab changes from
    /// operator clicks.
    /// </summary>
    private bool _automaticSelection;
    public EventsWindow()
    {
        InitializeComponent();
        _timer.Tick += RefreshTelemetry;
// The timer stops first so no tick touches a disposed view model; the null guard covers the
// parameterless constructor, which never creates _events.
Closed += (_, _) => { _timer.Stop(); if (_events is null) return;
            _events.Workspace.Diagnostics.CollectionChanged -= LogsArrived;
            _events.Workspace.MarketAnalyses.CollectionChanged -= MarketsArrived;
            _events.Workspace.PropertyChanged -= WorkspaceSettingsChanged;
            _events.Dispose();
        };
    }
    /// <summary>
    /// Either callback may be null: the trading button is disabled then, while the audio button
    /// stays enabled and its handler simply does nothing.
    /// </summary>
    public EventsWindow(MainWindowViewModel workspace, Action? openAudio, Action? openTrading) : this()
    {
        // _events must be assigned before LoadPreferences, which dereferences it with the
        // null-forgiving operator.
        DataContext = _events = new EventsViewModel(workspace);
        _openAudio = openAudio; _openTrading = openTrading;
        OpenEventsTradingButton.IsEnabled = openTrading is not null;
        LoadPreferences();
        workspace.PropertyChanged += WorkspaceSettingsChanged;
        workspace.Diagnostics.CollectionChanged += LogsArrived;
        workspace.MarketAnalyses.CollectionChanged += MarketsArrived;
        // Passing this as sender lets the visibility check in RefreshTelemetry pass, so telemetry
        // is filled before the window is first shown.
        RefreshTelemetry(this, EventArgs.Empty);
        _timer.Start();
    }

    private void LoadPreferences()
    {
        // Keeps a reference to the workspace's current settings object rather than copying its
        // values.
        _settings = _events!.Workspace.EventsSettings;
        EventsLegendInput.IsChecked = _settings.LegendVisible;
        EventsNewsInput.IsChecked = _settings.NewsVisible;
        EventsSmartTabInput.IsChecked = _settings.SmartTab;
        EventsAutoScrollInput.IsChecked = _settings.AutoScrollEvents;
        EventsLogsAutoScrollInput.IsChecked = _settings.AutoScrollLogs;
        EventsScrollbarInput.IsChecked = _settings.EventsScrollbar;
        EventsLogsScrollbarInput.IsChecked = _settings.LogsScrollbar;
        // Restores the saved tab through SelectAutomatic so it is not reported as an operator
        // choice.
        ApplySettings(); SelectAutomatic(_settings.ActiveTab);
    }
    private void WorkspaceSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    { if (e.PropertyName == nameof(MainWindowViewModel.EventsSettings)) { _navigation.OperatorSelected(); LoadPreferences(); } }
    /// <summary>
    /// Any selection other than the logs or system tab counts as "Events".
    /// </summary>
    private string CurrentTab => EventsTabs.SelectedItem == EventsLogsTab ? "Logs" : EventsTabs.SelectedItem == EventsSystemTab ? "System" : "Events";
    private void SelectAutomatic(string tab)
    { _automaticSelection = true; try { EventsTabs.SelectedItem = tab == "Logs" ? EventsLogsTab : tab == "System" ? EventsSystemTab : MarketEventsTab; } finally { _automaticSelection = false; } }
    /// <summary>
    /// SelectionChanged bubbles up from nested selectors such as the lists, so only changes raised
    /// by the tab control itself count.
    /// </summary>
    private void TabChanged(object? sender, SelectionChangedEventArgs e) { if (!_automaticSelection && e.Source == EventsTabs) _navigation.OperatorSelected(); }
    /// <summary>
    /// A hidden window ignores notifications; a non-null result from the navigation is the tab to
    /// switch to.
    /// </summary>
    private void Notify(string target) { if (!IsVisible) return; var preferred = _navigation.Notify(CurrentTab, target, DateTimeOffset.UtcNow, _settings.SmartTab); if (preferred is not null) SelectAutomatic(preferred); }
    private void LogsArrived(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.NewItems is null || _events is null) return;
        // With news hidden, a batch made only of News entries neither notifies nor scrolls.
        if (!e.NewItems.OfType<DiagnosticEntryViewModel>().Any(row => _settings.NewsVisible || row.Entry.Kind != BrokerDiagnosticKind.News)) return;
        Notify("Logs"); if (_settings.AutoScrollLogs && _events.Logs.Rows.Count > 0) EventsLogsList.ScrollIntoView(_events.Logs.Rows[0]);
    }
    private void MarketsArrived(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    { if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add || _events is null) return; Notify("Events"); if (_settings.AutoScrollEvents && _events.Events.Count > 0) MarketEventsList.ScrollIntoView(_events.Events[0]); }
    private void RefreshTelemetry(object? sender, EventArgs e)
    {
        if (_events is null) return;
        // Ticks even while hidden, so time-based tab switches still advance.
        var automatic = _navigation.Tick(CurrentTab, DateTimeOffset.UtcNow);
        if (automatic is not null) SelectAutomatic(automatic);
        if (!IsVisible && !ReferenceEquals(sender, this)) return;
        _telemetry.Refresh(_events.Workspace, null);
        // Each tick rebinds the text with the freshly refreshed value, replacing the previous
        // binding.
        EventsCpuText.Bind(TextBlock.TextProperty, Loc.DisplayBinding(_telemetry.Cpu, "Shell_,Core_"));
        EventsMemoryText.Bind(TextBlock.TextProperty, Loc.DisplayBinding(_telemetry.Memory, "Shell_,Core_"));
        EventsOperationsText.Bind(TextBlock.TextProperty, Loc.DisplayBinding(_telemetry.Operations, "Shell_,Core_"));
        EventsCaptureText.Bind(TextBlock.TextProperty, Loc.DisplayBinding(_telemetry.Capture, "Shell_,Core_"));
    }
    private void ApplySettings()
    {
        EventsLegend.IsVisible = _settings.LegendVisible;
        // Hidden removes the scrollbar, while Auto shows it only when content overflows.
        MarketEventsList.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty,
            _settings.EventsScrollbar ? Avalonia.Controls.Primitives.ScrollBarVisibility.Auto : Avalonia.Controls.Primitives.ScrollBarVisibility.Hidden);
        EventsLogsList.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty,
            _settings.LogsScrollbar ? Avalonia.Controls.Primitives.ScrollBarVisibility.Auto : Avalonia.Controls.Primitives.ScrollBarVisibility.Hidden);
        // Control visibility is applied even without a view model; the filter is rerun so a
        // changed news setting affects the current search.
        if (_events is null) return;
        _events.NewsVisible = _settings.NewsVisible;
        _events.Filter(EventsSearchInput.Text);
    }
    private void SavePreferences(object? sender, RoutedEventArgs e) => SaveEventSettingsAsync();
    private void SearchChanged(object? sender, RoutedEventArgs e) => _events?.Filter(EventsSearchInput.Text);
    private void ClearEvents(object? sender, RoutedEventArgs e) => _events?.ClearEvents();
    private void RestoreEvents(object? sender, RoutedEventArgs e) => _events?.RestoreEvents();
    private void AcknowledgeErrors(object? sender, RoutedEventArgs e) => _events?.AcknowledgeErrors();
    private void ClearLogs(object? sender, RoutedEventArgs e) => _events?.Logs.ClearView();
    private void RestoreLogs(object? sender, RoutedEventArgs e) => _events?.Logs.RestoreRecent();
    private void OpenAudio(object? sender, RoutedEventArgs e) => _openAudio?.Invoke();
    private void OpenTrading(object? sender, RoutedEventArgs e) => _openTrading?.Invoke();
    /// <summary>
    /// Hide keeps subscriptions and the timer alive for reuse, while Close triggers the cleanup in
    /// the Closed handler.
    /// </summary>
    private void HideEvents(object? sender, RoutedEventArgs e) => Hide();
    private void CloseEvents(object? sender, RoutedEventArgs e) => Close();
}
