/*
 * Turns each confirmed instrument state into the card's text, colors and panel data, then flashes
 * the quote fields that moved since the last state. Apply is the entry point. It rebuilds session
 * and formatting caches only when their inputs change, and keeps the previous quote and indicators
 * before replacing LatestState. It then refreshes halt and session appearance and formats every
 * field, rebuilding the optional panels only when the throttle allows. Last, it compares old and
 * new values to start quote highlights and high/low pulses. Highlights share one delayed reset
 * posted to the UI thread. Each pulse runs as an unawaited task, and a generation counter silences
 * an older pulse once a newer one starts for the same side.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// Mutable view model bound by a reusable Instrument Card instance.
/// </summary>
public partial class InstrumentCardViewModel : ObservableObject
{
    /// <summary>
    /// A change to the mode or any enable flag clears the visible highlights at once. A change to
    /// the duration alone does not, and it only affects resets scheduled after this call.
    /// </summary>
    public void SetQuoteHighlight(
        QuoteHighlightMode mode,
        int durationMs,
        bool bidAskPriceHighlightEnabled = true,
        bool bidAskSizeHighlightEnabled = true,
        bool lastPriceHighlightEnabled = true)
    {
        var modeChanged = _highlightMode != mode ||
                          _bidAskPriceHighlightEnabled != bidAskPriceHighlightEnabled ||
                          _bidAskSizeHighlightEnabled != bidAskSizeHighlightEnabled ||
                          _lastPriceHighlightEnabled != lastPriceHighlightEnabled;
        _highlightMode = mode;
        // Out-of-range durations are pinned, for example 50 becomes 100 and 8000 becomes 5000.
        _highlightDurationMs = Math.Clamp(durationMs, 100, 5000);
        _bidAskPriceHighlightEnabled = bidAskPriceHighlightEnabled;
        _bidAskSizeHighlightEnabled = bidAskSizeHighlightEnabled;
        _lastPriceHighlightEnabled = lastPriceHighlightEnabled;
        if (modeChanged)
        {
            // Clears whatever the old mode painted immediately instead of waiting for a pending
            // reset, which still runs later and clears its scheduled flag.
            ResetQuoteHighlightFields();
        }
    }

    /// <summary>
    /// Applies the display-only legend setting. Collapsed panels contribute no legend chrome.
    /// </summary>
    public void SetQuoteLegendVisible(bool visible)
    {
        LegendVisible = visible;
        // Each panel legend is computed once, from the panel visibility at the time of this call;
        // a later visibility change does not update it here.
        TapeLegendVisible = visible && TapeVisible;
        TrendLegendVisible = visible && TrendPanelVisible;
        ChartLegendVisible = visible && ChartPanelVisible;
    }

    /// <summary>
    /// Applies confirmed instrument state.
    /// </summary>
    public void Apply(InstrumentRuntimeState state)
    {
        // The tuple compares by value, so the session calendar is rebuilt only when one of these
        // four instrument fields differs from the last state.
        var stockSessionDefinition = (
            state.Instrument.SecurityType,
            state.Instrument.TradingHours,
            state.Instrument.LiquidHours,
            state.Instrument.TimeZoneId);
        if (_stockSessionDefinition != stockSessionDefinition)
        {
            _stockSessionDefinition = stockSessionDefinition;
            _sessionCalendar = new InstrumentSessionCalendar(state.Instrument);
            // The cached display source and panel render caches depend on session boundaries, so
            // they are dropped together with the old calendar.
            _sessionDisplaySource = null;
            InvalidateOptionalPanelRenderCaches();
        }
        var (priceDisplayFormat, priceLimit) = DeskPriceFormat.Resolve(state);
        // These comparisons read LatestState before it is replaced further down, so moving the
        // assignment above this line would make the change invisible.
        var feedChanged = LatestState.Preferences.Feeds.ExtendedSessionEnabled != state.Preferences.Feeds.ExtendedSessionEnabled ||
            LatestState.Preferences.Chart != state.Preferences.Chart ||
            PriceDisplayFormat != priceDisplayFormat;
        if (feedChanged)
        {
            InvalidateOptionalPanelRenderCaches();
        }
        // Instrument still holds the previous contract here, because it is only reassigned after
        // the halt appearance refresh.
        if (Instrument.StableKey != state.Instrument.StableKey ||
            Instrument.ConId != state.Instrument.ConId)
        {
            _nativeAutoInterval = null;
        }
        // Snapshots taken before the overwrite are what the highlight and extreme-signal
        // comparisons at the end of this method measure against.
        var previousQuote = LatestState.Quote;
        var previousIndicators = LatestState.Indicators;
        var previousQuoteReceived = _hasAppliedQuote;
        LatestState = state;
        ManualPriceLimit = priceLimit;
        SetProperty(ref _priceDisplayFormat, priceDisplayFormat, nameof(PriceDisplayFormat));
        RefreshStartupDataSource();
        // Must run before Instrument is replaced, because it compares the old contract identity
        // with the new state to decide whether an existing halt carries over.
        RefreshHaltAppearance(state);
        Instrument = state.Instrument;
        RefreshSessionAppearance(_clock.GetUtcNow());
        ExtendedSessionAvailable = !state.IsSystemInstrument;
        ExtendedSessionEnabled = state.Preferences.Feeds.ExtendedSessionEnabled;
        ApplyDepthPresentation(state);
        ApplyFeedLayout(
            state.Preferences.Tape.Visible,
            state.Preferences.Trend.Visible,
            state.Preferences.Chart.Visible,
            DepthPanelVisible);
        ChartBarInterval = state.Preferences.Chart.BarInterval;
        DisplaySymbol = state.Instrument.DisplaySymbol;
        // When no long name is present, the card shows the security type followed by the market
        // code.
        LongName = string.IsNullOrWhiteSpace(state.Instrument.LongName)
            ? $"{state.Instrument.SecurityType} {state.Instrument.MarketCode}"
            : state.Instrument.LongName;
        RefreshCardHeaderText();
        PanelTitle = BuildPanelTitle(state.Instrument);
        // Reads the halt state chosen by the halt refresh above, which may be a carried-over halt
        // rather than the quote's own value.
        HaltStatusText = FormatHaltBadge(_appearanceHaltState);
        LastText = FormatPrice(state.Quote?.Last);
        // These computed properties derive from LatestState, so their change notifications must be
        // raised by hand after it is replaced.
        OnPropertyChanged(nameof(TransactionPrecisionEnabled));
        OnPropertyChanged(nameof(PrecisionBadgeText));
        OnPropertyChanged(nameof(TransactionModeDescription));
        OnPropertyChanged(nameof(HistoryRetrievalVisible));
        OnPropertyChanged(nameof(HistorySpinnerVisible));
        OnPropertyChanged(nameof(HistoryProgressVisible));
        OnPropertyChanged(nameof(HistoryProgressPercent));
        OnPropertyChanged(nameof(HistoryProgressWaiting));
        OnPropertyChanged(nameof(HistoryRetrievalText));
        OnPropertyChanged(nameof(PrecisionBadgeVisible));
        OnPropertyChanged(nameof(DayVolumeDescription));
        ChartRenderMode = state.Preferences.Chart.RenderMode;
        ChartHighVisible = state.Preferences.Chart.ShowHigh;
        ChartLowVisible = state.Preferences.Chart.ShowLow;
        ChartPreviousCloseVisible = state.Preferences.Chart.ShowPreviousClose;
        ChartCurrentPriceVisible = state.Preferences.Chart.ShowCurrentPrice;
        ChartPreviousClose = state.Quote?.PreviousClose is > 0 ? state.Quote.PreviousClose : null;
        // Missing or non-positive values collapse to zero so the delta can fall back to "-". For
        // example, a previous close of 50 and a last of 51 give (51 − 50) / 50 × 100 = 2, which is
        // shown as "2.00%".
        var previousClose = state.Quote?.PreviousClose is > 0 ? state.Quote.PreviousClose.Value : 0m;
        var currentLast = ResolveCurrentSessionLast(state) ?? 0m;
        var deltaPercent = previousClose <= 0m || currentLast <= 0m
            ? 0m
            : (currentLast - previousClose) / previousClose * 100m;
        DeltaText = previousClose <= 0m || currentLast <= 0m ? "-" : $"{FormatPercent(deltaPercent)}%";
        // This direction color can be overwritten further down by a Foreground-mode flash; the
        // reset later restores it through ResolveDeltaForeground.
        DeltaForeground = deltaPercent > 0m
            ? _appearanceTheme.PositiveBrush
            : deltaPercent < 0m
            ? _appearanceTheme.NegativeBrush
            : ValueForeground;
        DayVolumeText = FormatDayVolume(state.Indicators.DayVolume);
        BidSizeText = FormatQuantity(state.Quote?.BidSize);
        BidPriceText = FormatPrice(state.Quote?.Bid);
        AskPriceText = FormatPrice(state.Quote?.Ask);
        AskSizeText = FormatQuantity(state.Quote?.AskSize);
        LowText = FormatRangeValue(state, false);
        HighText = FormatRangeValue(state, true);
        UpdateTrendSummary(state);
        // The tape, trend and chart panels get session-filtered state, while the range dots still
        // receive the full state.
        if (ShouldRefreshOptionalPanels(state))
        {
            var optionalPanelState = FilterSessionData(state);
            UpdateTapeRows(optionalPanelState);
            UpdateTrendPanel(optionalPanelState);
            UpdatePriceChartPanel(optionalPanelState);
            UpdateRangeDots(state);
            // The throttle check compares against the same DateTimeOffset.UtcNow source, not the
            // injected clock.
            _lastOptionalPanelRefreshUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
        }
        // For example, spread points of 0.05 with a spread percent of 0.1 would show as the
        // formatted price "/ 0.10%"; zero or negative spread shows "-".
        SpreadText = state.Indicators.SpreadPoints <= 0m
            ? "-"
            : $"{FormatPrice(state.Indicators.SpreadPoints)} / {FormatPercent(state.Indicators.SpreadPercent)}%";
        TrendText = $"{FormatTrendPercent(state.Indicators.InstantTrend)} | {FormatTrendPercent(state.Indicators.MainTrend)}";
        // For example, a volume rate of 1.5 becomes "1.50x"; a zero or negative rate leaves the
        // text empty.
        VolumeRateText = state.Indicators.VolumeRate <= 0m
            ? string.Empty
            : $"{state.Indicators.VolumeRate.ToString("0.00", DeskNumberFormat)}x";
        BenchmarkText = string.IsNullOrWhiteSpace(state.Indicators.BenchmarkDisplaySymbol)
            ? "No benchmark linked"
            : $"vs {state.Indicators.BenchmarkDisplaySymbol} {FormatTrendPercent(state.Indicators.InstantTrend)}";
        // Flashes come after the field texts so a Foreground flash wins over the delta color set
        // above.
        ApplyQuoteHighlights(previousQuote, state.Quote, previousQuoteReceived);
        ApplyExtremeSignals(previousIndicators, state.Indicators, previousQuoteReceived);
        // Updated only after the comparisons. A null quote clears it, so the first quote after a
        // gap and the very first quote never flash or pulse.
        _hasAppliedQuote = state.Quote is not null;
        // Runs last because it depends on the halt state and pre-open status refreshed earlier in
        // this method.
        RefreshCardHeaderColors(state);
    }

    /// <summary>
    /// A rise in the new-high or new-low revision counter starts a pulse for that side; both sides
    /// can start in the same call. Nothing happens until a quote has been applied before, so the
    /// first state never pulses.
    /// </summary>
    private void ApplyExtremeSignals(
        InstrumentRuntimeIndicators previous,
        InstrumentRuntimeIndicators current,
        bool shouldCompare)
    {
        if (!shouldCompare)
        {
            return;
        }

        if (current.NewHighRevision > previous.NewHighRevision)
        {
            StartExtremeSignal(isHigh: true);
        }

        if (current.NewLowRevision > previous.NewLowRevision)
        {
            StartExtremeSignal(isHigh: false);
        }
    }

    /// <summary>
    /// The generation is bumped atomically before the visible flag is set, so posts from any pulse
    /// already running for this side find a newer generation and are dropped.
    /// </summary>
    private void StartExtremeSignal(bool isHigh)
    {
        var generation = isHigh
            ? Interlocked.Increment(ref _highExtremeSignalGeneration)
            : Interlocked.Increment(ref _lowExtremeSignalGeneration);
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
        _ = RunExtremeSignalAsync(isHigh, generation);
    }

    /// <summary>
    /// After each delay the loop resumes off the UI thread and computes the opacity there, then
    /// posts only the assignment. In Band header mode the steps alternate 0, 1, 0, 1 and the final
    /// step is always 0, giving a blink. In other modes the opacity stays 1 until the final step
    /// drops it to 0. The header mode is read on every step, so changing it mid-pulse changes the
    /// pattern.
    /// </summary>
    private async Task RunExtremeSignalAsync(bool isHigh, long generation)
    {
        for (var step = 1; step <= ExtremeSignalPulseSteps; step++)
        {
            await Task.Delay(ExtremeSignalPulseInterval).ConfigureAwait(false);
            var isFinalStep = step == ExtremeSignalPulseSteps;
            var opacity = _cardHeaderColor == CardHeaderColorMode.Band && !isFinalStep
                ? step % 2 == 0 ? 1d : 0d
                : isFinalStep ? 0d : 1d;
            Dispatcher.UIThread.Post(() =>
            {
                var currentGeneration = isHigh
                    ? Volatile.Read(ref _highExtremeSignalGeneration)
                    : Volatile.Read(ref _lowExtremeSignalGeneration);
                // A newer pulse for the same side has started, so this stale step must not touch
                // its opacity or active flag.
                if (currentGeneration != generation)
                {
                    return;
                }
                if (isHigh)
                {
                    HighExtremeSignalOpacity = opacity;
                    // The signal stays active through every step but the last, so the indicator is
                    // hidden only when the pulse finishes.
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

    /// <summary>
    /// Quote events can arrive very frequently. Optional panel work is throttled so that
    /// not every quote triggers it.
    /// </summary>
    private bool ShouldRefreshOptionalPanels(InstrumentRuntimeState state)
    {
        // Refreshing is skipped only when every condition holds. A refresh must already have
        // happened, and each visible panel must have a render cache, with the chart cache in the
        // current render mode. No panel may be empty while the state has data for it, and less
        // than the minimum interval may have passed. Any single failure forces a refresh, so a
        // render-mode switch or newly arrived bars bypass the interval.
        if (_lastOptionalPanelRefreshUtcTicks > 0 &&
            _lastTapeRowsSignature is not null &&
            (!TrendPanelVisible || _lastTrendRenderSignature is not null) &&
            (!ChartPanelVisible || _lastPriceChartRenderSignature?.Mode == ChartRenderMode) &&
            (_populatedTapeRowCount != 0 || (state.Tape.Count <= 0 && state.Bars.Count <= 0)) &&
            (!TrendPanelVisible || TrendPoints.Count > 0 || state.Indicators.RelativeStrengthPoints.Count <= 0) &&
            (!ChartPanelVisible || ChartBuckets.Count > 0 || state.Bars.Count <= 0) &&
            DateTimeOffset.UtcNow - new DateTimeOffset(_lastOptionalPanelRefreshUtcTicks, TimeSpan.Zero) < OptionalPanelRefreshMinimumInterval)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Each field is compared and flashed on its own, so one call can flash several fields, and all
    /// of them share one scheduled reset.
    /// </summary>
    private void ApplyQuoteHighlights(QuoteTick? previousQuote, QuoteTick? currentQuote, bool shouldCompareQuote)
    {
        if (!shouldCompareQuote || previousQuote is null || currentQuote is null)
        {
            return;
        }

        if (_lastPriceHighlightEnabled && HasPriceMoved(previousQuote.Last, currentQuote.Last, out var lastDirection))
        {
            FlashLastAndDelta(lastDirection);
        }

        if (_bidAskPriceHighlightEnabled && HasPriceMoved(previousQuote.Bid, currentQuote.Bid, out var bidDirection))
        {
            FlashBid(bidDirection);
        }

        if (_bidAskPriceHighlightEnabled && HasPriceMoved(previousQuote.Ask, currentQuote.Ask, out var askDirection))
        {
            FlashAsk(askDirection);
        }

        if (_bidAskSizeHighlightEnabled && HasQuantityMoved(previousQuote, currentQuote, true, out var bidSizeDirection))
            FlashSize(true, bidSizeDirection);

        if (_bidAskSizeHighlightEnabled && HasQuantityMoved(previousQuote, currentQuote, false, out var askSizeDirection))
            FlashSize(false, askSizeDirection);
    }

    private static bool HasPriceMoved(decimal previous, decimal current, out int direction)
    {
        direction = 0;
        // Non-positive prices count as absent, so a move from 0 to a real price never flashes. For
        // example, 10.00 to 10.05 gives direction +1.
        if (previous <= 0m || current <= 0m || previous == current)
        {
            return false;
        }

        direction = current > previous ? 1 : -1;
        return true;
    }


    private static bool HasQuantityMoved(
        QuoteTick previous,
        QuoteTick current,
        bool bid,
        out int direction)
    {
        direction = 0;
        // When component data is present and marks this side's size as missing, the size is
        // treated as unknown and no flash occurs; without components the plain sizes are compared.
        if (previous.Components is { } previousComponents &&
            (bid ? previousComponents.BidSize : previousComponents.AskSize) is null)
        {
            return false;
        }
        if (current.Components is { } currentComponents &&
            (bid ? currentComponents.BidSize : currentComponents.AskSize) is null)
        {
            return false;
        }

        var previousValue = bid ? previous.BidSize : previous.AskSize;
        var currentValue = bid ? current.BidSize : current.AskSize;
        // Unlike prices, a size of zero is a valid value, so a move from 0 to 100 flashes with
        // direction +1; only negative values are rejected.
        if (previousValue < 0m || currentValue < 0m || previousValue == currentValue)
        {
            return false;
        }

        direction = currentValue > previousValue ? 1 : -1;
        return true;
    }

    /// <summary>
    /// Routes each paint target to the bid or ask size properties; ApplyHighlight decides which one
    /// of the four targets is actually set.
    /// </summary>
    private void FlashSize(bool bid, int direction)
    {
        ApplyHighlight(
            ResolveMoveBrush(direction),
            background =>
            {
                if (bid)
                {
                    BidSizeBackground = background;
                }
                else
                {
                    AskSizeBackground = background;
                }
            },
            valueBackground =>
            {
                if (bid)
                {
                    BidSizeValueBackground = valueBackground;
                }
                else
                {
                    AskSizeValueBackground = valueBackground;
                }
            },
            foreground =>
            {
                if (bid)
                {
                    BidSizeForeground = foreground;
                }
                else
                {
                    AskSizeForeground = foreground;
                }
            },
            border =>
            {
                if (bid)
                {
                    BidSizeBorderBrush = border;
                }
                else
                {
                    AskSizeBorderBrush = border;
                }
            });
        ScheduleQuoteHighlightReset();
    }

    /// <summary>
    /// Last and delta flash as a pair, so a Last move recolors the delta field as well.
    /// </summary>
    private void FlashLastAndDelta(int direction)
    {
        var brush = ResolveMoveBrush(direction);
        ApplyHighlight(
            brush,
            background =>
            {
                LastBackground = background;
                DeltaBackground = background;
            },
            valueBackground =>
            {
                LastValueBackground = valueBackground;
                DeltaValueBackground = valueBackground;
            },
            foreground =>
            {
                LastForeground = foreground;
                DeltaForeground = foreground;
            },
            border =>
            {
                LastBorderBrush = border;
                DeltaBorderBrush = border;
            });
        ScheduleQuoteHighlightReset();
    }

    private void FlashBid(int direction)
    {
        var brush = ResolveMoveBrush(direction);
        ApplyHighlight(
            brush,
            background => BidBackground = background,
            valueBackground => BidValueBackground = valueBackground,
            foreground => BidForeground = foreground,
            border => BidBorderBrush = border);
        ScheduleQuoteHighlightReset();
    }

    private void FlashAsk(int direction)
    {
        var brush = ResolveMoveBrush(direction);
        ApplyHighlight(
            brush,
            background => AskBackground = background,
            valueBackground => AskValueBackground = valueBackground,
            foreground => AskForeground = foreground,
            border => AskBorderBrush = border);
        ScheduleQuoteHighlightReset();
    }

    private string ResolveMoveBrush(int direction)
    {
        // Background and ValueBackground fill a whole area, so they use the muted brushes. Direction 0 is
        // treated as positive.
        bool isMuted = _highlightMode is QuoteHighlightMode.Background or QuoteHighlightMode.ValueBackground;

        if (direction >= 0)
            return isMuted ? _appearanceTheme.PositiveMutedBrush : _appearanceTheme.PositiveBrush;
        return isMuted ? _appearanceTheme.NegativeMutedBrush : _appearanceTheme.NegativeBrush;
    }

    /// <summary>
    /// Exactly one of the four setters runs, chosen by the current mode; the other properties keep
    /// their present values.
    /// </summary>
    private void ApplyHighlight(
        string brush,
        Action<string> setBackground,
        Action<string> setValueBackground,
        Action<string> setForeground,
        Action<string> setBorder)
    {
        switch (_highlightMode)
        {
            case QuoteHighlightMode.ValueBackground:
                setValueBackground(brush);
                break;
            case QuoteHighlightMode.Foreground:
                setForeground(brush);
                break;
            case QuoteHighlightMode.Line:
                setBorder(brush);
                break;
            // Every mode not listed here, Background included, paints the field background.
            default:
                setBackground(brush);
                break;
        }
    }

    /// <summary>
    /// Only one reset is pending at a time, and later flashes do not extend it. For example, with a
    /// 500 ms duration, a flash at 0 ms and another at 400 ms are both cleared near 500 ms, so the
    /// second shows for about 100 ms.
    /// </summary>
    private void ScheduleQuoteHighlightReset()
    {
        if (_quoteHighlightResetScheduled)
        {
            return;
        }

        _quoteHighlightResetScheduled = true;
        _ = ResetQuoteHighlightAfterDelayAsync();
    }

    /// <summary>
    /// The flag is cleared on the UI thread right after the fields are restored, so a flash
    /// arriving before that post runs is cleared by the same reset rather than scheduling a new
    /// one.
    /// </summary>
    private async Task ResetQuoteHighlightAfterDelayAsync()
    {
        try
        {
            await Task.Delay(_highlightDurationMs);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        Dispatcher.UIThread.Post(() =>
        {
            ResetQuoteHighlightFields();
            _quoteHighlightResetScheduled = false;
        });
    }

    /// <summary>
    /// Restores every highlightable field regardless of mode, using the current base colors. Those
    /// bases change with halt tinting, so this must run after they are set.
    /// </summary>
    private void ResetQuoteHighlightFields()
    {
        BidSizeBackground = FieldBackground;
        BidSizeBorderBrush = GroupBorderBrush;
        BidSizeForeground = ValueForeground;
        BidSizeValueBackground = "Transparent";
        AskSizeBackground = FieldBackground;
        AskSizeBorderBrush = GroupBorderBrush;
        AskSizeForeground = ValueForeground;
        AskSizeValueBackground = "Transparent";
        LastBackground = FieldBackground;
        DeltaBackground = FieldBackground;
        BidBackground = FieldBackground;
        AskBackground = FieldBackground;
        LastValueBackground = "Transparent";
        DeltaValueBackground = "Transparent";
        BidValueBackground = "Transparent";
        AskValueBackground = "Transparent";
        LastBorderBrush = GroupBorderBrush;
        DeltaBorderBrush = GroupBorderBrush;
        BidBorderBrush = GroupBorderBrush;
        AskBorderBrush = GroupBorderBrush;
        LastForeground = ValueForeground;
        // The delta foreground goes back to its direction color rather than the plain value color,
        // so a reset does not erase the up/down coloring.
        DeltaForeground = ResolveDeltaForeground(LatestState);
        BidForeground = ValueForeground;
        AskForeground = ValueForeground;
    }

    private string ResolveDeltaForeground(InstrumentRuntimeState state)
    {
        var quote = state.Quote;
        // With no quote, no positive previous close, or no current-session last, the delta text
        // stays neutral; an unchanged price is neutral too.
        if (quote is null || quote.PreviousClose is not > 0m || ResolveCurrentSessionLast(state) is not { } last)
        {
            return ValueForeground;
        }

        return last > quote.PreviousClose.Value
            ? _appearanceTheme.PositiveBrush
            : last < quote.PreviousClose.Value
            ? _appearanceTheme.NegativeBrush
            : ValueForeground;
    }

    /// <summary>
    /// Resets every card-header color interpretation from the current state.
    /// </summary>
    /// <param name="state">The state whose trading session, price, and halt state should be represented.</param>
    private void RefreshCardHeaderColors(InstrumentRuntimeState state)
    {
        var suspended = _appearanceHaltState is TradingHaltState.GeneralHalt or TradingHaltState.VolatilityHalt;
        // The direction is forced to 0 while halted, during pre-open, or when the previous close
        // or current last is missing. Otherwise CompareTo gives −1, 0 or 1.
        var priceDirection = !suspended &&
                             !IsPreOpen &&
                             state.Quote?.PreviousClose is { } previousClose &&
                             previousClose > 0m &&
                             ResolveCurrentSessionLast(state) is { } last
            ? last.CompareTo(previousClose)
            : 0;
        // A halt always paints the band with the warning brush. Otherwise only Band mode colors
        // the band by direction, and every other case uses the plain outer background.
        TopBandBackground = suspended
            ? _appearanceTheme.WarningBrush
            : _cardHeaderColor switch
            {
                CardHeaderColorMode.Band when priceDirection > 0 => _appearanceTheme.PositiveMutedBrush,
                CardHeaderColorMode.Band when priceDirection < 0 => _appearanceTheme.NegativeMutedBrush,
                _ => _appearanceTheme.OuterBackground
            };
        // Only Text mode with a price move produces an accent. A null accent falls back to the
        // normal value and caption colors below.
        var accent = suspended ? null : _cardHeaderColor switch
        {
            CardHeaderColorMode.Text when priceDirection > 0 => _appearanceTheme.PositiveBrush,
            CardHeaderColorMode.Text when priceDirection < 0 => _appearanceTheme.NegativeBrush,
            _ => null
        };
        CardHeaderPrimaryForeground = accent ?? ValueForeground;
        CardHeaderSecondaryForeground = accent ?? CaptionForeground;
    }

    private void RefreshHaltAppearance(InstrumentRuntimeState state, bool force = false)
    {
        var haltState = state.Quote?.HaltState ?? TradingHaltState.Unknown;
        // A quote with no halt information does not lift an existing halt on the same contract. A
        // contract change lets Unknown through and clears it.
        if (haltState == TradingHaltState.Unknown &&
            Instrument.StableKey == state.Instrument.StableKey &&
            Instrument.ConId == state.Instrument.ConId &&
            _appearanceHaltState is TradingHaltState.GeneralHalt or TradingHaltState.VolatilityHalt)
        {
            haltState = _appearanceHaltState;
        }
        // Without force, an unchanged halt state leaves all surface colors alone.
        if (!force && haltState == _appearanceHaltState)
        {
            return;
        }

        _appearanceHaltState = haltState;
        var suspended = haltState is TradingHaltState.GeneralHalt or TradingHaltState.VolatilityHalt;
        // Blends each channel linearly toward the warning color. For example, channel 0x20 toward
        // 0xC0 at 0.25 gives 32 + 160 × 0.25 = 72, which is 0x48. The result is written as #RRGGBB
        // with no alpha. When the instrument is not suspended the surface is returned unchanged.
        string Tint(string surface, double amount)
        {
            if (!suspended)
            {
                return surface;
            }
            static byte Mix(byte from, byte toward, double value)
                => (byte)Math.Round(from + (toward - from) * value);
            var color = Color.Parse(surface);
            var warning = Color.Parse(_appearanceTheme.WarningBrush);
            return $"#{Mix(color.R, warning.R, amount):X2}{Mix(color.G, warning.G, amount):X2}{Mix(color.B, warning.B, amount):X2}";
        }

        OuterBackground = Tint(_appearanceTheme.OuterBackground, 0.22);
        GroupBackground = Tint(_appearanceTheme.GroupBackground, 0.18);
        // Cards reuse the group tint and fields reuse the outer tint, so highlight resets restore
        // fields to the tinted outer color.
        CardBackground = GroupBackground;
        FieldBackground = OuterBackground;
        OuterBorderBrush = suspended ? _appearanceTheme.WarningBrush : _appearanceTheme.BorderSubtleBrush;
        GroupBorderBrush = Tint(_appearanceTheme.BorderSubtleBrush, 0.25);
        CaptionForeground = suspended ? _appearanceTheme.WarningBrush : _appearanceTheme.CaptionBrush;
        // Re-applies the base colors to every highlightable field so they take on the new tint at
        // once.
        ResetQuoteHighlightFields();
    }

    /// <summary>
    /// Zero, negative and null prices all display as "-".
    /// </summary>
    private string FormatPrice(decimal? value)
        => PriceDisplayFormat.Format(value is > 0m ? value : null, "-");

    /// <summary>
    /// The third section formats zero. A negative value that rounds to zero, such as −0.004, prints
    /// "0.00" rather than "-0.00".
    /// </summary>
    private static string FormatPercent(decimal value)
        => value.ToString("0.00;-0.00;0.00", DeskNumberFormat);

    /// <summary>
    /// Null shows an em dash. Otherwise the value carries an explicit sign, for example 1.234
    /// becomes "+1.23%".
    /// </summary>
    private static string FormatTrendPercent(decimal? value)
        => value is null ? "—" : $"{FormatSignedPercent(value)}%";

    private static string FormatSignedPercent(decimal? value)
        => value?.ToString("+0.00;-0.00;0.00", DeskNumberFormat) ?? "—";

    /// <summary>
    /// Rounds to a whole number and applies the group separators of DeskNumberFormat.
    /// </summary>
    internal static string FormatWholeNumber(decimal value)
        => value.ToString("#,##0", DeskNumberFormat);

    private static string FormatWholeNumber(long value)
        => value.ToString("#,##0", DeskNumberFormat);

    /// <summary>
    /// The name is followed by the contract code in brackets, falling back to the display symbol
    /// when no name is built. For example, a FUT named "ABC" with local symbol "ABCZ" yields "ABC
    /// Futures [ABCZ]".
    /// </summary>
    private static string BuildPanelTitle(ResolvedInstrument instrument)
    {
        var contractCode = ResolveContractCode(instrument);
        var name = QualifyPanelName(BuildPanelName(instrument), instrument);

        if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(contractCode))
        {
            return $"{name} [{contractCode}]";
        }

        return !string.IsNullOrWhiteSpace(name) ? name : instrument.DisplaySymbol;
    }

    private static string QualifyPanelName(string name, ResolvedInstrument instrument)
    {
        // Adds the suffix only for the FUT security type, compared case-insensitively, and only
        // when the name does not already contain "future".
        return instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase) &&
               !string.IsNullOrWhiteSpace(name) &&
               !name.Contains("future", StringComparison.OrdinalIgnoreCase)
            ? $"{name} Futures"
            : name;
    }

    /// <summary>
    /// Every state other than the two halt kinds yields an empty badge, which hides it.
    /// </summary>
    private static string FormatHaltBadge(TradingHaltState haltState)
        => haltState switch
        {
            TradingHaltState.GeneralHalt => "HALT",
            TradingHaltState.VolatilityHalt => "VOL HALT",
            _ => string.Empty
        };

    /// <summary>
    /// Prefers the local symbol, then the display symbol, and finally the raw symbol, even when
    /// that is blank.
    /// </summary>
    private static string ResolveContractCode(ResolvedInstrument instrument)
    {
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
}
