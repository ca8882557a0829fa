/*
 * Creates wrapping text blocks that show their data context, in two variants differing only in
 * vertical margin.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace TALRIVO.Desktop.Controls;

public partial class TradingView : UserControl
{
    private static Control CreateCompactTextBlock()
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 6, 0, 6)
        };
    }

    private static Control CreateSpacedTextBlock()
    {
        // Margin is 8 above and below, versus 6 in the compact variant.
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 8, 0, 8)
        };
    }
}
