/*
 * Exposes the main window's bindable surface as a thin layer over helper objects. Most properties
 * read or write members of _search, _appearance, _serverSession, _toolPane, _selectedDetail and
 * similar helpers, or compute values from _workspaceService.Session on every read. Settings kept
 * in the immutable _layout record are changed by swapping in a `with` copy. Those setters raise a
 * change notification and, once _initialized is set, start a layout save. Computed usage values
 * have no setters, so NotifyMarketUsage raises their notifications as a group whenever the session
 * counts may have moved.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel
    : ObservableObject, IAsyncDisposable
{
    /// <summary>
    /// Returns a copy of current whose primary and alternative rectangles (X, Y, Width, Height and
    /// their Alternative counterparts, eight values) come from saved. Every other member keeps
    /// current's value, so newer content is combined with the older placement.
    /// </summary>
    private static HeatMapLayoutDocument PreserveHeatMapPlacement(
        HeatMapLayoutDocument current,
        HeatMapLayoutDocument saved)
        => current with
        {
            X = saved.X,
            Y = saved.Y,
            Width = saved.Width,
            Height = saved.Height,
            AlternativeX = saved.AlternativeX,
            AlternativeY = saved.AlternativeY,
            AlternativeWidth = saved.AlternativeWidth,
            AlternativeHeight = saved.AlternativeHeight
        };



    /// <summary>
    /// Each getter returns the helper's own collection, so items added or removed there show up in
    /// the view directly. No notification is raised here if a helper replaces the collection
    /// instance itself.
    /// </summary>
    public ObservableCollection<SearchResultViewModel> SearchResults => _search.SearchResults;

    public ObservableCollection<DiagnosticEntryViewModel> Diagnostics => _diagnostics.Diagnostics;

    public ObservableCollection<OperationEntryViewModel> Operations => _operations.Operations;

    public ObservableCollection<MarketAnalysisEntryViewModel> MarketAnalyses => _marketAnalyses.Rows;

    public ObservableCollection<MarketPulseItemViewModel> MarketPulseItems => _marketPulse.Items;
    /// <summary>
    /// Read straight from _marketPulse on each get. Nothing in these getters raises
    /// PropertyChanged, so the view sees new text only when these names are notified.
    /// </summary>
    public string MarketPulseServerTimeText => _marketPulse.ServerTimeText;
    public string MarketPulseEventText => _marketPulse.EventText;
    public bool MarketPulseEventVisible => _marketPulse.EventVisible;
    /// <summary>
    /// Brushes are passed to the view as strings, not brush objects, and rely on the view's
    /// conversion.
    /// </summary>
    public string MarketPulseEventBrush => _marketPulse.EventBrush;
    public string MarketPulseClockAccentBrush => _marketPulse.ClockAccentBrush;

    public ObservableCollection<AppearanceThemeOption> AppearanceThemes => _appearance.Themes;

    public string WorkspaceSummary => _workspaceSummary.Summary;

    /// <summary>
    /// The setter forwards to _search and raises no PropertyChanged itself.
    /// </summary>
    public string SearchText
    {
        get => _search.SearchText;
        set => _search.SearchText = value;
    }

    public SearchResultViewModel? SelectedSearchResult
    {
        get => _search.SelectedSearchResult;
        set => _search.SelectedSearchResult = value;
    }

    public AppearanceThemeOption SelectedAppearanceTheme
    {
        get => _appearance.SelectedTheme;
        set => _appearance.SelectedTheme = value;
    }

    public string ThemeMainBackground => _appearance.MainBackground;
    public string ThemeOuterBackground => _appearance.OuterBackground;
    public string ThemeGroupBackground => _appearance.GroupBackground;
    public string ThemeBorderBrush => _appearance.BorderBrush;
    public string ThemeCaptionForeground => _appearance.CaptionForeground;
    public string ThemeValueForeground => _appearance.ValueForeground;
    public string ThemeSecondaryForeground => _appearance.SecondaryForeground;
    public string ThemeTapeForeground => _appearance.TapeForeground;
    public string ThemeFooterForeground => _appearance.FooterForeground;

    public ObservableCollection<BrokerConnectionProfile> ServerProfiles => _serverSession.ServerProfiles;

    /// <summary>
    /// Assigning a profile only forwards it to _serverSession. Any reaction, such as filling host
    /// or port, depends on that helper.
    /// </summary>
    public BrokerConnectionProfile SelectedServerProfile
    {
        get => _serverSession.SelectedServerProfile;
        set => _serverSession.SelectedServerProfile = value;
    }
    public CardHeaderColorMode CardHeaderColor
    {
        get => _appearance.CardHeaderColor;
        set => _appearance.CardHeaderColor = value;
    }

    public CardHeaderContent CardHeaderContent
    {
        get => _appearance.CardHeaderContent;
        set => _appearance.CardHeaderContent = value;
    }

    
    public bool QuoteBidAskPriceHighlightEnabled
    {
        get => _appearance.QuoteBidAskPriceHighlightEnabled;
        set => _appearance.QuoteBidAskPriceHighlightEnabled = value;
    }

    
    public bool QuoteBidAskSizeHighlightEnabled
    {
        get => _appearance.QuoteBidAskSizeHighlightEnabled;
        set => _appearance.QuoteBidAskSizeHighlightEnabled = value;
    }

    
    public bool QuoteLastPriceHighlightEnabled
    {
        get => _appearance.QuoteLastPriceHighlightEnabled;
        set => _appearance.QuoteLastPriceHighlightEnabled = value;
    }

    
    public bool QuoteLegendVisible
    {
        get => _appearance.QuoteLegendVisible;
        set => _appearance.QuoteLegendVisible = value;
    }

    
    /// <summary>
    /// Unlike the _layout-backed setters below, this one has no equality guard: assigning the same
    /// text still raises PropertyChanged.
    /// </summary>
    public string TradeSyncStatus
    {
        get => _tradeSyncStatus;
        set
        {
            _tradeSyncStatus = value;
            OnPropertyChanged(nameof(TradeSyncStatus));
        }
    }

    
    public string MarketSyncStatus
    {
        get => _marketSyncStatus;
        set
        {
            _marketSyncStatus = value;
            OnPropertyChanged(nameof(MarketSyncStatus));
        }
    }

    /// <summary>
    /// The session-recovery properties share one pattern: a private backing field and an
    /// unconditional notification on every set, including an unchanged value.
    /// </summary>
    public string SessionRecoveryMessage
    {
        get => _sessionRecoveryMessage;
        set { _sessionRecoveryMessage = value; OnPropertyChanged(nameof(SessionRecoveryMessage)); }
    }

    public string SessionRecoveryCount
    {
        get => _sessionRecoveryCount;
        set { _sessionRecoveryCount = value; OnPropertyChanged(nameof(SessionRecoveryCount)); }
    }

    public bool SessionRecoveryVisible
    {
        get => _sessionRecoveryVisible;
        set { _sessionRecoveryVisible = value; OnPropertyChanged(nameof(SessionRecoveryVisible)); }
    }

    public string SessionRecoverySummary
    {
        get => _sessionRecoverySummary;
        set { _sessionRecoverySummary = value; OnPropertyChanged(nameof(SessionRecoverySummary)); }
    }

    public string SessionRecoveryDetails
    {
        get => _sessionRecoveryDetails;
        set { _sessionRecoveryDetails = value; OnPropertyChanged(nameof(SessionRecoveryDetails)); }
    }

    /// <summary>
    /// The value is clamped to 10–300 before comparing, so 5 is stored as 10 and 600 as 300. If the
    /// clamped value already matches, nothing is notified or saved. The save runs only after
    /// _initialized is set, so values applied before then are not written back.
    /// </summary>
    public int MarketSyncIntervalSeconds
    {
        get => _layout.MarketSyncIntervalSeconds;
        set
        {
            // Clamping before the equality check means a second out-of-range request, such as 400
            // when 300 is stored, is treated as no change.
            var clamped = Math.Clamp(value, 10, 300);
            if (_layout.MarketSyncIntervalSeconds == clamped) return;
            _layout = _layout with { MarketSyncIntervalSeconds = clamped };
            OnPropertyChanged(nameof(MarketSyncIntervalSeconds));
            if (_initialized) PersistLayoutOnlyAsync(false);
        }
    }

    /// <summary>
    /// The retention is clamped to 1–365 days: 0 becomes 1 and 1000 becomes 365. It then follows
    /// the same compare, copy, notify and conditional-save steps as MarketSyncIntervalSeconds.
    /// </summary>
    public int LocalMarketRetentionDays
    {
        get => _layout.LocalMarketRetentionDays;
        set
        {
            var clamped = Math.Clamp(value, 1, 365);
            if (_layout.LocalMarketRetentionDays == clamped) return;
            _layout = _layout with
            {
                LocalMarketRetentionDays = clamped
            };
            OnPropertyChanged(nameof(LocalMarketRetentionDays));
            if (_initialized) PersistLayoutOnlyAsync(false);
        }
    }

     /// <summary>
     /// A plain flag with no range to enforce. Only the equality guard stops redundant
     /// notifications and saves.
     /// </summary>
     public bool KeepLocalMarketArchives
     {
         get => _layout.KeepLocalMarketArchives;
         set
         {
             if (_layout.KeepLocalMarketArchives == value) return;
             _layout = _layout with { KeepLocalMarketArchives = value };
             OnPropertyChanged(nameof(KeepLocalMarketArchives));
             if (_initialized) PersistLayoutOnlyAsync(false);
         }
     }

     /// <summary>
     /// Same guarded copy, notify and save pattern as KeepLocalMarketArchives.
     /// </summary>
     public bool PerformanceRuntimeLoggingEnabled
     {
         get => _layout.PerformanceRuntimeLoggingEnabled;
         set
         {
             if (_layout.PerformanceRuntimeLoggingEnabled == value) return;
             _layout = _layout with { PerformanceRuntimeLoggingEnabled = value };
             OnPropertyChanged(nameof(PerformanceRuntimeLoggingEnabled));
             if (_initialized) PersistLayoutOnlyAsync(false);
         }
     }

    public ObservableCollection<QuoteHighlightModeOptionViewModel> QuoteHighlightModes => _appearance.HighlightModes;

    /// <summary>
    /// The getter finds the option whose Mode equals the current mode. It returns null if no option
    /// matches, so a selector bound here shows no selection.
    /// </summary>
    public QuoteHighlightModeOptionViewModel? QuoteHighlightMode
    {
        get => _appearance.HighlightModes.FirstOrDefault(option => option.Mode == _appearance.HighlightMode);
        set
        {
            // A null value, for example from a list clearing its selection, leaves the mode
            // unchanged, and so does reselecting the current mode. Any notification comes from
            // _appearance.
            if (value is null || _appearance.HighlightMode == value.Mode)
            {
                return;
            }

            _appearance.HighlightMode = value.Mode;
        }
    }

    /// <summary>
    /// No range check here; any limit on the duration belongs to _appearance.
    /// </summary>
    public int QuoteHighlightDurationMs
    {
        get => _appearance.HighlightDurationMs;
        set => _appearance.HighlightDurationMs = value;
    }

    public string Host
    {
        get => _serverSession.Host;
        set => _serverSession.Host = value;
    }

    public string PortText
    {
        get => _serverSession.PortText;
        set => _serverSession.PortText = value;
    }

    public string ClientIdText
    {
        get => _serverSession.ClientIdText;
        set => _serverSession.ClientIdText = value;
    }

    public bool UseDelayedData
    {
        get => _serverSession.UseDelayedData;
        set => _serverSession.UseDelayedData = value;
    }

    public bool AutoConnect
    {
        get => _serverSession.AutoConnect;
        set => _serverSession.AutoConnect = value;
    }

    /// <summary>
    /// Read from the current session snapshot on every get, not cached, so the value is only as
    /// fresh as the last notification for it.
    /// </summary>
    public int DepthSubscriptions => _workspaceService.Session.DepthSubscriptions;

    /// <summary>
    /// Shows the count against the estimated capacity, e.g. 3 subscriptions with an estimate of 8
    /// gives "3 / 8".
    /// </summary>
    public string DepthUsageText => $"{DepthSubscriptions} / {_workspaceService.Session.DepthCapacityEstimate}";

    /// <summary>
    /// Keeps the gauge maximum at least 1, so an estimate of 0 or less still yields a usable gauge
    /// range.
    /// </summary>
    public int DepthGaugeMaximum => Math.Max(1, _workspaceService.Session.DepthCapacityEstimate);

    /// <summary>
    /// Derived entirely from DepthLimitMessage, so the banner is shown exactly when a message is
    /// produced.
    /// </summary>
    public bool DepthLimitVisible => !string.IsNullOrEmpty(DepthLimitMessage);

    /// <summary>
    /// The checks are ordered. Disconnected gives no message, any rejected instrument gives the
    /// refusal text, and otherwise a full estimate gives the capacity text. For example, connected
    /// with no rejections, 8 subscriptions and an estimate of 8 shows the capacity message; 7 of 8
    /// shows nothing.
    /// </summary>
    public string DepthLimitMessage
    {
        get
        {
            var session = _workspaceService.Session;

            // Counts from a disconnected session are not reported, so the banner is hidden
            // whenever the state is anything other than Connected.
            if (session.State != BrokerConnectionState.Connected)
            {
                return "";
            }

            // An actual refusal from the broker takes priority over the estimate, even when the
            // count is below capacity.
            if (session.RejectedDepthQuotaInstruments.Count > 0)
            {
                return "IB refused an order book because its limit was reached (309). The quota is shared with TWS and other API clients. Disable an unused book, then click Depth again.";
            }

            // With no subscriptions nothing is shown, even if the estimate is 0 or negative, so an
            // empty session never reports a full quota.
            if (DepthSubscriptions <= 0 ||
                DepthSubscriptions < session.DepthCapacityEstimate)
            {
                return "";
            }

            return "Estimated order book capacity reached. To open another book, disable an unused one. The quota is shared with TWS and other API clients.";
        }
    }

    /// <summary>
    /// Like the depth count, these are read from the session snapshot each time.
    /// </summary>
    public int MarketDataSubscriptions => _workspaceService.Session.MarketDataSubscriptions;
    public int PrecisionSubscriptions => _workspaceService.Session.PrecisionSubscriptions;

    /// <summary>
    /// Formatted as "count / estimate", e.g. 45 of 100 gives "45 / 100".
    /// </summary>
    public string MarketDataUsageText =>
        $"{MarketDataSubscriptions} / {_workspaceService.Session.MarketDataCapacityEstimate}";

    public string PrecisionUsageText =>
        $"{PrecisionSubscriptions} / {_workspaceService.Session.PrecisionCapacityEstimate}";

    /// <summary>
    /// The same floor of 1 as DepthGaugeMaximum keeps both gauges drawable when an estimate is 0.
    /// </summary>
    public int MarketDataGaugeMaximum =>
        Math.Max(1, _workspaceService.Session.MarketDataCapacityEstimate);

    public int PrecisionGaugeMaximum =>
        Math.Max(1, _workspaceService.Session.PrecisionCapacityEstimate);

    /// <summary>
    /// These eleven properties are computed and have no setters, so nothing else raises their
    /// notifications. A call here makes bindings re-read every usage count, text, gauge maximum and
    /// the depth banner together.
    /// </summary>
    private void NotifyMarketUsage()
    {
        foreach (var property in new[]
        {
            nameof(MarketDataSubscriptions), nameof(PrecisionSubscriptions), nameof(MarketDataUsageText), nameof(PrecisionUsageText), nameof(MarketDataGaugeMaximum), nameof(PrecisionGaugeMaximum),
            nameof(DepthSubscriptions), nameof(DepthUsageText), nameof(DepthGaugeMaximum),
            nameof(DepthLimitVisible), nameof(DepthLimitMessage)
        })
        {
            OnPropertyChanged(property);
        }
    }

    public string SessionText => _serverSession.SessionText;

    public string SessionClientIdText => _serverSession.SessionClientIdText;

    public string ConnectionEditorClientIdPlaceholder => _serverSession.ConnectionEditorClientIdPlaceholder;

    /// <summary>
    /// Raised by ChangeAutoShutdown after the new settings are stored and their properties
    /// notified.
    /// </summary>
    public event EventHandler? AutoShutdownSettingsChanged;

    /// <summary>
    /// When the layout holds no AutoShutdown value, a fresh default instance is built on every read
    /// rather than stored.
    /// </summary>
    public AutoShutdownSettings AutoShutdownSettings => _layout.AutoShutdown ?? new();

    public bool AutoShutdownEnabled
    {
        get => AutoShutdownSettings.Enabled;
        // Builds a copy with only Enabled changed. ChangeAutoShutdown drops it if it equals the
        // current settings.
        set => ChangeAutoShutdown(AutoShutdownSettings with { Enabled = value });
    }

    public TimeSpan? AutoShutdownTime
    {
        // Converts the stored time of day to a TimeSpan. The nullable type lets the view assign
        // null, which the setter ignores.
        get => AutoShutdownSettings.Time.ToTimeSpan();
        set
        {
            // Rejects null and anything outside one day, e.g. -01:00 or 1.02:00 (TotalDays about
            // 1.08). Such values are dropped silently rather than clamped.
            if (value is not { TotalDays: >= 0 and < 1 })
            {
                return;
            }

            // Seconds and smaller units are discarded, so 08:30:45.5 is stored as 08:30:00.
            ChangeAutoShutdown(AutoShutdownSettings with
            {
                Time = TimeOnly.FromTimeSpan(new TimeSpan(
                    value.Value.Hours,
                    value.Value.Minutes,
                    0))
            });
        }
    }

    /// <summary>
    /// The shared path for both shutdown setters. It ignores settings equal to the current ones,
    /// stores the rest in a new _layout copy, notifies both bound properties, raises
    /// AutoShutdownSettingsChanged, then saves if initialized.
    /// </summary>
    private void ChangeAutoShutdown(AutoShutdownSettings settings)
    {
        if (settings == AutoShutdownSettings)
        {
            return;
        }

        _layout = _layout with { AutoShutdown = settings };
        OnPropertyChanged(nameof(AutoShutdownEnabled));
        OnPropertyChanged(nameof(AutoShutdownTime));
        // Raised after _layout is replaced, so a handler reading AutoShutdownSettings sees the new
        // values.
        AutoShutdownSettingsChanged?.Invoke(this, EventArgs.Empty);

        if (_initialized)
        {
            PersistLayoutOnlyAsync(false);
        }
    }

    public string SessionStatusMessage => _serverSession.SessionStatusMessage;

    public string SessionServerVersionText => _serverSession.SessionServerVersionText;

    public string SessionServerTimeText => _serverSession.SessionServerTimeText;

    /// <summary>
    /// Exposes the whole session snapshot, not individual fields, for the clock to read.
    /// </summary>
    public BrokerSessionSnapshot ClockSession => _workspaceService.Session;

    /// <summary>
    /// Passes straight to the workspace service and returns its task without awaiting it.
    /// </summary>
    public Task SetTradeDepthVisibleAsync(string instrumentKey, bool visible) =>
        _workspaceService.SetTradeDepthVisibleAsync(
            instrumentKey,
            visible);

    /// <summary>
    /// Recomputed from a new runtime snapshot on each read; nothing is cached here.
    /// </summary>
    public decimal? ClockTrendValue =>
        ClockTrendProjection.Resolve(
            _workspaceService.GetRuntimeSnapshot());

    public string SessionAccountsText => _serverSession.SessionAccountsText;

    public string SessionAccountTypeText => _serverSession.SessionAccountTypeText;

    public IBrush SessionAccountBadgeBrush => _serverSession.SessionAccountBadgeBrush;
    public bool RealAccountApiWritesEnabled => _serverSession.RealAccountApiWritesEnabled;
    public bool CanChangeRealAccountApiWrites => _serverSession.CanChangeRealAccountApiWrites;
    public bool TradingPermissionEnabled => _serverSession.TradingPermissionEnabled;
    public bool CanChangeTradingPermission => _serverSession.CanChangeTradingPermission;
    public bool IsCheckingTradingPermission => _serverSession.IsCheckingTradingPermission;
    public string TradingPermissionStateText => _serverSession.TradingPermissionStateText;
    public IBrush TradingPermissionStateBrush => _serverSession.TradingPermissionStateBrush;
    /// <summary>
    /// Returns the same command object as ToggleRealAccountApiWritesCommand, so both bindings drive
    /// one command and share its CanExecute state.
    /// </summary>
    public IAsyncRelayCommand ToggleTradingPermissionCommand => ToggleRealAccountApiWritesCommand;
    public string ApiWritePermissionText => _serverSession.ApiWritePermissionText;

    /// <summary>
    /// The title uses ReviewedSession rather than _workspaceService.Session. The account type is
    /// appended only while that session is Connected.
    /// </summary>
    public string SessionWindowTitle =>
        _serverSession.ReviewedSession.State == BrokerConnectionState.Connected
            ? BuildIdentity.WindowTitle + " · " + SessionAccountTypeText
            : BuildIdentity.WindowTitle;
    /// <summary>
    /// Get-only, so it can be assigned only during construction.
    /// </summary>
    public IAsyncRelayCommand ToggleRealAccountApiWritesCommand { get; }

    public string SessionNextOrderIdText => _serverSession.SessionNextOrderIdText;

    /// <summary>
    /// Fixed bounds for the request-rate control, exposed as properties so the view can bind its
    /// minimum and maximum.
    /// </summary>
    public double IbRequestRateMinimumSeconds => 0.1;

    public double IbRequestRateMaximumSeconds => 2.5;

    /// <summary>
    /// "0.##" with the invariant culture always uses a dot and at most two decimals: 0.5 gives "0.5
    /// req/s", 1.234 gives "1.23 req/s", and 2 gives "2 req/s".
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
    /// The command properties are get-only, so they are set once during construction and never
    /// replaced, and bindings never need a change notification for them.
    /// </summary>
    public IAsyncRelayCommand ConnectCommand { get; }
    public IAsyncRelayCommand DisconnectCommand { get; }
    public IAsyncRelayCommand SearchCommand { get; }
    public IRelayCommand<InstrumentCardViewModel> SelectInstrumentCommand { get; }
    public IAsyncRelayCommand AddSelectedSearchResultCommand { get; }
    public IAsyncRelayCommand RemoveSelectedInstrumentCommand { get; }
    public IAsyncRelayCommand<AppearanceThemeOption?> ApplyAppearancePresetCommand { get; }
    public IRelayCommand<string> SelectToolTabCommand { get; }
    public IRelayCommand<string> SelectSettingsTabCommand { get; }
    public IRelayCommand ToggleToolPaneCommand { get; }
    public IRelayCommand ZoomInWorkspaceCommand { get; }
    public IRelayCommand ZoomOutWorkspaceCommand { get; }
    public IRelayCommand ResetWorkspaceZoomCommand { get; }
    public IAsyncRelayCommand ResetPanelPositionsCommand { get; }
    public IAsyncRelayCommand<MarketPulseItemViewModel> RemoveMarketPulseItemCommand { get; }
    public IRelayCommand NewServerConnectionCommand { get; }
    public IRelayCommand EditServerConnectionCommand { get; }
    public IAsyncRelayCommand DeleteServerConnectionCommand { get; }
    public IAsyncRelayCommand SaveServerConnectionCommand { get; }
    public IRelayCommand CancelServerConnectionCommand { get; }
    public IAsyncRelayCommand TestSelectedInstrumentVoiceCommand { get; }
    public IAsyncRelayCommand<AudioSoundOptionViewModel?> TestSelectedInstrumentSoundCommand { get; }
    public IAsyncRelayCommand<AudioSoundOptionViewModel?> ChooseSelectedInstrumentSoundCommand { get; }
    public IAsyncRelayCommand<WorkspaceAudioSoundOptionViewModel?> ChooseWorkspaceAudioSoundCommand { get; }

    /// <summary>
    /// WorkspaceZoom is a factor scaled to a whole percentage: 1.25 gives "125%" and 0.333 gives
    /// "33%".
    /// </summary>
    public string WorkspaceZoomLabel => $"{WorkspaceZoom * 100:0}%";

    /// <summary>
    /// The tool-pane properties forward to _toolPane, which owns the pane's state and derived
    /// flags.
    /// </summary>
    public double ToolPaneHeight
    {
        get => _toolPane.ToolPaneHeight;
        set => _toolPane.ToolPaneHeight = value;
    }

    public bool ToolPaneCollapsed
    {
        get => _toolPane.ToolPaneCollapsed;
        set => _toolPane.ToolPaneCollapsed = value;
    }

    public string SelectedToolTab
    {
        get => _toolPane.SelectedToolTab;
        set => _toolPane.SelectedToolTab = value;
    }

    public string SelectedSettingsTab
    {
        get => _toolPane.SelectedSettingsTab;
        set => _toolPane.SelectedSettingsTab = value;
    }

    public bool CompactServerSettingsLayout
    {
        get => _toolPane.CompactServerSettingsLayout;
        set => _toolPane.CompactServerSettingsLayout = value;
    }

    public bool ToolPaneExpanded => _toolPane.ToolPaneExpanded;

    public bool ToolBarHidden => _toolPane.ToolBarHidden;
    public bool ToolBarVisible => _toolPane.ToolBarVisible;
    public bool ToolBarOnly => _toolPane.ToolBarOnly;

    public string ToolPaneStateText => _toolPane.ToolPaneStateText;

    public string ToolPaneHeightLabel => _toolPane.ToolPaneHeightLabel;

    /// <summary>
    /// Rounded to a whole number, so 72.6 shows as "73%".
    /// </summary>
    public string AudioVolumeLabel => $"{AudioVolume:0}%";

    /// <summary>
    /// The audio settings go through ApplyAudioSettings with a copy of _layout.Audio that has one
    /// field changed. _initialized is passed along instead of being checked here.
    /// </summary>
    public bool AudioMarketEventsEnabled
    {
        get => _layout.Audio.MarketEventsEnabled;
        set => ApplyAudioSettings(
            _layout.Audio with { MarketEventsEnabled = value },
            _initialized);
    }

    public string AudioMarketEventSoundPath
    {
        get => _layout.Audio.MarketEventSoundPath;
        // A null path is stored as an empty string, so the audio settings never hold null paths.
        set => ApplyAudioSettings(
            _layout.Audio with
            {
                MarketEventSoundPath = value ?? ""
            },
            _initialized);
    }

    public bool AudioMarketAlertsEnabled
    {
        get => _layout.Audio.MarketAlertsEnabled;
        set => ApplyAudioSettings(
            _layout.Audio with { MarketAlertsEnabled = value },
            _initialized);
    }

    public string AudioMarketAlertSoundPath
    {
        get => _layout.Audio.MarketAlertSoundPath;
        // Same null-to-empty rule as the market event sound path.
        set => ApplyAudioSettings(
            _layout.Audio with
            {
                MarketAlertSoundPath = value ?? ""
            },
            _initialized);
    }

    public bool AudioMarketBellEnabled
    {
        get => _layout.Audio.MarketBellEnabled;
        set => ApplyAudioSettings(
            _layout.Audio with { MarketBellEnabled = value },
            _initialized);
    }

    public string AudioMarketBellSoundPath
    {
        get => _layout.Audio.MarketBellSoundPath;
        // Same null-to-empty rule as the other sound paths.
        set => ApplyAudioSettings(
            _layout.Audio with
            {
                MarketBellSoundPath = value ?? ""
            },
            _initialized);
    }

    /// <summary>
    /// The Is...Active flags are computed by _toolPane from the selected tool and settings tabs.
    /// </summary>
    public bool IsSelectionToolActive => _toolPane.IsSelectionToolActive;

    public bool IsSearchToolActive => _toolPane.IsSearchToolActive;

    public bool IsDiagnosticsToolActive => _toolPane.IsDiagnosticsToolActive;

    public bool IsOperationsToolActive => _toolPane.IsOperationsToolActive;

    public bool IsSettingsToolActive => _toolPane.IsSettingsToolActive;

    public bool IsAppearanceSettingsActive => _toolPane.IsAppearanceSettingsActive;

    public bool IsWorkspaceSettingsActive => _toolPane.IsWorkspaceSettingsActive;

    public bool IsAudioSettingsActive => _toolPane.IsAudioSettingsActive;

    public bool IsServerSettingsActive => _toolPane.IsServerSettingsActive;

    /// <summary>
    /// Grid column and row definitions are supplied as strings, so the server settings layout can
    /// switch between arrangements by binding alone.
    /// </summary>
    public string ServerSettingsColumnDefinitions => _toolPane.ServerSettingsColumnDefinitions;
    public string ServerSettingsRowDefinitions => _toolPane.ServerSettingsRowDefinitions;
    public int ServerSessionColumn => _toolPane.ServerSessionColumn;
    public int ServerSessionRow => _toolPane.ServerSessionRow;

    /// <summary>
    /// The canvas size comes from _workspaceCanvas and is read-only here.
    /// </summary>
    public double WorkspaceCanvasWidth => _workspaceCanvas.CanvasWidth;

    public double WorkspaceCanvasHeight => _workspaceCanvas.CanvasHeight;

    public string SelectedInstrumentTitle => _selectedDetail.Title;

    public string SelectedInstrumentSummary => _selectedDetail.Summary;

    /// <summary>
    /// The badge text, colours and tooltip are separate properties, so each binds independently.
    /// </summary>
    public string SelectedInstrumentStatusBadgeText => _selectedDetail.StatusBadgeText;
    public string SelectedInstrumentStatusBadgeBackground => _selectedDetail.StatusBadgeBackground;
    public string SelectedInstrumentStatusBadgeForeground => _selectedDetail.StatusBadgeForeground;
    public string SelectedInstrumentStatusBadgeToolTip => _selectedDetail.StatusBadgeToolTip;

    public string SelectedInstrumentFeeds => _selectedDetail.Feeds;

    /// <summary>
    /// Holds the feed rows that the per-feed properties below search by label.
    /// </summary>
    public IReadOnlyList<FeedStatusRowViewModel> SelectedInstrumentFeedRows => _selectedDetail.FeedRows;

    /// <summary>
    /// Takes the first row whose Label is exactly "Quote" (case-sensitive) and returns null if
    /// there is none. The Bars, Precision and Depth properties work the same way.
    /// </summary>
    public FeedStatusRowViewModel? SelectedInstrumentQuoteFeed =>
        SelectedInstrumentFeedRows.FirstOrDefault(row => row.Label == "Quote");

    public FeedStatusRowViewModel? SelectedInstrumentBarsFeed =>
        SelectedInstrumentFeedRows.FirstOrDefault(row => row.Label == "Bars");

    public FeedStatusRowViewModel? SelectedInstrumentPrecisionFeed =>
        SelectedInstrumentFeedRows.FirstOrDefault(row => row.Label == "Precision");

    public FeedStatusRowViewModel? SelectedInstrumentDepthFeed =>
        SelectedInstrumentFeedRows.FirstOrDefault(row => row.Label == "Depth");

    /// <summary>
    /// The benchmark properties are prepared by _selectedDetail; BenchmarkVisible controls whether
    /// the view shows the panel.
    /// </summary>
    public bool SelectedInstrumentBenchmarkVisible => _selectedDetail.BenchmarkVisible;

    public string SelectedInstrumentBenchmarkStatusText => _selectedDetail.BenchmarkStatusText;

    public string SelectedInstrumentBenchmarkDisplayText => _selectedDetail.BenchmarkDisplayText;

    public string SelectedInstrumentBenchmarkModeText => _selectedDetail.BenchmarkModeText;

    public string SelectedInstrumentBenchmarkSourceBase100Text => _selectedDetail.BenchmarkSourceBase100Text;

    public string SelectedInstrumentBenchmarkBase100Text => _selectedDetail.BenchmarkBase100Text;

    public string SelectedInstrumentBenchmarkDeltaText => _selectedDetail.BenchmarkDeltaText;

    public string SelectedInstrumentBenchmarkDetailText => _selectedDetail.BenchmarkDetailText;

    /// <summary>
    /// The selected instrument's quote values arrive preformatted as text from _selectedDetail.
    /// </summary>
    public string SelectedInstrumentLastText => _selectedDetail.LastText;

    public string SelectedInstrumentDeltaText => _selectedDetail.DeltaText;

    public string SelectedInstrumentVolumeText => _selectedDetail.VolumeText;

    public string SelectedInstrumentVolumeRateText => _selectedDetail.VolumeRateText;

    /// <summary>
    /// Read through from _selectedDetail like the other quote fields, with no formatting applied
    /// here.
    /// </summary>
    public string SelectedInstrumentBidSizeText => _selectedDetail.BidSizeText;
}
