/*
 * Builds one row of a daily-bar table in code: a nine-column grid of text cells, each bound by
 * reflection to a property of the row's data context, then a dimmed, wrapping comparison line.
 * BuildDailyBarRow lays out the row and uses BoundCell to place and bind each cell; the comparison
 * text comes from DisplayExtension, resolved with the caller's service provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    private static Control BuildDailyBarRow(IServiceProvider serviceProvider)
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

        grid.Children.Add(BoundCell("Date", 0));
        grid.Children.Add(BoundCell("Open", 1));
        grid.Children.Add(BoundCell("High", 2));
        grid.Children.Add(BoundCell("Low", 3));
        grid.Children.Add(BoundCell("Close", 4));
        grid.Children.Add(BoundCell("Volume", 5));
        grid.Children.Add(BoundCell("Change", 6));

        var trend = BoundCell("Trend", 7);
        trend.Bind(ToolTip.TipProperty, new ReflectionBinding("TrendDetail"));
        trend.TextTrimming = TextTrimming.CharacterEllipsis;
        grid.Children.Add(trend);

        var relative = BoundCell("Relative", 8);
        relative.TextTrimming = TextTrimming.CharacterEllipsis;
        grid.Children.Add(relative);

        row.Children.Add(grid);

        var comparison = new TextBlock();
        row.Children.Add(comparison);
        var comparisonText = new DisplayExtension
        {
            Path = "Comparison",
            Prefix = "Trade_,Shell_"
        }.ProvideValue(serviceProvider);
        // The extension may yield a binding or a plain value; a binding keeps the text following
        // Comparison, otherwise its string is set once, and null leaves no text.
        if (comparisonText is BindingBase comparisonBinding)
            comparison.Bind(TextBlock.TextProperty, comparisonBinding);
        else
            comparison.Text = comparisonText?.ToString();
        comparison.TextWrapping = TextWrapping.Wrap;
        comparison.Opacity = 0.75;

        return row;
    }

    private static TextBlock BoundCell(string path, int column)
    {
        var cell = new TextBlock();
        Grid.SetColumn(cell, column);
        cell.Bind(TextBlock.TextProperty, new ReflectionBinding(path));
        return cell;
    }
}
