/*
 * Projects a trading ledger snapshot into the trading view's lists, labels and order detail, and
 * handles order selection and opening the entry ticket. Render sets the accounting panel's ledger,
 * rebuilds every list from the snapshot and keeps the previously selected order where its key
 * still exists. The connection from the last Render is kept in a field, so OpenEntryTicket hands
 * the callback whatever connection was rendered most recently.
 */
using System;
using System.Globalization;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
namespace DorneRa.Desktop.Controls;

public partial class TradingView : UserControl
{
    /// <summary>
    /// Replaces every list's ItemsSource with fresh arrays on each call, so it can be called
    /// repeatedly for successive snapshots.
    /// </summary>
    public void Render(TradingLedgerSnapshot snapshot, string? sourceIdentity = null)
    {
        // Stored so that OpenEntryTicket later passes the same connection the displayed orders
        // came from.
        _renderedConnection = snapshot.Connection;
        TradeAccounting.SetLedger(snapshot, sourceIdentity);
        // Runs after SetLedger, so the accounting price display reflects the ledger that was just
        // set.
        TradeAccounting.RefreshPriceDisplay(); AccountDashboard.RefreshPriceDisplay();
        RenderAmendmentRisk(snapshot, sourceIdentity);
        var management = TradingManagementProjection.Project(snapshot);
        // The selected key is read here, before OrdersList gets new rows, because replacing
        // ItemsSource below would lose the current selection.
        var display = new LedgerDisplay
        {
            snapshot = snapshot, management = management, view = this,
            selected = (OrdersList.SelectedItem as OrderRow)?.Key ?? "",
            // Fees are summed only over current executions, so superseded ones add nothing to
            // the totals.
            current = snapshot.Executions.Where(RowText.IsCurrent).ToArray()
        };
        Loc.BindExpression(StateLabel, TextBlock.TextProperty, display.Summary, "Trade_");
        Loc.BindDisplay(MessageLabel,TextBlock.TextProperty, snapshot.Message,"Trade_");
        MessageLabel.IsVisible = !string.IsNullOrWhiteSpace(snapshot.Message);
        ManagementExpander.IsVisible = management.Count > 0;
        // The header shows two counts: all management entries, and those still awaiting a broker
        // outcome.
        ManagementExpander.Header = Loc.Format("Trade_CS_Management_0_recorded_action_s_1_broker_outcom_18a19e", management.Count, management.Count(RowText.AwaitingBrokerOutcome));
        Loc.BindExpression(ManagementStatusLabel,TextBlock.TextProperty, display.ManagementSummary, "Trade_");
        // Runs are ordered newest first. A null StrategyPaperRuns yields an empty list.
        PaperRunsList.ItemsSource = (snapshot.StrategyPaperRuns ?? Array.Empty<StrategyPaperProgress>())
            .OrderByDescending(RowText.PaperUpdatedAt)
            .Select(RowText.PaperProgressText).ToArray();
        IntentsList.ItemsSource = snapshot.Intents.Select(display.OrderIntentText).ToArray();
        ProtectionsList.ItemsSource = snapshot.Intents.Select(display.ProtectionText).ToArray();
        CancellationsList.ItemsSource = snapshot.Cancellations.Select(RowText.CancellationText).ToArray();
        AmendmentsList.ItemsSource = snapshot.Amendments.Select(display.AmendmentText).ToArray();
        // Rejections, scheduled closes, executions and journal entries are listed in the reverse
        // of their snapshot order, while the other lists keep snapshot order.
        RiskRefusalsList.ItemsSource = snapshot.RiskRejections.Reverse().Select(display.RejectionText).ToArray();
        ReplacementStopsList.ItemsSource = snapshot.Protections.Select(display.ProtectionIntentText).ToArray();
        LiquidationsList.ItemsSource = snapshot.Liquidations.Select(RowText.LiquidationText).ToArray();
        ScheduledClosesList.ItemsSource = snapshot.ScheduledCloses.Reverse().Select(RowText.ScheduledCloseText).ToArray();
        var rows = snapshot.Orders.Select(RowText.Row).ToArray();
        OrdersList.ItemsSource = rows;
        // Reselects the row whose key matches the one captured before the rebuild; if that order
        // is gone, FirstOrDefault yields null and nothing is selected.
        OrdersList.SelectedItem = rows.FirstOrDefault(display.IsSelected);
        ExecutionsList.ItemsSource = snapshot.Executions.Reverse().Select(display.ExecutionText).ToArray();
        // Commissions are grouped per currency with one summary line each, and the
        // pending-commission summary is always appended last, so the list is never empty.
        FeesList.ItemsSource = display.current.Where(row => row.Commission is not null).GroupBy(RowText.CommissionCurrency)
            .Select(RowText.CommissionSummary)
            .Append(new TradingDisplayText(display.PendingCommissionSummary)).ToArray();
        JournalList.ItemsSource = snapshot.Journal.Reverse().Select(RowText.JournalText).ToArray();
    }

    private void OrderSelected(object? sender, SelectionChangedEventArgs e)
    {
        // The button is enabled only when an entry-ticket callback exists and an order row is
        // selected.
        OpenEntryTicketButton.IsEnabled=_openEntryTicket is not null && OrdersList.SelectedItem is OrderRow;
        // With no order row selected, a localized prompt replaces the detail text.
        if (OrdersList.SelectedItem is not OrderRow row) {
            Loc.Bind(OrderDetail,TextBlock.TextProperty,"Trade_CS_Select_an_order_to_inspect_its_IDs_and_reconci_36ef80");
            return;
        }
        var order = row.Item; var value = order.Order;
        Loc.Bind(OrderDetail,TextBlock.TextProperty,
            "Trade_CS_Account_0_client_ID_1_order_ID_2_permanent_ID__fb724d",value.Account, value.ClientId, value.OrderId, value.PermanentId, value.ParentId,
            value.Instrument.StableKey, value.TimeInForce, value.GoodTillDate, Price(value.Instrument, value.LimitPrice),
            Price(value.Instrument, value.StopPrice), Price(value.Instrument, value.TrailingAmount),
            F(value.TrailingPercent), value.OcaGroup, value.OcaType, value.Transmit, value.OutsideRegularHours, value.OrderReference,
            F(order.LastStatus?.Filled), F(order.LastStatus?.Remaining), Price(value.Instrument, order.ExecutionAveragePrice),
            value.Instrument.Currency, order.Reconciliation);
    }
    /// <summary>
    /// Does nothing unless an order row is selected; the callback may also be null.
    /// </summary>
    private void OpenEntryTicket(object? sender, RoutedEventArgs e) { if (OrdersList.SelectedItem is OrderRow row) _openEntryTicket?.Invoke(row.Item,_renderedConnection); }
    /// <summary>
    /// Formats with up to four decimals using invariant culture, so 1.50000 becomes "1.5" and null
    /// becomes "—".
    /// </summary>
    private static string F(decimal? value) => value?.ToString("0.####", CultureInfo.InvariantCulture) ?? "—";
    /// <summary>
    /// Null yields the literal "unknown"; any other value is formatted by AmendmentNumber.
    /// </summary>
    internal static string AmendmentNumberOrUnknown(decimal? value) => value.HasValue ? AmendmentNumber(value) : "unknown";
}
