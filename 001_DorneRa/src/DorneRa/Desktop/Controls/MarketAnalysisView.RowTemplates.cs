/*
 * Builds the item templates for the analysis view's lists. Each template creates a new grid for
 * every item, and its cells bind by property name to a presentation type: market rows, daily bars
 * and base-100 points.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;

namespace DorneRa.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    /// <summary>
    /// Fixed widths of 180, 180, 130 and 130 pixels hold the two timestamps and the two base-100
    /// values, and the delta takes the rest.
    /// </summary>
    private static Grid BuildBase100Row() =>
        new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(180, GridUnitType.Pixel),
                new ColumnDefinition(180, GridUnitType.Pixel),
                new ColumnDefinition(130, GridUnitType.Pixel),
                new ColumnDefinition(130, GridUnitType.Pixel),
                new ColumnDefinition(1, GridUnitType.Star)
            },
            Margin = new Thickness(8, 6),
            Children =
            {
                new TextBlock
                {
                    // No column is set, so this cell stays in column 0.
                    [!TextBlock.TextProperty] = new Binding("Utc")
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Local"),
                    [Grid.ColumnProperty] = 1
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Source"),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    [!ToolTip.TipProperty] = new Binding("Source"),
                    [Grid.ColumnProperty] = 2
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Benchmark"),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    [!ToolTip.TipProperty] = new Binding("Benchmark"),
                    [Grid.ColumnProperty] = 3
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Delta"),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    [!ToolTip.TipProperty] = new Binding("Delta"),
                    [Grid.ColumnProperty] = 4
                }
            }
        };

    // Row templates of the view's lists (MarketAnalysisView.InitializeComponent.cs builds the lists).
    private static IDataTemplate CreateMarketRowTemplate() => new FuncDataTemplate<MarketRowPresentation>((_, _) =>
    {
        // The columns follow MarketsTableHeader: symbol, type, name, last, change %, previous
        // close, volume, currency and data freshness.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("110,55,*,95,85,100,110,70,100"), ColumnSpacing = 6 };
        // Each path's index is its column, so this list must keep the same order as the nine
        // widths above.
        string[] paths = ["Symbol", "Type", "Name", "Last", "Change", "PreviousClose", "TotalVolume", "Currency", "Freshness"];
        for (var column = 0; column < paths.Length; column++)
        {
            var cell = BoundCell(paths[column], column);
            // Long values are cut with an ellipsis so they stay in their fixed-width columns.
            cell.TextTrimming = TextTrimming.CharacterEllipsis;
            grid.Children.Add(cell);
        }
        // Child 4 is the "Change" cell, whose text colour comes from the row's ChangeBrush string.
        grid.Children[4].Bind(TextBlock.ForegroundProperty, new ReflectionBinding("ChangeBrush"));
        // The tooltip sits on the whole grid, so hovering over any cell shows the row detail.
        grid.Bind(ToolTip.TipProperty, new ReflectionBinding("Detail"));
        return grid;
    });

    // The daily row's markup extensions read nothing from the service provider.
    private static IDataTemplate CreateDailyRowTemplate() => new FuncDataTemplate<DailyRowPresentation>((_, _) => BuildDailyBarRow(null!));

    /// <summary>
    /// Each base-100 item gets its own grid from BuildBase100Row, so rows never share controls.
    /// </summary>
    private static IDataTemplate CreateBase100RowTemplate() => new FuncDataTemplate<Base100RowPresentation>((_, _) => BuildBase100Row());
}
