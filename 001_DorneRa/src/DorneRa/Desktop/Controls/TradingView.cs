/*
 * Builds the localized display text for the trading view's lists: order intents, amendments, risk
 * rejections, protections, executions, cancellations, liquidations, scheduled closes, paper
 * progress and the journal. RowText holds projections that need only the item itself.
 * LedgerDisplay carries shared state for one ledger snapshot, the management status list, the
 * selected order key and the current executions, and its methods read that state. Most methods
 * return a TradingDisplayText wrapping a delegate, so the Loc.Format calls run when that delegate
 * is invoked rather than when the row object is created. The line classes pair an item with their
 * LedgerDisplay owner so their Text methods can format prices through owner.view.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using TALRIVO.Updater;
using Rejection = TALRIVO.Domain.OrderRiskRejection;

namespace DorneRa.Desktop.Controls;

public partial class TradingView : UserControl
{
    /// <summary>
    /// Stateless helpers, each depending only on its argument, used as selectors and projections
    /// over list items.
    /// </summary>
    private static class RowText
    {
        internal static AmendmentRiskChoice AmendmentChoice(OrderAmendmentRiskCheck check) {
                    return new AmendmentRiskChoice(check);
                }
        /// <summary>
        /// True only while a broker call may have gone out and no broker outcome has been seen;
        /// once BrokerOutcomeConfirmed is set the item no longer counts as awaiting, whatever
        /// MayHaveTransmitted says.
        /// </summary>
        internal static bool AwaitingBrokerOutcome(TradingManagementStatus item) {
                    return item.MayHaveTransmitted && !item.BrokerOutcomeConfirmed;
                }
        internal static DateTimeOffset PaperUpdatedAt(StrategyPaperProgress progress) {
                    return progress.UpdatedAtUtc;
                }
        /// <summary>
        /// Joins four segments. The recorded segment is always present, while the combined-batch,
        /// owned-refresh and periodic-snapshot segments become empty strings when CombinedBatch,
        /// Refresh or IdleRefresh is null. Both refresh segments repeat the same ResumeAfterUtc,
        /// and a null IntentId shows the localized none label.
        /// </summary>
        internal static TradingDisplayText PaperProgressText(StrategyPaperProgress progress) {
                    return new(() => {
                        string recorded = Loc.Format("Trade_List_Recorded_0_1_2_mandate_3_Account_4_observatio_ecbd29ee", progress.State, progress.Outcome, progress.Mandate.Observation.Configuration.StrategyLabel, progress.Mandate.Id, progress.Mandate.Observation.Configuration.Account, progress.Mandate.Observation.SessionId, progress.Attempts, progress.Mandate.MaximumAttempts, progress.Mandate.ActivatedAtUtc, progress.Mandate.ExpiresAtUtc, progress.Mandate.AfterFrameIndex, progress.LastFrameIndex, progress.IntentId ?? Loc.Text("Trade_CS_none_71f8e7"), TradingLocalization.Display(progress.Message));
                        var batch = progress.CombinedBatch;
                        // Dispatches are numbered from 1 and joined with "; ", so two dispatches
                        // read "1. A: x; 2. B: y".
                        string combined = batch is null ? "" : Loc.Format("Trade_List_Combined_0_batch_1_member_2_3_Original_member_8debf947", batch.Frame.Decision.Combined.Priority, batch.Id, batch.Member, batch.Frame.Decision.Combined.Dispatches.Count, string.Join("; ", batch.Frame.Decision.Combined.Dispatches.Select((dispatch, index) => $"{index + 1}. {dispatch.StrategyLabel}: {dispatch.Decision.Disposition}")));
                        var refresh = progress.Refresh;
                        string owned = refresh is null ? "" : Loc.Format("Trade_List_Owned_refresh_0_HH_mm_ss_fff_1_HH_mm_ss_fff_U_2100b078", refresh.RequestedAtUtc, refresh.Context.NowUtc, refresh.Context.Portfolio.Generation, refresh.Context.Ledger.Generation, progress.ResumeAfterUtc);
                        var idle = progress.IdleRefresh;
                        string periodic = idle is null ? "" : Loc.Format("Trade_List_Periodic_snapshot_0_HH_mm_ss_fff_1_HH_mm_ss_f_abc95b7c", idle.RequestedAtUtc, idle.Context.NowUtc, idle.Context.Portfolio.Generation, idle.Context.Ledger.Generation, progress.ResumeAfterUtc);
                        return recorded + combined + owned + periodic;
                    });
                }
        /// <summary>
        /// Remaining comes from the target's last observed status, so a target with no LastStatus
        /// passes null on for that field.
        /// </summary>
        internal static TradingDisplayText CancellationText(OrderCancellationIntent item) {
                    return new(() => {
                        return Loc.Format("Trade_List_0_1_2_Order_3_permanent_4_5_6_reviewed_remain_b29742b9", item.Plan.Target.Order.Instrument.DisplaySymbol, item.State, item.Id, item.Plan.Target.Order.OrderId, item.Plan.Target.Order.PermanentId, item.Plan.Target.Order.Side, item.Plan.Target.Order.OrderType, F(item.Plan.Target.LastStatus?.Remaining), F(item.Plan.AccountPosition), item.UpdatedAtUtc, TradingLocalization.Display(item.Message));
                    });
                }
        internal static TradingDisplayText LiquidationText(OrderLiquidationIntent item) {
                    return new(() => Loc.Format("Trade_List_0_1_2_Market_exit_3_reviewed_open_4_executed__48a2530a", item.Plan.Parent.Plan.Draft.Instrument.DisplaySymbol, item.State, item.Id, AmendmentNumber(item.Plan.Quantity), AmendmentNumber(item.Plan.OpenQuantity), AmendmentNumber(item.ExecutedQuantity), AmendmentNumber(item.RemainingExposure), item.UpdatedAtUtc, TradingLocalization.Display(item.Message)));
                }
        /// <summary>
        /// The first line is built from raw values and ends in a newline, followed by the localized
        /// bracket and command lines. A missing CommandId shows as "—", and a missing Evidence
        /// passes null quantities on.
        /// </summary>
        internal static TradingDisplayText ScheduledCloseText(ScheduledCloseProgress item) {
                    return new(() => string.Concat(
                        $"{item.Definition.Name} · {item.Phase} · {item.Occurrence.State} · {item.Occurrence.Id}\n",
                        Loc.Format("Trade_List_Bracket_0_scheduled_1_yyyy_MM_dd_HH_mm_ss_UTC_9b8daabb", item.Definition.CloseTarget.ParentIntentId, item.Occurrence.PlannedUtc, item.UpdatedAtUtc),
                        Loc.Format("Trade_List_Command_0_exposure_1_account_position_2_3_78b9b643", item.CommandId ?? "—", AmendmentNumber(item.Evidence?.OpenQuantity), AmendmentNumber(item.Evidence?.AccountPosition), TradingLocalization.Display(item.Message))));
                }
        internal static OrderRow Row(ObservedOrder item) {
                    return new OrderRow(item);
                }
        /// <summary>
        /// An execution counts as current exactly when it is not marked Superseded.
        /// </summary>
        internal static bool IsCurrent(ObservedExecution item) {
                    return !item.Superseded;
                }
        internal static string CommissionCurrency(ObservedExecution item) {
                    return item.Commission.Currency;
                }
        /// <summary>
        /// Summarizes one currency group. An empty key shows the localized unknown-currency label,
        /// the amounts are summed and the members counted, e.g. three USD executions with fees
        /// 1.00, 1.00 and 0.50 give 2.50 over 3 executions before formatting.
        /// </summary>
        internal static TradingDisplayText CommissionSummary(IGrouping<string, ObservedExecution> group) {
                    return new(() => Loc.Format(
                        "Trade_List_0_1_2_executions_7d66288a",
                        group.Key.Length == 0 ? Loc.Text("Trade_List_Unknown_currency_78a07de3") : group.Key,
                        F(group.Sum(item => item.Commission.Amount)),
                        group.Count()));
                }
        /// <summary>
        /// Order, status, execution and commission are each optional on the event; the
        /// null-conditional chains pass null to Loc.Format for whichever part the event lacks.
        /// </summary>
        internal static TradingDisplayText JournalText(TradingJournalEntry item) {
                    return new(() => Loc.Format("Trade_List_0_1_yyyy_MM_dd_HH_mm_ss_UTC_2_3_4_5_6_7_8607bb9e", item.Sequence, item.Event.ReceivedAtUtc, item.Event.Kind, item.Event.Order?.Instrument.DisplaySymbol, item.Event.OrderStatus?.Status, item.Event.Execution?.ExecutionId, item.Event.Commission?.ExecutionId, item.Event.Message));
                }
    }
    /// <summary>
    /// Display state shared by the rows that depend on the ledger. Callers fill the public fields
    /// and the methods read them without null checks, so snapshot, management and current must be
    /// set before the methods that use them run, and view before any line that formats prices.
    /// </summary>
    private sealed class LedgerDisplay
    {
        public TradingLedgerSnapshot snapshot;
        public IReadOnlyList<TradingManagementStatus> management;
        public TradingView view;
        /// <summary>
        /// Key of the selected order row in OrderRow.Key form, compared by ordinal string equality
        /// in IsSelected.
        /// </summary>
        public string selected;
        public ObservedExecution[] current;
        /// <summary>
        /// Each of the three completeness flags maps to received or pending independently, so a
        /// partially loaded snapshot shows which list is still outstanding.
        /// </summary>
        internal string Summary() {
                    return Loc.Format(
                        "Trade_CS_0_1_open_orders_2_completed_orders_3_execution_9f2708",
                        snapshot.Account,
                        snapshot.State,
                        snapshot.OpenOrdersComplete ? Loc.Text("Trade_CS_received_38428a") : Loc.Text("Trade_CS_pending_e22586"),
                        snapshot.CompletedOrdersComplete ? Loc.Text("Trade_CS_received_38428a") : Loc.Text("Trade_CS_pending_e22586"),
                        snapshot.ExecutionsComplete ? Loc.Text("Trade_CS_received_38428a") : Loc.Text("Trade_CS_pending_e22586"));
                }
        /// <summary>
        /// With no entries a fixed sentence is shown; otherwise a header is followed by the first
        /// four entries in list order. Each entry's broker phrase is chosen in turn: observed if
        /// BrokerOutcomeConfirmed, otherwise not confirmed if MayHaveTransmitted, otherwise no
        /// broker call recorded. With six entries only the first four appear.
        /// </summary>
        internal string ManagementSummary() {
                    return management.Count == 0
                        ? Loc.Text("Trade_CS_Management_status_no_cancellation_amendment_li_2f40f8")
                        : Loc.Text("Trade_CS_Management_status_latest_actions_details_remai_61f954") + string.Join(
                            "\n",
                            management.Take(4).Select(item =>
                                $"{item.Action} · {item.Subject} · {item.Lifecycle} · {(item.BrokerOutcomeConfirmed ? Loc.Text("Trade_CS_broker_outcome_observed_e3d171") : item.MayHaveTransmitted ? Loc.Text("Trade_CS_broker_outcome_not_confirmed_cf09f7") : Loc.Text("Trade_CS_no_broker_call_recorded_5959f3"))}\n{item.Confirmation}"));
                }
        /// <summary>
        /// The line object captures this owner, so the deferred text can reach owner.view for price
        /// formatting when it runs.
        /// </summary>
        internal TradingDisplayText OrderIntentText(OrderIntent item) {
                    var line = new OrderIntentLine { owner = this, item = item };
                    return new(line.Text);
                }
        /// <summary>
        /// Unlike the other texts, the protection evaluation runs immediately against the current
        /// snapshot and only the formatting is deferred. The quantities shown therefore reflect the
        /// snapshot at call time, even if the snapshot field is replaced later.
        /// </summary>
        internal TradingDisplayText ProtectionText(OrderIntent intent) {
                    var protection = BracketProtectionEvaluator.Evaluate(intent, snapshot);
                    return new(() => Loc.Format(
                        "Trade_List_0_1_2_Open_quantity_3_stop_remaining_4_target_0257a387",
                        intent.Plan.Draft.Instrument.DisplaySymbol,
                        intent.Id,
                        protection.State,
                        F(protection.OpenQuantity),
                        F(protection.StopRemaining),
                        F(protection.TargetRemaining),
                        TradingLocalization.Reasons(protection.Reasons, " ")));
                }
        internal TradingDisplayText AmendmentText(OrderAmendmentIntent item) {
                    var line = new AmendmentLine { owner = this, item = item };
                    return new(line.Text);
                }
        internal TradingDisplayText RejectionText(OrderRiskRejection item) {
                    var line = new RejectionLine { owner = this, item = item };
                    return new(line.Text);
                }
        internal TradingDisplayText ProtectionIntentText(OrderProtectionIntent item) {
                    var line = new ProtectionLine { owner = this, item = item };
                    return new(line.Text);
                }
        internal bool IsSelected(OrderRow item) {
                    return item.Key == selected;
                }
        internal TradingDisplayText ExecutionText(ObservedExecution item) {
                    var line = new ExecutionLine { owner = this, item = item };
                    return new(line.Text);
                }
        /// <summary>
        /// Counts current executions whose commission or commission amount is missing, e.g. five
        /// executions with two lacking an amount give 2 of 5.
        /// </summary>
        internal string PendingCommissionSummary() {
                    return Loc.Format("Trade_List_Pending_commission_amount_0_of_1_current_exec_87950150", current.Count(item => item.Commission?.Amount is null), current.Length);
                }
    }
    /// <summary>
    /// Formats one execution, adding a fixed SUPERSEDED prefix when it was superseded and pricing
    /// through the owner's view.
    /// </summary>
    private sealed class ExecutionLine
    {
        public ObservedExecution item;
        public LedgerDisplay owner;
        internal string Text() {
                    return Loc.Format("Trade_List_0_1_2_3_4_5_6_broker_time_7_fee_8_9_f1d5dabd", item.Superseded ? "SUPERSEDED · " : "", item.Execution.ExecutionId, item.Execution.Instrument.DisplaySymbol, item.Execution.Side, F(item.Execution.Quantity), owner.view.Price(item.Execution.Instrument, item.Execution.Price), item.Execution.Instrument.Currency, item.Execution.BrokerTime, F(item.Commission?.Amount), item.Commission?.Currency);
                }
    }
    private sealed class OrderIntentLine
    {
        public OrderIntent item;
        public LedgerDisplay owner;
        internal string Text() {
                        string order = Loc.Format("Trade_List_0_1_2_3_4_entry_5_stop_6_target_7_8_yyyy_MM_d_f80959ae", item.Id, item.State, item.Plan.Draft.Direction, F(item.Plan.Draft.Quantity), item.Plan.Draft.Instrument.DisplaySymbol, owner.view.Price(item.Plan.Draft.Instrument, item.Plan.Draft.EntryLimit), owner.view.Price(item.Plan.Draft.Instrument, item.Plan.Draft.StopPrice), owner.view.Price(item.Plan.Draft.Instrument, item.Plan.Draft.TargetPrice), item.UpdatedAtUtc, TradingLocalization.Display(item.Message));
                        // The risk report comes from SubmissionRisk when present, else
                        // PreparationRisk; when both are null, null is handed to
                        // AccountStopRiskDisplay.Describe.
                        string proofText = AccountStopRiskDisplay.Describe((item.SubmissionRisk ?? item.PreparationRisk)?.Report.AccountStopRisk);
                        // The proof segment is empty without a reconciliation, and an assessment
                        // with no protection result reads as structure only in place of a
                        // protection state.
                        string proof = item.Reconciliation is null ? "" : Loc.Format("Trade_List_Proof_0_snapshot_1_checked_2_yyyy_MM_dd_HH_mm_01d2f864", item.Reconciliation.Method, item.Reconciliation.Ledger.Generation, item.Reconciliation.EvaluatedAtUtc, item.Reconciliation.Assessment.Protection?.State.ToString() ?? Loc.Text("Trade_List_structure_only_57af9c3b"));
                        return order + proofText + proof;
                    }
    }
    /// <summary>
    /// Shows each amendable field as its current value followed by the proposed value.
    /// </summary>
    private sealed class AmendmentLine
    {
        public OrderAmendmentIntent item;
        public LedgerDisplay owner;
        internal string Text() {
                    // A null field in Change falls back to the target order's current value, so an
                    // unchanged field shows the same number twice, e.g. quantity 100 with no
                    // TotalQuantity change shows 100 and 100.
                    return Loc.Format("Trade_List_0_1_2_Order_3_permanent_4_total_5_6_limit_7_8_5dd32369", item.Plan.Target.Order.Instrument.DisplaySymbol, item.State, item.Id, item.Plan.Target.Order.OrderId, item.Plan.Target.Order.PermanentId, AmendmentNumber(item.Plan.Target.Order.Quantity), AmendmentNumber(item.Plan.Change.TotalQuantity ?? item.Plan.Target.Order.Quantity), owner.view.Price(item.Plan.Target.Order.Instrument, item.Plan.Target.Order.LimitPrice), AmendmentNumber(item.Plan.Change.LimitPrice ?? item.Plan.Target.Order.LimitPrice), owner.view.Price(item.Plan.Target.Order.Instrument, item.Plan.Target.Order.StopPrice), AmendmentNumber(item.Plan.Change.StopPrice ?? item.Plan.Target.Order.StopPrice), AmendmentNumber(item.Plan.Target.Order.TrailingAmount), AmendmentNumber(item.Plan.Change.TrailingAmount ?? item.Plan.Target.Order.TrailingAmount), AmendmentNumber(item.Plan.NominalStopRisk), item.UpdatedAtUtc, TradingLocalization.Display(item.Message));
                }
    }
    /// <summary>
    /// Builds the rejection from five concatenated segments: time, stage and id; the draft order;
    /// notional and stop-risk figures against the policy limits; the account stop-risk description;
    /// and portfolio and ledger state with the reasons one per line.
    /// </summary>
    private sealed class RejectionLine
    {
        public Rejection item;
        public LedgerDisplay owner;
        internal string Text() {
                    // A null IntentId shows the localized not-created label.
                    return $"{Loc.Format("Trade_List_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_7f14a51c", item.Context.NowUtc, item.Draft.Instrument.DisplaySymbol, item.Stage, item.Id)}{Loc.Format("Trade_List_0_1_entry_2_stop_3_target_4_strategy_5_intent_1a06505a", item.Draft.Direction, AmendmentNumber(item.Draft.Quantity), owner.view.Price(item.Draft.Instrument, item.Draft.EntryLimit), owner.view.Price(item.Draft.Instrument, item.Draft.StopPrice), owner.view.Price(item.Draft.Instrument, item.Draft.TargetPrice), item.Draft.Strategy, item.IntentId ?? Loc.Text("Trade_List_not_created_ae98f8f8"))}{Loc.Format("Trade_List_Notional_0_limit_1_stop_risk_2_limit_3_gross__c266cd2c", AmendmentNumber(item.Report.OrderNotional), AmendmentNumber(item.Policy.MaxOrderNotional), AmendmentNumber(item.Report.StopRisk), AmendmentNumber(item.Policy.MaxStopRisk), AmendmentNumber(item.Report.GrossNotionalAfter), AmendmentNumber(item.Policy.MaxAccountGrossNotional), item.Policy.Currency)}{AccountStopRiskDisplay.Describe(item.Report.AccountStopRisk)}{Loc.Format("Trade_List_Portfolio_0_1_orders_2_3_product_4_5_04d3b45d", item.Context.Portfolio.Generation, item.Context.Portfolio.State, item.Context.Ledger.Generation, item.Context.Ledger.State, item.ProductVersion, TradingLocalization.Reasons(item.Report.Reasons, "\n"))}";
                }
    }
    private sealed partial class ProtectionLine
    {
        public OrderProtectionIntent item;
        public LedgerDisplay owner;
        /// <summary>
        /// Delegates to OrderProtectionProjection with the owner's view and uses its Label,
        /// creating a new projection on each call.
        /// </summary>
        internal string Text() => new OrderProtectionProjection(owner.view, item).Label;
    }
}
