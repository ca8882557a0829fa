/*
 * Fills the week comparison grid and the sector heat-map tiles of the market analysis view.
 * RenderWeek takes a WeekViewReadout built from the daily analysis and the selected row. It writes
 * the source and period labels, then rebuilds WeekGrid through Cell: one label column, then one
 * column per recorded session. RenderSectorTiles makes one coloured button per sector. Clicking a
 * tile stores that sector's industry and activity, switches to the first tab and calls Refresh.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using TALRIVO.Application;
using TALRIVO.Domain;
using TALRIVO.Desktop.Integration;
using TALRIVO.Desktop.Persistence;
using TALRIVO.Desktop.ViewModels;

namespace TALRIVO.Desktop.Controls;

public partial class MarketAnalysisView
{
    private void RenderWeek(InstrumentDailyAnalysis daily, MarketScanRow selected)
    {
        WeekViewReadout readout = WeekViewReadout.Create(daily, selected.State.Instrument);
        // The observed time comes from the last session flagged as current; if there is no such
        // session or it has no timestamp, the text shows "unknown".
        WeekSourceLabel.Text = readout.SourceText + " Current quote: " + (selected.IsFresh ? "fresh" : "unavailable") +
            "; observed " + (daily.Sessions.LastOrDefault(day => day.IsCurrentSession)?.PriceObservedAtUtc?.ToString("yyyy-MM-dd HH:mm:ss 'UTC'") ?? "unknown") + ".";
        WeekPeriodLabel.Text = readout.PeriodText;
// A re-render must start from an empty grid, otherwise cells and definitions from the previous
// selection would pile up beside the new ones.
WeekGrid.Children.Clear(); WeekGrid.RowDefinitions.Clear(); WeekGrid.ColumnDefinitions.Clear();
        WeekGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130) });
        // With five readout columns this gives six column definitions: the 130-pixel label column
        // plus five star columns.
        foreach (DailyAnalysisRow _ in readout.Columns) WeekGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star, MinWidth = 116 });
        // Nine rows hold the date header row plus the eight metric rows named in labels.
        for (int i = 0; i < 9; i++) WeekGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        string[] labels = { "Last / close", "Variation %", "Volume", "Open", "High", "Low", "Trend", "Relative pp" };
        // Label index i goes in row i + 1. Only the Trend label (i == 6) gets an explanatory
        // tooltip; the others reuse their own text.
        Cell(0, 0, "Recorded sessions"); for (int i = 0; i < labels.Length; i++) Cell(i + 1, 0, labels[i], i == 6 ? "Historical Trend: rounded close/open minus 100. Current Trend: recorded common-minute Base100 difference." : labels[i]);
        for (int c = 0; c < readout.Columns.Count; c++)
        {
            DailyAnalysisRow d = readout.Columns[c]; string gap = DailyComparisonPresentation.Describe(d); Cell(0, c + 1, $"{d.Date:yyyy-MM-dd}{(d.IsCurrentSession ? "\ncurrent" : "")}", gap);
            string[] metrics = WeekViewReadout.Metrics(d);
            // Metric i shares row i + 1 with labels[i]. Only Variation % (1), Trend (6) and
            // Relative pp (7) pass a signed value, so only those rows are coloured.
            for (int i = 0; i < metrics.Length; i++) Cell(i + 1, c + 1, metrics[i], i == 6 ? $"{d.Trend.Description} Status {d.Trend.Status} · observed {d.Trend.ObservedAtUtc:u} · anchor {d.Trend.AnchorId} · benchmark {d.Trend.BenchmarkKey}" : $"{metrics[i]} · {gap}", i == 7 ? d.RelativeChangePercent : i == 6 ? d.Trend.Value : i == 1 ? d.ChangePercent : null);
        }
    }

    private void RenderSectorTiles(Panel panel, IEnumerable<SectorAnalysis> sectors)
    {
        panel.Children.Clear();
        foreach (SectorAnalysis sector in sectors)
        {
            // An empty activity leaves the tile showing just the industry name, with no blank
            // line.
            string tile = sector.Activity.Length == 0
                ? sector.Industry
                : sector.Industry + "\n" + sector.Activity;
            var button = new Button {
                Width = 210,
                MinHeight = 110,
                Margin = new Thickness(0, 0, 10, 10),
                Content = new TextBlock {
                    Text = tile + "\n" + Number(sector.ChangePercent) + "%\n" +
                        sector.Breadth.Observed + "/" + sector.Breadth.Total + " observed · ↑" +
                        sector.Breadth.Gainers + " ↓" + sector.Breadth.Losers + " =" +
                        sector.Breadth.Unchanged,
                    TextWrapping = TextWrapping.Wrap
                },
                Background = HeatColor(sector.ChangePercent),
                Foreground = Avalonia.Media.Brushes.White
            };
            // Each foreach iteration captures its own sector, so every tile applies its own
            // industry and activity filter.
            button.Click += (_, _) => {
                _industry = sector.Industry;
                _activity = sector.Activity;
                AnalysisTabs.SelectedIndex = 0;
                Refresh();
            };
            panel.Children.Add(button);
        }
    }

    private void Cell(int row, int column, string text, string? tooltip = null, decimal? signed = null)
    {
        // Positive values are green and negative values red. Zero or null uses the theme text
        // brush, or white if that resource is missing. Header row and label column are semibold.
        TextBlock block = new() { Text = text, FontSize = 13, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis, FontWeight = row == 0 || column == 0 ? Avalonia.Media.FontWeight.SemiBold : Avalonia.Media.FontWeight.Normal, Foreground = signed > 0 ? Avalonia.Media.Brush.Parse("#8DD9B0") : signed < 0 ? Avalonia.Media.Brush.Parse("#EF9D9D") : this.FindResource("ThemeTextPrimaryBrush") as IBrush ?? Avalonia.Media.Brushes.White };
        // Borders are drawn only on the right and bottom edges, so neighbouring cells share single
        // dividing lines.
        Border border = new() { Child = block, Padding = new Thickness(8, 10), BorderThickness = new Thickness(0, 0, 1, 1), BorderBrush = this.FindResource("ThemeBorderSubtleBrush") as IBrush, Background = this.FindResource(row == 0 ? "ThemeSurface3Brush" : "ThemeSurface2Brush") as IBrush };
        // Without a tooltip argument the cell text itself becomes the tip, so trimmed text can
        // still be read in full.
        ToolTip.SetTip(border, tooltip ?? text); Grid.SetRow(border, row); Grid.SetColumn(border, column); WeekGrid.Children.Add(border);
    }
}
