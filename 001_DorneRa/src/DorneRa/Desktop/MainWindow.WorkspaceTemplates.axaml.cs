/*
 * Builds the main window's workspace controls in code rather than XAML: two kinds of log entry, a
 * canvas sized by its data context, icon-and-label rows, and toggle chips for card layouts. Each
 * builder creates a new control tree whose text, brushes and commands come from reflection
 * bindings, resolved by property name against the data context the control receives. Display and
 * translation text goes through ApplyValue, which binds when a markup extension returns a binding
 * and sets a plain value otherwise. The service provider is passed down so those extensions can be
 * evaluated outside XAML.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
    private static class WorkspaceTemplates
    {
        public static Control BuildSeverityEntry(IServiceProvider services)
        {
            var panel = new StackPanel { Margin = new Thickness(2, 2, 2, 2) };

            var header = new TextBlock();
            panel.Children.Add(header);
            header.Classes.Add("mono");
            // The header's colour follows the item's SeverityBrush, so each entry is tinted by its
            // own severity.
            SetDisplayText(header, "Header", services);
            header.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("SeverityBrush"));

            var message = new TextBlock();
            panel.Children.Add(message);
            SetDisplayText(message, "Message", services);
            message.TextWrapping = TextWrapping.Wrap;

            return panel;
        }

        public static IDataTemplate BuildStateEntryTemplate(IServiceProvider services)
        {
            // The item and name-scope arguments are ignored. A new panel is built for every item,
            // and the bindings inside it pick up the item through the data context.
            return new FuncDataTemplate<object>((_, _) => BuildStateEntry(services));
        }

        public static Control BuildStateEntry(IServiceProvider services)
        {
            var panel = new StackPanel { Margin = new Thickness(2, 2, 2, 2) };

            var header = new TextBlock();
            panel.Children.Add(header);
            header.Classes.Add("mono");
            SetDisplayText(header, "Header", services);
            header.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("StateBrush"));

            var detail = new TextBlock();
            panel.Children.Add(detail);
            SetDisplayText(detail, "Detail", services);
            // A fixed opaque colour set directly, so unlike the header it does not change with the
            // item.
            detail.Foreground = new ImmutableSolidColorBrush(0xFFA6B1BC);
            detail.TextWrapping = TextWrapping.Wrap;

            var message = new TextBlock();
            panel.Children.Add(message);
            SetDisplayText(message, "Message", services);
            message.TextWrapping = TextWrapping.Wrap;

            return panel;
        }

        public static Control BuildWorkspaceCanvas()
        {
            var canvas = new Canvas();
            // A Canvas does not size itself from its children, so both dimensions come from the
            // data context. This lets any surrounding scroll or layout container see the full
            // workspace extent.
            canvas.Bind(Layoutable.WidthProperty, new ReflectionBinding("WorkspaceCanvasWidth"));
            canvas.Bind(Layoutable.HeightProperty, new ReflectionBinding("WorkspaceCanvasHeight"));
            return canvas;
        }

        public static Control BuildIconLabel(IServiceProvider services)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
            };

            var icon = new Avalonia.Controls.Shapes.Path();
            panel.Children.Add(icon);
            icon.Width = 12;
            icon.Height = 12;
            // Uniform stretch scales the bound geometry to fit the 12 by 12 box without distorting
            // its aspect ratio.
            icon.Stretch = Stretch.Uniform;
            icon.Bind(Avalonia.Controls.Shapes.Path.DataProperty, new ReflectionBinding("Icon"));
            icon.StrokeThickness = 1.2;
            // The stroke is a dynamic resource reference, so the icon follows theme changes
            // instead of keeping the brush found at build time.
            icon.Bind(
                Shape.StrokeProperty,
                new DynamicResourceExtension("ThemeTextSecondaryBrush").ProvideValue(services)
            );

            var label = new TextBlock();
            panel.Children.Add(label);
            SetDisplayText(label, "Label", services);

            return panel;
        }

        public static Control BuildChipPanel()
        {
            return new WrapPanel();
        }

        public static Control BuildLayoutChip(IServiceProvider services)
        {
            var chip = new ToggleButton();
            chip.Classes.Add("layout-chip");
            // Adds the "active" style class while Active is true and removes it when Active is
            // false.
            chip.BindClass("active", new ReflectionBinding("Active"), null);
            chip.Margin = new Thickness(0, 0, 8, 6);
            ApplyValue(
                chip,
                ToolTip.TipProperty,
                new TrExtension("Shell_CardLayoutChipTip").ProvideValue(services)
            );
            // OneWay stops the toggle from writing its state back to Shown. The command bound
            // below is what changes the layout, and Shown then drives the checked state.
            chip.Bind(
                ToggleButton.IsCheckedProperty,
                new ReflectionBinding("Shown") { Mode = BindingMode.OneWay }
            );
            // The chip's data context is the layout item, so the command is taken from the
            // enclosing window's data context. The item's Id becomes the parameter.
            chip.Bind(
                Button.CommandProperty,
                new ReflectionBinding("$parent[Window].DataContext.ToggleSelectedInstrumentLayoutCommand")
            );
            chip.Bind(Button.CommandParameterProperty, new ReflectionBinding("Id"));

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
            };
            chip.Content = content;

            var icon = new TextBlock();
            content.Children.Add(icon);
            icon.Bind(TextBlock.TextProperty, new ReflectionBinding("Icon"));
            // The icon text block is hidden whenever Icon is null or empty.
            icon.Bind(
                Visual.IsVisibleProperty,
                new ReflectionBinding("Icon") { Converter = StringConverters.IsNotNullOrEmpty }
            );

            var name = new TextBlock();
            content.Children.Add(name);
            name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));

            return chip;
        }

        private static void SetDisplayText(TextBlock target, string path, IServiceProvider services)
        {
            // The display extension is evaluated against the same services as XAML would use, and
            // its result may be either a binding or a value.
            ApplyValue(target, TextBlock.TextProperty, new DisplayExtension { Path = path }.ProvideValue(services));
        }

        private static void ApplyValue(AvaloniaObject target, AvaloniaProperty property, object? value)
        {
            // A binding stays live on the property, while any other result, including null, is
            // stored once as a fixed value.
            if (value is BindingBase binding)
                target.Bind(property, binding);
            else
                target.SetValue(property, value);
        }
    }

    /// <summary>
    /// Names the pointer gesture that is under way on the events card, with None meaning no
    /// gesture.
    /// </summary>
    private enum EventsCardGesture
    {
        None,
        Move,
        Resize,
    }
}
