/*
 * Supplies the trading desk grid with sort keys, rows and a selection summary, and runs a modal
 * dialog for choosing which columns show, how wide they are and in what order. SortValue maps each
 * known column key to a comparable value and falls back to the column's own value function for the
 * rest. The dialog edits local copies of the order, the hidden set and the widths, and rebuilds
 * its list after every move. Only the Apply button writes those copies back into _presentation,
 * then rebuilds the header and re-renders, so closing the dialog any other way discards the edits.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

public partial class TradingDeskWindow : Window
{
    /// <summary>
    /// Known keys read the opportunity, the quote or the liquidity input; when any link is null the
    /// key becomes decimal.MinValue, so rows without data gather at the low end of an ascending
    /// sort.
    /// </summary>
    private object SortValue(Column column, Row row)
    {
        switch (column.Key)
        {
            case "State":
                // State is ranked by urgency rather than by enum value: a pending trigger sorts as 0 and
                // Rejected as 4. Any other state gets 5 and lands after all the known ones.
                return row.Opportunity.State switch
                {
                    MarketOpportunityState.TriggeredPendingAuthorization => 0,
                    MarketOpportunityState.Candidate => 1,
                    MarketOpportunityState.WaitingForTrigger => 2,
                    MarketOpportunityState.Triggered => 3,
                    MarketOpportunityState.Rejected => 4,
                    _ => 5
                };
            case "Strength":
                return row.Opportunity.Strength ?? decimal.MinValue;
            case "Gap":
                // Gap is worked out for the snapshot time and sorted by its State.
                return MarketAnalysisService.ReadLegacyGap(row.Runtime, _snapshot.AsOfUtc).State;
            case "Last":
                return row.Quote?.Last ?? decimal.MinValue;
            case "Minute":
                return row.Input?.Liquidity.LastCompletedMinuteVolume ?? decimal.MinValue;
            case "Liquidity":
                // Liquidity sorts by the minimum multiple computed against the configured notional
                // from the settings.
                return MarketLiquidityReadout.Read(row.Input, _snapshot.Settings.LiquidityNotional)
                    .MinimumMultiple ?? decimal.MinValue;
            case "Change":
                return Change(row.Quote?.Last, row.Quote?.PreviousClose) ?? decimal.MinValue;
            case "FromOpen":
                return Change(row.Quote?.Last, row.Quote?.Open) ?? decimal.MinValue;
            case "Spread":
                // Spread reuses Change with Ask in place of the last price and Bid in place of the
                // reference.
                return Change(row.Quote?.Ask, row.Quote?.Bid) ?? decimal.MinValue;
            case "MeanVolume":
                return row.Input?.Liquidity.MeanPositiveBarVolume ?? decimal.MinValue;
            case "Interval":
                return row.Input?.Liquidity.MeanPositiveBarIntervalSeconds ?? decimal.MinValue;
            case "BidSize":
                return row.Quote?.BidSize ?? decimal.MinValue;
            case "AskSize":
                return row.Quote?.AskSize ?? decimal.MinValue;
            case "Bid":
                return row.Quote?.Bid ?? decimal.MinValue;
            case "Ask":
                return row.Quote?.Ask ?? decimal.MinValue;
            // The shortable share count is used when present; without it the key falls back to
            // Shortable, then to decimal.MinValue.
            case "Short":
                return row.Quote?.ShortableShares is long shares
                    ? shares
                    : row.Quote?.Shortable ?? decimal.MinValue;
            case "Open":
                return row.Quote?.Open ?? decimal.MinValue;
            case "Close":
                return row.Quote?.PreviousClose ?? decimal.MinValue;
            case "PriceHigh":
                return row.Quote?.SessionHigh ?? decimal.MinValue;
            case "PriceLow":
                return row.Quote?.SessionLow ?? decimal.MinValue;
            // Columns with no entry here sort by the value they display.
            default:
                return column.Value(row);
        }
    }

    private bool IsSelectedOpportunity(MarketOpportunity o) => o.InstrumentKey == _selectedKey;

    /// <summary>
    /// First throws if the snapshot holds no instrument with the opportunity's key, so each
    /// opportunity must arrive with its instrument in the same snapshot.
    /// </summary>
    private Row CreateRow(MarketOpportunity o) =>
        new(o, _snapshot.Instruments.First(s => s.Instrument.StableKey == o.InstrumentKey));

    /// <summary>
    /// A null row yields the prompt text; otherwise the summary, reasons, quote age, liquidity
    /// figures, trigger window and rule note are joined in that order.
    /// </summary>
    private string DescribeSelection(Row? row)
    {
        if (row is not null)
        {
            string summary = $"{row.Opportunity.Symbol} · {SignalCaption(row)} · {SignalReason(row)} · {(row.Opportunity.Preselected ? Loc.Text("Trade_CS_context_criteria_met_c63691") : Loc.Text("Trade_CS_context_criteria_not_met_ffb1e6"))}\n{TradingLocalization.Reasons(row.Opportunity.Reasons, " · ")}\n{QuoteAgeEvidence(row)}\n";
            return string.Concat(summary,
                Loc.Format("Trade_CS_Positive_5_second_bars_0_mean_volume_1_mean_in_6f340e",
                    Number(row.Input?.Liquidity.PositiveBarCount),
                    Number(row.Input?.Liquidity.MeanPositiveBarVolume),
                    Number(row.Input?.Liquidity.MeanPositiveBarIntervalSeconds)),
                Loc.Format("Trade_CS_Trigger_0_HH_mm_ss_UTC_valid_until_1_HH_mm_ss__b0e00d",
                    row.Opportunity.TriggerUtc, row.Opportunity.ValidUntilUtc),
                Loc.Text("Trade_CS_Rule_autotrade_selection_v1_numeric_ranking_di_ea2bed"));
        }
        return Loc.Text("Trade_CS_Select_a_stock_to_inspect_its_market_criteria__9d7e12");
    }

    /// <summary>
    /// This is an event handler, so it is async void and awaits the modal dialog.
    /// </summary>
    private async void ConfigureTradingColumns(object? sender,
                                               Avalonia.Interactivity.RoutedEventArgs? e)
    {
        StackPanel list = new() { Spacing = 6 };
        Window dialog = new()
        {
            [!Window.TitleProperty] = Loc.Binding("Trade_CS_Trading_columns_a113d4"),
            Width = 640, Height = 680, MinWidth = 540,
            RequestedThemeVariant = ActualThemeVariant,
            Background = Background, Foreground = Foreground,
            Content = new ScrollViewer { Content = new StackPanel
            {
                Spacing = 8, Margin = new Thickness(18),
                Children =
                {
                    new TextBlock { [!TextBlock.TextProperty] = Loc.Binding(
                        "Trade_CS_Show_resize_and_reorder_columns_Stock_remains__88516c"),
                        TextWrapping = TextWrapping.Wrap },
                    new Button { [!ContentControl.ContentProperty] = Loc.Binding(
                        "Trade_CS_Apply_columns_ef5415"),
                        HorizontalAlignment = HorizontalAlignment.Right },
                    list
                }
            } }
        };
        // The order, the hidden set and the widths are copies, so edits leave _presentation
        // untouched until Apply.
        List<string> order = OrderedColumns().Select(c => c.Key).ToList();
        HashSet<string> hidden = new(_presentation.HiddenColumns, StringComparer.Ordinal);
        Dictionary<string, double> widths = new(_presentation.ColumnWidths);

        // Rebuild recreates every row from the current order, which keeps the enabled state of the
        // up and down buttons in line with each key's new position.
        void Rebuild()
        {
            list.Children.Clear();
            // It loops over a ToArray copy of the order, so the loop does not walk the live list.
            foreach (string key in order.ToArray())
            {
                // Single throws if the key is missing from Columns or appears there twice.
                Column column = Columns.Single(c => c.Key == key);
                Grid row = new()
                {
                    ColumnDefinitions = new("*,150,Auto,Auto"), ColumnSpacing = 8
                };
                // The Stock box is disabled, so Stock can't be hidden here.
                CheckBox toggle = new()
                {
                    [!ContentControl.ContentProperty] = Loc.ExpressionBinding(() =>
                        column.Title, "Trade_"),
                    IsChecked = !hidden.Contains(key),
                    IsEnabled = key != "Stock"
                };
                toggle.IsCheckedChanged += (_, _) => { if (toggle.IsChecked == true) { hidden.Remove(key); } else { hidden.Add(key); } };
                // Widths run from 55 to 500 in steps of 5 and start at the stored width or the
                // column's default.
                NumericUpDown width = new()
                {
                    Minimum = 55, Maximum = 500,
                    Value = widths.GetValueOrDefault(key, column.Width).ToDecimal(),
                    Increment = 5
                };
                // A cleared box stores the column's default width rather than nothing.
                width.ValueChanged += (_, _) => widths[key] =
                    (width.Value ?? column.Width.ToDecimal()).ToDouble();
                Button up = new() { Content = "↑", IsEnabled = order.IndexOf(key) > 0 };
                Button down = new() { Content = "↓", IsEnabled = order.IndexOf(key) < order.Count - 1 };
                // For example, pressing down on A in [A,B,C] gives old 0; removing A leaves [B,C]
                // and inserting at 1 gives [B,A,C]. Buttons are disabled at the ends, so the index
                // stays in range.
                void UpdateOrder(int delta)
                {
                    int old = order.IndexOf(key);
                    order.RemoveAt(old);
                    order.Insert(old + delta, key);
                    Rebuild();
                }
                up.Click += (_, _) => UpdateOrder(-1);
                down.Click += (_, _) => UpdateOrder(1);
                row.Children.Add(toggle);
                Grid.SetColumn(width, 1); row.Children.Add(width);
                Grid.SetColumn(up, 2); row.Children.Add(up);
                Grid.SetColumn(down, 3); row.Children.Add(down);
                list.Children.Add(row);
            }
        }

        // The first direct Button child of the inner panel is Apply, because the up and down
        // buttons sit inside the row grids.
        Rebuild();
        ((StackPanel)((ScrollViewer)dialog.Content!).Content!)
            .Children.OfType<Button>().First().Click += (_, _) =>
        {
            // Stock is filtered out of the hidden list once more, and the widths dictionary is
            // handed over as it is.
            _presentation = _presentation with
            {
                ColumnOrder = order.ToArray(),
                HiddenColumns = hidden.Where(k => k != "Stock").ToArray(),
                ColumnWidths = widths
            };
            // The header is rebuilt before rendering so the new columns are in place before the
            // rows are drawn.
            BuildHeader();
            RefreshOrRender();
            dialog.Close();
        };
        await dialog.ShowDialog(this);
    }
}
