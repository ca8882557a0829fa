/*
 * Builds a two-column row in code: a checkbox that selects the item, next to a stack of name,
 * description and status text. All bindings use reflection paths, so they resolve against whatever
 * data context the row is given. Description and status text come from SetDisplayText. It asks
 * DisplayExtension for the value with a "Replay_" prefix, then either binds the result or sets it
 * as fixed text.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop;

public partial class WorkstationBackupWindow : Window
{
    private static Control BuildLegacySourceRow(IServiceProvider? services)
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 10,
            Margin = new Thickness(4, 5, 4, 5),
        };
        // The tooltip shows the row item's Provenance value.
        row.Bind(ToolTip.TipProperty, new ReflectionBinding("Provenance"));

        var select = new CheckBox { VerticalAlignment = VerticalAlignment.Top };
        // TwoWay binding writes checkbox clicks back into the item's Selected value.
        select.Bind(ToggleButton.IsCheckedProperty, new ReflectionBinding("Selected") { Mode = BindingMode.TwoWay });
        select.Bind(InputElement.IsEnabledProperty, new ReflectionBinding("CanSelect"));
        row.Children.Add(select);

        var details = new StackPanel { Spacing = 3 };
        // Column 1 is the star column, so the text stack fills the remaining width and the
        // checkbox keeps its Auto width.
        Grid.SetColumn(details, 1);
        row.Children.Add(details);

        var name = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontWeight = FontWeight.SemiBold,
        };
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        details.Children.Add(name);

        var description = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
        };
        SetDisplayText(description, "Description", services);
        details.Children.Add(description);

        var status = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.75,
        };
        SetDisplayText(status, "Status", services);
        details.Children.Add(status);

        return row;
    }

    /// <summary>
    /// DisplayExtension can return either a binding or a plain value, and this method handles both.
    /// </summary>
    private static void SetDisplayText(TextBlock target, string path, IServiceProvider? services)
    {
        var value = new DisplayExtension { Path = path, Prefix = "Replay_" }.ProvideValue(services!);
        if (value is BindingBase binding)
        {
            target.Bind(TextBlock.TextProperty, binding);
        }
        else
        {
            // A null value leaves the text empty instead of throwing.
            target.Text = value?.ToString();
        }
    }
}
