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
    /// Rebuilds every list from this snapshot, so each call replaces the lists instead of merging
    /// into them.
    /// </summary>
    public void Render(TradingLedgerSnapshot snapshot, string? sourceIdentity = null)
    {
        // The connection is kept so the entry ticket opens against the connection of the snapshot
        // that was actually rendered, not one that arrives later.
        _renderedConnection = snapshot.Connection;
        TradeAccounting.SetLedger(snapshot, sourceIdentity);
        TradeAccounting.RefreshPriceDisplay(); AccountDashboard.RefreshPriceDisplay();
        RenderAmendmentRisk(snapshot, sourceIdentity);
        Loc.BindExpression(StateLabel, TextBlock.TextProperty, () => TextSafety.Diagnostic(snapshot.Connection),
            "Trade_");
        Loc.BindDisplay(MessageLabel,TextBlock.TextProperty, snapshot.Message,"Trade_");
        MessageLabel.IsVisible = !string.IsNullOrWhiteSpace(snapshot.Message);
        var management = TradingManagementProjection.Project(snapshot);
        // The expander stays hidden when nothing is recorded, but its header and status text are
        // still bound.
        ManagementExpander.IsVisible = management.Count > 0;
        ManagementExpander.Header = Loc.Format("Trade_CS_Management_0_recorded_action_s_1_broker_outcom_18a19e", management.Count, management.Count(value => value.RequiresAttention));
        Loc.BindExpression(ManagementStatusLabel,TextBlock.TextProperty, () => management.Count == 0
            ? Loc.UserText.Static("Trade.CS_No_recorded_management_actions.5195edfb")
            : string.Join(Environment.NewLine, management.Select(value => TextSafety.Diagnostic($"{value.Kind.ToWire()} {value.State.ToWire()} [{value.Field}] session={value.SessionRevision:R} expected={value.ExpectedObservationVersion} observed={value.ObservedVersionAtCompletion?.ToString("R", CultureInfo.InvariantCulture) ?? "none"} contract={value.ContractKey} — {value.Message}"))), "Trade_");
        // Runs are ordered by completion time and fall back to the start time while a run is still
        // in progress. A null StrategyPaperRuns yields an empty list.
        PaperRunsList.ItemsSource = (snapshot.StrategyPaperRuns ?? Array.Empty<StrategyPaperProgress>())
            .OrderByDescending(run =>
                run.CompletedAtUtc ?? run.StartedAtUtc)
            .Select(run => new TradingDisplayText((() =>
                $"{run.State}: {TextSafety.Diagnostic(run.StrategyId)} session={run.SessionRevision:R} strategy={run.StrategyVersion} revision={run.Revision} evaluation={run.EvaluationNumber} candidates={run.CandidateCount} refusals={run.RefusalCount} — {TextSafety.Diagnostic(run.Message)}"))).ToArray();
        IntentsList.ItemsSource = snapshot.Intents.Select(value => new TradingDisplayText(() =>
            $"Phase {value.Phase} · {value.State} · {value.ClientToken} · {TextSafety.Diagnostic(value.PersistenceView.ReviewId)} · supersedes {TextSafety.Diagnostic(value.PersistenceView.SupersedesReviewId)} · {TextSafety.Diagnostic(value.Contract.Instrument.DisplayName)} {value.Contract.Side} {value.Contract.Quantity} {TextSafety.Observation(value.Contract.LimitPrice)} · {TextSafety.Diagnostic(value.LocalMessage)}")).ToArray();
        ProtectionsList.ItemsSource = snapshot.Intents.Select(value => new TradingDisplayText(() =>
            $"{value.ClientToken} · children {value.Children.ParentStop?.ClientToken ?? "none"}/{value.Children.TakeProfit?.ClientToken ?? "none"} · {value.Children.Kind} · units {TextSafety.Observation(value.ParentStop?.AttachedQuantity ?? value.TakeProfit?.AttachedQuantity)} · gate {value.Children.ExecutableOrderId?.ToString() ?? "none"} · triggers {value.Children.StopTriggered}/{value.Children.TakeProfitTriggered} · {value.Children.State}")).ToArray();
        CancellationsList.ItemsSource = snapshot.Cancellations.Select(value => new TradingDisplayText(() =>
            $"Phase {value.Phase} · {value.State} · {value.ClientToken} · {TextSafety.Identity(value.ClosureIntentJson)} · {TextSafety.Diagnostic(value.LocalMessage)}")).ToArray();
        AmendmentsList.ItemsSource = snapshot.Amendments.Select(value => new TradingDisplayText(() =>
            $"Phase {value.Phase} · {value.State} · {value.ClientToken} · {TextSafety.Identity(value.AmendmentIntentJson)} price {AmendmentNumber(value.ExpectedCurrentLimitPrice)}→{AmendmentNumber(value.RequestedLimitPrice)} qty {AmendmentNumber(value.ExpectedCurrentQuantity)}→{AmendmentNumber(value.RequestedQuantity)} · {TextSafety.Diagnostic(value.LocalMessage)}")).ToArray();
        // The source collections appear to be kept oldest first; Reverse() puts the newest entry
        // at the top of the list.
        RiskRefusalsList.ItemsSource = snapshot.RiskRejections.Reverse().Select(value => new TradingDisplayText(() =>
            $"{value.OccurredAtUtc:O} · {value.Category} / {value.Reason} · price {AmendmentNumber(value.ExpectedCurrentLimitPrice)}→{AmendmentNumber(value.RequestedLimitPrice)} · qty {AmendmentNumber(value.ExpectedCurrentQuantity)}→{AmendmentNumber(value.RequestedQuantity)} · {TextSafety.Diagnostic(value.Message)}")).ToArray();
        ReplacementStopsList.ItemsSource = snapshot.Protections.Select(value => new TradingDisplayText(() =>
            $"Phase {value.Phase} · {value.State} · {value.ClientToken} · {TextSafety.Diagnostic(value.Instrument.DisplayName)} {value.Side} qty {TextSafety.Observation(value.Quantity)} stop {TextSafety.Observation(value.LimitPrice)} · gate {value.ExecutableOrderId?.ToString() ?? "none"} · {TextSafety.Diagnostic(value.LocalMessage)}")).ToArray();
        LiquidationsList.ItemsSource = snapshot.Liquidations.Select(value => new TradingDisplayText(() => $"Phase {value.Phase} · {value.State} · {value.ClientToken} · {value.Selection} {value.Side} {value.Quantity.ToString("R", CultureInfo.InvariantCulture)} · expected {TextSafety.Observation(value.ExpectedPosition, "0")} · observed {TextSafety.Observation(value.ObservedPosition, "unknown")} · barrier {value.Barrier.Cause}/{value.Barrier.Reason} · {TextSafety.Diagnostic(value.LocalMessage)}")).ToArray();
        ScheduledClosesList.ItemsSource = snapshot.ScheduledCloses.Reverse().Select(value => new TradingDisplayText(() => $"{value.State} · {value.ClientToken} · {value.Style} · {value.ScheduledForUtc:yyyy-MM-dd HH:mm} UTC · {TextSafety.Diagnostic(value.Detail)}")).ToArray();
        // The selected key must be captured before ItemsSource is replaced, because replacing the
        // source clears the current selection.
        var selected = (OrdersList.SelectedItem as OrderRow)?.Key;
        // The total after the slash falls back to the order quantity when no fill is reported or
        // nothing remains; otherwise it is remaining plus filled. With 3 filled and 2 remaining
        // this shows 3/5, while a fully filled order of 5 shows 5/5 from the order itself.
        var rows = snapshot.Orders.Select(order => new OrderRow(order,
            $"{order.Status} · {order.Reconciliation} · #{order.Order.OrderId} {order.Order.Instrument.DisplayName} {order.Order.Side} {TextSafety.Observation(order.LastStatus?.Filled)}/{(order.LastStatus?.Remaining == 0 || order.LastStatus?.Filled == null ? order.Order.Quantity : order.LastStatus.Remaining + order.LastStatus.Filled)}"))
            .ToArray();
        OrdersList.ItemsSource = rows;
        // Restores the previous selection by key after ItemsSource is replaced; if that order is
        // no longer in the snapshot, the selection becomes null and OrderSelected shows the
        // placeholder text.
        OrdersList.SelectedItem = rows.FirstOrDefault(row => row.Key == selected);
        ExecutionsList.ItemsSource = snapshot.Executions.Reverse().Select(value => new TradingDisplayText(() =>
            $"{value.ObservedAtUtc:O} · {value.Fact} · #{value.OrderId} · {TextSafety.Diagnostic(value.Message)}")).ToArray();
        // Fees and P&L are summed only over confirmed executions, so other execution facts add
        // nothing to the totals.
        var current=snapshot.Executions.Where(row=>row.Fact==AccountLedgerFact.Confirmed).ToArray();
        // Commissions are grouped by currency and summed separately, so amounts in different
        // currencies are never added together. Executions with no commission report are skipped.
        FeesList.ItemsSource=current.Where(row=>row.Commission!=null).GroupBy(row=>row.Commission!.Currency)
            .Select(group=>new TradingDisplayText(Loc.UserText.Static($"{group.Key} commissions {group.Sum(row=>row.Commission!.Commission):R}; realized P&L {group.Sum(row=>row.Commission!.RealizedPnl):R}"))) //nosec O7.13
            .Append(new TradingDisplayText(() => Loc.UserText.Static("NRT is observed-only. It is never netted and never automatically converted."))).ToArray();
        JournalList.ItemsSource = snapshot.Journal.Reverse().Select(value => new TradingDisplayText(() => $"{value.OccurredAtUtc:O} · {value.Event} · {value.Stream} · {TextSafety.Diagnostic(value.Message)}")).ToArray();
    }

    private void OrderSelected(object? sender, SelectionChangedEventArgs e)
    {
        // The button needs both a selected order and a registered ticket callback.
        OpenEntryTicketButton.IsEnabled=_openEntryTicket is not null && OrdersList.SelectedItem is OrderRow;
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
    /// The selection is checked again here because the button state may lag behind the current
    /// selection.
    /// </summary>
    private void OpenEntryTicket(object? sender, RoutedEventArgs e) { if (OrdersList.SelectedItem is OrderRow row) _openEntryTicket?.Invoke(row.Item,_renderedConnection); }
    /// <summary>
    /// Rounds to at most four decimal places, so 0.123456m prints as "0.1235". Null prints as an em
    /// dash.
    /// </summary>
    private static string F(decimal? value) => value?.ToString("0.####", CultureInfo.InvariantCulture) ?? "—";
    /// <summary>
    /// Differs from AmendmentNumber only for null, which prints "unknown" instead of the dash.
    /// </summary>
    internal static string AmendmentNumberOrUnknown(decimal? value) => value.HasValue ? AmendmentNumber(value) : "unknown";
}
