using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace DorneRa.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    /// <summary>
    /// Each base-100 row is built in code with fixed pixel widths for the two timestamp columns and
    /// the two values, so rows line up as columns; the delta column takes the remaining width.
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
                    // Bindings use property names on the row's data context, so these strings must
                    // match the Base100RowPresentation members Utc, Local, Source, Benchmark and
                    // Delta.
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
}
