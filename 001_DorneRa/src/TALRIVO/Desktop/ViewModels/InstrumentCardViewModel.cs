/*
 * Turns InstrumentRuntimeState snapshots into bindable text, colors and chart geometry for one
 * instrument card on the desktop workspace. Apply is the entry point: it stores the state, lays
 * out the optional tape, trend and chart panels and formats the quote fields. At most once a
 * second, or sooner when a visible panel has no data yet, it rebuilds those panels, skipping work
 * when a signature record of their inputs is unchanged. Price moves flash the last, delta, bid and
 * ask groups through one shared delayed reset, and new session highs or lows start a timed pulse
 * whose UI-thread updates are dropped once a newer pulse begins. Chart bars are cut to completed
 * intervals, grouped into OHLC buckets, merged down to the chart width and mapped to pixel
 * coordinates, using the theme, highlight mode and dynamic-band flag held in fields.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TALRIVO.Domain;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TALRIVO.Desktop.ViewModels;

public partial class InstrumentCardViewModel : ObservableObject
{
    /// <summary>
    /// Number of rows the tape list shows, whether it lists trade prints or five-second bars.
    /// </summary>
    public const int VisibleTapePrintCount = 10;
    private const double TrendChartWidth = 228;
    /// <summary>
    /// Trend plot height; half of it is the resting zero-line position that ClearTrendPanelData
    /// restores.
    /// </summary>
    private const double TrendChartHeight = 125;
    /// <summary>
    /// Left offsets of the trend panel: 356 when the tape is hidden, 536 (356 plus the 180-unit
    /// tape column) when it is shown.
    /// </summary>
    private const double TrendPanelCompactLeft = 356;
    private const double TrendPanelAfterTapeLeft = 536;
    private const double OptionalPanelWidth = 254;
    /// <summary>
    /// Horizontal distance from one optional panel to the next; ApplyFeedLayout adds it to the
    /// chart panel's left edge when the trend panel is shown.
    /// </summary>
    private const double OptionalPanelStride = 270;
    /// <summary>
    /// Price chart plot size. With volume shown, prices use the top 94 units and volume bars fill
    /// the band from 99 to 124 (99 plus 25); without volume, prices take the full 124.
    /// </summary>
    private const double PriceChartWidth = 456;
    private const double PriceChartHeight = 124;
    private const double PriceChartPriceHeight = 94;
    private const double PriceChartVolumeTop = 99;
    private const double PriceChartVolumeHeight = 25;
    /// <summary>
    /// Cap on rendered buckets, equal to the chart width so each bucket gets at least one unit of
    /// width; larger sets are merged by ProjectPriceBucketsForChart.
    /// </summary>
    private const int PriceChartMaximumRenderedBuckets = 456;
    /// <summary>
    /// Group border color used with every theme; ApplyAppearanceTheme assigns it in place of a
    /// theme value.
    /// </summary>
    private const string TwsCardLineBrush = "#2B3846";
    /// <summary>
    /// Shared number format: invariant culture with a space as thousands separator, so FormatPrice
    /// prints 12345.5 as "12 345.5".
    /// </summary>
    private static readonly NumberFormatInfo DeskNumberFormat = CreateDeskNumberFormat();
    /// <summary>
    /// Minimum gap between rebuilds of the tape, trend, chart and range rail when Apply is called
    /// often.
    /// </summary>
    private static readonly TimeSpan OptionalPanelRefreshMinimumInterval = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Extreme-signal pulse: ten ticks of 500 ms, so a new high or low marker stays active for
    /// about five seconds.
    /// </summary>
    private static readonly TimeSpan ExtremeSignalPulseInterval = TimeSpan.FromMilliseconds(500);
    private const int ExtremeSignalPulseSteps = 10;

    /// <summary>
    /// Set by SetDynamicAppearance; turns on the colored top band and the blinking of
    /// extreme-signal markers.
    /// </summary>
    private bool _dynamicAppearanceEnabled;
    /// <summary>
    /// True when the last applied state carried a quote; flashes and extreme signals only compare
    /// with the previous state when this is set, so the first quote after none never flashes.
    /// </summary>
    private bool _hasAppliedQuote;
    /// <summary>
    /// True while one highlight reset is pending; ApplyQuoteHighlights ignores further price moves
    /// until that reset has run.
    /// </summary>
    private bool _quoteHighlightResetScheduled;
    /// <summary>
    /// Counters bumped with Interlocked on each new high or low pulse; a pulse's queued UI updates
    /// are dropped once the counter has moved past the value the pulse started with.
    /// </summary>
    private long _highExtremeSignalGeneration;
    private long _lowExtremeSignalGeneration;
    /// <summary>
    /// UTC ticks of the last optional-panel rebuild; zero means none has happened and forces the
    /// next rebuild.
    /// </summary>
    private long _lastOptionalPanelRefreshUtcTicks;
    /// <summary>
    /// Signatures of the inputs last rendered into each panel; null forces the next update to
    /// render, and an equal signature skips it.
    /// </summary>
    private TapeRowsSignature? _lastTapeRowsSignature;
    private TrendRenderSignature? _lastTrendRenderSignature;
    private PriceChartRenderSignature? _lastPriceChartRenderSignature;
    /// <summary>
    /// Rail geometry for the range footer, built for a width of 326; it supplies the dot offsets
    /// and the high label position.
    /// </summary>
    private WorkspaceRangeRailGeometry _rangeRailGeometry = WorkspaceRangeRail.Create(326);
    private AppearanceThemeOption _appearanceTheme = AppearanceThemeOption.Resolve("Black");
    private QuoteHighlightMode _highlightMode = QuoteHighlightMode.Value;
    private int _highlightDurationMs = 1000;
    /// <summary>
    /// Full, unprojected bucket list of the last chart render, read again by hover and rendering;
    /// ChartBuckets exposes the same list to bindings.
    /// </summary>
    private IReadOnlyList<MiniPriceChartBucket> _priceChartBuckets = Array.Empty<MiniPriceChartBucket>();
    /// <summary>
    /// Last ShowVolume preference, kept so rendering can pick the price-area height without the
    /// state.
    /// </summary>
    private bool _priceChartShowVolume = true;

    [ObservableProperty]
    private string displaySymbol = string.Empty;

    [ObservableProperty]
    private string longName = string.Empty;

    [ObservableProperty]
    private string panelTitle = string.Empty;

    [ObservableProperty]
    private string lastText = "-";

    [ObservableProperty]
    private string deltaText = "-";

    [ObservableProperty]
    private string dayVolumeText = "-";

    [ObservableProperty]
    private string bidSizeText = "-";

    [ObservableProperty]
    private string bidPriceText = "-";

    [ObservableProperty]
    private string askPriceText = "-";

    [ObservableProperty]
    private string askSizeText = "-";

    [ObservableProperty]
    private string fiveSecondBarsText = "5 sec inactive";

    [ObservableProperty]
    private string tapeText = string.Empty;

    [ObservableProperty]
    private string lowText = "-";

    [ObservableProperty]
    private string highText = "-";

    [ObservableProperty]
    private string rangeStripText = string.Empty;

    [ObservableProperty]
    private string spreadText = "-";

    [ObservableProperty]
    private string trendText = "-";

    [ObservableProperty]
    private string volumeRateText = "-";

    [ObservableProperty]
    private string benchmarkText = "No benchmark";

    [ObservableProperty]
    private string cardBackground = "#11161D";

    [ObservableProperty]
    private string accentBrush = "#465464";

    [ObservableProperty]
    private string outerBackground = "#000000";

    [ObservableProperty]
    private string topBandBackground = "#000000";

    [ObservableProperty]
    private string groupBackground = "#000000";

    [ObservableProperty]
    private string groupBorderBrush = "#DCDCDC";

    [ObservableProperty]
    private string captionForeground = "#DCDCDC";

    [ObservableProperty]
    private string valueForeground = "#FFFFFF";

    [ObservableProperty]
    private string secondaryForeground = "#AEB7C0";

    [ObservableProperty]
    private string tapeForeground = "#DCDCDC";

    [ObservableProperty]
    private string footerForeground = "#B0B7C1";

    [ObservableProperty]
    private string lastBackground = "#000000";

    [ObservableProperty]
    private string lastBorderBrush = "#DCDCDC";

    [ObservableProperty]
    private string lastForeground = "#FFFFFF";

    [ObservableProperty]
    private string lastValueBackground = "Transparent";

    [ObservableProperty]
    private string deltaBackground = "#000000";

    [ObservableProperty]
    private string deltaBorderBrush = "#DCDCDC";

    [ObservableProperty]
    private string deltaForeground = "#FFFFFF";

    [ObservableProperty]
    private string deltaValueBackground = "Transparent";

    [ObservableProperty]
    private string bidBackground = "#000000";

    [ObservableProperty]
    private string bidBorderBrush = "#DCDCDC";

    [ObservableProperty]
    private string bidForeground = "#FFFFFF";

    [ObservableProperty]
    private string bidValueBackground = "Transparent";

    [ObservableProperty]
    private string askBackground = "#000000";

    [ObservableProperty]
    private string askBorderBrush = "#DCDCDC";

    [ObservableProperty]
    private string askForeground = "#FFFFFF";

    [ObservableProperty]
    private string askValueBackground = "Transparent";

    [ObservableProperty]
    private bool legendVisible = true;

    [ObservableProperty]
    private bool tapeLegendVisible;

    [ObservableProperty]
    private double canvasLeft;

    [ObservableProperty]
    private double canvasTop;

    [ObservableProperty]
    private int zIndex;

    /// <summary>
    /// Rows for the tape list, rebuilt by UpdateTapeRows from either trades or five-second bars.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<TapePrintRowViewModel> tapeRows = Array.Empty<TapePrintRowViewModel>();

    [ObservableProperty]
    private bool tapeVisible;

    [ObservableProperty]
    private bool trendPanelVisible;

    [ObservableProperty]
    private bool trendLegendVisible;

    [ObservableProperty]
    private double trendPanelLeft = TrendPanelCompactLeft;

    [ObservableProperty]
    private bool chartPanelVisible;

    [ObservableProperty]
    private bool chartLegendVisible;

    [ObservableProperty]
    private double chartPanelLeft = TrendPanelCompactLeft;

    [ObservableProperty]
    private IReadOnlyList<PriceChartCandleViewModel> chartCandles = Array.Empty<PriceChartCandleViewModel>();

    [ObservableProperty]
    private IReadOnlyList<PriceChartVolumeViewModel> chartVolumes = Array.Empty<PriceChartVolumeViewModel>();

    [ObservableProperty]
    private bool chartVolumeVisible = true;

    [ObservableProperty]
    private IReadOnlyList<RealtimeBarSnapshot> chartBars = Array.Empty<RealtimeBarSnapshot>();

    [ObservableProperty]
    private QuoteChartBarInterval chartBarInterval = QuoteChartBarInterval.FiveMinutes;

    [ObservableProperty]
    private IReadOnlyList<MiniPriceChartBucket> chartBuckets = Array.Empty<MiniPriceChartBucket>();

    [ObservableProperty]
    private IReadOnlyList<PriceChartLineSegmentViewModel> chartCloseLineSegments = Array.Empty<PriceChartLineSegmentViewModel>();

    [ObservableProperty]
    private IReadOnlyList<PriceChartAxisLabelViewModel> chartTimeLabels = Array.Empty<PriceChartAxisLabelViewModel>();

    [ObservableProperty]
    private IReadOnlyList<PriceChartGridLineViewModel> chartGridLines = Array.Empty<PriceChartGridLineViewModel>();

    [ObservableProperty]
    private string chartHighText = "-";

    [ObservableProperty]
    private string chartLowText = "-";

    [ObservableProperty]
    private string chartLastText = "-";

    [ObservableProperty]
    private string chartTimeRangeText = string.Empty;

    [ObservableProperty]
    private string chartEmptyText = "No 5 min bars";

    [ObservableProperty]
    private bool chartHoverVisible;

    [ObservableProperty]
    private double chartHoverLeft;

    [ObservableProperty]
    private double chartHoverLabelLeft;

    [ObservableProperty]
    private string chartHoverText = string.Empty;

    [ObservableProperty]
    private IReadOnlyList<RelativeStrengthPoint> trendPoints = Array.Empty<RelativeStrengthPoint>();

    [ObservableProperty]
    private IReadOnlyList<TrendBarViewModel> trendBars = Array.Empty<TrendBarViewModel>();

    [ObservableProperty]
    private AvaloniaList<Point> trendPolylinePoints = new();

    [ObservableProperty]
    private IReadOnlyList<TrendLineSegmentViewModel> trendPolylineSegments = Array.Empty<TrendLineSegmentViewModel>();

    [ObservableProperty]
    private double trendZeroTop = TrendChartHeight / 2;

    [ObservableProperty]
    private string trendCurrentValueText = "-";

    [ObservableProperty]
    private string trendBenchmarkLabel = "No benchmark";

    [ObservableProperty]
    private string trendAnchorLabel = "-";

    [ObservableProperty]
    private string trendDirectionText = "Neutral";

    [ObservableProperty]
    private string trendDirectionBrush = "#7A858F";

    [ObservableProperty]
    private double cardWidth = 345;

    [ObservableProperty]
    private double rangeFooterWidth = 326;

    [ObservableProperty]
    private double rangeHighLabelLeft = 290;

    /// <summary>
    /// Flags and opacities below are driven by StartExtremeSignal and the pulse loop; the two
    /// brushes follow the theme's up and down dot colors.
    /// </summary>
    [ObservableProperty]
    private bool highExtremeSignalActive;

    [ObservableProperty]
    private bool lowExtremeSignalActive;

    [ObservableProperty]
    private double highExtremeSignalOpacity;

    [ObservableProperty]
    private double lowExtremeSignalOpacity;

    [ObservableProperty]
    private string highExtremeSignalBrush = "#00D000";

    [ObservableProperty]
    private string lowExtremeSignalBrush = "#FF0000";

    /// <summary>
    /// State from the last Apply; ApplyAppearanceTheme and SetDynamicAppearance replay it to
    /// recolor the card without new data.
    /// </summary>
    public ResolvedInstrument Instrument { get; private set; } = new();
    public InstrumentRuntimeState LatestState { get; private set; } = new();

    public InstrumentCardViewModel()
    {
        // Dots are created once from the initial rail geometry and base brush; later geometry and
        // theme changes update these same objects instead of replacing the collection.
        RangeDots = CreateRangeDots();
    }

    public ObservableCollection<RangeDotViewModel> RangeDots { get; }
    /// <summary>
    /// Becomes true after the first SetCanvasPosition and is never reset in this class.
    /// </summary>
    public bool HasWorkspacePosition { get; private set; }

    public void SetCanvasPosition(double x, double y)
    {
        // Negative coordinates are clamped to zero, so a card cannot be placed above or left of
        // the canvas origin.
        CanvasLeft = Math.Max(0, x);
        CanvasTop = Math.Max(0, y);
        HasWorkspacePosition = true;
    }

    public void ApplyAppearanceTheme(AppearanceThemeOption theme)
    {
        // The theme is stored before the steps below because the highlight reset, range dots and
        // top band all read it.
        _appearanceTheme = theme;
        // Dropping the trend and chart signatures makes the next optional-panel rebuild redraw
        // with the new colors even when the data is unchanged.
        InvalidateOptionalPanelRenderCaches();
        OuterBackground = theme.OuterBackground;
        GroupBackground = theme.GroupBackground;
        GroupBorderBrush = TwsCardLineBrush;
        CaptionForeground = theme.CaptionBrush;
        ValueForeground = theme.ValueBrush;
        SecondaryForeground = theme.SecondaryBrush;
        TapeForeground = theme.TapeBrush;
        FooterForeground = theme.FooterBrush;
        HighExtremeSignalBrush = theme.DotUpBrush;
        LowExtremeSignalBrush = theme.DotDownBrush;
        CardBackground = theme.GroupBackground;
        AccentBrush = theme.BorderBrush;
        // The reset copies GroupBackground, GroupBorderBrush and ValueForeground, so it must
        // follow the assignments above; it does not clear the pending-reset flag, so a scheduled
        // reset still runs later.
        ResetQuoteHighlightFields();
        // Recolors the range rail and top band from the last state so the theme shows at once.
        UpdateRangeDots(LatestState);
        RefreshDynamicBand(LatestState);
    }

    public void SetDynamicAppearance(bool enabled)
    {
        _dynamicAppearanceEnabled = enabled;
        RefreshDynamicBand(LatestState);
    }

    public void SetQuoteHighlight(QuoteHighlightMode mode, int durationMs)
    {
        _highlightMode = mode;
        // Duration is clamped to 100–5000 ms, e.g. 50 becomes 100 and 10000 becomes 5000; it
        // applies to resets that start after this call.
        _highlightDurationMs = Math.Clamp(durationMs, 100, 5000);
    }

    public void SetQuoteLegendVisible(bool visible)
    {
        // Each panel legend shows only when both the global legend and its panel are visible.
        LegendVisible = visible;
        TapeLegendVisible = visible && TapeVisible;
        TrendLegendVisible = visible && TrendPanelVisible;
        ChartLegendVisible = visible && ChartPanelVisible;
    }

    public void Apply(InstrumentRuntimeState state)
    {
        // Previous quote, indicators and the compare flag are captured before LatestState is
        // replaced, since the highlight and extreme-signal steps below compare old with new.
        var previousQuote = LatestState.Quote;
        var previousIndicators = LatestState.Indicators;
        var shouldCompareQuote = _hasAppliedQuote;
        LatestState = state;
        Instrument = state.Instrument;
        // Layout runs first because ShouldRefreshOptionalPanels and the panel updates read the
        // visibility flags it sets.
        ApplyFeedLayout(
            state.Preferences.Tape.Visible,
            state.Preferences.Trend.Visible,
            state.Preferences.Chart.Visible);
        DisplaySymbol = state.Instrument.DisplaySymbol;
        // Without a long name the card shows the security type and market code instead.
        LongName = string.IsNullOrWhiteSpace(state.Instrument.LongName)
            ? $"{state.Instrument.SecurityType} {state.Instrument.MarketCode}"
            : state.Instrument.LongName;
        PanelTitle = BuildPanelTitle(state.Instrument, state.Quote?.HaltState ?? TradingHaltState.Unknown);
        LastText = FormatPrice(state.Quote?.Last);
        // Delta is the percent change of last against previous close, e.g. close 200 and last 203
        // give 1.50%; a missing or non-positive price on either side shows "-".
        var previousClose = state.Quote?.PreviousClose is > 0m ? state.Quote.PreviousClose.Value : 0m;
        var lastPrice = state.Quote?.Last is > 0m ? state.Quote.Last : 0m;
        var deltaPercent = previousClose <= 0 || lastPrice <= 0
            ? 0m
            : (lastPrice - previousClose) / previousClose * 100m;
        DeltaText = previousClose <= 0 || lastPrice <= 0
            ? "-"
            : FormatPercent(deltaPercent) + "%";
        DayVolumeText = FormatDayVolume(state.Indicators.DayVolume);
        BidSizeText = FormatQuantity(state.Quote?.BidSize);
        BidPriceText = FormatPrice(state.Quote?.Bid);
        AskPriceText = FormatPrice(state.Quote?.Ask);
        AskSizeText = FormatQuantity(state.Quote?.AskSize);
        // Low and high come from the session values on the quote, or from the bars when those are
        // absent.
        LowText = FormatRangeValue(state, useHigh: false);
        HighText = FormatRangeValue(state, useHigh: true);
        // Tape, trend, chart and range rail are rebuilt at most once a second unless
        // ShouldRefreshOptionalPanels sees empty output for data that exists; the quote fields
        // above and below update on every call.
        if (ShouldRefreshOptionalPanels(state))
        {
            UpdateTapeRows(state);
            UpdateTrendPanel(state);
            UpdatePriceChartPanel(state);
            RangeStripText = FormatRangeStrip(state);
            UpdateRangeDots(state);
            _lastOptionalPanelRefreshUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
        }
        // Spread shows points and percent, e.g. "0.05 / 0.02%"; zero or negative points show "-".
        SpreadText = state.Indicators.SpreadPoints <= 0
            ? "-"
            : FormatPrice(state.Indicators.SpreadPoints) + " / " + FormatPercent(state.Indicators.SpreadPercent) + "%";
        TrendText = FormatSignedPercent(state.Indicators.InstantTrend) + "% | " + FormatSignedPercent(state.Indicators.MainTrend) + "%";
        // Volume rate prints with two decimals and an x, e.g. 1.5 becomes "1.50x"; zero or less
        // leaves the field empty.
        VolumeRateText = state.Indicators.VolumeRate <= 0
            ? string.Empty
            : state.Indicators.VolumeRate.ToString("0.00", DeskNumberFormat) + "x";
        BenchmarkText = string.IsNullOrWhiteSpace(state.Indicators.BenchmarkDisplaySymbol)
            ? "No benchmark linked"
            : $"vs {state.Indicators.BenchmarkDisplaySymbol} {FormatSignedPercent(state.Indicators.InstantTrend)}%";
        // Flashes and extreme signals run after all text is set, and the compare flag is updated
        // only afterwards so these calls see the state from before this Apply.
        ApplyQuoteHighlights(previousQuote, state.Quote, shouldCompareQuote);
        ApplyExtremeSignals(previousIndicators, state.Indicators, shouldCompareQuote);
        _hasAppliedQuote = state.Quote is not null;
        RefreshDynamicBand(state);
    }

    private void ApplyExtremeSignals(InstrumentRuntimeIndicators previous, InstrumentRuntimeIndicators current, bool shouldCompare)
    {
        // No pulse on the first state with a quote, so revisions already present when the card
        // starts are not signaled.
        if (!shouldCompare)
        {
            return;
        }

        // A rise in a revision counter means a new session high or low since the previous state;
        // both sides may start a pulse in the same call.
        if (current.NewHighRevision > previous.NewHighRevision)
        {
            StartExtremeSignal(isHigh: true);
        }

        if (current.NewLowRevision > previous.NewLowRevision)
        {
            StartExtremeSignal(isHigh: false);
        }
    }

    private void StartExtremeSignal(bool isHigh)
    {
        // Bumping the generation first marks any running pulse on the same side as stale, so its
        // posted updates are discarded.
        var generation = isHigh
            ? Interlocked.Increment(ref _highExtremeSignalGeneration)
            : Interlocked.Increment(ref _lowExtremeSignalGeneration);

        // The marker turns fully visible at once on the calling thread; the pulse loop then
        // changes it through the UI dispatcher.
        if (isHigh)
        {
            HighExtremeSignalActive = true;
            HighExtremeSignalOpacity = 1d;
        }
        else
        {
            LowExtremeSignalActive = true;
            LowExtremeSignalOpacity = 1d;
        }

        // Fire-and-forget: the pulse task is not awaited and its result is discarded.
        _ = RunExtremeSignalAsync(isHigh, generation);
    }

    private async Task RunExtremeSignalAsync(bool isHigh, long generation)
    {
        // Ten steps of 500 ms. With dynamic appearance on, odd steps give opacity 0 and even steps
        // 1, so the marker blinks; with it off the marker stays at 1. Step 10 always sets opacity
        // 0 and clears the active flag.
        for (var step = 1; step <= ExtremeSignalPulseSteps; step++)
        {
            // ConfigureAwait(false) lets the delay resume on any thread, which is why the property
            // changes are marshalled through Dispatcher.UIThread.Post.
            await Task.Delay(ExtremeSignalPulseInterval).ConfigureAwait(false);
            var isFinalStep = step == ExtremeSignalPulseSteps;
            // The flag is read at each step, so toggling dynamic appearance during a pulse changes
            // the remaining steps.
            var opacity = _dynamicAppearanceEnabled && !isFinalStep
                ? step % 2 == 0 ? 1d : 0d
                : isFinalStep
                    ? 0d
                    : 1d;
            Dispatcher.UIThread.Post(() =>
            {
                // Volatile.Read pairs with the Interlocked increments; a mismatch means a newer
                // pulse on this side has started and owns the marker.
                var currentGeneration = isHigh
                    ? Volatile.Read(ref _highExtremeSignalGeneration)
                    : Volatile.Read(ref _lowExtremeSignalGeneration);

                if (currentGeneration != generation)
                {
                    return;
                }

                if (isHigh)
                {
                    HighExtremeSignalOpacity = opacity;
                    HighExtremeSignalActive = !isFinalStep;
                }
                else
                {
                    LowExtremeSignalOpacity = opacity;
                    LowExtremeSignalActive = !isFinalStep;
                }
            });
        }
    }

    private bool ShouldRefreshOptionalPanels(InstrumentRuntimeState state)
    {
        // Forces an immediate rebuild when nothing has been rendered yet, when a visible panel
        // lacks its signature (after a theme change or being shown), or when a list is empty
        // although the state now has data for it.
        if (_lastOptionalPanelRefreshUtcTicks <= 0
            || _lastTapeRowsSignature is null
            || (TrendPanelVisible && _lastTrendRenderSignature is null)
            || (ChartPanelVisible && _lastPriceChartRenderSignature is null)
            || (TapeRows.Count == 0 && (state.Tape.Count > 0 || state.Bars.Count > 0))
            || (TrendPanelVisible && TrendPoints.Count == 0 && state.Indicators.RelativeStrengthPoints.Count > 0)
            || (ChartPanelVisible && ChartBuckets.Count == 0 && state.Bars.Count > 0))
        {
            return true;
        }

        // Otherwise rebuild only when a full second has passed, e.g. with calls 0.4 s apart at 0,
        // 0.4, 0.8 and 1.2 s the rebuilds happen at 0 and 1.2 s.
        var elapsed = DateTimeOffset.UtcNow - new DateTimeOffset(_lastOptionalPanelRefreshUtcTicks, TimeSpan.Zero);
        return elapsed >= OptionalPanelRefreshMinimumInterval;
    }

    private void ApplyQuoteHighlights(QuoteTick? previousQuote, QuoteTick? currentQuote, bool shouldCompareQuote)
    {
        // Nothing flashes without both quotes, or on the first state after one without a quote.
        if (!shouldCompareQuote || previousQuote is null || currentQuote is null)
        {
            return;
        }

        // While a reset is pending, moves are not flashed, so a group lit by the first move stays
        // lit for the full duration and later moves in that window show nothing.
        if (_quoteHighlightResetScheduled)
        {
            return;
        }

        // Last, bid and ask are checked separately; a change in the last price lights both the
        // last and the delta groups.
        if (HasPriceMoved(previousQuote.Last, currentQuote.Last, out var lastDirection))
        {
            FlashLastAndDelta(lastDirection);
        }

        if (HasPriceMoved(previousQuote.Bid, currentQuote.Bid, out var bidDirection))
        {
            FlashBid(bidDirection);
        }

        if (HasPriceMoved(previousQuote.Ask, currentQuote.Ask, out var askDirection))
        {
            FlashAsk(askDirection);
        }
    }

    private static bool HasPriceMoved(decimal previous, decimal current, out int direction)
    {
        direction = 0;
        // Non-positive prices count as missing, so a quote going from 0 to a price does not flash;
        // direction is 1 for a rise and -1 for a fall.
        if (previous <= 0 || current <= 0 || previous == current)
        {
            return false;
        }

        direction = current > previous ? 1 : -1;
        return true;
    }

    private void FlashLastAndDelta(int direction)
    {
        // Rises use the theme's up-dot brush and falls its down-dot brush.
        var brush = ResolveMoveBrush(direction);
        ApplyHighlight(
            brush,
            setBackground: background =>
            {
                LastBackground = background;
                DeltaBackground = background;
            },
            setValueBackground: valueBackground =>
            {
                LastValueBackground = valueBackground;
                DeltaValueBackground = valueBackground;
            },
            setForeground: foreground =>
            {
                LastForeground = foreground;
                DeltaForeground = foreground;
            },
            setBorder: border =>
            {
                LastBorderBrush = border;
                DeltaBorderBrush = border;
            });
        // All flashes share one pending reset, so a bid flash shortly after a last flash is
        // cleared together with it.
        ScheduleQuoteHighlightReset();
    }

    private void FlashBid(int direction)
    {
        var brush = ResolveMoveBrush(direction);
        ApplyHighlight(
            brush,
            setBackground: background => BidBackground = background,
            setValueBackground: valueBackground => BidValueBackground = valueBackground,
            setForeground: foreground => BidForeground = foreground,
            setBorder: border => BidBorderBrush = border);
        ScheduleQuoteHighlightReset();
    }

    private void FlashAsk(int direction)
    {
        var brush = ResolveMoveBrush(direction);
        ApplyHighlight(
            brush,
            setBackground: background => AskBackground = background,
            setValueBackground: valueBackground => AskValueBackground = valueBackground,
            setForeground: foreground => AskForeground = foreground,
            setBorder: border => AskBorderBrush = border);
        ScheduleQuoteHighlightReset();
    }

    private string ResolveMoveBrush(int direction)
    {
        // Direction 0 never arrives here, since HasPriceMoved returns false for equal prices; it
        // would map to the up brush.
        return direction < 0 ? _appearanceTheme.DotDownBrush : _appearanceTheme.DotUpBrush;
    }

    private void ApplyHighlight(
        string brush,
        Action<string> setBackground,
        Action<string> setValueBackground,
        Action<string> setForeground,
        Action<string> setBorder)
    {
        // The mode picks the one property that receives the brush; Background and any value not
        // listed use the default branch.
        switch (_highlightMode)
        {
            case QuoteHighlightMode.Value:
                setValueBackground(brush);
                break;
            case QuoteHighlightMode.Text:
                setForeground(brush);
                break;
            case QuoteHighlightMode.Border:
                setBorder(brush);
                break;
            default:
                setBackground(brush);
                break;
        }
    }

    private void ScheduleQuoteHighlightReset()
    {
        // Only one reset is in flight; later calls leave the timer started by the first call
        // running.
        if (_quoteHighlightResetScheduled)
        {
            return;
        }

        _quoteHighlightResetScheduled = true;
        _ = ResetQuoteHighlightAfterDelayAsync();
    }

    private async Task ResetQuoteHighlightAfterDelayAsync()
    {
        try
        {
            // The duration is read once, when the reset starts, so a later SetQuoteHighlight does
            // not shorten or extend it.
            await Task.Delay(_highlightDurationMs);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // Clearing the pending flag in the same posted action keeps flashing suppressed until the
        // fields are actually restored.
        Dispatcher.UIThread.Post(() =>
        {
            ResetQuoteHighlightFields();
            _quoteHighlightResetScheduled = false;
        });
    }

    private void ResetQuoteHighlightFields()
    {
        // Restores every highlighted property of all four groups for all modes at once, so a mode
        // change between flash and reset still leaves nothing lit.
        LastBackground = GroupBackground;
        DeltaBackground = GroupBackground;
        BidBackground = GroupBackground;
        AskBackground = GroupBackground;
        LastValueBackground = "Transparent";
        DeltaValueBackground = "Transparent";
        BidValueBackground = "Transparent";
        AskValueBackground = "Transparent";
        LastBorderBrush = GroupBorderBrush;
        DeltaBorderBrush = GroupBorderBrush;
        BidBorderBrush = GroupBorderBrush;
        AskBorderBrush = GroupBorderBrush;
        LastForeground = ValueForeground;
        DeltaForeground = ValueForeground;
        BidForeground = ValueForeground;
        AskForeground = ValueForeground;
    }

    private void RefreshDynamicBand(InstrumentRuntimeState state)
    {
        var previousClose = state.Quote?.PreviousClose;
        // The band uses the outer background when dynamic appearance is off, there is no quote, or
        // the previous close is missing or non-positive.
        if (!_dynamicAppearanceEnabled || state.Quote is null || previousClose is null or <= 0m)
        {
            TopBandBackground = _appearanceTheme.OuterBackground;
            return;
        }

        // Last above previous close gives the up brush, below gives the down brush and equal keeps
        // the outer background; a last of 0 against a positive close yields the down brush.
        var delta = state.Quote.Last - previousClose.Value;
        if (delta > 0)
        {
            TopBandBackground = _appearanceTheme.DotUpBrush;
            return;
        }

        if (delta < 0)
        {
            TopBandBackground = _appearanceTheme.DotDownBrush;
            return;
        }

        TopBandBackground = _appearanceTheme.OuterBackground;
    }

    private static string FormatPrice(decimal? value)
    {
        // Zero, negative and null print "-"; otherwise up to four decimals with space grouping,
        // e.g. 1234.56789 prints as "1 234.5679".
        return value is > 0 ? value.Value.ToString("#,##0.####", DeskNumberFormat) : "-";
    }

    private static string FormatPercent(decimal value)
    {
        // Zero prints without sign; e.g. 1.5 gives "1.50" and -0.25 gives "-0.25".
        return value.ToString("0.00;-0.00;0.00", DeskNumberFormat);
    }

    private static string FormatSignedPercent(decimal value)
    {
        // Positive values get a plus sign, e.g. 1.5 gives "+1.50".
        return value.ToString("+0.00;-0.00;0.00", DeskNumberFormat);
    }

    private static string FormatWholeNumber(decimal value)
    {
        return value.ToString("#,##0", DeskNumberFormat);
    }

    private static string FormatWholeNumber(long value)
    {
        return value.ToString("#,##0", DeskNumberFormat);
    }

    private static string BuildPanelTitle(ResolvedInstrument instrument, TradingHaltState haltState)
    {
        // Title is "name [code]" plus any halt badge, e.g. "XYZ Group [XYZ] HALTED"; without a
        // code it is the name plus badge, and without a name the display symbol plus badge.
        var contractCode = ResolveContractCode(instrument);
        var panelName = QualifyPanelName(BuildPanelName(instrument), instrument);
        var haltBadge = FormatHaltBadge(haltState);
        if (!string.IsNullOrWhiteSpace(panelName) && !string.IsNullOrWhiteSpace(contractCode))
        {
            return string.IsNullOrWhiteSpace(haltBadge)
                ? panelName + " [" + contractCode + "]"
                : $"{panelName} [{contractCode}] {haltBadge}";
        }

        if (!string.IsNullOrWhiteSpace(panelName))
        {
            return string.IsNullOrWhiteSpace(haltBadge)
                ? panelName
                : panelName + " " + haltBadge;
        }

        return string.IsNullOrWhiteSpace(haltBadge)
            ? instrument.DisplaySymbol
            : instrument.DisplaySymbol + " " + haltBadge;
    }

    private static string QualifyPanelName(string name, ResolvedInstrument instrument)
    {
        // Only futures are qualified, and only when the name does not already contain "future" in
        // any case, so "Dow Jones" becomes "Dow Jones Futures".
        if (!instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
            || string.IsNullOrWhiteSpace(name)
            || name.Contains("future", StringComparison.OrdinalIgnoreCase))
        {
            return name;
        }

        return name + " Futures";
    }

    private static string FormatHaltBadge(TradingHaltState haltState)
    {
        return haltState switch
        {
            TradingHaltState.Halted => "HALTED",
            TradingHaltState.VolatilityHalt => "VOL HALT",
            _ => string.Empty
        };
    }

    private static string ResolveContractCode(ResolvedInstrument instrument)
    {
        // Prefers the local symbol, then the display symbol, then the plain symbol.
        if (!string.IsNullOrWhiteSpace(instrument.LocalSymbol))
        {
            return instrument.LocalSymbol;
        }

        if (!string.IsNullOrWhiteSpace(instrument.DisplaySymbol))
        {
            return instrument.DisplaySymbol;
        }

        return instrument.Symbol;
    }

    private static string BuildPanelName(ResolvedInstrument instrument)
    {
        // Futures whose trading class or symbol is YM get a fixed name before any long-name
        // parsing.
        if (instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
            && (instrument.TradingClass.Equals("YM", StringComparison.OrdinalIgnoreCase)
                || instrument.Symbol.Equals("YM", StringComparison.OrdinalIgnoreCase)))
        {
            return "Dow Jones";
        }

        // The long name is split into words with ampersands dropped, trailing legal suffixes and
        // leading generic words removed, then one or two words kept; e.g. "the xyz group plc"
        // normalizes to "THE XYZ Group PLC", loses PLC and THE, and since XYZ has three letters
        // returns "XYZ Group".
        var longName = NormalizeWords(instrument.LongName);
        if (string.IsNullOrWhiteSpace(longName))
        {
            return NormalizeWords(instrument.DisplaySymbol);
        }

        var tokens = longName
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(token => token != "&")
            .ToList();

        while (tokens.Count > 0 && IsLegalSuffix(tokens[^1]))
        {
            tokens.RemoveAt(tokens.Count - 1);
        }

        while (tokens.Count > 0 && IsGenericPrefix(tokens[0]))
        {
            tokens.RemoveAt(0);
        }

        // If every word was stripped, the display symbol is used instead.
        if (tokens.Count == 0)
        {
            return NormalizeWords(instrument.DisplaySymbol);
        }

        if (tokens.Count >= 2 && ShouldKeepSecondWord(tokens[0], tokens[1]))
        {
            return tokens[0] + " " + tokens[1];
        }

        return tokens[0];
    }

    private static bool IsLegalSuffix(string token)
    {
        var candidate = token.ToUpperInvariant();
        // Tokens arrive already normalized, and the upper-case comparison matches any casing;
        // "NV." is listed separately because its dot keeps it out of the all-letter rule in
        // NormalizeWord.
        return candidate is "SA" or "SE" or "NV" or "AG" or "NV." or "PLC" or "INC" or "LTD" or "SAS" or "SPA" or "CORP";
    }

    private static bool IsGenericPrefix(string token)
    {
        var candidate = token.ToUpperInvariant();
        return candidate is "THE" or "MAISON" or "SOCIETE";
    }

    private static bool ShouldKeepSecondWord(string first, string second)
    {
        // The second word is kept after a first word of three characters or fewer, or when it is
        // one of the listed words; that comparison is case-sensitive and relies on NormalizeWords
        // having title-cased words longer than three letters.
        return first.Length <= 3 || second is "Cloud" or "Group" or "Technologies";
    }

    private static string NormalizeWords(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var segments = value.Trim()
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(NormalizeWord);
        return string.Join(' ', segments);
    }

    private static string NormalizeWord(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var trimmed = value.Trim();
        // Words of up to three letters become upper case, e.g. "inc" becomes "INC"; longer or
        // non-letter words get a capital first letter and a lower-case rest, e.g. "HOLDINGS"
        // becomes "Holdings" and "a1" becomes "A1".
        if (trimmed.Length <= 3 && trimmed.All(char.IsLetter))
        {
            return trimmed.ToUpperInvariant();
        }

        return char.ToUpperInvariant(trimmed[0]) + trimmed[1..].ToLowerInvariant();
    }

    private static string FormatQuantity(decimal? value)
    {
        return value is > 0 ? FormatWholeNumber(value.Value) : "-";
    }

    private ObservableCollection<RangeDotViewModel> CreateRangeDots()
    {
        // One dot per slot offset of the current rail geometry, each starting with the base brush.
        return new(_rangeRailGeometry.SlotOffsets.Select(offset => new RangeDotViewModel(offset, _appearanceTheme.DotBaseBrush)));
    }

    private void ApplyFeedLayout(bool tapeEnabled, bool trendEnabled, bool chartEnabled)
    {
        TapeVisible = tapeEnabled;
        TapeLegendVisible = tapeEnabled && LegendVisible;
        TrendPanelVisible = trendEnabled;
        TrendLegendVisible = trendEnabled && LegendVisible;
        // The trend panel sits after the 180-unit tape column when the tape is shown.
        TrendPanelLeft = tapeEnabled
            ? TrendPanelAfterTapeLeft
            : TrendPanelCompactLeft;
        ChartPanelVisible = chartEnabled;
        ChartLegendVisible = chartEnabled && LegendVisible;
        // The chart panel moves right by 180 for the tape and by the 270 stride for the trend
        // panel, e.g. both shown gives 356 + 180 + 270 = 806.
        ChartPanelLeft = TrendPanelCompactLeft
            + (tapeEnabled ? 180 : 0)
            + (trendEnabled ? OptionalPanelStride : 0);
        CardWidth = WorkspacePanelLayout.ResolvePanelWidth(tapeEnabled, trendEnabled, chartEnabled);
        var targetFooterWidth = 326d;
        // The footer width is fixed at 326; geometry is rebuilt only when the stored width or high
        // label position differs from it, otherwise the dot offsets stay as they are.
        if (Math.Abs(targetFooterWidth - RangeFooterWidth) <= 0.001
            && Math.Abs(_rangeRailGeometry.HighLabelLeft - RangeHighLabelLeft) <= 0.001)
        {
            return;
        }

        _rangeRailGeometry = WorkspaceRangeRail.Create(targetFooterWidth);
        RangeFooterWidth = _rangeRailGeometry.TotalWidth;
        RangeHighLabelLeft = _rangeRailGeometry.HighLabelLeft;
        // Offsets are copied onto the existing dots in place, bounded by both counts, so extra
        // dots or extra slots are left untouched.
        for (var index = 0; index < RangeDots.Count && index < _rangeRailGeometry.SlotOffsets.Count; index++)
        {
            RangeDots[index].Offset = _rangeRailGeometry.SlotOffsets[index];
        }
    }

    private static string FormatFiveSecondBars(InstrumentRuntimeState state)
    {
        // Without bars the text reports the feed status instead, including the error code when
        // there is one.
        if (state.Bars.Count == 0)
        {
            return state.BarsStatus.State switch
            {
                InstrumentFeedStateKind.Subscribed => "Awaiting 5 sec bars",
                InstrumentFeedStateKind.Delayed => "5 sec delayed",
                InstrumentFeedStateKind.Unsupported => "5 sec unavailable",
                InstrumentFeedStateKind.Error => FormatFeedError(state.BarsStatus, "5 sec"),
                _ => "5 sec inactive"
            };
        }

        // Up to seven bars in fixed-width columns under the header row: local time, close, compact
        // volume and trade count.
        var rows = state.Bars
            .Take(7)
            .Select(bar =>
            {
                var local = bar.TimestampUtc.ToLocalTime();
                return $"{local:HH:mm:ss}  {FormatPrice(bar.Close),8}  {FormatCompactVolume(bar.Volume),6}  {bar.TradeCount,3}";
            });

        return "Time         Last      Vol    N" + Environment.NewLine + string.Join(Environment.NewLine, rows);
    }

    private static string FormatCompactVolume(long volume)
    {
        // A million or more uses M and a thousand or more uses K with one optional decimal, e.g.
        // 1,240,000 gives "1.2M" and 1,500 gives "1.5K"; smaller values print whole.
        if (volume >= 1_000_000)
        {
            return (volume / 1_000_000d).ToString("0.#", DeskNumberFormat) + "M";
        }

        if (volume >= 1_000)
        {
            return (volume / 1_000d).ToString("0.#", DeskNumberFormat) + "K";
        }

        return FormatWholeNumber(volume);
    }

    private static string FormatDayVolume(ReconstructedVolumeSnapshot volume)
    {
        // No total or no expected bar count shows "-"; an incomplete reconstruction gets a leading
        // tilde, e.g. "~12 500".
        if (volume.TotalVolume <= 0 || volume.ExpectedBars <= 0)
        {
            return "-";
        }

        var value = FormatWholeNumber(volume.TotalVolume);
        return volume.IsComplete ? value : "~" + value;
    }

    private static string FormatRangeValue(InstrumentRuntimeState state, bool useHigh)
    {
        var selected = ResolveRangeValue(state, useHigh);
        return selected is > 0 ? FormatPrice(selected.Value) : "-";
    }

    private static string FormatRangeStrip(InstrumentRuntimeState state)
    {
        var low = ResolveRangeValue(state, useHigh: false);
        var high = ResolveRangeValue(state, useHigh: true);
        var last = state.Quote?.Last;
        // Needs all three values and a high strictly above the low; otherwise the strip is empty.
        if (low is null || high is null || last is null || high.Value <= low.Value)
        {
            return string.Empty;
        }

        // Marks the last price's slot on a 20-character dotted line, so ResolveMarkerIndex must
        // return 0 to 19.
        var markerIndex = WorkspaceRangeRail.ResolveMarkerIndex(low.Value, high.Value, last.Value);
        var chars = Enumerable.Repeat('.', 20).ToArray();
        chars[markerIndex] = '|';
        return new string(chars);
    }

    private static decimal? ResolveRangeValue(InstrumentRuntimeState state, bool useHigh)
    {
        // A positive session high or low on the quote wins; otherwise the extreme over all bars is
        // used, or null when there are no bars.
        var quoteValue = useHigh ? state.Quote?.SessionHigh : state.Quote?.SessionLow;
        if (quoteValue is > 0)
        {
            return quoteValue.Value;
        }

        if (state.Bars.Count == 0)
        {
            return null;
        }

        // Bars are not filtered here, so a bar with a zero low can make the low 0, which
        // FormatRangeValue then shows as "-".
        return useHigh ? state.Bars.Max(bar => bar.High) : state.Bars.Min(bar => bar.Low);
    }

    private static string FormatTape(InstrumentRuntimeState state)
    {
        if (state.Tape.Count == 0)
        {
            return string.Empty;
        }

        // Up to seven trades with local time, price and size in fixed-width columns.
        var rows = state.Tape
            .Take(7)
            .Select(trade =>
            {
                var local = trade.TimestampUtc.ToLocalTime();
                return $"{local:HH:mm:ss}  {FormatPrice(trade.Price),7}  {FormatWholeNumber(trade.Size),6}";
            });

        return string.Join(Environment.NewLine, rows);
    }

    private void UpdateTapeRows(InstrumentRuntimeState state)
    {
        // Rows are rebuilt only when the bars list, tape list or display mode changes; the two
        // text fields are refreshed along with them.
        var tapeSignature = TapeRowsSignature.Create(state);
        if (_lastTapeRowsSignature == tapeSignature)
        {
            return;
        }

        _lastTapeRowsSignature = tapeSignature;
        FiveSecondBarsText = FormatFiveSecondBars(state);
        TapeText = FormatTape(state);
        // Five-second-bar mode lists bars; every other mode lists trades.
        TapeRows = state.Preferences.Tape.DisplayMode switch
        {
            QuoteTapeDisplayMode.FiveSecondBars => BuildFiveSecondBarRows(state),
            _ => BuildTradeRows(state)
        };
    }

    private void UpdateTrendPanel(InstrumentRuntimeState state)
    {
        var indicators = state.Indicators;
        // Labels and direction are set even while the panel is hidden, so they are current when it
        // is shown.
        TrendCurrentValueText = FormatSignedTrendValue(indicators.MainTrend);
        TrendBenchmarkLabel = string.IsNullOrWhiteSpace(indicators.BenchmarkDisplaySymbol)
            ? "No benchmark"
            : "vs " + indicators.BenchmarkDisplaySymbol;
        TrendAnchorLabel = string.IsNullOrWhiteSpace(indicators.RelativeStrengthAnchorId)
            ? "Fallback"
            : indicators.RelativeStrengthAnchorId;
        TrendDirectionText = ResolveTrendDirectionText(indicators.MainTrend);
        TrendDirectionBrush = ResolveTrendBrush(indicators.MainTrend);
        // A hidden panel drops its data and signature, so showing it again forces a render.
        if (!TrendPanelVisible)
        {
            ClearTrendPanelDataIfNeeded();
            return;
        }

        var points = indicators.RelativeStrengthPoints;
        // Skips when count, end points, checksum, main trend, benchmark and anchor all match the
        // last render.
        var renderSignature = TrendRenderSignature.Create(indicators);
        if (_lastTrendRenderSignature == renderSignature)
        {
            return;
        }

        _lastTrendRenderSignature = renderSignature;
        // An empty point list clears the chart but keeps the new signature, so repeated empty
        // states do no further work.
        if (points.Count == 0)
        {
            ClearTrendPanelData(resetSignature: false);
            return;
        }

        TrendPoints = points;
    }

    private static IReadOnlyList<TrendLineSegmentViewModel> BuildTrendPolylineSegments(IReadOnlyList<Point> points, IReadOnlyList<decimal> deltas)
    {
        // Needs at least two points and exactly one delta per point; otherwise no segments are
        // built.
        if (points.Count < 2 || points.Count != deltas.Count)
        {
            return Array.Empty<TrendLineSegmentViewModel>();
        }

        var segments = new List<TrendLineSegmentViewModel>(points.Count - 1);
        for (var index = 1; index < points.Count; index++)
        {
            // Each segment is colored by the mean of its end deltas, e.g. 0.4 and -0.6 give -0.1
            // and the lagging color.
            var midDelta = (deltas[index - 1] + deltas[index]) / 2m;
            segments.Add(new TrendLineSegmentViewModel(
                new AvaloniaList<Point> { points[index - 1], points[index] },
                ResolveTrendBrush(midDelta)));
        }

        return segments;
    }

    private void UpdatePriceChartPanel(InstrumentRuntimeState state)
    {
        if (!ChartPanelVisible)
        {
            ClearPriceChartPanelDataIfNeeded();
            return;
        }

        // Interval and volume preference are published even when the bars turn out unchanged.
        var interval = state.Preferences.Chart.BarInterval;
        _priceChartShowVolume = state.Preferences.Chart.ShowVolume;
        ChartBarInterval = interval;
        ChartVolumeVisible = _priceChartShowVolume;

        // Only bars of completed intervals feed the chart, so the newest bucket does not change
        // shape while it fills.
        var chartBars = SelectCompletedChartBars(state.Bars, interval);
        var renderSignature = PriceChartRenderSignature.Create(chartBars, interval, _priceChartShowVolume);
        if (_lastPriceChartRenderSignature == renderSignature)
        {
            return;
        }

        _lastPriceChartRenderSignature = renderSignature;
        // ChartBars publishes the completed bars even when they yield no buckets.
        ChartBars = chartBars;
        var buckets = BuildPriceChartBuckets(chartBars, interval);
        // No valid bars: the chart is cleared but the signature kept; the message says bars are
        // awaited while the feed is subscribed, or names the interval otherwise.
        if (buckets.Count == 0)
        {
            ClearPriceChartPanelData(resetSignature: false);
            ChartEmptyText = state.BarsStatus.State == InstrumentFeedStateKind.Subscribed
                ? "Awaiting 5 sec bars"
                : "No " + FormatChartBarInterval(interval) + " bars";
            return;
        }

        _priceChartBuckets = buckets;
        ChartBuckets = buckets;
        // High, low, last and time range come from the projected buckets, which keep the same
        // extremes, first time and last close as the full list.
        var visibleBuckets = ProjectPriceBucketsForChart(_priceChartBuckets);
        if (visibleBuckets.Count == 0)
        {
            ChartEmptyText = "No chart bars";
            ClearPriceChartHover();
            return;
        }

        ChartHighText = FormatPrice(visibleBuckets.Max(bucket => bucket.High));
        ChartLowText = FormatPrice(visibleBuckets.Min(bucket => bucket.Low));
        ChartLastText = FormatPrice(visibleBuckets[^1].Close);
        ChartTimeRangeText = $"{visibleBuckets[0].TimestampUtc.ToLocalTime():HH:mm}-{visibleBuckets[^1].TimestampUtc.ToLocalTime():HH:mm}";
        ChartEmptyText = string.Empty;
        // Any hover label referred to the old buckets, so it is hidden.
        ClearPriceChartHover();
    }

    public void UpdatePriceChartHover(double localX)
    {
        if (_priceChartBuckets.Count == 0)
        {
            ClearPriceChartHover();
            return;
        }

        var visibleBuckets = ProjectPriceBucketsForChart(_priceChartBuckets);
        if (visibleBuckets.Count == 0)
        {
            ClearPriceChartHover();
            return;
        }

        // The pointer x is scaled to 0..1 across the 456-unit width and rounded to the nearest
        // bucket. With 100 buckets and x 228: 0.5 × 99 = 49.5 rounds to 50, column width 4.56,
        // center 50 × 4.56 + 2.28 = 230.28, and the 104-unit label starts at 178.28.
        var normalized = Math.Clamp(localX / PriceChartWidth, 0, 1);
        var index = Math.Clamp((int)Math.Round(normalized * Math.Max(0, visibleBuckets.Count - 1)), 0, visibleBuckets.Count - 1);
        var bucket = visibleBuckets[index];
        var candleWidth = visibleBuckets.Count <= 1
            ? PriceChartWidth
            : PriceChartWidth / visibleBuckets.Count;
        var center = Math.Round(index * candleWidth + candleWidth / 2d, 2);
        ChartHoverLeft = center;
        // The label is centered on the candle but clamped to stay inside the plot.
        ChartHoverLabelLeft = Math.Round(Math.Clamp(center - 52, 0, PriceChartWidth - 104), 2);
        ChartHoverText = $"{bucket.TimestampUtc.ToLocalTime():HH:mm}  {FormatPrice(bucket.Close)}  V {FormatCompactVolume(bucket.Volume)}";
        ChartHoverVisible = true;
    }

    public void ClearPriceChartHover()
    {
        ChartHoverVisible = false;
        ChartHoverText = string.Empty;
    }

    private void RenderPriceChartPanel()
    {
        var buckets = ProjectPriceBucketsForChart(_priceChartBuckets);
        if (buckets.Count == 0)
        {
            ChartCandles = Array.Empty<PriceChartCandleViewModel>();
            ChartVolumes = Array.Empty<PriceChartVolumeViewModel>();
            ChartCloseLineSegments = Array.Empty<PriceChartLineSegmentViewModel>();
            ChartTimeLabels = Array.Empty<PriceChartAxisLabelViewModel>();
            ChartGridLines = Array.Empty<PriceChartGridLineViewModel>();
            ChartEmptyText = "No chart bars";
            ClearPriceChartHover();
            return;
        }

        var high = buckets.Max(bucket => bucket.High);
        var low = buckets.Min(bucket => bucket.Low);
        // The 0.0001 floor avoids division by zero when all prices are equal, and 8% padding keeps
        // extremes off the edges; e.g. high 101 and low 99 give a scale of 98.84 to 101.16.
        var priceRange = Math.Max(0.0001m, high - low);
        var padding = priceRange * 0.08m;
        var scaleHigh = high + padding;
        var scaleLow = low - padding;
        var scaleRange = Math.Max(0.0001m, scaleHigh - scaleLow);
        var priceHeight = _priceChartShowVolume
            ? PriceChartPriceHeight
            : PriceChartHeight;
        // Max volume is at least 1, so a set with all-zero volumes still divides safely.
        var maxVolume = Math.Max(1, buckets.Max(bucket => bucket.Volume));
        // Maps a price to y from the top of the price area; with the scale above and a height of
        // 94, 101 maps to 6.48 and 100 to 47.
        double MapPrice(decimal value)
        {
            var normalized = (double)((scaleHigh - value) / scaleRange);
            return Math.Round(Math.Clamp(normalized, 0, 1) * priceHeight, 2);
        }

        // Each bucket gets an equal column and bodies take 62% of it, held between 1.1 and 4.8;
        // e.g. 100 buckets give 4.56-unit columns and 2.83-unit bodies.
        var candleWidth = buckets.Count <= 1
            ? PriceChartWidth
            : PriceChartWidth / buckets.Count;
        var bodyWidth = Math.Clamp(candleWidth * 0.62, 1.1, 4.8);
        var candles = new List<PriceChartCandleViewModel>(buckets.Count);
        var volumes = new List<PriceChartVolumeViewModel>(buckets.Count);
        var closePoints = new AvaloniaList<Point>();
        for (var index = 0; index < buckets.Count; index++)
        {
            var bucket = buckets[index];
            var center = Math.Round(index * candleWidth + candleWidth / 2d, 2);
            var wickLeft = Math.Round(Math.Max(0, center - bodyWidth / 2d), 2);
            var openY = MapPrice(bucket.Open);
            var closeY = MapPrice(bucket.Close);
            var highY = MapPrice(bucket.High);
            var lowY = MapPrice(bucket.Low);
            var bodyTop = Math.Round(Math.Min(openY, closeY), 2);
            // Bodies are at least 1.4 tall so flat candles stay visible; a close equal to the open
            // counts as up.
            var bodyHeight = Math.Round(Math.Max(1.4, Math.Abs(openY - closeY)), 2);
            var isUp = bucket.Close >= bucket.Open;
            var brush = isUp ? _appearanceTheme.DotUpBrush : _appearanceTheme.DotDownBrush;
            // Volume bars scale to the 25-unit band with a 2.4 minimum and are placed against the
            // bottom of the plot.
            var volumeHeight = Math.Round(Math.Max(2.4, (double)bucket.Volume / maxVolume * PriceChartVolumeHeight), 2);
            // Wick points are relative to the body's top-left corner, so the wick runs from high
            // to low through the body's center.
            candles.Add(new PriceChartCandleViewModel(
                wickLeft,
                bodyTop,
                Math.Round(bodyWidth, 2),
                bodyHeight,
                new AvaloniaList<Point>
                {
                    new(Math.Round(bodyWidth / 2d, 2), Math.Round(highY - bodyTop, 2)),
                    new(Math.Round(bodyWidth / 2d, 2), Math.Round(lowY - bodyTop, 2))
                },
                brush,
                FormatPriceChartToolTip(bucket)));
            if (_priceChartShowVolume)
            {
                volumes.Add(new PriceChartVolumeViewModel(
                    wickLeft,
                    Math.Round(PriceChartHeight - volumeHeight, 2),
                    Math.Round(bodyWidth, 2),
                    volumeHeight,
                    brush));
            }

            closePoints.Add(new Point(center, closeY));
        }

        ChartCandles = candles;
        ChartVolumes = volumes;
        // Close line, time labels and grid lines reuse the same buckets and scale as the candles.
        ChartCloseLineSegments = BuildPriceChartCloseSegments(closePoints, buckets);
        ChartTimeLabels = BuildPriceChartTimeLabels(buckets);
        ChartGridLines = BuildPriceChartGridLines(scaleLow, scaleHigh, scaleRange, priceHeight);
        ChartHighText = FormatPrice(high);
        ChartLowText = FormatPrice(low);
        ChartLastText = FormatPrice(buckets[^1].Close);
        ChartTimeRangeText = $"{buckets[0].TimestampUtc.ToLocalTime():HH:mm}-{buckets[^1].TimestampUtc.ToLocalTime():HH:mm}";
        ChartEmptyText = string.Empty;
        ClearPriceChartHover();
    }

    private static IReadOnlyList<MiniPriceChartBucket> ProjectPriceBucketsForChart(IReadOnlyList<MiniPriceChartBucket> buckets)
    {
        if (buckets.Count <= PriceChartMaximumRenderedBuckets)
        {
            return buckets;
        }

        // Merges consecutive buckets into exactly 456 groups. With 1000 buckets, group 0 covers
        // indices 0–1 (1000/456 floors to 2) and group 1 covers 2–3; each group keeps the first
        // open and timestamp, the last close, the extreme high and low, the summed volume and a
        // label such as "2 bars".
        var projected = new List<MiniPriceChartBucket>(PriceChartMaximumRenderedBuckets);
        for (var index = 0; index < PriceChartMaximumRenderedBuckets; index++)
        {
            var start = (int)Math.Floor(index * buckets.Count / (double)PriceChartMaximumRenderedBuckets);
            var end = (int)Math.Floor((index + 1) * buckets.Count / (double)PriceChartMaximumRenderedBuckets);
            // The clamp gives every group at least one source bucket and keeps it from running
            // past the end.
            end = Math.Clamp(end, start + 1, buckets.Count);
            var first = buckets[start];
            var last = first;
            var high = first.High;
            var low = first.Low;
            long volume = 0;
            for (var sourceIndex = start; sourceIndex < end; sourceIndex++)
            {
                var bucket = buckets[sourceIndex];
                if (bucket.High > high)
                {
                    high = bucket.High;
                }

                if (bucket.Low < low)
                {
                    low = bucket.Low;
                }

                volume += bucket.Volume;
                last = bucket;
            }

            var sourceCount = end - start;
            var label = sourceCount == 1 ? first.IntervalLabel : $"{sourceCount} bars";
            projected.Add(new MiniPriceChartBucket(
                first.TimestampUtc,
                first.Open,
                high,
                low,
                last.Close,
                volume,
                label));
        }

        return projected;
    }

    private static IReadOnlyList<PriceChartAxisLabelViewModel> BuildPriceChartTimeLabels(IReadOnlyList<MiniPriceChartBucket> buckets)
    {
        if (buckets.Count == 0)
        {
            return Array.Empty<PriceChartAxisLabelViewModel>();
        }

        if (buckets.Count == 1)
        {
            // A single bucket gets one label centered on the plot; labels are treated as 34 units
            // wide, hence the offset of 17.
            var centerOnly = Math.Round(PriceChartWidth / 2d - 17, 2);
            return new[]
            {
                new PriceChartAxisLabelViewModel(centerOnly, buckets[0].TimestampUtc.ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture))
            };
        }

        var firstTime = buckets[0].TimestampUtc.ToLocalTime();
        var lastTime = buckets[^1].TimestampUtc.ToLocalTime();
        // Labels fall on round hours stepped by the span: up to 2 hours every hour, up to 12 every
        // 2, otherwise every 4. E.g. buckets from 09:37 to 13:10 span 3.55 hours, step 2, giving
        // labels at 10:00 and 12:00.
        var hourStep = ResolvePriceChartLabelHourStep(lastTime - firstTime);
        var next = RoundUpToHourStep(firstTime, hourStep);
        var labels = new List<PriceChartAxisLabelViewModel>();
        while (next <= lastTime && labels.Count < 8)
        {
            var target = next;
            // Each label sits over the bucket closest in time to its hour, not at an exact time
            // position.
            var bucketIndex = ResolveClosestBucketIndex(buckets, target);
            var candleWidth = PriceChartWidth / buckets.Count;
            var x = bucketIndex * candleWidth + candleWidth / 2d;
            var text = target.ToString("HH:mm", CultureInfo.InvariantCulture);
            // Duplicate texts are skipped, and at most eight labels are produced.
            if (labels.All(label => !label.Text.Equals(text, StringComparison.Ordinal)))
            {
                labels.Add(new PriceChartAxisLabelViewModel(Math.Round(Math.Clamp(x - 17, 0, PriceChartWidth - 34), 2), text));
            }

            next = next.AddHours(hourStep);
        }

        // If no round hour falls inside the span, the first bucket's time is shown at the left
        // edge.
        if (labels.Count == 0)
        {
            var candleWidth = PriceChartWidth / buckets.Count;
            var center = candleWidth / 2d;
            labels.Add(new PriceChartAxisLabelViewModel(Math.Round(Math.Clamp(center - 17, 0, PriceChartWidth - 34), 2), firstTime.ToString("HH:mm", CultureInfo.InvariantCulture)));
        }

        return labels;
    }

    private static IReadOnlyList<PriceChartGridLineViewModel> BuildPriceChartGridLines(decimal scaleLow, decimal scaleHigh, decimal scaleRange, double priceHeight)
    {
        if (scaleRange <= 0)
        {
            return Array.Empty<PriceChartGridLineViewModel>();
        }

        // Aims at about three intervals across the scale, rounded to a nice step; with a 2.32
        // range the raw step 0.773 becomes 1 and lines land at 99, 100 and 101.
        var rawStep = scaleRange / 3m;
        var step = ResolveNicePriceStep(rawStep);
        if (step <= 0)
        {
            return Array.Empty<PriceChartGridLineViewModel>();
        }

        var first = DecimalCeiling(scaleLow / step) * step;
        var lines = new List<PriceChartGridLineViewModel>();
        for (var value = first; value <= scaleHigh && lines.Count < 6; value += step)
        {
            // Lines on or outside the scale edges, or within 3 units of the top or bottom of the
            // price area, are skipped; at most six lines are kept.
            if (value <= scaleLow || value >= scaleHigh)
            {
                continue;
            }

            var normalized = (double)((scaleHigh - value) / scaleRange);
            var y = Math.Round(Math.Clamp(normalized, 0, 1) * priceHeight, 2);
            if (y < 3 || y > priceHeight - 3)
            {
                continue;
            }

            // The price label sits 8 units above its line, clamped inside the price area.
            lines.Add(new PriceChartGridLineViewModel(
                y,
                Math.Round(Math.Clamp(y - 8, 0, priceHeight - 10), 2),
                FormatPrice(value)));
        }

        return lines;
    }

    private static decimal ResolveNicePriceStep(decimal rawStep)
    {
        if (rawStep <= 0)
        {
            return 0;
        }

        // Splits the step into a power of ten and a fraction, then rounds the fraction up to 1, 2,
        // 2.5, 5 or 10; e.g. 0.773 is 7.73 × 0.1 and becomes 10 × 0.1 = 1, while 0.18 becomes 0.2.
        var exponent = Math.Floor(Math.Log10((double)rawStep));
        var magnitude = (decimal)Math.Pow(10, exponent);
        var fraction = rawStep / magnitude;
        var nice = fraction <= 1 ? 1m
            : fraction <= 2 ? 2m
            : fraction <= 2.5m ? 2.5m
            : fraction <= 5 ? 5m
            : 10m;
        return nice * magnitude;
    }

    private static decimal DecimalCeiling(decimal value)
    {
        return Math.Ceiling(value);
    }

    private static int ResolvePriceChartLabelHourStep(TimeSpan span)
    {
        if (span.TotalHours <= 2)
        {
            return 1;
        }

        if (span.TotalHours <= 12)
        {
            return 2;
        }

        return 4;
    }

    private static DateTimeOffset RoundUpToHourStep(DateTimeOffset value, int hourStep)
    {
        // Steps up from local midnight in the value's own offset, so a 2-hour step aligns to even
        // hours: 09:37 is 9.62 hours in, rounds up to 5 steps and gives 10:00, while exactly 10:00
        // stays 10:00.
        var day = new DateTimeOffset(value.Year, value.Month, value.Day, 0, 0, 0, value.Offset);
        var elapsedHours = (value - day).TotalHours;
        var steps = (int)Math.Ceiling(elapsedHours / hourStep);
        return day.AddHours(steps * hourStep);
    }

    private static int ResolveClosestBucketIndex(IReadOnlyList<MiniPriceChartBucket> buckets, DateTimeOffset targetLocal)
    {
        // Linear scan; on equal distances the earlier bucket wins because only a strictly smaller
        // distance replaces it.
        var bestIndex = 0;
        var bestDistance = TimeSpan.MaxValue;
        for (var index = 0; index < buckets.Count; index++)
        {
            var local = buckets[index].TimestampUtc.ToLocalTime();
            var distance = (local - targetLocal).Duration();
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestIndex = index;
            }
        }

        return bestIndex;
    }

    private static IReadOnlyList<MiniPriceChartBucket> BuildPriceChartBuckets(
        IReadOnlyList<RealtimeBarSnapshot> bars,
        QuoteChartBarInterval interval)
    {
        var intervalDuration = ResolveChartBarInterval(interval);
        var intervalLabel = FormatChartBarInterval(interval);

        // Only bars with all four prices positive are grouped, so bars with missing prices never
        // reach a bucket.
        var orderedBars = new List<RealtimeBarSnapshot>(bars.Count);
        foreach (var bar in bars)
        {
            if (bar.Open > 0 && bar.High > 0 && bar.Low > 0 && bar.Close > 0)
            {
                orderedBars.Add(bar);
            }
        }

        if (orderedBars.Count == 0)
        {
            return Array.Empty<MiniPriceChartBucket>();
        }

        // Sorting by time lets a single pass close a bucket whenever the floored start changes.
        orderedBars.Sort((left, right) => left.TimestampUtc.CompareTo(right.TimestampUtc));
        var buckets = new List<MiniPriceChartBucket>();
        // Buckets align to multiples of the interval in UTC, e.g. with 5 minutes, bars at 10:00:00
        // through 10:04:55 form one bucket stamped 10:00 and 10:05:00 starts the next; open is the
        // first bar's, close the last's, high and low the extremes and volume the sum.
        var currentBucketUtc = FloorUtc(orderedBars[0].TimestampUtc, intervalDuration);
        var open = orderedBars[0].Open;
        var high = orderedBars[0].High;
        var low = orderedBars[0].Low;
        var close = orderedBars[0].Close;
        long volume = orderedBars[0].Volume;
        for (var index = 1; index < orderedBars.Count; index++)
        {
            var bar = orderedBars[index];
            var bucketUtc = FloorUtc(bar.TimestampUtc, intervalDuration);
            if (bucketUtc != currentBucketUtc)
            {
                buckets.Add(new MiniPriceChartBucket(currentBucketUtc, open, high, low, close, volume, intervalLabel));
                currentBucketUtc = bucketUtc;
                open = bar.Open;
                high = bar.High;
                low = bar.Low;
                close = bar.Close;
                volume = bar.Volume;
                continue;
            }

            high = Math.Max(high, bar.High);
            low = Math.Min(low, bar.Low);
            close = bar.Close;
            volume += bar.Volume;
        }

        // The last bucket is added after the loop since no later bar closes it.
        buckets.Add(new MiniPriceChartBucket(currentBucketUtc, open, high, low, close, volume, intervalLabel));
        return buckets;
    }

    private static IReadOnlyList<RealtimeBarSnapshot> SelectCompletedChartBars(
        IReadOnlyList<RealtimeBarSnapshot> bars,
        QuoteChartBarInterval interval)
    {
        // Five-second charts use the bars unchanged, since each bar is itself a complete interval.
        if (bars.Count == 0 || interval == QuoteChartBarInterval.FiveSeconds)
        {
            return bars;
        }

        var intervalDuration = ResolveChartBarInterval(interval);
        DateTimeOffset? newestTimestampUtc = null;
        // The newest timestamp among bars with valid prices decides which interval is still
        // filling.
        foreach (var bar in bars)
        {
            if (bar.Open <= 0 || bar.High <= 0 || bar.Low <= 0 || bar.Close <= 0)
            {
                continue;
            }

            var timestampUtc = bar.TimestampUtc.ToUniversalTime();
            if (newestTimestampUtc is null || timestampUtc > newestTimestampUtc.Value)
            {
                newestTimestampUtc = timestampUtc;
            }
        }

        if (newestTimestampUtc is null)
        {
            return Array.Empty<RealtimeBarSnapshot>();
        }

        // A bucket counts as complete once its final five-second bar, starting five seconds before
        // the bucket end, has arrived. With 5 minutes and a newest bar at 10:04:55 the cutoff is
        // 10:04:55 and the 10:00 bucket is kept; with a newest bar at 10:03:20 the cutoff is
        // 09:59:55 and the partial bucket is left out.
        var currentBucketStartUtc = FloorUtc(newestTimestampUtc.Value, intervalDuration);
        var currentBucketEndUtc = currentBucketStartUtc.Add(intervalDuration);
        var completeBarEndUtc = currentBucketEndUtc.AddSeconds(-5);
        var includedBarEndUtc = newestTimestampUtc.Value >= completeBarEndUtc
            ? completeBarEndUtc
            : currentBucketStartUtc.AddSeconds(-5);

        if (includedBarEndUtc < FloorUtc(newestTimestampUtc.Value, intervalDuration))
        {
            currentBucketEndUtc = currentBucketStartUtc.Add(-intervalDuration).Add(intervalDuration);
            includedBarEndUtc = currentBucketEndUtc.AddSeconds(-5);
        }

        var completeBars = new List<RealtimeBarSnapshot>(bars.Count);
        // The cutoff filter keeps bars in their given order and does not check prices;
        // BuildPriceChartBuckets filters those.
        foreach (var bar in bars)
        {
            var timestampUtc = bar.TimestampUtc.ToUniversalTime();
            if (timestampUtc <= includedBarEndUtc)
            {
                completeBars.Add(bar);
            }
        }

        return completeBars;
    }

    private static TimeSpan ResolveChartBarInterval(QuoteChartBarInterval interval)
    {
        // Unlisted values, FiveMinutes included, fall back to five minutes, matching the label in
        // FormatChartBarInterval.
        return interval switch
        {
            QuoteChartBarInterval.FiveSeconds => TimeSpan.FromSeconds(5),
            QuoteChartBarInterval.OneMinute => TimeSpan.FromMinutes(1),
            QuoteChartBarInterval.FifteenMinutes => TimeSpan.FromMinutes(15),
            QuoteChartBarInterval.OneHour => TimeSpan.FromHours(1),
            _ => TimeSpan.FromMinutes(5)
        };
    }

    private static string FormatChartBarInterval(QuoteChartBarInterval interval)
    {
        return interval switch
        {
            QuoteChartBarInterval.FiveSeconds => "5 sec",
            QuoteChartBarInterval.OneMinute => "1 min",
            QuoteChartBarInterval.FifteenMinutes => "15 min",
            QuoteChartBarInterval.OneHour => "1 hour",
            _ => "5 min"
        };
    }

    private static DateTimeOffset FloorUtc(DateTimeOffset value, TimeSpan interval)
    {
        // Subtracts the remainder of the UTC ticks modulo the interval, e.g. 10:03:17 with 5
        // minutes becomes 10:00:00; the interval must be positive.
        var utc = value.ToUniversalTime();
        var floored = utc.Ticks - (utc.Ticks % interval.Ticks);
        return new DateTimeOffset(floored, TimeSpan.Zero);
    }

    private static IReadOnlyList<PriceChartLineSegmentViewModel> BuildPriceChartCloseSegments(
        IReadOnlyList<Point> points,
        IReadOnlyList<MiniPriceChartBucket> buckets)
    {
        // Needs one point per bucket and at least two; each segment is green when the close did
        // not fall and red when it did.
        if (points.Count < 2 || points.Count != buckets.Count)
        {
            return Array.Empty<PriceChartLineSegmentViewModel>();
        }

        var segments = new List<PriceChartLineSegmentViewModel>(points.Count - 1);
        for (var index = 1; index < points.Count; index++)
        {
            var segmentBrush = buckets[index].Close >= buckets[index - 1].Close ? "#B9F7C7" : "#FF9AA3";
            segments.Add(new PriceChartLineSegmentViewModel(
                new AvaloniaList<Point> { points[index - 1], points[index] },
                segmentBrush));
        }

        return segments;
    }

    private void ClearTrendPanelDataIfNeeded()
    {
        // Skips the clear when everything is already empty, so no new empty collection and change
        // notification is produced on each call.
        if (_lastTrendRenderSignature is null
            && TrendPoints.Count == 0
            && TrendBars.Count == 0
            && TrendPolylinePoints.Count == 0
            && TrendPolylineSegments.Count == 0)
        {
            return;
        }

        ClearTrendPanelData();
    }

    private void ClearTrendPanelData(bool resetSignature = true)
    {
        // Passing false keeps the signature so the same empty input is not processed again.
        if (resetSignature)
        {
            _lastTrendRenderSignature = null;
        }

        TrendBars = Array.Empty<TrendBarViewModel>();
        TrendPoints = Array.Empty<RelativeStrengthPoint>();
        TrendPolylinePoints = new AvaloniaList<Point>();
        TrendPolylineSegments = Array.Empty<TrendLineSegmentViewModel>();
        TrendZeroTop = TrendChartHeight / 2;
    }

    private void ClearPriceChartPanelDataIfNeeded()
    {
        // Same check as for the trend panel, covering every chart list and the resting "-" texts.
        if (_lastPriceChartRenderSignature is null
            && ChartBars.Count == 0
            && ChartBuckets.Count == 0
            && _priceChartBuckets.Count == 0
            && ChartCandles.Count == 0
            && ChartVolumes.Count == 0
            && ChartCloseLineSegments.Count == 0
            && ChartTimeLabels.Count == 0
            && ChartGridLines.Count == 0
            && ChartHighText == "-"
            && ChartLowText == "-"
            && ChartLastText == "-"
            && ChartTimeRangeText.Length == 0)
        {
            return;
        }

        ClearPriceChartPanelData();
    }

    private void ClearPriceChartPanelData(bool resetSignature = true)
    {
        if (resetSignature)
        {
            _lastPriceChartRenderSignature = null;
        }

        _priceChartBuckets = Array.Empty<MiniPriceChartBucket>();
        ChartBars = Array.Empty<RealtimeBarSnapshot>();
        ChartBuckets = Array.Empty<MiniPriceChartBucket>();
        ChartCandles = Array.Empty<PriceChartCandleViewModel>();
        ChartVolumes = Array.Empty<PriceChartVolumeViewModel>();
        ChartCloseLineSegments = Array.Empty<PriceChartLineSegmentViewModel>();
        ChartTimeLabels = Array.Empty<PriceChartAxisLabelViewModel>();
        ChartGridLines = Array.Empty<PriceChartGridLineViewModel>();
        ChartHighText = "-";
        ChartLowText = "-";
        ChartLastText = "-";
        ChartTimeRangeText = string.Empty;
        ClearPriceChartHover();
    }

    private void InvalidateOptionalPanelRenderCaches()
    {
        // The tape signature is kept, since tape rows carry no theme colors.
        _lastTrendRenderSignature = null;
        _lastPriceChartRenderSignature = null;
    }

    private static string FormatPriceChartToolTip(MiniPriceChartBucket bucket)
    {
        var local = bucket.TimestampUtc.ToLocalTime();
        // Tooltip lines: time and interval label, open and high, low and close, then the full
        // volume.
        return $"{local:HH:mm}  {bucket.IntervalLabel}{Environment.NewLine}O {FormatPrice(bucket.Open)}  H {FormatPrice(bucket.High)}{Environment.NewLine}L {FormatPrice(bucket.Low)}  C {FormatPrice(bucket.Close)}{Environment.NewLine}V {FormatWholeNumber(bucket.Volume)}";
    }

    private static string ResolveTrendDirectionText(decimal value)
    {
        if (value > 0)
        {
            return "Leading";
        }

        return value < 0 ? "Lagging" : "Neutral";
    }

    private static string ResolveTrendBrush(decimal value)
    {
        // Trend sign maps to fixed colors that do not follow the theme.
        if (value > 0)
        {
            return "#00E342";
        }

        return value < 0 ? "#FF2E3B" : "#7A858F";
    }

    private static string FormatSignedTrendValue(decimal value)
    {
        // Up to four decimals with a sign, e.g. 0.25 gives "+0.25" and zero gives "0".
        return value.ToString("+0.####;-0.####;0", DeskNumberFormat);
    }

    private static string FormatTrendPointToolTip(RelativeStrengthPoint point)
    {
        // Tooltip shows the market timestamp, the delta and both base-100 series values.
        var local = point.MarketTimestamp.ToLocalTime();
        return $"{local:HH:mm}  Δ {FormatSignedTrendValue(point.Delta)}{Environment.NewLine}Source {point.SourceBase100.ToString("0.####", DeskNumberFormat)}{Environment.NewLine}Benchmark {point.BenchmarkBase100.ToString("0.####", DeskNumberFormat)}";
    }

    private static IReadOnlyList<TapePrintRowViewModel> BuildTradeRows(InstrumentRuntimeState state)
    {
        // The first ten trades in list order.
        return state.Tape
            .Take(VisibleTapePrintCount)
            .Select(trade =>
            {
                var local = trade.TimestampUtc.ToLocalTime();
                return new TapePrintRowViewModel(
                    local.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                    FormatPrice(trade.Price),
                    FormatWholeNumber(trade.Size));
            })
            .ToArray();
    }

    private static IReadOnlyList<TapePrintRowViewModel> BuildFiveSecondBarRows(InstrumentRuntimeState state)
    {
        // Bars with no volume are skipped before taking ten, so quiet bars do not fill the list.
        return state.Bars
            .Where(bar => bar.Volume > 0)
            .Take(VisibleTapePrintCount)
            .Select(bar =>
            {
                var local = bar.TimestampUtc.ToLocalTime();
                return new TapePrintRowViewModel(
                    local.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                    FormatPrice(bar.Close),
                    FormatWholeNumber(bar.Volume));
            })
            .ToArray();
    }

    private static NumberFormatInfo CreateDeskNumberFormat()
    {
        // The clone leaves the invariant culture itself unchanged; only the group separator
        // becomes a space.
        var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        format.NumberGroupSeparator = " ";
        format.NumberDecimalSeparator = ".";
        return format;
    }

    private void UpdateRangeDots(InstrumentRuntimeState state)
    {
        // Every dot returns to the base brush and slot 9 to the mid brush, so the rail is reset
        // even when no range can be drawn; this needs at least ten dots.
        foreach (var dot in RangeDots)
        {
            dot.Brush = _appearanceTheme.DotBaseBrush;
        }

        RangeDots[9].Brush = _appearanceTheme.DotMidBrush;

        var low = ResolveRangeValue(state, useHigh: false);
        var high = ResolveRangeValue(state, useHigh: true);
        var last = state.Quote?.Last;
        if (low is null || high is null || last is null || high.Value <= low.Value)
        {
            return;
        }

        var markerIndex = WorkspaceRangeRail.ResolveMarkerIndex(low.Value, high.Value, last.Value);
        // Slot 9 is the midpoint: a marker above it colors a stretch with the up brush, below it
        // with the down brush, and on it nothing beyond the mid dot.
        var segmentBrush = markerIndex > 9 ? _appearanceTheme.DotUpBrush : markerIndex < 9 ? _appearanceTheme.DotDownBrush : _appearanceTheme.DotMidBrush;
        if (markerIndex == 9)
        {
            return;
        }

        // The slot range to color comes from WorkspaceRangeRail and must stay inside RangeDots.
        var range = WorkspaceRangeRail.ResolveColoredRange(markerIndex);
        for (var index = range.StartIndex; index <= range.EndIndex; index++)
        {
            RangeDots[index].Brush = segmentBrush;
        }
    }

    private static string FormatFeedError(InstrumentFeedStatus status, string label)
    {
        // Appends the error code when the status has one, e.g. "5 sec error (42)".
        return status.ErrorCode is int code
            ? $"{label} error ({code})"
            : label + " error";
    }

    /// <summary>
    /// Equality compares the two list objects with their own Equals, so for list types that do not
    /// override it only a different list instance counts as a change.
    /// </summary>
    private readonly record struct TapeRowsSignature(
        IReadOnlyList<RealtimeBarSnapshot> BarsReference,
        IReadOnlyList<TradePrint> TapeReference,
        QuoteTapeDisplayMode DisplayMode)
    {
        public static TapeRowsSignature Create(InstrumentRuntimeState state)
        {
            return new TapeRowsSignature(state.Bars, state.Tape, state.Preferences.Tape.DisplayMode);
        }
    }

    private readonly record struct TrendRenderSignature(
        int Count,
        DateTimeOffset FirstTimestampUtc,
        DateTimeOffset LastTimestampUtc,
        decimal FirstDelta,
        decimal LastDelta,
        int Checksum,
        decimal MainTrend,
        string BenchmarkDisplaySymbol,
        string AnchorId)
    {
        public static TrendRenderSignature Create(InstrumentRuntimeIndicators indicators)
        {
            var points = indicators.RelativeStrengthPoints;
            if (points.Count == 0)
            {
                // Empty points give the default signature, which still differs from a null cache,
                // so the first empty state is processed once.
                return default;
            }

            // Hashing every point catches changes between the first and last points; HashCode is
            // seeded per process, so the value only compares within one run.
            var hash = new HashCode();
            for (var index = 0; index < points.Count; index++)
            {
                var point = points[index];
                hash.Add(point.TimestampUtc);
                hash.Add(point.Delta);
                hash.Add(point.SourceBase100);
                hash.Add(point.BenchmarkBase100);
            }

            return new TrendRenderSignature(
                points.Count,
                points[0].TimestampUtc,
                points[^1].TimestampUtc,
                points[0].Delta,
                points[^1].Delta,
                hash.ToHashCode(),
                indicators.MainTrend,
                indicators.BenchmarkDisplaySymbol,
                indicators.RelativeStrengthAnchorId);
        }
    }

    private readonly record struct PriceChartRenderSignature(
        int Count,
        DateTimeOffset FirstTimestampUtc,
        DateTimeOffset LastTimestampUtc,
        decimal LastClose,
        long LastVolume,
        QuoteChartBarInterval Interval,
        bool ShowVolume)
    {
        public static PriceChartRenderSignature Create(IReadOnlyList<RealtimeBarSnapshot> bars, QuoteChartBarInterval interval, bool showVolume)
        {
            if (bars.Count == 0)
            {
                return new PriceChartRenderSignature(0, default, default, 0m, 0, interval, showVolume);
            }

            // Scans for the earliest and latest timestamps instead of relying on order; close and
            // volume come from the latest bar (the first one found on ties), so a change to that
            // bar alone counts as new.
            var firstTimestampUtc = bars[0].TimestampUtc;
            var lastTimestampUtc = bars[0].TimestampUtc;
            var lastClose = bars[0].Close;
            var lastVolume = bars[0].Volume;
            for (var index = 1; index < bars.Count; index++)
            {
                var bar = bars[index];
                if (bar.TimestampUtc < firstTimestampUtc)
                {
                    firstTimestampUtc = bar.TimestampUtc;
                }

                if (bar.TimestampUtc > lastTimestampUtc)
                {
                    lastTimestampUtc = bar.TimestampUtc;
                    lastClose = bar.Close;
                    lastVolume = bar.Volume;
                }
            }

            return new PriceChartRenderSignature(bars.Count, firstTimestampUtc, lastTimestampUtc, lastClose, lastVolume, interval, showVolume);
        }
    }
}
