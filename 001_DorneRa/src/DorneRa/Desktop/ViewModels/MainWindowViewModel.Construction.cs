/*
 * Holds the main window's workspace state and builds it. Field initializers create the child view
 * models, the workflow helpers, the fixed option lists for selection controls and the single-slot
 * gates. The constructor stores the injected services and puts no-op audio services in place of
 * missing ones. It then subscribes to the children's PropertyChanged events and creates every
 * relay command. Window layouts live in the immutable `_layout` record, which is replaced whole
 * through `with` expressions. Each Save*LayoutAsync method merges an incoming window layout into
 * it, keeps the stored placement while LayoutLocked is set, and then awaits
 * PersistLayoutOnlyAsync.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using TALRIVO.IB.Session;
using TALRIVO.Updater;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    public ObservableCollection<HeaderRowViewModel> HeaderRows { get; } = [];
    /// <summary>
    /// Keys compare case-insensitively, so "abc" and "ABC" name the same custom header market.
    /// </summary>
    private readonly Dictionary<string, MarketPulseItemViewModel> _customHeaderMarkets = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// A SemaphoreSlim(1,1) has one slot, so at most one caller can hold this gate at a time.
    /// </summary>
    private readonly SemaphoreSlim _headerSaveGate = new(1,1);

    private string _recoveryControlText = "Pause";
    [ObservableProperty] private string audioStatusMessage = "Choose settings or an explicit audio test.";
    [ObservableProperty] private string audioSaveStatusMessage = "";
    /// <summary>
    /// Single-slot gate of the same kind as the header gate, kept separate so audio preference work
    /// does not contend with header saves.
    /// </summary>
    private readonly SemaphoreSlim _audioPreferencesGate = new(1,1);

    public WorkspaceDropPreviewViewModel DropPreview { get; } = new();

    /// <summary>
    /// Each helper below is created eagerly with the view model and held in a readonly field for
    /// its whole lifetime; none is replaced after construction.
    /// </summary>
    private readonly WorkspaceListenerLifecycle _listenerLifecycle = new();
    private readonly DiagnosticsViewModel _diagnostics = new();
    private readonly OperationsViewModel _operations = new();
    private readonly ServerSessionViewModel _serverSession = new();
    private readonly ToolPaneViewModel _toolPane = new();
    private readonly WorkspaceCanvasViewModel _workspaceCanvas = new();
    private readonly SelectedInstrumentDetailViewModel _selectedDetail = new();
    private readonly SearchWorkflowViewModel _search = new();
    private readonly WorkspaceAddWorkflow _workspaceAdd = new();
    private readonly WorkspaceAddSelectedCommandWorkflow _workspaceAddSelected = new();
    private readonly WorkspaceAddResultMaterializer _workspaceAddMaterializer = new();
    private readonly WorkspaceRemoveWorkflow _workspaceRemove = new();
    private readonly WorkspaceSessionCommandWorkflow _sessionCommands = new();
    private readonly WorkspaceSearchCommandWorkflow _searchCommand = new();
    private readonly WorkspaceAppearanceCommandWorkflow _appearanceCommand = new();
    private readonly WorkspaceTimeZoneCommandWorkflow _timeZoneCommand = new();
    private readonly WorkspaceZoomCommandWorkflow _zoomCommand = new();
    private readonly WorkspacePanelDragWorkflow _panelDrag = new();
    private readonly WorkspaceRuntimeCardWorkflow _runtimeCards = new();
    private readonly WorkspacePersistenceWorkflow _persistence = new();
    private readonly WorkspaceTimeFormatter _timeFormatter = new();
    private readonly WorkspaceSelectionWorkflow _selection = new();
    private readonly WorkspaceWindowPlacementWorkflow _windowPlacement = new();
    private readonly WorkspaceInitializationWorkflow _initialization = new();
    private readonly AppearanceViewModel _appearance = new();
    /// <summary>
    /// Seeded once from the default list when the view model is built; the collection stays
    /// observable so bound controls see later changes.
    /// </summary>
    public ObservableCollection<TimeZoneOptionViewModel> AvailableTimeZones { get; } =
        new(TimeZoneOptionViewModel.CreateDefaultList());
    public ObservableCollection<SpeechVoiceViewModel> AvailableSpeechVoices { get; } = [];
    private readonly InstrumentCardsViewModel _instrumentCards = new();
    /// <summary>
    /// Enum.GetValues returns every member of the enum, so a new enum value appears in these
    /// choices without further code.
    /// </summary>
    public IReadOnlyList<CardHeaderColorMode> CardHeaderColors { get; } =
        Enum.GetValues<CardHeaderColorMode>();
    public IReadOnlyList<CardHeaderContent> CardHeaderContents { get; } =
        Enum.GetValues<CardHeaderContent>();
    private readonly WorkspaceSummaryViewModel _workspaceSummary = new();
    private readonly MarketPulseViewModel _marketPulse = new();
    private readonly WorkspaceLayoutConfigurationViewModel _layoutConfiguration = new();

    /// <summary>
    /// The sync and session-recovery texts below are only the initial strings shown before anything
    /// assigns them.
    /// </summary>
    private string _tradeSyncStatus = "Trade sync requires an activated production build.";
    private string _marketSyncStatus = "Market sync requires an activated production build.";
    private readonly WorkspaceStatusPromotionViewModel _statusPromotion = new();
    private string _sessionRecoveryMessage = "Session history waits for an IB connection.";
    private string _sessionRecoveryCount = "Bars · waiting";
    private string _sessionRecoverySummary = "Session bars · waiting for IB";
    private string _sessionRecoveryDetails = "";

    /// <summary>
    /// Each option pairs an enum value with its display label; the list order is the order offered
    /// to the user.
    /// </summary>
    public IReadOnlyList<TapeDisplayModeOptionViewModel> SelectedInstrumentTapeDisplayModeOptions { get; } =
    [
        new(QuoteTapeDisplayMode.Trades, "Transactions"),
        new(QuoteTapeDisplayMode.FiveSecondBars, "5 sec bars")
    ];
    /// <summary>
    /// Two entries carry FiveMinutes: "Auto" has the flag true and "5 min" has it false. That flag
    /// is the only thing that tells them apart, so code that matches an option by interval alone
    /// would find "Auto" first.
    /// </summary>
    public IReadOnlyList<ChartBarIntervalOptionViewModel> SelectedInstrumentChartBarIntervalOptions { get; } =
    [
        new(QuoteChartBarInterval.FiveMinutes, "Auto", true),
        new(QuoteChartBarInterval.FiveSeconds, "5 sec", false),
        new(QuoteChartBarInterval.OneMinute, "1 min", false),
        new(QuoteChartBarInterval.FiveMinutes, "5 min", false),
        new(QuoteChartBarInterval.FifteenMinutes, "15 min", false),
        new(QuoteChartBarInterval.OneHour, "1 hour", false)
    ];
    /// <summary>
    /// The Timer mode is labelled "Each" rather than after its enum name.
    /// </summary>
    public IReadOnlyList<VoiceModeOptionViewModel> SelectedInstrumentVoiceModeOptions { get; } =
    [
        new(QuoteVoiceMode.None, "None"),
        new(QuoteVoiceMode.RealTime, "Real time"),
        new(QuoteVoiceMode.RoundedOnly, "Rounded"),
        new(QuoteVoiceMode.Timer, "Each")
    ];
    public IReadOnlyList<VoiceValueModeOptionViewModel> SelectedInstrumentVoiceValueModeOptions { get; } =
    [
        new(QuoteVoiceValueMode.Last, "Last"),
        new(QuoteVoiceValueMode.DeltaPoints, "Points"),
        new(QuoteVoiceValueMode.DeltaPercent, "%")
    ];
    public IReadOnlyList<AudioSoundOptionViewModel> SelectedInstrumentSoundTestOptions { get; } =
    [
        new(AudioCueKind.PriceMove, "Price"),
        new(AudioCueKind.QuantityMove, "Quantity"),
        new(AudioCueKind.NewHigh, "High"),
        new(AudioCueKind.NewLow, "Low")
    ];
    public IReadOnlyList<WorkspaceAudioSoundOptionViewModel> WorkspaceAudioSoundOptions { get; } =
    [
        new(AudioCueKind.MarketEvent, "Event"),
        new(AudioCueKind.MarketAlert, "Alert"),
        new(AudioCueKind.MarketBell, "Bell")
    ];

    private readonly WorkspaceFacadePropertyRouter _propertyRouter = new();
    /// <summary>
    /// The coordinator is constructed with a null argument here rather than with the injected audio
    /// service.
    /// </summary>
    private readonly AudioCueCoordinator _audioCues = new(null);
    /// <summary>
    /// Plain object used only as a lock target for runtime UI state.
    /// </summary>
    private readonly object _runtimeUiGate = new();
    /// <summary>
    /// Keyed case-insensitively; adding a runtime state under a key that differs only in case
    /// replaces the existing entry.
    /// </summary>
    private readonly Dictionary<string, InstrumentRuntimeState> _pendingRuntimeStates = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Both sets compare case-insensitively, so adding a key that differs only in letter case has
    /// no effect.
    /// </summary>
    private readonly HashSet<string> _playedMarketBellKeys = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _extendedSessionUpdates = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Separate cancellation sources let the audio timer and the clock be stopped independently of
    /// each other.
    /// </summary>
    private readonly CancellationTokenSource _audioTimerCancellation = new();
    private readonly CancellationTokenSource _clockCancellation = new();
    /// <summary>
    /// Starts as a default layout document; every change below builds a new record with `with` and
    /// assigns it back, never mutating it in place.
    /// </summary>
    private WorkspaceLayoutDocument _layout = new();
    /// <summary>
    /// Processor time and wall-clock time are both captured at construction, giving a paired
    /// baseline for the runtime trace fields.
    /// </summary>
    private TimeSpan _lastRuntimeTraceProcessorTime = Process.GetCurrentProcess().TotalProcessorTime;
    private DateTimeOffset _lastRuntimeTraceTimestampUtc = DateTimeOffset.UtcNow;
    [ObservableProperty] private string statusMessage = "Workspace not initialized.";
    [ObservableProperty] private string workspaceTitle = "TALRIVO Workspace";
    [ObservableProperty] private double workspaceZoom = 1D;
    [ObservableProperty] private string chartPaneTitle = "Chart";
    [ObservableProperty] private string chartPaneEngine = "lightweight";

    /// <summary>
    /// Held as text rather than a number, so the bound input can carry what the user typed.
    /// </summary>
    [ObservableProperty] private string base100BackfillQueueIntervalSecondsText = "1";

    [ObservableProperty] private double ibRequestRateSeconds = 1D;

    [ObservableProperty] private double audioVolume = 100D;

    private readonly MarketAnalysisObserver _marketAnalysisObserver = new();
    private readonly MarketAnalysisViewModel _marketAnalyses = new();
    /// <summary>
    /// Task.CompletedTask means awaiting either task before any real work has been assigned
    /// finishes at once instead of failing on null.
    /// </summary>
    private Task _catalogSaveTask = Task.CompletedTask;
    private Task _startupVoicesTask = Task.CompletedTask;
    /// <summary>
    /// Uses Program.StartupTimestamp when it is non-zero; a zero value means it was never set, so
    /// the current Stopwatch timestamp becomes the origin.
    /// </summary>
    private readonly long _startupTimingOrigin = Program.StartupTimestamp != 0 ? Program.StartupTimestamp : Stopwatch.GetTimestamp();

    private readonly SemaphoreSlim _acquisitionHoursUpdates = new(1,1);
    /// <summary>
    /// Desk window layouts are keyed case-insensitively.
    /// </summary>
    private readonly Dictionary<string, DeskWindowLayout> _deskWindowUpdatesDuringPreset = new(StringComparer.OrdinalIgnoreCase);
    private string _deskWindowRestoreSummary = "Saved windows reopen with the desk; their positions remain local to this workstation.";

    private string _activeDisplayProfileId = "default";
    [ObservableProperty] private string displayProfileName = "";
    [ObservableProperty] private string displayProfileIcon = "";
    /// <summary>
    /// NotifyPropertyChangedFor also raises PropertyChanged for DisplayProfileHasMessage each time
    /// this message changes, so bindings to that property refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayProfileHasMessage))]
    private string displayProfileEditorMessage = "";

    [ObservableProperty] private string executionComputerText = string.Empty;
    public string OperatorSettingsStatus { get; private set; } = "";
    private string _instrumentSettingsTab = "General";
    public IReadOnlyList<ChartRenderModeOptionViewModel> InstrumentChartRenderModes { get; } =
    [
        new(QuoteChartRenderMode.Candles, "Candles"),
        new(QuoteChartRenderMode.PriceLine, "Price line")
    ];
    /// <summary>
    /// Another single-slot gate, used for instrument presentation updates.
    /// </summary>
    private readonly SemaphoreSlim _instrumentPresentationUpdates = new(1,1);

    /// <summary>
    /// Created with `[]`, so this dictionary uses the default case-sensitive string comparer,
    /// unlike the case-insensitive dictionaries above.
    /// </summary>
    private readonly Dictionary<string, QuotePreferences> _pendingInstrumentPresentation = [];
    private readonly List<Task> _instrumentPresentationSaves = [];
    /// <summary>
    /// The guard is constructed with a capacity argument of 2048.
    /// </summary>
    private readonly RecentNotificationGuard _tradeAnalysisGuard = new(2048);

    /// <summary>
    /// Each option pairs a mode with a label and a vector path markup string drawn as its icon.
    /// </summary>
    public IReadOnlyList<PriceDisplayModeOption> InstrumentPriceDisplayModes { get; } =
    [
        new(QuotePriceDisplayMode.Automatic, "Automatic", "M6 1V11 M1 6H11 M2.5 2.5L9.5 9.5 M2.5 9.5L9.5 2.5"),
        new(QuotePriceDisplayMode.Precision, "Precision", "M1 4V1H4 M8 1H11V4 M11 8V11H8 M4 11H1V8 M4 6H8"),
        new(QuotePriceDisplayMode.Manual, "Manual", "M1 3H11 M1 6H11 M1 9H11 M4 1V5 M8 4V8 M5 7V11")
    ];
    /// <summary>
    /// Starts with the single option 0 until other code assigns a different list.
    /// </summary>
    private IReadOnlyList<int> _instrumentPriceDecimalOptions = new int[] { 0 };

    public IReadOnlyList<WorkspaceAudioSoundOptionViewModel> TradeAudioSoundOptions { get; } =
    [
        new(AudioCueKind.TradeEntry, "Trade entry"),
        new(AudioCueKind.TradeExitWin, "Winning exit"),
        new(AudioCueKind.TradeExitLoss, "Losing exit")
    ];

    /// <summary>
    /// Also uses the default case-sensitive comparer.
    /// </summary>
    private readonly Dictionary<string, Arrangement> _workspaceArrangementUndo = [];

    /// <summary>
    /// Only workspaceService is required; the audio services, the runtime trace store and the
    /// market archive are optional and default to null.
    /// </summary>
    public MainWindowViewModel(IQuoteWorkspaceService workspaceService, IDesktopAudioService? audioService = null, IDesktopAudioFilePicker? audioFilePicker = null,
        IRuntimeTraceStore? runtimeTrace = null, IMarketDataArchiveReader? marketArchive = null)
    {
        _workspaceService = workspaceService;
        // Subscribes to a static service event. The service then keeps a reference to this view
        // model until the handler is removed.
        LocalizationService.Current.LanguageChanged += OnInterfaceLanguageChanged;
        _runtimeTrace = runtimeTrace;
        // Session markers are created only when an archive reader is supplied; otherwise the field
        // keeps its default value.
        if (marketArchive is not null)
        {
            // Markers are computed against the machine's local time zone at construction time.
            _marketSessionMarkers = new TALRIVO.Application.Services.MarketSessionMarkers(marketArchive, TimeZoneInfo.Local);
        }
        // No-op fallbacks let the rest of the class call the audio service and file picker without
        // null checks.
        _audioService = audioService ?? new NoOpDesktopAudioService();
        _audioFilePicker = audioFilePicker ?? new NoOpDesktopAudioFilePicker();
        // Child view models raise their own PropertyChanged events; these handlers relay or react
        // to them on this facade.
        _serverSession.PropertyChanged += OnServerSessionPropertyChanged;
        _toolPane.PropertyChanged += OnToolPanePropertyChanged;
        _workspaceCanvas.PropertyChanged += OnWorkspaceCanvasPropertyChanged;
        _selectedDetail.PropertyChanged += OnSelectedDetailPropertyChanged;
        _search.PropertyChanged += OnSearchPropertyChanged;
        _appearance.PropertyChanged += OnAppearancePropertyChanged;
        _workspaceSummary.PropertyChanged += OnWorkspaceSummaryPropertyChanged;
        _marketPulse.PropertyChanged += OnMarketPulsePropertyChanged;
        // Commands given a canExecute delegate are disabled while it returns false.
        // AsyncRelayCommand re-queries it only when asked to notify a change.
        ConnectCommand = new AsyncRelayCommand(ConnectAsync, CanConnect);
        DisconnectCommand = new AsyncRelayCommand(DisconnectAsync, CanDisconnect);
        // The lambda reads CanChangeTradingPermission each time it is evaluated rather than
        // capturing its value once.
        ToggleRealAccountApiWritesCommand = new AsyncRelayCommand(ToggleRealAccountApiWritesAsync, () => CanChangeTradingPermission);
        SearchCommand = new AsyncRelayCommand(SearchAsync);
        SelectInstrumentCommand = new RelayCommand<InstrumentCardViewModel>(SelectInstrument);
        AddSelectedSearchResultCommand = new AsyncRelayCommand(AddSelectedSearchResultAsync, CanAddSelectedSearchResult);
        RemoveSelectedInstrumentCommand = new AsyncRelayCommand(RemoveSelectedInstrumentAsync, CanRemoveSelectedInstrument);
        // The current theme is applied to the appearance view model before the preset command
        // exists, so the initial appearance matches the selected theme.
        _appearance.ApplyTheme(SelectedAppearanceTheme);
        ApplyAppearancePresetCommand = new AsyncRelayCommand<AppearanceThemeOption>(ApplyAppearancePresetAsync);
        SelectToolTabCommand = new RelayCommand<string>(SelectToolTab);
        SelectSettingsTabCommand = new RelayCommand<string>(SelectSettingsTab);
        ToggleToolPaneCommand = new RelayCommand(ToggleToolPane);
        ZoomInWorkspaceCommand = new RelayCommand(ZoomInWorkspace);
        ZoomOutWorkspaceCommand = new RelayCommand(ZoomOutWorkspace);
        ResetWorkspaceZoomCommand = new RelayCommand(ResetWorkspaceZoom);
        // Resetting panel positions is disabled while the layout is locked, matching the Save
        // methods that keep stored placement under the lock.
        ResetPanelPositionsCommand = new AsyncRelayCommand(ResetPanelPositionsAsync, () => !LayoutLocked);
        ToggleWorkspaceCardVisibilityCommand = new AsyncRelayCommand<InstrumentCardViewModel>(ToggleWorkspaceCardVisibilityAsync);
        ToggleCardAutoHideCommand = new AsyncRelayCommand<InstrumentCardViewModel>(ToggleCardAutoHideAsync);
        RemoveMarketPulseItemCommand = new AsyncRelayCommand<MarketPulseItemViewModel>(RemoveMarketPulseItemAsync);
        NewServerConnectionCommand = new RelayCommand(OpenNewServerConnection);
        EditServerConnectionCommand = new RelayCommand(OpenEditServerConnection, CanEditServerConnection);
        DeleteServerConnectionCommand = new AsyncRelayCommand(DeleteServerConnectionAsync, CanDeleteServerConnection);
        SaveServerConnectionCommand = new AsyncRelayCommand(SaveServerConnectionAsync);
        CancelServerConnectionCommand = new RelayCommand(CancelServerConnection);
        TestSelectedInstrumentVoiceCommand = new AsyncRelayCommand(TestSelectedInstrumentVoiceAsync, CanUseSelectedInstrumentAudio);
        // The command parameter is ignored by the canExecute lambda; availability depends only on
        // the selected instrument.
        TestSelectedInstrumentSoundCommand = new AsyncRelayCommand<AudioSoundOptionViewModel?>(TestSelectedInstrumentSoundAsync, _ => CanUseSelectedInstrumentAudio());
        ChooseSelectedInstrumentSoundCommand = new AsyncRelayCommand<AudioSoundOptionViewModel?>(ChooseSelectedInstrumentSoundAsync, _ => CanUseSelectedInstrumentAudio());
        ChooseWorkspaceAudioSoundCommand = new AsyncRelayCommand<WorkspaceAudioSoundOptionViewModel?>(ChooseWorkspaceAudioSoundAsync);
    }

    public IReadOnlyList<string> AcquisitionHoursOptions { get; } = ["LiquidHours", "TradingHours"];

    public ObservableCollection<InstrumentCardViewModel> Instruments => _instrumentCards.Instruments;

    public IAsyncRelayCommand<InstrumentCardViewModel> ToggleWorkspaceCardVisibilityCommand { get; }

    public IAsyncRelayCommand<InstrumentCardViewModel> ToggleCardAutoHideCommand { get; }

    /// <summary>
    /// Reads from and writes to the layout document, so the value is saved with the rest of the
    /// layout.
    /// </summary>
    public int AutoHideMinutes
    {
        get => _layout.AutoHideMinutes;
        set
        {
            // Out-of-range input is clamped rather than rejected: 0 becomes 1 and 500 becomes 120.
            var minutes = Math.Clamp(value, 1, 120);
            // An unchanged value returns early, raising no notification and starting no save.
            if (_layout.AutoHideMinutes == minutes)
            {
                return;
            }
            // A new layout record replaces the old one; the `with` expression leaves the previous
            // document untouched.
            _layout = _layout with { AutoHideMinutes = minutes };
            OnPropertyChanged(nameof(AutoHideMinutes));
            // Before initialization the change stays in memory only. Afterwards the save runs
            // fire-and-forget, so the setter never waits on it and its outcome is not observed
            // here.
            if (_initialized)
            {
                _ = PersistLayoutOnlyAsync(false);
            }
        }
    }

    /// <summary>
    /// The stored heat map layout as saved, without projection for the active display mode.
    /// </summary>
    public HeatMapLayoutDocument SavedHeatMapLayout => _layout.Window.HeatMap;

    /// <summary>
    /// The heat map layout projected for the active display mode; this view, not the saved one,
    /// reflects the current mode.
    /// </summary>
    public HeatMapLayoutDocument HeatMapLayout =>
        WorkspaceDisplayLayout.ProjectHeatMap(_layout.Window.HeatMap, _activeDisplayMode);

    public MarketsLayoutDocument MarketsLayout => _layout.Window.Markets;

    public FloatingDashboardLayoutDocument FloatingDashboardLayout => _layout.Window.FloatingDashboard;

    public FloatingClockLayoutDocument FloatingClockLayout => _layout.Window.FloatingClock;

    public FloatingWeekViewLayoutDocument FloatingWeekViewLayout => _layout.Window.FloatingWeekView;

    public FloatingTradeLayoutDocument FloatingTradeLayout => _layout.Window.FloatingTrade;

    /// <summary>
    /// Replaces the floating trade window layout and awaits a layout-only save.
    /// </summary>
    public async Task SaveFloatingTradeLayoutAsync(FloatingTradeLayoutDocument layout)
    {
        // While locked, the caller's Positions are discarded in favour of the stored ones, while
        // the other settings from the caller are kept.
        if (LayoutLocked)
        {
            layout = layout with { Positions = _layout.Window.FloatingTrade.Positions };
        }
        _layout = _layout with { Window = _layout.Window with { FloatingTrade = layout } };
        await PersistLayoutOnlyAsync(false);
    }

    /// <summary>
    /// Same merge as the trade window, except a locked layout keeps only the stored X and Y.
    /// </summary>
    public async Task SaveFloatingWeekViewLayoutAsync(FloatingWeekViewLayoutDocument layout)
    {
        if (LayoutLocked)
        {
            layout = layout with { X = _layout.Window.FloatingWeekView.X, Y = _layout.Window.FloatingWeekView.Y };
        }
        _layout = _layout with { Window = _layout.Window with { FloatingWeekView = layout } };
        await PersistLayoutOnlyAsync(false);
    }

    /// <summary>
    /// While locked, the clock window keeps its stored X and Y; all other incoming values replace
    /// the saved ones.
    /// </summary>
    public async Task SaveFloatingClockLayoutAsync(FloatingClockLayoutDocument layout)
    {
        if (LayoutLocked)
        {
            layout = layout with { X = _layout.Window.FloatingClock.X, Y = _layout.Window.FloatingClock.Y };
        }
        _layout = _layout with { Window = _layout.Window with { FloatingClock = layout } };
        await PersistLayoutOnlyAsync(false);
    }

    /// <summary>
    /// While locked, the dashboard keeps its stored X and Y; all other incoming values replace the
    /// saved ones.
    /// </summary>
    public async Task SaveFloatingDashboardLayoutAsync(FloatingDashboardLayoutDocument layout)
    {
        if (LayoutLocked)
        {
            layout = layout with { X = _layout.Window.FloatingDashboard.X, Y = _layout.Window.FloatingDashboard.Y };
        }
        _layout = _layout with { Window = _layout.Window with { FloatingDashboard = layout } };
        await PersistLayoutOnlyAsync(false);
    }

    /// <summary>
    /// Unlike the floating windows, a locked markets window keeps its stored size as well as its
    /// position.
    /// </summary>
    public async Task SaveMarketsLayoutAsync(MarketsLayoutDocument layout)
    {
        if (LayoutLocked)
        {
            // The stored markets layout is read once so all four kept values come from the same
            // record.
            var markets = _layout.Window.Markets;
            layout = layout with { X = markets.X, Y = markets.Y, Width = markets.Width, Height = markets.Height };
        }
        _layout = _layout with { Window = _layout.Window with { Markets = layout } };
        await PersistLayoutOnlyAsync(false);
    }

    /// <summary>
    /// The incoming heat map is captured against the active display mode before merging, so a save
    /// does not lose data kept for other modes.
    /// </summary>
    public async Task SaveHeatMapLayoutAsync(HeatMapLayoutDocument layout)
    {
        var captured = WorkspaceDisplayLayout.CaptureHeatMap(_layout.Window.HeatMap, layout, _activeDisplayMode);
        if (LayoutLocked)
        {
            // While locked, stored placement is restored over the captured layout after capture,
            // so the lock overrides whatever the caller moved.
            captured = PreserveHeatMapPlacement(captured, _layout.Window.HeatMap);
        }
        _layout = _layout with { Window = _layout.Window with { HeatMap = captured } };
        await PersistLayoutOnlyAsync(false);
    }

    /// <summary>
    /// Records the open heat map against the display mode being left. It changes `_layout` only and
    /// does not persist.
    /// </summary>
    public void CaptureOpenHeatMapBeforeDisplayChange(HeatMapLayoutDocument layout, WorkspaceDisplayMode previous)
    {
        // The market is read before capture, and the captured record then takes this value back,
        // so a display mode change never alters the chosen market.
        var market = _layout.Window.HeatMap.Market;
        // Capture uses the previous mode because the layout passed in was shown under that mode,
        // not the new one.
        var captured = WorkspaceDisplayLayout.CaptureHeatMap(_layout.Window.HeatMap, layout, previous);
        if (LayoutLocked)
        {
            captured = PreserveHeatMapPlacement(captured, _layout.Window.HeatMap);
        }
        _layout = _layout with { Window = _layout.Window with { HeatMap = captured with { Market = market } } };
    }
}
