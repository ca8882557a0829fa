/*
 * Builds and saves the main window's header strip, and exposes the selected instrument's
 * speech-voice settings as bindable properties. RefreshHeaderLayout turns the normalized header
 * document into rows of block view models. A Market block that names its own instrument gets a
 * private market item; other Market blocks reuse the shared pulse item with the same role. The
 * current runtime snapshot is then replayed into the private items. SaveHeaderLayoutAsync runs
 * behind a gate, derives market-pulse visibility from the role-based Market blocks, and persists
 * the combined layout. It rolls back on a reported failure and only rebuilds the header and
 * refreshes subscriptions after success.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Application.Commercial;
using TALRIVO.Commercial;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.Updater;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    private LayoutDrag _layoutDrag;
    public const double MaximumDragAbove = 138d;
    private const int ChartHistoryMaxBars = 30000;
    private readonly IQuoteWorkspaceService _workspaceService;
    private readonly IRuntimeTraceStore _runtimeTrace;
    private readonly IDesktopAudioService _audioService;
    private Exception? _lastReportedAudioError;
    private readonly IDesktopAudioFilePicker _audioFilePicker;
    private WorkspaceLayoutDocument? _sharedBaseline;
    private WorkspaceDisplayMode _activeDisplayMode;
    private long _appliedRolloverRevision;
    private bool _synchronizingWorkspace;
    private bool _disposing;
    private DateTimeOffset? _serverClockAnchorUtc;
    private DateTimeOffset _serverClockMachineAnchorUtc;
    private bool _initialized;
    private bool _loadingDisplayMode;
    private bool _autoConnectAttempted;
    private bool _syncingOperationSettings;
    private bool _syncingAudioSettings;
    private bool _syncingSelectedTapeEnabled;
    private bool _syncingSelectedTrendPanelEnabled;
    private bool _syncingSelectedChartPanelEnabled;
    private bool _syncingSelectedTapeDisplayMode;
    private bool _syncingSelectedDepthEnabled;
    private bool _runtimeUiFlushScheduled;
    private long _runtimeUiFlushScheduledUtcTicks;
    private long _lastRuntimeUiFlushUtcTicks;
    private long _lastRuntimeWorkspaceSummaryRefreshUtcTicks;
    private long _runtimeUpdatesReceived;
    private long _runtimeFlushCount;
    private int _uiDispatcherProbeScheduled;
    private long _uiDispatcherProbePostedCount;
    private long _uiDispatcherProbeCompletedCount;
    private long _uiDispatcherProbePostedUtcTicks;
    private long _uiDispatcherProbeLastDelayMs;
    private long _uiDispatcherProbeLastCompletedUtcTicks;
    [ObservableProperty] private InstrumentCardViewModel? selectedInstrument;
    [ObservableProperty] private bool layoutLocked;
    [ObservableProperty] private WorkspaceDisplayMode displayMode;
    [ObservableProperty] private TimeZoneOptionViewModel selectedTimeZone;
    [ObservableProperty] private bool chartPaneVisible;
    [ObservableProperty] private bool audioEnabled;
    private InstrumentCardViewModel? activeChartInstrument;
    private bool _sessionRecoveryVisible;
    private bool _depthRetryInProgress;
    private bool _presentationLoaded;
    private bool _applyingConnectionCatalog;
    private WorkspaceLayoutDocument? _presentationSourceLayout;
    private bool _startupDisplayMarketsChanged;
    private bool _awaitingFirstStartupLiveQuote;
    private Task? _displayModeChangeTask;
    private TaskCompletionSource? _presetApplicationFinished;
    private long _presetApplicationGeneration;
    private bool _recoveringWindowPositions;
    private TaskCompletionSource? _windowRecoveryFinished;
    private string? _requestedDisplayProfileId;
    private string? _editingDisplayProfileId;
    [ObservableProperty] private bool displayProfileScheduled;
    [ObservableProperty] private TimeSpan? displayProfileStartTime;
    private EventsCardViewModel? _eventsCard;
    private ISessionDeskCloud? _executionDesk;
    [ObservableProperty] private bool executionComputerVisible;
    [ObservableProperty] private bool isExecutionComputer;
    private bool _operatorWindowsDisposed;
    private EventsWindowSettings? _lastEventsSettings;
    private DebugWindowSettings? _lastDebugSettings;
    private readonly MarketSessionMarkers _marketSessionMarkers;
    private bool _savingWorkspaceArrangement;
    [ObservableProperty] private bool workspaceUndoBlocked;

    /// <summary>
    /// Callers get a normalized header even when the stored layout has none. Normalize runs on
    /// every read, so code that reads it several times should keep it in a local, as
    /// RefreshHeaderLayout does.
    /// </summary>
    public HeaderLayoutDocument HeaderLayout => (_layout.Header ?? HeaderLayoutDocument.CreateDefault()).Normalize();

    /// <summary>
    /// A missing header or missing system-card settings counts as visible, and the same holds for
    /// the profile card below.
    /// </summary>
    public bool HeaderVersionVisible => _layout.Header?.SystemCards?.ShowVersion ?? true;

    public bool HeaderProfileVisible => _layout.Header?.SystemCards?.ShowProfile ?? true;

    /// <summary>
    /// ProfileFirst swaps the two cards: true puts the version in column 2 and the profile in
    /// column 1. False or missing keeps the version in 1 and the profile in 2.
    /// </summary>
    public int HeaderVersionColumn => _layout.Header?.SystemCards?.ProfileFirst == true ? 2 : 1;

    public int HeaderProfileColumn => _layout.Header?.SystemCards?.ProfileFirst == true ? 1 : 2;

    private bool _recoveryControlEnabled;
    public bool RecoveryControlEnabled
    {
        get => _recoveryControlEnabled;
        // Raises a change notification on every assignment, even when the value is unchanged.
        set { _recoveryControlEnabled = value; OnPropertyChanged(nameof(RecoveryControlEnabled)); }
    }

    /// <summary>
    /// Stays null until a language is picked through SelectedInstrumentVoiceLanguage, so
    /// EffectiveInstrumentVoiceLanguage keeps falling through its fallback chain until then.
    /// </summary>
    private string _instrumentVoiceLanguage = null!;
    public string RecoveryControlText
    {
        get => _recoveryControlText;
        set { _recoveryControlText = value; OnPropertyChanged(nameof(RecoveryControlText)); }
    }

    public event Action? RecoveryControlRequested;
    /// <summary>
    /// Only raises the event, and does nothing when there are no subscribers.
    /// </summary>
    public void RequestRecoveryControl() => RecoveryControlRequested?.Invoke();

    public Task<IReadOnlyList<ResolvedInstrument>> SearchHeaderInstrumentsAsync(
        string query,
        CancellationToken token = default) => _workspaceService.SearchAsync(query, token);

    public Task<ResolvedInstrument> ResolveHeaderInstrumentAsync(
        ResolvedInstrument instrument,
        CancellationToken token = default) => _workspaceService.ResolveAsync(instrument, token);

    private void RefreshHeaderLayout()
    {
        // Both collections are emptied first, so custom market items from an earlier layout stop
        // receiving runtime updates through ApplyHeaderRuntime.
        HeaderRows.Clear();
        _customHeaderMarkets.Clear();
        var header = HeaderLayout;
        for (var row = 0; row < header.Rows; row++)
        {
            var blocks = new List<HeaderBlockViewModel>();
            // Events blocks never become header rows, and a block whose Row lies outside 0 to
            // Rows-1 is never placed.
            foreach (var definition in header.Blocks.Where(block => block.Row == row && block.Kind != "Events"))
            {
                MarketPulseItemViewModel? market = null;
                if (definition.Kind == "Market")
                {
                    // The label falls back from Label to the instrument's DisplaySymbol to the key
                    // itself. For example, a blank Label, null Instrument and key "X" give the
                    // label "X". The item is stored under the block id so runtime updates can
                    // reach it.
                    if (!string.IsNullOrWhiteSpace(definition.InstrumentKey))
                    {
                        market = new MarketPulseItemViewModel(definition.Role);
                        market.ApplyCustomDefinition(
                            definition.InstrumentKey!,
                            string.IsNullOrWhiteSpace(definition.Label)
                                ? definition.Instrument?.DisplaySymbol ?? definition.InstrumentKey!
                                : definition.Label!);
                        _customHeaderMarkets[definition.Id] = market;
                    }
                    else
                    {
                        // Without a key, the block shares the pulse item of its role. This can be
                        // null when no pulse item has that role.
                        market = MarketPulseItems.FirstOrDefault(item => item.Role == definition.Role);
                    }
                }
                blocks.Add(new HeaderBlockViewModel(definition, this, market));
            }
            HeaderRows.Add(new HeaderRowViewModel(header.RowHeight, blocks));
        }
        // Replaying the snapshot fills the newly created custom items at once, instead of leaving
        // them blank until the next runtime update.
        foreach (var state in _workspaceService.GetRuntimeSnapshot())
        {
            ApplyHeaderRuntime(state);
        }
        // These properties are computed from _layout, so bindings are told to re-read them after
        // the rebuild.
        OnPropertyChanged(nameof(HeaderLayout));
        OnPropertyChanged(nameof(HeaderVersionVisible));
        OnPropertyChanged(nameof(HeaderProfileVisible));
        OnPropertyChanged(nameof(HeaderVersionColumn));
        OnPropertyChanged(nameof(HeaderProfileColumn));
    }

    private void ApplyHeaderRuntime(InstrumentRuntimeState state)
    {
        // Only the custom header items are updated here, and every one that matches the instrument
        // receives the state.
        foreach (var item in _customHeaderMarkets.Values)
        {
            if (item.Matches(state.Instrument.StableKey, state.Instrument))
            {
                item.ApplyRuntime(state);
            }
        }
    }

    public async Task SaveHeaderLayoutAsync(HeaderLayoutDocument header)
    {
        // Saves run one at a time, so one save's rollback cannot interleave with another save's
        // changes to _layout.
        await _headerSaveGate.WaitAsync();
        try
        {
            // Runs before previous is captured, so the rollback target is taken after that
            // refresh.
            RefreshLayoutConfiguration();
            var previous = HeaderLayout;
            var next = header.Normalize();
            var previousPulse = _layout.MarketPulse;
            // Only Market blocks without an instrument key count as pulse roles. For example, role
            // A with no key and role B with a key enable only A and make the pulse visible.
            var enabledRoles = next.Blocks
                .Where(block => block.Kind == "Market" && string.IsNullOrWhiteSpace(block.InstrumentKey))
                .Select(block => block.Role)
                .ToHashSet();
            // Every pulse item keeps its place and only its Enabled flag is recomputed. The pulse
            // is hidden when no role-based Market block remains.
            var pulse = previousPulse.Normalize() with
            {
                IsVisible = enabledRoles.Count > 0,
                Items = previousPulse.Normalize().Items
                    .Select(item => item with { Enabled = enabledRoles.Contains(item.Role) })
                    .ToList()
            };
            _layout = _layout with { Header = next, MarketPulse = pulse };

            // The revision is captured before the await, so the layout is saved against the
            // rollover revision in effect when the save began.
            long revision = _appliedRolloverRevision;
            var saved = await _persistence.PersistLayoutAsync(
                _layout,
                layout => _workspaceService.SaveLayoutAtRolloverRevisionAsync(layout, revision));
            // A status message means the save failed. Each part is restored only if _layout still
            // holds the instance this save put there, so a newer replacement is not overwritten;
            // then the message is thrown as an IOException.
            if (saved.HasStatusMessage)
            {
                if (ReferenceEquals(_layout.Header, next))
                {
                    _layout = _layout with { Header = previous };
                }
                if (ReferenceEquals(_layout.MarketPulse, pulse))
                {
                    _layout = _layout with { MarketPulse = previousPulse };
                }
                throw new IOException(saved.StatusMessage!);
            }

            // The pulse and header are rebuilt only after a successful save, so a failed save
            // leaves the displayed header as it was.
            _marketPulse.ApplyLayout(_layout.MarketPulse);
            RefreshHeaderLayout();
            StatusMessage = "Header saved on this Mac.";
            try
            {
                // A subscription refresh failure does not undo the save; it is only reported in
                // the status text.
                await _workspaceService.RefreshHeaderSubscriptionsAsync();
            }
            catch (Exception exception)
            {
                StatusMessage = "Header saved. Quotes will reconnect with the broker: " + exception.Message;
            }
        }
        finally
        {
            // Released in finally, so the IOException thrown on failure does not block later
            // saves.
            _headerSaveGate.Release();
        }
    }

    /// <summary>
    /// Muting takes precedence over volume. With audio enabled, a volume of 0 or less reads as
    /// silent.
    /// </summary>
    public string AudioStateText => !AudioEnabled ? "Live audio muted"
        : AudioVolume <= 0 ? "Audio silent · volume 0%" : "Live audio enabled";
    public string AudioDefaultVoiceText => ResolveVoice(_layout.Audio.DefaultVoiceId)?.Label ?? "System default";
    /// <summary>
    /// The first entry has an empty id and stands for the workspace default. Voices with empty ids
    /// are filtered out of the rest, so only one empty entry exists. A new array is built on every
    /// read.
    /// </summary>
    public IReadOnlyList<SpeechVoiceViewModel> InstrumentSpeechVoices =>
        new[] { new SpeechVoiceViewModel(string.Empty, "Workspace default", string.Empty, true) }
            .Concat(AvailableSpeechVoices.Where(voice => voice.Id.Length > 0)).ToArray();
    /// <summary>
    /// A blank VoiceId shows the workspace default with its voice label. An id that ResolveVoice
    /// cannot find shows "Unavailable voice".
    /// </summary>
    public string SelectedInstrumentVoiceText => SelectedInstrument is null
        ? "No instrument selected"
        : string.IsNullOrWhiteSpace(SelectedInstrument.LatestState.Preferences.Audio.Voice.VoiceId)
            ? "Workspace default · " + AudioDefaultVoiceText
            : ResolveVoice(SelectedInstrument.LatestState.Preferences.Audio.Voice.VoiceId)?.Label ?? "Unavailable voice";
    private void EnsureVoiceChoice(string id)
    {
        // An unknown id gets a placeholder entry flagged false, so a stored voice stays visible in
        // the choice lists instead of silently disappearing.
        if (string.IsNullOrWhiteSpace(id) || ResolveVoice(id) is not null) return;
        AvailableSpeechVoices.Add(new SpeechVoiceViewModel(id, "Unavailable voice: " + id, string.Empty, false));
        OnPropertyChanged(nameof(InstrumentSpeechVoices)); NotifyInstrumentVoicePresentation();
    }

    private void ReportAudioStatus(string message)
    {
        // The same text goes to both the audio panel status and the general status.
        AudioStatusMessage = message;
        StatusMessage = message;
    }
    /// <summary>
    /// Radio-style properties: assigning false is ignored and only true selects a mode. The setters
    /// use First, which throws if no option matches the mode.
    /// </summary>
    public bool InstrumentVoiceOff { get => _selectedDetail.VoiceMode == QuoteVoiceMode.None; set { if (value) SetInstrumentVoiceMode(QuoteVoiceMode.None); } }
    public bool InstrumentVoiceRealTime { get => _selectedDetail.VoiceMode == QuoteVoiceMode.RealTime; set { if (value) SetInstrumentVoiceMode(QuoteVoiceMode.RealTime); } }
    public bool InstrumentVoiceRounded { get => _selectedDetail.VoiceMode == QuoteVoiceMode.RoundedOnly; set { if (value) SetInstrumentVoiceMode(QuoteVoiceMode.RoundedOnly); } }
    public bool InstrumentVoiceTimer { get => _selectedDetail.VoiceMode == QuoteVoiceMode.Timer; set { if (value) SetInstrumentVoiceMode(QuoteVoiceMode.Timer); } }
    public bool InstrumentVoiceActive => _selectedDetail.VoiceMode != QuoteVoiceMode.None;
    public bool InstrumentVoiceValueLast { get => _selectedDetail.VoiceValueMode == QuoteVoiceValueMode.Last; set { if (value) SetInstrumentVoiceValueMode(QuoteVoiceValueMode.Last); } }
    public bool InstrumentVoiceValuePoints { get => _selectedDetail.VoiceValueMode == QuoteVoiceValueMode.DeltaPoints; set { if (value) SetInstrumentVoiceValueMode(QuoteVoiceValueMode.DeltaPoints); } }
    public bool InstrumentVoiceValuePercent { get => _selectedDetail.VoiceValueMode == QuoteVoiceValueMode.DeltaPercent; set { if (value) SetInstrumentVoiceValueMode(QuoteVoiceValueMode.DeltaPercent); } }
    private void SetInstrumentVoiceMode(QuoteVoiceMode mode) => SelectedInstrumentVoiceMode = SelectedInstrumentVoiceModeOptions.First(option => option.Mode == mode);
    private void SetInstrumentVoiceValueMode(QuoteVoiceValueMode mode) => SelectedInstrumentVoiceValueMode = SelectedInstrumentVoiceValueModeOptions.First(option => option.Mode == mode);
    /// <summary>
    /// Cultures come only from voices that have both a non-empty id and a non-empty culture.
    /// </summary>
    public IReadOnlyList<VoiceLanguageOptionViewModel> InstrumentVoiceLanguages => VoiceLanguageOptionViewModel.ForCultures(AvailableSpeechVoices
        .Where(voice => voice.Id.Length > 0 && voice.Culture.Length > 0).Select(voice => voice.Culture));
    public VoiceLanguageOptionViewModel? SelectedInstrumentVoiceLanguage
    {
        // Matches the effective language case-insensitively, and returns null when no available
        // voice has that culture.
        get => InstrumentVoiceLanguages.FirstOrDefault(language => language.Culture.Equals(
            EffectiveInstrumentVoiceLanguage, StringComparison.OrdinalIgnoreCase));
        set
        {
            // Null and unchanged languages are ignored. A change refreshes the choice list and the
            // selected choice but does not change the selected voice itself.
            if (value is null || value.Culture.Equals(EffectiveInstrumentVoiceLanguage, StringComparison.OrdinalIgnoreCase)) return;
            _instrumentVoiceLanguage = value.Culture;
            OnPropertyChanged(nameof(SelectedInstrumentVoiceLanguage));
            OnPropertyChanged(nameof(InstrumentVoiceChoices)); OnPropertyChanged(nameof(SelectedInstrumentVoiceChoice));
        }
    }
    /// <summary>
    /// The fallback order is the picked language, then the selected voice's culture, then the
    /// default voice's culture, then fr-FR if offered, then the first offered culture, then empty.
    /// For example, with nothing picked and a selected voice in de-DE, the result is de-DE.
    /// </summary>
    private string EffectiveInstrumentVoiceLanguage => _instrumentVoiceLanguage
        ?? NonEmpty(ResolveVoice(_selectedDetail.VoiceId)?.Culture)
        ?? NonEmpty(ResolveVoice(_layout.Audio.DefaultVoiceId)?.Culture)
        ?? InstrumentVoiceLanguages.FirstOrDefault(l => l.Culture.Equals("fr-FR", StringComparison.OrdinalIgnoreCase))?.Culture
        ?? InstrumentVoiceLanguages.FirstOrDefault()?.Culture ?? string.Empty;
    private static string? NonEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;
    /// <summary>
    /// The first entry is the workspace voice, labelled with the default voice text. The rest are
    /// voices in the effective language only.
    /// </summary>
    public IReadOnlyList<VoiceChoiceViewModel> InstrumentVoiceChoices => new[] { new VoiceChoiceViewModel(string.Empty, Loc.Format("Audio_WorkspaceVoice", AudioDefaultVoiceText)) }
        .Concat(AvailableSpeechVoices.Where(voice => voice.Id.Length > 0 && voice.Culture.Equals(
            EffectiveInstrumentVoiceLanguage, StringComparison.OrdinalIgnoreCase)).Select(voice => new VoiceChoiceViewModel(voice.Id, voice.Name))).ToArray();
    public VoiceChoiceViewModel? SelectedInstrumentVoiceChoice
    {
        get
        {
            var current = _selectedDetail.VoiceId;
            // An empty id maps to the workspace entry. Otherwise the id is resolved, keeping the
            // raw id if resolution fails. The result is null when the voice's language differs
            // from the effective one.
            if (current.Length == 0) return InstrumentVoiceChoices[0];
            var resolved = ResolveVoice(current)?.Id ?? current;
            return InstrumentVoiceChoices.FirstOrDefault(choice => choice.Id.Equals(resolved, StringComparison.Ordinal));
        }
        set
        {
            if (value is null) return;
            // The empty-id choice selects the workspace-default placeholder. Ids that do not
            // resolve leave the selection unchanged.
            if (value.Id.Length == 0) { SelectedInstrumentVoice = InstrumentSpeechVoices[0]; return; }
            var voice = ResolveVoice(value.Id);
            if (voice is not null) SelectedInstrumentVoice = voice;
        }
    }
    public string InstrumentVoiceExample
    {
        get
        {
            var instrument = SelectedInstrument;
            if (instrument is null) return string.Empty;
            // Speaks the latest state as the formatter would. Empty formatter output shows the
            // localized unavailable message instead.
            var text = new PriceSpeechFormatter().Format(instrument.LatestState);
            return text.Length == 0 ? Loc.Text("Audio_ExampleUnavailable") : Loc.Format("Audio_ExampleText", text);
        }
    }
    private void NotifyInstrumentVoicePresentation()
    {
        // All of these derive from the same selected detail and effective language, so they are
        // refreshed together whenever any of them may have changed.
        foreach (var property in new[]
        {
            nameof(InstrumentVoiceOff), nameof(InstrumentVoiceRealTime), nameof(InstrumentVoiceRounded),
            nameof(InstrumentVoiceTimer), nameof(InstrumentVoiceActive), nameof(InstrumentVoiceValueLast),
            nameof(InstrumentVoiceValuePoints), nameof(InstrumentVoiceValuePercent),
            nameof(InstrumentVoiceLanguages), nameof(SelectedInstrumentVoiceLanguage),
            nameof(InstrumentVoiceChoices), nameof(SelectedInstrumentVoiceChoice), nameof(InstrumentVoiceExample)
        }) OnPropertyChanged(property);
    }
}
