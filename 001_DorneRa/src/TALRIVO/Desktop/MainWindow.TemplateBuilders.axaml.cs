/*
 * Builds the visual trees for the main window's item templates in code. Each builder returns a
 * fresh, unparented control whose properties are bound by name to the item that becomes its
 * DataContext. These bindings go through ReflectionBinding, so the names Label, Brush, IsPulsing,
 * State and Name are looked up on the item at run time. If an item type renames one of them, the
 * compiler does not catch it and that part of the template simply shows no value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace TALRIVO.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// Each call returns a new control, so a template can call the same builder once per item
    /// without sharing controls between rows.
    /// </summary>
    private static class TemplateBuilders
    {
        public static Control BuildLabelText()
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new ReflectionBinding("Label"));
            return text;
        }

        /// <summary>
        /// Lays a row out in three columns: a fixed 14-pixel status dot, the label taking all
        /// remaining width, and the state text sized to its content at the far right, with 7 pixels
        /// between columns.
        /// </summary>
        public static Control BuildFeedRow()
        {
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(14, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                },
                ColumnSpacing = 7,
                Height = 22,
            };

            // A 14 by 14 cell that stacks two centred circles. The 11-pixel halo is added first
            // and the 7-pixel dot second, so the dot draws on top of the halo.
            var dotHost = new Grid
            {
                Width = 14,
                Height = 14,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(dotHost, 0);
            row.Children.Add(dotHost);

            var halo = new Border
            {
                Width = 11,
                Height = 11,
                CornerRadius = new CornerRadius(5.5),
                Opacity = 0.22,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            halo.Bind(Border.BackgroundProperty, new ReflectionBinding("Brush"));
            // The faint halo ring appears only while the item reports IsPulsing as true.
            halo.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsPulsing"));
            dotHost.Children.Add(halo);

            var dot = new Border
            {
                Width = 7,
                Height = 7,
                CornerRadius = new CornerRadius(3.5),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            dot.Bind(Border.BackgroundProperty, new ReflectionBinding("Brush"));
            dot.Classes.Add("feed-dot");
            // Adds the "pulsing" class while IsPulsing is true and removes it otherwise, so styles
            // can pick out the dot in that state alongside its fixed "feed-dot" class.
            dot.BindClass("pulsing", new ReflectionBinding("IsPulsing"), null);
            dotHost.Children.Add(dot);

            var label = new TextBlock
            {
                Foreground = new ImmutableSolidColorBrush(4291351260),
                FontSize = 12,
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(label, 1);
            label.Bind(TextBlock.TextProperty, new ReflectionBinding("Label"));
            row.Children.Add(label);

            var state = new TextBlock
            {
                Foreground = new ImmutableSolidColorBrush(4287865006),
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(state, 2);
            state.Bind(TextBlock.TextProperty, new ReflectionBinding("State"));
            row.Children.Add(state);

            return row;
        }

        /// <summary>
        /// Every preset gets the same 104 by 34 cell, and cells wrap onto a new line once the
        /// panel's width is used up.
        /// </summary>
        public static Control BuildPresetPanel()
        {
            return new WrapPanel
            {
                Orientation = Orientation.Horizontal,
                ItemWidth = 104,
                ItemHeight = 34,
            };
        }

        public static Control BuildPresetButton()
        {
            var button = new Button();
            button.Classes.Add("settings-tab");
            button.Bind(ContentControl.ContentProperty, new ReflectionBinding("Label"));
            // The button's DataContext is the preset item, so the command is fetched from the
            // element named RootWindow and its DataContext instead.
            button.Bind(Button.CommandProperty, new ReflectionBinding("#RootWindow.DataContext.ApplyAppearancePresetCommand"));
            // A binding with no path yields the DataContext itself, so the whole preset item
            // becomes the command parameter.
            button.Bind(Button.CommandParameterProperty, new ReflectionBinding());
            return button;
        }

        public static Control BuildSecondaryLabelText()
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new ReflectionBinding("Label"));
            return text;
        }

        public static Control BuildTertiaryLabelText()
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new ReflectionBinding("Label"));
            return text;
        }

        /// <summary>
        /// Same as the label builders, but reads Name instead of Label.
        /// </summary>
        public static Control BuildNameText()
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
            return text;
        }
    }
}
