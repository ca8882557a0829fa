/*
 * Holds the display state of an instrument card: observable text, brush and layout properties for
 * the UI to bind to, plus the logic that turns a session calendar into readable hours, filters
 * bars, tape and relative-strength points to the displayed session, tracks whether cached startup
 * data is shown, applies an appearance theme and builds the card header text.
 * RefreshSessionAppearance recomputes the session phase and readout from a supplied time, and
 * reapplies header colours only when the pre-open flag changes. FilterSessionData keeps its last
 * filtered projection, keyed on the identity of the input lists, so repeated calls with the same
 * lists reuse the filtered copies. ApplyAppearanceTheme copies theme brushes into properties first
 * and then runs refreshes that read those properties.
 */
using System.Collections.ObjectModel;
using DorneRa.Desktop.Controls;
using TALRIVO.Domain;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Collections;
using Avalonia;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop.ViewModels;

public partial class InstrumentCardViewModel : ObservableObject
{
    /// <summary>
    /// Rail geometry is built for a width of 320, the same as the rangeFooterWidth default below.
    /// </summary>
    private WorkspaceRangeRailGeometry _rangeRailGeometry = WorkspaceRangeRail.Create(320d);
    private AppearanceThemeOption _appearanceTheme = AppearanceThemeOption.Resolve("talrivo-dark");
    private TradingHaltState _appearanceHaltState = (TradingHaltState)(-1);
    /// <summary>
    /// Changing this text also raises a change notification for IsTradingHalted, so bindings to
    /// that computed property refresh with it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTradingHalted))]
    private string haltStatusText = string.Empty;
    [ObservableProperty] private string outerBorderBrush = "#263442";
    [ObservableProperty] private string chartPositiveBrush = "#85BFFF";
    [ObservableProperty] private string chartCurrentBrush = "#ECF1F6";
    private QuoteHighlightMode _highlightMode = QuoteHighlightMode.Background;
    private int _highlightDurationMs = 1000;

    /// <summary>
    /// A fixed set of VisibleTapePrintCount row objects is created once behind a read-only wrapper.
    /// The list never grows or shrinks, so tape updates have to go through these existing rows.
    /// </summary>
    public IReadOnlyList<TapePrintRowViewModel> TapeRows { get; } = Array.AsReadOnly((from _ in Enumerable.Range(0, VisibleTapePrintCount)
                                                                     select new TapePrintRowViewModel()).ToArray());
    private bool _bidAskPriceHighlightEnabled = true;
    private bool _bidAskSizeHighlightEnabled = true;
    private bool _lastPriceHighlightEnabled = true;
    private IReadOnlyList<MiniPriceChartBucket> _priceChartBuckets = [];
    private bool _priceChartShowVolume = true;
    private double _nativeChartPlotWidth = 416d;

    [ObservableProperty] private double tapePanelLeft = 356d;
    [ObservableProperty] private double tapePanelWidth = 151d;
    [ObservableProperty] private double trendPanelLeft = TrendPanelCompactLeft;
    [ObservableProperty] private double chartPanelLeft = 356d;
    [ObservableProperty] private IReadOnlyList<PriceChartCandleViewModel> chartCandles = [];
    [ObservableProperty] private IReadOnlyList<PriceChartVolumeViewModel> chartVolumes = [];
    [ObservableProperty] private bool chartVolumeVisible = true;
    [ObservableProperty] private IReadOnlyList<RealtimeBarSnapshot> chartBars = [];
    [ObservableProperty] private QuoteChartBarInterval chartBarInterval = QuoteChartBarInterval.FiveMinutes;
    [ObservableProperty] private IReadOnlyList<MiniPriceChartBucket> chartBuckets = [];
    [ObservableProperty] private IReadOnlyList<PriceChartLineSegmentViewModel> chartCloseLineSegments = [];
    [ObservableProperty] private IReadOnlyList<PriceChartAxisLabelViewModel> chartTimeLabels = [];
    [ObservableProperty] private IReadOnlyList<PriceChartGridLineViewModel> chartGridLines = [];
    [ObservableProperty] private string chartHighText = "-";
    [ObservableProperty] private string chartLowText = "-";
    [ObservableProperty] private string chartLastText = "-";
    [ObservableProperty] private string chartTimeRangeText = string.Empty;
    [ObservableProperty] private string chartEmptyText = "No 5 min bars";
    [ObservableProperty] private bool workspaceVisible = true;
    [ObservableProperty] private string chartHoverText = string.Empty;
    [ObservableProperty] private IReadOnlyList<RelativeStrengthPoint> trendPoints = [];
    [ObservableProperty] private IReadOnlyList<TrendBarViewModel> trendBars = [];
    /// <summary>
    /// Unlike the other chart collections, this is a mutable AvaloniaList, so points can change in
    /// place as well as by replacing the whole list.
    /// </summary>
    [ObservableProperty] private AvaloniaList<Point> trendPolylinePoints = [];
    [ObservableProperty] private IReadOnlyList<TrendLineSegmentViewModel> trendPolylineSegments = [];
    [ObservableProperty] private double trendZeroTop = 66.5d;
    [ObservableProperty] private string trendCurrentValueText = "-";
    [ObservableProperty] private string trendBenchmarkLabel = "No benchmark";
    [ObservableProperty] private string trendAnchorLabel = "-";
    [ObservableProperty] private string trendDirectionText = "Neutral";
    [ObservableProperty] private string trendDirectionBrush = "#7A858F";
    [ObservableProperty] private string chartGridBrush = "#22303D";
    [ObservableProperty] private string chartAxisBrush = "#71808F";
    [ObservableProperty] private string positiveBrush = "#85BFFF";
    [ObservableProperty] private string negativeBrush = "#FFBA76";
    [ObservableProperty] private double cardWidth = 345d;
    [ObservableProperty] private double rangeFooterWidth = 320d;
    [ObservableProperty] private string highExtremeSignalBrush = "#85BFFF";
    [ObservableProperty] private string lowExtremeSignalBrush = "#FFBA76";
    public ResolvedInstrument Instrument { get; private set; } = new ResolvedInstrument();
    public InstrumentRuntimeState LatestState { get; private set; } = new InstrumentRuntimeState();
    [ObservableProperty] private IReadOnlyList<OrderBookLevelViewModel> depthRows = [];
    [ObservableProperty] private string depthEmptyText = "Waiting for order book…";
    [ObservableProperty] private string liquidHoursDescription = string.Empty;
    [ObservableProperty] private string tradingHoursDescription = string.Empty;
    [ObservableProperty] private string sessionScheduleContext = string.Empty;
    [ObservableProperty] private bool chartHighVisible = true;
    [ObservableProperty] private bool chartLowVisible = true;
    [ObservableProperty] private bool chartPreviousCloseVisible = true;
    [ObservableProperty] private bool chartCurrentPriceVisible = true;
    [ObservableProperty] private IReadOnlyList<MiniPriceTrendChannel> priceTrendChannels = [];
    [ObservableProperty] private string chartSessionDescription = "Trading hours unavailable";
    [ObservableProperty] private TimeSpan nativeChartInterval = TimeSpan.FromMinutes(5);
    [ObservableProperty] private string nativeChartIntervalText = "Auto";
    private string _precisionBadgeText = "Precision offline";

    [ObservableProperty] private string displaySymbol = string.Empty;
    [ObservableProperty] private string longName = string.Empty;
    [ObservableProperty] private string panelTitle = string.Empty;
    [ObservableProperty] private string lastText = "-";
    [ObservableProperty] private string deltaText = "-";
    [ObservableProperty] private string dayVolumeText = "-";
    [ObservableProperty] private string bidSizeText = "-";
    [ObservableProperty] private string bidPriceText = "-";
    [ObservableProperty] private string askPriceText = "-";
    [ObservableProperty] private string askSizeText = "-";
    [ObservableProperty] private string fiveSecondBarsText = "5 sec inactive";
    [ObservableProperty] private string tapeText = string.Empty;
    [ObservableProperty] private string lowText = "-";
    [ObservableProperty] private string highText = "-";
    [ObservableProperty] private string rangeStripText = string.Empty;
    [ObservableProperty] private double rangeHighLabelLeft = 265.13157894736844;
    [ObservableProperty] private string spreadText = "-";
    [ObservableProperty] private string trendText = "-";
    [ObservableProperty] private string volumeRateText = "-";
    [ObservableProperty] private string benchmarkText = "No benchmark";
    [ObservableProperty] private string cardBackground = "#151D26";
    [ObservableProperty] private string accentBrush = "#7AA2C7";
    [ObservableProperty] private string outerBackground = "#10161D";
    [ObservableProperty] private string topBandBackground = "#10161D";
    [ObservableProperty] private string cardHeaderPrimaryText = string.Empty;
    /// <summary>
    /// Changing the secondary header text also raises HasCardHeaderSecondaryText, so the UI can
    /// show or hide the second line.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCardHeaderSecondaryText))]
    private string cardHeaderSecondaryText = string.Empty;
    [ObservableProperty] private string cardHeaderPrimaryForeground = "#EDF2F7";
    [ObservableProperty] private string cardHeaderSecondaryForeground = "#AAB7C4";
    [ObservableProperty] private string groupBackground = "#151D26";
    [ObservableProperty] private string fieldBackground = "#10161D";
    [ObservableProperty] private string groupBorderBrush = "#263442";
    [ObservableProperty] private string captionForeground = "#AAB7C4";
    [ObservableProperty] private string valueForeground = "#EDF2F7";
    [ObservableProperty] private string secondaryForeground = "#788897";
    [ObservableProperty] private string tapeForeground = "#AAB7C4";
    [ObservableProperty] private string footerForeground = "#788897";
    [ObservableProperty] private string lastBackground = "#10161D";
    [ObservableProperty] private string lastBorderBrush = "#263442";
    [ObservableProperty] private string lastForeground = "#EDF2F7";
    [ObservableProperty] private string lastValueBackground = "Transparent";
    [ObservableProperty] private string deltaBackground = "#10161D";
    [ObservableProperty] private string deltaBorderBrush = "#263442";
    [ObservableProperty] private string deltaForeground = "#EDF2F7";
    [ObservableProperty] private string deltaValueBackground = "Transparent";
    [ObservableProperty] private string bidBackground = "#10161D";
    [ObservableProperty] private string bidBorderBrush = "#263442";
    [ObservableProperty] private string bidForeground = "#EDF2F7";
    [ObservableProperty] private string bidValueBackground = "Transparent";
    [ObservableProperty] private string askBackground = "#10161D";
    [ObservableProperty] private string askBorderBrush = "#263442";
    [ObservableProperty] private string askForeground = "#EDF2F7";
    [ObservableProperty] private string askValueBackground = "Transparent";
    [ObservableProperty] private string bidSizeBackground = "#10161D";
    [ObservableProperty] private string bidSizeBorderBrush = "#263442";
    [ObservableProperty] private string bidSizeForeground = "#EDF2F7";
    [ObservableProperty] private string bidSizeValueBackground = "Transparent";
    [ObservableProperty] private string askSizeBackground = "#10161D";
    [ObservableProperty] private string askSizeBorderBrush = "#263442";
    [ObservableProperty] private string askSizeForeground = "#EDF2F7";
    [ObservableProperty] private string askSizeValueBackground = "Transparent";
    [ObservableProperty]
    private bool legendVisible = true;

    /// <summary>
    /// A null clock falls back to the system clock. RangeDots is built only here, because the
    /// property has no setter.
    /// </summary>
    public InstrumentCardViewModel(TimeProvider clock)
    {
        _clock = clock ?? TimeProvider.System;
        RangeDots = CreateRangeDots();
    }

    /// <summary>
    /// The session phase is Undefined when no calendar is set. The readout texts are refreshed on
    /// every call, but header colours are recomputed only when IsPreOpen actually flips, which
    /// keeps frequent calls cheap.
    /// </summary>
    public void RefreshSessionAppearance(DateTimeOffset nowUtc)
    {
        SessionTimeUtc = nowUtc;
        TrackedSessionPhase = _sessionCalendar?.Resolve(LatestState.Preferences.Feeds, nowUtc)
            ?? TrackedSessionPhase.Undefined;
        RefreshSessionReadout(nowUtc);
        // Only the Extended phase counts as pre-open; every other phase, Undefined included,
        // clears the flag.
        var nextIsPreOpen = TrackedSessionPhase == TrackedSessionPhase.Extended;
        if (IsPreOpen == nextIsPreOpen)
        {
            return;
        }

        IsPreOpen = nextIsPreOpen;
        RefreshCardHeaderColors(LatestState);
    }

    /// <summary>
    /// Without a calendar this returns early, so the hours and context texts keep whatever values
    /// they last had.
    /// </summary>
    private void RefreshSessionReadout(DateTimeOffset now)
    {
        if (_sessionCalendar is null)
        {
            return;
        }

        var displayDate = _sessionCalendar.DisplayDate(now);
        var timeZone = _sessionCalendar.TimeZone;
        // When the calendar has no time zone, a localized placeholder replaces the day/month/year
        // date and zone Id.
        SessionScheduleContext = timeZone is null
            ? Loc.Text("Instrument_SessionZoneUnavailable")
            : $"{displayDate:dd/MM/yyyy} · {timeZone.Id}";
        var feeds = LatestState.Preferences.Feeds;
        // An overnight session, when the calendar reports one for now, takes precedence. Its date
        // and liquid windows are wrapped into a session day, and the regular liquid day for the
        // display date is used only when there is none.
        var liquid = _sessionCalendar.OvernightSession(now) is { } overnight
            ? new InstrumentSessionDay(overnight.Date, true, false, overnight.Liquid)
            : _sessionCalendar.Day(false, displayDate);
        LiquidHoursDescription = "LiquidHours : " + FormatSessionDay(liquid);
        TradingHoursDescription = "TradingHours : " + FormatSessionDay(_sessionCalendar.Day(true, displayDate));
        // The chart description follows the extended-session preference: trading hours when it is
        // on, liquid hours when it is off, followed in both cases by the schedule context.
        ChartSessionDescription = (feeds.ExtendedSessionEnabled
            ? TradingHoursDescription
            : LiquidHoursDescription) + " · " + SessionScheduleContext;
    }

    /// <summary>
    /// An unknown day and a closed day each map to a localized message. Otherwise each window is
    /// converted from UTC to the calendar's zone, and the windows are joined with " · ".
    /// </summary>
    private string FormatSessionDay(InstrumentSessionDay day)
    {
        if (!day.Known)
        {
            return Loc.Text("Instrument_SessionHoursUnavailable");
        }

        if (day.Closed)
        {
            return Loc.Text("Instrument_SessionClosed");
        }

        // This assumes the calendar and its time zone are set whenever a day is known and open.
        // The readout path has already checked the calendar, but it has not checked the zone.
        var zone = _sessionCalendar!.TimeZone!;
        return string.Join(" · ", day.Windows.Select(window =>
        {
            var start = TimeZoneInfo.ConvertTime(window.StartUtc, zone);
            var end = TimeZoneInfo.ConvertTime(window.EndUtc, zone);
            // Dates are added when a window ends on another local date than it starts, or starts
            // on a date other than the session day. For example, a window from 22:00 to 02:00 the
            // next morning prints as "dd/MM 22:00–dd/MM 02:00", while 09:30–16:00 on the session
            // day prints as "09:30–16:00".
            var crossesMidnight = start.Date != end.Date ||
                DateOnly.FromDateTime(start.DateTime) != day.Date;
            return crossesMidnight
                ? $"{start:dd/MM HH:mm}–{end:dd/MM HH:mm}"
                : $"{start:HH:mm}–{end:HH:mm}";
        }));
    }

    /// <summary>
    /// Returns a copy of the state in which Bars, Tape and the relative-strength points hold only
    /// the items the calendar marks as displayed; all other fields come from the incoming state.
    /// Without a calendar the state passes through unfiltered.
    /// </summary>
    private InstrumentRuntimeState FilterSessionData(InstrumentRuntimeState state)
    {
        if (_sessionCalendar is null)
        {
            return state;
        }

        // The filter time comes from the injected clock, not from SessionTimeUtc.
        var now = _clock.GetUtcNow();
        var overnightWindows = _sessionCalendar.OvernightDisplayWindows(state.Preferences.Feeds, now);
        // The overnight windows are reduced to the first start, the last end and the count, or to
        // null when there are none. This tuple is part of the cache key compared below.
        var overnightRange = overnightWindows is { Count: > 0 }
            ? (overnightWindows[0].StartUtc, overnightWindows[^1].EndUtc, overnightWindows.Count)
            : ((DateTimeOffset StartUtc, DateTimeOffset EndUtc, int Count)?)null;
        // A cache hit needs the very same list instances (reference equality, not equal contents),
        // the same extended-session flag and an equal overnight range. Because now is not part of
        // the key, time passing alone does not cause a new filter pass while these stay the same.
        if (_sessionDisplaySource is not null &&
            ReferenceEquals(_sessionDisplaySource.Bars, state.Bars) &&
            ReferenceEquals(_sessionDisplaySource.Tape, state.Tape) &&
            ReferenceEquals(_sessionDisplaySource.Indicators.RelativeStrengthPoints,
                state.Indicators.RelativeStrengthPoints) &&
            _sessionDisplaySource.Preferences.Feeds.ExtendedSessionEnabled ==
                state.Preferences.Feeds.ExtendedSessionEnabled &&
            _sessionDisplayWindows == overnightRange)
        {
            // Only the three filtered lists are swapped in. Quote and the other fields still come
            // from the fresh state.
            return state with
            {
                Bars = _sessionDisplayProjection!.Bars,
                Tape = _sessionDisplayProjection.Tape,
                Indicators = state.Indicators with
                {
                    RelativeStrengthPoints = _sessionDisplayProjection.Indicators.RelativeStrengthPoints
                }
            };
        }

        // The source and key are recorded together with the new projection, so the next call
        // compares against the inputs that produced it.
        _sessionDisplaySource = state;
        _sessionDisplayWindows = overnightRange;
        _sessionDisplayProjection = state with
        {
            Bars = Filter(
                state.Bars,
                bar => bar.TimestampUtc),
            Tape = Filter(
                state.Tape,
                trade => trade.TimestampUtc),
            Indicators = state.Indicators with
            {
                RelativeStrengthPoints = Filter(
                    state.Indicators.RelativeStrengthPoints,
                    point => point.TimestampUtc)
            }
        };

        return state with
        {
            Bars = _sessionDisplayProjection.Bars,
            Tape = _sessionDisplayProjection.Tape,
            Indicators = state.Indicators with
            {
                RelativeStrengthPoints = _sessionDisplayProjection.Indicators.RelativeStrengthPoints
            }
        };

        // Keeps each item whose timestamp the calendar reports as displayed, in the original
        // order. It always allocates a new list, even when every item passes, and it uses the
        // state and now captured from the enclosing call.
        IReadOnlyList<TItem> Filter<TItem>(
            IReadOnlyList<TItem> source,
            Func<TItem, DateTimeOffset> timestamp)
        {
            var result = new List<TItem>(source.Count);
            foreach (var item in source)
            {
                if (_sessionCalendar!.IsDisplayed(state.Preferences.Feeds, timestamp(item), now))
                {
                    result.Add(item);
                }
            }

            return result;
        }
    }
    public ObservableCollection<RangeDotViewModel> RangeDots { get; }
    public DeskPriceFormat PriceDisplayFormat => _priceDisplayFormat;
    public int ManualPriceLimit { get; private set; }
    /// <summary>
    /// Turns startup-source tracking back on and then recomputes whether cached data should be
    /// shown.
    /// </summary>
    internal void SetStartupDataPending(bool pending)
    {
        _showStartupDataSource = true;
        StartupDataPending = pending;
        RefreshStartupDataSource();
    }

    /// <summary>
    /// Once the instrument is subscribed and its quote carries a market observation, tracking
    /// switches off and stays off until SetStartupDataPending is called again. The cached-data flag
    /// is true only while tracking is on, nothing is pending, and at least one list has data or a
    /// quote exists; switching tracking off therefore also hides it.
    /// </summary>
    private void RefreshStartupDataSource()
    {
        if (!_showStartupDataSource)
        {
            return;
        }

        var quote = LatestState.Quote;
        if (LatestState.IsSubscribed && quote is not null && QuoteFreshness.HasMarketObservation(quote))
        {
            _showStartupDataSource = false;
            StartupDataPending = false;
        }

        StartupCachedDataVisible = _showStartupDataSource &&
            !StartupDataPending &&
            (LatestState.Bars.Count > 0 ||
                LatestState.HistoricalBars.Count > 0 ||
                LatestState.DailyBars.Count > 0 ||
                LatestState.Tape.Count > 0 ||
                quote is not null);
    }

    public bool HasWorkspacePosition { get; private set; }

    /// <summary>
    /// Negative coordinates are clamped to zero, so (-12, 40) becomes (0, 40). The card is then
    /// marked as having an explicit workspace position.
    /// </summary>
    public void SetCanvasPosition(double x, double y)
    {
        CanvasLeft = Math.Max(0, x);
        CanvasTop = Math.Max(0, y);
        HasWorkspacePosition = true;
    }

    /// <summary>
    /// Caches are invalidated before any brush changes. All brush properties are assigned before
    /// the halt, highlight, range-dot and header refreshes, because those refreshes read the new
    /// values. FieldBackground deliberately copies OuterBackground.
    /// </summary>
    public void ApplyAppearanceTheme(AppearanceThemeOption theme)
    {
        _appearanceTheme = theme;
        InvalidateOptionalPanelRenderCaches();
        OuterBackground = theme.OuterBackground;
        GroupBackground = theme.GroupBackground;
        FieldBackground = OuterBackground;
        GroupBorderBrush = theme.BorderSubtleBrush;
        CaptionForeground = theme.CaptionBrush;
        ValueForeground = theme.ValueBrush;
        SecondaryForeground = theme.SecondaryBrush;
        TapeForeground = theme.TapeBrush;
        FooterForeground = theme.FooterBrush;
        HighExtremeSignalBrush = theme.DotUpBrush;
        LowExtremeSignalBrush = theme.DotDownBrush;
        PositiveBrush = theme.PositiveBrush;
        ChartPositiveBrush = theme.AccentBrush;
        NegativeBrush = theme.NegativeBrush;
        ChartGridBrush = theme.ChartGridBrush;
        ChartAxisBrush = theme.ChartAxisBrush;
        ChartCurrentBrush = theme.ValueBrush;
        CardBackground = theme.GroupBackground;
        AccentBrush = theme.BorderBrush;
        RefreshHaltAppearance(LatestState, force: true);
        ResetQuoteHighlightFields();
        UpdateRangeDots(LatestState);
        RefreshCardHeaderColors(LatestState);
    }

    /// <summary>
    /// Switches between the band header style and no header colouring, and keeps the current header
    /// content choice.
    /// </summary>
    public void SetDynamicAppearance(bool enabled)
    {
        SetCardHeaderAppearance(
            enabled ? CardHeaderColorMode.Band : CardHeaderColorMode.None,
            _cardHeaderContent);
    }

    /// <summary>
    /// Text is refreshed before colours, so the colour refresh sees the current CardHeaderUsesName
    /// value.
    /// </summary>
    public void SetCardHeaderAppearance(
        CardHeaderColorMode color,
        CardHeaderContent content)
    {
        _cardHeaderColor = color;
        _cardHeaderContent = content;
        RefreshCardHeaderText();
        RefreshCardHeaderColors(LatestState);
    }

    /// <summary>
    /// Whether a name exists is judged from Instrument.LongName, but the text that is compacted
    /// comes from the LongName property. Name mode falls back to the symbol when there is no name.
    /// Both mode shows the symbol first and the compacted name second; Symbol mode leaves the
    /// second line empty.
    /// </summary>
    private void RefreshCardHeaderText()
    {
        var hasCompanyName = !string.IsNullOrWhiteSpace(Instrument.LongName);
        CardHeaderUsesName = _cardHeaderContent == CardHeaderContent.Name && hasCompanyName;
        var compactCompanyName = hasCompanyName ? CompactCardHeaderCompanyName(LongName) : LongName;
        CardHeaderPrimaryText = CardHeaderUsesName ? compactCompanyName : DisplaySymbol;
        CardHeaderSecondaryText = _cardHeaderContent == CardHeaderContent.Both
            ? compactCompanyName
            : string.Empty;
    }

    /// <summary>
    /// Removes at most one trailing suffix from CardHeaderCompanySuffixes: the first one, in list
    /// order, that matches case-insensitively and follows whitespace. If the list held "Inc.", then
    /// "Example Widgets Inc." would become "Example Widgets".
    /// </summary>
    private static string CompactCardHeaderCompanyName(string name)
    {
        ReadOnlySpan<char> value = name.AsSpan().TrimEnd();
        foreach (var suffix in CardHeaderCompanySuffixes)
        {
            // separator is the index where the suffix would start. A value of zero or less means
            // the name is no longer than the suffix, so there is nothing left to keep.
            var separator = value.Length - suffix.Length;
            if (separator <= 0 ||
                !char.IsWhiteSpace(value[separator - 1]) ||
                !value.EndsWith(suffix.AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // A strip that would leave an empty name is skipped, and the next suffix is tried
            // instead.
            var compact = value[..separator].TrimEnd();
            if (!compact.IsEmpty)
            {
                value = compact;
                break;
            }
        }

        // One literal spelling maps to a fixed text. When no suffix was removed, the original
        // string instance is returned, trailing whitespace included; otherwise a new string is
        // built from the trimmed span.
        return value.TrimStart().Equals("S.O.I.T.E.C.".AsSpan(), StringComparison.OrdinalIgnoreCase)
            ? "SOITEC"
            : value.Length == name.AsSpan().TrimEnd().Length
                ? name
                : value.ToString();
    }
}
