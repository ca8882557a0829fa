/*
 * Lets a user edit a workstation's scheduled session tasks and presets, and shows its event
 * history. The parameterless constructor wires the controls: weekday check boxes, action and
 * trigger choices, category filter, and two background timers. When the window opens, it refreshes
 * the clock, reloads through PerformAsync, and only then starts the timers. ReloadAsync reads the
 * plan and presets from the controller's store and rebuilds every list, keeping each earlier
 * selection by matching id or key, and finishes by refreshing history. Closing the window sets
 * _closed, stops both timers and cancels the backup and export tokens, so later awaits stop early.
 */
namespace DorneRa.Desktop;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TALRIVO.Domain;
using TALRIVO.Persistence;

/// <summary>
/// Edits one workstation's scheduled session tasks and shows their run history.
/// </summary>
public partial class SessionDeskWindow : Window
{
    /// <summary>
    /// Null when the window is built with the parameterless constructor; ReloadAsync then returns
    /// at once and opening a workstation backup throws.
    /// </summary>
    private readonly SessionDeskController? _controller;
    /// <summary>
    /// Calls RefreshHistoryAsync every two seconds, while _clockTimer calls RefreshDeskClock every
    /// second; neither starts until the first reload after opening has finished.
    /// </summary>
    private readonly DispatcherTimer _timer;
    private readonly DispatcherTimer _clockTimer;
    private SessionPlanDocument _plan = new();
    private SessionTaskDefinition _editing = new();
    private IReadOnlyList<DeskEvent> _events = [];
    /// <summary>
    /// Set to true only after the constructor has wired every control, just before the first Edit
    /// call.
    /// </summary>
    private bool _ready;
    private bool _busy;
    private bool _refreshing;
    /// <summary>
    /// Set by the Closed handler and checked after awaits, so reloads and timer starts stop once
    /// the window has closed.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// Holds seven boxes in label order, so index 0 is Sunday and index 6 is Saturday.
    /// </summary>
    private readonly CheckBox[] _weekdays;
    private SessionDeskArchiveInspection? _backup;
    private long _backupRevision;
    private CancellationTokenSource? _backupWork;
    /// <summary>
    /// Lives as long as the window and is cancelled only by the Closed handler.
    /// </summary>
    private readonly CancellationTokenSource _exportLifetime = new();
    private SessionPlanDocument _overviewPlan = new();
    private string? _presetPositionsId;
    private string? _presetPositionsFingerprint;
    private bool _applyingPresetPositions;
    private string? _scheduledPositionsId;
    private string? _scheduledPositionsFingerprint;

    public SessionDeskWindow()
    {
        InitializeComponent();
        CategoryInput.ItemTemplate = DorneRa.Desktop.Localization.Loc.ChoiceTemplate(ReplayLocalization.Choice);
        RunsList.ItemTemplate = DorneRa.Desktop.Localization.Loc.ChoiceTemplate(ReplayLocalization.Choice);
        EventsList.ItemTemplate = DorneRa.Desktop.Localization.Loc.ChoiceTemplate(ReplayLocalization.Choice);
        // Each label is a localized text whose displayed content comes from a binding with the
        // "Replay_" prefix, and each box gets a right margin of 12 so the row stays spaced.
        _weekdays = new[]
        {
            DorneRa.Desktop.Localization.Loc.Text("Replay_Sun_48c98ca"),
            DorneRa.Desktop.Localization.Loc.Text("Replay_Mon_24b2a09"),
            DorneRa.Desktop.Localization.Loc.Text("Replay_Tue_529541b"),
            DorneRa.Desktop.Localization.Loc.Text("Replay_Wed_23408b1"),
            DorneRa.Desktop.Localization.Loc.Text("Replay_Thu_3593ccd"),
            DorneRa.Desktop.Localization.Loc.Text("Replay_Fri_bbd6e32"),
            DorneRa.Desktop.Localization.Loc.Text("Replay_Sat_6b782d4"),
        }.Select(label => new CheckBox
        {
            [!ContentControl.ContentProperty] = DorneRa.Desktop.Localization.Loc.DisplayBinding(label, "Replay_"),
            Margin = new Thickness(0, 0, 12, 0),
        }).ToArray();
        foreach (CheckBox box in _weekdays)
        {
            WeekdayInputs.Children.Add(box);
            // Checking or clearing any weekday refreshes the preview right away.
            box.IsCheckedChanged += PreviewChanged;
        }
        ActionInput.ItemsSource = new ActionOption[]
        {
            new(SessionTaskAction.Notification, DorneRa.Desktop.Localization.Loc.Text("Replay_Show_notification_999ad4a")),
            new(SessionTaskAction.Subscribe, DorneRa.Desktop.Localization.Loc.Text("Replay_Subscribe_instrument_23bd4e4")),
            new(SessionTaskAction.Unsubscribe, DorneRa.Desktop.Localization.Loc.Text("Replay_Unsubscribe_instrument_5872b60")),
            new(SessionTaskAction.RefreshDaily, DorneRa.Desktop.Localization.Loc.Text("Replay_Refresh_daily_history_19d1ec5")),
            new(SessionTaskAction.ApplyPreset, DorneRa.Desktop.Localization.Loc.Text("Replay_Apply_workspace_preset_fdb2c05")),
            new(SessionTaskAction.CloseBracket, DorneRa.Desktop.Localization.Loc.Text("Replay_Close_selected_bracket_paper_6253fba")),
            new(SessionTaskAction.BackupWorkstation, DorneRa.Desktop.Localization.Loc.Text("Replay_Back_up_workstation_a30b686")),
            new(SessionTaskAction.ApplyWindowPositions, DorneRa.Desktop.Localization.Loc.Text("Replay_Apply_reviewed_window_positions_4110b76")),
        };
        CloseTargetInput.DisplayMemberBinding = ReplayLocalization.Member("Label");
        TriggerInput.ItemsSource = new TriggerOption[]
        {
            new(SessionTaskTrigger.LocalTime, DorneRa.Desktop.Localization.Loc.Text("Replay_At_a_local_time_ea9e922")),
            new(SessionTaskTrigger.MarketOpen, DorneRa.Desktop.Localization.Loc.Text("Replay_Market_open_dbb831f")),
            new(SessionTaskTrigger.MarketClose, DorneRa.Desktop.Localization.Loc.Text("Replay_Market_close_4487ecc")),
        };
        ActionInput.DisplayMemberBinding = ReplayLocalization.Member("Label");
        TriggerInput.DisplayMemberBinding = ReplayLocalization.Member("Label");
        // The chained assignment selects the first entry of both lists, so a new task starts as a
        // Notification action at a local time.
        ActionInput.SelectedIndex = TriggerInput.SelectedIndex = 0;
        InstrumentInput.DisplayMemberBinding = new Binding("DisplaySymbol");
        PresetsList.DisplayMemberBinding = PresetTaskInput.DisplayMemberBinding = new Binding("Name");
        TaskList.DisplayMemberBinding = ReplayLocalization.Member("Label");
        // Index 0 is a localized "all events" entry, and the entries after it are the
        // DeskEventCategory names in enum order.
        CategoryInput.ItemsSource = new[] { DorneRa.Desktop.Localization.Loc.Text("Replay_All_events_3e83afa") }
            .Concat(Enum.GetNames<DeskEventCategory>()).ToArray();
        CategoryInput.SelectedIndex = 0;
        // The async lambda is fire-and-forget from the timer's point of view, so a slow
        // RefreshHistoryAsync can overlap the next two-second tick.
        _timer = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Background, async (_, _) => await RefreshHistoryAsync());
        _clockTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, (_, _) => RefreshDeskClock());
        // The clock is refreshed before the first await, so it shows at once even while the reload
        // is still running.
        Opened += async (_, _) =>
        {
            RefreshDeskClock();
            await PerformAsync(ReloadAsync);
            // The window can close during the reload, and starting the timers after that would
            // leave them ticking on a closed window.
            if (!_closed)
            {
                _timer.Start();
                _clockTimer.Start();
            }
        };
        Closed += (_, _) =>
        {
            // The flag is set first, so any reload still pending sees it before the timers stop
            // and the tokens are cancelled.
            _closed = true;
            _timer.Stop();
            _clockTimer.Stop();
            _backupWork?.Cancel();
            _exportLifetime.Cancel();
        };
        _ready = true;
        Edit(new SessionTaskDefinition());
    }

    public SessionDeskWindow(SessionDeskController controller) : this()
    {
        _controller = controller;
        DataContext = controller.WorkspaceViewModel;
        // A blank or whitespace root disables the backup button, while a null root also makes
        // OpenWorkstationBackup throw.
        WorkstationBackupButton.IsEnabled = !string.IsNullOrWhiteSpace(controller.WorkstationRoot);
        UpdatePresetPositionsButtons();
    }

    private async void OpenWorkstationBackup(object? sender, RoutedEventArgs e) => await PerformAsync(async () =>
    {
        // Throws when there is no controller or the root is null; PerformAsync receives the
        // exception.
        string? root = _controller?.WorkstationRoot ?? throw new InvalidOperationException(DorneRa.Desktop.Localization.Loc.Text("Replay_Workstation_storage_is_not_configured_7ea035a"));
        await new WorkstationBackupWindow(root, _controller).ShowDialog(this);
        // When the dialog returns, the window reloads to pick up whatever the backup window
        // changed, unless the window has closed meanwhile.
        if (!_closed) await ReloadAsync();
    });

    /// <summary>Selects the presets tab.</summary>
    public void ShowPresets()
    {
        DeskTabs.SelectedItem = PresetsTab;
    }

    /// <summary>Shows the presets tab, refreshes it and selects one preset.</summary>
    public async Task ShowPresetAsync(string id)
    {
        ShowPresets();
        await ReloadAsync();
        // If no reloaded preset has this id, the selection becomes null.
        PresetsList.SelectedItem = PresetsList.Items.OfType<WorkspacePreset>().FirstOrDefault(preset => preset.Id == id);
    }

    private async void Reload(object? sender, RoutedEventArgs e) => await PerformAsync(ReloadAsync);

    private async Task ReloadAsync()
    {
        // Returns quietly without a controller, so a designer-built window shows only empty lists.
        if (_controller is null || _closed) return;
        // The edited task's id is captured before the plan is replaced. If a task with id "a" is
        // being edited, the TaskChoice whose Definition.Id is "a" is selected again; if that task
        // was removed, the selection becomes null.
        string? selectedId = _editing.Id;
        _plan = await _controller.Store.LoadPlanAsync(_controller.Cancellation);
        IReadOnlyList<WorkspacePreset> presets = await _controller.Store.ReadPresetsAsync(_controller.Cancellation);
        // Current selections are read before the item sources change, then restored by id or
        // stable key rather than by object reference.
        string? presetId = (PresetsList.SelectedItem as WorkspacePreset)?.Id;
        string? taskPresetId = (PresetTaskInput.SelectedItem as WorkspacePreset)?.Id;
        string? instrumentKey = (InstrumentInput.SelectedItem as ResolvedInstrument)?.StableKey;
        PresetsList.ItemsSource = presets;
        PresetTaskInput.ItemsSource = presets;
        PresetsList.SelectedItem = presets.FirstOrDefault(preset => preset.Id == presetId);
        PresetTaskInput.SelectedItem = presets.FirstOrDefault(preset => preset.Id == taskPresetId);
        // Instruments are listed by DisplaySymbol in ascending order.
        ResolvedInstrument[] instruments = _controller.Instruments.Select(state => state.Instrument).OrderBy(instrument => instrument.DisplaySymbol).ToArray();
        InstrumentInput.ItemsSource = instruments;
        InstrumentInput.SelectedItem = instruments.FirstOrDefault(instrument => instrument.StableKey == instrumentKey);
        // The current selection takes priority; the edited task's saved close target is used only
        // when nothing is selected.
        string? closeId = (CloseTargetInput.SelectedItem as CloseChoice)?.Parent.Id ?? _editing.CloseTarget?.ParentIntentId;
        // Only parents in the Reconciled state can be chosen as close targets. If no close command
        // store exists, the list is empty.
        CloseChoice[] closeTargets = _controller.CloseCommands is null
            ? []
            : (await _controller.CloseCommands.Store.ListAsync(_controller.Cancellation))
                .Where(parent => parent.State == OrderIntentState.Reconciled)
                .Select(parent => new CloseChoice(parent)).ToArray();
        CloseTargetInput.ItemsSource = closeTargets;
        CloseTargetInput.SelectedItem = closeTargets.FirstOrDefault(choice => choice.Parent.Id == closeId);
        // The order of the plan's tasks is kept in the list.
        TaskChoice[] tasks = _plan.Tasks.Select(rule => new TaskChoice(rule)).ToArray();
        TaskList.ItemsSource = tasks;
        TaskList.SelectedItem = tasks.FirstOrDefault(item => item.Definition.Id == selectedId);
        // History is refreshed last, after every list has its new source.
        await RefreshHistoryAsync();
    }

    private void ClearInstrument(object? sender, RoutedEventArgs e)
    {
        // The key is cleared to an empty string rather than null, and the combo selection is
        // cleared so the two stay consistent before the preview is redrawn.
        _editing = _editing with { InstrumentKey = "" };
        InstrumentInput.SelectedItem = null;
        Preview();
    }

    private void NewTask(object? sender, RoutedEventArgs e)
    {
        // The list selection is cleared before a blank definition is opened in the editor.
        TaskList.SelectedItem = null;
        Edit(new SessionTaskDefinition());
    }
}
