/*
 * Fills a trading dashboard from one ledger snapshot by turning each snapshot collection into
 * display strings, and lets the user open an entry ticket for a selected order. Render is the
 * entry point: it stores the snapshot's connection, hands the snapshot to the accounting and
 * amendment-risk views, then replaces the ItemsSource of every list. Selecting an order fills the
 * detail text and enables the ticket button. OpenEntryTicket then passes the selected order and
 * the connection from the most recent Render to the callback. Two invariant-culture number
 * formatters keep decimal output the same under any locale.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using TALRIVO.Domain;
using TALRIVO.Application.Services;
using System;
using System.Globalization;
using System.Linq;

namespace TALRIVO.Desktop.Controls;

public partial class TradingView : UserControl
{
    /// <summary>
    /// Each call rebuilds every list as a new array from the given snapshot, so nothing from the
    /// previous render survives apart from the order selection, which is restored by key.
    /// </summary>
    public void Render(TradingLedgerSnapshot snapshot, string? sourceIdentity=null)
    {
        // The connection is kept so a later entry-ticket request is tied to the snapshot currently
        // on screen, not to one that arrives afterwards.
        _renderedConnection = snapshot.Connection;
        // The optional source identity is passed unchanged to both the accounting view and the
        // amendment-risk rendering.
        TradeAccounting.SetLedger(snapshot,sourceIdentity);
        RenderAmendmentRisk(snapshot,sourceIdentity);
        // Each completeness flag reads "received" or "pending", so a partly loaded ledger shows
        // which broker feeds are still missing.
        StateLabel.Text=snapshot.Account+" · "+snapshot.State+" · open orders "+(snapshot.OpenOrdersComplete?"received":"pending")+" · completed orders "+(snapshot.CompletedOrdersComplete?"received":"pending")+" · executions "+(snapshot.ExecutionsComplete?"received":"pending");
        // The message label is hidden when the message is null, empty or whitespace, so no blank
        // row takes up space.
        MessageLabel.Text=snapshot.Message;MessageLabel.IsVisible=!string.IsNullOrWhiteSpace(snapshot.Message);
        // The management projection is computed once and reused for the expander header, its
        // visibility and the status text.
        var management=TradingManagementProjection.Project(snapshot);
        ManagementExpander.IsVisible=management.Count>0;
        // The unconfirmed count covers all recorded actions, not only the four shown below.
        ManagementExpander.Header="Management · "+management.Count+" recorded action(s) · "+management.Count(static x=>!x.ConfirmedByBroker)+" broker outcome(s) not confirmed";
        // At most four actions are listed, in the order the projection returns them; an empty
        // projection gets a fixed explanatory sentence instead.
        ManagementStatusLabel.Text=management.Count==0?"Management status: no cancellation, amendment, liquidation or replacement-protection action is recorded.":"Management status (latest actions; details remain in History):\n"+string.Join("\n",management.Take(4).Select(static x=>x.Text));
        // This is the only collection given a null guard; runs are sorted newest CreatedUtc first,
        // and a run with no IntentId shows "waiting" instead of record state and IDs.
        PaperRunsList.ItemsSource=(snapshot.StrategyPaperRuns??Array.Empty<StrategyPaperProgress>()).OrderByDescending(static x=>x.CreatedUtc).Select(static x=>x.Paper.Name+" · "+(x.Paper.Enabled?"start allowed":"start stopped")+" → "+(x.IntentId is null?"waiting":$"{x.RecordState} {x.IntentId} / {x.ClientId}")+$" plan {x.Plan} · "+x.State+" · "+x.DetailMessage).ToArray();
        // A quantity of exactly 1 reads "1 share"; any other value, such as 2.5, is written in
        // invariant culture as "2.5 shares".
        IntentsList.ItemsSource=snapshot.Intents.Select(static x=>$"{x.StrategyName} · {x.ClientId} · {x.Account} · {x.ContractDescription} · {x.Side} {(x.Quantity==1m?"1 share":x.Quantity.ToString(CultureInfo.InvariantCulture)+" shares")} @ {x.LimitPrice} · net {LedgerFormat.Money(x.EstimatedNetAmountAfterResidual)} remaining {LedgerFormat.Money(x.ResidualBalanceAfter)} · {x.State}").ToArray();
        // With protection mode None the row reads "entry only" and shows no stop price or
        // protection details; otherwise the order IDs and message are appended only when present.
        ProtectionsList.ItemsSource=snapshot.Intents.Select(x=>x.StrategyName+" · "+x.ClientId+" · "+(x.ProtectionMode==OrderProtectionMode.None?"entry only":x.ProtectionMode+" stop "+F(x.StopLossPrice))+" · "+(x.ProtectionMode==OrderProtectionMode.None?"No stop protection was requested for this entry.":x.ProtectionState+(x.ProtectionOrderId==null?"":" · order "+x.ProtectionOrderId+" / "+x.ProtectionClientId)+(x.ProtectionMessage==null?"":" · "+x.ProtectionMessage)+" (audited only; replacements remain parked)")).ToArray();
        // The broker status is appended after a slash only when it is not null.
        CancellationsList.ItemsSource=snapshot.Cancellations.Select(static x=>x.ClientId+" · "+x.State+(x.BrokerStatus==null?"":" / "+x.BrokerStatus)+" · "+x.Message).ToArray();
        // Sent and broker values are shown side by side so a difference between the requested and
        // accepted quantity or limit price is visible; missing numbers print as an em dash.
        AmendmentsList.ItemsSource=snapshot.Amendments.Select(static x=>$"{x.ClientId} · {x.State}/{x.BrokerStatus??"no broker status"} · client {x.AmendmentClientId} · Sent {AmendmentNumber(x.SentQuantity)} @ {AmendmentNumber(x.SentLimitPrice)} → Broker {AmendmentNumber(x.BrokerQuantity)} @ {AmendmentNumber(x.BrokerLimitPrice)} · {x.Provenance}{(x.Message==null?"":" · "+x.Message)}").ToArray();
        // Rows are shown in reverse of their stored order; a missing limit prints "unknown" and a
        // missing reference prints "unavailable" instead of a dash.
        RiskRefusalsList.ItemsSource=snapshot.RiskRejections.Reverse().Select(static x=>$"{x.ClientId} · {x.Reason} · limit {(x.LimitPrice is null?"unknown":AmendmentNumber(x.LimitPrice))} × {AmendmentNumber(x.Quantity)} · reference {(x.ReferencePrice is null?"unavailable":AmendmentNumber(x.ReferencePrice))} · maximum {AmendmentNumber(x.MaximumBrokerQuantity)} · {x.BrokerState}/{x.BrokerStatus??"no status"} · {x.Message}").ToArray();
        // Each optional block (basis, replacement source, safety review, route, message) is
        // appended only when its leading field is non-null, so sparse records stay short.
        ReplacementStopsList.ItemsSource=snapshot.Protections.Select(static x=>
            $"{x.Role} · {x.ClientId} · protects {x.ParentClientId} · state {x.State}/{x.BrokerStatus??"none"} · stop {AmendmentNumber(x.StopPrice)} · stop/limit {AmendmentNumber(x.StopLimitPrice)} {x.Instrument.Currency} · position effect {x.PositionEffect} · exchange {x.Instrument.PrimaryExchange} · filled {AmendmentNumber(x.FilledQuantity)} · remaining {AmendmentNumber(x.RemainingQuantity)}" +
            (x.BasisRevision==null?"":$" · basis revision {x.BasisRevision}" + (x.BasisUpdatedUtc==null?"":$" recorded {x.BasisUpdatedUtc:O}") + (string.IsNullOrWhiteSpace(x.BasisSource)?"":$" · basis {x.BasisSource}") + (x.PriorProtectionClientId==null?"":$" · prior {x.PriorProtectionClientId}")) +
            (x.ReplacementSourceRevision==null?"":$" · source revision {x.ReplacementSourceRevision} recorded {x.ReplacementSourceUpdatedUtc:O} {x.ReplacementSourceAccount} {x.ReplacementSourceInstrument} lot {AmendmentNumber(x.ReplacementSourceLotSize)} filled {AmendmentNumber(x.ReplacementSourceFilledQuantity)} remaining {AmendmentNumber(x.ReplacementSourceRemainingQuantity)} {x.ReplacementSourceBasisSource} review {x.ReplacementReviewIdentity} {x.ReplacementReviewIntention}/{x.ReplacementReviewConsistency}{(x.ReplacementReviewFindings==null?"":" · "+x.ReplacementReviewFindings)}") +
            (x.ProtectionSafetyReview==null?"":$" · protection review {x.ProtectionSafetyReview.SnapshotRevision} {x.ProtectionSafetyReview.Outcome} open {x.ProtectionSafetyReview.ActiveProtectiveStopQuantity:0.############################} needed {x.ProtectionSafetyReview.AdditionalProtectiveQuantity:0.############################} at {x.ProtectionSafetyReview.ProtectiveStopPrice:0.####} {x.ProtectionSafetyReview.BrokerInformation} {x.ProtectionSafetyReview.Message}") +
            (x.Route==null?"":$" · route {x.Route.Mode} {x.Route.SmartRouting} / {(x.Route.PrimaryExchange is null?"unset":x.Route.PrimaryExchange)} · warning {x.Route.Warning}") +
            (x.Message==null?"":" · "+x.Message)).ToArray();
        // Unlike replacement stops, a missing route is stated explicitly as "route not recorded",
        // and missing trading class or multiplier print "unset".
        LiquidationsList.ItemsSource=snapshot.Liquidations.Select(static x=>$"{x.ClientId} · {x.State}/{x.BrokerStatus??"none"} · {x.Instrument.StableKey} {x.Instrument.PrimaryExchange}/{(x.Instrument.TradingClass??"unset")}/{(x.Instrument.Multiplier??"unset")} · {x.Side} {F(x.Quantity)} · filled {F(x.FilledQuantity)} · remaining {F(x.RemainingQuantity)} · reference {F(x.ReferencePrice)} · stop limit {(x.StopLimitPrice is null?"unknown":F(x.StopLimitPrice))} · position effect {x.PositionEffect} · reviewed snapshot {x.SnapshotRevision} {x.SnapshotRecordedUtc:O} · review {x.ReviewOutcome} {x.ReviewMessage} · algorithm {x.AlgorithmVersion} · policy {x.RiskPolicyVersion} · "+(x.Route==null?"route not recorded":$"route {x.Route.Mode} {x.Route.SmartRouting} / {(x.Route.PrimaryExchange is null?"unset":x.Route.PrimaryExchange)} · warning {x.Route.Warning}")+(x.Message==null?"":" · "+x.Message)).ToArray();
        // Rows are reversed like the refusals; an absent activation time prints "none", and every
        // other close and re-entry field is written even when it is empty.
        ScheduledClosesList.ItemsSource=snapshot.ScheduledCloses.Reverse().Select(static x=>$"{x.ClosePlanClientId} · {x.State}/{x.ReentryState} · parent {x.ParentClientId} · {x.Instrument.StableKey} {x.Instrument.PrimaryExchange}/{(x.Instrument.TradingClass??"unset")}/{(x.Instrument.Multiplier??"unset")} · {x.CloseSide} {F(x.Quantity)} via {x.CloseServiceKind} {x.CloseRouteStrategyName}/{x.CloseRouteStrategyVersion} · activation {(x.ActivationTimeUtc is null?"none":x.ActivationTimeUtc.Value.ToString("O"))} · snapshot {x.SnapshotRevision} · basis {x.BasisIdentity} · revision {x.SourcePositionRevision}/{x.SourcePositionRecordedUtc:O} · parent {x.ParentClientId} state {x.ParentState} checked {x.ParentStateCheckedUtc:O} · filled {F(x.FilledQuantity)} remaining {F(x.RemainingQuantity)} · review {x.ReviewOutcome} {x.ReviewMessage} · close order {x.CloseClientId}/{x.CloseOrderId}/{x.ClosePermanentId}/{x.CloseExpectedParentId} acknowledgement {x.CloseAcknowledgmentDeadlineUtc:O} provenance {x.CloseProvenance} protections cancelled {x.CancelledProtectionCount} · re-entry {x.ReentryOutcome} {x.ReentryIntentClientId} {x.ReentrySide} {F(x.ReentryQuantity)} entry {x.ReentryEntryMode} {F(x.ReentryEntryPrice1)}/{F(x.ReentryEntryPrice2)} timing {x.ReentryTimingMode} stop {x.ReentryStopMode} {F(x.ReentryStopPrice)} target {x.ReentryTargetMode} {F(x.ReentryTargetPrice1)}/{F(x.ReentryTargetPrice2)} oca {x.ReentryOcaGroup} {x.ReentryOcaType} · final {x.FinalReentryState}/{x.FinalReentryMessage}{(x.Route==null?"":" · route "+x.Route.Mode+" "+x.Route.SmartRouting+" / "+(x.Route.PrimaryExchange is null?"unset":x.Route.PrimaryExchange)+" warning "+x.Route.Warning)}{(x.Message==null?"":" · "+x.Message)}").ToArray();
        // The selected key is read before ItemsSource is replaced, because replacing the source
        // drops the current selection.
        var selected=(OrdersList.SelectedItem as OrderRow)?.Key;
        var rows=snapshot.Orders.Select(static x=>new OrderRow(x)).ToArray();
        OrdersList.ItemsSource=rows;
        // When no new row has the old key, FirstOrDefault gives null and the selection is cleared,
        // which also resets the detail text via OrderSelected.
        OrdersList.SelectedItem=rows.FirstOrDefault(x=>x.Key==selected);
        // A blank dark-venue field is left out entirely rather than shown as an extra slash, and
        // unresolved order or permanent IDs are labelled as such.
        ExecutionsList.ItemsSource=snapshot.Executions.Reverse().Select(static x=>$"{x.ExecutionId} · {x.Account} · {x.Instrument.StableKey} · {x.Side} {F(x.Shares)} @ {F(x.Price)} · {x.Exchange}{(string.IsNullOrWhiteSpace(x.Dark)?"":"/"+x.Dark)}/{x.AlternateExchange} · liquidity flag {x.Liquidity} · lastLiquidity {x.LastLiquidity}:{x.LastLiquidityName} · {x.Time:O} · order {x.OrderId ?? "unresolved"} / {x.PermanentId ?? "unresolved"} · cumulative {F(x.CumulativeShares)} avg {F(x.AveragePrice)} · {x.OrderHandling}{(x.ManualOrderCancelTime is null?"":" · manual cancel time "+x.ManualOrderCancelTime.Value.ToString("O"))} · {(x.IsLiquidation?"liquidation":"manual/no-code")} · state {x.ReconciliationState}").ToArray();
        // Executions without an ID are excluded from both the fee lines and the pending count.
        var executionRows=snapshot.Executions.Where(static x=>!string.IsNullOrWhiteSpace(x.ExecutionId)).ToArray();
        // Executions that have both a commission and a currency are grouped by currency plus
        // commission report ID, each group becoming one " + "-joined line, with a missing realized
        // P&L shown as zero. The final line counts executions still lacking a commission, e.g. 2
        // of 5. An execution with a commission but no currency appears in neither.
        FeesList.ItemsSource=executionRows.Where(static x=>x.Commission is not null && x.CommissionCurrency is not null).GroupBy(static x=>x.Instrument.Currency+" report "+x.CommissionReportId!.Value.ToString("N")).Select(static g=>string.Join(" + ",g.Select(static x=>LedgerFormat.Money(x.Commission!.Value,x.CommissionCurrency!)+" commission, "+LedgerFormat.Money(x.RealizedPnl??0m,x.CommissionCurrency!)+" realized P&L"))).Append("Pending commission amount: "+executionRows.Count(static x=>x.Commission is null)+" of "+executionRows.Length+" current executions.").ToArray();
        // Journal entries are listed in reverse of their stored order, with the timestamp in
        // round-trip "O" format.
        JournalList.ItemsSource=snapshot.Journal.Reverse().Select(static x=>$"{x.RecordedUtc:O} · {x.Account} · {x.ConnectionKey} · {x.Instrument} · {x.EntryType}:{x.ObjectId} · {x.ExternalReference}").ToArray();
    }
    /// <summary>
    /// Runs whenever the order selection changes, including when Render clears or restores it.
    /// </summary>
    private void OrderSelected(object? sender,SelectionChangedEventArgs e)
    {
        // The ticket button needs both a registered callback and a selected order row.
        OpenEntryTicketButton.IsEnabled=_openEntryTicket is not null && OrdersList.SelectedItem is OrderRow;
        // Any selection that is not an OrderRow, including none, shows the prompt text and stops
        // here.
        if(OrdersList.SelectedItem is not OrderRow row){OrderDetail.Text="Select an order to inspect its IDs and reconciliation.";return;}
        var o=row.Item;var b=o.Order;
        // The status fill and remaining values come from the last status and may be null, which F
        // prints as an em dash.
        OrderDetail.Text=$"Account {b.Account} · client ID {b.ClientId} · order ID {b.OrderId} · permanent ID {b.PermanentId} · parent ID {b.ParentId} · {b.Instrument.StableKey} · {b.TimeInForce} {b.GoodTillDate} · limit {F(b.LimitPrice)} · stop/aux {F(b.StopPrice)} · trailing amount {F(b.TrailingAmount)} / percent {F(b.TrailingPercent)} · OCA {b.OcaGroup} / {b.OcaType} · transmit {b.Transmit} · outside RTH {b.OutsideRegularHours} · reference {b.OrderReference}\nStatus fill {F(o.LastStatus?.Filled)} / remaining {F(o.LastStatus?.Remaining)} · execution average {F(o.ExecutionAveragePrice)} {b.Instrument.Currency}. {o.Reconciliation}";
    }
    /// <summary>
    /// The selection is checked again because the button state may lag the list; with no callback
    /// registered, the null-conditional call does nothing.
    /// </summary>
    private void OpenEntryTicket(object? sender,RoutedEventArgs e)
    {
        if(OrdersList.SelectedItem is OrderRow row)
            _openEntryTicket?.Invoke(row.Item,_renderedConnection);
    }
    /// <summary>
    /// Invariant culture with optional digits drops trailing zeros and keeps significant ones, e.g.
    /// 1.2500 becomes "1.25" and 3.0 becomes "3"; null becomes an em dash.
    /// </summary>
    static string AmendmentNumber(decimal? value)=>value?.ToString("0.############################",CultureInfo.InvariantCulture)??"—";
    /// <summary>
    /// Keeps at most four decimals, rounding beyond that, e.g. 12.345678 becomes "12.3457" and 2.00
    /// becomes "2"; null becomes an em dash.
    /// </summary>
    static string F(decimal? value)=>value?.ToString("0.####",CultureInfo.InvariantCulture)??"—";
    /// <summary>
    /// Same digits as AmendmentNumber, but a null value reads "unknown" instead of an em dash.
    /// </summary>
    internal static string NumberOrUnknown(decimal? value)=>value.HasValue?AmendmentNumber(value):"unknown";
}
