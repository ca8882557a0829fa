/*
 * Drives a market analysis panel from a queue of projection work. A background loop takes the
 * latest pending request, builds its projection on a pool thread, drops results whose generation
 * is no longer current, and otherwise stores the selected daily analysis and dashboard capture
 * before publishing them to the controls. Failures show a localized status. Selection in the row
 * list is mirrored into three instrument pickers, guarded by a reentrancy flag. The week grid is
 * rebuilt as a label column plus one column per recorded day, and sector tiles set an industry and
 * activity filter before refreshing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    /// <summary>
    /// Each pass takes the current _pendingProjection and clears the slot, so a request queued
    /// during the await is picked up on the next pass. The loop ends when projection is inactive,
    /// stopped, or nothing is pending.
    /// </summary>
    private async Task ProcessProjectionsAsync()
    {
        try
        {
            while (_projectionActive && !_projectionStopped
                   && _pendingProjection is { } work)
            {
                _pendingProjection = null;
                // Every work item gets its own token source, published through
                // _projectionCancellation so a build in flight can be cancelled. The using
                // disposes it at the end of the iteration.
                using var cancellation = new CancellationTokenSource();
                _projectionCancellation = cancellation;
                // The filtered catch swallows cancellation only when this iteration's own source
                // was cancelled. Any other OperationCanceledException falls through to the general
                // handler below.
                try
                {
                    // The build runs through Task.Run, so the heavy work stays off the caller's
                    // thread while this method awaits it.
                    MarketViewProjectionResult result = await Task.Run(
                        () => _projection.Build(work.Input, cancellation.Token),
                        cancellation.Token);
                    // A newer request bumps _projectionGeneration, so a stale result is discarded
                    // without touching any field. For example, work of generation 4 finishing
                    // while the current generation is 5 is skipped, and the loop moves on to the
                    // pending work.
                    if (work.Generation != _projectionGeneration
                        || !_projectionActive
                        || _projectionStopped)
                        continue;
                    // States, position, daily analysis and key are all taken from the same work
                    // item and result, so they always describe one projection.
                    _states = work.Input.States;
                    _now = work.Input.PositionUtc;
                    _selectedDaily = result.Daily;
                    _selectedDailyKey = result.SelectedKey;
                    _selectedBase100 = result.Base100;
                    // When the result has no dashboard the capture is reset to null, so an export
                    // from an earlier projection is not kept.
                    _dashboardCapture = result.Dashboard is null
                        ? null
                        : new MarketDashboardExport(
                            1,
                            BuildIdentity.Version,
                            work.Template,
                            work.Input.Dashboard,
                            result.Dashboard);
                    ApplyProjection(result);
                    // Recorded only after ApplyProjection succeeds, marking which generation is
                    // actually shown.
                    _publishedGeneration = work.Generation;
                    SetProjectionControls();
                }
                catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
                {
                }
                catch (Exception error)
                {
                    // Errors from superseded or stopped work are ignored, just as their successful
                    // results would be.
                    if (work.Generation != _projectionGeneration || _projectionStopped)
                        continue;
                    _projectionError = error;
                    Loc.Bind(
                        ProjectionStatusLabel,
                        TextBlock.TextProperty,
                        "Trade_CS_Market_analysis_unavailable_0_cab412",
                        new object[] { error.Message });
                    SetProjectionControls();
                }
                finally
                {
                    // Cleared before the using disposes the source, so no one cancels through a
                    // disposed source.
                    _projectionCancellation = null;
                }
            }
        }
        finally
        {
            // This runs however the loop ends, including when it throws. TrySetResult does not
            // throw if the idle source is already completed.
            _projecting = false;
            _projectionIdle.TrySetResult();
        }
    }

    public event Action<string>? InstrumentRequested;

    /// <summary>
    /// Each call adds another handler, so calling it twice makes one click invoke navigate twice.
    /// </summary>
    public void ConfigureInstrumentNavigation(Action<string> navigate)
    {
        InstrumentRequested += navigate;
        OpenInstrumentButton.IsVisible = true;
    }

    private void OpenMarketInstrument(object? sender, RoutedEventArgs e)
    {
        // The request is ignored while busy, before the projection is ready, or when no row is
        // selected.
        if (!_busy && IsProjectionReady
                   && RowsList.SelectedItem is MarketRowPresentation presentation)
            InstrumentRequested?.Invoke(presentation.Row.InstrumentKey);
    }

    private void ShowWeek(object? sender, RoutedEventArgs e)
        => AnalysisTabs.SelectedItem = WeekTab;

    private void DailyInstrumentSelected(object? sender, SelectionChangedEventArgs e)
    {
        // The _refreshing check stops the picker changes made by SynchronizeDailySelection from
        // writing back into RowsList.
        if (_ready && !_refreshing && sender is ComboBox box
                   && box.SelectedItem is MarketRowPresentation presentation)
            RowsList.SelectedItem = presentation;
    }

    private void SynchronizeDailySelection()
    {
        // Saves the previous flag and restores it afterwards, so a nested call does not clear
        // _refreshing while an outer refresh is still running.
        bool change = _refreshing;
        _refreshing = true;
        try
        {
            // The chained assignment gives all three pickers the row list's current selection.
            DailyInstrumentInput.SelectedItem =
                WeekInstrumentInput.SelectedItem =
                Base100InstrumentInput.SelectedItem =
                RowsList.SelectedItem;
        }
        finally
        {
            _refreshing = change;
        }
    }

    private void ClearDailyViews(string message)
    {
        // Empties the daily, gap, week and base-100 views. The message appears in both the daily
        // selection and week source labels.
        DailyList.ItemsSource = null;
        GapSummaryLabel.Text = OpeningGapSummaryLabel.Text = "";
        GapLabel.Text = OpeningGapLabel.Text = "";
        DailySelectionLabel.Text = message;
        WeekSourceLabel.Text = message;
        WeekPeriodLabel.Text = "";
        WeekGrid.Children.Clear();
        ClearBase100(message);
    }

    public WeekViewReadout CaptureWeekView()
    {
        // Throws unless the projection is current, a row is selected, and the stored daily
        // analysis belongs to that row's instrument.
        RequireCurrentProjection();
        if (RowsList.SelectedItem is not MarketRowPresentation presentation)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Select_an_instrument_first_b14ef3"));
        MarketScanRow row = presentation.Row;
        if (_selectedDailyKey != row.InstrumentKey || _selectedDaily is null)
            throw new InvalidOperationException(
                Loc.Text("Trade_CS_Wait_for_the_selected_daily_analysis_to_finish_e42a6b"));
        return WeekViewReadout.Create(_selectedDaily, row.State.Instrument);
    }

    private void RenderWeek(InstrumentDailyAnalysis daily, MarketScanRow selected)
    {
        WeekViewReadout readout = WeekViewReadout.Create(
            daily,
            selected.State.Instrument);
        Loc.BindExpression(
            WeekSourceLabel,
            TextBlock.TextProperty,
            () => Loc.Format(
                "Trade_Recorded_week_for_0_end_1_d2f244",
                selected.State.Instrument.DisplayName,
                daily.MarketDate),
            "Trade_");
        Loc.BindDisplay(
            WeekPeriodLabel,
            TextBlock.TextProperty,
            readout.PeriodText,
            "Trade_,Shell_");
        // The grid is rebuilt from scratch. Column 0 is a fixed 130 wide for labels, then one star
        // column (minimum 116) per day. With 5 days that makes 6 columns. The 9 rows are the
        // header plus the 8 metric labels.
        WeekGrid.Children.Clear();
        WeekGrid.RowDefinitions.Clear();
        WeekGrid.ColumnDefinitions.Clear();
        WeekGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(130)));
        foreach (DailyAnalysisRow _ in readout.Columns)
            WeekGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star)
            { MinWidth = 116 });
        for (int row = 0; row < 9; row++)
            WeekGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        string[] labels =
        {
            Loc.Text("Trade_Readout_Last_close_693c31e3"),
            "Variation %",
            "Volume",
            "Open",
            "High",
            "Low",
            "Trend",
            Loc.Text("Trade_Relative_pp_304619")
        };
        Cell(0, 0, Loc.Text("Trade_Recorded_sessions_b29e06"), null, null);
        // Label rows start at row 1. Index 6 is the trend row, which gets a longer explanatory
        // tooltip instead of repeating its label.
        for (int index = 0; index < labels.Length; index++)
            Cell(
                index + 1,
                0,
                labels[index],
                index == 6
                    ? Loc.Text("Trade_Readout_Historical_Trend_rounded_close_open_minus_100_36135c47")
                    : labels[index],
                null);
        // Only Item1 of the resolved pair is used, to format the day metrics.
        DeskPriceFormat format = DeskPriceFormat.Resolve(selected.State).Item1;
        for (int column = 0; column < readout.Columns.Count; column++)
        {
            DailyAnalysisRow day = readout.Columns[column];
            string comparison = DailyComparisonPresentation.Describe(day);
            // Header cell for each day: the date, plus a "current" second line for the current
            // session, with the comparison text as tooltip.
            Cell(
                0,
                column + 1,
                $"{day.Date:yyyy-MM-dd}{(day.IsCurrentSession ? "\ncurrent" : "")}",
                comparison,
                null);
            string[] metrics = WeekViewReadout.Metrics(day, format);
            // Metric rows are offset by one for the header. Only metrics 1, 6 and 7 pass a signed
            // value for colouring. Metric 6's tooltip adds trend status details, and every other
            // metric's tooltip is the value followed by the comparison.
            for (int metric = 0; metric < metrics.Length; metric++)
                Cell(
                    metric + 1,
                    column + 1,
                    metrics[metric],
                    metric == 6
                        ? day.Trend.Description
                          + Loc.Format(
                              "Trade_Readout_Status_0_observed_1_u_anchor_2_benchmark_3_483ee73d",
                              day.Trend.Status,
                              day.Trend.ObservedAtUtc,
                              day.Trend.AnchorId,
                              day.Trend.BenchmarkKey)
                        : metrics[metric] + " · " + comparison,
                    metric == 1 ? day.ChangePercent
                        : metric == 6 ? day.Trend.Value
                        : metric == 7 ? day.RelativeChangePercent
                        : null);
        }
    }

    private void RenderSectorTiles(Panel panel, IEnumerable<SectorAnalysis> sectors)
    {
        panel.Children.Clear();
        foreach (SectorAnalysis sector in sectors)
        {
            // The title is just the industry when the activity is empty, otherwise industry and
            // activity on two lines.
            string title = sector.Activity.Length == 0
                ? sector.Industry
                : sector.Industry + "\n" + sector.Activity;
            var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
            text[!TextBlock.TextProperty] = Loc.Binding(
                "Trade_CS_0_1_2_3_observed_4_5_6_fc5db2",
                new object[]
                {
                    title,
                    Number(sector.ChangePercent),
                    sector.Breadth.Observed,
                    sector.Breadth.Total,
                    sector.Breadth.Gainers,
                    sector.Breadth.Losers,
                    sector.Breadth.Unchanged
                });
            var tile = new Button
            {
                Width = 210,
                MinHeight = 110,
                Margin = new Thickness(0, 0, 10, 10),
                Content = text,
                Background = HeatColor(sector.ChangePercent),
                Foreground = Brushes.White
            };
            // The handler captures this sector. A click sets the filter fields, switches to the
            // first tab and refreshes.
            tile.Click += (_, _) =>
            {
                _industry = sector.Industry;
                _activity = sector.Activity;
                AnalysisTabs.SelectedIndex = 0;
                Refresh();
            };
            panel.Children.Add(tile);
        }
    }

    private void Cell(int row, int column, string text, string? tooltip = null, decimal? signed = null)
    {
        // With signed null, both comparisons are false, so the theme text brush is used, falling
        // back to white. The header row and label column are semibold.
        TextBlock block = new() { Text = text, FontSize = 13, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis, FontWeight = row == 0 || column == 0 ? Avalonia.Media.FontWeight.SemiBold : Avalonia.Media.FontWeight.Normal, Foreground = signed > 0 ? Avalonia.Media.Brush.Parse("#8DD9B0") : signed < 0 ? Avalonia.Media.Brush.Parse("#EF9D9D") : this.FindResource("ThemeTextPrimaryBrush") as IBrush ?? Avalonia.Media.Brushes.White };
        // The header row takes a different surface brush from the body cells.
        Border border = new() { Child = block, Padding = new Thickness(8, 10), BorderThickness = new Thickness(0, 0, 1, 1), BorderBrush = this.FindResource("ThemeBorderSubtleBrush") as IBrush, Background = this.FindResource(row == 0 ? "ThemeSurface3Brush" : "ThemeSurface2Brush") as IBrush };
        // The tooltip falls back to the cell text when none is given.
        ToolTip.SetTip(border, tooltip ?? text); Grid.SetRow(border, row); Grid.SetColumn(border, column); WeekGrid.Children.Add(border);
    }
}
