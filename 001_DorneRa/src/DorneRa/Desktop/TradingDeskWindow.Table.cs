/*
 * Renders the trading desk's futures panel and its sortable opportunity table from a
 * MarketOpportunitySnapshot, and handles the desk's button, selection and filter events. Column
 * order, hidden columns, widths and sort state all come from the immutable `_presentation` record;
 * header clicks replace that record, rebuild the header and re-render. Row and header grids share
 * one column definition string from NewGrid, so cells line up with headers. Selection is kept as
 * `_selectedKey`, so the details pane and the ticket buttons can resolve a row even when the list
 * has no selected item. Ticket and open actions go out through the optional `_fillTicket`,
 * `_openInstrument` and `_management` callbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Media;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using Avalonia.Interactivity;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop;

public partial class TradingDeskWindow : Window
{
    private void RenderFutures(MarketOpportunitySnapshot snapshot)
    {
        var scan = snapshot.Futures;
        Loc.BindExpression(SourceContract,  TextBlock.TextProperty, () => scan.Source is { } source ? StrategyContractSelection.Describe(source) : Loc.Text("Trade_CS_Choose_an_exact_contract_in_Market_scan_settin_de56ad"), "Trade_");
        Loc.BindExpression(BenchmarkContract, TextBlock.TextProperty, () => scan.Benchmark is { } benchmark ? StrategyContractSelection.Describe(benchmark) : Loc.Text("Trade_CS_Choose_an_exact_contract_in_Market_scan_settin_de56ad"), "Trade_");
        var sourceState = snapshot.Instruments.FirstOrDefault(state =>
            state.Instrument.StableKey == scan.Source?.StableKey);
        var benchmarkState = snapshot.Instruments.FirstOrDefault(state =>
            state.Instrument.StableKey == scan.Benchmark?.StableKey);
        // A source or benchmark contract with no matching instrument state uses the default price
        // format rather than skipping the quote.
        var sourceFormat = sourceState is null ? default : DeskPriceFormat.Resolve(sourceState).Format;
        var benchmarkFormat = benchmarkState is null ? default : DeskPriceFormat.Resolve(benchmarkState).Format;
        SourceQuote.Text = sourceFormat.Format(sourceState?.Quote?.Last);
        BenchmarkQuote.Text = benchmarkFormat.Format(benchmarkState?.Quote?.Last);
        // The progress bar counts the bars still pending before the next block completes, and the
        // label below shows the same number.
        BlockProgress.Value = scan.PendingBars;
        Loc.Bind(BlockProgressLabel, TextBlock.TextProperty,
            "Trade_CS_Next_FTF_block_0_13_positive_volume_bars_a2b0eb", scan.PendingBars);
        Loc.BindExpression(FtfStateLabel, TextBlock.TextProperty,
            () => TradingLocalization.ChoiceLabel(scan.State), "Trade_");
        FtfStateLabel.Foreground = StateBrush(scan.State);
        var decision = scan.LastDecision;
        TradingLocalization.SetText(FtfSignalLabel, TextBlock.TextProperty, () =>
        {
            // With no candidate key the label shows the scan's own message. Otherwise it shows
            // direction, state, symbol and relative gap: Direction above zero reads BUY, and zero
            // or negative reads SELL. A key with no matching instrument is shown as the raw key.
            var winner = decision?.CandidateKey;
            return winner is null
                ? TradingLocalization.Display(scan.Message)
                : Loc.Format("Trade_CS_0_1_2_relative_gap_3_points_663311",
                    decision!.Direction > 0 ? "BUY" : "SELL",
                    scan.State ==
                        MarketOpportunityState.TriggeredPendingAuthorization
                        ? Loc.Text("Trade_CS_signal_36ab4a")
                        : Loc.Text("Trade_CS_candidate_475a87") +
                          TradingLocalization.ChoiceLabel(scan.State),
                    snapshot.Instruments.FirstOrDefault(state =>
                        state.Instrument.StableKey == winner)?.Instrument.DisplaySymbol ?? winner,
                    Number(decision.RelativePercent));
        }, "Trade_");
        // Reasons go on a new line after the signal text, and only when at least one exists, so an
        // empty list adds no blank line.
        if (scan.Reasons.Count > 0) TradingLocalization.AppendText(FtfSignalLabel,
            TextBlock.TextProperty, () => "\n" + TradingLocalization.Reasons(scan.Reasons), "Trade_");
        // With no decision yet this shows a waiting message. Otherwise it lists the block window,
        // the reason, the first and last prices of both contracts in each contract's own format,
        // and AvailableAtUtc with the same time plus two minutes.
        Loc.BindExpression(FtfEvidenceLabel, TextBlock.TextProperty, () => decision is null
            ? Loc.Text("Trade_CS_Waiting_for_a_complete_live_block_restored_bar_cd13ce")
            : Loc.Format("Trade_CS_0_HH_mm_ss_1_HH_mm_ss_UTC_2_FCE_3_4_YM_5_6_Sig_dc64fd",
                decision.BlockStartUtc, decision.BlockEndUtc,
                TradingLocalization.Display(decision.Reason),
                sourceFormat.Format(decision.SourceFirst),
                sourceFormat.Format(decision.SourceLast),
                benchmarkFormat.Format(decision.BenchmarkFirst),
                benchmarkFormat.Format(decision.BenchmarkLast),
                decision.AvailableAtUtc, decision.AvailableAtUtc.AddMinutes(2)), "Trade_");
        // The futures ticket can be opened only when a ticket callback exists and the scan is
        // triggered and awaiting authorization.
        FtfTicketButton.IsEnabled = _fillTicket is not null && scan.State == MarketOpportunityState.TriggeredPendingAuthorization;
    }
    /// <summary>
    /// Stock is kept even when the saved presentation lists it as hidden, so a row always has its
    /// symbol.
    /// </summary>
    private Column[] VisibleColumns() => [.. OrderedColumns()
            .Where(c => c.Key == "Stock" || !_presentation.HiddenColumns.Contains(c.Key))];

    private IEnumerable<Column> OrderedColumns()
    {
        // Upgrades append columns to the built-in order. Stock is always shown.
        return Columns.OrderBy(c =>
        {
            // Keys in the saved order sort by their saved position. A key missing from it sorts
            // after them at 100 plus its built-in index. For example, with three saved keys, an
            // unsaved column at built-in index 5 gets 105 and lands after all three.
            var index = Array.IndexOf(_presentation.ColumnOrder, c.Key);
            return index < 0 ? 100 + Columns.ToList().IndexOf(c) : index;
        });
    }
    /// <summary>
    /// A saved width overrides the column's built-in width; otherwise the built-in width is used.
    /// </summary>
    private double ColumnWidth(Column c) => _presentation.ColumnWidths.GetValueOrDefault(c.Key, c.Width);

    /// <summary>
    /// Widths are joined as invariant-culture numbers, such as "120,80.5". Under a culture with a
    /// decimal comma, "80,5" would be split into two columns.
    /// </summary>
    private Grid NewGrid() => new() { ColumnDefinitions = new ColumnDefinitions(string.Join(",", VisibleColumns().Select(c => ColumnWidth(c).ToString(CultureInfo.InvariantCulture)))) };

    private void BuildHeader()
    {
        // `_rows` is emptied whenever the header is rebuilt, so anything cached there is built
        // again for the new column set.
        _rows.Clear();
        var columns = VisibleColumns();
        TableHeader.Children.Clear();
        TableHeader.ColumnDefinitions = NewGrid().ColumnDefinitions;
        // The table is as wide as all visible columns together plus a fixed 28, so it can scroll
        // horizontally instead of squeezing the columns.
        TableSurface.Width = columns.Sum(ColumnWidth) + 28;
        for (var i = 0; i < columns.Length; i++)
        {
            var column = columns[i];
            // The header text is bound, so the arrow follows the sort state: ↓ for descending and
            // ↑ for ascending, and only on the column being sorted.
            var header = new Button
            {
                [!ContentProperty] = Loc.ExpressionBinding(() => column.Title +
                    (_presentation.SortColumn == column.Key ? _presentation.Descending ? " ↓" : " ↑" : ""), "Trade_"),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(2, 6),
                HorizontalAlignment = HorizontalAlignment.Left,
                FontSize = 12
            };
            // Columns without a dedicated explanation fall back to their title as the tooltip.
            Loc.BindExpression(header, ToolTip.TipProperty, () => column.Key switch
            {
                "Strength" => Loc.Text("Trade_CS_Relative_Base_100_trend_New_high_New_low_badge_a511c2"),
                "Gap" => Loc.Text("Trade_CS_Legacy_range_gap_today_s_range_compared_with_t_d95ab3"),
                "Liquidity" => Loc.Text("Trade_CS_Capacity_relative_to_the_existing_liquidity_mi_7ec6ca"),
                "Trigger" => Loc.Text("Trade_CS_Context_filters_can_pass_before_a_new_relative_0a0641"),
                "Feed" => Loc.Text("Trade_CS_Green_bars_current_live_prices_Pause_frozen_pr_b7a90b"),
                "Spread" => Loc.Text("Trade_CS_Spread_cost_against_the_instrument_s_tight_spr_b6d57b"),
                "Halt" => Loc.Text("Trade_CS_Empty_when_normal_HALT_FROZEN_DELAYED_STALE_or_7fe8ce"),
                _ => column.Title
            }, "Trade_");
            header.Click += (_, _) =>
            {
                // Clicking the current sort column flips the direction. Clicking a new column
                // starts ascending, except Strength, which starts descending.
                _presentation = _presentation with
                {
                    SortColumn = column.Key,
                    Descending = _presentation.SortColumn == column.Key ? !_presentation.Descending : column.Key == "Strength"
                };
                // The header is rebuilt so the arrow moves to the clicked column; the rows are
                // then refreshed in the new order.
                BuildHeader();
                RefreshOrRender();
            };
            Grid.SetColumn(header, i);
            TableHeader.Children.Add(header);
        }
    }

    private Control BuildRow(Row row)
    {
        var grid = NewGrid();
        var columns = VisibleColumns();
        for (var i = 0; i < columns.Length; i++)
        {
            var column = columns[i];
            // A column that has a custom visual cell uses it instead of the bound text block.
            if (BuildVisualCell(columns[i].Key, row) is { } visual)
            {
                Grid.SetColumn(visual, i);
                grid.Children.Add(visual);
                continue;
            }
            var text = new TextBlock
            {
                [!TextBlock.TextProperty] = Loc.ExpressionBinding(()
                    => column.Value(row), "Trade_"),
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(2, 5),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 13
            };
            // Only the State column is coloured by the opportunity's state, and only Stock and
            // State are bold.
            if (columns[i].Key == "State") text.Foreground = StateBrush(row.Opportunity.State);
            if (columns[i].Key is "Stock" or "State") text.FontWeight = FontWeight.SemiBold;
            // The tooltip copies the text as it is when the row is built; later changes to the
            // binding do not update it.
            ToolTip.SetTip(text, text.Text);
            Grid.SetColumn(text, i);
            grid.Children.Add(text);
        }
        return grid;
    }

    private IEnumerable<Row> Sort(Row[] rows)
    {
        // An unknown sort key falls back to the first built-in column, even if that column is
        // hidden.
        var column = Columns.FirstOrDefault(c => c.Key == _presentation.SortColumn) ?? Columns[0];
        var ordered = _presentation.Descending
            ? rows.OrderByDescending(row => SortValue(column, row))
            : rows.OrderBy(row => SortValue(column, row));
        // When state order is ambiguous, strength remains a meaningful
        // deterministic tie-breaker.
        if (column.Key == "State") ordered = ordered.ThenByDescending(r => r.Opportunity.Strength);
        return ordered.ThenBy(r => r.Opportunity.Symbol, StringComparer.Ordinal);
    }

    private void RenderSelected()
    {
        // The list selection comes first. If the list has no selected item, the row is rebuilt
        // from the snapshot using the remembered key, so the details survive a re-render that
        // clears the list selection.
        var row = OpportunityList.SelectedItem as Row
                  ?? (_selectedKey is null ? null : _snapshot.Opportunities
                      .Where(o => o.InstrumentKey == _selectedKey)
                      .Select(o => new Row(o, _snapshot.Instruments.First(s => s.Instrument.StableKey == o.InstrumentKey)))
                      .FirstOrDefault());
        // Both buttons also need their callbacks. The fill button further requires the selected
        // opportunity to be triggered and awaiting authorization.
        OpenStockButton.IsEnabled = row is not null && _openInstrument is not null;
        FillTicketButton.IsEnabled = row?.Opportunity.State == MarketOpportunityState.TriggeredPendingAuthorization && _fillTicket is not null;
        Loc.BindExpression(SelectedDetails, TextBlock.TextProperty, () => row is null
            ? Loc.Text("Trade_CS_Select_a_stock_to_inspect_its_market_criteria__9d7e12")
            : row.Opportunity.Symbol + " · " + SignalCaption(row) + " · " +
              SignalReason(row) + " · " +
              (row.Opportunity.Preselected
                  ? Loc.Text("Trade_CS_context_criteria_met_c63691")
                  : Loc.Text("Trade_CS_context_criteria_not_met_ffb1e6")) + "\n" +
              TradingLocalization.Reasons(row.Opportunity.Reasons) + "\n" +
              QuoteAgeEvidence(row) + "\n" +
              Loc.Format("Trade_CS_Positive_5_second_bars_0_mean_volume_1_mean_in_6f340e",
                Number(row.Input?.Liquidity.PositiveBarCount),
                Number(row.Input?.Liquidity.MeanPositiveBarVolume),
                Number(row.Input?.Liquidity.MeanPositiveBarIntervalSeconds)) +
              Loc.Format("Trade_CS_Trigger_0_HH_mm_ss_UTC_valid_until_1_HH_mm_ss__b0e00d",
                  row.Opportunity.TriggerUtc, row.Opportunity.ValidUntilUtc) +
              Loc.Text("Trade_CS_Rule_autotrade_selection_v1_numeric_ranking_di_ea2bed"), "Trade_");
    }
    private void StockSelected(object? sender, SelectionChangedEventArgs args)
    {
        // Selection changes raised while the table is being rendered are ignored, so repopulating
        // the list neither overwrites `_selectedKey` nor opens an instrument.
        if (_rendering || OpportunityList.SelectedItem is not Row row) return;
        _selectedKey = row.Opportunity.InstrumentKey;
        RenderSelected();
        // Each user selection also opens the instrument, if an open callback is set.
        _openInstrument?.Invoke(_selectedKey);
    }

    private void OpenStock(object? sender, RoutedEventArgs args)
    {
        if (_selectedKey is string key) _openInstrument?.Invoke(key);
    }

    private void OpenSource(object? sender, RoutedEventArgs args)
    {
        if (_snapshot.Futures.Source is { } source) _openInstrument?.Invoke(source.StableKey);
    }

    private void OpenBenchmark(object? sender, RoutedEventArgs args)
    {
        if (_snapshot.Futures.Benchmark is { } benchmark) _openInstrument?.Invoke(benchmark.StableKey);
    }

    private void FillTicket(object? sender, RoutedEventArgs args)
    {
        // The latest scan snapshot is preferred when one exists, so the ticket uses the freshest
        // state and direction.
        var candidate = (_scan?.Snapshot ?? _snapshot).Opportunities
                .FirstOrDefault(o => o.InstrumentKey == _selectedKey);
        // A direction of zero gives no side, so no ticket is sent. Positive maps to Buy and
        // negative maps to Sell.
        if (candidate is null || candidate.State != MarketOpportunityState.TriggeredPendingAuthorization || candidate.Direction == 0) return;
        _fillTicket?.Invoke(candidate.InstrumentKey, candidate.Direction > 0 ? OrderDirection.Buy : OrderDirection.Sell);
    }

    private void FillFuturesTicket(object? sender, RoutedEventArgs args)
    {
        var scan = (_scan?.Snapshot ?? _snapshot).Futures;
        // The ticket needs both the triggered state and a decision that names a candidate key.
        if (scan?.State != MarketOpportunityState.TriggeredPendingAuthorization ||
            scan.LastDecision is not { CandidateKey: { } key } decision) return;
        _fillTicket?.Invoke(key, decision.Direction > 0 ? OrderDirection.Buy : OrderDirection.Sell);
    }

    private void OpenManagement(object? sender, RoutedEventArgs args) => _management?.Invoke();
    private void ViewChanged(object? sender, SelectionChangedEventArgs args)
    {
        // Only DeskTabs' own selection changes trigger a refresh. SelectionChanged is a bubbling
        // routed event, so selectors nested inside the tabs would otherwise fire it too.
        if (!_ready || _rendering || !ReferenceEquals(args.Source, DeskTabs)) return;
        Refresh();
    }

    private void FilterChanged(object? sender, RoutedEventArgs args)
    {
        if (_ready && !_rendering) RefreshOrRender();
    }

    private void RefreshOrRender()
    {
        // With no live scan, the stored snapshot is re-rendered so that filter and sort changes
        // still apply.
        if (_scan is null) { RenderSnapshot(_snapshot); return; }
        Refresh();
    }

    private void BindChoices(MarketOpportunitySnapshot snapshot)
    {
        // Only FCE-family and YM-family instruments are offered; every other instrument is left
        // out of both menus.
        var whole = snapshot.Instruments
            .Select(s => s.Instrument).Where(i => FutureTrendContractPairResolver.IsFceFamily(i) || FutureTrendContractPairResolver.IsYmFamily(i))
            .ToArray();
        // Symbols are intentionally identical in listed and continuous
        // futures products.  Never key the contract menu by symbol.
        var key = string.Join('|', whole.Select(i => i.StableKey + ":" + i.LastTradeDateOrContractMonth));
        // When the contract set is unchanged, the menus are left alone, so a refresh does not
        // reset the user's current pick.
        if (_choices == key && SourceInput.Items.Count > 0) return;
        _choices = key;
        // Each menu starts with an automatic entry, followed by contracts of that menu's family
        // only: FCE for the source and YM for the benchmark.
        SourceInput.ItemsSource = new ContractChoice[] { new ContractChoice("", "Automatic · only if unique") }
            .Concat(whole.Where(FutureTrendContractPairResolver.IsFceFamily).Select(i => new ContractChoice(i.StableKey, DorneRa.Desktop.ViewModels.StrategyContractSelection.Describe(i))))
            .ToArray();
        BenchmarkInput.ItemsSource = new ContractChoice[] { new ContractChoice("", "Automatic · only if unique") }
            .Concat(whole.Where(FutureTrendContractPairResolver.IsYmFamily).Select(i => new ContractChoice(i.StableKey, DorneRa.Desktop.ViewModels.StrategyContractSelection.Describe(i))))
            .ToArray();
        // The pick is restored from the saved setting; if no choice has that key, nothing is
        // selected.
        SourceInput.SelectedItem = SourceInput.Items.OfType<ContractChoice>()
            .FirstOrDefault(c => c.Key == snapshot.Settings.SourceKey);
        BenchmarkInput.SelectedItem = BenchmarkInput.Items.OfType<ContractChoice>()
            .FirstOrDefault(c => c.Key == snapshot.Settings.BenchmarkKey);
        LiquidityInput.Value = snapshot.Settings.LiquidityNotional;
    }
}
