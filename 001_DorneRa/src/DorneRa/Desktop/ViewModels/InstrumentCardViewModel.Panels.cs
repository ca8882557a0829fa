/*
 * Turns an InstrumentRuntimeState into the text, placement and chart data shown on an instrument
 * card: a short panel name, the horizontal layout of the depth, tape, trend and chart panels,
 * five-second bar and trade tape rows, session range values, the trend summary and segments, and
 * price chart buckets with a hover readout. Several update methods build a signature from their
 * inputs and compare it with the one stored from the previous call. When the two are equal they
 * return early, so a repeated push of unchanged state rebuilds nothing. The chart hover reads the
 * _priceChartBuckets that UpdatePriceChartPanel stored, and projects them again on each pointer
 * move.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public partial class InstrumentCardViewModel : ObservableObject
{
    /// <summary>
    /// YM futures get a fixed name. Otherwise the long name is normalized, "&amp;" tokens are
    /// dropped, legal suffixes are stripped from the end and generic prefixes from the front, and
    /// one or two words are kept. Example: "the coca-cola company inc" normalizes to "THE Coca-cola
    /// Company INC". INC and then THE are removed, and "Company" is not a kept second word, so the
    /// result is "Coca-cola". If nothing is left, the normalized display symbol is used instead.
    /// </summary>
    private static string BuildPanelName(ResolvedInstrument instrument)
    {
        if(instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
        && (instrument.TradingClass.Equals("YM", StringComparison.OrdinalIgnoreCase)
            || instrument.Symbol.Equals("YM", StringComparison.OrdinalIgnoreCase)))
            return "Dow Jones";

        // Normalization runs before the suffix and prefix checks, so lowercase input such as "the"
        // is already "THE" when those checks compare it.
        var descriptive = NormalizeWords(instrument.LongName);
        if (string.IsNullOrWhiteSpace(descriptive))
            return NormalizeWords(instrument.DisplaySymbol);

        var tokens = descriptive.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(token => token != "&")
            .ToList();
        // Suffixes are removed in a loop, so "Foo SA NV" loses both trailing tokens. Suffixes are
        // stripped before prefixes.
        while(tokens.Count > 0 && IsLegalSuffix(tokens[^1]))
            tokens.RemoveAt(tokens.Count - 1);
        while(tokens.Count > 0 && IsGenericPrefix(tokens[0]))
            tokens.RemoveAt(0);
        if (tokens.Count == 0)
            return NormalizeWords(instrument.DisplaySymbol);
        // A first word of three or fewer characters is kept together with the next word, so "ABC
        // Group Holdings" becomes "ABC Group".
        return tokens.Count >= 2 && ShouldKeepSecondWord(tokens[0], tokens[1])
            ? $"{tokens[0]} {tokens[1]}"
            : tokens[0];
    }

    /// <summary>
    /// Tokens are split only on spaces, so punctuation stays attached. That is why "NV." is listed
    /// as its own case.
    /// </summary>
    private static bool IsLegalSuffix(string token) => token.ToUpperInvariant()
        is "SA" or "SE" or "NV" or "AG" or "NV." or "PLC" or "INC" or "LTD" or "SAS" or "SPA" or "CORP";

    private static bool IsGenericPrefix(string token) => token.ToUpperInvariant() is "MAISON" or "SOCIETE" or "THE";

    /// <summary>
    /// The second word is compared exactly, with case. The match works because NormalizeWord has
    /// already capitalized words longer than three characters, for example "group" to "Group".
    /// </summary>
    private static bool ShouldKeepSecondWord(string first, string second)
        => first.Length <= 3 || second is "Cloud" or "Group" or "Technologies";

    private static string NormalizeWords(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;
        return string.Join(' ', value.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(part => NormalizeWord(part)));
    }

    private static string NormalizeWord(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;
        var trimmed = value.Trim();
        // Words of up to three letters are treated as acronyms and upper-cased, so "sa" becomes
        // "SA". Longer words, or words containing non-letters, get only their first character
        // capitalized, so "ACME" becomes "Acme" and "n.v." becomes "N.v.".
        return trimmed.Length <= 3 && trimmed.All(char.IsLetter)
            ? trimmed.ToUpperInvariant()
            : char.ToUpperInvariant(trimmed[0]) + trimmed[1..].ToLowerInvariant();
    }

    /// <summary>
    /// Null, zero and negative quantities all display as "-".
    /// </summary>
    private static string FormatQuantity(decimal? value) =>
        value is > 0m ? FormatWholeNumber(value.Value) : "-";

    /// <summary>
    /// One dot is created per slot offset of the current rail geometry. ApplyFeedLayout later moves
    /// these dots in place instead of recreating them.
    /// </summary>
    private ObservableCollection<RangeDotViewModel> CreateRangeDots() =>
        new(_rangeRailGeometry.SlotOffsets.Select(offset =>
            new RangeDotViewModel(offset, _appearanceTheme.DotBaseBrush)));

    /// <summary>
    /// Panels are laid out left to right from TrendPanelCompactLeft in the order depth (300 wide),
    /// tape (180), trend (OptionalPanelStride), then chart. A disabled panel contributes no width.
    /// Example: with depth and tape on and trend off, the tape starts at base+300 and the trend and
    /// chart both start at base+480.
    /// </summary>
    private void ApplyFeedLayout(bool tapeEnabled, bool trendEnabled, bool chartEnabled, bool depthEnabled)
    {
        TapeVisible = tapeEnabled;
        TapeLegendVisible = tapeEnabled && LegendVisible;
        TrendPanelVisible = trendEnabled;
        TrendLegendVisible = trendEnabled && LegendVisible;
        // The depth panel always sits at the base offset, whether or not depth is enabled.
        DepthPanelLeft = TrendPanelCompactLeft;
        TapePanelLeft = TrendPanelCompactLeft
            + (depthEnabled ? 300d : 0d);
        TrendPanelLeft = TapePanelLeft
            + (tapeEnabled ? 180d : 0d);
        ChartPanelVisible = chartEnabled;
        ChartLegendVisible = chartEnabled && LegendVisible;
        ChartPanelLeft = TrendPanelCompactLeft
            + (tapeEnabled ? 180d : 0d)
            + (depthEnabled ? 300d : 0d)
            + (trendEnabled ? OptionalPanelStride : 0d);
        CardWidth = WorkspacePanelLayout.ResolvePanelWidth(tapeEnabled, trendEnabled, chartEnabled, depthEnabled);
        // The tape may extend up to 10 units short of the next visible panel. With no panel to its
        // right it may extend to 6 units short of the card edge.
        var visibleContentRight = trendEnabled
            ? TrendPanelLeft - 10d
            : chartEnabled ? ChartPanelLeft - 10d
            : CardWidth - 6d;
        // The tape width is capped at 164 and floored at 0. Example: with base 0 and only tape and
        // chart on, the chart is at 180 and the right edge is 170, so the width is min(164,
        // 170-0-12) = 158.
        TapePanelWidth = tapeEnabled
            ? Math.Max(0d, Math.Min(164d,
                visibleContentRight - TapePanelLeft - 12d))
            : 0d;
        var rangeFooterWidth = 320d;
        // The rail is rebuilt only when the stored footer width or high-label position differs
        // from the target by more than 0.001. Otherwise nothing below runs.
        if (Math.Abs(rangeFooterWidth - RangeFooterWidth) <= 0.001
            && Math.Abs(_rangeRailGeometry.HighLabelLeft - RangeHighLabelLeft) <= 0.001)
            return;
        _rangeRailGeometry = WorkspaceRangeRail.Create(rangeFooterWidth);
        RangeFooterWidth = _rangeRailGeometry.TotalWidth;
        RangeHighLabelLeft = _rangeRailGeometry.HighLabelLeft;
        // Offsets are copied only up to the shorter of the dot list and the slot list. Any extra
        // dots keep their old offsets.
        for (var i = 0; i < RangeDots.Count && i < _rangeRailGeometry.SlotOffsets.Count; i++)
            RangeDots[i].Offset = _rangeRailGeometry.SlotOffsets[i];
    }

    /// <summary>
    /// With no bars, the feed status is shown instead of rows, and an error status gets a detailed
    /// message. Otherwise a header is followed by the first seven stored bars. A close of zero or
    /// less is passed to the formatter as null, and the columns are right-aligned to widths 8, 6
    /// and 3.
    /// </summary>
    private static string FormatFiveSecondBars(InstrumentRuntimeState state, DeskPriceFormat precision)
    {
        if (state.Bars.Count == 0)
            return state.BarsStatus.State switch
            {
                InstrumentFeedStateKind.Pending => "Awaiting 5 sec bars",
                InstrumentFeedStateKind.Delayed => "5 sec delayed",
                InstrumentFeedStateKind.Unsupported => "5 sec unavailable",
                InstrumentFeedStateKind.Error => FormatFeedError(state.BarsStatus, "5 sec"),
                _ => "5 sec inactive"
            };

        var rows = state.Bars.Take(7).Select(bar =>
            $"{bar.TimestampUtc.ToLocalTime():HH:mm:ss}  {precision.Format(bar.Close > 0m ? bar.Close : null),8}  {FormatCompactVolume(bar.Volume),6}  {bar.TradeCount,3}");
        return "Time         Last      Vol    N" + Environment.NewLine
            + string.Join(Environment.NewLine, rows);
    }

    /// <summary>
    /// Examples: 1,234,000 becomes "1.2M", 15,400 becomes "15.4K", and 999 stays a whole number.
    /// Separators follow DeskNumberFormat.
    /// </summary>
    private static string FormatCompactVolume(long volume)
    {
        if (volume >= 1_000_000L)
            return (volume / 1_000_000d).ToString("0.#", DeskNumberFormat) + "M";
        return volume >= 1_000L
            ? (volume / 1000d).ToString("0.#", DeskNumberFormat) + "K"
            : FormatWholeNumber(volume);
    }

    private static string FormatDayVolume(ReconstructedVolumeSnapshot volume)
    {
        // If there is no volume or no expected bars, the result is "-". A "~" prefix marks a
        // reconstruction that is not complete.
        if (volume.TotalVolume <= 0L || volume.ExpectedBars <= 0)
            return "-";
        var value = FormatWholeNumber(volume.TotalVolume);
        return volume.IsComplete ? value : $"~{value}";
    }

    private string FormatRangeValue(InstrumentRuntimeState state, bool useHigh) =>
        ResolveRangeValue(state, useHigh) is { } value ? FormatPrice(value) : "-";

    /// <summary>
    /// The reference time is the quote timestamp, or the latest bar time when there is no quote.
    /// The exchange session high or low wins when it is positive and was observed inside that
    /// market date's session window, no later than the reference time. Otherwise the value comes
    /// from bars inside the window, skipping values of zero or less. The result is null when there
    /// is neither a quote nor a bar, or when no bar qualifies.
    /// </summary>
    private static decimal? ResolveRangeValue(InstrumentRuntimeState state, bool useHigh)
    {
        var quote = state.Quote;
        var observedAtUtc = quote?.TimestampUtc
            ?? state.Bars.Select(bar => (DateTimeOffset?)bar.TimestampUtc).Max();
        if (observedAtUtc is null)
            return null;
        var marketDate = MarketAnalysisService.MarketDate(state.Instrument, observedAtUtc.Value);
        var (sessionStartUtc, sessionEndUtc) = MarketSessionResolver.GetLocalDateUtcWindow(
            state.Instrument.TimeZoneId,
            marketDate);

        var exchangeValue = useHigh ? quote?.SessionHigh : quote?.SessionLow;
        var exchangeObservedAtUtc = quote is null
            ? null
            : useHigh ? QuoteFreshness.SessionHighAt(quote)
                : QuoteFreshness.SessionLowAt(quote);
        if (exchangeValue is > 0m && exchangeObservedAtUtc is { } observedAt)
        {
            var delivered = observedAt;
            // This check rejects an exchange value stamped in a different session, such as an
            // earlier day, or stamped after the reference time.
            if (delivered <= observedAtUtc && delivered >= sessionStartUtc && delivered < sessionEndUtc)
                return exchangeValue;
        }

        var sessionBars = state.Bars.Where(bar =>
            bar.TimestampUtc >= sessionStartUtc && bar.TimestampUtc < sessionEndUtc);
        // Max and Min over an empty nullable sequence return null, so a session with no usable
        // bars yields null rather than throwing.
        return useHigh
            ? sessionBars.Where(bar => bar.High > 0m).Select(bar => (decimal?)bar.High).Max()
            : sessionBars.Where(bar => bar.Low > 0m).Select(bar => (decimal?)bar.Low).Min();
    }

    /// <summary>
    /// A positive Last is used only when its own delivery time is known, is no later than the quote
    /// timestamp, and falls inside the session of the quote's market date. Otherwise the result is
    /// null.
    /// </summary>
    private static decimal? ResolveCurrentSessionLast(InstrumentRuntimeState state)
    {
        var quote = state.Quote;
        if (quote is not { Last: > 0m }
            || QuoteFreshness.LastAt(quote) is not { } deliveredAt
            || deliveredAt > quote.TimestampUtc)
        {
            return null;
        }
        var marketDate = MarketAnalysisService.MarketDate(state.Instrument, quote.TimestampUtc);
        var (sessionStartUtc, sessionEndUtc) = MarketSessionResolver.GetLocalDateUtcWindow(
            state.Instrument.TimeZoneId,
            marketDate);
        return deliveredAt >= sessionStartUtc && deliveredAt < sessionEndUtc
            ? quote.Last
            : null;
    }

    /// <summary>
    /// Shows up to the first seven trades, with no header row. With no trades it returns an empty
    /// string.
    /// </summary>
    private static string FormatTape(InstrumentRuntimeState state, DeskPriceFormat precision)
    {
        if (state.Tape.Count == 0)
            return string.Empty;
        var rows = state.Tape.Take(7).Select(trade =>
            $"{trade.TimestampUtc.ToLocalTime():HH:mm:ss}  {precision.Format(trade.Price > 0m ? trade.Price : null),7}  {FormatWholeNumber(trade.Size),6}");
        return string.Join(Environment.NewLine, rows);
    }

    /// <summary>
    /// Both text forms are rebuilt on every change, whatever the display mode. Only the row view
    /// models follow the selected mode.
    /// </summary>
    private void UpdateTapeRows(InstrumentRuntimeState state)
    {
        var signature = new TapeRowsSignature(
            state.Bars, state.Tape,
            state.Preferences.Tape.DisplayMode, PriceDisplayFormat);
        if (_lastTapeRowsSignature == signature)
            return;
        _lastTapeRowsSignature = signature;
        FiveSecondBarsText = FormatFiveSecondBars(state, signature.Precision);
        TapeText = FormatTape(state, signature.Precision);
        _populatedTapeRowCount = state.Preferences.Tape.DisplayMode == QuoteTapeDisplayMode.FiveSecondBars
            ? UpdateFiveSecondBarRows(state, signature.Precision)
            : UpdateTradeRows(state, signature.Precision);
        // Rows past the newly populated count are blanked, so that a longer earlier list leaves no
        // stale rows behind.
        for (var i = _populatedTapeRowCount; i < TapeRows.Count; i++)
            TapeRows[i].Update(string.Empty, string.Empty, string.Empty);
    }

    /// <summary>
    /// The summary is refreshed on every call from UpdateTrendPanel, even while the trend panel is
    /// hidden.
    /// </summary>
    private void UpdateTrendSummary(InstrumentRuntimeState state)
    {
        var indicators = state.Indicators;
        TrendCurrentValueText = FormatSignedTrendValue(indicators.MainTrend);
        TrendBenchmarkLabel = string.IsNullOrWhiteSpace(indicators.BenchmarkDisplaySymbol)
            ? "No benchmark" : $"vs {indicators.BenchmarkDisplaySymbol}";
        TrendAnchorLabel = string.IsNullOrWhiteSpace(indicators.RelativeStrengthAnchorId)
            ? "Fallback" : indicators.RelativeStrengthAnchorId;
        TrendDirectionText = ResolveTrendDirectionText(indicators.MainTrend);
        TrendDirectionBrush = ResolveTrendBrush(indicators.MainTrend);
    }

    private void UpdateTrendPanel(InstrumentRuntimeState state)
    {
        UpdateTrendSummary(state);
        var indicators = state.Indicators;
        // When the panel is hidden, this returns before any signature is compared or stored.
        if (!TrendPanelVisible)
        {
            ClearTrendPanelDataIfNeeded();
            return;
        }
        var currentPoints = indicators.RelativeStrengthPoints;
        var signature = TrendRenderSignature.Create(indicators);
        if (_lastTrendRenderSignature == signature)
            return;
        // The signature is stored before the empty check. An empty series therefore clears the
        // panel once, and identical empty states that follow return early.
        _lastTrendRenderSignature = signature;
        if (currentPoints.Count == 0)
        {
            ClearTrendPanelData(false);
            return;
        }
        TrendPoints = currentPoints;
    }

    /// <summary>
    /// Each consecutive pair of points becomes one segment, colored by the average of its two
    /// endpoint deltas. Example: deltas 0.4 and -0.2 pass 0.1 to ResolveTrendBrush. Fewer than two
    /// points, or mismatched counts, give no segments.
    /// </summary>
    private IReadOnlyList<TrendLineSegmentViewModel> BuildTrendPolylineSegments(
        IReadOnlyList<Avalonia.Point> points,
        IReadOnlyList<decimal> deltas)
    {
        if (points.Count < 2 || points.Count != deltas.Count)
            return [];
        var result = new List<TrendLineSegmentViewModel>(points.Count - 1);
        for (var i = 1; i < points.Count; i++)
        {
            var deltaPct = (deltas[i - 1] + deltas[i]) / 2m;
            result.Add(new TrendLineSegmentViewModel(
                new AvaloniaList<Avalonia.Point>([points[i - 1], points[i]]),
                ResolveTrendBrush(deltaPct)));
        }
        return result;
    }

    private void UpdatePriceChartPanel(InstrumentRuntimeState state)
    {
        if (!ChartPanelVisible)
        {
            ClearPriceChartPanelDataIfNeeded();
            return;
        }
        var quotePreferences = state.Preferences.Chart;
        var sourceBars = state.Bars;
        var priceLine = quotePreferences.RenderMode == QuoteChartRenderMode.PriceLine;
        var auto = !priceLine && quotePreferences.NativeAutoInterval;
        // Price-line mode always uses 5-second buckets. Auto mode picks an interval from the bars,
        // the plot width and the previous auto choice. Otherwise the configured bar interval is
        // used.
        var interval = priceLine
            ? TimeSpan.FromSeconds(5)
            : auto
            ? NativeCandleAggregator.SelectAutoInterval(
                sourceBars, _nativeChartPlotWidth, _nativeAutoInterval,
                null)
            : ResolveChartBarInterval(quotePreferences.BarInterval);
        if (auto)
            _nativeAutoInterval = interval;
        NativeChartInterval = interval;
        NativeChartIntervalText = (auto ? "Auto · " : string.Empty)
            + FormatNativeChartInterval(interval);
        _priceChartShowVolume = state.Preferences.Chart.ShowVolume;
        ChartBarInterval = quotePreferences.BarInterval;
        ChartVolumeVisible = _priceChartShowVolume;
        // The signature is built after the interval and volume properties are assigned, so those
        // properties refresh even when the bucket rebuild is skipped.
        var signature = PriceChartRenderSignature.Create(
            sourceBars, interval, _priceChartShowVolume,
            quotePreferences.RenderMode);
        if (_lastPriceChartRenderSignature == signature)
            return;
        _lastPriceChartRenderSignature = signature;
        ChartBars = sourceBars;
        if (PriceChannelVisible)
            PriceTrendChannels = Controls.MiniPriceTrendChannel.FromBars(sourceBars, interval);
        // One finite partition feeds the primitive, OHLC string, and tooltips.
        var projectedBars = NativeCandleAggregator.Aggregate(sourceBars, interval);
        var label = FormatNativeChartInterval(interval);
        var latest = NativeCandleAggregator.LatestValidSourceTimestamp(sourceBars)
            ?? DateTimeOffset.MinValue;
        // In price-line mode a bucket is never marked empty. Otherwise a bucket with no volume and
        // no trades is empty. The forming flag is judged against the latest valid source
        // timestamp, or against MinValue when there is none.
        var buckets = projectedBars.Select(bar => new MiniPriceChartBucket(
            bar.TimestampUtc, bar.Open, bar.High, bar.Low, bar.Close, bar.Volume, label)
        {
            IsEmpty = !priceLine && bar.Volume == 0L && bar.TradeCount == 0,
            IsProvisional = NativeCandleAggregator.IsProvisional(bar.TimestampUtc, interval, latest),
            ExtendedHoursBands = [],
        }).ToArray();
        if (buckets.Length == 0)
        {
            ClearPriceChartPanelData(false);
            // A pending bar feed shows a waiting message, while any other state names the
            // interval, for example "No 5s bars".
            ChartEmptyText = state.BarsStatus.State == InstrumentFeedStateKind.Pending
                ? "Awaiting 5 sec bars" : $"No {label} bars";
            return;
        }
        _priceChartBuckets = buckets;
        ChartBuckets = buckets;
        // Projection can drop buckets, so the high, low, last and time range are computed from the
        // projected list. The hover is cleared because bucket positions may have changed.
        var chartBuckets = ProjectPriceBucketsForChart(_priceChartBuckets);
        if (chartBuckets.Count == 0)
        {
            ChartEmptyText = "No chart bars";
            ClearPriceChartHover();
            return;
        }
        ChartHighText = FormatPrice(chartBuckets.Max(bucket => bucket.High));
        ChartLowText = FormatPrice(chartBuckets.Min(bucket => bucket.Low));
        ChartLastText = FormatPrice(chartBuckets[^1].Close);
        ChartTimeRangeText =
            $"{chartBuckets[0].TimestampUtc.ToLocalTime():HH:mm}-{chartBuckets[^1].TimestampUtc.ToLocalTime():HH:mm}";
        ChartEmptyText = string.Empty;
        ClearPriceChartHover();
    }

    /// <summary>
    /// The projection and the layout are recomputed on each call. A pointer outside the plot's
    /// horizontal bounds clears the hover.
    /// </summary>
    public void UpdatePriceChartHover(double localX)
    {
        if (_priceChartBuckets.Count == 0)
        {
            ClearPriceChartHover();
            return;
        }
        var chartBuckets = ProjectPriceBucketsForChart(_priceChartBuckets);
        if (chartBuckets.Count == 0)
        {
            ClearPriceChartHover();
            return;
        }
        var layout = Controls.MiniPriceChartLayout.Create(
            new Avalonia.Size(PriceChartWidth, PriceChartHeight),
            ChartVolumeVisible);
        if (localX < layout.Plot.Left || localX > layout.Plot.Right)
        {
            ClearPriceChartHover();
            return;
        }
        var docX = layout.FractionAt(localX);
        // Floor rather than round: each column owns its whole interval, so near
        // the right bar edge the pointer must show THIS bucket's price and time,
        // not the next one's.
        var index = Math.Clamp(
            (int)Math.Floor(docX * chartBuckets.Count),
            0,
            chartBuckets.Count - 1);
        var bucket = chartBuckets[index];
        // The center is rounded to two decimals with banker's rounding.
        var center = StableNumerics.Round(layout.CandleCenter(index, chartBuckets.Count), 2, MidpointRounding.ToEven);
        UpdatePriceChartHover(bucket, center, PriceChartWidth);
    }

    internal void UpdatePriceChartHover(
        MiniPriceChartBucket bucket, double center, double chartWidth)
    {
        // Empty buckets show no hover.
        if (bucket.IsEmpty)
        {
            ClearPriceChartHover();
            return;
        }
        ChartHoverLeft = center;
        // Keeps the label inside the chart. Example: center 10 with a label width of 60 gives -20,
        // which is clamped to 0. Math.Clamp throws when chartWidth is smaller than the label
        // width, because its maximum would then be below its minimum.
        ChartHoverLabelLeft = StableNumerics.Round(Math.Clamp(
            center - ChartHoverLabelWidth / 2,
            0,
            chartWidth - ChartHoverLabelWidth), 2, MidpointRounding.ToEven);
        ChartHoverText =
            $"{bucket.TimestampUtc.ToLocalTime():HH:mm}  {FormatPrice(bucket.Close)}  V {FormatCompactVolume(bucket.Volume)}"
            + (bucket.IsProvisional ? " · forming" : "");
        ChartHoverVisible = true;
    }

    /// <summary>
    /// Only visibility and text are reset. The hover positions keep their last values.
    /// </summary>
    public void ClearPriceChartHover()
    {
        ChartHoverVisible = false;
        ChartHoverText = string.Empty;
    }
}
