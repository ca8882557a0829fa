/*
 * Handles two jobs for the order desk window: resetting and confirming paper-session input, and
 * building the localized text shown for order intents, strategy decisions, amendment repairs,
 * cancellations, liquidations and legacy imports. The three paper-session confirmations each take
 * the account from the current selection, together with the typed account and checkbox, and pass
 * them to the service inside Perform. The formatting helpers are static and keep no state. They
 * read intents, plans and previews and pass numbers through F or AmendmentNumber into localized
 * templates. The IsCurrent checks compare a fresh item with a remembered choice by id and update
 * time.
 */
using Avalonia.Controls;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class OrderDeskWindow : Window
{
    private async void Arm()
    {
        // Nothing happens unless _ready is set. Otherwise the legacy suggestion is cleared, the
        // service is disarmed, the confirmation inputs are reset and the legacy amounts for the
        // account are reloaded, in that order.
        if (_ready)
        {
            ClearLegacySuggestion();
            // When _service is null, the disarm is skipped but the input resets and the reload
            // below still run.
            _service?.Disarm();
            // Emptying the typed account and unchecking the box means a later ConfirmPaperSession
            // sends "" and false until the user enters the confirmation again.
            TypedAccountInput.Text = "";
            PaperConfirmation.IsChecked = false;
            await LoadLegacyAmountsForAccountAsync();
        }
    }

    private async void ConfirmPaperSession(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The call is synchronous, so the lambda returns a completed task only to fit Perform's
        // Task-returning shape.
        await Perform(() =>
        {
            // A null text box value becomes "". A nullable IsChecked counts as confirmed only when
            // it is exactly true, so null and false both send false.
            _service!.ConfirmPaperSession(Selected().Plan.Draft.Account, TypedAccountInput.Text ?? "", PaperConfirmation.IsChecked == true);
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// The account comes from the order targeted by the selected amendment rather than from a
    /// draft. Unlike the other two confirmations, this method has no event-handler parameters.
    /// </summary>
    private async void ConfirmAmendPaperSession()
    {
        await Perform(() =>
        {
            _service!.ConfirmPaperSession(SelectedAmendment().Plan.Target.Order.Account, AmendTypedAccountInput.Text ?? "", AmendPaperConfirmation.IsChecked == true);
            return Task.CompletedTask;
        });
    }

    private async void ConfirmCancelPaperSession(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await Perform(() =>
        {
            // The account comes from the order that the selected cancellation targets.
            _service!.ConfirmPaperSession(SelectedCancellation().Plan.Target.Order.Account, CancelTypedAccountInput.Text ?? "", CancelPaperConfirmation.IsChecked == true);
            return Task.CompletedTask;
        });
    }

    private static bool MatchesSelectedInstrument(ResolvedInstrument selected, InstrumentRuntimeState item)
    {
        // Only StableKey is compared here. MatchesSeedInstrument also requires ConId to match.
        return item.Instrument.StableKey == selected.StableKey;
    }

    private static bool MatchesSeedInstrument(ObservedOrderTicketSeed seed, ResolvedInstrument item)
    {
        return item.ConId == seed.Instrument.ConId && item.StableKey == seed.Instrument.StableKey;
    }

    private static string AwaitingEvidenceGuidance(ObservedOrderTicketSeed seed)
    {
        // No separator is added, so the localized guidance is appended directly after the seed's
        // source description.
        return seed.SourceDescription + Loc.Text("Trade_CS_Enter_a_new_stop_and_target_then_run_Check_ris_885fe3");
    }

    private static string IntentStateText(OrderIntent i)
    {
        // Each known state maps to its own sentence. Any other enum value falls through to the
        // generic "unknown recorded state" text.
        return i.State switch
        {
            OrderIntentState.Prepared => Loc.Text("Trade_CS_Prepared_for_review_nothing_transmitted_42f7c3"),
            OrderIntentState.TransmissionClaimed => Loc.Text("Trade_CS_Transmission_claimed_broker_outcome_not_confir_06d457"),
            OrderIntentState.SentAwaitingBroker => Loc.Text("Trade_CS_Sent_waiting_for_broker_observation_2c1e47"),
            OrderIntentState.Uncertain => Loc.Text("Trade_CS_Transmission_outcome_uncertain_reconcile_do_no_a1134d"),
            OrderIntentState.Reconciled => Loc.Text("Trade_CS_Broker_bracket_observed_inspect_its_position_a_825e5c"),
            OrderIntentState.Discarded => Loc.Text("Trade_CS_Discarded_before_transmission_455fa2"),
            OrderIntentState.StoppedBeforeSend => Loc.Text("Trade_CS_Stopped_before_transmission_589f52"),
            _ => Loc.Text("Trade_CS_Unknown_recorded_state_review_the_details_ac2d30")
        };
    }

    /// <summary>
    /// first is the first order id of the bracket, and the three legs are shown as first, first + 1
    /// and first + 2. For example, 500 shows 500, 501 and 502. The stop leg is labelled TRAIL when
    /// TrailingAmount is set and STP otherwise. When PreparationRisk is null, its three report
    /// values reach F as null.
    /// </summary>
    private static string IntentDetails(OrderIntent i, BracketDraft d, int first)
    {
        var details = Loc.Format("Trade_CS_0_1_Account_2_3_4_5_6_7_Entry_LMT_8_expires_9__b0be2a",
            i.Id, i.State, d.Account, i.Plan.Connection.Key, d.Direction, F(d.Quantity),
            d.Instrument.DisplaySymbol, d.Instrument.StableKey, F(d.EntryLimit), d.GoodTillUtc,
            d.TrailingAmount is null ? "STP" : "TRAIL",
            F(d.StopPrice), F(d.TrailingAmount), F(d.TargetPrice),
            first, first + 1, first + 2,
            F(i.PreparationRisk?.Report.OrderNotional),
            F(i.PreparationRisk?.Report.StopRisk),
            F(i.PreparationRisk?.Report.GrossNotionalAfter),
            i.Policy.Currency,
            F(i.Policy.MaxOrderNotional),
            F(i.Policy.MaxAccountGrossNotional),
            F(i.Policy.MaxStopRisk),
            F(i.Policy.MaxAccountStopRisk),
            F(i.Policy.MaxDailyLoss),
            F(i.Policy.MinimumAvailableFunds),
            i.Policy.MaxPositionSlots,
            F(i.Policy.EstimatedFeePerUnitPerSide),
            F(i.Policy.MaxEntryDistancePercent),
            i.Policy.MaxQuoteAge.TotalSeconds,
            TradingLocalization.Display(i.Message));
        // Account stop risk prefers SubmissionRisk and falls back to PreparationRisk. The figures
        // in details above always come from PreparationRisk.
        var risk = i.SubmissionRisk ?? i.PreparationRisk;
        return details + AccountStopRiskDisplay.Describe(risk?.Report.AccountStopRisk);
    }

    private static string StrategyDecisionDetails(BracketDraft d, StrategyOrderSource source)
    {
        return Loc.Format("Trade_CS_Observed_strategy_0_session_1_decision_2_Sourc_0b82e3",
            d.Strategy, source.SessionId, source.FrameIndex, source.AvailableAtUtc, source.ValidUntilUtc);
    }

    private static string ReconciliationProofDetails(OrderReconciliationEvidence proof)
    {
        return Loc.Format("Trade_CS_Reconciliation_proof_0_snapshot_1_Checked_2_yy_a9a2cd",
            proof.Method, proof.Ledger.Generation, proof.EvaluatedAtUtc,
            proof.Assessment.Protection?.State.ToString() ?? Loc.Text("Trade_CS_observed_structure_only_8a554d"));
    }

    private static string? StrategySourceDetails(OrderIntent i)
    {
        var source = i.StrategySource;
        // Intents without a strategy source produce null instead of an empty string.
        if (source is null)
        {
            return null;
        }

        return Loc.Format("Trade_CS_Observation_0_Method_1_Decision_SHA_256_2_Sour_a9105f",
            source.ObservationPath, source.Method, source.FrameSha256, source.Key);
    }

    private static string QuantityRepairDetails(ExitQuantityRepairReview review)
    {
        // With steps, a heading is followed by one sentence per step, joined with spaces. With no
        // steps, only the open quantity is reported.
        if (review.Steps.Count != 0)
        {
            // LegOffset 2 is labelled Stop, and every other offset is labelled Target.
            return Loc.Format("Trade_CS_Open_exposure_0_1_exit_quantities_to_repair_6272b5", AmendmentNumber(review.OpenQuantity), review.Steps.Count) +
                string.Join(" ", review.Steps.Select(step =>
                    Loc.Format("Trade_CS_0_1_remaining_2_3_total_4_includes_5_already_f_88b270", step.LegOffset == 2 ? Loc.Text("Trade_CS_Stop_9e2534") : Loc.Text("Trade_CS_Target_61ad50"), step.OrderId,
                        AmendmentNumber(step.CurrentRemaining), AmendmentNumber(step.DesiredRemaining), AmendmentNumber(step.DesiredTotal),
                        AmendmentNumber(step.Filled))));
        }

        return Loc.Format("Trade_CS_Open_exposure_0_Active_exit_quantities_already_2491c3", AmendmentNumber(review.OpenQuantity));
    }

    private static string QuantityRepairFailure(Exception error)
    {
        // The localized label is prefixed directly to the exception's message.
        return Loc.Text("Trade_CS_Quantity_repair_f0248d") + error.Message;
    }

    private static bool IsCurrentCancellation(CancellationChoice choice, OrderCancellationIntent item)
    {
        // The item must have the same id and an UpdatedAtUtc no earlier than the stored choice. An
        // older copy of the same intent does not count as current.
        return item.Id == choice.Intent.Id && item.UpdatedAtUtc >= choice.Intent.UpdatedAtUtc;
    }

    private static string CancellationDetails(CancellationChoice choice)
    {
        var i = choice.Intent;
        var p = i.Plan;
        var o = p.Target.Order;
        // When the target has no LastStatus, filled and remaining reach F as null.
        return Loc.Format("Trade_CS_0_1_Account_2_3_4_5_6_order_ID_7_permanent_ID__35e5e3",
            i.Id, i.State, o.Account, p.Connection.Key,
            o.Instrument.DisplaySymbol, o.Side, o.OrderType,
            o.OrderId, o.PermanentId, o.ParentId,
            F(p.Target.LastStatus?.Filled), F(p.Target.LastStatus?.Remaining),
            F(p.AccountPosition), p.Protection.State, F(p.Protection.OpenQuantity),
            TradingLocalization.Reasons(p.Protection.Reasons, " "),
            TradingLocalization.Display(i.Message));
    }

    private static string LegacyAmountsSummary(string path, string account, LegacyManualOrderImportPreview preview)
    {
        // Only the file name of path is shown. The size and the two stop/exit pairs are
        // concatenated, then a note is added about whether any fields used legacy defaults.
        return
            Loc.Format("Trade_CS_0_1_AutoTrade_size_2_138cc4", Path.GetFileName(path), account, F(preview.Amounts.AutoTradeSize)) +
            Loc.Format("Trade_CS_stop_0_exit_1_8f39d3", F(preview.Amounts.AutoTradeStop), F(preview.Amounts.AutoTradeTarget)) +
            Loc.Format("Trade_CS_FutureTrend_stop_0_exit_1_61d0f6", F(preview.Amounts.FutureTrendStop), F(preview.Amounts.FutureTrendTarget)) +
            (preview.DefaultedFields.Count == 0
                ? Loc.Text("Trade_CS_All_five_values_were_saved_in_the_legacy_datab_fbcae8")
                : Loc.Text("Trade_CS_Legacy_defaults_used_for_missing_keys_abb55f") +
                  string.Join(", ", preview.DefaultedFields) + ".") +
            Loc.Text("Trade_CS_Importing_replaces_the_saved_Manual_amounts_fo_d51859");
    }

    private static string LegacySuggestionSummary(LegacyManualPreview preview)
    {
        // The source description sits on its own line. Direction, quantity, symbol, entry price
        // with currency, stop and target follow on the next.
        return
            preview.Suggestion.SourceDescription + "\n" +
            Loc.Format("Trade_CS_0_1_2_d76f81", preview.Direction, F(preview.Suggestion.Quantity), preview.Instrument.DisplaySymbol) +
            Loc.Format("Trade_CS_at_0_1_stop_2_f078b5", F(preview.EntryPrice), preview.Instrument.Currency, F(preview.Suggestion.StopPrice)) +
            Loc.Format("Trade_CS_target_0_Review_before_copying_no_order_was_pr_701414", F(preview.Suggestion.TargetPrice));
    }

    private static string LegacySuggestionCopied(LegacyManualPreview preview)
    {
        return Loc.Format("Trade_CS_0_copied_to_the_paper_draft_9f70eb", preview.Suggestion.SourceDescription) +
            Loc.Text("Trade_CS_Review_quantity_stop_target_and_risk_trailing__3a378d");
    }

    private static bool IsCurrentLiquidation(LiquidationChoice choice, OrderLiquidationIntent item)
    {
        // Uses the same id and UpdatedAtUtc rule as IsCurrentCancellation.
        return item.Id == choice.Intent.Id && item.UpdatedAtUtc >= choice.Intent.UpdatedAtUtc;
    }

    private static string LiquidationDetails(LiquidationChoice choice)
    {
        var item = choice.Intent;
        var plan = item.Plan;
        // Account, instrument and direction come from the parent intent's draft, not from the
        // liquidation plan itself.
        var draft = plan.Parent.Plan.Draft;
        // The closing side is the opposite of the draft: a Buy draft shows SELL and any other
        // direction shows BUY. The residual shown is OpenQuantity minus Quantity, so an open
        // quantity of 10 liquidated by 4 shows 6.
        return Loc.Format("Trade_CS_0_1_Account_2_3_4_5_MKT_DAY_6_units_order_ID_7_e6723f",
            item.Id, item.State, draft.Account, plan.Connection.Key,
            draft.Instrument.DisplaySymbol,
            draft.Direction == OrderDirection.Buy ? "SELL" : "BUY",
            AmendmentNumber(plan.Quantity),
            plan.Reservation.FirstOrderId,
            AmendmentNumber(plan.OpenQuantity),
            AmendmentNumber(plan.AccountPosition),
            AmendmentNumber(plan.OpenQuantity - plan.Quantity),
            plan.PriorOrders.Count,
            AmendmentNumber(item.ExecutedQuantity),
            AmendmentNumber(item.RemainingExposure),
            TradingLocalization.Display(item.Message));
    }
}
