/*
 * Fills the trade accounting view from a report and builds its summary card in code. RenderAsync
 * rebuilds the currency and strategy filter choices from closed and open lots, restores earlier
 * selections while a flag is held, lists report issues as text rows, then awaits the analysis
 * refresh. BuildSummaryCard makes a card whose text binds by property name to its data context and
 * whose colors follow theme resources. SetText lets a markup extension result fill a text block,
 * whether it is a binding or a plain value.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System;
using Avalonia.Layout;
using Avalonia.Controls.Primitives;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Controls.Primitives;
namespace DorneRa.Desktop.Controls
{
    using System;
    using System.Threading.Tasks;
    using Avalonia;
    using Avalonia.Markup.Xaml;
    using Avalonia.Layout;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using System.Linq;
    using Avalonia.Media;
    using Avalonia.Data;
    using DorneRa.Desktop.Localization;
    using TALRIVO.Domain;
    public partial class TradeAccountingView : UserControl
    {
        private async Task RenderAsync(TradeAccountingReport report)
        {
            // Held true across the choice rebuild and cleared only after both selections are set.
            _updatingFilters = true;
            // Captured before the item sources are replaced so the same values can be selected
            // again; null stands for the "all" choice.
            var currentCurrency = (CurrencyInput.SelectedItem as FilterChoice)?.Value;
            var currentStrategy = (StrategyInput.SelectedItem as FilterChoice)?.Value;
            // The null "all" entry comes first, then distinct currencies sorted ordinally; lots in
            // EUR, USD, EUR give [All, EUR, USD].
            var currencies = new[]
            {
                new FilterChoice(null, Loc.Text("Trade_Choice_All_currencies"))
            }.Concat(report.ClosedLots.Select(l => l.Currency)
                .Concat(report.OpenLots.Select(l => l.Currency))
                .Distinct(StringComparer.Ordinal)
                .Order(StringComparer.Ordinal)
                .Select(v => new FilterChoice(v, v))).ToArray();
            // Closed lots contribute their opening strategy and open lots their strategy, so both
            // lists use strategy at opening.
            var strategies = new[]
            {
                new FilterChoice(null, Loc.Text("Trade_Choice_All_opening_strategies"))
            }.Concat(report.ClosedLots.Select(l => l.OpeningStrategy)
                .Concat(report.OpenLots.Select(l => l.Strategy))
                .Distinct(StringComparer.Ordinal)
                .Order(StringComparer.Ordinal)
                .Select(v => new FilterChoice(v, v))).ToArray();
            CurrencyInput.ItemsSource = currencies;
            // A null earlier value matches the "all" entry, because null equals null; a value no
            // longer present falls back to "all".
            CurrencyInput.SelectedItem = currencies.FirstOrDefault(item => item.Value == currentCurrency) ?? currencies[0];
            // With "all" selected and a single currency, that currency is picked. Only USD lots
            // give [All, USD], so USD is selected.
            if (currentCurrency is null && currencies.Length == 2) CurrencyInput.SelectedItem = currencies[1];
            StrategyInput.ItemsSource = strategies;
            StrategyInput.SelectedItem = strategies.FirstOrDefault(item => item.Value == currentStrategy) ?? strategies[0];
            Loc.Bind(FilterZoneLabel, TextBlock.TextProperty, "Trade_CS_Closing_dates_0_strategy_attributed_to_the_ope_d3711c", report.Configuration.ReportingTimeZoneId);
            _updatingFilters = false;
            ReportFilters.IsEnabled = true;
            // Rows are built lazily by index, each joining instrument key, execution id and
            // message with middle dots.
            IssuesRows.SetRows(report.Issues.Count,
                i =>
                    {
                        var issue = report.Issues[i];
                        return $"{issue.InstrumentKey} · {issue.ExecutionId} · {issue.Message}";
                    },
                false);
            // Awaited last, after the filter selections are final.
            await RefreshAnalysisAsync();
        }

        /// <summary>
        /// The service provider is passed to each markup extension's ProvideValue.
        /// </summary>
        private static Control BuildSummaryCard(IServiceProvider services)
        {
            var card = new Border
            {
                Width = 320,
                Padding = new Thickness(14),
                Margin = new Thickness(0, 0, 10, 10),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(7)
            };
            // Bound to resource observables, so the card follows theme changes.
            card.Bind(Border.BackgroundProperty, card.GetResourceObservable("ThemeSurface2Brush"));
            card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("ThemeBorderSubtleBrush"));

            var content = new StackPanel { Spacing = 6 };
            card.Child = content;

            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                ColumnSpacing = 10
            };
            content.Children.Add(header);

            var title = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                FontSize = 16,
                TextWrapping = TextWrapping.Wrap
            };
            SetText(title, new DisplayExtension { Path = "Title", Prefix = "Trade_" }.ProvideValue(services));
            header.Children.Add(title);

            var currency = new TextBlock();
            Grid.SetColumn(currency, 1);
            // ReflectionBinding resolves "Currency" on the card's data context at runtime.
            currency.Bind(TextBlock.TextProperty, new ReflectionBinding("Currency"));
            currency.Bind(TextBlock.ForegroundProperty, currency.GetResourceObservable("ThemeTextSecondaryBrush"));
            header.Children.Add(currency);

            var realizedLabel = new TextBlock();
            SetText(realizedLabel, new TrExtension("Trade_Realized_net_23f1fe").ProvideValue(services));
            realizedLabel.Bind(TextBlock.ForegroundProperty, realizedLabel.GetResourceObservable("ThemeTextSecondaryBrush"));
            content.Children.Add(realizedLabel);

            // Adds a wrapping line bound to the given path and returns it so callers can restyle
            // it.
            TextBlock AddLine(string path)
            {
                var line = new TextBlock { TextWrapping = TextWrapping.Wrap };
                line.Bind(TextBlock.TextProperty, new ReflectionBinding(path));
                content.Children.Add(line);
                return line;
            }

            var net = AddLine("Net");
            net.FontSize = 24;
            net.FontWeight = FontWeight.SemiBold;
            AddLine("GrossAndFees");
            AddLine("Closed").FontWeight = FontWeight.SemiBold;
            AddLine("Outcomes");
            AddLine("WinRate");
            var remaining = AddLine("Remaining");
            remaining.Bind(TextBlock.ForegroundProperty, remaining.GetResourceObservable("ThemeTextSecondaryBrush"));

            return card;
        }

        private static Panel BuildCardsPanel() => new WrapPanel();

        private static Panel BuildGroupCardsPanel() => new WrapPanel();

        /// <summary>
        /// A binding is attached to Text; any other value is set as its string or ToString result,
        /// and null leaves Text null.
        /// </summary>
        private static void SetText(TextBlock target, object? value)
        {
            if (value is BindingBase binding)
                target.Bind(TextBlock.TextProperty, binding);
            else
                target.Text = value as string ?? value?.ToString();
        }
    }
}
