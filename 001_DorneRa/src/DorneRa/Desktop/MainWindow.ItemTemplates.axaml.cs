/*
 * Builds in code the controls that the main window's item templates display. A tape row is a
 * fixed-height grid with time, price and size cells, created by one shared cell helper. Other
 * builders return an empty canvas, a swatch bound to Size and Brush, and a symbol card with a
 * badge and localized text. Build_10 and Build_12 wrap a builder in a FuncDataTemplate so that
 * each item gets a new control tree.
 */
namespace DorneRa.Desktop;
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using DorneRa.Desktop.Localization;
public partial class MainWindow : Window
{
    private partial class XamlClosure_20
    {
        public static object Build_7(IServiceProvider provider)
        {
            var row = new Grid { Height = 16d };
            row.Classes.Add("tape-row");

            // The Auto columns carry SharedSizeGroup names, so in a shared size scope the time and
            // size columns line up across all rows. MaxWidth caps them at 56 and 60 pixels, so a
            // long value is scaled down instead of widening the row. The 8-pixel columns are
            // gutters, and the star column in the middle takes the remaining width.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MaxWidth = 56d, SharedSizeGroup = "TapeTime" });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8d, GridUnitType.Pixel) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8d, GridUnitType.Pixel) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MaxWidth = 60d, SharedSizeGroup = "TapeSize" });

            // The cells go into columns 0, 2 and 4, which skips the two gutter columns.
            row.Children.Add(CreateTapeCell(0, HorizontalAlignment.Left, "tape-time", "TimeText"));
            row.Children.Add(CreateTapeCell(2, HorizontalAlignment.Center, "tape-price", "PriceText"));
            row.Children.Add(CreateTapeCell(4, HorizontalAlignment.Right, "tape-size", "SizeText"));

            return row;
        }

        public static object Build_8(IServiceProvider provider)
        {
            return new Canvas();
        }

        public static object Build_9(IServiceProvider provider)
        {
            var swatch = new Border();
            // Width and Height are both bound to Size, so the swatch is always square, sized by
            // the item.
            swatch.Bind(Layoutable.WidthProperty, new ReflectionBinding("Size"));
            swatch.Bind(Layoutable.HeightProperty, new ReflectionBinding("Size"));
            swatch.Bind(Border.BackgroundProperty, new ReflectionBinding("Brush"));
            return swatch;
        }

        public static object Build_10(IServiceProvider provider)
        {
            // The lambda calls Build_11 for every item and reuses the captured provider, so no
            // controls are shared between items.
            return new FuncDataTemplate<object>((_, _) => (Control)Build_11(provider));
        }

        public static object Build_11(IServiceProvider provider)
        {
            var root = new StackPanel { Margin = new Thickness(2d) };

            var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d };
            root.Children.Add(header);

            var symbol = new TextBlock { FontWeight = FontWeight.SemiBold };
            symbol.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplaySymbol"));
            header.Children.Add(symbol);

            var badge = new Border
            {
                Padding = new Thickness(7d, 2d, 7d, 2d),
                CornerRadius = new CornerRadius(8d),
                Background = new ImmutableSolidColorBrush(0xFF204B38u),
                BorderBrush = new ImmutableSolidColorBrush(0xFF53B987u),
                BorderThickness = new Thickness(1d)
            };
            // The badge appears only while the item's IsCurrentContract is true.
            badge.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsCurrentContract"));
            header.Children.Add(badge);

            var badgeText = new TextBlock
            {
                FontSize = 10d,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(0xFF88E0B1u)
            };
            // ApplyDisplayText decides whether this text is a live binding or a fixed string,
            // depending on what DisplayExtension returns.
            ApplyDisplayText(badgeText, "CurrentContractBadge", provider);
            badge.Child = badgeText;

            var market = new TextBlock { Foreground = new ImmutableSolidColorBrush(0xFFA6B1BCu) };
            ApplyDisplayText(market, "MarketText", provider);
            root.Children.Add(market);

            var description = new TextBlock { Foreground = new ImmutableSolidColorBrush(0xFF7C8794u) };
            ApplyDisplayText(description, "Description", provider);
            root.Children.Add(description);

            return root;
        }

        public static object Build_12(IServiceProvider provider)
        {
            // This works like Build_10 but builds each item through Build_13.
            return new FuncDataTemplate<object>((_, _) => (Control)Build_13(provider));
        }

        private static Viewbox CreateTapeCell(int column, HorizontalAlignment alignment, string cellClass, string textPath)
        {
            // With Uniform and DownOnly, an 11-point text that overflows its capped column shrinks
            // to fit but is never enlarged.
            var box = new Viewbox
            {
                Stretch = Stretch.Uniform,
                StretchDirection = StretchDirection.DownOnly,
                HorizontalAlignment = alignment,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(box, column);

            var text = new TextBlock { FontSize = 11d };
            text.Classes.Add("mono");
            text.Classes.Add(cellClass);
            text.Bind(TextBlock.TextProperty, new ReflectionBinding(textPath));
            // The foreground is read from the DataContext of the nearest ItemsControl ancestor,
            // not from the item. All rows in one list therefore share the same TapeForeground.
            text.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("DataContext.TapeForeground")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            });
            box.Child = text;

            return box;
        }

        private static void ApplyDisplayText(TextBlock target, string path, IServiceProvider provider)
        {
            // If ProvideValue returns a binding, it is attached so the text keeps updating. Any
            // other value is converted with ToString and set once. A null value leaves Text null.
            var value = new DisplayExtension { Path = path }.ProvideValue(provider);
            if (value is BindingBase binding)
                target.Bind(TextBlock.TextProperty, binding);
            else
                target.Text = value?.ToString();
        }
    }
}
