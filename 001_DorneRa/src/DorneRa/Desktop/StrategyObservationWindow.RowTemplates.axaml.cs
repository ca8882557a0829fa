/*
 * Builds the row controls of the strategy observation window in code: candidate, reason and change
 * rows, each a Grid whose cells bind by property name to the row's data context. The symbol and
 * currency cells come from one shared panel builder. Texts that go through the localization
 * namespace's DisplayExtension are set by SetDisplay, which receives the optional service provider
 * each row builder is given.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class StrategyObservationWindow : Window
{
    /// <summary>
    /// Handed as Prefix to every DisplayExtension that SetDisplay creates, so all rows here share
    /// it.
    /// </summary>
    private const string DisplayPrefix = "Trade_,Shell_";

    // Row of a ranked candidate: rank, symbol with currency, strength, quantity, admission and markers.
    private static Control BuildCandidateRow(IServiceProvider? services)
    {
        // Fixed widths 30, 85, 50 and 150 plus four 8-pixel gaps take 347 pixels, and the star
        // column for the symbol gets the rest, e.g. 253 of a 600-pixel row.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("30,*,85,50,150"),
            ColumnSpacing = 8,
            Margin = new Thickness(0, 4, 0, 4)
        };

        // Stays in column 0, the Grid default, so it needs no SetColumn.
        var rank = new TextBlock();
        rank.Bind(TextBlock.TextProperty, new ReflectionBinding("Rank"));
        grid.Children.Add(rank);

        var symbolPanel = BuildSymbolPanel();
        Grid.SetColumn(symbolPanel, 1);
        grid.Children.Add(symbolPanel);

        var strength = new TextBlock { TextWrapping = TextWrapping.Wrap };
        strength.Bind(TextBlock.TextProperty, new ReflectionBinding("Strength"));
        Grid.SetColumn(strength, 2);
        grid.Children.Add(strength);

        var quantity = new TextBlock { TextWrapping = TextWrapping.Wrap };
        quantity.Bind(TextBlock.TextProperty, new ReflectionBinding("Quantity"));
        Grid.SetColumn(quantity, 3);
        grid.Children.Add(quantity);

        // Stacks admission above markers inside the last 150-pixel column.
        var statusPanel = new StackPanel();
        Grid.SetColumn(statusPanel, 4);

        var admission = new TextBlock { TextWrapping = TextWrapping.Wrap };
        SetDisplay(admission, "Admission", services);
        statusPanel.Children.Add(admission);

        var markers = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold
        };
        SetDisplay(markers, "Markers", services);
        statusPanel.Children.Add(markers);

        grid.Children.Add(statusPanel);
        return grid;
    }

    // Row of the reasons for one symbol.
    private static Control BuildReasonRow(IServiceProvider? services)
    {
        // After the 12-pixel gap, the symbol takes one third of the width and the reasons take two
        // thirds.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,2*"),
            ColumnSpacing = 12,
            Margin = new Thickness(0, 4, 0, 4)
        };

        // The symbol panel has no SetColumn call, so it sits in column 0.
        grid.Children.Add(BuildSymbolPanel());

        var reasons = new TextBlock { TextWrapping = TextWrapping.Wrap };
        SetDisplay(reasons, "Reasons", services);
        Grid.SetColumn(reasons, 1);
        grid.Children.Add(reasons);

        return grid;
    }

    // Row of an observed change: group, change, observed value and direction.
    private static Control BuildChangeRow(IServiceProvider? services)
    {
        // Group takes whatever width the fixed 85, 75 and 80 columns and three 8-pixel gaps leave.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,85,75,80"),
            ColumnSpacing = 8,
            Margin = new Thickness(0, 4, 0, 4)
        };

        var group = new TextBlock { TextWrapping = TextWrapping.Wrap };
        group.Bind(TextBlock.TextProperty, new ReflectionBinding("Group"));
        grid.Children.Add(group);

        var change = new TextBlock { TextWrapping = TextWrapping.Wrap };
        change.Bind(TextBlock.TextProperty, new ReflectionBinding("Change"));
        Grid.SetColumn(change, 1);
        grid.Children.Add(change);

        var observed = new TextBlock();
        observed.Bind(TextBlock.TextProperty, new ReflectionBinding("Observed"));
        Grid.SetColumn(observed, 2);
        grid.Children.Add(observed);

        var direction = new TextBlock();
        SetDisplay(direction, "Direction", services);
        Grid.SetColumn(direction, 3);
        grid.Children.Add(direction);

        return grid;
    }

    /// <summary>
    /// Shared by candidate and reason rows, and each call makes new controls because a control can
    /// have only one parent.
    /// </summary>
    private static StackPanel BuildSymbolPanel()
    {
        var panel = new StackPanel();

        var symbol = new TextBlock { FontWeight = FontWeight.SemiBold };
        // ReflectionBinding looks up the named property on the DataContext at run time, so a
        // misspelt name is not caught when the code compiles.
        symbol.Bind(TextBlock.TextProperty, new ReflectionBinding("Symbol"));
        panel.Children.Add(symbol);

        var currency = new TextBlock { FontSize = 12, Opacity = 0.7 };
        currency.Bind(TextBlock.TextProperty, new ReflectionBinding("Currency"));
        panel.Children.Add(currency);

        return panel;
    }

    private static void SetDisplay(TextBlock target, string path, IServiceProvider? services)
    {
        // A new extension is made for each target, carrying the field path and the shared prefix.
        var display = new DisplayExtension
        {
            Path = path,
            Prefix = DisplayPrefix
        };
        var value = display.ProvideValue(services!);
        // When the extension returns a binding, it is attached so the text follows the data; any
        // other result is set only once.
        if (value is BindingBase binding)
        {
            target.Bind(TextBlock.TextProperty, binding);
        }
        else
        {
            // A string is used as it is, any other object through ToString, and a null result
            // leaves Text null.
            target.Text = value as string ?? value?.ToString();
        }
    }
}
