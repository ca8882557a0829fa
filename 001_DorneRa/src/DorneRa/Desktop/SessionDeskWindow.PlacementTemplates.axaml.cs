/*
 * Builds Avalonia controls in code for the session desk's list templates. A placement row lays out
 * a four-column grid: two localized labels and two cells bound to the row's data. The item
 * templates show each bound item as wrapping text. Labels are resolved through SetLocalizedText,
 * which uses a DisplayExtension built with the shared prefix.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class SessionDeskWindow : Window
{
    /// <summary>
    /// Passed unchanged as the Prefix for every label lookup in this class.
    /// </summary>
    private const string LocalizationPrefix = "Replay_,Shell_";

    private static Control BuildWindowPlacementRow(IServiceProvider services)
    {
        // The first column takes whatever width the three fixed columns (130, 100, 85) leave.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,130,100,85"),
            ColumnSpacing = 8,
            Margin = new Thickness(0, 4, 0, 4),
        };

        var windowText = new TextBlock();
        grid.Children.Add(windowText);
        SetLocalizedText(windowText, "Window", services);
        windowText.TextWrapping = TextWrapping.Wrap;

        var sizeText = new TextBlock();
        grid.Children.Add(sizeText);
        Grid.SetColumn(sizeText, 1);
        // ReflectionBinding looks up Size on the row's DataContext by reflection at runtime.
        sizeText.Bind(TextBlock.TextProperty, new ReflectionBinding("Size"));
        sizeText.TextWrapping = TextWrapping.Wrap;

        var positionText = new TextBlock();
        grid.Children.Add(positionText);
        Grid.SetColumn(positionText, 2);
        positionText.Bind(TextBlock.TextProperty, new ReflectionBinding("Position"));
        positionText.TextWrapping = TextWrapping.Wrap;

        var displayText = new TextBlock();
        grid.Children.Add(displayText);
        Grid.SetColumn(displayText, 3);
        // Unlike the other cells, this label does not wrap.
        SetLocalizedText(displayText, "Display", services);

        return grid;
    }

    private static Control BuildTextItemTemplate()
    {
        var text = new TextBlock();
        // With no path, the binding targets the DataContext itself, so each item shows its own
        // string form.
        text.Bind(TextBlock.TextProperty, new ReflectionBinding());
        text.TextWrapping = TextWrapping.Wrap;
        return text;
    }

    private static Control BuildSecondTextItemTemplate()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new ReflectionBinding());
        text.TextWrapping = TextWrapping.Wrap;
        return text;
    }

    private static void SetLocalizedText(TextBlock target, string path, IServiceProvider services)
    {
        var extension = new DisplayExtension
        {
            Path = path,
            Prefix = LocalizationPrefix,
        };

        // The result is used as a live binding if it is a BindingBase, and as fixed text
        // otherwise.
        var value = extension.ProvideValue(services);
        if (value is BindingBase binding)
        {
            target.Bind(TextBlock.TextProperty, binding);
        }
        else
        {
            // A null value leaves Text null.
            target.Text = value?.ToString();
        }
    }
}
