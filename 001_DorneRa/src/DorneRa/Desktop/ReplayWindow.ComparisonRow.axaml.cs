/*
 * Builds one row of a comparison table as a five-column Avalonia grid: four wrapping cells bound
 * by reflection to Name, Left, Right and Difference, plus a dimmed unit cell filled from a
 * DisplayExtension with the Unit path and DisplayPrefix.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
    private static Control BuildComparisonRow(IServiceProvider serviceProvider)
    {
        // Only the first column stretches; the other four keep fixed pixel widths.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,130,130,130,160"),
            ColumnSpacing = 10d,
            Margin = new Thickness(0d, 4d, 0d, 4d)
        };

        row.Children.Add(CreateBoundCell("Name", 0));
        row.Children.Add(CreateBoundCell("Left", 1));
        row.Children.Add(CreateBoundCell("Right", 2));
        row.Children.Add(CreateBoundCell("Difference", 3));

        var unitText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.7
        };
        Grid.SetColumn(unitText, 4);
        var display = new DisplayExtension
        {
            Path = "Unit",
            Prefix = DisplayPrefix
        };
        var unit = display.ProvideValue(serviceProvider);
        // A binding result is bound live; any other result is set once as text, and a null result
        // leaves no text.
        if (unit is BindingBase unitBinding)
            unitText.Bind(TextBlock.TextProperty, unitBinding);
        else
            unitText.Text = unit as string ?? unit?.ToString();
        row.Children.Add(unitText);

        return row;
    }

    private static TextBlock CreateBoundCell(string path, int column)
    {
        var cell = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap
        };
        Grid.SetColumn(cell, column);
        // The path is resolved against the DataContext at runtime and is not checked at compile
        // time.
        cell.Bind(TextBlock.TextProperty, new ReflectionBinding(path));
        return cell;
    }
}

/// <summary>
/// Record equality compares ProtectedFiles by reference, not by its contents.
/// </summary>
public sealed record ReplayBundleLibrary(
    string Directory,
    string BundleDirectory,
    IReadOnlyList<string> ProtectedFiles);
