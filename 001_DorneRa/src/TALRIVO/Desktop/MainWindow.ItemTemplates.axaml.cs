/*
 * Builds in code the visual trees that the main window's lists use for tape rows, plot markers,
 * contracts and alerts. Each builder creates new Avalonia controls and wires them to the data with
 * reflection bindings, which look up property names on each control's DataContext at runtime. The
 * contract and alert builders are wrapped in data templates. The tape builder, canvas and marker
 * are returned as plain controls for callers to use. The builders keep no shared state, so each
 * call returns an independent tree.
 */
namespace TALRIVO.Desktop;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

public partial class MainWindow : Window
{
    /// <summary>
    /// One tape row is 13 pixels tall. Time gets 52 pixels and price gets 48 pixels, and the size
    /// column takes whatever width is left.
    /// </summary>
    private static Grid BuildTapeRow()
    {
        var grid = new Grid
        {
            Height = 13.0,
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(52.0, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(48.0, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
            },
        };

        var timeText = CreateTapeCell(0, "TimeText");
        // A 1-pixel left inset keeps the time text off the row's edge.
        timeText.Padding = new Thickness(1.0, 0.0, 0.0, 0.0);
        grid.Children.Add(timeText);

        var priceText = CreateTapeCell(1, "PriceText");
        priceText.TextAlignment = TextAlignment.Right;
        grid.Children.Add(priceText);

        var sizeText = CreateTapeCell(2, "SizeText");
        sizeText.TextAlignment = TextAlignment.Right;
        // The size column is right-aligned, so a 9-pixel right inset keeps its digits clear of the
        // edge.
        sizeText.Padding = new Thickness(0.0, 0.0, 9.0, 0.0);
        grid.Children.Add(sizeText);

        return grid;
    }

    /// <summary>
    /// Creates a 9.25-size text cell with the "mono" class, places it in the given grid column, and
    /// binds its text to the textPath property of the row item.
    /// </summary>
    private static TextBlock CreateTapeCell(int column, string textPath)
    {
        var textBlock = new TextBlock { FontSize = 9.25 };
        Grid.SetColumn(textBlock, column);
        textBlock.Classes.Add("mono");
        textBlock.Bind(TextBlock.TextProperty, new ReflectionBinding(textPath));
        // The foreground binds to the nearest ItemsControl ancestor's DataContext, not to the row
        // item. Every cell in that list therefore shares one TapeForeground brush owned by the
        // list's data.
        textBlock.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("DataContext.TapeForeground")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl),
            },
        });
        return textBlock;
    }

    private static Canvas BuildPlotCanvas() => new Canvas();

    /// <summary>
    /// The marker is a 4×4 square with no rounding, filled from the item's Brush property. It does
    /// not set its own position.
    /// </summary>
    private static Border BuildPlotMarker()
    {
        var marker = new Border
        {
            Width = 4.0,
            Height = 4.0,
            CornerRadius = new CornerRadius(0.0),
        };
        marker.Bind(Border.BackgroundProperty, new ReflectionBinding("Brush"));
        return marker;
    }

    /// <summary>
    /// FuncDataTemplate&lt;object&gt; accepts any item type and ignores both lambda arguments. Each
    /// realized item gets a new tree whose values come only from its bindings.
    /// </summary>
    private static IDataTemplate CreateContractItemTemplate() =>
        new FuncDataTemplate<object>((_, _) => BuildContractItem());

    private static StackPanel BuildContractItem()
    {
        var item = new StackPanel { Margin = new Thickness(2.0) };

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8.0,
        };

        var symbolText = new TextBlock { FontWeight = FontWeight.SemiBold };
        symbolText.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplaySymbol"));
        header.Children.Add(symbolText);

        var badge = new Border
        {
            Padding = new Thickness(7.0, 2.0, 7.0, 2.0),
            CornerRadius = new CornerRadius(8.0),
            Background = new ImmutableSolidColorBrush(0xFF204B38),
            BorderBrush = new ImmutableSolidColorBrush(0xFF53B987),
            BorderThickness = new Thickness(1.0),
        };
        // The badge is shown only while IsCurrentContract is true. Its colors are fixed, and its
        // text comes from CurrentContractBadge.
        badge.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsCurrentContract"));

        var badgeText = new TextBlock
        {
            FontSize = 10.0,
            FontWeight = FontWeight.SemiBold,
            Foreground = new ImmutableSolidColorBrush(0xFF88E0B1),
        };
        badgeText.Bind(TextBlock.TextProperty, new ReflectionBinding("CurrentContractBadge"));
        badge.Child = badgeText;
        header.Children.Add(badge);

        item.Children.Add(header);

        // The market line and the description use fixed gray colors, with the description drawn in
        // a darker gray.
        var marketText = new TextBlock { Foreground = new ImmutableSolidColorBrush(0xFFA6B1BC) };
        marketText.Bind(TextBlock.TextProperty, new ReflectionBinding("MarketText"));
        item.Children.Add(marketText);

        var descriptionText = new TextBlock { Foreground = new ImmutableSolidColorBrush(0xFF7C8794) };
        descriptionText.Bind(TextBlock.TextProperty, new ReflectionBinding("Description"));
        item.Children.Add(descriptionText);

        return item;
    }

    private static IDataTemplate CreateAlertItemTemplate() =>
        new FuncDataTemplate<object>((_, _) => BuildAlertItem());

    private static StackPanel BuildAlertItem()
    {
        var item = new StackPanel { Margin = new Thickness(2.0) };

        var headerText = new TextBlock();
        headerText.Classes.Add("mono");
        headerText.Bind(TextBlock.TextProperty, new ReflectionBinding("Header"));
        // The header color is bound per item from SeverityBrush, so each alert picks its own
        // color.
        headerText.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("SeverityBrush"));
        item.Children.Add(headerText);

        // Only the message wraps; a long header stays on a single line.
        var messageText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        messageText.Bind(TextBlock.TextProperty, new ReflectionBinding("Message"));
        item.Children.Add(messageText);

        return item;
    }
}
