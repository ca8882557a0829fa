/*
 * Builds two item templates in code for the session desk window: a bordered task card, and a
 * four-column row for a window entry. Both bind to the item in their data context. Plain fields
 * use ReflectionBinding, which resolves property names at run time rather than checking them at
 * compile time. Fields routed through ApplyDisplayText go through DisplayExtension, always with
 * the shared prefix constant. The result is either bound or assigned as fixed text.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class SessionDeskWindow : Window
{
    private partial class XamlClosure_27
    {
        /// <summary>
        /// Every DisplayExtension call in this class receives this same prefix, so changing it
        /// affects the display-text fields of both templates at once.
        /// </summary>
        private const string DisplayPrefix = "Replay_,Shell_";

        /// <summary>
        /// Build_2 returns one card per item. The name and state go in a header grid, and the
        /// action, scope, timing, next and last texts stack beneath it, 6 pixels apart.
        /// </summary>
        public static object Build_2(IServiceProvider serviceProvider)
        {
            var card = new Border
            {
                Padding = new Thickness(12, 12, 12, 12),
                Margin = new Thickness(0, 0, 0, 8),
                BorderThickness = new Thickness(1, 1, 1, 1),
                CornerRadius = new CornerRadius(6, 6, 6, 6)
            };
            // Binding the dynamic-resource value, instead of assigning it once, lets the card's
            // brushes follow later changes to those theme resources.
            card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ThemeSurface2Brush").ProvideValue(serviceProvider));
            card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("ThemeBorderSubtleBrush").ProvideValue(serviceProvider));

            var content = new StackPanel { Spacing = 6 };
            card.Child = content;

            // The star column gives the wrapping name all the width left over. The auto column is
            // only as wide as the state text needs.
            var header = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 12
            };
            content.Children.Add(header);

            var nameText = new TextBlock
            {
                FontSize = 17,
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap
            };
            nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
            header.Children.Add(nameText);

            var stateText = new TextBlock { FontWeight = FontWeight.SemiBold };
            // Without this column index the state text would sit in column 0 on top of the name.
            Grid.SetColumn(stateText, 1);
            // The state's text comes through the display extension, while its colour binds
            // straight to StateBrush on the item.
            ApplyDisplayText(stateText, "State", serviceProvider);
            stateText.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("StateBrush"));
            header.Children.Add(stateText);

            var actionText = new TextBlock();
            ApplyDisplayText(actionText, "Action", serviceProvider);
            content.Children.Add(actionText);

            var scopeText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.75
            };
            ApplyDisplayText(scopeText, "Scope", serviceProvider);
            content.Children.Add(scopeText);

            var timingText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.75
            };
            ApplyDisplayText(timingText, "Timing", serviceProvider);
            content.Children.Add(timingText);

            var nextText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontWeight = FontWeight.SemiBold
            };
            ApplyDisplayText(nextText, "NextText", serviceProvider);
            content.Children.Add(nextText);

            var lastText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12,
                Opacity = 0.8
            };
            ApplyDisplayText(lastText, "LastText", serviceProvider);
            content.Children.Add(lastText);

            return card;
        }

        /// <summary>
        /// Build_3 returns one row with fixed pixel columns, so rows line up with each other. In a
        /// 500-pixel row, the window column gets 500 − (120 + 95 + 85) − 3 × 8 spacing = 176
        /// pixels.
        /// </summary>
        public static object Build_3(IServiceProvider serviceProvider)
        {
            var row = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(120, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(95, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(85, GridUnitType.Pixel))
                },
                ColumnSpacing = 8,
                Margin = new Thickness(0, 4, 0, 4)
            };

            // The window text keeps the default column 0, which is the star column.
            var windowText = new TextBlock { TextWrapping = TextWrapping.Wrap };
            ApplyDisplayText(windowText, "Window", serviceProvider);
            row.Children.Add(windowText);

            var sizeText = new TextBlock { TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(sizeText, 1);
            sizeText.Bind(TextBlock.TextProperty, new ReflectionBinding("Size"));
            row.Children.Add(sizeText);

            var positionText = new TextBlock { TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(positionText, 2);
            positionText.Bind(TextBlock.TextProperty, new ReflectionBinding("Position"));
            row.Children.Add(positionText);

            var displayText = new TextBlock { TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(displayText, 3);
            ApplyDisplayText(displayText, "Display", serviceProvider);
            row.Children.Add(displayText);

            return row;
        }

        /// <summary>
        /// DisplayExtension.ProvideValue can return a binding or some other value, and this handles
        /// both. A binding is attached to Text so it keeps updating. Any other value is turned into
        /// a string once and never refreshed.
        /// </summary>
        private static void ApplyDisplayText(TextBlock target, string path, IServiceProvider serviceProvider)
        {
            var value = new DisplayExtension
            {
                Path = path,
                Prefix = DisplayPrefix
            }.ProvideValue(serviceProvider);

            if (value is BindingBase binding)
            {
                target.Bind(TextBlock.TextProperty, binding);
            }
            else
            {
                // The null-conditional call leaves Text null instead of throwing when the
                // extension yields null.
                target.Text = value?.ToString();
            }
        }
    }
}
