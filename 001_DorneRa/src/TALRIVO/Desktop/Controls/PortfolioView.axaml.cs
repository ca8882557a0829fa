/*
 * Displays a broker portfolio snapshot: account state and timestamps, per-position valuation rows,
 * exposure grouped by currency and security type, broker P&L rows and a newest-first event
 * journal. Render stores the snapshot in _snapshot and rebuilds every list. RenderValues and
 * RenderBrokerPnl read that stored snapshot rather than taking a parameter, so before the first
 * Render they show an empty default snapshot. Editing the values filter re-runs only RenderValues.
 * The equity-history button just forwards clicks to EquityHistoryRequested, and the host enables
 * it through EnableEquityHistory.
 */
using TALRIVO.Domain;
using Avalonia.Controls;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TALRIVO.Desktop.Controls;

public partial class PortfolioView : UserControl
{
    /// <summary>
    /// Set only after InitializeComponent returns; FilterChanged checks it so a filter change
    /// raised before construction finishes does not render.
    /// </summary>
    private bool _ready;
    public event System.EventHandler? EquityHistoryRequested;
    public void EnableEquityHistory(bool available) => EquityHistoryButton.IsEnabled = available;
    private void OpenEquityHistory(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        EquityHistoryRequested?.Invoke(this, System.EventArgs.Empty);
    /// <summary>
    /// Starts as an empty snapshot so the render helpers have something to read before the first
    /// Render call.
    /// </summary>
    private PortfolioSnapshot _snapshot = new();
    public PortfolioView()
    {
        InitializeComponent();
        _ready = true;
    }
    public void Render(PortfolioSnapshot snapshot, IReadOnlyList<InstrumentRuntimeState> market, System.DateTimeOffset now, IReadOnlyList<PortfolioJournalEntry> journal)
    {
        _snapshot = snapshot;
        // Outside the Ready state the market data is discarded, so each position is still listed
        // but its estimate is computed without any instrument states.
        if (snapshot.State != PortfolioState.Ready) market = System.Array.Empty<InstrumentRuntimeState>();
        StateLabel.Text = $"{snapshot.Account} · {snapshot.State} · values {(snapshot.ValuesComplete ? "received" : "pending")} · " +
                          $"positions {(snapshot.PositionsComplete ? "received" : "pending")}";
        MessageLabel.Text = snapshot.Message;
        TimeLabel.Text = "Last broker data: " + FormatTime(snapshot.LastReceivedAtUtc) +
                         " · snapshot completed: " + FormatTime(snapshot.CompletedAtUtc);

        // The selection is captured by StableKey before ItemsSource is replaced, because the new
        // rows are new objects; if that position is gone, FirstOrDefault yields null and the
        // selection clears.
        var selectedKey = (PositionsList.SelectedItem as PositionRow)?.Estimate.Position.Instrument.StableKey;
        var estimates = snapshot.Positions
            .Select(p => TALRIVO.Application.Services.PortfolioProjection.Estimate(p, market, now)).ToArray();
        var rows = estimates.Select(estimate => new PositionRow(estimate)).ToArray();
        PositionsList.ItemsSource = rows;
        PositionsList.SelectedItem = rows.FirstOrDefault(row =>
            row.Estimate.Position.Instrument.StableKey == selectedKey);
        RenderValues();
        RenderBrokerPnl(now);
        // Only estimates with a MarketValue count toward the totals. For example, USD STK values
        // 100 and -40 plus one unvalued position give "valued 2/3 · gross 140 · net 60". A group
        // with nothing valued shows "—".
        ExposureList.ItemsSource = estimates.GroupBy(item => (item.Currency, item.Position.Instrument.SecurityType))
            .Select(group =>
            {
                var valued = group.Where(item => item.MarketValue is not null).ToArray();
                return $"{group.Key.SecurityType} · {group.Key.Currency} · valued {valued.Length}/{group.Count()} · " +
                       $"gross {Format(valued.Length == 0 ? null : valued.Sum(item => System.Math.Abs(item.MarketValue!.Value)))} · " +
                       $"net {Format(valued.Length == 0 ? null : valued.Sum(item => item.MarketValue))}";
            }).ToArray();
        // Sorted newest first by Sequence. Missing position or value fields render as empty text,
        // and the P&L suffix appears only when the event carries one, labelled "account" when it
        // has no ConId.
        JournalList.ItemsSource = journal.OrderByDescending(entry => entry.Sequence).Select(entry =>
            $"#{entry.Sequence} · {entry.Event.ReceivedAtUtc:yyyy-MM-dd HH:mm:ss} UTC · {entry.Event.Kind} · " +
            $"{entry.Event.Position?.Instrument.DisplaySymbol} {entry.Event.Position?.Quantity} {entry.Event.Value?.Key} " +
            $"{entry.Event.Value?.RawValue} {entry.Event.Value?.Currency} {entry.Event.Message}" +
            (entry.Event.Pnl is { } pnl
                ? $" · {pnl.Source} · {pnl.ConId?.ToString() ?? "account"} · {pnl.State} · {PnlAmounts(pnl)} · {pnl.Message}"
                : "")).ToArray();
    }
    private static string PnlAmounts(BrokerPnl? pnl) =>
        $"Daily {Format(pnl?.Daily)} · unrealized {Format(pnl?.Unrealized)} · realized {Format(pnl?.Realized)}";
    private void RenderBrokerPnl(System.DateTimeOffset now)
    {
        var snapshot = _snapshot;
        AccountPnlLabel.Text = "Account · " + PnlAmounts(snapshot.AccountPnl);
        AccountPnlStatus.Text = TALRIVO.Application.Services.PortfolioProjection.BrokerPnlStatus(snapshot, snapshot.AccountPnl, now) +
            " · IB pnl · received " + FormatTime(snapshot.AccountPnl?.ReceivedAtUtc);
        var rows = snapshot.Positions.Select(position =>
        {
            // Matched by contract id, taking the first match. With no match pnl is null, so the
            // amounts show "—" and the receipt shows "unavailable".
            var pnl = snapshot.PositionPnls.FirstOrDefault(item => item.ConId == position.Instrument.ConId);
            return new BrokerPnlRow(
                $"{position.Instrument.DisplaySymbol} · contract {position.Instrument.ConId} · " +
                    $"position quantity {Format(position.Quantity)}",
                PnlAmounts(pnl) + " · broker value " + Format(pnl?.Value) + " · P&L quantity " + Format(pnl?.Quantity),
                TALRIVO.Application.Services.PortfolioProjection.BrokerPnlStatus(snapshot, pnl, now),
                "IB pnlSingle · received " + FormatTime(pnl?.ReceivedAtUtc));
        }).ToArray();
        BrokerPnlList.ItemsSource = rows;
        // The numerator counts PositionPnls entries in the Received state, and the denominator is
        // the number of held positions listed above.
        var requested = snapshot.PositionPnls.Count(pnl => pnl.State == BrokerPnlState.Received);
        PnlCoverageLabel.Text = $"{requested}/{rows.Length} held positions have a recorded response, which may be partial or old. " +
            "Closed positions remain in the full journal; their last P&L is not a final realized trade result. " +
            "Refresh the account to retry failed subscriptions.";
    }
    private void FilterChanged(object? sender, Avalonia.Controls.TextChangedEventArgs e) { if (_ready) RenderValues(); }
    private void RenderValues()
    {
        var snapshot = _snapshot;
        // These keys only select entries; the summary keeps the order of snapshot.Values, not the
        // order of this array.
        var keys = new[] { "NetLiquidation", "TotalCashValue", "BuyingPower", "AvailableFunds", "ExcessLiquidity", "UnrealizedPnL", "RealizedPnL", "Leverage-S" };
        SummaryLabel.Text = string.Join("   ·   ", snapshot.Values.Where(value => keys.Contains(value.Key))
            .Select(value => $"{value.Key}: {value.RawValue} {value.Currency}"));
        // The summary is empty when none of the selected keys is present in the snapshot.
        if (SummaryLabel.Text.Length == 0)
            SummaryLabel.Text = "Account totals are unavailable until IB provides them. BASE is IB's reporting currency marker.";
        // A null filter becomes the empty string, which every key contains, so all values are
        // listed. Matching ignores case.
        ValuesList.ItemsSource = snapshot.Values.Where(value =>
                value.Key.Contains(ValueFilter.Text ?? "", System.StringComparison.OrdinalIgnoreCase))
            .Select(value => new ValueRow(value.Key, value.RawValue, value.Currency,
                value.ReceivedAtUtc.ToString("HH:mm:ss 'UTC'"))).ToArray();
    }
    private void PositionSelected(object? sender, SelectionChangedEventArgs e)
    {
        // This placeholder is also shown after a re-render clears the selection.
        if (PositionsList.SelectedItem is not PositionRow row)
        {
            PositionDetail.Text = "Select a position for its contract, source and valuation details.";
            return;
        }
        var estimate = row.Estimate;
        var position = estimate.Position;
        var instrument = position.Instrument;
        PositionDetail.Text = $"{instrument.StableKey} · {instrument.SecurityType} · {instrument.Exchange} · " +
            $"multiplier {Format(estimate.Multiplier)} · IB quantity/cost received {FormatTime(position.ReceivedAtUtc)} · " +
            $"price timestamp {FormatTime(estimate.PriceTimestampUtc)}. {estimate.Status} " +
            "Average cost is per contract, including its multiplier; this P&L estimate does not reconstruct realized trades.";
    }
    /// <summary>
    /// Times use invariant culture with a literal UTC suffix; null becomes "unavailable".
    /// </summary>
    private static string FormatTime(System.DateTimeOffset? value) => value?.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture) ?? "unavailable";
    /// <summary>
    /// Shows at most four decimals and drops trailing zeros, so 12.50000 becomes "12.5" and null
    /// becomes "—".
    /// </summary>
    private static string Format(decimal? value) => value?.ToString("0.####", CultureInfo.InvariantCulture) ?? "—";
    private sealed record ValueRow(string Key, string RawValue, string Currency, string Time);
    private sealed record BrokerPnlRow(string Title, string Amounts, string Status, string Receipt);
    /// <summary>
    /// Keeps the whole estimate for selection matching and the detail text, and exposes
    /// preformatted strings for the list columns.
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
