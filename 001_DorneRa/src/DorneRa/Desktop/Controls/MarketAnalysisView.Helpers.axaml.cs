/*
 * Supplies the partial MarketAnalysisView with small helpers: key-matching predicates for scan
 * rows, instruments and benchmark choices, localized caption builders for the selected instrument,
 * daily analysis, opening gap and week views, a builder that adds styled cells to WeekGrid, and a
 * dashboard draft snapshot. Most text helpers are static and only combine values from scan rows,
 * runtime state and analysis records through Loc. The instance helpers also read view fields such
 * as _now, _snapshot, _industry, _activity and _saveIntradayBenchmark. FocusSector sets the sector
 * filter fields before calling Refresh, and WriteBytesToFile writes a whole buffer to a created
 * file.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;

namespace DorneRa.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    /// <summary>
    /// Groups the border and the four text blocks that make up one dashboard card.
    /// </summary>
    private sealed record DashboardCard(
        Border Container, TextBlock Label, TextBlock Value, TextBlock Status, TextBlock Detail);
    private sealed record ProjectionWork(
        long Generation, MarketViewProjectionRequest Input, string Template);

    /// <summary>
    /// Runs RequireCurrentProjection first, then throws InvalidOperationException with a localized
    /// message while DashboardModelReady is false. Otherwise it returns a record copy of
    /// _dashboardLayout whose Indicators is a new list built by ToList. Adding or removing
    /// indicators in the draft therefore leaves the live layout's list unchanged, but the entries
    /// themselves are not cloned.
    /// </summary>
    private DashboardLayoutDocument CaptureDashboardDraft(out long revision)
    {
        RequireCurrentProjection();
        if (!DashboardModelReady)
            throw new InvalidOperationException(
                Loc.Text("Trade_CS_Wait_for_the_current_dashboard_configuration_t_3d7b60"));
        // Assigned only after both checks pass; on a throw the caller gets no revision.
        revision = _dashboardLoadedRevision;
        return _dashboardLayout with
        {
            Indicators = _dashboardLayout.Indicators.ToList(),
        };
    }

    private static string RowKey(MarketScanRow row) => row.InstrumentKey;

    /// <summary>
    /// Unlike BenchmarkChoiceOf, the label carries the stable key after the symbol. For example,
    /// symbol "ABC" with key "K1" gives the label "ABC · K1", which tells apart instruments that
    /// share a display symbol.
    /// </summary>
    private static BenchmarkChoice QualifiedBenchmarkChoice(InstrumentRuntimeState state) =>
        new(state.Instrument.StableKey,
            state.Instrument.DisplaySymbol + " · " + state.Instrument.StableKey);

    private static string ChoiceLabel(BenchmarkChoice choice) => choice.Label;

    /// <summary>
    /// Key first, then symbol, joined by a colon; key "K1" and symbol "ABC" give "K1:ABC".
    /// </summary>
    private static string InstrumentIdentity(InstrumentRuntimeState item) =>
        item.Instrument.StableKey + ":" + item.Instrument.DisplaySymbol;

    private static BenchmarkChoice BenchmarkChoiceOf(InstrumentRuntimeState item) =>
        new(item.Instrument.StableKey, item.Instrument.DisplaySymbol);

    private static bool IsVisibleIndicator(DashboardIndicatorDefinition item) => item.IsVisible;

    private static int MetricRow(MarketDashboardMetric value) => value.Definition.Row;

    private static int CellArea((int Area, int Row, int Column) item) => item.Area;

    private static bool IsCurrentSession(DailyAnalysisRow day) => day.IsCurrentSession;

    /// <summary>
    /// Plain ordinal equality, so the key's letter case must match exactly; a null key matches only
    /// a null InstrumentKey.
    /// </summary>
    private static bool HasInstrumentKey(MarketRowPresentation item, string? key) =>
        item.Row.InstrumentKey == key;

    /// <summary>
    /// Case-insensitive, unlike HasInstrumentKey and ChoiceHasKey; a null key never matches.
    /// </summary>
    private static bool HasStableKey(InstrumentRuntimeState state, string? key) =>
        state.Instrument.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase);

    private static bool ChoiceMatches(BenchmarkChoice choice, string? key) =>
        string.Equals(choice.Key, key, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Case-sensitive counterpart of ChoiceMatches.
    /// </summary>
    private static bool ChoiceHasKey(BenchmarkChoice item, string? key) => item.Key == key;

    /// <summary>
    /// Joins the readout's source text, a localized phrase for the quote's freshness, and the
    /// observation time of the last session flagged current, then adds a final period.
    /// </summary>
    private static string WeekSourceText(
        WeekViewReadout readout, MarketScanRow selected, InstrumentDailyAnalysis daily)
    {
        var source = readout.SourceText;
        var quote = Loc.Format("Trade_CS_Current_quote_0_observed_83ef22",
            selected.IsFresh ? Loc.Text("Trade_CS_fresh_67a4c8") : Loc.Text("Trade_CS_unavailable_1d5ee3"));
        // Falls back to the localized "unknown" text when no session is current or that session
        // has no observation time.
        var observed = daily.Sessions.LastOrDefault(day => day.IsCurrentSession)?
            .PriceObservedAtUtc?.ToString("yyyy-MM-dd HH:mm:ss 'UTC'") ??
            Loc.Text("Trade_CS_unknown_50d8b4");
        return source + quote + observed + ".";
    }

    /// <summary>
    /// Row 0 and column 0 are header cells and get a semibold font, and row 0 also gets the
    /// Surface3 background.
    /// </summary>
    private void AddWeekCell(int row, int column, string text, string? tooltip = null, decimal? signed = null)
    {
        var label = new TextBlock
        {
            [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => text, "Trade_"),
            FontSize = 13,
            TextTrimming = TextTrimming.CharacterEllipsis,
            FontWeight = row == 0 || column == 0 ? FontWeight.SemiBold : FontWeight.Normal,
        };
        // Positive values are drawn green and negative values red. A null or zero value fails both
        // lifted comparisons and uses the theme's primary text brush, or white if that resource is
        // missing.
        label.Foreground = signed > 0m
            ? Brush.Parse("#8DD9B0")
            : signed < 0m
                ? Brush.Parse("#EF9D9D")
                : this.FindResource("ThemeTextPrimaryBrush") as IBrush ?? Brushes.White;
        // Only the right and bottom edges get a border, so neighbouring cells share a single line
        // instead of drawing two.
        var cell = new Border
        {
            Child = label,
            Padding = new Thickness(8, 10),
            BorderThickness = new Thickness(0, 0, 1, 1),
            BorderBrush = this.FindResource("ThemeBorderSubtleBrush") as IBrush,
            Background = this.FindResource(row == 0 ? "ThemeSurface3Brush" : "ThemeSurface2Brush") as IBrush,
        };
        // Without an explicit tooltip, the cell's own text is used.
        ToolTip.SetTip(cell, tooltip ?? text);
        Grid.SetRow(cell, row);
        Grid.SetColumn(cell, column);
        WeekGrid.Children.Add(cell);
    }

    /// <summary>
    /// A null save callback selects the text for a recorded replay classification; any callback
    /// selects the saved-override text.
    /// </summary>
    private static string ClassificationSourceText(Func<string, MarketClassification, Task>? saveClassification) =>
        saveClassification == null
            ? Loc.Text("Trade_CS_Recorded_classification_at_the_replay_position_04e5d9")
            : Loc.Text("Trade_CS_Your_override_is_saved_with_this_instrument_sy_6cb155");

    /// <summary>
    /// The eligible count covers every row in _snapshot, not just the visible rows. The industry
    /// and activity suffix appears only when an industry filter is set.
    /// </summary>
    private string ObservatoryStatusText(MarketBreadth breadth, IReadOnlyList<MarketScanRow> visibleRows) =>
        Loc.Format("Trade_CS_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_fresh_observatio_dd4441",
            _now, breadth.Observed, breadth.Total, breadth.Gainers, breadth.Losers,
            breadth.Unchanged, breadth.Unavailable, visibleRows.Count,
            _snapshot.Rows.Count(row => row.IsEligible)) +
        (_industry.Length > 0 ? " · " + _industry + " / " + _activity : "");

    /// <summary>
    /// The benchmark name comes from the current instrument's display symbol, else the raw key,
    /// else a localized "no effective relation" text when the key is null or empty.
    /// </summary>
    private string IntradayBenchmarkText(
        MarketScanRow row, string? currentKey, InstrumentRuntimeState? current) =>
        Loc.Format("Trade_CS_0_Intraday_benchmark_1_de3ae6", row.Symbol,
            current?.Instrument.DisplaySymbol ??
            (string.IsNullOrEmpty(currentKey) ? Loc.Text("Trade_CS_no_effective_relation_1ed2f7") : currentKey)) +
        (_saveIntradayBenchmark == null
            ? Loc.Text("Trade_CS_Recorded_relationship_at_this_replay_position_c45dc2")
            : Loc.Text("Trade_CS_Applies_to_intraday_relative_strength_daily_co_ff19db"));

    private static bool IsOtherInstrument(InstrumentRuntimeState state, MarketScanRow row) =>
        !state.Instrument.StableKey.Equals(row.InstrumentKey, StringComparison.OrdinalIgnoreCase);

    private static string SelectedInstrumentHeader(MarketScanRow row)
    {
        // The quote time segment is dropped when the row has no quote. An ineligible row lists its
        // exclusions joined by " · ", which yields nothing if the list is empty.
        var header = $"{row.Symbol} · {row.State.Instrument.LongName} · {row.State.Instrument.Currency} · ";
        var quote = row.State.Quote;
        return header +
            (quote != null ? Loc.Format("Trade_CS_Quote_0_HH_mm_ss_UTC_739d36", quote.TimestampUtc) : "") +
            (row.IsEligible
                ? Loc.Text("Trade_CS_Passes_the_configured_screening_filters_c54b3e")
                : string.Join(" · ", row.Exclusions));
    }

    private static string DailyAnalysisCaption(MarketScanRow row, InstrumentDailyAnalysis daily) =>
        Loc.Format("Trade_CS_0_1_2_market_date_3_yyyy_MM_dd_4_b4db6d",
            row.Symbol, row.InstrumentKey, row.State.Instrument.Currency, daily.MarketDate,
            row.IsFresh
                ? Loc.Text("Trade_CS_fresh_quote_e7fec8")
                : Loc.Text("Trade_CS_quote_unavailable_cached_values_fe7c3f"));

    /// <summary>
    /// A missing previous session date shows "—", and a missing benchmark shows a localized
    /// fallback.
    /// </summary>
    private static string OpeningGapCaption(
        MarketScanRow row, InstrumentDailyAnalysis daily, InstrumentRuntimeState? benchmark) =>
        Loc.Format("Trade_CS_0_Quote_opening_difference_1_pts_2_Range_gap_3_822f6f",
            row.Symbol, Number(daily.OpeningGapPoints), Number(daily.OpeningGapPercent),
            daily.RangeGap, Number(daily.RangeGapRemainingPoints)) +
        Loc.Format("Trade_CS_Previous_recorded_session_0_1_Daily_change_use_539c8a",
            daily.PreviousSessionDate?.ToString("yyyy-MM-dd") ?? "—",
            row.State.Instrument.TimeZoneId,
            benchmark?.Instrument.DisplaySymbol ?? Loc.Text("Trade_CS_no_available_daily_benchmark_79987c"));

    /// <summary>
    /// The contact-bar segment appears only when a first fill bar time exists, and the detail text
    /// always follows on its own line.
    /// </summary>
    private static string RegularSessionGapText(string openingState, OpeningGapAnalysis opening) =>
        Loc.Format("Trade_CS_Regular_session_opening_gap_0_1_pts_2_pts_rema_7c9f4b",
            openingState, Number(opening.SignedPoints), Number(opening.RemainingPoints),
            Number(opening.FilledPercent)) +
        Loc.Format("Trade_CS_Open_0_previous_recorded_daily_close_1_2_bars__500952",
            opening.SessionStartUtc?.ToString("yyyy-MM-dd HH:mm:ss 'UTC'") ?? "—",
            opening.ReferenceDate?.ToString("yyyy-MM-dd") ?? "—",
            Number(opening.ReferenceClose), opening.ObservedBars, opening.ExpectedBars) +
        (opening.FirstObservedFillBarUtc is { } fill
            ? Loc.Format("Trade_CS_observed_contact_bar_0_yyyy_MM_dd_HH_mm_ss_UTC_d29958", fill)
            : "") +
        "\n" + opening.Detail;

    private static DailyRowPresentation DailyRow(DailyAnalysisRow day, DeskPriceFormat priceFormat) =>
        new(day, priceFormat);

    /// <summary>
    /// The filter fields and tab are set before Refresh, which reads _industry and _activity, for
    /// example in ObservatoryStatusText.
    /// </summary>
    private void FocusSector(SectorAnalysis sector)
    {
        _industry = sector.Industry;
        _activity = sector.Activity;
        AnalysisTabs.SelectedIndex = 0;
        Refresh();
    }

    /// <summary>
    /// Converts the stream's ValueTask into a Task.
    /// </summary>
    private static Task WriteBytes(byte[] bytes, Stream output, CancellationToken cancellation) =>
        output.WriteAsync(bytes, cancellation).AsTask();

    /// <summary>
    /// File.Create truncates any existing file at that path. The await using disposes the stream
    /// after the write, including when the write is cancelled or throws.
    /// </summary>
    private static async Task WriteBytesToFile(byte[] bytes, string temporary, CancellationToken cancellation)
    {
        await using var output = File.Create(temporary);
        await WriteBytes(bytes, output, cancellation);
    }
}
