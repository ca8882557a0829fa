/*
 * Derives the instrument card's display state: layout constants and the text and visibility flags
 * for the transaction-precision badge, history-retrieval progress, session volume and card
 * visibility. RefreshPrecisionSession reads a broker session snapshot into the badge text and a
 * rejection flag, which PrecisionBadgeText, PrecisionBadgeVisible and TransactionModeDescription
 * are built from. The history properties read LatestState.HistoryRetrieval and prefer the
 * "session-bars" activity whenever its total is positive. Auto-hide works as a cycle:
 * ObserveAutoHideLast opens a visibility window after a fresh live last trade, ExpireAutoHide
 * closes it once the window has passed, and ResetAutoHideVisibility clears it outright.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Controls;
using Avalonia.Media;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public partial class InstrumentCardViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    public const int VisibleTapePrintCount = 8;
    private const double TrendChartWidth = 228;
    private const double TrendChartHeight = 133;
    private const double TrendPanelCompactLeft = 352 + 4;
    private const double TrendPanelAfterTapeLeft = 532 + 4;
    private const double OptionalPanelWidth = 254;
    /// <summary>
    /// The stride is 16 larger than the panel width.
    /// </summary>
    private const double OptionalPanelStride = 270;
    private const double PriceChartWidth = 416;
    private const double PriceChartHeight = 132;
    /// <summary>
    /// The price area (0–102) and the volume strip (107–132) leave a 5-unit gap, and the strip ends
    /// exactly at PriceChartHeight (107 + 25 = 132).
    /// </summary>
    private const double PriceChartPriceHeight = 102;
    private const double PriceChartVolumeTop = 107;
    private const double PriceChartVolumeHeight = 25;
    private const int PriceChartMaximumRenderedBuckets = 404;
    private const int ExtremeSignalPulseSteps = 10;
    private readonly TimeProvider _clock;
    private CardHeaderColorMode _cardHeaderColor;
    private CardHeaderContent _cardHeaderContent;
    [ObservableProperty]
    private bool isPreOpen;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ChartReferenceText))]
    private decimal? chartPreviousClose;
    private bool _hasAppliedQuote;
    private bool _quoteHighlightResetScheduled;
    private long _highExtremeSignalGeneration;
    private long _lowExtremeSignalGeneration;
    private long _lastOptionalPanelRefreshUtcTicks;
    private TapeRowsSignature? _lastTapeRowsSignature;
    private int _populatedTapeRowCount;
    private TrendRenderSignature? _lastTrendRenderSignature;
    private PriceChartRenderSignature? _lastPriceChartRenderSignature;
    private TimeSpan? _nativeAutoInterval;
    private InstrumentSessionCalendar _sessionCalendar;
    private InstrumentRuntimeState? _sessionDisplaySource;
    private InstrumentRuntimeState _sessionDisplayProjection;
    private (DateTimeOffset TradingStart, DateTimeOffset ChartEnd, int UnixOffset)? _sessionDisplayWindows;
    private (string WeekMarkerZone, string ClosedOpen, string ClosedClose, string WeekendClose)? _stockSessionDefinition;

    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool priceChannelVisible;
    private bool _precisionRejected;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool extendedSessionAvailable;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool extendedSessionEnabled;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool cardHeaderUsesName;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private double canvasLeft;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private double canvasTop;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private int zIndex;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HistoryRetrievalVisible)), NotifyPropertyChangedFor(nameof(HistorySpinnerVisible)), NotifyPropertyChangedFor(nameof(HistoryProgressVisible)), NotifyPropertyChangedFor(nameof(PrecisionBadgeVisible))]
    private bool tapeVisible;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool trendPanelVisible;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool chartPanelVisible;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool chartHoverVisible;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool autoHideEnabled;
    private bool _autoHideTransientVisible;
    private DateTimeOffset? _autoHideUntilUtc;
    private DateTimeOffset? _lastAutoHideLastAtUtc;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool isRevealFlashing;
    /// <summary>
    /// Bumped by each FlashReveal call so that only the most recent call's delay clears the flash.
    /// </summary>
    private long _revealGeneration;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private double chartHoverLeft;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private double chartHoverLabelLeft;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool trendChannelVisible;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool highExtremeSignalActive;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool lowExtremeSignalActive;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private double highExtremeSignalOpacity;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private double lowExtremeSignalOpacity;
    private DeskPriceFormat _priceDisplayFormat;
    private bool _showStartupDataSource;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool startupDataPending;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool startupCachedDataVisible;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool depthPanelVisible;
    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private double depthPanelLeft;
    private MarketDepthSnapshot? _lastDepthSnapshot;
    private DeskPriceFormat? _lastDepthFormat;
    private bool _depthWasReadable;

    /// <summary>
    /// Uses the system clock; the other constructor takes a TimeProvider so time can be supplied
    /// from outside.
    /// </summary>
    public InstrumentCardViewModel() : this(TimeProvider.System)
    {
    }

    public bool IsTradingHalted => HaltStatusText.Length > 0;
    public double ChartHoverLabelWidth => 260;
    /// <summary>
    /// The pattern is false for null as well as for zero or negative closes, and in those cases
    /// only the currency is shown.
    /// </summary>
    public string ChartReferenceText => ChartPreviousClose is > 0
        ? $"Prev. close {FormatPrice(ChartPreviousClose)} · {Instrument.Currency}"
        : Instrument.Currency;
    /// <summary>
    /// Filters LatestState again on every read; nothing is cached here.
    /// </summary>
    public InstrumentRuntimeState SessionDisplayState => FilterSessionData(LatestState);
    public DateTimeOffset SessionTimeUtc { get; private set; } = DateTimeOffset.UtcNow;
    public TrackedSessionPhase TrackedSessionPhase { get; private set; } = TrackedSessionPhase.Closed;
    public FontWeight LiquidHoursFontWeight => ExtendedSessionEnabled ? FontWeight.Normal : FontWeight.SemiBold;
    public FontWeight TradingHoursFontWeight => ExtendedSessionEnabled ? FontWeight.SemiBold : FontWeight.Normal;
    public bool CanSelectChartBarInterval => ChartRenderMode != QuoteChartRenderMode.Ticks;
    public bool TransactionPrecisionEnabled => LatestState.Preferences.Feeds.TransactionPrecisionEnabled;
    /// <summary>
    /// A broker rejection always shows as refused. A badge still "Precision waiting" while the tape
    /// feed reports Error or Unsupported is also shown as refused, even without a rejection.
    /// </summary>
    public string PrecisionBadgeText =>
        _precisionRejected ||
        (TransactionPrecisionEnabled &&
         _precisionBadgeText == "Precision waiting" &&
         LatestState.TapeStatus.State is InstrumentFeedStateKind.Error or InstrumentFeedStateKind.Unsupported)
            ? "Precision refused"
            : _precisionBadgeText;
    /// <summary>
    /// Arms are checked in order, so a refused badge wins even when precision is disabled. Any
    /// other text, such as "Precision offline", falls through to the disconnected description.
    /// </summary>
    public string TransactionModeDescription =>
        PrecisionBadgeText switch
        {
            "Precision refused" => "Precision unavailable · IB filtered transactions remain available",
            _ when !TransactionPrecisionEnabled => "IB filtered transactions · sampled detail",
            "Precision" => "Last · individual transactions · TradingHours",
            "Precision pending" => "Precision requested · waiting for the first tick-by-tick transaction",
            "Precision waiting" => "Precision enabled · waiting for a TradingHours subscription",
            _ => "Precision enabled · broker disconnected"
        };

    public void RefreshPrecisionSession(BrokerSessionSnapshot session)
    {
        // Matched by StableKey; null when the session has no subscription detail for this
        // instrument.
        var status = session.PrecisionSubscriptionDetails.FirstOrDefault(s => s.InstrumentKey == Instrument.StableKey);
        // A rejection counts only while connected, so a disconnect clears the refused state.
        var rejected = session.State == BrokerConnectionState.Connected &&
                       session.RejectedPrecisionInstruments.Contains(Instrument.StableKey);
        // Example: connected, detail present but unconfirmed, gives "Precision pending";
        // disconnected gives "Precision offline" whatever the details say.
        var next = session.State != BrokerConnectionState.Connected
            ? "Precision offline"
            : status is null
                ? "Precision waiting"
                : status.IsConfirmed
                    ? "Precision"
                    : "Precision pending";
        // Skips notifications when neither input changed.
        if (_precisionBadgeText == next && _precisionRejected == rejected) return;
        _precisionBadgeText = next;
        _precisionRejected = rejected;
        // All three properties derive from the two fields, so each must be re-raised.
        OnPropertyChanged(nameof(PrecisionBadgeText));
        OnPropertyChanged(nameof(PrecisionBadgeVisible));
        OnPropertyChanged(nameof(TransactionModeDescription));
    }

    public bool HistoryRetrievalVisible =>
        TapeVisible && LatestState.HistoryRetrieval.Count > 0;
    private HistoryRetrievalActivity? SessionHistory =>
        LatestState.HistoryRetrieval.GetValueOrDefault("session-bars");
    /// <summary>
    /// If "session-bars" has a positive total it is shown alone. Otherwise every activity is shown,
    /// including a "session-bars" entry whose total is not yet known.
    /// </summary>
    private IEnumerable<HistoryRetrievalActivity> DisplayedHistory
    {
        get
        {
            var session = SessionHistory;
            return session is not null && session.Total > 0
                ? [session]
                : LatestState.HistoryRetrieval.Values;
        }
    }
    /// <summary>
    /// The spinner stands for an unknown total; progress is shown only when every displayed
    /// activity has a positive total.
    /// </summary>
    public bool HistorySpinnerVisible =>
        HistoryRetrievalVisible &&
        DisplayedHistory.Any(a => a.Total <= 0);
    public bool HistoryProgressVisible =>
        HistoryRetrievalVisible && !HistorySpinnerVisible;
    /// <summary>
    /// False when there is no "session-bars" activity, because the null stage matches neither
    /// pattern.
    /// </summary>
    public bool HistoryProgressWaiting =>
        HistoryProgressVisible && SessionHistory?.Stage is "Queued" or "Pacing";
    /// <summary>
    /// The badge and the history indicator are never visible together.
    /// </summary>
    public bool PrecisionBadgeVisible =>
        TapeVisible &&
        (TransactionPrecisionEnabled || _precisionRejected) &&
        !HistoryRetrievalVisible;
    /// <summary>
    /// Each activity's completed count is clamped to [0, Total] before summing. Example: 30/40 and
    /// 50/60 give 80/100 = 80%. The denominator is positive here, because progress visibility
    /// requires at least one activity and all totals above zero.
    /// </summary>
    public double HistoryProgressPercent =>
        HistoryProgressVisible
            ? Math.Clamp(
                100d * DisplayedHistory.Sum(a => Math.Clamp(a.Completed, 0, a.Total)) /
                DisplayedHistory.Sum(a => a.Total),
                0,
                100)
            : 0;
    public string HistoryRetrievalText
    {
        get
        {
            var activity = SessionHistory;
            // Depends only on "session-bars"; other activities still show this generic text.
            if (activity is null) return "Retrieving history…";
            if (activity.Total <= 0)
                return "Checking local history…";
            // Example: Completed 45 of Total 40 clamps to 40, giving "40/40 slots covered · 0
            // missing".
            var completed = Math.Clamp(activity.Completed, 0, activity.Total);
            var progress = $"History · {completed:N0}/{activity.Total:N0} slots covered · {activity.Total - completed:N0} missing";
            // Unrecognised stages fall back to the IB retrieval message.
            var status = activity.Stage switch
            {
                "Local" or "Cache" => "Checking local history…",
                "Queued" => "Waiting for recovery",
                "Pacing" => activity.ResumeAt is { } resume
                    ? $"Waiting for IB · resumes at {resume.ToLocalTime():HH:mm:ss}"
                    : "Waiting for IB request limit",
                "Cloud" => "Retrieving missing bars from cloud…",
                _ => "Retrieving missing bars from IB…"
            };
            return $"{progress}\n{status}";
        }
    }
    public string DayVolumeDescription => LatestState.Indicators.DayVolume.IsComplete
        ? "Session volume verified"
        : "Approximate volume · historical data incomplete";

    /// <summary>
    /// Ignores non-finite or non-positive widths, and changes under 1 unit, so that small layout
    /// jitter such as 400 to 400.6 does not redraw the chart.
    /// </summary>
    public void SetNativeChartPlotWidth(double width)
    {
        if (!double.IsFinite(width) || width <= 0 || Math.Abs(width - _nativeChartPlotWidth) < 1) return;
        _nativeChartPlotWidth = width;
        UpdatePriceChartPanel(FilterSessionData(LatestState));
    }

    public bool LiquidHoursEnabled => !ExtendedSessionEnabled;
    public bool HasCardHeaderSecondaryText => CardHeaderSecondaryText.Length > 0;
    /// <summary>
    /// With auto-hide off, the workspace flag alone decides; with it on, a transient window must
    /// also be open.
    /// </summary>
    public bool IsCardVisible => WorkspaceVisible && (!AutoHideEnabled || _autoHideTransientVisible);

    /// <summary>
    /// Setting false then true forces a change notification even while a flash is already running,
    /// so the flash restarts. After 2.4 s the flag is cleared only if no newer call has started
    /// since.
    /// </summary>
    public async void FlashReveal()
    {
        var generation = ++_revealGeneration;
        IsRevealFlashing = false;
        IsRevealFlashing = true;
        await Task.Delay(TimeSpan.FromSeconds(2.4));
        if (generation == _revealGeneration)
            IsRevealFlashing = false;
    }

    /// <summary>
    /// Returns true only when the card becomes visible. A newer trade on an already visible card
    /// extends the window but returns false. Every guard must pass: auto-hide on, subscribed, not
    /// stale, feed live, a positive last price with a timestamp, and the last trade fresh within 30
    /// s.
    /// </summary>
    public bool ObserveAutoHideLast(InstrumentRuntimeState state, DateTimeOffset nowUtc, int durationMinutes)
    {
        if (!AutoHideEnabled || !state.IsSubscribed || state.IsStale) return false;
        if ((state.Quote?.FeedState ?? state.QuoteStatus.State) != InstrumentFeedStateKind.Live) return false;
        if (state.Quote is not { Last: > 0, Components.Last: { } lastAt }) return false;
        if (!QuoteFreshness.Last(state.Quote, nowUtc, TimeSpan.FromSeconds(30))) return false;
        // Repeated or older trade timestamps neither extend nor reopen the window.
        if (_lastAutoHideLastAtUtc is { } previous && lastAt <= previous) return false;
        _lastAutoHideLastAtUtc = lastAt;
        // The duration is clamped to 1–120 minutes, so 0 gives 1 minute and 500 gives 120.
        _autoHideUntilUtc = nowUtc + TimeSpan.FromMinutes(Math.Clamp(durationMinutes, 1, 120));
        if (_autoHideTransientVisible) return false;
        _autoHideTransientVisible = true;
        OnPropertyChanged(nameof(IsCardVisible));
        return true;
    }

    public bool ExpireAutoHide(DateTimeOffset nowUtc)
    {
        // Hides only once nowUtc has reached the deadline; earlier calls leave state untouched.
        if (!AutoHideEnabled || !_autoHideTransientVisible || _autoHideUntilUtc is not { } until || nowUtc < until)
            return false;
        _autoHideTransientVisible = false;
        _autoHideUntilUtc = null;
        OnPropertyChanged(nameof(IsCardVisible));
        return true;
    }

    /// <summary>
    /// Raises IsCardVisible whenever auto-hide is on, even if the card was already hidden.
    /// </summary>
    public void ResetAutoHideVisibility()
    {
        if (!AutoHideEnabled) return;
        _autoHideTransientVisible = false;
        _autoHideUntilUtc = null;
        OnPropertyChanged(nameof(IsCardVisible));
    }
}
