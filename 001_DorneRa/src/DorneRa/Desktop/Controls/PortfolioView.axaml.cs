/*
 * Shows one brokerage portfolio snapshot in a user control: account state, summary values,
 * positions with market estimates, exposure groups, broker P&L rows and an event journal. Render
 * stores the snapshot in a field and then calls RenderValues and RenderBrokerPnl, which read that
 * field, so the assignment must come first. Editing the value filter re-runs only RenderValues,
 * and only once construction has finished. Selecting a position fills a detail line from that
 * row's estimate. Most labels are bound through Loc with lambdas or format keys, so their text can
 * be rebuilt later from the captured values.
 */
using Avalonia.Controls;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;

namespace DorneRa.Desktop.Controls;

public partial class PortfolioView : UserControl
{
    /// <summary>
    /// Set only at the end of the constructor, so a filter TextChanged raised during
    /// InitializeComponent does not call RenderValues.
    /// </summary>
    private bool _ready;

    /// <summary>
    /// Raised by the equity-history button handler; what happens next is up to the subscriber.
    /// </summary>
    public event EventHandler? EquityHistoryRequested;

    public void EnableEquityHistory(bool available) =>
        EquityHistoryButton.IsEnabled = available;

    private void OpenEquityHistory(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        EquityHistoryRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Holds the snapshot from the last Render call, so filter edits can rebuild the values list
    /// without a new snapshot.
    /// </summary>
    private PortfolioSnapshot _snapshot = new PortfolioSnapshot();

    public PortfolioView()
    {
        InitializeComponent();
        TradingLocalization.Attach(this);
        _ready = true;
    }

    public void Render(
        PortfolioSnapshot snapshot,
        IReadOnlyList<InstrumentRuntimeState> market,
        DateTimeOffset now,
        IReadOnlyList<PortfolioJournalEntry> journal)
    {
        _snapshot = snapshot;
        // When the portfolio is not Ready, every position is estimated against an empty market
        // list.
        if (snapshot.State != PortfolioState.Ready)
            market = [];
        StateLabel.BindExpression(
            TextBlock.TextProperty,
            () => Loc.Format("Trade_CS_0_1_values_2_positions_3_c15e46", snapshot.Account, snapshot.State, snapshot.ValuesComplete ? Loc.Text("Trade_CS_received_38428a") : Loc.Text("Trade_CS_pending_e22586"), snapshot.PositionsComplete ? Loc.Text("Trade_CS_received_38428a") : Loc.Text("Trade_CS_pending_e22586")),
            "Trade_");
        Loc.BindDisplay(MessageLabel, TextBlock.TextProperty, snapshot.Message, "Trade_");
        Loc.Bind(TimeLabel, TextBlock.TextProperty, "Trade_CS_Last_broker_data_0_snapshot_completed_1_4bd7bc", FormatTime(snapshot.LastReceivedAtUtc), FormatTime(snapshot.CompletedAtUtc));
        // Read before the rows are replaced, because the new rows are new objects and the old
        // selected item is not among them.
        var selectedKey = (PositionsList.SelectedItem as PositionRow)?.Estimate.Position.Instrument.StableKey;
        var estimates = snapshot.Positions
            .Select(position => PortfolioProjection.Estimate(position, market, now))
            .ToArray();
        var rows = estimates.Select(estimate => new PositionRow(estimate)).ToArray();
        PositionsList.ItemsSource = rows;
        // Restores the selection by instrument key; if that position is no longer held,
        // FirstOrDefault yields null and nothing is selected.
        PositionsList.SelectedItem = rows.FirstOrDefault(row => row.Estimate.Position.Instrument.StableKey == selectedKey);
        RenderValues();
        RenderBrokerPnl(now);
        // Groups positions by currency and security type; positions without a market value count
        // in the total but not in the sums.
        ExposureList.ItemsSource = estimates
            .GroupBy(item => (item.Currency, item.Position.Instrument.SecurityType))
            .Select(group =>
            {
                var valued = group.Where(item => item.MarketValue is not null).ToArray();
                // Gross sums absolute values and net sums signed values: 100 and -40 give gross
                // 140 and net 60. If no position in the group is valued, both show a dash.
                return new TradingDisplayText(() => Loc.Format("Trade_List_0_1_valued_2_3_gross_4_net_5_03c23516", group.Key.SecurityType, group.Key.Currency, valued.Length, group.Count(), Format(valued.Length == 0 ? null : valued.Sum(item => Math.Abs(item.MarketValue!.Value))), Format(valued.Length == 0 ? null : valued.Sum(item => item.MarketValue))));
            })
            .ToArray();
        // Newest entries first by Sequence; the P&L suffix is appended only when the event carries
        // a P&L, and a missing ConId is labelled as account-level.
        JournalList.ItemsSource = journal
            .OrderByDescending(entry => entry.Sequence)
            .Select(entry => new TradingDisplayText(() => $"{Loc.Format("Trade_List_0_1_yyyy_MM_dd_HH_mm_ss_UTC_2_3_4_5_6_7_8_f525c2db", entry.Sequence, entry.Event.ReceivedAtUtc, entry.Event.Kind, entry.Event.Position?.Instrument.DisplaySymbol, entry.Event.Position?.Quantity, entry.Event.Value?.Key, entry.Event.Value?.RawValue, entry.Event.Value?.Currency, entry.Event.Message)}{(entry.Event.Pnl is { } pnl ? $" · {pnl.Source} · {pnl.ConId?.ToString() ?? Loc.Text("Trade_List_account_ca20728d")} · {pnl.State} · {PnlAmounts(pnl)} · {pnl.Message}" : "")}"))
            .ToArray();
    }

    /// <summary>
    /// A null P&amp;L prints a dash for each of daily, unrealized and realized.
    /// </summary>
    private static string PnlAmounts(BrokerPnl? pnl) =>
        Loc.Format("Trade_CS_Daily_0_unrealized_1_realized_2_50a7fa", Format(pnl?.Daily), Format(pnl?.Unrealized), Format(pnl?.Realized));

    private void RenderBrokerPnl(DateTimeOffset now)
    {
        // Copied to a local so the bound lambdas keep this snapshot even after a later Render
        // replaces the field.
        var snapshot = _snapshot;
        AccountPnlLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Trade_CS_Account_276f98") + PnlAmounts(snapshot.AccountPnl), "Trade_");
        AccountPnlStatus.BindExpression(TextBlock.TextProperty, () =>
            PortfolioProjection.BrokerPnlStatus(snapshot, snapshot.AccountPnl, now) + Loc.Text("Trade_CS_IB_pnl_received_67158e") + FormatTime(snapshot.AccountPnl?.ReceivedAtUtc), "Trade_");
        var rows = snapshot.Positions
            .Select(position =>
            {
                // Matches the position's P&L by ConId; with no match, pnl is null and every amount
                // shows as a dash.
                var pnl = snapshot.PositionPnls.FirstOrDefault(item => item.ConId == position.Instrument.ConId);
                return new BrokerPnlRow(
                    Loc.Format("Trade_Readout_0_contract_1_position_quantity_2_bf8fc8d0", position.Instrument.DisplaySymbol, position.Instrument.ConId, Format(position.Quantity)),
                    PnlAmounts(pnl) + Loc.Format("Trade_Readout_broker_value_0_P_L_quantity_1_fb2f4a8f", Format(pnl?.Value), Format(pnl?.Quantity)),
                    PortfolioProjection.BrokerPnlStatus(snapshot, pnl, now),
                    Loc.Text("Trade_Readout_IB_pnlSingle_received_3b082c48") + FormatTime(pnl?.ReceivedAtUtc));
            })
            .ToArray();
        BrokerPnlList.ItemsSource = rows;
        // The count is Received entries in PositionPnls, shown against the number of held
        // positions.
        var received = snapshot.PositionPnls.Count(pnl => pnl.State == BrokerPnlState.Received);
        Loc.Bind(PnlCoverageLabel, TextBlock.TextProperty, "Trade_CS_0_1_held_positions_have_a_recorded_response_wh_8dfd41", received, rows.Length);
    }

    private void FilterChanged(object? sender, TextChangedEventArgs e)
    {
        if (_ready) RenderValues();
    }

    private void RenderValues()
    {
        var snapshot = _snapshot;
        // Summary keys act as a filter only; items appear in the snapshot's order, not this
        // array's order.
        var summaryKeys = new[] { "NetLiquidation", "TotalCashValue", "BuyingPower", "AvailableFunds", "ExcessLiquidity", "UnrealizedPnL", "RealizedPnL", "Leverage-S" };
        SummaryLabel.Text = string.Join("   ·   ", snapshot.Values
            .Where(value => summaryKeys.Contains(value.Key))
            .Select(value => $"{value.Key}: {value.RawValue} {value.Currency}"));
        // An empty join means none of the summary keys were received, so a placeholder is bound
        // instead.
        if (SummaryLabel.Text.Length == 0)
            Loc.Bind(SummaryLabel, TextBlock.TextProperty, "Trade_CS_Account_totals_are_unavailable_until_IB_provid_366f9c");
        ValuesList.ItemsSource = snapshot.Values
            .Where(value => value.Key.Contains(ValueFilter.Text ?? "", StringComparison.OrdinalIgnoreCase))
            .Select(value => new ValueRow(value.Key, value.RawValue, value.Currency, value.ReceivedAtUtc.ToString("HH:mm:ss 'UTC'")))
            .ToArray();
    }

    private void PositionSelected(object? sender, SelectionChangedEventArgs e)
    {
        // Covers a cleared selection, including after Render when the selected position has
        // disappeared.
        if (PositionsList.SelectedItem is not PositionRow row)
        {
            Loc.Bind(PositionDetail, TextBlock.TextProperty, "Trade_CS_Select_a_position_for_its_contract_source_and__d89638");
            return;
        }
        var estimate = row.Estimate;
        var instrument = estimate.Position.Instrument;
        Loc.Bind(PositionDetail, TextBlock.TextProperty, "Trade_CS_0_1_2_multiplier_3_IB_quantity_cost_received_4_e6c364", instrument.StableKey, instrument.SecurityType, instrument.Exchange, Format(estimate.Multiplier), FormatTime(estimate.Position.ReceivedAtUtc), FormatTime(estimate.PriceTimestampUtc), estimate.Status);
    }

    /// <summary>
    /// Uses invariant culture so the timestamp layout does not vary with locale; null gives the
    /// localized "unavailable" text.
    /// </summary>
    private static string FormatTime(DateTimeOffset? value) => value?.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", System.Globalization.CultureInfo.InvariantCulture) ?? Loc.Text("Trade_CS_unavailable_1d5ee3");
    /// <summary>
    /// Shows up to four decimals with trailing zeros dropped, so 12.50000 becomes "12.5"; null
    /// becomes an em dash.
    /// </summary>
    private static string Format(decimal? value) => value?.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) ?? "—";
    private sealed record ValueRow(string Key, string RawValue, string Currency, string Time);
    private sealed record BrokerPnlRow(string Title, string Amounts, string Status, string Receipt);

    /// <summary>
    /// Keeps the whole estimate so Render can read its StableKey to restore the selection, while
    /// the string properties feed the list columns.
    /// </summary>
    private sealed record PositionRow(PositionEstimate Estimate)
    {
        public string Instrument => Estimate.Position.Instrument.DisplaySymbol;
        public string Quantity => Format(Estimate.Position.Quantity);
        public string Cost => Format(Estimate.Position.AverageCost);
        public string Price => Format(Estimate.Price);
        public string Currency => Estimate.Currency;
        public string Value => Format(Estimate.MarketValue);
        public string Pnl => Format(Estimate.UnrealizedPnl);
    }
}
