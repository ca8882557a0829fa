/*
 * Builds in code the visual for one bar row of the market analysis view. It is a nine-column grid
 * of text cells, bound by reflection to the row's data context, with a faded, wrapping comparison
 * line below it. BuildBarRow assembles the panel and calls CreateCell for each bound cell.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace TALRIVO.Desktop.Controls
{
    public partial class MarketAnalysisView : UserControl
    {
        private static partial class BarRowTemplate
        {
            public static Control BuildBarRow()
            {
                var row = new StackPanel
                {
                    Margin = new Thickness(12, 6, 12, 6),
                    Spacing = 4
                };

                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("140,90,90,90,90,110,100,90,*")
                };
                row.Children.Add(grid);

                grid.Children.Add(CreateCell("Date", 0));
                grid.Children.Add(CreateCell("Open", 1));
                grid.Children.Add(CreateCell("High", 2));
                grid.Children.Add(CreateCell("Low", 3));
                grid.Children.Add(CreateCell("Close", 4));
                grid.Children.Add(CreateCell("Volume", 5));
                grid.Children.Add(CreateCell("Change", 6));

                var trend = CreateCell("Trend", 7);
                // Trend's column is only 90 wide and its text is trimmed, so the tooltip bound to
                // TrendDetail shows the fuller text.
                trend.Bind(ToolTip.TipProperty, new ReflectionBinding("TrendDetail"));
                trend.TextTrimming = TextTrimming.CharacterEllipsis;
                grid.Children.Add(trend);

                var relative = CreateCell("Relative", 8);
                relative.TextTrimming = TextTrimming.CharacterEllipsis;
                grid.Children.Add(relative);

                var comparison = new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap,
                    Opacity = 0.75
                };
                comparison.Bind(TextBlock.TextProperty, new ReflectionBinding("Comparison"));
                row.Children.Add(comparison);

                return row;
            }

            private static TextBlock CreateCell(string path, int column)
            {
                var cell = new TextBlock();
                // Zero is already a Grid's default column, so the Date cell needs no explicit
                // setting.
                if (column > 0)
                {
                    Grid.SetColumn(cell, column);
                }
                // The path is resolved by name against the runtime data context, not checked at
                // compile time.
                cell.Bind(TextBlock.TextProperty, new ReflectionBinding(path));
                return cell;
            }
        }
    }
}
