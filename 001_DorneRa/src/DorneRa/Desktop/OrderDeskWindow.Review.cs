/*
 * Drives the review side of the order desk: it fills the ticket from an observed order, previews
 * risk, prepares entry intents and sends, reconciles or discards prepared entries and
 * cancellations. Button handlers run their work through Perform, which blocks re-entry with _busy,
 * puts either a ready text or the exception message in StatusLabel, and calls Refresh once the
 * action ends. Send, reconcile and discard reload their list in a finally block, so the list
 * follows the same id even when the service call throws. Changing the selected intent or
 * cancellation disarms the service and clears the typed account and paper confirmation. Manual
 * amounts load per account under a revision counter that drops stale results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Threading;
using Avalonia.Platform;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Domain = TALRIVO.Domain;
using Persistence = TALRIVO.Persistence;
using TALRIVO.Commercial;
using TALRIVO.Updater;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop
{
    public partial class OrderDeskWindow
    {
        /// <summary>
        /// Copies an observed order into the entry ticket, using a seed the projection builds from
        /// the order, the connection and the service context.
        /// </summary>
        private void AdoptObservedEntry(Domain.ObservedOrder selected, string connection)
        {
            TALRIVO.Application.Services.ObservedOrderTicketSeed seed = TALRIVO.Application.Services.ObservedOrderTicketProjection.FromCurrentRootLimit(selected, connection, _service.GetContext());
            // The range check runs before any control is touched, so a seed that is too large
            // leaves the ticket exactly as it was.
            if (seed.Quantity > QuantityInput.Maximum || seed.EntryLimit > EntryInput.Maximum) throw new InvalidOperationException(Loc.Text("Trade_CS_The_observed_entry_exceeds_this_ticket_s_quant_a31fa1"));
            Refresh();
            // Refresh runs first, then Single requires exactly one listed instrument with the same
            // ConId and StableKey; it throws if none or several match.
            Domain.ResolvedInstrument instrument = InstrumentInput.Items.OfType<Domain.ResolvedInstrument>().Single(item => item.ConId == seed.Instrument.ConId && item.StableKey == seed.Instrument.StableKey);
            AccountInput.SelectedItem = seed.Account;
            InstrumentInput.SelectedItem = instrument;
            // Index 0 is Buy; every other direction maps to index 1.
            SideInput.SelectedIndex = seed.Direction == Domain.OrderDirection.Buy ? 0 : 1;
            QuantityInput.Value = seed.Quantity;
            EntryInput.Value = seed.EntryLimit;
            // Stop, target and trailing are zeroed rather than copied, so a new stop and target
            // must be entered before checking risk.
            StopInput.Value = 0;
            TargetInput.Value = 0;
            TrailingInput.Value = 0;
            // Disarming and clearing the typed account and paper confirmation means no earlier
            // confirmation carries over to the adopted entry.
            _service.Disarm();
            TypedAccountInput.Text = "";
            PaperConfirmation.IsChecked = false;
            Loc.BindExpression(TicketSourceLabel, TextBlock.TextProperty, () => seed.SourceDescription + Loc.Text("Trade_CS_Enter_a_new_stop_and_target_then_run_Check_ris_885fe3"), "Trade_");
            TicketSourceLabel.IsVisible = true;
        }
        /// <summary>
        /// Preview is synchronous, so the work is wrapped in a completed task to fit Perform's
        /// signature.
        /// </summary>
        private async void CheckRisk(object sender, RoutedEventArgs e) => await Perform(() =>
        {
            ShowRisk(_service.Preview(Draft(), Policy()));
            return Task.CompletedTask;
        });
        /// <summary>
        /// An allowed report shows the nominal stop risk; a refused one shows the refusal text
        /// followed by its reasons, one per line.
        /// </summary>
        private void ShowRisk(Domain.OrderRiskReport report)
        {
            Loc.BindExpression(RiskSummaryLabel, TextBlock.TextProperty, () => report.Allowed ? Loc.Format("Trade_CS_Checks_passed_for_this_snapshot_nominal_stop_r_092811", F(report.StopRisk)) : Loc.Text("Trade_CS_Entry_refused_a00beb") + TradingLocalization.Reasons(report.Reasons, "\n"), "Trade_");
            // The detail text lists order notional, stop risk and gross notional after the order,
            // then the pass note or the reasons, then the account stop risk description.
            TradingLocalization.SetText(RiskLabel, TextBlock.TextProperty, () => Loc.Format("Trade_CS_Order_notional_0_nominal_stop_risk_fees_1_acco_bfc2b4",
                F(report.OrderNotional),
                F(report.StopRisk),
                F(report.GrossNotionalAfter)) +
                (report.Allowed ? Loc.Text("Trade_CS_Checks_passed_for_this_snapshot_They_will_run__c5f413") : TradingLocalization.Reasons(report.Reasons, "\n")) +
                AccountStopRiskDisplay.Describe(report.AccountStopRisk), "Trade_");
        }
        /// <summary>
        /// The preview is shown before PrepareAsync, so the risk labels are current even if
        /// preparation then throws.
        /// </summary>
        private async void Prepare(object sender, RoutedEventArgs e) => await Perform(async () =>
        {
            var draft = Draft(); var policy = Policy();
            ShowRisk(_service.Preview(draft, policy));
            var intent = await _service.PrepareAsync(draft, policy, _lifetime.Token);
            // The list is reloaded with the new intent's id so it becomes the selection; the view
            // then switches to the ticket tab and scrolls the review back to the top.
            await ReloadAsync(intent.Id);
            OrderTabs.SelectedItem = TicketTab;
            ReviewScroll.Offset = default;
        });
        /// <summary>
        /// Throws a localized message when nothing is selected; inside Perform that message ends up
        /// in StatusLabel.
        /// </summary>
        private Domain.OrderIntent Selected() => (IntentInput.SelectedItem as IntentChoice)?.Intent ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_prepared_or_recorded_intention_f219fa"));
        private void IntentChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection events are ignored until _ready is set.
            if (!_ready) return;
            _service?.Disarm(); TypedAccountInput.Text = ""; PaperConfirmation.IsChecked = false;
            // With no selection the cached review intent is dropped and the labels show
            // placeholder texts.
            if (IntentInput.SelectedItem is not IntentChoice choice)
            {
                _reviewIntent = null;
                Loc.Bind(ReviewStateLabel, TextBlock.TextProperty, "Trade_CS_No_prepared_entry_selected_71996b");
                Loc.Bind(ReviewSummaryLabel, TextBlock.TextProperty, "Trade_CS_Prepare_an_entry_or_select_an_existing_intenti_79cd21");
                TradingLocalization.SetText(ReviewLabel, TextBlock.TextProperty, () => Loc.Format("Trade_CS_No_intention_selected_19b710"), "Trade_");
                return;
            }
            RenderReview(choice.Intent);
        }

        /// <summary>
        /// Caches the intent as the one under review and fills the state, summary and detail labels
        /// from its plan's draft and the reservation's first order id.
        /// </summary>
        private void RenderReview(Domain.OrderIntent i)
        {
            Domain.BracketDraft d = i.Plan.Draft;
            int first = i.Plan.Reservation.FirstOrderId;
            _reviewIntent = i;
            Loc.BindExpression(ReviewStateLabel, TextBlock.TextProperty, () => IntentStateText(i), "Trade_");
            // F turns a missing preparation risk into a dash instead of failing.
            Loc.Bind(ReviewSummaryLabel, TextBlock.TextProperty,
                "Trade_CS_0_1_2_3_4_entry_limit_5_Stop_6_target_7_traili_0c1614",
                 d.Account, d.Instrument.DisplaySymbol, d.Instrument.Currency,
                 d.Direction == Domain.OrderDirection.Buy ? "BUY" : "SELL",
                 F(d.Quantity), F(d.EntryLimit), F(d.StopPrice), F(d.TargetPrice), F(d.TrailingAmount), d.GoodTillUtc,
                 F(i.PreparationRisk?.Report.StopRisk), i.Policy.Currency);
            TradingLocalization.SetText(ReviewLabel, TextBlock.TextProperty, () => IntentDetails(i, d, first), "Trade_");
            var source = i.StrategySource;
            // Strategy and reconciliation sections are appended only when the intent carries them.
            if (source is not null)
                TradingLocalization.AppendText(ReviewLabel, TextBlock.TextProperty, () => StrategyDecisionDetails(d, source), "Trade_");
            var proof = i.Reconciliation;
            if (proof is not null)
                TradingLocalization.AppendText(ReviewLabel, TextBlock.TextProperty, () => ReconciliationProofDetails(proof), "Trade_");
            ToolTip.SetTip(ReviewLabel, StrategySourceDetails(i));
        }

        private async void Reload(object sender, RoutedEventArgs e) => await Perform(ReloadAsync);
        /// <summary>
        /// Keeps the current intent's id; when nothing is selected the id is null and the reload
        /// falls back to the first item.
        /// </summary>
        private Task ReloadAsync() => ReloadAsync((IntentInput.SelectedItem as IntentChoice)?.Intent.Id);
        /// <summary>
        /// Lists stored intents once and shares the same array among five selectors. Each selector
        /// keeps its earlier choice by id and otherwise takes the first item, which is null when
        /// the list is empty.
        /// </summary>
        private async Task ReloadAsync(string? selected)
        {
            var all = (await _service.Store.ListAsync(_lifetime.Token)).Select(item => new IntentChoice(item)).ToArray();
            var protectionParent = (ProtectionParentInput.SelectedItem as IntentChoice)?.Intent.Id;
            ProtectionParentInput.ItemsSource = all;
            ProtectionParentInput.SelectedItem = all.FirstOrDefault(item => item.Intent.Id == protectionParent) ?? all.FirstOrDefault();
            var liquidationParent = (LiquidationParentInput.SelectedItem as IntentChoice)?.Intent.Id;
            LiquidationParentInput.ItemsSource = all;
            LiquidationParentInput.SelectedItem = all.FirstOrDefault(item => item.Intent.Id == liquidationParent) ?? all.FirstOrDefault();
            var amendParent = (AmendParentInput.SelectedItem as IntentChoice)?.Intent.Id;
            AmendParentInput.ItemsSource = all;
            AmendParentInput.SelectedItem = all.FirstOrDefault(item => item.Intent.Id == amendParent) ?? all.FirstOrDefault();
            var managed = (ManageParentInput.SelectedItem as IntentChoice)?.Intent.Id;
            ManageParentInput.ItemsSource = all;
            ManageParentInput.SelectedItem = all.FirstOrDefault(item => item.Intent.Id == managed) ?? all.FirstOrDefault();
            // The intent selector is set last, using the id passed in rather than its own previous
            // choice.
            IntentInput.ItemsSource = all;
            IntentInput.SelectedItem = all.FirstOrDefault(item => item.Intent.Id == selected) ?? all.FirstOrDefault();
        }

        private void Disarm(object sender, RoutedEventArgs e) { _service?.Disarm(); Refresh(); }
        /// <summary>
        /// The id is read before the call so the reload in finally can reselect it; an exception
        /// still reaches Perform after the reload.
        /// </summary>
        private async void Send(object sender, RoutedEventArgs e) => await Perform(async () =>
        {
            string id = Selected().Id;
            try { await _service.SendAsync(id, _lifetime.Token); }
            finally { await ReloadAsync(id); }
        });
        private async void Reconcile(object sender, RoutedEventArgs e) => await Perform(async () =>
        {
            string id = Selected().Id;
            try { await _service.ReconcileAsync(id, _lifetime.Token); }
            finally { await ReloadAsync(id); }
        });
        private async void Discard(object sender, RoutedEventArgs e) => await Perform(async () =>
        {
            string id = Selected().Id;
            try { await _service.DiscardAsync(id, _lifetime.Token); }
            finally { await ReloadAsync(id); }
        });
        /// <summary>
        /// Returns silently if an action is already running or there is no service. Any exception
        /// from the action is caught here and its message shown, so the async void handlers that
        /// await this do not raise unhandled exceptions. The finally block clears _busy and
        /// refreshes even after a failure.
        /// </summary>
        private async Task Perform(Func<Task> action)
        {
            if (_busy || _service == null) return;
            _busy = true; UpdateTicketActions();
            try { await action(); Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Ready_20c7c5"); }
            catch (Exception ex) { StatusLabel.Text = ex.Message; }
            finally { _busy = false; Refresh(); }
        }
        /// <summary>
        /// Invariant culture with optional digits drops trailing zeros and adds no grouping: 1.50
        /// becomes "1.5", 1234 becomes "1234", and null becomes a dash.
        /// </summary>
        private static string F(decimal? value) => value?.ToString("0.############################", CultureInfo.InvariantCulture) ?? "—";
        private Domain.OrderCancellationIntent SelectedCancellation()
            => (CancellationInput.SelectedItem as CancellationChoice)?.Intent
               ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_cancellation_to_review_3f425a"));
        /// <summary>
        /// Prefers the ledger's copy of the selected cancellation when its UpdatedAtUtc is not
        /// older than the listed one. If the service is null or no such copy exists, it falls back
        /// to the copy held by the choice.
        /// </summary>
        private void RefreshCancellation()
        {
            if (CancellationInput.SelectedItem is not CancellationChoice choice) return;
            Domain.OrderCancellationIntent i = _service?.GetContext().Ledger.Cancellations
                .FirstOrDefault(item => item.Id == choice.Intent.Id &&
                                        item.UpdatedAtUtc >= choice.Intent.UpdatedAtUtc)
                ?? choice.Intent;
            // The review reads the broker order being cancelled, its last status, the account
            // position and the protection state from the plan.
            Domain.OrderCancellationPlan p = i.Plan; Domain.BrokerOrder o = p.Target.Order;
            Loc.BindExpression(CancellationReviewLabel, TextBlock.TextProperty, () =>
                Loc.Format("Trade_CS_0_1_Account_2_3_4_5_6_order_ID_7_permanent_ID__35e5e3",
                i.Id, i.State, o.Account, p.Connection.Key, o.Instrument.DisplaySymbol, o.Side, o.OrderType, o.OrderId, o.PermanentId, o.ParentId,
                F(p.Target.LastStatus?.Filled), F(p.Target.LastStatus?.Remaining), F(p.AccountPosition),
                p.Protection.State,
                F(p.Protection.OpenQuantity), TradingLocalization.Reasons(p.Protection.Reasons, " "), TradingLocalization.Display(i.Message)), "Trade_");
        }
        private void CancellationChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_ready) return;
            _service?.Disarm();
            CancelTypedAccountInput.Text = "";
            CancelPaperConfirmation.IsChecked = false;
            // RefreshCancellation returns early when nothing is selected, so this placeholder
            // stays.
            if (CancellationInput.SelectedItem is null)
                Loc.Bind(CancellationReviewLabel, TextBlock.TextProperty, "Trade_CS_Select_a_prepared_or_recorded_cancellation_7ebc3d");
            RefreshCancellation();
        }

        private async void ReloadCancellations(object sender, RoutedEventArgs e) => await Perform(() => ReloadCancellationsAsync(null));
        private async Task ReloadCancellationsAsync(string? selected = null)
        {
            // A passed id wins; null falls back to the current selection's id.
            selected ??= (CancellationInput.SelectedItem as CancellationChoice)?.Intent.Id;
            IReadOnlyList<Domain.OrderCancellationIntent> intents =
                await _service!.Cancellations.ListAsync(_lifetime.Token);
            CancellationChoice[] all = intents.Select(item => new CancellationChoice(item)).ToArray();
            CancellationInput.ItemsSource = all;
            CancellationInput.SelectedItem = all.FirstOrDefault(item => item.Intent.Id == selected) ?? all.FirstOrDefault();
        }
        private async void SendCancellation(object sender, RoutedEventArgs e) => await Perform(async () =>
        {
            string id = SelectedCancellation().Id;
            try { await _service!.SendCancellationAsync(id, _lifetime.Token); }
            finally { await ReloadCancellationsAsync(id); }
        });
        private async void ReconcileCancellation(object sender, RoutedEventArgs e) => await Perform(async () =>
        {
            string id = SelectedCancellation().Id;
            try { await _service!.ReconcileCancellationAsync(id, _lifetime.Token); }
            finally { await ReloadCancellationsAsync(id); }
        });
        private async void DiscardCancellation(object sender, RoutedEventArgs e) => await Perform(async () =>
        {
            string id = SelectedCancellation().Id;
            try { await _service!.DiscardCancellationAsync(id, _lifetime.Token); }
            finally { await ReloadCancellationsAsync(id); }
        });
        /// <summary>
        /// Any numeric change clears the legacy suggestion. Only a user edit of one of the five
        /// amount inputs bumps the revision, clears the import and marks the amounts unsaved;
        /// values written by SetLegacyAmounts are skipped through _settingLegacyAmounts.
        /// </summary>
        private void LegacyInputChanged(object sender, NumericUpDownValueChangedEventArgs e)
        {
            if (!_ready) return;
            ClearLegacySuggestion();
            if (!_settingLegacyAmounts && IsLegacyAmountInput(sender))
            {
                // Bumping the revision makes any load still in flight discard its result.
                _legacyAmountsRevision++;
                ClearLegacyImport();
                Loc.BindExpression(LegacyAmountsStatusLabel, TextBlock.TextProperty, () =>
                    AccountInput.SelectedItem is string account
                        ? Loc.Format("Trade_CS_Unsaved_Manual_amounts_for_0_327195", account)
                        : Loc.Text("Trade_CS_Select_a_connected_account_to_save_these_Manua_ea23e1"), "Trade_");
            }
        }
        private bool IsLegacyAmountInput(object? sender) =>
            sender == LegacyAutoSizeInput || sender == LegacyAutoStopInput || sender == LegacyAutoTargetInput ||
            sender == LegacyFutureStopInput || sender == LegacyFutureTargetInput;
        /// <summary>
        /// Empty inputs read as zero.
        /// </summary>
        private TALRIVO.Application.Services.LegacyManualOrderAmounts ReadLegacyAmounts() => new()
        {
            AutoTradeSize = LegacyAutoSizeInput.Value ?? 0,
            AutoTradeStop = LegacyAutoStopInput.Value ?? 0,
            AutoTradeTarget = LegacyAutoTargetInput.Value ?? 0,
            FutureTrendStop = LegacyFutureStopInput.Value ?? 0,
            FutureTrendTarget = LegacyFutureTargetInput.Value ?? 0
        };
        private void SetLegacyAmounts(TALRIVO.Application.Services.LegacyManualOrderAmounts amounts)
        {
            // The flag stops LegacyInputChanged from treating these writes as user edits; finally
            // resets it even if a write throws.
            _settingLegacyAmounts = true;
            try
            {
                LegacyAutoSizeInput.Value = amounts.AutoTradeSize;
                LegacyAutoStopInput.Value = amounts.AutoTradeStop;
                LegacyAutoTargetInput.Value = amounts.AutoTradeTarget;
                LegacyFutureStopInput.Value = amounts.FutureTrendStop;
                LegacyFutureTargetInput.Value = amounts.FutureTrendTarget;
            }
            finally { _settingLegacyAmounts = false; }
        }
        /// <summary>
        /// Resets the five amounts to zero, then loads the saved amounts for the selected account.
        /// Results are applied only if nothing changed while the load ran.
        /// </summary>
        private async Task LoadLegacyAmountsForAccountAsync()
        {
            _legacyAmountsRevision++;
            ClearLegacyImport();
            SetLegacyAmounts(new());
            // The revision is taken after the bump, so it is the value this load owns.
            long revision = _legacyAmountsRevision;
            string? account = AccountInput.SelectedItem as string;
            if (account is null)
            {
                Loc.Bind(LegacyAmountsStatusLabel, TextBlock.TextProperty, "Trade_CS_Select_a_connected_account_to_load_or_save_its_f7497a");
                return;
            }
            if (_manualOrderAmounts == null)
            {
                Loc.Bind(LegacyAmountsStatusLabel, TextBlock.TextProperty, "Trade_CS_Manual_amount_storage_is_unavailable_in_this_s_42b012");
                return;
            }
            Loc.Bind(LegacyAmountsStatusLabel, TextBlock.TextProperty, "Trade_CS_Loading_Manual_amounts_for_0_d9ac31", account);
            try
            {
                var amounts = await _manualOrderAmounts.LoadAsync(account, _lifetime.Token);
                // Stale results are dropped: for example, a load that started at revision 4 is
                // ignored once an edit or a new load raises the counter to 5, or once the account
                // selection changes.
                if (_lifetime.IsCancellationRequested || AccountInput.SelectedItem as string != account ||
                    revision != _legacyAmountsRevision) return;
                // With no saved amounts the fields stay at the zeros set above.
                if (amounts != null) SetLegacyAmounts(amounts);
                Loc.BindExpression(LegacyAmountsStatusLabel, TextBlock.TextProperty, () =>
                    amounts is null
                        ? Loc.Format("Trade_CS_No_saved_Manual_amounts_for_0_enter_and_save_t_d615e7", account)
                        : Loc.Format("Trade_CS_Loaded_saved_Manual_amounts_for_0_d0b509", account), "Trade_");
            }
            catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
            catch (Exception ex)
            {
                // Errors are reported only if the account and revision are still the ones this
                // load started with; a cancellation caused by the window's lifetime is swallowed.
                if (AccountInput.SelectedItem as string == account && revision == _legacyAmountsRevision)
                    Loc.Bind(LegacyAmountsStatusLabel, TextBlock.TextProperty, "Trade_CS_Could_not_load_Manual_amounts_for_0_1_7fccde", account, ex.Message);
            }
        }
    }
}
