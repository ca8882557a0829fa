/*
 * Binds the main window to the workspace. Most properties forward to owned child view models and
 * workflow helpers, and their PropertyChanged events are raised again under this class's property
 * names; the immutable WorkspaceLayoutDocument held in _layout is the shared record of persisted
 * settings. InitializeAsync must run first: it loads the layout, seeds the children, applies the
 * service's runtime, diagnostics and operation snapshots, then starts the listener loops and
 * periodic timers. Runtime updates from background threads are merged per instrument key under a
 * lock and flushed on the UI thread, with each flush starting no sooner than 500 ms after the
 * previous one ended. Settings edits rebuild the layout and save it, per-instrument edits save
 * preferences through the service, and DisposeAsync stops timers and listeners before
 * disconnecting.
 */
namespace TALRIVO.Desktop.ViewModels;

using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime;
using System.Text.Json;
using TALRIVO.Application.Services;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;

/// <summary>
/// Maps workspace state onto the Avalonia controls used by the main window.
/// </summary>
public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    /// <summary>
    /// Row limit passed to LoadArchivedRealtimeBarsAsync. An 18-hour window of 5-second bars could
    /// hold 18 × 720 = 12,960 bars, so this count bounds how many the archive call may return.
    /// </summary>
    private const int ChartHistoryMaxBars = 5000;
    /// <summary>
    /// Length of history asked for by BackfillChartAsync. With the "5 secs" bar size used there,
    /// one hour is at most 3600 / 5 = 720 bars.
    /// </summary>
    private static readonly TimeSpan ChartHistoricalBackfillDuration = TimeSpan.FromHours(1);
    /// <summary>
    /// Minimum gap between the end of one runtime UI flush and the start of the next.
    /// ResolveRuntimeUiFlushDelay subtracts the time already elapsed from it to get the wait.
    /// </summary>
    private static readonly TimeSpan RuntimeUiFlushMinimumInterval = TimeSpan.FromMilliseconds(500);
    /// <summary>
    /// Throttle for RefreshWorkspaceSummaryForRuntimeFlush. Calls that come within one second of
    /// the last refresh it performed do nothing.
    /// </summary>
    private static readonly TimeSpan RuntimeWorkspaceSummaryMinimumInterval = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan RuntimeUiFlushWaitTraceThreshold = TimeSpan.FromMilliseconds(500);
    /// <summary>
    /// Card upserts that take at least this long during a flush are written to the runtime trace as
    /// warnings by TraceRuntimeCardUpsert.
    /// </summary>
    private static readonly TimeSpan RuntimeCardUpsertTraceThreshold = TimeSpan.FromMilliseconds(50);
    /// <summary>
    /// Dispatcher priority used both for immediate flush posts and for flushes posted after a
    /// delay.
    /// </summary>
    private static readonly DispatcherPriority RuntimeUiFlushPriority = DispatcherPriority.Normal;
    /// <summary>
    /// Web defaults serialize the anonymous trace payloads with camelCase property names.
    /// </summary>
    private static readonly JsonSerializerOptions RuntimeTraceJsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IQuoteWorkspaceService _workspaceService;
    /// <summary>
    /// Optional. When it is null, TraceRuntime returns at once and the dispatcher probe and
    /// heartbeat loops exit without starting their timers.
    /// </summary>
    private readonly IRuntimeTraceStore? _runtimeTrace;
    /// <summary>
    /// The constructor substitutes no-op implementations when no audio service or file picker is
    /// supplied, so these two fields are never null.
    /// </summary>
    private readonly IDesktopAudioService _audioService;
    private readonly IDesktopAudioFilePicker _audioFilePicker;
    /// <summary>
    /// Starts the four listener loops in InitializeAsync and is awaited for disposal in
    /// DisposeAsync.
    /// </summary>
    private readonly WorkspaceListenerLifecycle _listenerLifecycle = new();
    /// <summary>
    /// The helpers below are created with the view model and live as long as it does. The
    /// constructor subscribes to PropertyChanged on the ones whose changes must reach the window,
    /// and the handlers raise those changes again under facade property names.
    /// </summary>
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
    private readonly WorkspaceRemoveResultMaterializer _workspaceRemoveMaterializer = new();
    private readonly WorkspaceSessionCommandWorkflow _sessionCommands = new();
    private readonly WorkspaceSearchCommandWorkflow _searchCommand = new();
    private readonly WorkspaceAppearanceCommandWorkflow _appearanceCommand = new();
    private readonly WorkspaceTimeZoneCommandWorkflow _timeZoneCommand = new();
    private readonly WorkspaceZoomCommandWorkflow _zoomCommand = new();
    private readonly WorkspacePanelDragWorkflow _panelDrag = new();
    private readonly WorkspaceRuntimeCardWorkflow _runtimeCards = new();
    private readonly WorkspaceCardLayoutMaterializer _cardLayout = new();
    private readonly WorkspacePersistenceWorkflow _persistence = new();
    private readonly WorkspaceTimeFormatter _timeFormatter = new();
    private readonly WorkspaceSelectionWorkflow _selection = new();
    private readonly WorkspaceWindowPlacementWorkflow _windowPlacement = new();
    private readonly WorkspaceInitializationWorkflow _initialization = new();
    private readonly AppearanceViewModel _appearance = new();
    private readonly InstrumentCardsViewModel _instrumentCards = new();
    private readonly WorkspaceSummaryViewModel _workspaceSummary = new();
    private readonly MarketPulseViewModel _marketPulse = new();
    private readonly WorkspaceLayoutConfigurationViewModel _layoutConfiguration = new();
    private readonly WorkspaceStatusPromotionViewModel _statusPromotion = new();
    /// <summary>
    /// Maps child property names to the names exposed here and decides which child changes should
    /// trigger a workspace summary refresh or a layout save.
    /// </summary>
    private readonly WorkspaceFacadePropertyRouter _propertyRouter = new();
    /// <summary>
    /// Holds the audio settings last passed to ApplySettings. It turns runtime states into price,
    /// quantity, high and low cues, and it builds timer, test and market bell cues.
    /// </summary>
    private readonly AudioCueCoordinator _audioCues = new();
    /// <summary>
    /// Lock that guards _pendingRuntimeStates, _runtimeUiFlushScheduled and
    /// _runtimeUiFlushScheduledUtcTicks. The runtime listener thread writes these fields and the UI
    /// thread reads and clears them.
    /// </summary>
    private readonly object _runtimeUiGate = new();
    /// <summary>
    /// Latest pending state for each stable key. A newer state for the same key replaces the older
    /// one, so only the newest value reaches the UI. Keys compare case-insensitively, so "abc" and
    /// "ABC" share one entry.
    /// </summary>
    private readonly Dictionary<string, InstrumentRuntimeState> _pendingRuntimeStates = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keys of the form "date:scheduled time" for market bells already played.
    /// TryCreateMarketBellCue uses it to emit each scheduled bell at most once per calendar date.
    /// </summary>
    private readonly HashSet<string> _playedMarketBellKeys = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Cancels the audio timer loop. Its token is also passed to audio playback and to the sound
    /// file picker, so disposal stops those as well.
    /// </summary>
    private readonly CancellationTokenSource _audioTimerCancellation = new();
    /// <summary>
    /// One token shared by the server clock, the UI dispatcher probe and the trace heartbeat loops.
    /// DisposeAsync cancels all three together.
    /// </summary>
    private readonly CancellationTokenSource _clockCancellation = new();
    /// <summary>
    /// Replaced as a whole through "with" expressions, never mutated in place.
    /// RefreshLayoutConfiguration folds the current UI state into it before each save.
    /// </summary>
    private WorkspaceLayoutDocument _layout = new();
    /// <summary>
    /// Card last shown by ShowChart. SwitchChartEngine does nothing while it is null.
    /// </summary>
    private InstrumentCardViewModel? activeChartInstrument;
    /// <summary>
    /// Becomes true at the end of InitializeAsync. Setters and change handlers test it so that
    /// values applied while loading are not written back to storage.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Tells EvaluateAutoConnect whether an automatic connect has already been attempted.
    /// </summary>
    private bool _autoConnectAttempted;
    /// <summary>
    /// Re-entrancy guards. Each one is true only while this class writes a bound property itself,
    /// so the matching change handler or setter ignores that echo instead of saving it again.
    /// </summary>
    private bool _syncingOperationSettings;
    private bool _syncingAudioSettings;
    private bool _syncingSelectedTapeEnabled;
    private bool _syncingSelectedTrendPanelEnabled;
    private bool _syncingSelectedChartPanelEnabled;
    private bool _syncingSelectedTapeDisplayMode;
    private bool _syncingSelectedChartBarInterval;
    private bool _syncingSelectedChartVolumeEnabled;
    private bool _syncingSelectedDepthEnabled;
    /// <summary>
    /// Set under _runtimeUiGate when a flush is queued, and cleared by the flush when it takes the
    /// pending states. While it is true, new arrivals are only added to the dictionary.
    /// </summary>
    private bool _runtimeUiFlushScheduled;
    /// <summary>
    /// Times are stored as UTC tick counts in long fields so they can be read and written with
    /// Interlocked. A value of zero means unset.
    /// </summary>
    private long _runtimeUiFlushScheduledUtcTicks;
    private long _lastRuntimeUiFlushUtcTicks;
    private long _lastRuntimeWorkspaceSummaryRefreshUtcTicks;
    /// <summary>
    /// Counters that the heartbeat reads and resets with Interlocked.Exchange, so each trace
    /// reports one interval's worth.
    /// </summary>
    private long _runtimeUpdatesReceived;
    private long _runtimeFlushCount;
    /// <summary>
    /// 0 or 1. CompareExchange keeps at most one dispatcher probe posted at a time.
    /// </summary>
    private int _uiDispatcherProbeScheduled;
    private long _uiDispatcherProbePostedCount;
    private long _uiDispatcherProbeCompletedCount;
    private long _uiDispatcherProbePostedUtcTicks;
    private long _uiDispatcherProbeLastDelayMs;
    private long _uiDispatcherProbeLastCompletedUtcTicks;
    /// <summary>
    /// Server time last parsed from the session, and the machine UTC time at which it was parsed.
    /// TryResolveCurrentServerTimeUtc projects the current server time from this pair.
    /// </summary>
    private DateTimeOffset? _serverClockAnchorUtc;
    private DateTimeOffset _serverClockMachineAnchorUtc;
    /// <summary>
    /// Baseline CPU time and wall time for the heartbeat's CPU percentage. Each heartbeat tick
    /// advances both to the values it just read.
    /// </summary>
    private TimeSpan _lastRuntimeTraceProcessorTime = Process.GetCurrentProcess().TotalProcessorTime;
    private DateTimeOffset _lastRuntimeTraceTimestampUtc = DateTimeOffset.UtcNow;

    /// <summary>
    /// Initializes a new instance of the <see cref="MainWindowViewModel"/> class.
    /// </summary>
    /// <param name="workspaceService">Application service for workspace data access.</param>
    public MainWindowViewModel(IQuoteWorkspaceService workspaceService, IDesktopAudioService? audioService = null, IDesktopAudioFilePicker? audioFilePicker = null, IRuntimeTraceStore? runtimeTrace = null)
    {
        // The workspace service is the single source of layout, runtime snapshots, update streams
        // and persistence for every workflow in this class.
        _workspaceService = workspaceService;
        _runtimeTrace = runtimeTrace;
        _audioService = audioService ?? new NoOpDesktopAudioService();
        _audioFilePicker = audioFilePicker ?? new NoOpDesktopAudioFilePicker();

        // Subscribing before any state is loaded means that changes made during InitializeAsync
        // also reach bound controls under the relayed names.
        _serverSession.PropertyChanged += OnServerSessionPropertyChanged;
        _toolPane.PropertyChanged += OnToolPanePropertyChanged;
        _workspaceCanvas.PropertyChanged += OnWorkspaceCanvasPropertyChanged;
        _selectedDetail.PropertyChanged += OnSelectedDetailPropertyChanged;
        _search.PropertyChanged += OnSearchPropertyChanged;
        _appearance.PropertyChanged += OnAppearancePropertyChanged;
        _workspaceSummary.PropertyChanged += OnWorkspaceSummaryPropertyChanged;
        _marketPulse.PropertyChanged += OnMarketPulsePropertyChanged;

        // Commands that take a CanExecute delegate are re-queried through NotifyCanExecuteChanged
        // in RefreshSessionDetails, the selection change handler and the server profile handlers.
        ConnectCommand = new AsyncRelayCommand(ConnectAsync, CanConnect);
        DisconnectCommand = new AsyncRelayCommand(DisconnectAsync, CanDisconnect);
        SearchCommand = new AsyncRelayCommand(SearchAsync);
        SelectInstrumentCommand = new RelayCommand<InstrumentCardViewModel?>(SelectInstrument);
        AddSelectedSearchResultCommand = new AsyncRelayCommand(AddSelectedSearchResultAsync, CanAddSelectedSearchResult);
        RemoveSelectedInstrumentCommand = new AsyncRelayCommand(RemoveSelectedInstrumentAsync, CanRemoveSelectedInstrument);
        // Pushes the theme the appearance child holds at construction, so brush properties have
        // values before InitializeAsync resolves the stored theme.
        _appearance.ApplyTheme(SelectedAppearanceTheme);
        ApplyAppearancePresetCommand = new AsyncRelayCommand<AppearanceThemeOption?>(ApplyAppearancePresetAsync);
        SelectToolTabCommand = new RelayCommand<string?>(SelectToolTab);
        SelectSettingsTabCommand = new RelayCommand<string?>(SelectSettingsTab);
        ToggleToolPaneCommand = new RelayCommand(ToggleToolPane);
        ZoomInWorkspaceCommand = new RelayCommand(ZoomInWorkspace);
        ZoomOutWorkspaceCommand = new RelayCommand(ZoomOutWorkspace);
        ResetWorkspaceZoomCommand = new RelayCommand(ResetWorkspaceZoom);
        ResetPanelPositionsCommand = new AsyncRelayCommand(ResetPanelPositionsAsync);
        RemoveMarketPulseItemCommand = new AsyncRelayCommand<MarketPulseItemViewModel?>(RemoveMarketPulseItemAsync);
        NewServerConnectionCommand = new RelayCommand(OpenNewServerConnection);
        EditServerConnectionCommand = new RelayCommand(OpenEditServerConnection, CanEditServerConnection);
        DeleteServerConnectionCommand = new RelayCommand(DeleteServerConnection, CanDeleteServerConnection);
        SaveServerConnectionCommand = new RelayCommand(SaveServerConnection);
        CancelServerConnectionCommand = new RelayCommand(CancelServerConnection);
        TestSelectedInstrumentVoiceCommand = new AsyncRelayCommand(TestSelectedInstrumentVoiceAsync, CanUseSelectedInstrumentAudio);
        // The option argument is ignored for CanExecute. Both sound commands are available
        // whenever an instrument is selected.
        TestSelectedInstrumentSoundCommand = new AsyncRelayCommand<AudioSoundOptionViewModel?>(TestSelectedInstrumentSoundAsync, _ => CanUseSelectedInstrumentAudio());
        ChooseSelectedInstrumentSoundCommand = new AsyncRelayCommand<AudioSoundOptionViewModel?>(ChooseSelectedInstrumentSoundAsync, _ => CanUseSelectedInstrumentAudio());
        ChooseWorkspaceAudioSoundCommand = new AsyncRelayCommand<WorkspaceAudioSoundOptionViewModel?>(ChooseWorkspaceAudioSoundAsync);
    }

    /// <summary>
    /// Gets the available watchlist instruments.
    /// </summary>
    public ObservableCollection<InstrumentCardViewModel> Instruments => _instrumentCards.Instruments;

    /// <summary>
    /// Gets the currently available search results.
    /// </summary>
    public ObservableCollection<SearchResultViewModel> SearchResults => _search.SearchResults;

    /// <summary>
    /// Gets the recent broker diagnostics for the drawer.
    /// </summary>
    public ObservableCollection<DiagnosticEntryViewModel> Diagnostics => _diagnostics.Diagnostics;

    /// <summary>
    /// Gets the current account/application operation queue for the drawer.
    /// </summary>
    public ObservableCollection<OperationEntryViewModel> Operations => _operations.Operations;

    /// <summary>
    /// The list SelectedTimeZone is resolved against during initialization, and the list the time
    /// zone workflow checks selections against.
    /// </summary>
    public ObservableCollection<TimeZoneOptionViewModel> AvailableTimeZones { get; } =
        new(TimeZoneOptionViewModel.CreateDefaultList());

    public ObservableCollection<MarketPulseItemViewModel> MarketPulseItems => _marketPulse.Items;

    public string MarketPulseServerTimeText => _marketPulse.ServerTimeText;

    public string MarketPulseEventText => _marketPulse.EventText;

    public bool MarketPulseEventVisible => _marketPulse.EventVisible;

    public string MarketPulseEventBrush => _marketPulse.EventBrush;

    public string MarketPulseClockAccentBrush => _marketPulse.ClockAccentBrush;

    /// <summary>
    /// Gets the available appearance presets for the drawer.
    /// </summary>
    public ObservableCollection<AppearanceThemeOption> AppearanceThemes => _appearance.Themes;

    public string WorkspaceSummary => _workspaceSummary.Summary;

    /// <summary>
    /// Filled by LoadSpeechVoicesAsync. ResolveVoice looks voices up in it by Id, so voice
    /// selections read null until it has been loaded.
    /// </summary>
    public ObservableCollection<SpeechVoiceViewModel> AvailableSpeechVoices { get; } = [];

    /// <summary>
    /// Fixed option lists for combo boxes. Each matching getter maps the stored enum back to an
    /// option with FirstOrDefault, so a value that is not in its list shows as no selection.
    /// </summary>
    public IReadOnlyList<TapeDisplayModeOptionViewModel> SelectedInstrumentTapeDisplayModeOptions { get; } =
    [
        new(QuoteTapeDisplayMode.TradeList, "Trades"),
        new(QuoteTapeDisplayMode.FiveSecondBars, "5 sec bars")
    ];

    public IReadOnlyList<ChartBarIntervalOptionViewModel> SelectedInstrumentChartBarIntervalOptions { get; } =
    [
        new(QuoteChartBarInterval.FiveSeconds, "5 sec"),
        new(QuoteChartBarInterval.OneMinute, "1 min"),
        new(QuoteChartBarInterval.FiveMinutes, "5 min"),
        new(QuoteChartBarInterval.FifteenMinutes, "15 min"),
        new(QuoteChartBarInterval.OneHour, "1 hour")
    ];

    public IReadOnlyList<VoiceModeOptionViewModel> SelectedInstrumentVoiceModeOptions { get; } =
    [
        new(QuoteVoiceMode.None, "None"),
        new(QuoteVoiceMode.RealTime, "Real time"),
        new(QuoteVoiceMode.Rounded, "Rounded"),
        new(QuoteVoiceMode.Each, "Each")
    ];

    public IReadOnlyList<VoiceValueModeOptionViewModel> SelectedInstrumentVoiceValueModeOptions { get; } =
    [
        new(QuoteVoiceValueMode.Value, "Last"),
        new(QuoteVoiceValueMode.Difference, "Points"),
        new(QuoteVoiceValueMode.PercentChange, "%")
    ];

    /// <summary>
    /// The order is relied on: PriceMoveSoundTestOption through NewLowSoundTestOption index this
    /// list at positions 0 to 3.
    /// </summary>
    public IReadOnlyList<AudioSoundOptionViewModel> SelectedInstrumentSoundTestOptions { get; } =
    [
        new(AudioCueKind.PriceMove, "Price"),
        new(AudioCueKind.QuantityMove, "Quantity"),
        new(AudioCueKind.NewHigh, "High"),
        new(AudioCueKind.NewLow, "Low")
    ];

    /// <summary>
    /// The *SoundOption properties read indexes 0 to 2 of this list, so the order of entries
    /// matters.
    /// </summary>
    public IReadOnlyList<WorkspaceAudioSoundOptionViewModel> WorkspaceAudioSoundOptions { get; } =
    [
        new(AudioCueKind.MarketEvent, "Event"),
        new(AudioCueKind.MarketAlert, "Alert"),
        new(AudioCueKind.MarketBell, "Bell")
    ];

    /// <summary>
    /// Gets or sets the search input.
    /// </summary>
    public string SearchText
    {
        get => _search.SearchText;
        set => _search.SearchText = value;
    }

    /// <summary>
    /// Gets or sets the selected search result.
    /// </summary>
    public SearchResultViewModel? SelectedSearchResult
    {
        get => _search.SelectedSearchResult;
        set => _search.SelectedSearchResult = value;
    }

    /// <summary>
    /// Gets or sets the currently selected appearance theme.
    /// </summary>
    public AppearanceThemeOption SelectedAppearanceTheme
    {
        get => _appearance.SelectedTheme;
        set => _appearance.SelectedTheme = value;
    }

    /// <summary>
    /// Gets the main-shell background brush.
    /// </summary>
    public string ThemeMainBackground => _appearance.MainBackground;

    public string ThemeOuterBackground => _appearance.OuterBackground;
    public string ThemeGroupBackground => _appearance.GroupBackground;

    /// <summary>
    /// Gets the border brush for the active theme.
    /// </summary>
    public string ThemeBorderBrush => _appearance.BorderBrush;

    /// <summary>
    /// Gets the caption text brush for the active theme.
    /// </summary>
    public string ThemeCaptionForeground => _appearance.CaptionForeground;

    /// <summary>
    /// Gets the value text brush for the active theme.
    /// </summary>
    public string ThemeValueForeground => _appearance.ValueForeground;

    /// <summary>
    /// Gets the secondary status brush for the active theme.
    /// </summary>
    public string ThemeSecondaryForeground => _appearance.SecondaryForeground;

    /// <summary>
    /// Gets the tape-text brush for the active theme.
    /// </summary>
    public string ThemeTapeForeground => _appearance.TapeForeground;

    /// <summary>
    /// Gets the footer text brush for the active theme.
    /// </summary>
    public string ThemeFooterForeground => _appearance.FooterForeground;

    public ObservableCollection<BrokerConnectionProfile> ServerProfiles => _serverSession.ServerProfiles;

    public BrokerConnectionProfile? SelectedServerProfile
    {
        get => _serverSession.SelectedServerProfile;
        set => _serverSession.SelectedServerProfile = value;
    }

    /// <summary>
    /// Gets or sets whether UI colors follow the selected trading account identity.
    /// </summary>
    public bool DynamicAppearanceEnabled
    {
        get => _appearance.DynamicEnabled;
        set => _appearance.DynamicEnabled = value;
    }

    /// <summary>
    /// Gets or sets whether lightweight numeric quote legends are shown over chart areas.
    /// </summary>
    public bool QuoteLegendVisible
    {
        get => _appearance.QuoteLegendVisible;
        set => _appearance.QuoteLegendVisible = value;
    }

    /// <summary>
    /// Gets or sets whether high-volume performance runtime traces are captured.
    /// </summary>
    public bool PerformanceRuntimeLoggingEnabled
    {
        get => _layout.PerformanceRuntimeLoggingEnabled;
        set
        {
            if (_layout.PerformanceRuntimeLoggingEnabled == value)
            {
                return;
            }

            // The layout record is replaced rather than mutated. The save runs only after
            // initialization and is not awaited; PersistLayoutOnlyAsync reports any failure
            // through StatusMessage.
            _layout = _layout with { PerformanceRuntimeLoggingEnabled = value };
            OnPropertyChanged(nameof(PerformanceRuntimeLoggingEnabled));
            if (_initialized)
            {
                _ = PersistLayoutOnlyAsync();
            }
        }
    }

    /// <summary>
    /// Gets the selectable quote highlighting modes.
    /// </summary>
    public ObservableCollection<QuoteHighlightModeOptionViewModel> QuoteHighlightModes => _appearance.HighlightModes;

    /// <summary>
    /// Gets or sets the selected quote highlighting mode.
    /// </summary>
    public QuoteHighlightModeOptionViewModel? QuoteHighlightMode
    {
        // Returns null when the current mode has no matching option in HighlightModes.
        get => _appearance.HighlightModes.FirstOrDefault(option => option.Mode == _appearance.HighlightMode);
        set
        {
            // A null value is ignored, so a combo box clearing its selection does not reset the
            // highlight mode.
            if (value is null || _appearance.HighlightMode == value.Mode)
            {
                return;
            }

            _appearance.HighlightMode = value.Mode;
        }
    }

    /// <summary>
    /// Gets or sets the quote highlight flash duration in milliseconds.
    /// </summary>
    public int QuoteHighlightDurationMs
    {
        get => _appearance.HighlightDurationMs;
        set => _appearance.HighlightDurationMs = value;
    }

    /// <summary>
    /// Gets or sets the broker host.
    /// </summary>
    public string Host
    {
        get => _serverSession.Host;
        set => _serverSession.Host = value;
    }

    /// <summary>
    /// Gets or sets the broker port.
    /// </summary>
    public string PortText
    {
        get => _serverSession.PortText;
        set => _serverSession.PortText = value;
    }

    /// <summary>
    /// Gets or sets the client identifier.
    /// </summary>
    public string ClientIdText
    {
        get => _serverSession.ClientIdText;
        set => _serverSession.ClientIdText = value;
    }

    /// <summary>
    /// Gets or sets whether delayed data is requested.
    /// </summary>
    public bool UseDelayedData
    {
        get => _serverSession.UseDelayedData;
        set => _serverSession.UseDelayedData = value;
    }

    /// <summary>
    /// Gets or sets whether the app connects automatically after startup.
    /// </summary>
    public bool AutoConnect
    {
        get => _serverSession.AutoConnect;
        set => _serverSession.AutoConnect = value;
    }

    /// <summary>
    /// Gets the current session description.
    /// </summary>
    public string SessionText => _serverSession.SessionText;

    /// <summary>
    /// Gets the current session status message.
    /// </summary>
    public string SessionStatusMessage => _serverSession.SessionStatusMessage;

    /// <summary>
    /// Gets the negotiated server version.
    /// </summary>
    public string SessionServerVersionText => _serverSession.SessionServerVersionText;

    /// <summary>
    /// Gets the current server time.
    /// </summary>
    public string SessionServerTimeText => _serverSession.SessionServerTimeText;

    /// <summary>
    /// Gets the managed accounts.
    /// </summary>
    public string SessionAccountsText => _serverSession.SessionAccountsText;

    /// <summary>
    /// Gets the next valid order identifier.
    /// </summary>
    public string SessionNextOrderIdText => _serverSession.SessionNextOrderIdText;

    /// <summary>
    /// Bounds for the request rate slider. They match the clamp in ConvertRateToInterval and
    /// ConvertIntervalToRate.
    /// </summary>
    public double IbRequestRateMinimumSeconds => 0.1d;

    public double IbRequestRateMaximumSeconds => 2.5d;

    /// <summary>
    /// Formats the rate with at most two decimals in invariant culture, for example 0.4 gives "0.4
    /// req/s" and 1.25 gives "1.25 req/s".
    /// </summary>
    public string IbRequestRateLabel =>
        IbRequestRateSeconds.ToString("0.##", CultureInfo.InvariantCulture) + " req/s";

    public bool IsConnectionEditorOpen => _serverSession.IsConnectionEditorOpen;

    public string ConnectionEditorTitle => _serverSession.ConnectionEditorTitle;

    public string ConnectionEditorNameText
    {
        get => _serverSession.ConnectionEditorNameText;
        set => _serverSession.ConnectionEditorNameText = value;
    }

    public string ConnectionEditorHostText
    {
        get => _serverSession.ConnectionEditorHostText;
        set => _serverSession.ConnectionEditorHostText = value;
    }

    public string ConnectionEditorPortText
    {
        get => _serverSession.ConnectionEditorPortText;
        set => _serverSession.ConnectionEditorPortText = value;
    }

    public string ConnectionEditorClientIdText
    {
        get => _serverSession.ConnectionEditorClientIdText;
        set => _serverSession.ConnectionEditorClientIdText = value;
    }

    public string ConnectionEditorErrorText => _serverSession.ConnectionEditorErrorText;

    /// <summary>
    /// Gets the connect command.
    /// </summary>
    public IAsyncRelayCommand ConnectCommand { get; }

    /// <summary>
    /// Gets the disconnect command.
    /// </summary>
    public IAsyncRelayCommand DisconnectCommand { get; }

    /// <summary>
    /// Gets the search command.
    /// </summary>
    public IAsyncRelayCommand SearchCommand { get; }

    /// <summary>
    /// Gets the click command for workspace panels.
    /// </summary>
    public IRelayCommand<InstrumentCardViewModel?> SelectInstrumentCommand { get; }

    /// <summary>
    /// Gets the command that copies the selected search result into the watchlist.
    /// </summary>
    public IAsyncRelayCommand AddSelectedSearchResultCommand { get; }

    /// <summary>
    /// Gets the command that removes the selected panel from the workspace.
    /// </summary>
    public IAsyncRelayCommand RemoveSelectedInstrumentCommand { get; }

    /// <summary>
    /// Gets the command that applies a preset appearance theme.
    /// </summary>
    public IAsyncRelayCommand<AppearanceThemeOption?> ApplyAppearancePresetCommand { get; }

    /// <summary>
    /// Gets the command that selects a right-hand inspector tab.
    /// </summary>
    public IRelayCommand<string?> SelectToolTabCommand { get; }

    /// <summary>
    /// Gets the command that selects a settings sub-tab.
    /// </summary>
    public IRelayCommand<string?> SelectSettingsTabCommand { get; }

    /// <summary>
    /// Gets the command that toggles the bottom tool pane.
    /// </summary>
    public IRelayCommand ToggleToolPaneCommand { get; }

    /// <summary>
    /// Gets the command that increases workspace zoom.
    /// </summary>
    public IRelayCommand ZoomInWorkspaceCommand { get; }

    /// <summary>
    /// Gets the command that decreases workspace zoom.
    /// </summary>
    public IRelayCommand ZoomOutWorkspaceCommand { get; }

    /// <summary>
    /// Gets the command that resets workspace zoom.
    /// </summary>
    public IRelayCommand ResetWorkspaceZoomCommand { get; }

    /// <summary>
    /// Gets the command that resets panel positions only.
    /// </summary>
    public IAsyncRelayCommand ResetPanelPositionsCommand { get; }

    /// <summary>
    /// Gets the command that removes a market pulse item from the layout.
    /// </summary>
    public IAsyncRelayCommand<MarketPulseItemViewModel?> RemoveMarketPulseItemCommand { get; }

    /// <summary>
    /// Gets the command that opens an empty server connection editor.
    /// </summary>
    public IRelayCommand NewServerConnectionCommand { get; }

    /// <summary>
    /// Gets the command that edits the selected server connection.
    /// </summary>
    public IRelayCommand EditServerConnectionCommand { get; }

    /// <summary>
    /// Gets the command that deletes the selected server connection.
    /// </summary>
    public IRelayCommand DeleteServerConnectionCommand { get; }

    /// <summary>
    /// Gets the command that saves the current server connection editor.
    /// </summary>
    public IRelayCommand SaveServerConnectionCommand { get; }

    /// <summary>
    /// Gets the command that closes the connection editor.
    /// </summary>
    public IRelayCommand CancelServerConnectionCommand { get; }

    public IAsyncRelayCommand TestSelectedInstrumentVoiceCommand { get; }

    public IAsyncRelayCommand<AudioSoundOptionViewModel?> TestSelectedInstrumentSoundCommand { get; }

    public IAsyncRelayCommand<AudioSoundOptionViewModel?> ChooseSelectedInstrumentSoundCommand { get; }

    public IAsyncRelayCommand<WorkspaceAudioSoundOptionViewModel?> ChooseWorkspaceAudioSoundCommand { get; }

    /// <summary>
    /// Gets the current workspace zoom label.
    /// </summary>
    public string WorkspaceZoomLabel => $"{WorkspaceZoom * 100d:0}%";

    /// <summary>
    /// Gets or sets the height of the bottom diagnostics pane.
    /// </summary>
    public double ToolPaneHeight
    {
        get => _toolPane.ToolPaneHeight;
        set => _toolPane.ToolPaneHeight = value;
    }

    /// <summary>
    /// Gets or sets whether the bottom diagnostics pane is collapsed.
    /// </summary>
    public bool ToolPaneCollapsed
    {
        get => _toolPane.ToolPaneCollapsed;
        set => _toolPane.ToolPaneCollapsed = value;
    }

    /// <summary>
    /// Gets or sets the currently selected inspector tab.
    /// </summary>
    public string SelectedToolTab
    {
        get => _toolPane.SelectedToolTab;
        set => _toolPane.SelectedToolTab = value;
    }

    /// <summary>
    /// Gets or sets the selected settings drawer tab.
    /// </summary>
    public string SelectedSettingsTab
    {
        get => _toolPane.SelectedSettingsTab;
        set => _toolPane.SelectedSettingsTab = value;
    }

    /// <summary>
    /// Gets or sets whether the server settings umbrella uses the compact stacked layout.
    /// </summary>
    public bool CompactServerSettingsLayout
    {
        get => _toolPane.CompactServerSettingsLayout;
        set => _toolPane.CompactServerSettingsLayout = value;
    }

    /// <summary>
    /// Gets whether the bottom diagnostics pane is expanded.
    /// </summary>
    public bool ToolPaneExpanded => _toolPane.ToolPaneExpanded;

    /// <summary>
    /// Gets the bottom pane state label.
    /// </summary>
    public string ToolPaneStateText => _toolPane.ToolPaneStateText;

    /// <summary>
    /// Gets the description of the tool-pane height.
    /// </summary>
    public string ToolPaneHeightLabel => _toolPane.ToolPaneHeightLabel;

    /// <summary>
    /// Volume runs from 0 to 100, so 80 is shown as "80%".
    /// </summary>
    public string AudioVolumeLabel => $"{AudioVolume:0}%";

    public bool AudioMarketEventsEnabled
    {
        get => _layout.Audio.MarketEventsEnabled;
        // These workspace audio setters rebuild the audio record and route it through
        // ApplyAudioSettings, which normalizes it, refreshes the cue coordinator, raises change
        // events and saves only after initialization.
        set => ApplyAudioSettings(_layout.Audio with { MarketEventsEnabled = value }, persist: _initialized);
    }

    public string AudioMarketEventSoundPath
    {
        get => _layout.Audio.MarketEventSoundPath;
        // A null path from the view is stored as an empty string.
        set => ApplyAudioSettings(_layout.Audio with { MarketEventSoundPath = value ?? string.Empty }, persist: _initialized);
    }

    public bool AudioMarketAlertsEnabled
    {
        get => _layout.Audio.MarketAlertsEnabled;
        set => ApplyAudioSettings(_layout.Audio with { MarketAlertsEnabled = value }, persist: _initialized);
    }

    public string AudioMarketAlertSoundPath
    {
        get => _layout.Audio.MarketAlertSoundPath;
        set => ApplyAudioSettings(_layout.Audio with { MarketAlertSoundPath = value ?? string.Empty }, persist: _initialized);
    }

    public bool AudioMarketBellEnabled
    {
        get => _layout.Audio.MarketBellEnabled;
        set => ApplyAudioSettings(_layout.Audio with { MarketBellEnabled = value }, persist: _initialized);
    }

    public string AudioMarketBellSoundPath
    {
        get => _layout.Audio.MarketBellSoundPath;
        set => ApplyAudioSettings(_layout.Audio with { MarketBellSoundPath = value ?? string.Empty }, persist: _initialized);
    }

    /// <summary>
    /// Generates SelectedInstrument. Its change hook, OnSelectedInstrumentChanged, refreshes
    /// commands, the detail pane and the summary.
    /// </summary>
    [ObservableProperty]
    private InstrumentCardViewModel? selectedInstrument;

    /// <summary>
    /// Starts unset and is assigned by InitializeAsync. OnSelectedTimeZoneChanged may replace a
    /// selection with a fallback option.
    /// </summary>
    [ObservableProperty]
    private TimeZoneOptionViewModel selectedTimeZone = default!;

    /// <summary>
    /// Gets the workspace surface width.
    /// </summary>
    public double WorkspaceCanvasWidth => _workspaceCanvas.CanvasWidth;

    /// <summary>
    /// Gets the workspace surface height.
    /// </summary>
    public double WorkspaceCanvasHeight => _workspaceCanvas.CanvasHeight;

    public bool IsSelectionToolActive => _toolPane.IsSelectionToolActive;

    public bool IsSearchToolActive => _toolPane.IsSearchToolActive;

    public bool IsDiagnosticsToolActive => _toolPane.IsDiagnosticsToolActive;

    public bool IsOperationsToolActive => _toolPane.IsOperationsToolActive;

    public bool IsSettingsToolActive => _toolPane.IsSettingsToolActive;

    public bool IsAppearanceSettingsActive => _toolPane.IsAppearanceSettingsActive;

    public bool IsWorkspaceSettingsActive => _toolPane.IsWorkspaceSettingsActive;

    public bool IsAudioSettingsActive => _toolPane.IsAudioSettingsActive;

    public bool IsServerSettingsActive => _toolPane.IsServerSettingsActive;

    public string ServerSettingsColumnDefinitions => _toolPane.ServerSettingsColumnDefinitions;

    public string ServerSettingsRowDefinitions => _toolPane.ServerSettingsRowDefinitions;

    public int ServerSessionColumn => _toolPane.ServerSessionColumn;

    public int ServerSessionRow => _toolPane.ServerSessionRow;
    /// <summary>
    /// Gets the title of the selected instrument.
    /// </summary>
    public string SelectedInstrumentTitle => _selectedDetail.Title;

    public string SelectedInstrumentSummary => _selectedDetail.Summary;

    public string SelectedInstrumentStatusBadgeText => _selectedDetail.StatusBadgeText;

    public string SelectedInstrumentStatusBadgeBackground => _selectedDetail.StatusBadgeBackground;

    public string SelectedInstrumentStatusBadgeForeground => _selectedDetail.StatusBadgeForeground;

    public string SelectedInstrumentStatusBadgeToolTip => _selectedDetail.StatusBadgeToolTip;

    public string SelectedInstrumentFeeds => _selectedDetail.Feeds;

    public IReadOnlyList<FeedStatusRowViewModel> SelectedInstrumentFeedRows => _selectedDetail.FeedRows;

    public bool SelectedInstrumentBenchmarkVisible => _selectedDetail.BenchmarkVisible;

    public string SelectedInstrumentBenchmarkStatusText => _selectedDetail.BenchmarkStatusText;

    public string SelectedInstrumentBenchmarkDisplayText => _selectedDetail.BenchmarkDisplayText;

    public string SelectedInstrumentBenchmarkModeText => _selectedDetail.BenchmarkModeText;

    public string SelectedInstrumentBenchmarkSourceBase100Text => _selectedDetail.BenchmarkSourceBase100Text;

    public string SelectedInstrumentBenchmarkBase100Text => _selectedDetail.BenchmarkBase100Text;

    public string SelectedInstrumentBenchmarkDeltaText => _selectedDetail.BenchmarkDeltaText;

    public string SelectedInstrumentBenchmarkDetailText => _selectedDetail.BenchmarkDetailText;

    public string SelectedInstrumentLastText => _selectedDetail.LastText;

    public string SelectedInstrumentDeltaText => _selectedDetail.DeltaText;

    public string SelectedInstrumentVolumeText => _selectedDetail.VolumeText;

    public string SelectedInstrumentVolumeRateText => _selectedDetail.VolumeRateText;

    public string SelectedInstrumentBidSizeText => _selectedDetail.BidSizeText;

    public string SelectedInstrumentBidPriceText => _selectedDetail.BidPriceText;

    public string SelectedInstrumentAskPriceText => _selectedDetail.AskPriceText;

    public string SelectedInstrumentAskSizeText => _selectedDetail.AskSizeText;

    public string SelectedInstrumentFiveSecondBars => _selectedDetail.FiveSecondBars;

    public string SelectedInstrumentLowText => _selectedDetail.LowText;

    public string SelectedInstrumentHighText => _selectedDetail.HighText;

    public string SelectedInstrumentRangeStripText => _selectedDetail.RangeStripText;

    public string SelectedInstrumentBrokerMessage => _selectedDetail.BrokerMessage;

    public string SelectedInstrumentTrades => _selectedDetail.Trades;

    public string SelectedInstrumentDepth => _selectedDetail.Depth;

    public AudioSoundOptionViewModel PriceMoveSoundTestOption => SelectedInstrumentSoundTestOptions[0];

    public AudioSoundOptionViewModel QuantityMoveSoundTestOption => SelectedInstrumentSoundTestOptions[1];

    public AudioSoundOptionViewModel NewHighSoundTestOption => SelectedInstrumentSoundTestOptions[2];

    public AudioSoundOptionViewModel NewLowSoundTestOption => SelectedInstrumentSoundTestOptions[3];

    public WorkspaceAudioSoundOptionViewModel MarketEventSoundOption => WorkspaceAudioSoundOptions[0];

    public WorkspaceAudioSoundOptionViewModel MarketAlertSoundOption => WorkspaceAudioSoundOptions[1];

    public WorkspaceAudioSoundOptionViewModel MarketBellSoundOption => WorkspaceAudioSoundOptions[2];

    public bool SelectedInstrumentTapeEnabled
    {
        get => _selectedDetail.TapeEnabled;
        set
        {
            // The sync flag is true while ApplySelectedInstrumentTapeEnabledAsync writes the
            // detail value itself, and the equality test skips saves that change nothing. The
            // async work is not awaited and catches its own exceptions.
            if (_syncingSelectedTapeEnabled || _selectedDetail.TapeEnabled == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentTapeEnabledAsync(value);
        }
    }

    public bool SelectedInstrumentTrendPanelEnabled
    {
        get => _selectedDetail.TrendPanelEnabled;
        set
        {
            if (_syncingSelectedTrendPanelEnabled || _selectedDetail.TrendPanelEnabled == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentTrendPanelEnabledAsync(value);
        }
    }

    public bool SelectedInstrumentChartPanelEnabled
    {
        get => _selectedDetail.ChartPanelEnabled;
        set
        {
            if (_syncingSelectedChartPanelEnabled || _selectedDetail.ChartPanelEnabled == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentChartPanelEnabledAsync(value);
        }
    }

    public TapeDisplayModeOptionViewModel? SelectedInstrumentTapeDisplayMode
    {
        // Maps the detail's stored mode back to its option. The setter starts an unawaited save
        // for a real change and ignores null.
        get => SelectedInstrumentTapeDisplayModeOptions.FirstOrDefault(option => option.Mode == _selectedDetail.TapeDisplayMode);
        set
        {
            if (value is null || _syncingSelectedTapeDisplayMode || _selectedDetail.TapeDisplayMode == value.Mode)
            {
                return;
            }

            _ = ApplySelectedInstrumentTapeDisplayModeAsync(value.Mode);
        }
    }

    public ChartBarIntervalOptionViewModel? SelectedInstrumentChartBarInterval
    {
        // An interval not present in the option list reads as null.
        get => SelectedInstrumentChartBarIntervalOptions.FirstOrDefault(option => option.Interval == _selectedDetail.ChartBarInterval);
        set
        {
            if (value is null || _syncingSelectedChartBarInterval || _selectedDetail.ChartBarInterval == value.Interval)
            {
                return;
            }

            _ = ApplySelectedInstrumentChartBarIntervalAsync(value.Interval);
        }
    }

    public bool SelectedInstrumentChartVolumeEnabled
    {
        get => _selectedDetail.ChartVolumeEnabled;
        set
        {
            if (_syncingSelectedChartVolumeEnabled || _selectedDetail.ChartVolumeEnabled == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentChartVolumeEnabledAsync(value);
        }
    }

    public bool SelectedInstrumentDepthEnabled
    {
        get => _selectedDetail.DepthEnabled;
        set
        {
            if (_syncingSelectedDepthEnabled || _selectedDetail.DepthEnabled == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentDepthEnabledAsync(value);
        }
    }

    /// <summary>
    /// Also false when no card is selected, even if the detail still reports the toggle as enabled.
    /// </summary>
    public bool SelectedInstrumentDepthToggleEnabled =>
        HasSelectedInstrument && _selectedDetail.DepthToggleEnabled;

    public SpeechVoiceViewModel? DefaultSpeechVoice
    {
        // Resolves the stored voice id against the loaded voices. It is null for an empty or
        // unknown id and before the voices have loaded.
        get => ResolveVoice(_layout.Audio.DefaultVoiceId);
        set
        {
            // Choosing no voice stores an empty id.
            var voiceId = value?.Id ?? string.Empty;
            if (string.Equals(_layout.Audio.DefaultVoiceId, voiceId, StringComparison.Ordinal))
            {
                return;
            }

            // persist is true here, but ApplyAudioSettings still saves only after initialization.
            ApplyAudioSettings(_layout.Audio with { DefaultVoiceId = voiceId }, persist: true);
        }
    }

    public VoiceModeOptionViewModel? SelectedInstrumentVoiceMode
    {
        // The setter hands off to ApplySelectedInstrumentVoiceModeAsync, which may also turn on
        // master audio and speak a test phrase.
        get => SelectedInstrumentVoiceModeOptions.FirstOrDefault(option => option.Mode == _selectedDetail.VoiceMode);
        set
        {
            if (value is null || _selectedDetail.VoiceMode == value.Mode)
            {
                return;
            }

            _ = ApplySelectedInstrumentVoiceModeAsync(value.Mode);
        }
    }

    public VoiceValueModeOptionViewModel? SelectedInstrumentVoiceValueMode
    {
        get => SelectedInstrumentVoiceValueModeOptions.FirstOrDefault(option => option.Mode == _selectedDetail.VoiceValueMode);
        set
        {
            if (value is null || _selectedDetail.VoiceValueMode == value.Mode)
            {
                return;
            }

            // The update lambda captures value and is applied to the selected card's audio
            // preferences inside ApplySelectedInstrumentAudioAsync.
            _ = ApplySelectedInstrumentAudioAsync(audio => audio with
            {
                Voice = audio.Voice with { ValueMode = value.Mode }
            }, "voice value updated");
        }
    }

    public SpeechVoiceViewModel? SelectedInstrumentVoice
    {
        get => ResolveVoice(_selectedDetail.VoiceId);
        set
        {
            // An empty id means no instrument-specific voice.
            var voiceId = value?.Id ?? string.Empty;
            if (string.Equals(_selectedDetail.VoiceId, voiceId, StringComparison.Ordinal))
            {
                return;
            }

            _ = ApplySelectedInstrumentAudioAsync(audio => audio with
            {
                Voice = audio.Voice with { VoiceId = voiceId }
            }, "voice updated");
        }
    }

    public int SelectedInstrumentVoiceTimerSeconds
    {
        get => _selectedDetail.VoiceTimerSeconds;
        set
        {
            // Clamped before comparing, so 0 becomes 1 and 5000 becomes 3600. Typing 5000 while
            // 3600 is stored saves nothing.
            var normalized = Math.Clamp(value, 1, 3600);
            if (_selectedDetail.VoiceTimerSeconds == normalized)
            {
                return;
            }

            _ = ApplySelectedInstrumentAudioAsync(audio => audio with
            {
                Voice = audio.Voice with { TimerSeconds = normalized }
            }, "voice timer updated");
        }
    }

    public bool SelectedInstrumentVoiceIncludeInstrumentName
    {
        get => _selectedDetail.VoiceIncludeInstrumentName;
        set
        {
            if (_selectedDetail.VoiceIncludeInstrumentName == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentAudioAsync(audio => audio with
            {
                Voice = audio.Voice with { IncludeInstrumentName = value }
            }, "voice option updated");
        }
    }

    public bool SelectedInstrumentVoiceIncludeUnit
    {
        get => _selectedDetail.VoiceIncludeUnit;
        set
        {
            if (_selectedDetail.VoiceIncludeUnit == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentAudioAsync(audio => audio with
            {
                Voice = audio.Voice with { IncludeUnit = value }
            }, "voice option updated");
        }
    }

    public int SelectedInstrumentVoiceIntegerDigitsToDrop
    {
        get => _selectedDetail.VoiceIntegerDigitsToDrop;
        set
        {
            // Kept between 0 and 5; for example 9 is stored as 5.
            var normalized = Math.Clamp(value, 0, 5);
            if (_selectedDetail.VoiceIntegerDigitsToDrop == normalized)
            {
                return;
            }

            _ = ApplySelectedInstrumentAudioAsync(audio => audio with
            {
                Voice = audio.Voice with { IntegerDigitsToDrop = normalized }
            }, "voice format updated");
        }
    }

    public int SelectedInstrumentVoiceFractionDigitsToSpeak
    {
        get => _selectedDetail.VoiceFractionDigitsToSpeak;
        set
        {
            // Kept between 0 and 3; for example -1 is stored as 0.
            var normalized = Math.Clamp(value, 0, 3);
            if (_selectedDetail.VoiceFractionDigitsToSpeak == normalized)
            {
                return;
            }

            _ = ApplySelectedInstrumentAudioAsync(audio => audio with
            {
                Voice = audio.Voice with { FractionDigitsToSpeak = normalized }
            }, "voice format updated");
        }
    }

    public bool SelectedInstrumentPriceMoveSoundEnabled
    {
        get => _selectedDetail.PriceMoveSoundEnabled;
        // The sound setters from here on have no equality check, so every assignment from the view
        // saves preferences, even when the value is unchanged.
        set => _ = ApplySelectedInstrumentAudioAsync(audio => audio with
        {
            Sounds = audio.Sounds with { PriceMoveEnabled = value }
        }, "price sound updated");
    }

    public string SelectedInstrumentPriceMoveSoundPath
    {
        get => _selectedDetail.PriceMoveSoundPath;
        set => _ = ApplySelectedInstrumentAudioAsync(audio => audio with
        {
            Sounds = audio.Sounds with { PriceMovePath = value ?? string.Empty }
        }, "price sound updated");
    }

    public bool SelectedInstrumentQuantityMoveSoundEnabled
    {
        get => _selectedDetail.QuantityMoveSoundEnabled;
        set => _ = ApplySelectedInstrumentAudioAsync(audio => audio with
        {
            Sounds = audio.Sounds with { QuantityMoveEnabled = value }
        }, "quantity sound updated");
    }

    public string SelectedInstrumentQuantityMoveSoundPath
    {
        get => _selectedDetail.QuantityMoveSoundPath;
        set => _ = ApplySelectedInstrumentAudioAsync(audio => audio with
        {
            Sounds = audio.Sounds with { QuantityMovePath = value ?? string.Empty }
        }, "quantity sound updated");
    }

    public bool SelectedInstrumentNewHighSoundEnabled
    {
        get => _selectedDetail.NewHighSoundEnabled;
        set => _ = ApplySelectedInstrumentAudioAsync(audio => audio with
        {
            Sounds = audio.Sounds with { NewHighEnabled = value }
        }, "high sound updated");
    }

    public string SelectedInstrumentNewHighSoundPath
    {
        get => _selectedDetail.NewHighSoundPath;
        set => _ = ApplySelectedInstrumentAudioAsync(audio => audio with
        {
            Sounds = audio.Sounds with { NewHighPath = value ?? string.Empty }
        }, "high sound updated");
    }

    public bool SelectedInstrumentNewLowSoundEnabled
    {
        get => _selectedDetail.NewLowSoundEnabled;
        set => _ = ApplySelectedInstrumentAudioAsync(audio => audio with
        {
            Sounds = audio.Sounds with { NewLowEnabled = value }
        }, "low sound updated");
    }

    public string SelectedInstrumentNewLowSoundPath
    {
        get => _selectedDetail.NewLowSoundPath;
        set => _ = ApplySelectedInstrumentAudioAsync(audio => audio with
        {
            Sounds = audio.Sounds with { NewLowPath = value ?? string.Empty }
        }, "low sound updated");
    }

    /// <summary>
    /// Gets whether a workspace instrument is selected.
    /// </summary>
    public bool HasSelectedInstrument => SelectedInstrument is not null;

    /// <summary>
    /// Loads the stored layout and waits for runtime initialization to finish.
    /// </summary>
    public async Task InitializeAsync()
    {
        // The initialization workflow decides from _initialized whether to run, so a second call
        // after success returns without reloading.
        if (!_initialization.ShouldInitialize(_initialized))
        {
            return;
        }

        // Loaded first because every step below reads _layout.
        _layout = await _workspaceService.LoadLayoutAsync();
        _workspaceCanvas.ApplyItems(_layout.Items);
        WorkspaceTitle = _initialization.ResolveWorkspaceTitle(_layout);
        _serverSession.ApplyOptions(_layout.Connection, _layout.ConnectionProfiles);
        // These setters run while _initialized is still false, so their change handlers update the
        // UI without saving the layout again.
        SelectedAppearanceTheme = AppearanceThemeOption.Resolve(_layout.Theme);
        DynamicAppearanceEnabled = _layout.DynamicAppearance;
        QuoteLegendVisible = _layout.QuoteLegendVisible;
        // The logging flag is read straight from _layout, so it needs an explicit notification
        // after the load.
        OnPropertyChanged(nameof(PerformanceRuntimeLoggingEnabled));
        _appearance.HighlightMode = _layout.QuoteHighlightMode;
        QuoteHighlightDurationMs = _layout.QuoteHighlightDurationMs;
        // persist is false: the loaded audio settings are being displayed, not changed.
        ApplyAudioSettings(_layout.Audio, persist: false);
        _marketPulse.ApplyLayout(_layout.MarketPulse);
        // Voices must be loaded before voice selections can resolve. LoadSpeechVoicesAsync raises
        // the voice properties again when it finishes.
        await LoadSpeechVoicesAsync();
        WorkspaceZoom = _layout.Window.WorkspaceZoom;
        _toolPane.ApplyWindowLayout(_layout.Window);
        // Syncs the request rate controls and pushes the normalized settings to the service before
        // it is initialized.
        ApplyOperationSettingsToUi(_layout.Operations);
        SelectedTimeZone = TimeZoneOptionViewModel.Resolve(
            AvailableTimeZones,
            _layout.Window.DisplayTimeZoneId);

        // The service is initialized only after the UI state from the layout is in place. Its
        // snapshots are read right after.
        await _workspaceService.InitializeAsync();
        var layoutChanged = false;
        // Every snapshot state feeds market pulse. System instruments stop there and get no
        // workspace card.
        foreach (var state in _workspaceService.GetRuntimeSnapshot())
        {
            _marketPulse.ApplyRuntime(state);
            if (!state.IsSystemInstrument)
            {
                // Uses the default refreshAggregateUi of true. The result is true only when a new
                // layout entry was created, which is why a save may be needed below.
                layoutChanged |= UpsertCard(state);
            }
        }

        foreach (var entry in _workspaceService.GetDiagnosticsSnapshot())
        {
            InsertDiagnosticEntry(entry);
        }

        foreach (var operation in _workspaceService.GetOperationsSnapshot())
        {
            UpsertOperationEntry(operation);
        }

        // Listeners start after the snapshots have been applied. Later updates arrive through
        // these loops and are dispatched to the UI thread.
        _listenerLifecycle.Start(
            ListenRuntimeAsync,
            ListenSessionAsync,
            ListenDiagnosticsAsync,
            ListenOperationsAsync);
        // The background loops are started without being awaited. Each one ends on cancellation of
        // its token in DisposeAsync.
        _ = RunAudioTimerAsync(_audioTimerCancellation.Token);
        _ = RunServerClockAsync(_clockCancellation.Token);
        _ = RunUiDispatcherProbeAsync(_clockCancellation.Token);
        _ = RunRuntimeTraceHeartbeatAsync(_clockCancellation.Token);
        RefreshSessionDetails();
        StatusMessage = _initialization.ReadyStatusMessage;
        RefreshWorkspaceSummary();
        UpdateWorkspaceCanvasBounds();
        // Set only after everything above has run, so handlers fired during initialization do not
        // persist the layout.
        _initialized = true;
        TraceRuntime("app", "initialized", "Info", "Main window initialized.", new
        {
            instruments = Instruments.Count,
            diagnostics = Diagnostics.Count,
            operations = Operations.Count,
        });

        // Saves once more when the snapshot pass created new layout entries for cards.
        if (_initialization.ShouldPersistLayoutAfterSnapshot(layoutChanged))
        {
            await PersistLayoutOnlyAsync();
        }

        // The decision uses the attempted flag, the AutoConnect setting and the current session
        // state. The attempted flag may be set even when no connect follows.
        var autoConnectDecision = _initialization.EvaluateAutoConnect(
            _autoConnectAttempted,
            AutoConnect,
            _workspaceService.Session.State);
        if (autoConnectDecision.ShouldMarkAttempted)
        {
            _autoConnectAttempted = true;
        }

        if (autoConnectDecision.ShouldConnect)
        {
            await ConnectAsync();
        }
    }

    /// <summary>
    /// Applies saved window width, height, and position to the hosting window.
    /// </summary>
    /// <param name="window">Window that will receive the saved layout.</param>
    public void ApplyWindowLayout(Avalonia.Controls.Window window)
    {
        // Each part of the placement is optional. Only the values the workflow returns are
        // applied, and maximizing comes last.
        var placement = _windowPlacement.Apply(_layout.Window);
        if (placement.Width is { } width)
        {
            window.Width = width;
        }

        if (placement.Height is { } height)
        {
            window.Height = height;
        }

        if (placement.Position is { } position)
        {
            window.Position = new Avalonia.PixelPoint(position.X, position.Y);
        }

        if (placement.ShouldMaximize)
        {
            window.WindowState = Avalonia.Controls.WindowState.Maximized;
        }
    }

    /// <summary>
    /// Updates workspace surface bounds for the central panel canvas.
    /// </summary>
    public void SetWorkspaceViewportSize(double width, double height)
    {
        // Canvas bounds depend on the viewport, so they are recomputed after every size change.
        _workspaceCanvas.SetViewportSize(width, height);
        UpdateWorkspaceCanvasBounds();
    }

    /// <summary>
    /// Same effect as SyncToolPaneHeightFromView.
    /// </summary>
    public void SetToolPaneHeightFromView(double height)
    {
        SyncToolPaneHeightFromView(height);
    }

    public void SyncToolPaneHeightFromView(double height)
    {
        _toolPane.SyncHeightFromView(height);
    }

    public void SetToolPaneContentWidth(double width)
    {
        _toolPane.SetContentWidth(width);
    }

    public void ShowChart(InstrumentCardViewModel card, string engine)
    {
        engine = "lightweight";
        // Remembers the card for SwitchChartEngine, opens the chart pane and also selects the card
        // so the detail drawer follows the chart.
        activeChartInstrument = card;
        ChartPaneEngine = engine;
        ChartPaneTitle = $"{card.PanelTitle} · Lightweight Charts";
        ChartPaneVisible = true;
        SelectInstrument(card);
    }

    public void SwitchChartEngine(string engine)
    {
        if (activeChartInstrument is null)
        {
            return;
        }

        // Reopens the pane for the same card through ShowChart.
        ShowChart(activeChartInstrument, engine);
    }

    public void CloseChartPane()
    {
        ChartPaneVisible = false;
    }

    public async Task<HistoricalRealtimeBarBackfillResult> BackfillChartAsync(
        InstrumentCardViewModel card)
    {
        // Asks for one hour of 5-second trade bars ending now, outside regular trading hours as
        // well, in the display time zone.
        var request = new HistoricalRealtimeBarBackfillRequest
        {
            InstrumentKey = card.Instrument.StableKey,
            EndTimestampUtc = DateTimeOffset.UtcNow,
            Duration = ChartHistoricalBackfillDuration,
            BarSize = "5 secs",
            WhatToShow = "TRADES",
            UseRegularTradingHours = false,
            TimeZoneId = ResolveDisplayTimeZone().Id,
            Reason = "chart-backfill"
        };

        var result = await _workspaceService.BackfillHistoricalRealtimeBarsAsync(
            card.Instrument,
            request);
        // The summary refresh here is throttled to once per second by
        // RefreshWorkspaceSummaryForRuntimeFlush.
        StatusMessage = result.Message;
        RefreshWorkspaceSummaryForRuntimeFlush();
        return result;
    }

    public async Task<IReadOnlyList<RealtimeBarSnapshot>> LoadChartHistoryAsync(
        InstrumentCardViewModel card)
    {
        // Tries the local archive first, for the 18 hours before now, with at most
        // ChartHistoryMaxBars bars.
        var endUtc = DateTimeOffset.UtcNow;
        var bars = await _workspaceService.LoadArchivedRealtimeBarsAsync(
            card.Instrument,
            endUtc - TimeSpan.FromHours(18),
            endUtc,
            ChartHistoryMaxBars);
        if (bars.Count > 0)
        {
            StatusMessage = $"{card.PanelTitle}: loaded {bars.Count} archived 5 sec bars.";
            return bars;
        }

        // With no archived bars and a connected broker, it falls back to a one-hour backfill and
        // returns the bars from that.
        if (_workspaceService.Session.State == BrokerConnectionState.Connected)
        {
            var backfill = await BackfillChartAsync(card);
            return backfill.Bars;
        }

        // Disconnected with an empty archive: returns an empty list and tells the user how to get
        // data.
        StatusMessage = $"{card.PanelTitle}: no archived chart bars; connect broker or use BF to backfill.";
        return [];
    }

    /// <summary>
    /// Notifies the view model that a workspace panel has started dragging.
    /// </summary>
    /// <param name="card">Dragged panel.</param>
    public void BeginPanelDrag(InstrumentCardViewModel card)
    {
        // Begin, Preview, Cancel and Complete each return a result saying what to apply;
        // ApplyPanelDragResult acts on it.
        ApplyPanelDragResult(card, _panelDrag.Begin(card));
    }

    /// <summary>
    /// Updates the in-memory preview position during a drag operation.
    /// </summary>
    /// <param name="card">Dragged panel.</param>
    /// <param name="x">Preview x coordinate.</param>
    /// <param name="y">Preview y coordinate.</param>
    public void UpdatePanelPreviewPosition(InstrumentCardViewModel card, double x, double y)
    {
        // The preview position is moved only when the drag workflow accepts the update. The layout
        // document is not changed until CompletePanelDragAsync.
        var result = _panelDrag.Preview(card);
        if (result.ShouldApply)
        {
            card.SetCanvasPosition(x, y);
        }

        ApplyPanelDragResult(card, result);
    }

    /// <summary>
    /// Cancels a panel drag and restores the last committed position.
    /// </summary>
    /// <param name="card">Dragged panel.</param>
    public void CancelPanelDrag(InstrumentCardViewModel card)
    {
        ApplyPanelDragResult(card, _panelDrag.Cancel(card));
    }

    /// <summary>
    /// Commits the final panel position and persists the layout.
    /// </summary>
    /// <param name="card">Dragged panel.</param>
    /// <param name="targetX">Target x coordinate.</param>
    /// <param name="targetY">Target y coordinate.</param>
    public async Task CompletePanelDragAsync(InstrumentCardViewModel card, double targetX, double targetY)
    {
        // A completion the workflow rejects leaves both the card and the layout untouched.
        var result = _panelDrag.Complete(card);
        if (!result.ShouldApply)
        {
            return;
        }

        // The canvas decides the final position from the requested target and the placement scan
        // width. The card is then moved to the returned point, not to the raw target.
        var clampedPosition = _workspaceCanvas.MoveTwsItem(
            card.Instrument.StableKey,
            targetX,
            targetY,
            GetPlacementScanWidth());
        // The canvas items are copied into the layout before any save, so the save stores the
        // dropped position.
        _layout = _layout with { Items = _workspaceCanvas.Items.ToList() };
        card.SetCanvasPosition(clampedPosition.X, clampedPosition.Y);
        if (result.ZIndex is { } zIndex)
        {
            card.ZIndex = zIndex;
        }
        if (result.ShouldUpdateCanvasBounds)
        {
            UpdateWorkspaceCanvasBounds();
        }
        if (result.ShouldPersistLayout)
        {
            await PersistLayoutOnlyAsync();
        }
        if (result.HasStatusMessage)
        {
            StatusMessage = result.StatusMessage!;
        }
        if (result.ShouldRefreshSummary)
        {
            RefreshWorkspaceSummary();
        }
    }

    /// <summary>
    /// Persists the current window size and position without changing the stored watchlist.
    /// </summary>
    /// <param name="window">Window to snapshot.</param>
    public async Task PersistWindowStateAsync(Avalonia.Controls.Window window)
    {
        // The rest of the layout is rebuilt from the current UI first, so the window values below
        // are applied on top of current settings.
        RefreshLayoutConfiguration();
        _layout = _layoutConfiguration.ApplyWindowState(
            _layout,
            window.Width,
            window.Height,
            window.Position.X,
            window.Position.Y,
            window.WindowState == Avalonia.Controls.WindowState.Maximized);

        // Saves both the layout and the watchlist built from the current cards, unlike
        // PersistLayoutOnlyAsync, which writes the layout alone.
        await _persistence.PersistWindowStateAsync(
            _layout,
            _instrumentCards.BuildWatchlist(),
            layout => _workspaceService.SaveLayoutAsync(layout),
            watchlist => _workspaceService.SaveWatchlistAsync(watchlist));
    }

    public async ValueTask DisposeAsync()
    {
        // Timers and listeners are stopped before the service is disconnected, so no loop keeps
        // reading from a service that is being torn down.
        await _clockCancellation.CancelAsync();
        _clockCancellation.Dispose();
        await _audioTimerCancellation.CancelAsync();
        _audioTimerCancellation.Dispose();
        await _listenerLifecycle.DisposeAsync();
        // Detached from the market pulse child.
        _marketPulse.PropertyChanged -= OnMarketPulsePropertyChanged;
        try
        {
            // Disconnects unless already disconnected. The finally block disposes the service even
            // if the disconnect throws.
            if (_workspaceService.Session.State != BrokerConnectionState.Disconnected)
            {
                await _workspaceService.DisconnectAsync();
            }
        }
        finally
        {
            if (_workspaceService is IAsyncDisposable disposable)
            {
                await disposable.DisposeAsync();
            }
        }
    }

    private void OnServerSessionPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The server session child's property names are raised unchanged, because the facade
        // properties use the same names.
        if (!string.IsNullOrWhiteSpace(e.PropertyName))
        {
            OnPropertyChanged(e.PropertyName);
        }

        // Edit and delete depend on whether a profile is selected, so their CanExecute is
        // re-evaluated.
        if (e.PropertyName == nameof(ServerSessionViewModel.SelectedServerProfile))
        {
            EditServerConnectionCommand.NotifyCanExecuteChanged();
            DeleteServerConnectionCommand.NotifyCanExecuteChanged();
        }

        if (_propertyRouter.ShouldRefreshWorkspaceSummaryForServerSessionProperty(e.PropertyName))
        {
            RefreshWorkspaceSummary();
        }

        // Saves only after initialization, and only for properties the router marks as persistent,
        // so loading profiles does not write them back.
        if (_initialized && _propertyRouter.ShouldPersistServerSessionProperty(e.PropertyName))
        {
            RefreshLayoutConfiguration();
            _ = PersistLayoutOnlyAsync();
        }
    }

    private void OnWorkspaceSummaryPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var propertyName = _propertyRouter.ResolveWorkspaceSummaryProperty(e.PropertyName);
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            OnPropertyChanged(propertyName);
        }
    }

    private void OnMarketPulsePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the five clock and event properties are relayed. Any other name maps to an empty
        // string and is dropped.
        var propertyName = e.PropertyName switch
        {
            nameof(MarketPulseViewModel.ServerTimeText) => nameof(MarketPulseServerTimeText),
            nameof(MarketPulseViewModel.EventText) => nameof(MarketPulseEventText),
            nameof(MarketPulseViewModel.EventVisible) => nameof(MarketPulseEventVisible),
            nameof(MarketPulseViewModel.EventBrush) => nameof(MarketPulseEventBrush),
            nameof(MarketPulseViewModel.ClockAccentBrush) => nameof(MarketPulseClockAccentBrush),
            _ => string.Empty
        };
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            OnPropertyChanged(propertyName);
        }
    }

    private void OnToolPanePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Tool pane names are relayed as they are. Layout-relevant ones, per the router, are saved
        // after initialization.
        if (!string.IsNullOrWhiteSpace(e.PropertyName))
        {
            OnPropertyChanged(e.PropertyName);
        }

        if (_initialized && _propertyRouter.ShouldPersistToolPaneProperty(e.PropertyName))
        {
            RefreshLayoutConfiguration();
            _ = PersistLayoutOnlyAsync();
        }
    }

    private void OnWorkspaceCanvasPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The router translates canvas property names to facade names such as
        // WorkspaceCanvasWidth. Names it does not map come back empty and are not raised.
        var propertyName = _propertyRouter.ResolveWorkspaceCanvasProperty(e.PropertyName);
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            OnPropertyChanged(propertyName);
        }
    }

    private void OnSelectedDetailPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var propertyName = _propertyRouter.ResolveSelectedDetailProperty(e.PropertyName);
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            OnPropertyChanged(propertyName);
        }
    }

    private void OnSearchPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var propertyName = _propertyRouter.ResolveSearchProperty(e.PropertyName);
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            OnPropertyChanged(propertyName);
        }

        // Selecting a different search result can enable or disable the add command.
        if (e.PropertyName == nameof(SearchWorkflowViewModel.SelectedSearchResult))
        {
            AddSelectedSearchResultCommand.NotifyCanExecuteChanged();
        }
    }

    private void OnAppearancePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var propertyName = _propertyRouter.ResolveAppearanceProperty(e.PropertyName);
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            OnPropertyChanged(propertyName);
        }

        // The appearance workflow decides from the property name, the initialization state and the
        // dynamic flag whether cards need restyling or the layout needs saving. The result is
        // applied synchronously, with the save not awaited.
        var result = _appearanceCommand.HandlePropertyChanged(
            e.PropertyName,
            _initialized,
            DynamicAppearanceEnabled,
            SelectedAppearanceTheme.Label);
        ApplyAppearanceCommandResult(result);
    }

    private async Task ConnectAsync()
    {
        // The workflow wraps the service connect and returns a message. After a successful connect
        // the workspace is resynchronized from the reloaded layout.
        var result = await _sessionCommands.ConnectAsync(_workspaceService.ConnectAsync);
        StatusMessage = result.Message;
        if (result.ShouldSynchronizeWorkspace)
        {
            await SynchronizeWorkspaceAfterConnectAsync();
        }
    }

    private async Task SynchronizeWorkspaceAfterConnectAsync()
    {
        // Reloads the layout because the stored items may differ from what this view model holds.
        var layout = await _workspaceService.LoadLayoutAsync();
        _layout = layout;
        _marketPulse.ApplyLayout(_layout.MarketPulse);
        _workspaceCanvas.ApplyItems(_layout.Items);

        var snapshots = _workspaceService.GetRuntimeSnapshot();
        // Keys of all non-system instruments the service reports. Cards whose keys are missing are
        // removed, and a selection pointing at a removed card is cleared.
        var storedKeys = snapshots
            .Where(state => !state.IsSystemInstrument)
            .Select(state => state.Instrument.StableKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var selectedKey = SelectedInstrument?.Instrument.StableKey;
        var layoutChanged = _instrumentCards.RemoveMissing(storedKeys);
        if (selectedKey is not null && !storedKeys.Contains(selectedKey))
        {
            SelectedInstrument = null;
        }

        var cardChanged = false;
        // Cards are upserted in display symbol order without per-card summary refreshes. Bounds
        // and the summary are refreshed once after the loop.
        foreach (var state in snapshots
                     .OrderBy(state => state.Instrument.DisplaySymbol, StringComparer.OrdinalIgnoreCase))
        {
            _marketPulse.ApplyRuntime(state);
            if (!state.IsSystemInstrument)
            {
                cardChanged |= UpsertCard(state, refreshAggregateUi: false);
            }
        }

        if (SelectedInstrument is null)
        {
            // When nothing is selected, the first card becomes the selection, if any card exists.
            SelectedInstrument = _instrumentCards.FirstOrDefault();
        }

        UpdateWorkspaceCanvasBounds();
        RefreshWorkspaceSummary();

        // Saves when cards were added or removed.
        if (cardChanged || layoutChanged)
        {
            await PersistLayoutOnlyAsync();
        }
    }

    private async Task DisconnectAsync()
    {
        var result = await _sessionCommands.DisconnectAsync(_workspaceService.DisconnectAsync);
        StatusMessage = result.Message;
    }

    /// <summary>
    /// Failed allows both connect and disconnect, so the user can either retry or clear a failed
    /// session.
    /// </summary>
    private bool CanConnect()
        => _workspaceService.Session.State is BrokerConnectionState.Disconnected or BrokerConnectionState.Failed;

    private bool CanDisconnect()
        => _workspaceService.Session.State is BrokerConnectionState.Connecting
            or BrokerConnectionState.Reconnecting
            or BrokerConnectionState.Connected
            or BrokerConnectionState.Failed;

    private async Task SearchAsync()
    {
        // Results replace the list only when the workflow says so, for example not for an empty
        // query. The status message is set either way.
        var result = await _searchCommand.SearchAsync(SearchText, _workspaceService.SearchAsync);
        if (result.ShouldApplyResults)
        {
            _search.ApplySearchResults(result.Results);
        }

        StatusMessage = result.StatusMessage;
    }

    private async Task AddSelectedSearchResultAsync()
    {
        // The workflow adds the result through the service and then builds an add result from a
        // fresh runtime snapshot.
        var result = await _workspaceAddSelected.AddSelectedAsync(
            SelectedSearchResult,
            _workspaceService.AddInstrumentAsync,
            addResult => _workspaceAdd.ApplyAddResultAsync(addResult, _workspaceService.GetRuntimeSnapshot));

        if (!result.HasStatusMessage)
        {
            return;
        }

        // A status without an add result means the add did not happen, such as nothing selected or
        // a failure. Only the message is shown.
        if (result.AddResult is null)
        {
            StatusMessage = result.StatusMessage!;
            return;
        }

        // The materializer upserts cards for the added state, with aggregate refresh, and finds
        // the card to select. The layout is saved when it reports a change.
        var materialized = _workspaceAddMaterializer.Materialize(
            result.AddResult,
            _instrumentCards.Contains,
            state => UpsertCard(state, refreshAggregateUi: true),
            FindInstrumentCard);
        if (materialized.SelectedInstrument is not null)
        {
            SelectedInstrument = materialized.SelectedInstrument;
        }
        if (materialized.ShouldPersistLayout)
        {
            await PersistLayoutOnlyAsync();
        }

        StatusMessage = materialized.StatusMessage;
    }

    private async Task RemoveSelectedInstrumentAsync()
    {
        // The selected card is read once, so the card removed from the collection is the one the
        // service removed, even if the selection changes during the await.
        var card = SelectedInstrument;
        var workflowResult = await _workspaceRemove.RemoveSelectedAsync(
            card,
            _workspaceService.RemoveInstrumentAsync,
            _workspaceService.GetRuntimeSnapshot);
        var materialized = _workspaceRemoveMaterializer.Materialize(
            card,
            workflowResult,
            removed => _instrumentCards.Remove(removed.Instrument.StableKey));

        // Bounds, summary, new selection and save are applied in this order once the card is gone.
        if (materialized.ShouldUpdateCanvasBounds)
        {
            UpdateWorkspaceCanvasBounds();
        }
        if (materialized.ShouldRefreshSummary)
        {
            RefreshWorkspaceSummary();
        }

        if (materialized.SelectedInstrument is not null)
        {
            SelectedInstrument = materialized.SelectedInstrument;
        }

        if (materialized.ShouldPersistLayout)
        {
            await PersistLayoutOnlyAsync();
        }

        StatusMessage = materialized.StatusMessage;
    }

    private async Task RemoveMarketPulseItemAsync(MarketPulseItemViewModel? item)
    {
        if (item is null)
        {
            return;
        }

        // Normalizes the market pulse layout and disables the entries with the item's role instead
        // of deleting them, then saves.
        var layout = _layout.MarketPulse.Normalize();
        var items = layout.Items.Select(definition => definition.Role == item.Role
            ? definition with { Enabled = false }
            : definition).ToList();
        // Throws if no normalized entry has the item's role.
        var disabled = items.First(definition => definition.Role == item.Role);
        _layout = _layout with { MarketPulse = layout with { Items = items } };
        _marketPulse.ApplyLayout(_layout.MarketPulse);
        await PersistLayoutOnlyAsync();

        // Unsubscribes only when the disabled entry resolves to a system instrument, so a key that
        // also backs a workspace card keeps its subscription.
        var runtime = string.IsNullOrWhiteSpace(disabled.ResolvedInstrumentKey)
            ? null
            : _workspaceService.GetRuntimeSnapshot()
                .FirstOrDefault(state => state.Instrument.StableKey.Equals(
                    disabled.ResolvedInstrumentKey,
                    StringComparison.OrdinalIgnoreCase));
        if (runtime?.IsSystemInstrument == true)
        {
            await _workspaceService.UnsubscribeAsync(disabled.ResolvedInstrumentKey!);
        }
        StatusMessage = $"{item.Label} removed from market pulse.";
    }

    private bool CanAddSelectedSearchResult() => _search.CanAddSelectedSearchResult;

    private bool CanRemoveSelectedInstrument() => _selection.CanRemove(SelectedInstrument);

    private void SelectInstrument(InstrumentCardViewModel? card)
    {
        // The selection workflow can refuse a selection, for example for a null card. The property
        // is then left unchanged.
        var result = _selection.Select(card);
        if (!result.ShouldSelect)
        {
            return;
        }

        SelectedInstrument = result.SelectedInstrument;
    }

    private InstrumentCardViewModel? FindInstrumentCard(string instrumentKey)
        => _instrumentCards.TryGet(instrumentKey, out var card) ? card : null;

    private void SelectToolTab(string? tab)
    {
        _toolPane.SelectToolTab(tab);
    }

    private void SelectSettingsTab(string? tab)
    {
        _toolPane.SelectSettingsTab(tab);
    }

    private void ToggleToolPane()
    {
        _toolPane.Toggle();
    }

    private void ZoomInWorkspace()
    {
        WorkspaceZoom = _zoomCommand.ZoomIn(WorkspaceZoom);
    }

    private void ZoomOutWorkspace()
    {
        WorkspaceZoom = _zoomCommand.ZoomOut(WorkspaceZoom);
    }

    private void ResetWorkspaceZoom()
    {
        WorkspaceZoom = _zoomCommand.ResetZoom();
    }

    private void OpenNewServerConnection()
    {
        _serverSession.OpenNewProfileEditor();
    }

    private void OpenEditServerConnection()
    {
        _serverSession.OpenEditProfileEditor();
    }

    private void SaveServerConnection()
    {
        // A failed save leaves the editor state as the session child set it and only shows the
        // message.
        if (!_serverSession.SaveProfileEditor(out var message))
        {
            StatusMessage = message;
            return;
        }

        StatusMessage = message;
        // A saved profile can change which profile is selected, so edit and delete are re-queried
        // before the layout is rebuilt and saved.
        EditServerConnectionCommand.NotifyCanExecuteChanged();
        DeleteServerConnectionCommand.NotifyCanExecuteChanged();
        RefreshLayoutConfiguration();
        _ = PersistLayoutOnlyAsync();
    }

    private void CancelServerConnection()
    {
        _serverSession.CancelProfileEditor();
    }

    private void DeleteServerConnection()
    {
        // The profile list is saved again after a deletion, just as after a save.
        if (!_serverSession.DeleteSelectedProfile(out var message))
        {
            StatusMessage = message;
            return;
        }

        StatusMessage = message;
        EditServerConnectionCommand.NotifyCanExecuteChanged();
        DeleteServerConnectionCommand.NotifyCanExecuteChanged();
        RefreshLayoutConfiguration();
        _ = PersistLayoutOnlyAsync();
    }

    private bool CanEditServerConnection() => SelectedServerProfile is not null;

    /// <summary>
    /// At least one profile must remain, so deleting is blocked when only one is left.
    /// </summary>
    private bool CanDeleteServerConnection() => SelectedServerProfile is not null && ServerProfiles.Count > 1;

    private async Task ResetPanelPositionsAsync()
    {
        // The zoom workflow supplies only the status message. The positions themselves are rebuilt
        // by the canvas from the current cards.
        var result = _zoomCommand.ResetPositions();
        _layout = _layout with
        {
            Items = _workspaceCanvas.ResetTwsItems(
                Instruments,
                GetPlacementScanWidth()).ToList()
        };
        UpdateWorkspaceCanvasBounds();
        await PersistLayoutOnlyAsync();
        StatusMessage = result.StatusMessage;
    }

    /// <summary>
    /// Opens the bottom drawer and selects the requested tool tab for a workspace panel.
    /// </summary>
    public void OpenSelectionDrawerForInstrument(InstrumentCardViewModel card)
    {
        SelectInstrument(card);
        _toolPane.SelectToolTab("Selection");
    }

    private async Task ListenRuntimeAsync(CancellationToken cancellationToken)
    {
        // Runs off the UI thread. Each state is only queued here, and the UI is updated later by
        // FlushRuntimeStatesToUi.
        await foreach (var state in _workspaceService.ReadRuntimeUpdatesAsync(cancellationToken))
        {
            EnqueueRuntimeStateForUi(state, cancellationToken);
        }
    }

    /// <summary>
    /// Merges updates so a burst does not post one dispatcher item per update. For example, three
    /// updates for key A and one for key B before a flush leave two pending states, and only the
    /// first arrival schedules the flush.
    /// </summary>
    private void EnqueueRuntimeStateForUi(InstrumentRuntimeState state, CancellationToken cancellationToken)
    {
        Interlocked.Increment(ref _runtimeUpdatesReceived);
        var shouldSchedule = false;
        lock (_runtimeUiGate)
        {
            _pendingRuntimeStates[state.Instrument.StableKey] = state;
            if (!_runtimeUiFlushScheduled)
            {
                _runtimeUiFlushScheduled = true;
                _runtimeUiFlushScheduledUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
                shouldSchedule = true;
            }
        }

        if (!shouldSchedule)
        {
            return;
        }

        // Scheduling happens outside the lock, so the lock is never held while calling the
        // dispatcher or starting a delay.
        ScheduleRuntimeUiFlush(cancellationToken);
    }

    private void ScheduleRuntimeUiFlush(CancellationToken cancellationToken)
    {
        // With no delay the flush is posted directly. Otherwise a delayed task posts it once the
        // minimum interval has passed.
        var delay = ResolveRuntimeUiFlushDelay();
        if (delay <= TimeSpan.Zero)
        {
            Dispatcher.UIThread.Post(
                () => FlushRuntimeStatesToUi(cancellationToken),
                RuntimeUiFlushPriority);
            return;
        }

        _ = DelayRuntimeUiFlushAsync(delay, cancellationToken);
    }

    /// <summary>
    /// Zero ticks means no flush has run yet, so the first flush is not delayed. For example, if
    /// the last flush ended 200 ms ago the wait is 300 ms; after 700 ms it is zero.
    /// </summary>
    private TimeSpan ResolveRuntimeUiFlushDelay()
    {
        var lastFlushTicks = Interlocked.Read(ref _lastRuntimeUiFlushUtcTicks);
        if (lastFlushTicks <= 0)
        {
            return TimeSpan.Zero;
        }

        var elapsed = DateTimeOffset.UtcNow - new DateTimeOffset(lastFlushTicks, TimeSpan.Zero);
        var remaining = RuntimeUiFlushMinimumInterval - elapsed;
        return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
    }

    private async Task DelayRuntimeUiFlushAsync(TimeSpan delay, CancellationToken cancellationToken)
    {
        try
        {
            // ConfigureAwait(false) is enough because the continuation only posts to the UI
            // dispatcher. Cancellation ends the task without posting.
            await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        Dispatcher.UIThread.Post(() => FlushRuntimeStatesToUi(cancellationToken), RuntimeUiFlushPriority);
    }

    private void FlushRuntimeStatesToUi(CancellationToken cancellationToken)
    {
        var flushStopwatch = Stopwatch.StartNew();
        // After cancellation the pending states are discarded and the flag is reset instead of
        // being applied.
        if (cancellationToken.IsCancellationRequested)
        {
            ClearPendingRuntimeStates();
            return;
        }

        InstrumentRuntimeState[] pendingStates;
        long scheduledUtcTicks = 0;
        // Takes a copy and clears the pending states under the lock. Clearing the scheduled flag
        // here lets states that arrive during this flush schedule the next one.
        lock (_runtimeUiGate)
        {
            pendingStates = _pendingRuntimeStates.Values.ToArray();
            _pendingRuntimeStates.Clear();
            _runtimeUiFlushScheduled = false;
            scheduledUtcTicks = _runtimeUiFlushScheduledUtcTicks;
            _runtimeUiFlushScheduledUtcTicks = 0;
        }

        if (pendingStates.Length == 0)
        {
            return;
        }

        var layoutChanged = false;
        // Sorting by display symbol gives each flush a fixed card and market pulse update order,
        // whatever the order of arrival.
        var orderedRuntimeStates = pendingStates
            .OrderBy(state => state.Instrument.DisplaySymbol, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        foreach (var state in orderedRuntimeStates)
        {
            _marketPulse.ApplyRuntime(state);
            if (!state.IsSystemInstrument)
            {
                var cardStopwatch = Stopwatch.StartNew();
                layoutChanged |= UpsertCard(state, refreshAggregateUi: false);
                cardStopwatch.Stop();
                TraceRuntimeCardUpsert(state, cardStopwatch.Elapsed);
            }
        }

        // Cues are gathered after every card has been updated. SelectMany is lazy, so Observe and
        // UtcNow run for each state while PlayAudioCues enumerates.
        PlayAudioCues(
            orderedRuntimeStates
                .Where(state => !state.IsSystemInstrument)
                .SelectMany(state => _audioCues.Observe(state, DateTimeOffset.UtcNow)));

        if (layoutChanged)
        {
            UpdateWorkspaceCanvasBounds();
        }

        RefreshWorkspaceSummary();
        flushStopwatch.Stop();
        // Recorded after the work is done, so the 500 ms interval is measured from the end of this
        // flush.
        Interlocked.Exchange(ref _lastRuntimeUiFlushUtcTicks, DateTimeOffset.UtcNow.UtcTicks);
        // Time from the moment the flush was scheduled to its end, including any delay and
        // dispatcher queueing, for the trace.
        var waited = scheduledUtcTicks > 0
            ? DateTimeOffset.UtcNow - new DateTimeOffset(scheduledUtcTicks, TimeSpan.Zero)
            : TimeSpan.Zero;
        TraceRuntimeFlush(pendingStates.Length, flushStopwatch.Elapsed, waited);
        // Catches states left pending without a scheduled flush, so none wait until an unrelated
        // update arrives.
        lock (_runtimeUiGate)
        {
            if (_pendingRuntimeStates.Count == 0 || _runtimeUiFlushScheduled)
            {
                return;
            }

            _runtimeUiFlushScheduled = true;
            _runtimeUiFlushScheduledUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
        }

        ScheduleRuntimeUiFlush(cancellationToken);
    }

    private void ClearPendingRuntimeStates()
    {
        lock (_runtimeUiGate)
        {
            _pendingRuntimeStates.Clear();
            _runtimeUiFlushScheduled = false;
            _runtimeUiFlushScheduledUtcTicks = 0;
        }
    }

    private void TraceRuntimeCardUpsert(InstrumentRuntimeState state, TimeSpan elapsed)
    {
        // Upserts faster than 50 ms are not traced, so only slow cards produce entries.
        if (elapsed < RuntimeCardUpsertTraceThreshold)
        {
            return;
        }

        TraceRuntime(
            "ui-runtime",
            "card-upsert",
            "Warning",
            $"{state.Instrument.DisplaySymbol}: runtime card upsert took {elapsed.TotalMilliseconds:0.#} ms.",
            new
            {
                stableKey = state.Instrument.StableKey,
                symbol = state.Instrument.DisplaySymbol,
                elapsedMs = elapsed.TotalMilliseconds,
                tapeEnabled = state.Preferences.Tape.Visible,
                trendEnabled = state.Preferences.Trend.Visible,
                chartEnabled = state.Preferences.Chart.Visible,
                tapeItems = state.Tape.Count,
                chartBars = state.Bars.Count,
                trendPoints = state.Indicators.RelativeStrengthPoints.Count,
                chartBarInterval = state.Preferences.Chart.BarInterval.ToString()
            });
    }

    private async Task ListenSessionAsync(CancellationToken cancellationToken)
    {
        await foreach (var snapshot in _workspaceService.ReadSessionUpdatesAsync(cancellationToken))
        {
            // Awaiting InvokeAsync processes session snapshots one at a time and in order on the
            // UI thread, at background priority.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                RefreshSessionDetails();
                // The promotion view model decides which session snapshots are important enough to
                // replace the status line.
                if (_statusPromotion.ShouldPromoteSession(snapshot))
                {
                    StatusMessage = snapshot.StatusMessage;
                }

                RefreshWorkspaceSummary();
            }, DispatcherPriority.Background, cancellationToken);
        }
    }

    private async Task ListenDiagnosticsAsync(CancellationToken cancellationToken)
    {
        await foreach (var entry in _workspaceService.ReadDiagnosticsAsync(cancellationToken))
        {
            // Each diagnostic is inserted with the display time zone before the summary is
            // refreshed.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                InsertDiagnosticEntry(entry);
                if (_statusPromotion.ShouldPromoteDiagnostic(entry))
                {
                    StatusMessage = entry.Message;
                }

                RefreshWorkspaceSummary();
            }, DispatcherPriority.Background, cancellationToken);
        }
    }

    private async Task ListenOperationsAsync(CancellationToken cancellationToken)
    {
        await foreach (var operation in _workspaceService.ReadOperationsAsync(cancellationToken))
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Operations update the queue list only. The status line and the summary are left
                // unchanged.
                UpsertOperationEntry(operation);
            }, DispatcherPriority.Background, cancellationToken);
        }
    }

    private bool UpsertCard(InstrumentRuntimeState state, bool refreshAggregateUi = true)
    {
        // System instruments never get cards, whichever caller passes them.
        if (state.IsSystemInstrument)
        {
            return false;
        }

        // Creates or updates the card with the current appearance settings and the current
        // selection. Placement comes next from the stored or generated layout.
        var materialized = _instrumentCards.Upsert(
            state,
            SelectedAppearanceTheme,
            DynamicAppearanceEnabled,
            QuoteLegendVisible,
            _appearance.HighlightMode,
            QuoteHighlightDurationMs,
            SelectedInstrument);
        var layoutChanged = ApplyCardLayout(materialized.Card);
        // The runtime card workflow turns the upsert into follow-up actions. refreshAggregateUi
        // false lets batch callers skip per-card bounds and summary work and do it once
        // afterwards.
        var runtimeResult = _runtimeCards.ApplyUpsert(
            materialized,
            hasSelectedInstrument: SelectedInstrument is not null,
            layoutChanged);
        if (refreshAggregateUi && runtimeResult.ShouldUpdateCanvasBounds)
        {
            UpdateWorkspaceCanvasBounds();
        }
        if (refreshAggregateUi && runtimeResult.ShouldRefreshSummary)
        {
            RefreshWorkspaceSummary();
        }
        if (runtimeResult.SelectedInstrument is not null)
        {
            SelectedInstrument = runtimeResult.SelectedInstrument;
        }
        if (runtimeResult.SelectedDetailCard is not null)
        {
            UpdateSelectedInstrument(runtimeResult.SelectedDetailCard);
        }

        // Returns only whether a layout entry was created, which callers use to decide whether to
        // save.
        return runtimeResult.LayoutCreated;
    }

    private void UpdateSelectedInstrument(InstrumentCardViewModel card)
    {
        // FormatDisplayTime is passed in, so timestamps in the detail pane follow the current
        // display time zone.
        _selectedDetail.Apply(card, FormatDisplayTime);
    }

    private async Task LoadSpeechVoicesAsync()
    {
        // Clears and refills the list, then re-raises both voice properties so selections resolve
        // against the new list.
        AvailableSpeechVoices.Clear();
        var voices = await _audioService.ListVoicesAsync();
        foreach (var voice in voices)
        {
            AvailableSpeechVoices.Add(SpeechVoiceViewModel.FromVoice(voice));
        }

        OnPropertyChanged(nameof(DefaultSpeechVoice));
        OnPropertyChanged(nameof(SelectedInstrumentVoice));
    }

    private void ApplyAudioSettings(WorkspaceAudioSettings settings, bool persist)
    {
        // Normalization runs before the settings are stored or handed to the cue coordinator, so
        // both always see the same values.
        var normalized = settings.Normalize();
        _layout = _layout with { Audio = normalized };
        _audioCues.ApplySettings(normalized);

        // Writing AudioEnabled and AudioVolume fires their change hooks, which call back into this
        // method. The flag makes those hooks return. The tolerance of 0.001 avoids rewriting an
        // equal volume.
        _syncingAudioSettings = true;
        try
        {
            if (AudioEnabled != normalized.Enabled)
            {
                AudioEnabled = normalized.Enabled;
            }

            if (Math.Abs(AudioVolume - normalized.Volume) > 0.001d)
            {
                AudioVolume = normalized.Volume;
            }
        }
        finally
        {
            _syncingAudioSettings = false;
        }

        // The plain layout-backed properties have no change events of their own, so each is raised
        // explicitly.
        OnPropertyChanged(nameof(AudioVolumeLabel));
        OnPropertyChanged(nameof(DefaultSpeechVoice));
        OnPropertyChanged(nameof(AudioMarketEventsEnabled));
        OnPropertyChanged(nameof(AudioMarketEventSoundPath));
        OnPropertyChanged(nameof(AudioMarketAlertsEnabled));
        OnPropertyChanged(nameof(AudioMarketAlertSoundPath));
        OnPropertyChanged(nameof(AudioMarketBellEnabled));
        OnPropertyChanged(nameof(AudioMarketBellSoundPath));

        // Saved only when requested and after initialization. The save is not awaited.
        if (persist && _initialized)
        {
            _ = PersistLayoutOnlyAsync();
        }
    }

    private void PlayAudioCues(IEnumerable<AudioCue> cues)
    {
        foreach (var cue in cues)
        {
            // Each cue is played without awaiting, using the audio token so that disposal stops
            // playback.
            _ = _audioService.PlayAsync(cue, _audioTimerCancellation.Token);
        }
    }

    private async Task RunAudioTimerAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Ticks once per second off the UI thread. It reads a fresh runtime snapshot, takes
            // the voice timer cues that are due, adds at most one market bell cue and plays them.
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                var nowUtc = DateTimeOffset.UtcNow;
                var states = _workspaceService.GetRuntimeSnapshot()
                    .Where(state => !state.IsSystemInstrument)
                    .ToArray();
                var cues = _audioCues.GetDueTimerCues(states, nowUtc).ToList();
                var marketBellCue = TryCreateMarketBellCue(nowUtc);
                if (marketBellCue is not null)
                {
                    cues.Add(marketBellCue);
                }

                PlayAudioCues(cues);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private AudioCue? TryCreateMarketBellCue(DateTimeOffset nowUtc)
    {
        // No bell unless both master audio and the bell setting are on.
        if (!_layout.Audio.Enabled || !_layout.Audio.MarketBellEnabled)
        {
            return null;
        }

        // Schedule times are compared with the current time in the zone from ResolveParisTimeZone.
        var parisNow = TimeZoneInfo.ConvertTime(nowUtc, ResolveParisTimeZone());
        TimeSpan[] scheduledTimes =
        [
            new TimeSpan(8, 59, 55),
            new TimeSpan(15, 29, 55),
            new TimeSpan(17, 29, 55),
            new TimeSpan(21, 59, 55)
        ];

        foreach (var scheduledTime in scheduledTimes)
        {
            // A bell fires while the current time is within two seconds after a scheduled time.
            // For example, 15:29:56.4 gives a delta of 1.4 s and fires, while 15:29:57.4 gives 2.4
            // s and does not. The one-second timer ensures a tick lands in each window.
            var delta = parisNow.TimeOfDay - scheduledTime;
            if (delta < TimeSpan.Zero || delta >= TimeSpan.FromSeconds(2))
            {
                continue;
            }

            // Keyed by date and scheduled time, so a second tick inside the same two-second window
            // finds the key and returns no cue.
            var id = $"{parisNow:yyyy-MM-dd}:{scheduledTime}";
            if (!_playedMarketBellKeys.Add(id))
            {
                return null;
            }

            return _audioCues.CreateMarketBellCue(nowUtc);
        }

        return null;
    }

    private static TimeZoneInfo ResolveParisTimeZone()
    {
        // Tries the IANA id first and then the Windows id, so either platform's time zone database
        // can resolve it. Falls back to the local zone.
        foreach (var id in new[] { "Europe/Paris", "Romance Standard Time" })
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch (TimeZoneNotFoundException)
            {
            }
            catch (InvalidTimeZoneException)
            {
            }
        }

        return TimeZoneInfo.Local;
    }

    private bool CanUseSelectedInstrumentAudio() => SelectedInstrument is not null;

    private async Task TestSelectedInstrumentVoiceAsync()
    {
        // The test speaks the card's latest state, and the status line confirms that the request
        // was sent.
        if (SelectedInstrument is null)
        {
            return;
        }

        var now = DateTimeOffset.UtcNow;
        var cue = _audioCues.CreateTestSpeechCue(SelectedInstrument.LatestState, now);
        await _audioService.PlayAsync(cue, _audioTimerCancellation.Token);
        StatusMessage = $"{SelectedInstrument.Instrument.DisplaySymbol}: voice test sent.";
    }

    private async Task ApplySelectedInstrumentVoiceModeAsync(QuoteVoiceMode mode)
    {
        // Choosing any voice mode other than None turns on master audio first, so the new mode can
        // be heard.
        if (mode != QuoteVoiceMode.None && !_layout.Audio.Enabled)
        {
            ApplyAudioSettings(_layout.Audio with { Enabled = true }, persist: _initialized);
        }

        await ApplySelectedInstrumentAudioAsync(
            audio => audio with { Voice = audio.Voice with { Mode = mode } },
            mode == QuoteVoiceMode.None ? "voice mode updated" : "voice mode updated; master audio enabled");

        // After saving, a test phrase is spoken only when a mode was chosen and the card has a
        // quote to read.
        if (mode == QuoteVoiceMode.None || SelectedInstrument?.LatestState.Quote is null)
        {
            return;
        }

        var cue = _audioCues.CreateTestSpeechCue(SelectedInstrument.LatestState, DateTimeOffset.UtcNow);
        await _audioService.PlayAsync(cue, _audioTimerCancellation.Token);
    }

    private async Task ChooseSelectedInstrumentSoundAsync(AudioSoundOptionViewModel? option)
    {
        if (SelectedInstrument is null || option is null)
        {
            return;
        }

        // The current path is passed to the picker as its starting point. An empty or whitespace
        // result, such as a cancelled dialog, changes nothing.
        var currentPath = GetSelectedInstrumentSoundPath(option.Kind);
        var selectedPath = await _audioFilePicker.PickWaveFileAsync(
            currentPath,
            _audioTimerCancellation.Token);
        if (string.IsNullOrWhiteSpace(selectedPath))
        {
            return;
        }

        // Writes the chosen path into the sound slot for the option's kind. Any other kind leaves
        // the preferences unchanged, but they are still saved with the status text.
        await ApplySelectedInstrumentAudioAsync(audio => option.Kind switch
        {
            AudioCueKind.PriceMove => audio with
            {
                Sounds = audio.Sounds with { PriceMovePath = selectedPath }
            },
            AudioCueKind.QuantityMove => audio with
            {
                Sounds = audio.Sounds with { QuantityMovePath = selectedPath }
            },
            AudioCueKind.NewHigh => audio with
            {
                Sounds = audio.Sounds with { NewHighPath = selectedPath }
            },
            AudioCueKind.NewLow => audio with
            {
                Sounds = audio.Sounds with { NewLowPath = selectedPath }
            },
            _ => audio
        }, option.Label.ToLowerInvariant() + " sound selected");
    }

    private async Task ChooseWorkspaceAudioSoundAsync(WorkspaceAudioSoundOptionViewModel? option)
    {
        if (option is null)
        {
            return;
        }

        // Workspace sounds live in the layout's audio record, not in instrument preferences, so
        // they are saved through ApplyAudioSettings.
        var currentPath = option.Kind switch
        {
            AudioCueKind.MarketEvent => AudioMarketEventSoundPath,
            AudioCueKind.MarketAlert => AudioMarketAlertSoundPath,
            AudioCueKind.MarketBell => AudioMarketBellSoundPath,
            _ => string.Empty
        };
        var selectedPath = await _audioFilePicker.PickWaveFileAsync(
            currentPath,
            _audioTimerCancellation.Token);
        if (string.IsNullOrWhiteSpace(selectedPath))
        {
            return;
        }

        var updated = option.Kind switch
        {
            AudioCueKind.MarketEvent => _layout.Audio with { MarketEventSoundPath = selectedPath },
            AudioCueKind.MarketAlert => _layout.Audio with { MarketAlertSoundPath = selectedPath },
            AudioCueKind.MarketBell => _layout.Audio with { MarketBellSoundPath = selectedPath },
            _ => _layout.Audio
        };
        ApplyAudioSettings(updated, persist: _initialized);
        StatusMessage = "Audio " + option.Label.ToLowerInvariant() + " sound selected.";
    }

    private async Task TestSelectedInstrumentSoundAsync(AudioSoundOptionViewModel? option)
    {
        if (SelectedInstrument is null || option is null)
        {
            return;
        }

        var cue = _audioCues.CreateTestSoundCue(
            SelectedInstrument.LatestState,
            option.Kind,
            DateTimeOffset.UtcNow);
        // A null cue means the card has no sound file for that kind, so nothing is played.
        if (cue is null)
        {
            StatusMessage = SelectedInstrument.Instrument.DisplaySymbol + ": no sound file configured.";
            return;
        }

        await _audioService.PlayAsync(cue, _audioTimerCancellation.Token);
        StatusMessage = SelectedInstrument.Instrument.DisplaySymbol + ": sound test sent.";
    }

    /// <summary>
    /// Reads the selected card's current path for each sound kind, or empty for other kinds. It is
    /// the starting point of the file picker.
    /// </summary>
    private string GetSelectedInstrumentSoundPath(AudioCueKind kind)
        => kind switch
        {
            AudioCueKind.PriceMove => SelectedInstrumentPriceMoveSoundPath,
            AudioCueKind.QuantityMove => SelectedInstrumentQuantityMoveSoundPath,
            AudioCueKind.NewHigh => SelectedInstrumentNewHighSoundPath,
            AudioCueKind.NewLow => SelectedInstrumentNewLowSoundPath,
            _ => string.Empty
        };

    private async Task ApplySelectedInstrumentAudioAsync(
        Func<QuoteAudioPreferences, QuoteAudioPreferences> update,
        string status)
    {
        if (SelectedInstrument is null)
        {
            return;
        }

        // The card is read once, so the save and the apply both target the card that was selected
        // when the edit began.
        var selected = SelectedInstrument;
        var preferences = selected.LatestState.Preferences with
        {
            Audio = update(selected.LatestState.Preferences.Audio)
        };

        try
        {
            // The card and the detail pane are updated only after the service accepts the
            // preferences. On failure the detail is reapplied from the unchanged card, which
            // reverts the edited control.
            await _workspaceService.SavePreferencesAsync(preferences);
            selected.Apply(selected.LatestState with { Preferences = preferences });
            UpdateSelectedInstrument(selected);
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: {status}.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: audio preference failed: {exception.Message}";
            UpdateSelectedInstrument(selected);
        }
    }

    private SpeechVoiceViewModel? ResolveVoice(string voiceId)
        => AvailableSpeechVoices.FirstOrDefault(voice => voice.Id.Equals(voiceId, StringComparison.Ordinal));

    private async Task ApplySelectedInstrumentTapeEnabledAsync(bool enabled)
    {
        if (SelectedInstrument is null)
        {
            return;
        }

        // The tape, display mode, chart, trend and depth editors below share one pattern. They
        // build the new preferences, update the detail value at once behind a sync flag, save
        // through the service, then apply the result to the card, or reapply the old card state on
        // failure.
        var selected = SelectedInstrument;
        var tapePreferences = selected.LatestState.Preferences.Tape with
        {
            Visible = enabled
        };
        var preferences = selected.LatestState.Preferences with
        {
            Tape = tapePreferences
        };

        // The sync flag makes the SelectedInstrumentTapeEnabled setter ignore the change event
        // raised here, so it does not start a second save.
        _syncingSelectedTapeEnabled = true;
        try
        {
            _selectedDetail.TapeEnabled = enabled;
            OnPropertyChanged(nameof(SelectedInstrumentTapeEnabled));
        }
        finally
        {
            _syncingSelectedTapeEnabled = false;
        }

        try
        {
            await _workspaceService.SavePreferencesAsync(preferences);
            selected.Apply(selected.LatestState with { Preferences = preferences });
            // Showing or hiding the tape can change the card's size. When the stored layout
            // changes, bounds are updated and the layout is saved before the detail refresh.
            if (ApplyCardLayout(selected))
            {
                UpdateWorkspaceCanvasBounds();
                await PersistLayoutOnlyAsync();
            }
            UpdateSelectedInstrument(selected);
            StatusMessage = enabled
                ? $"{selected.Instrument.DisplaySymbol}: tape display enabled."
                : $"{selected.Instrument.DisplaySymbol}: tape display disabled.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: tape preference failed: {exception.Message}";
            UpdateSelectedInstrument(selected);
        }
    }

    private async Task ApplySelectedInstrumentTapeDisplayModeAsync(QuoteTapeDisplayMode mode)
    {
        if (SelectedInstrument is null)
        {
            return;
        }

        var selected = SelectedInstrument;
        var tapePreferences = selected.LatestState.Preferences.Tape with
        {
            DisplayMode = mode
        };
        var preferences = selected.LatestState.Preferences with
        {
            Tape = tapePreferences
        };

        _syncingSelectedTapeDisplayMode = true;
        try
        {
            _selectedDetail.TapeDisplayMode = mode;
            OnPropertyChanged(nameof(SelectedInstrumentTapeDisplayMode));
        }
        finally
        {
            _syncingSelectedTapeDisplayMode = false;
        }

        try
        {
            await _workspaceService.SavePreferencesAsync(preferences);
            selected.Apply(selected.LatestState with
            {
                Preferences = preferences
            });
            UpdateSelectedInstrument(selected);
            // Looks the label up from the fixed option list for the status text. First assumes
            // every mode passed here is in that list.
            var modeLabel = SelectedInstrumentTapeDisplayModeOptions
                .First(option => option.Mode == mode)
                .Label;
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: tape display mode set to {modeLabel}.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: tape display mode failed: {exception.Message}";
            UpdateSelectedInstrument(selected);
        }
    }

    private async Task ApplySelectedInstrumentChartBarIntervalAsync(QuoteChartBarInterval interval)
    {
        if (SelectedInstrument is null)
        {
            return;
        }

        var selected = SelectedInstrument;
        var chartPreferences = selected.LatestState.Preferences.Chart with
        {
            BarInterval = interval
        };
        var preferences = selected.LatestState.Preferences with
        {
            Chart = chartPreferences
        };

        _syncingSelectedChartBarInterval = true;
        try
        {
            _selectedDetail.ChartBarInterval = interval;
            OnPropertyChanged(nameof(SelectedInstrumentChartBarInterval));
        }
        finally
        {
            _syncingSelectedChartBarInterval = false;
        }

        try
        {
            await _workspaceService.SavePreferencesAsync(preferences);
            selected.Apply(selected.LatestState with
            {
                Preferences = preferences
            });
            UpdateSelectedInstrument(selected);
            // The label comes from the interval option list, like the tape mode label above.
            var intervalLabel = SelectedInstrumentChartBarIntervalOptions
                .First(option => option.Interval == interval)
                .Label;
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: chart bars set to {intervalLabel}.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: chart bar interval failed: {exception.Message}";
            UpdateSelectedInstrument(selected);
        }
    }

    private async Task ApplySelectedInstrumentChartVolumeEnabledAsync(bool enabled)
    {
        if (SelectedInstrument is null)
        {
            return;
        }

        var selected = SelectedInstrument;
        var chartPreferences = selected.LatestState.Preferences.Chart with
        {
            ShowVolume = enabled
        };
        var preferences = selected.LatestState.Preferences with
        {
            Chart = chartPreferences
        };

        _syncingSelectedChartVolumeEnabled = true;
        try
        {
            _selectedDetail.ChartVolumeEnabled = enabled;
            OnPropertyChanged(nameof(SelectedInstrumentChartVolumeEnabled));
        }
        finally
        {
            _syncingSelectedChartVolumeEnabled = false;
        }

        try
        {
            await _workspaceService.SavePreferencesAsync(preferences);
            selected.Apply(selected.LatestState with
            {
                Preferences = preferences
            });
            UpdateSelectedInstrument(selected);
            StatusMessage = enabled
                ? $"{selected.Instrument.DisplaySymbol}: chart volume shown."
                : $"{selected.Instrument.DisplaySymbol}: chart volume hidden.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: chart volume preference failed: {exception.Message}";
            UpdateSelectedInstrument(selected);
        }
    }

    private async Task ApplySelectedInstrumentTrendPanelEnabledAsync(bool enabled)
    {
        if (SelectedInstrument is null)
        {
            return;
        }

        var selected = SelectedInstrument;
        var trendPreferences = selected.LatestState.Preferences.Trend with
        {
            Visible = enabled
        };
        var preferences = selected.LatestState.Preferences with
        {
            Trend = trendPreferences
        };

        _syncingSelectedTrendPanelEnabled = true;
        try
        {
            _selectedDetail.TrendPanelEnabled = enabled;
            OnPropertyChanged(nameof(SelectedInstrumentTrendPanelEnabled));
        }
        finally
        {
            _syncingSelectedTrendPanelEnabled = false;
        }

        try
        {
            await _workspaceService.SavePreferencesAsync(preferences);
            selected.Apply(selected.LatestState with
            {
                Preferences = preferences
            });
            // As with the tape, toggling the trend panel can change the card's layout, which is
            // then saved.
            if (ApplyCardLayout(selected))
            {
                UpdateWorkspaceCanvasBounds();
                await PersistLayoutOnlyAsync();
            }
            UpdateSelectedInstrument(selected);
            StatusMessage = enabled
                ? $"{selected.Instrument.DisplaySymbol}: relative trend panel enabled."
                : $"{selected.Instrument.DisplaySymbol}: relative trend panel disabled.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: trend panel preference failed: {exception.Message}";
            UpdateSelectedInstrument(selected);
        }
    }

    private async Task ApplySelectedInstrumentChartPanelEnabledAsync(bool enabled)
    {
        if (SelectedInstrument is null)
        {
            return;
        }

        var selected = SelectedInstrument;
        var chartPreferences = selected.LatestState.Preferences.Chart with
        {
            Visible = enabled
        };
        var preferences = selected.LatestState.Preferences with
        {
            Chart = chartPreferences
        };

        _syncingSelectedChartPanelEnabled = true;
        try
        {
            _selectedDetail.ChartPanelEnabled = enabled;
            OnPropertyChanged(nameof(SelectedInstrumentChartPanelEnabled));
        }
        finally
        {
            _syncingSelectedChartPanelEnabled = false;
        }

        try
        {
            await _workspaceService.SavePreferencesAsync(preferences);
            selected.Apply(selected.LatestState with
            {
                Preferences = preferences
            });
            // The chart panel toggle follows the same layout and save path as the tape and trend
            // toggles.
            if (ApplyCardLayout(selected))
            {
                UpdateWorkspaceCanvasBounds();
                await PersistLayoutOnlyAsync();
            }
            UpdateSelectedInstrument(selected);
            StatusMessage = enabled
                ? $"{selected.Instrument.DisplaySymbol}: price chart panel enabled."
                : $"{selected.Instrument.DisplaySymbol}: price chart panel disabled.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: price chart preference failed: {exception.Message}";
            UpdateSelectedInstrument(selected);
        }
    }

    private async Task ApplySelectedInstrumentDepthEnabledAsync(bool enabled)
    {
        if (SelectedInstrument is null)
        {
            return;
        }

        // When depth is not available, the checkbox is forced back to unchecked behind the sync
        // flag and nothing is saved.
        if (!_selectedDetail.DepthToggleEnabled)
        {
            _syncingSelectedDepthEnabled = true;
            try
            {
                _selectedDetail.DepthEnabled = false;
                OnPropertyChanged(nameof(SelectedInstrumentDepthEnabled));
            }
            finally
            {
                _syncingSelectedDepthEnabled = false;
            }

            StatusMessage = $"{SelectedInstrument.Instrument.DisplaySymbol}: depth is not available for this contract/account.";
            return;
        }

        var selected = SelectedInstrument;
        var feedPreferences = selected.LatestState.Preferences.Feeds with
        {
            DepthEnabled = enabled
        };
        var preferences = selected.LatestState.Preferences with
        {
            Feeds = feedPreferences
        };

        _syncingSelectedDepthEnabled = true;
        try
        {
            _selectedDetail.DepthEnabled = enabled;
            OnPropertyChanged(nameof(SelectedInstrumentDepthEnabled));
        }
        finally
        {
            _syncingSelectedDepthEnabled = false;
        }

        try
        {
            await _workspaceService.SavePreferencesAsync(preferences);
            // A connected session is unsubscribed and subscribed again so the saved depth setting
            // takes effect. Without a connection the preference is only stored.
            selected.Apply(selected.LatestState with { Preferences = preferences });

            // Only resubscribe to market depth when the broker is connected.
            if (_workspaceService.Session.State == BrokerConnectionState.Connected)
            {
                await _workspaceService.UnsubscribeAsync(selected.Instrument.StableKey);
                await _workspaceService.SubscribeAsync(selected.Instrument);
            }

            StatusMessage = enabled
                ? $"{selected.Instrument.DisplaySymbol}: depth enabled."
                : $"{selected.Instrument.DisplaySymbol}: depth disabled.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: depth preference failed: {exception.Message}";
            UpdateSelectedInstrument(selected);
        }
    }

    private BrokerSessionOptions CreateOptions()
    {
        // Builds the connection options from the session child's current fields.
        // RefreshLayoutConfiguration stores them in the layout.
        return _serverSession.CreateOptions();
    }

    private void ApplyAppearanceToCards()
    {
        // Pushes the current theme and every highlight and legend setting to all cards at once.
        _instrumentCards.ApplyAppearance(
            SelectedAppearanceTheme,
            DynamicAppearanceEnabled,
            QuoteLegendVisible,
            _appearance.HighlightMode,
            QuoteHighlightDurationMs);
    }

    private async Task ApplyAppearancePresetAsync(AppearanceThemeOption? theme)
    {
        // The preset workflow selects the theme through _appearance.SelectTheme. Its result is
        // applied with an awaited save and a summary refresh.
        var result = _appearanceCommand.ApplyPreset(theme, _appearance.SelectTheme);
        await ApplyAppearanceCommandResultAsync(result);
    }

    /// <summary>
    /// Synchronous variant for property change handlers. The save is started without awaiting, and
    /// the summary is not refreshed.
    /// </summary>
    private void ApplyAppearanceCommandResult(WorkspaceAppearanceCommandResult result)
    {
        if (result.ShouldApplyCards)
        {
            ApplyAppearanceToCards();
        }
        if (result.ShouldPersistLayout)
        {
            RefreshLayoutConfiguration();
            _ = PersistLayoutOnlyAsync();
        }
        if (result.HasStatusMessage)
        {
            StatusMessage = result.StatusMessage!;
        }
    }

    private async Task ApplyAppearanceCommandResultAsync(
        WorkspaceAppearanceCommandResult result)
    {
        if (result.ShouldApplyCards)
        {
            ApplyAppearanceToCards();
        }
        if (result.ShouldPersistLayout)
        {
            RefreshLayoutConfiguration();
            await PersistLayoutOnlyAsync();
        }
        if (result.HasStatusMessage)
        {
            StatusMessage = result.StatusMessage!;
        }
        if (result.ShouldRefreshSummary)
        {
            RefreshWorkspaceSummary();
        }
    }

    private void ApplyPanelDragResult(InstrumentCardViewModel? card, WorkspacePanelDragResult result)
    {
        // A rejected drag step or a missing card changes nothing.
        if (!result.ShouldApply || card is null)
        {
            return;
        }

        if (result.ZIndex is { } zIndex)
        {
            card.ZIndex = zIndex;
        }
        // Reapplies the stored layout, for example to put a cancelled drag back at its committed
        // position.
        if (result.ShouldApplyStoredLayout)
        {
            ApplyCardLayout(card);
        }
        if (result.ShouldUpdateCanvasBounds)
        {
            UpdateWorkspaceCanvasBounds();
        }
        if (result.HasStatusMessage)
        {
            StatusMessage = result.StatusMessage!;
        }
        if (result.ShouldRefreshSummary)
        {
            RefreshWorkspaceSummary();
        }
    }

    private void RefreshSessionDetails()
    {
        // The clock anchor is updated before the display, so the displayed time starts from the
        // newest server time.
        UpdateServerClockAnchor(_workspaceService.Session.ServerTime);
        RefreshServerClockDisplay();
        ConnectCommand.NotifyCanExecuteChanged();
        DisconnectCommand.NotifyCanExecuteChanged();
    }

    private void RefreshServerClockDisplay()
    {
        // The same server time text goes to both the session panel and the market pulse clock.
        var serverTime = ResolveCurrentServerTimeText();
        _serverSession.ApplySession(_workspaceService.Session, serverTime);
        _marketPulse.ApplySession(serverTime);
    }

    private void RefreshWorkspaceSummary()
    {
        // Recomputes the summary from every card, the selection and the session.
        _workspaceSummary.Refresh(
            Instruments,
            SelectedInstrument,
            _workspaceService.Session,
            SessionText,
            UseDelayedData);
    }

    private void RefreshWorkspaceSummaryForRuntimeFlush()
    {
        // For example, a call 400 ms after the last throttled refresh returns without work, and
        // one 1.2 s after it refreshes and records the new time.
        var now = DateTimeOffset.UtcNow;
        var lastRefreshTicks = Interlocked.Read(ref _lastRuntimeWorkspaceSummaryRefreshUtcTicks);
        if (lastRefreshTicks > 0)
        {
            var elapsed = now - new DateTimeOffset(lastRefreshTicks, TimeSpan.Zero);
            if (elapsed < RuntimeWorkspaceSummaryMinimumInterval)
            {
                return;
            }
        }

        RefreshWorkspaceSummary();
        Interlocked.Exchange(ref _lastRuntimeWorkspaceSummaryRefreshUtcTicks, now.UtcTicks);
    }

    private void InsertDiagnosticEntry(IBrokerDiagnosticsEvent entry)
    {
        _diagnostics.Insert(entry, ResolveDisplayTimeZone());
    }

    private void UpsertOperationEntry(BrokerOperationSnapshot operation)
    {
        _operations.Upsert(operation, ResolveDisplayTimeZone());
    }

    private bool ApplyCardLayout(InstrumentCardViewModel card)
    {
        // Places the card through the canvas. When the stored items change, the layout is updated
        // and every card is moved to its stored position, since placing one card can move others.
        var result = _cardLayout.Apply(card, _workspaceCanvas, GetPlacementScanWidth());
        if (result.ShouldUpdateLayoutDocument)
        {
            _layout = _layout with { Items = result.LayoutItems.ToList() };
            ApplyVisibleCardPositions(result.LayoutItems);
        }

        return result.ShouldUpdateLayoutDocument;
    }

    private void ApplyVisibleCardPositions(IReadOnlyList<WorkspaceItemLayout> layoutItems)
    {
        // Each card looks up its own item, matching workspace instrument items by stable key
        // case-insensitively. Cards with no matching item keep their position.
        foreach (var card in Instruments)
        {
            var layout = layoutItems.FirstOrDefault(layoutItem =>
                layoutItem.ItemKind == WorkspaceItemKind.TwsInstrument &&
                layoutItem.ReferenceKey.Equals(card.Instrument.StableKey, StringComparison.OrdinalIgnoreCase));
            if (layout is not null)
            {
                card.SetCanvasPosition(layout.X, layout.Y);
            }
        }
    }

    private void RefreshLayoutConfiguration()
    {
        // Folds every piece of live UI state into a new layout record, starting from the current
        // one. Any save must call this first so the stored document matches the screen.
        var twsItems = _workspaceCanvas.BuildItems(Instruments);
        _layout = _layoutConfiguration.Build(
            _layout,
            twsItems,
            SelectedAppearanceTheme,
            DynamicAppearanceEnabled,
            CreateOptions(),
            _serverSession.SnapshotProfiles(),
            WorkspaceZoom,
            ToolPaneHeight,
            ToolPaneCollapsed,
            SelectedToolTab,
            SelectedSettingsTab,
            SelectedTimeZone,
            ResolveOperationSettingsOrDefault(),
            QuoteLegendVisible,
            _appearance.HighlightMode,
            QuoteHighlightDurationMs);
    }

    private async Task PersistLayoutOnlyAsync()
    {
        // Rebuilds the layout from the UI first, then saves it. Only a status message from the
        // persistence workflow is shown; the caller is not told about failure otherwise.
        RefreshLayoutConfiguration();
        var result = await _persistence.PersistLayoutAsync(
            _layout,
            layout => _workspaceService.SaveLayoutAsync(layout));
        if (result.HasStatusMessage)
        {
            StatusMessage = result.StatusMessage!;
        }
    }

    private TimeZoneInfo ResolveDisplayTimeZone()
    {
        // Falls back to the time zone id stored in the layout when no option is selected yet.
        return _timeFormatter.ResolveDisplayTimeZone(SelectedTimeZone, _layout.Window.DisplayTimeZoneId);
    }

    private DateTimeOffset FormatDisplayTime(DateTimeOffset timestampUtc)
    {
        return _timeFormatter.FormatDisplayTime(timestampUtc, ResolveDisplayTimeZone());
    }

    private string FormatSessionServerTime(string value)
    {
        return _timeFormatter.FormatSessionServerTime(value, ResolveDisplayTimeZone());
    }

    private string ResolveCurrentServerTimeText()
    {
        // While connected with a parsed anchor, the time is projected forward from it. Otherwise
        // the raw session server time is formatted.
        return TryResolveCurrentServerTimeUtc(out var currentServerTimeUtc)
            ? _timeFormatter.FormatSessionServerTime(currentServerTimeUtc, ResolveDisplayTimeZone())
            : FormatSessionServerTime(_workspaceService.Session.ServerTime);
    }

    private bool TryResolveCurrentServerTimeUtc(out DateTimeOffset timestampUtc)
    {
        timestampUtc = default;
        // There is no projection before a server time has been parsed, or while the session is
        // disconnected or failed.
        if (_serverClockAnchorUtc is not { } anchorUtc ||
            _workspaceService.Session.State is BrokerConnectionState.Disconnected or BrokerConnectionState.Failed)
        {
            return false;
        }

        // For example, an anchor of 10:00:00 taken when the machine clock read 09:59:58 gives
        // 10:00:03 three seconds later. The clock keeps moving between server updates.
        timestampUtc = anchorUtc + (DateTimeOffset.UtcNow - _serverClockMachineAnchorUtc);
        return true;
    }

    private void UpdateServerClockAnchor(string serverTime)
    {
        // A server time that cannot be parsed keeps the previous anchor.
        if (!_timeFormatter.TryParseSessionServerTimeUtc(serverTime, ResolveDisplayTimeZone(), out var serverTimeUtc))
        {
            return;
        }

        _serverClockAnchorUtc = serverTimeUtc;
        _serverClockMachineAnchorUtc = DateTimeOffset.UtcNow;
    }

    private async Task RunServerClockAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Refreshes the clock every 500 ms on the UI thread at background priority. A refresh
            // that takes 250 ms or more is traced, as a warning from one second up.
            using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(500));
            while (await timer.WaitForNextTickAsync(cancellationToken))
            {
                var refreshStopwatch = Stopwatch.StartNew();
                await Dispatcher.UIThread.InvokeAsync(
                    RefreshServerClockDisplay,
                    DispatcherPriority.Background,
                    cancellationToken);
                refreshStopwatch.Stop();
                if (refreshStopwatch.Elapsed >= TimeSpan.FromMilliseconds(250))
                {
                    TraceRuntime(
                        "ui-clock",
                        "refresh-latency",
                        refreshStopwatch.Elapsed >= TimeSpan.FromSeconds(1) ? "Warning" : "Info",
                        $"Server clock UI refresh took {refreshStopwatch.Elapsed.TotalMilliseconds:0.#} ms.",
                        new
                        {
                            elapsedMs = refreshStopwatch.Elapsed.TotalMilliseconds
                        });
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async Task RunUiDispatcherProbeAsync(CancellationToken cancellationToken)
    {
        // The probe only feeds the runtime trace, so it does not run without a trace store.
        if (_runtimeTrace is null)
        {
            return;
        }

        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                // Skips the tick while the previous probe has not run yet, so a stalled dispatcher
                // is not flooded with probes.
                if (Interlocked.CompareExchange(ref _uiDispatcherProbeScheduled, 1, 0) != 0)
                {
                    continue;
                }

                var sequence = Interlocked.Increment(ref _uiDispatcherProbePostedCount);
                var postedUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
                Interlocked.Exchange(ref _uiDispatcherProbePostedUtcTicks, postedUtcTicks);
                // Measures how long a background-priority item waits in the UI dispatcher queue
                // between posting and running.
                Dispatcher.UIThread.Post(() => CompleteUiDispatcherProbe(sequence, postedUtcTicks), DispatcherPriority.Background);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private void CompleteUiDispatcherProbe(long sequence, long postedUtcTicks)
    {
        var nowUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
        // Ticks are converted to whole milliseconds with floor division. For example, 1,234,567
        // ticks is 123 ms. Negative results from clock adjustments are clamped to zero.
        var delayMs = Math.Max(0, (nowUtcTicks - postedUtcTicks) / TimeSpan.TicksPerMillisecond);
        Interlocked.Exchange(ref _uiDispatcherProbeLastDelayMs, delayMs);
        Interlocked.Exchange(ref _uiDispatcherProbeLastCompletedUtcTicks, nowUtcTicks);
        Interlocked.Increment(ref _uiDispatcherProbeCompletedCount);
        // Clears the in-flight flag so the probe loop can post the next probe.
        Interlocked.Exchange(ref _uiDispatcherProbeScheduled, 0);

        // Fast probes are traced only on every 15th sequence. Delays of 250 ms or more are always
        // traced, and those of one second or more as warnings.
        if (delayMs < 250 && sequence % 15 != 0)
        {
            return;
        }

        TraceRuntime(
            "ui-dispatcher",
            "probe",
            delayMs >= 1000 ? "Warning" : "Info",
            $"UI dispatcher probe completed after {delayMs} ms.",
            new
            {
                sequence,
                delayMs,
                postedCount = Interlocked.Read(ref _uiDispatcherProbePostedCount),
                completedCount = Interlocked.Read(ref _uiDispatcherProbeCompletedCount)
            });
    }

    private async Task RunRuntimeTraceHeartbeatAsync(CancellationToken cancellationToken)
    {
        // Heartbeats are written only when a trace store exists.
        if (_runtimeTrace is null)
        {
            return;
        }

        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            var process = Process.GetCurrentProcess();
            while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                var nowUtc = DateTimeOffset.UtcNow;
                var cpuTime = process.TotalProcessorTime;
                var elapsedCpu = cpuTime - _lastRuntimeTraceProcessorTime;
                var elapsedWall = nowUtc - _lastRuntimeTraceTimestampUtc;
                // CPU percent is CPU time over wall time divided by the core count. For example,
                // 250 ms of CPU in 1000 ms on 4 cores is 250 / 1000 / 4 × 100 = 6.25%.
                var cpuPercent = elapsedWall.TotalSeconds > 0
                    ? Math.Round(Math.Max(0, elapsedCpu.TotalMilliseconds / elapsedWall.TotalMilliseconds / Environment.ProcessorCount * 100), 2)
                    : 0;
                _lastRuntimeTraceProcessorTime = cpuTime;
                _lastRuntimeTraceTimestampUtc = nowUtc;

                var runtimeSnapshot = _workspaceService.GetRuntimeSnapshot();
                // Tape and depth row counts come from the cards, while chart and indicator point
                // counts come from the full runtime snapshot, including system instruments.
                var visibleTapeRows = Instruments.Sum(card => card.TapeRows.Count);
                var visibleDepthRows = Instruments.Sum(card =>
                    card.DepthTitleRows.Count + card.DepthBidRows.Count + card.DepthAskRows.Count);
                var visibleChartPoints = runtimeSnapshot.Sum(state => state.Bars.Count);
                var visibleIndicatorPoints = runtimeSnapshot.Sum(state => state.Indicators.RelativeStrengthPoints.Count);
                // Exchange reads and resets in one step, so each heartbeat reports the updates
                // received since the last one.
                var runtimeUpdates = Interlocked.Exchange(ref _runtimeUpdatesReceived, 0);
                var runtimeFlushes = Interlocked.Exchange(ref _runtimeFlushCount, 0);
                var probeLastCompletedUtcTicks = Interlocked.Read(ref _uiDispatcherProbeLastCompletedUtcTicks);
                var probeLastDelayMs = Interlocked.Read(ref _uiDispatcherProbeLastDelayMs);
                var probeAgeMs = 0L;
                if (probeLastCompletedUtcTicks > 0)
                {
                    // Age of the last completed probe. A large age with a posted count above the
                    // completed count means the dispatcher has not run the pending probe.
                    probeAgeMs = Math.Max(
                        0,
                        (nowUtc.UtcTicks - probeLastCompletedUtcTicks) / TimeSpan.TicksPerMillisecond);
                }

                TraceRuntime(
                    "process",
                    "heartbeat",
                    "Info",
                    "TALRIVO runtime heartbeat.",
                    new
                    {
                        cpuPercent,
                        privateMemoryMb = Math.Round(process.PrivateMemorySize64 / 1024d / 1024d, 2),
                        managedMemoryMb = Math.Round(GC.GetTotalMemory(false) / 1024d / 1024d, 2),
                        workingSetMb = Math.Round(process.WorkingSet64 / 1024d / 1024d, 2),
                        gcHeapKind = GCSettings.IsServerGC ? "server" : "workstation",
                        threadCount = process.Threads.Count,
                        handleCount = process.HandleCount,
                        processThreadCount = process.Threads.Count,
                        processHandleCount = process.HandleCount,
                        instrumentCount = Instruments.Count,
                        visibleTapeRows,
                        visibleDepthRows,
                        visibleChartPoints,
                        visibleIndicatorPoints,
                        runtimeUpdates,
                        runtimeFlushes,
                        uiDispatcherProbeAgeMs = probeAgeMs,
                        uiDispatcherProbeLastDelayMs = probeLastDelayMs,
                        uiDispatcherProbePostedCount = Interlocked.Read(ref _uiDispatcherProbePostedCount),
                        uiDispatcherProbeCompletedCount = Interlocked.Read(ref _uiDispatcherProbeCompletedCount)
                    });
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private void TraceRuntime(
        string component,
        string eventName,
        string severity,
        string message,
        object? payload = null)
    {
        if (_runtimeTrace is null)
        {
            return;
        }

        // Process, UI runtime, dispatcher and clock entries are dropped unless performance logging
        // is on. Other components, such as "app", are always written.
        if (!PerformanceRuntimeLoggingEnabled && IsPerformanceRuntimeTrace(component))
        {
            return;
        }

        string? serializedPayload = null;
        if (payload is not null)
        {
            try
            {
                // If the payload cannot be serialized, its ToString text is stored instead, so the
                // entry is still written.
                serializedPayload = JsonSerializer.Serialize(payload, RuntimeTraceJsonOptions);
            }
            catch
            {
                serializedPayload = payload.ToString();
            }
        }

        // Appending is not awaited, and AppendRuntimeTraceAsync catches every error, so trace
        // storage failures never reach the UI.
        _ = AppendRuntimeTraceAsync(new RuntimeTraceEntry
        {
            TimestampUtc = DateTimeOffset.UtcNow,
            Component = component,
            EventName = eventName,
            Severity = severity,
            Message = message,
            Payload = serializedPayload
        });
    }

    private static bool IsPerformanceRuntimeTrace(string component)
    {
        return component is "process" or "ui-runtime" or "ui-dispatcher" or "ui-clock";
    }

    private async Task AppendRuntimeTraceAsync(RuntimeTraceEntry entry)
    {
        try
        {
            await _runtimeTrace!.AppendAsync(entry).ConfigureAwait(false);
        }
        catch
        {
        }
    }

    private void ApplyOperationSettingsToUi(BrokerOperationSettings settings)
    {
        // Loaded settings are normalized and shown without saving, then handed to the service.
        var normalized = settings.Normalize();
        ApplyIbRequestInterval(normalized.Base100BackfillQueueIntervalSeconds, persist: false);
        _workspaceService.ApplyOperationSettings(normalized);
    }

    private BrokerOperationSettings ResolveOperationSettingsOrDefault()
    {
        return TryResolveOperationSettings(out var settings)
            ? settings
            : _layout.Operations.Normalize();
    }

    private bool TryResolveOperationSettings(out BrokerOperationSettings settings)
    {
        // The settings are derived from the current rate slider value through
        // ConvertRateToInterval and then normalized.
        settings = new BrokerOperationSettings
        {
            Base100BackfillQueueIntervalSeconds = ConvertRateToInterval(IbRequestRateSeconds)
        }.Normalize();
        return true;
    }

    private void ApplyIbRequestRate(double requestsPerSecond, bool persist)
    {
        ApplyIbRequestInterval(ConvertRateToInterval(requestsPerSecond), persist);
    }

    private void ApplyIbRequestInterval(double intervalSeconds, bool persist)
    {
        // Normalizes the interval, then derives both the text and the rate from the normalized
        // value. For example, an interval of 0.4 gives the text "0.4" and a rate of 2.5.
        var normalized = new BrokerOperationSettings
        {
            Base100BackfillQueueIntervalSeconds = intervalSeconds
        }.Normalize();

        var normalizedInterval = normalized.Base100BackfillQueueIntervalSeconds;
        var intervalText = normalizedInterval.ToString("0.##", CultureInfo.InvariantCulture);
        var normalizedRate = ConvertIntervalToRate(normalizedInterval);

        // Both bound properties are written behind the sync flag, so their change hooks do not
        // call back into this method.
        _syncingOperationSettings = true;
        try
        {
            if (Math.Abs(IbRequestRateSeconds - normalizedRate) > 0.0001)
            {
                IbRequestRateSeconds = normalizedRate;
            }

            if (!string.Equals(Base100BackfillQueueIntervalSecondsText, intervalText, StringComparison.Ordinal))
            {
                Base100BackfillQueueIntervalSecondsText = intervalText;
            }
        }
        finally
        {
            _syncingOperationSettings = false;
        }

        OnPropertyChanged(nameof(IbRequestRateLabel));

        // When not persisting, only the controls are updated and the service is not told.
        if (!persist)
        {
            return;
        }

        // When persisting, the service gets the new settings before the layout is rebuilt and
        // saved.
        _workspaceService.ApplyOperationSettings(normalized);
        RefreshLayoutConfiguration();
        _ = PersistLayoutOnlyAsync();
    }

    private static double ConvertRateToInterval(double requestsPerSecond)
    {
        // The rate is clamped to the slider range before inverting. For example, 2 req/s gives 0.5
        // s, 5 is clamped to 2.5 and gives 0.4 s, and 0.05 is clamped to 0.1 and gives 10 s.
        var normalizedRate = Math.Clamp(requestsPerSecond, 0.1d, 2.5d);
        return 1d / normalizedRate;
    }

    private static double ConvertIntervalToRate(double intervalSeconds)
    {
        // Inverse of ConvertRateToInterval. An interval of 0 gives positive infinity, which the
        // clamp turns into 2.5; a negative interval clamps to 0.1.
        return Math.Clamp(1d / intervalSeconds, 0.1d, 2.5d);
    }

    private static bool TryParsePositiveDouble(string? value, out double result)
    {
        // Invariant culture is tried first, then the current culture. For example, "1.5" always
        // parses, while "1,5" fails in invariant culture and then parses as 1.5 under a culture
        // with a comma decimal separator.
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ||
            double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
        {
            // Zero and negative numbers are rejected.
            return result > 0;
        }

        result = 0;
        return false;
    }


    private double GetPlacementScanWidth()
    {
        // The scan width depends on the stored window width and the zoom, and the canvas uses it
        // when placing items.
        return _workspaceCanvas.GetPlacementScanWidth(_layout.Window.Width, WorkspaceZoom);
    }

    private void UpdateWorkspaceCanvasBounds()
    {
        // Canvas bounds are recomputed from every card's current position.
        _workspaceCanvas.UpdateBounds(Instruments);
    }

    /// <summary>
    /// The generated properties below are plain observable fields. Those with change hooks further
    /// down route user edits into the layout and service.
    /// </summary>
    [ObservableProperty]
    private string statusMessage = "Workspace not initialized.";

    [ObservableProperty]
    private string workspaceTitle = "TALRIVO Workspace";

    [ObservableProperty]
    private double workspaceZoom = 1d;

    [ObservableProperty]
    private bool chartPaneVisible;

    [ObservableProperty]
    private string chartPaneTitle = "Chart";

    [ObservableProperty]
    private string chartPaneEngine = "lightweight";

    /// <summary>
    /// Text form of the queue interval in seconds. Its change hook parses it and applies it only
    /// after initialization.
    /// </summary>
    [ObservableProperty]
    private string base100BackfillQueueIntervalSecondsText = "1";

    /// <summary>
    /// Holds a rate in requests per second, as ConvertRateToInterval and the "req/s" label show.
    /// </summary>
    [ObservableProperty]
    private double ibRequestRateSeconds = 1.0d;

    [ObservableProperty]
    private bool audioEnabled;

    /// <summary>
    /// Volume from 0 to 100. The change hook rounds it to a whole number before storing.
    /// </summary>
    [ObservableProperty]
    private double audioVolume = 100;

    partial void OnSelectedInstrumentChanged(InstrumentCardViewModel? value)
    {
        // Properties and commands that depend on the selection are re-raised first. The workflow
        // then decides whether the detail pane and the summary need refreshing.
        OnPropertyChanged(nameof(HasSelectedInstrument));
        OnPropertyChanged(nameof(SelectedInstrumentDepthToggleEnabled));
        var result = _selection.ApplySelectionChange(value);
        if (result.ShouldNotifyRemoveCanExecute)
        {
            RemoveSelectedInstrumentCommand.NotifyCanExecuteChanged();
        }
        TestSelectedInstrumentVoiceCommand.NotifyCanExecuteChanged();
        TestSelectedInstrumentSoundCommand.NotifyCanExecuteChanged();
        ChooseSelectedInstrumentSoundCommand.NotifyCanExecuteChanged();
        if (result.ShouldUpdateDetail)
        {
            UpdateSelectedInstrument(result.SelectedInstrument);
        }
        if (result.ShouldRefreshSummary)
        {
            RefreshWorkspaceSummary();
        }
    }

    partial void OnWorkspaceZoomChanged(double value)
    {
        // When the workflow returns a normalized zoom, assigning it runs this hook again with the
        // corrected value, which does the label, canvas and save work. The first call returns
        // right after the assignment.
        var result = _zoomCommand.ApplyZoomChange(value, _initialized);
        if (result.ShouldReplaceZoom)
        {
            WorkspaceZoom = result.NormalizedZoom;
            return;
        }

        OnPropertyChanged(nameof(WorkspaceZoomLabel));

        if (result.ShouldUpdateCanvas)
        {
            UpdateWorkspaceCanvasBounds();
        }

        if (result.ShouldPersistLayout)
        {
            RefreshLayoutConfiguration();
            _ = PersistLayoutOnlyAsync();
        }
    }

    partial void OnSelectedTimeZoneChanged(TimeZoneOptionViewModel value)
    {
        // A fallback selection is assigned and re-enters this hook. Otherwise a valid zone is
        // pushed to diagnostics, operations, the session clock and the detail pane before an
        // optional save.
        var result = _timeZoneCommand.ApplySelection(value, AvailableTimeZones, _initialized);
        if (result.FallbackSelection is not null)
        {
            SelectedTimeZone = result.FallbackSelection;
            return;
        }

        if (!result.ShouldApplySelection || value is null)
        {
            return;
        }

        _diagnostics.SetTimeZone(value.TimeZone);
        _operations.SetTimeZone(value.TimeZone);
        RefreshSessionDetails();
        UpdateSelectedInstrument(SelectedInstrument);
        if (result.ShouldPersistLayout)
        {
            RefreshLayoutConfiguration();
            _ = PersistLayoutOnlyAsync();
        }
    }

    partial void OnBase100BackfillQueueIntervalSecondsTextChanged(string value)
    {
        // Ignored while the rate sync writes the text, and before initialization.
        if (_syncingOperationSettings || !_initialized)
        {
            return;
        }

        // Invalid or non-positive text leaves the settings unchanged and only shows a status
        // message.
        if (!TryParsePositiveDouble(value, out var seconds))
        {
            StatusMessage = "Invalid IB request rate.";
            return;
        }

        ApplyIbRequestInterval(seconds, persist: true);
    }

    partial void OnIbRequestRateSecondsChanged(double value)
    {
        // The slider saves only after initialization, and ignores changes made by
        // ApplyIbRequestInterval itself.
        if (_syncingOperationSettings)
        {
            return;
        }

        ApplyIbRequestRate(value, persist: _initialized);
    }

    partial void OnAudioEnabledChanged(bool value)
    {
        // Ignored while ApplyAudioSettings writes this property itself, which prevents the two
        // from calling each other.
        if (_syncingAudioSettings)
        {
            return;
        }

        ApplyAudioSettings(_layout.Audio with { Enabled = value }, persist: _initialized);
    }

    partial void OnAudioVolumeChanged(double value)
    {
        if (_syncingAudioSettings)
        {
            return;
        }

        // Clamped to 0 to 100 and rounded half away from zero. For example, 72.5 is stored as 73
        // and 120 as 100.
        var volume = (int)Math.Round(Math.Clamp(value, 0, 100), MidpointRounding.AwayFromZero);
        ApplyAudioSettings(_layout.Audio with { Volume = volume }, persist: _initialized);
    }
}
