/*
 * Shows a filterable diagnostic log and a once-per-second list of operator variables for a
 * workspace. The constructors chain so that filter choices and category checkboxes exist first,
 * the diagnostics collection is then wrapped in a DebugLogViewModel, and finally the workspace's
 * debug settings are loaded and its change events subscribed. Settings move from the workspace
 * into the checkboxes and then into the log view model, whose column definitions are copied onto
 * the header and each visible row. Saving reverses that path. Closing stops the timer, removes the
 * workspace and row handlers, and disposes the log view model.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop;

public partial class DebugWindow : Window
{
    /// <summary>
    /// Ticks only call RefreshVariables while the window is visible; the timer is started only by
    /// the workspace constructor.
    /// </summary>
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };
    private DebugLogViewModel? _logs;
    private MainWindowViewModel? _workspace;
    private DebugWindowSettings _settings = new();
    private readonly OperatorTelemetryViewModel _telemetry = new();
    /// <summary>
    /// Lets a burst of row changes share one posted refresh instead of one per change.
    /// </summary>
    private bool _rowsQueued;
    private bool _closed;
    public DebugWindow()
    {
        InitializeComponent();
        // The "All types" entry at index 0 fails Enum.TryParse in FilterChanged, so it becomes a
        // null filter meaning no severity restriction; "All categories" works the same way.
        SeverityInput.ItemsSource = new[] { "All types" }.Concat(Enum.GetNames<BrokerDiagnosticSeverity>()).ToArray();
        KindInput.ItemsSource = new[] { "All categories" }.Concat(Enum.GetNames<BrokerDiagnosticKind>()).ToArray();
        SeverityInput.SelectedIndex = KindInput.SelectedIndex = 0;
        // Each checkbox stores its BrokerDiagnosticKind in Tag, and both LoadPreferences and
        // SavePreferences cast Tag back to that type, so Tag must stay an enum value.
        foreach (var kind in Enum.GetValues<BrokerDiagnosticKind>())
            DebugCategoryChoices.Children.Add(new CheckBox
            {
                [!ContentControl.ContentProperty] = Loc.DisplayBinding(kind.ToString(), "Shell_,Core_"),
                Tag = kind, IsChecked = true, Margin = new Thickness(0,0,12,8)
            });
        // Stays disabled unless LoadPreferences runs, which happens only for a window built with a
        // workspace.
        SaveDebugSettingsButton.IsEnabled = false;
        _timer.Tick += (_, _) =>
        {
            if (IsVisible)
                RefreshVariables();
        };
        Closed += (_, _) =>
        {
            _closed = true;
            _timer.Stop();
            if (_workspace is not null)
            {
                _workspace.Diagnostics.CollectionChanged -= LogArrived;
                _workspace.PropertyChanged -= WorkspaceSettingsChanged;
            }
            if (_logs is not null) _logs.Rows.CollectionChanged -= RowsChanged;
            _logs?.Dispose();
        };
    }
    public DebugWindow(ObservableCollection<DiagnosticEntryViewModel> diagnostics) : this()
    {
        DataContext = _logs = new DebugLogViewModel(diagnostics);
        _logs.Rows.CollectionChanged += RowsChanged;
    }
    /// <summary>
    /// The chained constructor has already set _logs, so the ApplySettings call inside
    /// LoadPreferences can reach it.
    /// </summary>
    public DebugWindow(MainWindowViewModel workspace) : this(workspace.Diagnostics)
    {
        _workspace = workspace;
        LoadPreferences();
        workspace.PropertyChanged += WorkspaceSettingsChanged;
        workspace.Diagnostics.CollectionChanged += LogArrived;
        RefreshVariables();
        _timer.Start();
    }
    private void LoadPreferences()
    {
        // The null-forgiving operator relies on callers running only after _workspace has been
        // assigned.
        var workspace = _workspace!;
        _settings = workspace.DebugSettings;
        OnTopInput.IsChecked = _settings.Topmost;
        DebugAutoScrollInput.IsChecked = _settings.AutoScroll;
        DebugTypeInput.IsChecked = _settings.TypeVisible;
        DebugCategoryInput.IsChecked = _settings.CategoryVisible;
        DebugSourceInput.IsChecked = _settings.SourceVisible;
        DebugAlternateInput.IsChecked = _settings.AlternateColors;
        DebugRecordFileInput.IsChecked = _settings.RecordFile;
        DebugRecordSqliteInput.IsChecked = _settings.RecordSqlite;
        DebugRuntimeTraceInput.IsChecked = workspace.PerformanceRuntimeLoggingEnabled;
        foreach (var option in DebugCategoryChoices.Children.OfType<CheckBox>())
            option.IsChecked = !_settings.HiddenCategories.Contains((BrokerDiagnosticKind)option.Tag!);
        ApplySettings();
        SaveDebugSettingsButton.IsEnabled = true;
    }
    private void WorkspaceSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    { if (e.PropertyName == nameof(MainWindowViewModel.DebugSettings)) LoadPreferences(); }
    private void ApplySettings()
    {
        _logs?.ApplySettings(_settings);
        if (_logs is null) return;
        DebugColumnHeader.ColumnDefinitions = _logs.Columns;
        RefreshRows();
    }
    private void DebugRowAttached(object? sender, VisualTreeAttachmentEventArgs e)
    { if (sender is Grid grid) FormatRow(grid); }
    private void FormatRow(Grid row)
    {
        if (_logs is null) return;
        // Keep reused/virtualised rows in visual lock-step with the shared vertical headers.
        row.ColumnDefinitions = _logs.Columns;
        // With AlternateColors on, rows at indexes 1, 3, 5 get the dark background unless their
        // ListBoxItem is selected. An entry not found in Rows gets -1 and no background.
        var index = row.DataContext is DiagnosticEntryViewModel entry ? _logs.Rows.IndexOf(entry) : -1;
        row.Background = _settings.AlternateColors && index >= 0 && index % 2 == 1 &&
            row.GetVisualAncestors().OfType<ListBoxItem>().FirstOrDefault()?.IsSelected != true
            ? Brush.Parse("#17202B") : null;
    }
    private void RefreshRows()
    {
        // Guards refreshes posted by RowsChanged that run after the window has closed.
        if (_closed) return;
        foreach (var row in LogsList.GetVisualDescendants().OfType<Grid>().Where(row => row.Name == "DebugRowGrid"))
            FormatRow(row);
    }
    private void LogSelectionChanged(object? sender, SelectionChangedEventArgs e) => RefreshRows();
    private void RowsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // For example, fifty quick additions post only one refresh. Loaded priority lets layout
        // create the row containers before they are formatted.
        if (_rowsQueued || _closed) return;
        _rowsQueued = true;
        Avalonia.Threading.Dispatcher.UIThread.Post(() => { _rowsQueued = false; RefreshRows(); },
            Avalonia.Threading.DispatcherPriority.Loaded);
    }
    private void LogArrived(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    { if (IsVisible && _settings.AutoScroll && e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && _logs?.Rows.Count > 0) LogsList.ScrollIntoView(_logs.Rows[0]); }
    private void RefreshVariables()
    {
        if (_workspace is null) return;
        // The search text narrows the variables, and ItemsSource is reassigned after every
        // refresh.
        _telemetry.Refresh(_workspace, VariablesSearchInput.Text);
        VariablesList.ItemsSource = _telemetry.Variables;
    }
    private void VariablesSearchChanged(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => RefreshVariables();
    private async void SavePreferences(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_workspace is null) return;
        // Builds a new settings object from the checkboxes instead of editing the instance taken
        // from the workspace.
        _settings = new DebugWindowSettings
        {
            Topmost = OnTopInput.IsChecked == true,
            AutoScroll = DebugAutoScrollInput.IsChecked == true,
            TypeVisible = DebugTypeInput.IsChecked == true,
            CategoryVisible = DebugCategoryInput.IsChecked == true,
            SourceVisible = DebugSourceInput.IsChecked == true,
            AlternateColors = DebugAlternateInput.IsChecked == true,
            RecordFile = DebugRecordFileInput.IsChecked == true,
            RecordSqlite = DebugRecordSqliteInput.IsChecked == true,
            HiddenCategories = DebugCategoryChoices.Children.OfType<CheckBox>()
                .Where(option => option.IsChecked != true).Select(option => (BrokerDiagnosticKind)option.Tag!).ToList()
        };
        ApplySettings();
        // The button is disabled while the save is awaited so saves cannot overlap. The finally
        // block re-enables it even if the save throws.
        SaveDebugSettingsButton.IsEnabled = false;
        try { await _workspace.SaveOperatorSettingsAsync(debug: _settings,
            runtimeTrace: DebugRuntimeTraceInput.IsChecked == true);
            // Rebinds the status text to the workspace's status once the save has completed.
            DebugSettingsStatus.Bind(TextBlock.TextProperty, Loc.DisplayBinding(_workspace.OperatorSettingsStatus, "Shell_,Core_"));
        }
        finally { SaveDebugSettingsButton.IsEnabled = true; }
    }
    private void FilterChanged(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _logs?.Filter(SearchInput.Text,
            Enum.TryParse(SeverityInput.SelectedItem as string, out BrokerDiagnosticSeverity severity) ? severity : null,
            Enum.TryParse(KindInput.SelectedItem as string, out BrokerDiagnosticKind kind) ? kind : null);
    }
    /// <summary>
    /// If OnTopInput is null, the comparison is false and Topmost is cleared.
    /// </summary>
    private void OnTopChanged(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Topmost = OnTopInput?.IsChecked == true;
    private void ClearView(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => _logs?.ClearView();
    private void RestoreRecent(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => _logs?.RestoreRecent();
    private void CloseDebug(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();
}
