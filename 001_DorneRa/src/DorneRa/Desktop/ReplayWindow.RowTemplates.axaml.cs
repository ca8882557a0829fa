/*
 * Builds, in code, the row layouts for three replay lists: candidates, reasons and changes. Each
 * row is a Grid made by CreateRowGrid and filled with TextBlocks. Most of those TextBlocks bind by
 * property name to the row's data context. The Admission, Reasons and Direction columns instead go
 * through DisplayExtension, so those builders need the caller's service provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using Avalonia.LogicalTree;

namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
    /// <summary>
    /// Passed unchanged as the Prefix of every DisplayExtension created here; how the
    /// comma-separated parts are read is up to DisplayExtension.
    /// </summary>
    private const string DisplayPrefix = "Replay_,Trade_,Shell_";

    private static Control BuildCandidateRow(IServiceProvider serviceProvider)
    {
        // The five columns, in order, are Rank at 25 px, then symbol and currency taking the
        // leftover width, Strength at 80 px, Quantity at 45 px and the admission stack at 150 px.
        var grid = CreateRowGrid("25,*,80,45,150", 6);

        // Grid.SetColumn is never called for Rank, so it stays in the default column 0.
        grid.Children.Add(CreateBoundText("Rank"));

        var symbolPanel = CreateSymbolPanel();
        Grid.SetColumn(symbolPanel, 1);
        grid.Children.Add(symbolPanel);

        var strengthText = CreateBoundText("Strength");
        strengthText.TextWrapping = TextWrapping.Wrap;
        Grid.SetColumn(strengthText, 2);
        grid.Children.Add(strengthText);

        var quantityText = CreateBoundText("Quantity");
        quantityText.TextWrapping = TextWrapping.Wrap;
        Grid.SetColumn(quantityText, 3);
        grid.Children.Add(quantityText);

        var admissionPanel = new StackPanel();
        Grid.SetColumn(admissionPanel, 4);

        // Admission and Markers share column 4 by stacking vertically, with Markers in a smaller,
        // bolder font below.
        var admissionText = CreateDisplayText(serviceProvider, "Admission");
        admissionText.TextWrapping = TextWrapping.Wrap;
        admissionPanel.Children.Add(admissionText);

        var markersText = CreateBoundText("Markers");
        markersText.TextWrapping = TextWrapping.Wrap;
        markersText.FontSize = 11;
        markersText.FontWeight = FontWeight.SemiBold;
        admissionPanel.Children.Add(markersText);

        grid.Children.Add(admissionPanel);
        return grid;
    }

    private static Control BuildReasonRow(IServiceProvider serviceProvider)
    {
        // With "*,2*", the symbol panel gets one third of the row width and the reasons text gets
        // two thirds.
        var grid = CreateRowGrid("*,2*", 12);

        grid.Children.Add(CreateSymbolPanel());

        var reasonsText = CreateDisplayText(serviceProvider, "Reasons");
        reasonsText.TextWrapping = TextWrapping.Wrap;
        Grid.SetColumn(reasonsText, 1);
        grid.Children.Add(reasonsText);

        return grid;
    }

    private static Control BuildChangeRow(IServiceProvider serviceProvider)
    {
        var grid = CreateRowGrid("*,80,70,80", 6);

        var groupText = CreateBoundText("Group");
        groupText.TextWrapping = TextWrapping.Wrap;
        grid.Children.Add(groupText);

        var changeText = CreateBoundText("Change");
        changeText.TextWrapping = TextWrapping.Wrap;
        Grid.SetColumn(changeText, 1);
        grid.Children.Add(changeText);

        var observedText = CreateBoundText("Observed");
        Grid.SetColumn(observedText, 2);
        grid.Children.Add(observedText);

        var directionText = CreateDisplayText(serviceProvider, "Direction");
        Grid.SetColumn(directionText, 3);
        grid.Children.Add(directionText);

        return grid;
    }

    /// <summary>
    /// Avalonia parses the column string, where "*" shares the leftover width and a number is a
    /// fixed pixel width; the 4 px top and bottom margin spaces the rows apart.
    /// </summary>
    private static Grid CreateRowGrid(string columns, double columnSpacing)
    {
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions(columns),
            ColumnSpacing = columnSpacing,
            Margin = new Thickness(0, 4, 0, 4)
        };
    }

    private static StackPanel CreateSymbolPanel()
    {
        var panel = new StackPanel();

        var symbolText = CreateBoundText("Symbol");
        symbolText.FontWeight = FontWeight.SemiBold;
        panel.Children.Add(symbolText);

        var currencyText = CreateBoundText("Currency");
        currencyText.FontSize = 12;
        panel.Children.Add(currencyText);

        return panel;
    }

    private static TextBlock CreateBoundText(string path)
    {
        var textBlock = new TextBlock();
        // The ReflectionBinding resolves the path by name at runtime against the row's data
        // context.
        textBlock.Bind(TextBlock.TextProperty, new ReflectionBinding(path));
        return textBlock;
    }

    private static TextBlock CreateDisplayText(IServiceProvider serviceProvider, string path)
    {
        var textBlock = new TextBlock();
        var extension = new DisplayExtension { Path = path, Prefix = DisplayPrefix };
        var value = extension.ProvideValue(serviceProvider);
        // A binding result keeps the text tied to the data; any other value is set once as its
        // string, and a null result leaves Text null.
        if (value is BindingBase binding)
        {
            textBlock.Bind(TextBlock.TextProperty, binding);
        }
        else
        {
            textBlock.Text = value?.ToString();
        }
        return textBlock;
    }
}
