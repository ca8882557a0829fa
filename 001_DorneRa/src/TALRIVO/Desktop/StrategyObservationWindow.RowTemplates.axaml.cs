/*
 * Builds the two row layouts used for list items in this window. Each method returns a new Grid
 * per call, whose text blocks get their values through ReflectionBinding by property name from the
 * row's data context. Build_1 lays out a five-column ranked row, and Build_2 a two-column row of
 * symbol and reasons. The serviceProvider argument is not used by either method.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace TALRIVO.Desktop;

public partial class StrategyObservationWindow : Window
{
    private partial class XamlClosure_24
    {
        /// <summary>
        /// The binding paths are plain strings, so renaming a property on the row object is not
        /// caught at compile time and that cell simply loses its value.
        /// </summary>
        public static object? Build_1(IServiceProvider serviceProvider)
        {
            // Only column 1 is star-sized, so it takes whatever width the four fixed columns and
            // four 8 px gaps leave. At 600 px, 30+85+50+150 = 315 plus 32 of spacing leaves 253 px
            // for the symbol column.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(30.0, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(85.0, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(50.0, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(150.0, GridUnitType.Pixel))
                },
                ColumnSpacing = 8.0,
                Margin = new Thickness(0.0, 4.0, 0.0, 4.0)
            };

            // With no Grid.SetColumn call, the rank lands in column 0, the 30 px column.
            var rank = new TextBlock();
            rank.Bind(TextBlock.TextProperty, new ReflectionBinding("Rank"));
            grid.Children.Add(rank);

            // A default StackPanel is vertical, so the currency shows beneath the symbol in the
            // same cell.
            var symbolPanel = new StackPanel();
            Grid.SetColumn(symbolPanel, 1);
            grid.Children.Add(symbolPanel);

            var symbol = new TextBlock { FontWeight = FontWeight.SemiBold };
            symbol.Bind(TextBlock.TextProperty, new ReflectionBinding("Symbol"));
            symbolPanel.Children.Add(symbol);

            var currency = new TextBlock { FontSize = 12.0, Opacity = 0.7 };
            currency.Bind(TextBlock.TextProperty, new ReflectionBinding("Currency"));
            symbolPanel.Children.Add(currency);

            // Wrapping keeps longer strength text inside the fixed 85 px column by adding lines
            // rather than clipping.
            var strength = new TextBlock { TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(strength, 2);
            strength.Bind(TextBlock.TextProperty, new ReflectionBinding("Strength"));
            grid.Children.Add(strength);

            var quantity = new TextBlock { TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(quantity, 3);
            quantity.Bind(TextBlock.TextProperty, new ReflectionBinding("Quantity"));
            grid.Children.Add(quantity);

            var admissionPanel = new StackPanel();
            Grid.SetColumn(admissionPanel, 4);
            grid.Children.Add(admissionPanel);

            var admission = new TextBlock { TextWrapping = TextWrapping.Wrap };
            admission.Bind(TextBlock.TextProperty, new ReflectionBinding("Admission"));
            admissionPanel.Children.Add(admission);

            // The markers sit under the admission text in the 150 px column, set smaller and
            // bolder so they read as a separate tag.
            var markers = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = 11.0,
                FontWeight = FontWeight.SemiBold
            };
            markers.Bind(TextBlock.TextProperty, new ReflectionBinding("Markers"));
            admissionPanel.Children.Add(markers);

            return grid;
        }

        public static object? Build_2(IServiceProvider serviceProvider)
        {
            // The star weights 1 and 2 split the width left after the 12 px gap. At 312 px, 300
            // remains, giving 100 px for the symbol and 200 px for the reasons.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(2.0, GridUnitType.Star))
                },
                ColumnSpacing = 12.0,
                Margin = new Thickness(0.0, 4.0, 0.0, 4.0)
            };

            // The panel goes to the default column 0.
            var symbolPanel = new StackPanel();
            grid.Children.Add(symbolPanel);

            var symbol = new TextBlock { FontWeight = FontWeight.SemiBold };
            symbol.Bind(TextBlock.TextProperty, new ReflectionBinding("Symbol"));
            symbolPanel.Children.Add(symbol);

            var currency = new TextBlock { FontSize = 12.0, Opacity = 0.7 };
            currency.Bind(TextBlock.TextProperty, new ReflectionBinding("Currency"));
            symbolPanel.Children.Add(currency);

            // Wrapping lets long reasons grow the row's height instead of running past the wider
            // second column.
            var reasons = new TextBlock { TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(reasons, 1);
            reasons.Bind(TextBlock.TextProperty, new ReflectionBinding("Reasons"));
            grid.Children.Add(reasons);

            return grid;
        }
    }
}
