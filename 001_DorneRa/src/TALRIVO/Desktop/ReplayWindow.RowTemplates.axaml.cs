/*
 * Builds, in code, the row layouts that display one item each in three lists: candidates, reasons
 * and changes. Every cell is a TextBlock from BoundText, so a row shows whatever properties its
 * inherited DataContext exposes under the given names. Each builder returns a new Grid with fixed
 * pixel columns plus one or more star columns that share the leftover width. All three rows get
 * the same 4-pixel top and bottom margin, so stacked rows end up 8 pixels apart.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace TALRIVO.Desktop;

public partial class ReplayWindow : Window
{
    /// <summary>
    /// ReflectionBinding looks up the path by reflection at runtime. A renamed or misspelled
    /// property therefore compiles without error and only leaves the text empty.
    /// </summary>
    private static TextBlock BoundText(string path)
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new ReflectionBinding(path));
        return text;
    }

    /// <summary>
    /// The fixed columns (25+80+45+150) and four 6-pixel gaps use 324 pixels, and the star column
    /// gets the rest. For example, a 500-pixel row leaves 176 pixels for the symbol.
    /// </summary>
    private static Grid BuildCandidateRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(25.0, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(80.0, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(45.0, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(150.0, GridUnitType.Pixel)),
            },
            ColumnSpacing = 6.0,
            Margin = new Thickness(0.0, 4.0, 0.0, 4.0),
        };

        // Rank gets no Grid.SetColumn call, so it sits in column 0.
        grid.Children.Add(BoundText("Rank"));

        // Symbol and currency are stacked in one cell so they share the star column.
        // BuildReasonRow repeats the same pair.
        var symbolPanel = new StackPanel();
        grid.Children.Add(symbolPanel);
        Grid.SetColumn(symbolPanel, 1);
        var symbol = BoundText("Symbol");
        symbol.FontWeight = FontWeight.SemiBold;
        symbolPanel.Children.Add(symbol);
        var currency = BoundText("Currency");
        currency.FontSize = 12.0;
        symbolPanel.Children.Add(currency);

        var strength = BoundText("Strength");
        grid.Children.Add(strength);
        Grid.SetColumn(strength, 2);
        // Wrapping inside a narrow fixed column makes the row taller instead of cutting off the
        // text.
        strength.TextWrapping = TextWrapping.Wrap;

        var quantity = BoundText("Quantity");
        grid.Children.Add(quantity);
        Grid.SetColumn(quantity, 3);
        quantity.TextWrapping = TextWrapping.Wrap;

        var statusPanel = new StackPanel();
        grid.Children.Add(statusPanel);
        Grid.SetColumn(statusPanel, 4);
        var admission = BoundText("Admission");
        admission.TextWrapping = TextWrapping.Wrap;
        statusPanel.Children.Add(admission);
        var markers = BoundText("Markers");
        markers.TextWrapping = TextWrapping.Wrap;
        markers.FontSize = 11.0;
        markers.FontWeight = FontWeight.SemiBold;
        statusPanel.Children.Add(markers);

        return grid;
    }

    /// <summary>
    /// The two star columns split the width left after the 12-pixel gap in a 1:2 ratio. For
    /// example, a 612-pixel row gives 200 and 400 pixels.
    /// </summary>
    private static Grid BuildReasonRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(2.0, GridUnitType.Star)),
            },
            ColumnSpacing = 12.0,
            Margin = new Thickness(0.0, 4.0, 0.0, 4.0),
        };

        // This panel has no column set, so it stays in column 0.
        var symbolPanel = new StackPanel();
        grid.Children.Add(symbolPanel);
        var symbol = BoundText("Symbol");
        symbol.FontWeight = FontWeight.SemiBold;
        symbolPanel.Children.Add(symbol);
        var currency = BoundText("Currency");
        currency.FontSize = 12.0;
        symbolPanel.Children.Add(currency);

        var reasons = BoundText("Reasons");
        grid.Children.Add(reasons);
        Grid.SetColumn(reasons, 1);
        reasons.TextWrapping = TextWrapping.Wrap;

        return grid;
    }

    /// <summary>
    /// Three fixed columns and three 6-pixel gaps take 248 pixels, and the group column in column 0
    /// gets the rest.
    /// </summary>
    private static Grid BuildChangeRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(80.0, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(70.0, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(80.0, GridUnitType.Pixel)),
            },
            ColumnSpacing = 6.0,
            Margin = new Thickness(0.0, 4.0, 0.0, 4.0),
        };

        var group = BoundText("Group");
        group.TextWrapping = TextWrapping.Wrap;
        grid.Children.Add(group);

        var change = BoundText("Change");
        grid.Children.Add(change);
        Grid.SetColumn(change, 1);
        change.TextWrapping = TextWrapping.Wrap;

        // Unlike Group and Change, Observed and Direction do not wrap, so each stays on one line
        // in its fixed column.
        var observed = BoundText("Observed");
        grid.Children.Add(observed);
        Grid.SetColumn(observed, 2);

        var direction = BoundText("Direction");
        grid.Children.Add(direction);
        Grid.SetColumn(direction, 3);

        return grid;
    }
}
