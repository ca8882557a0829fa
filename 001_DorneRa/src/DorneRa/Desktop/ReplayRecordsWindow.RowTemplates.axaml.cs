/*
 * Builds the row visuals for the replay records lists in code rather than in markup. Each builder
 * takes the service provider passed to its template and returns a new control tree whose text
 * comes from properties of the row's data item. Plain values are bound through CreateBinding,
 * while labels, summaries and status go through SetDisplayText. SetDisplayText applies
 * DisplayExtension with a fixed prefix list and copes with either a binding or a fixed value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using System;

namespace DorneRa.Desktop;

public partial class ReplayRecordsWindow : Window
{
    private partial class RowTemplates
    {
        /// <summary>
        /// Lays out five columns by star weight. For example, with 619 px of content width, the
        /// four 6 px gaps leave 595 px, which split 1.35:1:1.2:1.2:1.2 (total 5.95) gives 135, 100,
        /// 120, 120 and 120 px.
        /// </summary>
        public static object BuildInstrumentRow(IServiceProvider serviceProvider)
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("1.35*,*,1.2*,1.2*,1.2*"),
                ColumnSpacing = 6.0,
                Margin = new Thickness(2.0, 5.0, 2.0, 5.0)
            };

            var label = new TextBlock();
            grid.Children.Add(label);
            // Column 0 is the default, so the label needs no Grid.SetColumn call. Its text goes
            // through the display path, unlike the numeric columns.
            SetDisplayText(label, "Label", serviceProvider);
            label.FontWeight = FontWeight.SemiBold;
            label.TextTrimming = TextTrimming.CharacterEllipsis;

            var trades = new TextBlock();
            grid.Children.Add(trades);
            Grid.SetColumn(trades, 1);
            trades.Bind(TextBlock.TextProperty, CreateBinding("Trades", serviceProvider));
            trades.FontSize = 11.0;
            trades.TextTrimming = TextTrimming.CharacterEllipsis;
            // The tooltip binds to the same path as the text, so a value cut off by the ellipsis
            // can still be read in full on hover.
            trades.Bind(ToolTip.TipProperty, CreateBinding("Trades", serviceProvider));
            trades.TextAlignment = TextAlignment.Right;

            var low = new TextBlock();
            grid.Children.Add(low);
            Grid.SetColumn(low, 2);
            low.Bind(TextBlock.TextProperty, CreateBinding("Low", serviceProvider));
            low.FontSize = 11.0;
            low.TextTrimming = TextTrimming.CharacterEllipsis;
            low.Bind(ToolTip.TipProperty, CreateBinding("Low", serviceProvider));
            low.TextAlignment = TextAlignment.Right;
            // Low and High share MutedBrush, which sets them apart from the trade count.
            low.Foreground = MutedBrush;

            var high = new TextBlock();
            grid.Children.Add(high);
            Grid.SetColumn(high, 3);
            high.Bind(TextBlock.TextProperty, CreateBinding("High", serviceProvider));
            high.FontSize = 11.0;
            high.TextTrimming = TextTrimming.CharacterEllipsis;
            high.Bind(ToolTip.TipProperty, CreateBinding("High", serviceProvider));
            high.TextAlignment = TextAlignment.Right;
            high.Foreground = MutedBrush;

            var status = new TextBlock();
            grid.Children.Add(status);
            Grid.SetColumn(status, 4);
            // The visible status text goes through DisplayExtension, but the tooltip below uses a
            // plain reflection binding to Status, so the two can differ.
            SetDisplayText(status, "Status", serviceProvider);
            status.FontSize = 11.0;
            status.TextAlignment = TextAlignment.Right;
            status.Foreground = SubtleBrush;
            status.TextTrimming = TextTrimming.CharacterEllipsis;
            status.Bind(ToolTip.TipProperty, CreateBinding("Status", serviceProvider));

            return grid;
        }

        public static object BuildTapeRow(IServiceProvider serviceProvider)
        {
            // The time column takes whatever width is left, while price and size are only as wide
            // as their text, which keeps them flush right.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                ColumnSpacing = 8.0,
                Margin = new Thickness(2.0, 2.0, 2.0, 2.0)
            };

            var time = new TextBlock();
            grid.Children.Add(time);
            time.Bind(TextBlock.TextProperty, CreateBinding("TimeText", serviceProvider));

            var price = new TextBlock();
            grid.Children.Add(price);
            Grid.SetColumn(price, 1);
            price.Bind(TextBlock.TextProperty, CreateBinding("PriceText", serviceProvider));
            price.TextAlignment = TextAlignment.Right;

            var size = new TextBlock();
            grid.Children.Add(size);
            Grid.SetColumn(size, 2);
            size.Bind(TextBlock.TextProperty, CreateBinding("SizeText", serviceProvider));
            size.TextAlignment = TextAlignment.Right;

            return grid;
        }

        /// <summary>
        /// Stacks the label above a smaller summary. The summary wraps rather than trims, so long
        /// text makes the row taller.
        /// </summary>
        public static object BuildSearchResultRow(IServiceProvider serviceProvider)
        {
            var stackPanel = new StackPanel
            {
                Margin = new Thickness(4.0, 6.0, 4.0, 6.0),
                Spacing = 3.0
            };

            var label = new TextBlock();
            stackPanel.Children.Add(label);
            SetDisplayText(label, "Label", serviceProvider);
            label.FontWeight = FontWeight.SemiBold;

            var summary = new TextBlock();
            stackPanel.Children.Add(summary);
            SetDisplayText(summary, "Summary", serviceProvider);
            summary.FontSize = 11.0;
            summary.Foreground = SubtleBrush;
            summary.TextWrapping = TextWrapping.Wrap;

            return stackPanel;
        }

        /// <summary>
        /// ProvideValue resolves the reflection binding against the template's service provider, so
        /// the path is looked up on the row item at run time.
        /// </summary>
        private static BindingBase CreateBinding(string path, IServiceProvider serviceProvider)
        {
            return new ReflectionBindingExtension(path).ProvideValue(serviceProvider);
        }

        /// <summary>
        /// Every display-path field gets the same comma-separated prefix list. The outcome is then
        /// handled whether the extension yields a binding or a fixed value.
        /// </summary>
        private static void SetDisplayText(TextBlock textBlock, string path, IServiceProvider serviceProvider)
        {
            var displayExtension = new DisplayExtension();
            displayExtension.Path = path;
            displayExtension.Prefix = "Replay_,Trade_,Shell_";
            object value = displayExtension.ProvideValue(serviceProvider);
            // A binding keeps the text live as the item changes. Any other value is set once as
            // text, and a null result leaves Text null.
            if (value is BindingBase binding)
            {
                textBlock.Bind(TextBlock.TextProperty, binding);
            }
            else
            {
                textBlock.Text = value?.ToString();
            }
        }
    }
}
