/*
 * Builds in code one row of a quote table: a nine-column Grid whose TextBlock cells bind to
 * properties of the row's DataContext. BuildQuoteRow sets the columns and chooses trimming and
 * tooltips for each cell, and AddCell creates, places and binds each cell.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using TALRIVO.Domain;

namespace TALRIVO.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    private static Grid BuildQuoteRow()
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("110,55,*,95,85,100,110,70,100"),
            ColumnSpacing = 6d,
            Margin = new Thickness(0d, 4d, 0d, 4d)
        };
        row.Bind(ToolTip.TipProperty, new Binding("Detail"));

        var symbol = AddCell(row, 0, "Symbol", trimmed: true, withTip: false);
        symbol.FontWeight = FontWeight.SemiBold;

        AddCell(row, 1, "Type", trimmed: false, withTip: false);
        AddCell(row, 2, "Name", trimmed: true, withTip: false);
        AddCell(row, 3, "Last", trimmed: true, withTip: true);

        var change = AddCell(row, 4, "Change", trimmed: false, withTip: false);
        // The Change text colour comes from the item's ChangeBrush rather than a fixed brush.
        change.Bind(TextBlock.ForegroundProperty, new Binding("ChangeBrush"));

        AddCell(row, 5, "PreviousClose", trimmed: true, withTip: true);
        AddCell(row, 6, "TotalVolume", trimmed: true, withTip: true);
        AddCell(row, 7, "Currency", trimmed: false, withTip: false);
        AddCell(row, 8, "Freshness", trimmed: false, withTip: false);

        return row;
    }

    private static TextBlock AddCell(Grid row, int column, string path, bool trimmed, bool withTip)
    {
        var cell = new TextBlock();
        row.Children.Add(cell);
        // Column 0 is the Grid default, so SetColumn is skipped there.
        if (column != 0)
        {
            Grid.SetColumn(cell, column);
        }
        cell.Bind(TextBlock.TextProperty, new Binding(path));
        if (trimmed)
        {
            cell.TextTrimming = TextTrimming.CharacterEllipsis;
        }
        if (withTip)
        {
            // The tooltip repeats the same value, so text cut off by trimming can still be read in
            // full.
            cell.Bind(ToolTip.TipProperty, new Binding(path));
        }
        return cell;
    }
}
