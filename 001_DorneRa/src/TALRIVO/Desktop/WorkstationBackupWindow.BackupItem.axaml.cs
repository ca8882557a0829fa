/*
 * Builds in code the visual for one backup item: a two-column grid holding a checkbox and a stack
 * of wrapped text lines. Every value comes from runtime bindings by property name, so nothing
 * shows until the control gets a DataContext with matching properties.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace TALRIVO.Desktop;

public partial class WorkstationBackupWindow : Window
{
    public WorkstationBackupWindow()
    {
        InitializeComponent();
    }

    private static Control BuildBackupItem()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 10,
            Margin = new Thickness(4, 5, 4, 5)
        };
        // Binding the tooltip on the grid makes Provenance appear when hovering anywhere on the
        // row.
        grid.Bind(ToolTip.TipProperty, new ReflectionBinding("Provenance"));

        var checkBox = new CheckBox();
        grid.Children.Add(checkBox);
        // Two-way, so ticking the box writes back to the item's Selected.
        checkBox.Bind(ToggleButton.IsCheckedProperty, new ReflectionBinding("Selected") { Mode = BindingMode.TwoWay });
        checkBox.Bind(InputElement.IsEnabledProperty, new ReflectionBinding("CanSelect"));
        // Top alignment keeps the box level with the name when the text wraps onto several lines.
        checkBox.VerticalAlignment = VerticalAlignment.Top;

        var details = new StackPanel { Spacing = 3 };
        grid.Children.Add(details);
        // Column 1 is star-sized, so the text wraps within the width left after the checkbox.
        Grid.SetColumn(details, 1);

        var name = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontWeight = FontWeight.SemiBold
        };
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        details.Children.Add(name);

        var description = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12
        };
        description.Bind(TextBlock.TextProperty, new ReflectionBinding("Description"));
        details.Children.Add(description);

        var status = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.75
        };
        status.Bind(TextBlock.TextProperty, new ReflectionBinding("Status"));
        details.Children.Add(status);

        return grid;
    }
}
