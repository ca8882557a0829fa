/*
 * Sets up and drives a session desk window. The parameterless constructor fills the pickers,
 * builds the weekday check boxes and creates a two-second history timer and a one-second clock
 * timer. When the window opens, it runs one reload through PerformAsync and then starts both
 * timers. Closing the window sets _closed, stops both timers, cancels pending backup and export
 * work and stops quote set tracking. The controller constructor runs the parameterless one first,
 * then binds the workspace view model and enables workstation backup only when a storage root is
 * configured.
 */
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using TALRIVO.Application;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace TALRIVO.Desktop;

public partial class SessionDeskWindow : Window
{
    private readonly SessionDeskController _controller;
    private readonly DispatcherTimer _timer;
    private readonly DispatcherTimer _clockTimer;
    /// <summary>
    /// _closed is set only by the Closed handler, and async paths check it after each await so they
    /// do not restart timers or reload a closed window; _ready becomes true only at the end of the
    /// parameterless constructor.
    /// </summary>
    private bool _ready, _busy, _refreshing, _closed;
    private readonly CheckBox[] _weekdays;
    private SessionDeskArchiveInspection? _backup;
    private long _backupRevision;
    private CancellationTokenSource? _backupWork;
    private string? _presetPositionsId, _presetPositionsFingerprint;
    private bool _applyingPresetPositions;
    private string? _quoteSetFingerprint, _quoteSetAdoptionFingerprint;
    private bool _reviewingQuoteSet, _changingQuoteSet;
    private string? _scheduledPositionsId, _scheduledPositionsFingerprint;

    public void ShowPresets() => DeskTabs.SelectedItem = PresetsTab;
    /// <summary>
    /// Reloads before selecting, so the list holds the current presets; if no preset has this id,
    /// FirstOrDefault yields null and the selection is cleared.
    /// </summary>
    public async System.Threading.Tasks.Task ShowPresetAsync(string id)
    {
        ShowPresets();
        await ReloadAsync();
        PresetsList.SelectedItem = PresetsList.Items.OfType<WorkspacePreset>().FirstOrDefault(
            preset => preset.Id == id);
    }

    private SessionPlanDocument _plan = new();
    private SessionTaskDefinition _editing = new();
    private IReadOnlyList<DeskEvent> _events = Array.Empty<DeskEvent>();
    private readonly CancellationTokenSource _exportLifetime = new();
    private SessionPlanDocument _overviewPlan = new();

    public SessionDeskWindow()
    {
        InitializeComponent();
        QuoteSetSourceInput.DisplayMemberBinding = new Avalonia.Data.Binding(nameof(PresetChoice.Label));
        ReloadQuoteSetSources(Array.Empty<WorkspacePreset>());
        QuoteSetRegionInput.ItemsSource = new[] { "FR", "US" };
        QuoteSetRegionInput.SelectedIndex = 0;
        // The labels run Sunday to Saturday, so index 0 is Sunday, the same order as the .NET
        // DayOfWeek values.
        _weekdays = new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" }.Select(label => new CheckBox
        {
            Content = label,
            Margin = new Thickness(0,0,12,0)
        }).ToArray();
        // Ticking or clearing any weekday calls PreviewChanged.
        foreach (var day in _weekdays) { WeekdayInputs.Children.Add(day); day.IsCheckedChanged += PreviewChanged; }
        ActionInput.ItemsSource = new[] { new ActionOption(SessionTaskAction.ShowNotification,"Show notification"), new ActionOption(SessionTaskAction.SubscribeInstrument,"Subscribe instrument"), new ActionOption(SessionTaskAction.UnsubscribeInstrument,"Unsubscribe instrument"), new ActionOption(SessionTaskAction.RefreshDailyHistory,"Refresh daily history"), new ActionOption(SessionTaskAction.ApplyWorkspacePreset,"Apply workspace preset"), new ActionOption(SessionTaskAction.ClosePosition,"Close selected bracket (paper)"), new ActionOption(SessionTaskAction.BackUpWorkstation,"Back up workstation"), new ActionOption(SessionTaskAction.ApplyWindowPositions,"Apply reviewed window positions") };
        CloseTargetInput.DisplayMemberBinding = new Avalonia.Data.Binding(nameof(CloseTargetOption.Label));
        TriggerInput.ItemsSource = new[] { new TriggerOption(SessionTaskTrigger.AtLocalTime,"At a local time"), new TriggerOption(SessionTaskTrigger.MarketOpen,"Market open"), new TriggerOption(SessionTaskTrigger.MarketClose,"Market close") };
        ActionInput.DisplayMemberBinding = new Avalonia.Data.Binding(nameof(ActionOption.Label));
        TriggerInput.DisplayMemberBinding = new Avalonia.Data.Binding(nameof(TriggerOption.Label));
        // Both pickers start on their first option: Show notification and At a local time.
        ActionInput.SelectedIndex = TriggerInput.SelectedIndex = 0;
        InstrumentInput.DisplayMemberBinding = new Avalonia.Data.Binding(nameof(SessionDeskController.InstrumentOption.DisplaySymbol));
        PresetsList.DisplayMemberBinding = PresetTaskInput.DisplayMemberBinding = new Avalonia.Data.Binding(nameof(WorkspacePreset.Name));
        TaskList.DisplayMemberBinding = new Avalonia.Data.Binding(nameof(SessionTaskDefinition.Label));
        // Index 0 is the catch-all "All events", so index i greater than 0 maps to the enum name
        // at i - 1; for example, index 1 is the first DeskEventCategory name.
        CategoryInput.ItemsSource = new[] { "All events" }.Concat(Enum.GetNames<DeskEventCategory>()).ToArray();
        CategoryInput.SelectedIndex = 0;
        _timer = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Background, async (_,_) => await RefreshHistoryAsync());
        _clockTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, (_,_) => RefreshDeskClock());
        // The reload is awaited first, and the timers start only if the window was not closed
        // while it ran.
        Opened += async (_,_) => { RefreshDeskClock(); await PerformAsync(ReloadAsync); if(!_closed){_timer.Start();_clockTimer.Start();} };
        // Cancels _exportLifetime but does not dispose it; _backupWork is cancelled only if backup
        // work exists.
        Closed += (_,_) => { _closed = true; _timer.Stop(); _clockTimer.Stop(); _backupWork?.Cancel(); _exportLifetime.Cancel(); StopQuoteSetTracking(); };
        _ready = true;
        Edit(new SessionTaskDefinition());
    }

    /// <summary>
    /// this() runs first, so every control and timer already exists when the controller is
    /// attached.
    /// </summary>
    public SessionDeskWindow(SessionDeskController controller) : this()
    {
        _controller = controller;
        DataContext = controller.WorkspaceViewModel;
        // A blank or whitespace-only root leaves the backup button disabled.
        WorkstationBackupButton.IsEnabled = !string.IsNullOrWhiteSpace(controller.WorkstationRoot);
        UpdatePresetPositionsButtons();
        StartQuoteSetTracking();
    }

    private async void OpenWorkstationBackup(object? sender,Avalonia.Interactivity.RoutedEventArgs e) =>
        await PerformAsync(async () =>
        {
            // A window built without a controller reaches this throw, and the exception goes to
            // PerformAsync.
            var root = _controller?.WorkstationRoot
                       ?? throw new InvalidOperationException("Workstation storage is not configured.");
            // The dialog is modal and owned by this window; the reload after it runs only if the
            // desk is still open.
            await new WorkstationBackupWindow(root, _controller, null, null, null).ShowDialog(this);
            if (!_closed) await ReloadAsync();
        });

    private async void Reload(object? sender,Avalonia.Interactivity.RoutedEventArgs e) => await PerformAsync(ReloadAsync);
}
