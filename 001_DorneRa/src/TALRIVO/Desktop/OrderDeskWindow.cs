/*
 * Runs a paper-trading order desk: it fills a draft ticket from a live quote, previews exit
 * quantity repairs, and drives amendment intents through prepare, arm, send, reconcile and
 * discard. The service constructor sets up list display bindings, sets _ready, refreshes once,
 * then refreshes again every second until the window closes. Closing cancels _lifetime, whose
 * token every service call here receives. Amendment actions run inside Perform and then reload the
 * amendment list, reselecting the affected id. Selection changes disarm the service and clear the
 * typed confirmations, so an arming never carries over to a different amendment.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Avalonia.Controls;
using Avalonia.Media;

namespace TALRIVO.Desktop;
public partial class OrderDeskWindow
{
    /// <summary>
    /// Cancelled on Closed; its token reaches every service call and the busy-wait delay in
    /// ReviewIntentionAsync, so pending work ends with the window.
    /// </summary>
    readonly CancellationTokenSource _lifetime = new();
    string _choices = "";
    string _observedChoices = "";
    string _observedConnection = "";
    /// <summary>
    /// Used alone, this leaves _service null, so SelectInstrument and SeedManualQuote return false;
    /// the service constructor runs it first.
    /// </summary>
    public OrderDeskWindow()
    {
        InitializeComponent();
        TrackTicketChanges();
    }
    /// <summary>
    /// Refreshes before searching so the list holds current instruments; the match is exact on
    /// StableKey, and a miss leaves the selection unchanged and reports it in the status label.
    /// </summary>
    public bool SelectInstrument(string stableKey)
    {
        if (_service is null) return false;
        Refresh();
        var instrument = InstrumentInput.Items.OfType<ResolvedInstrument>()
            .FirstOrDefault(item => item.StableKey == stableKey);
        if (instrument is null)
        {
            StatusLabel.Text = "This instrument is no longer resolved in the paper order desk.";
            return false;
        }
        InstrumentInput.SelectedItem = instrument;
        OrderTabs.SelectedIndex = 0;
        StatusLabel.Text = "Review " + instrument.DisplaySymbol + " before preparing a paper order.";
        Activate();
        return true;
    }
    /// <summary>
    /// Needs a connected session and a non-system instrument; a buy copies the ask and a sell the
    /// bid, e.g. Buy with ask 101.25 gives entry 101.25, quantity 1 and zero stop, target and
    /// trailing.
    /// </summary>
    public bool SeedManualQuote(string stableKey, OrderDirection direction)
    {
        const int quantity = 1;
        if (_service is null) return false;
        var context = _service.GetContext();
        if (context.Session.State != BrokerConnectionState.Connected) return false;
        var runtime = context.Market.FirstOrDefault(item =>
            !item.IsSystemInstrument && item.Instrument.StableKey == stableKey);
        var quote = ManualTradeQuoteProjection.Build(runtime, DateTimeOffset.UtcNow);
        var entry = direction == OrderDirection.Buy ? quote.BuyAtAsk : quote.SellAtBid;
        // Checked before SelectInstrument so a missing quote leaves the current ticket and tab
        // untouched.
        if (!entry.HasValue)
        {
            StatusLabel.Text = "Current live bid/ask is unavailable; no paper ticket was filled.";
            return false;
        }
        if (!SelectInstrument(stableKey)) return false;
        // Disarming and clearing the typed account and checkbox make the new draft need a fresh
        // paper confirmation.
        _service.Disarm();
        TypedAccountInput.Text = "";
        PaperConfirmation.IsChecked = false;
        SideInput.SelectedIndex = direction == OrderDirection.Buy ? 0 : 1;
        QuantityInput.Value = quantity;
        EntryInput.Value = entry.Value;
        StopInput.Value = 0m;
        TargetInput.Value = 0m;
        TrailingInput.Value = 0m;
        RiskLabel.Text = "Quote copied to a paper draft. Enter stop and target, check risk, then prepare for review. "
            + "No order was prepared or sent.";
        StatusLabel.Text = quote.Symbol + ": " + direction + " draft at " + F(entry) + " " + quote.Currency
            + "; review all values before preparing.";
        return true;
    }
    public OrderDeskWindow(OrderCommandService service, IManualOrderAmountsStore? manualOrderAmounts = null) : this()
    {
        _service = service;
        _manualOrderAmounts = manualOrderAmounts;
        // A null item shows as empty text instead of a description.
        InstrumentInput.DisplayMemberBinding = new Avalonia.Data.Binding()
        {
            Converter = new Avalonia.Data.Converters.FuncValueConverter<ResolvedInstrument?, string>(
                instrument => instrument is null ? "" : DescribeTicketInstrument(instrument))
        };
        ObservedOrderInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        IntentInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        ManageParentInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        CancellationInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        AmendParentInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        LiquidationParentInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        ProtectionParentInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        ProtectionInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        LiquidationInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        AmendmentInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        // Set only after the bindings so handlers that test _ready do nothing while the window is
        // still being wired.
        _ready = true;
        Refresh();
        // Ticks each second at background priority on the UI dispatcher; Closed stops it.
        var timer = new Avalonia.Threading.DispatcherTimer(
            TimeSpan.FromSeconds(1),
            Avalonia.Threading.DispatcherPriority.Background,
            (s, e) => Refresh());
        timer.Start();
        // The reload task is discarded, so the Opened handler returns without waiting for
        // connections to load.
        Opened += (s, e) => _ = ReloadConnections();
        Closed += (s, e) => { _lifetime.Cancel(); timer.Stop(); };
    }

    void RefreshAmendment()
    {
        // The ledger copy wins only if its UpdatedAtUtc is not older than the chosen snapshot;
        // otherwise the snapshot itself is shown.
        if (AmendmentInput.SelectedItem is not AmendmentChoice choice) return;
        var intent =
            _service?.GetContext().Ledger.Amendments.FirstOrDefault(item =>
                item.Id == choice.Intent.Id && item.UpdatedAtUtc >= choice.Intent.UpdatedAtUtc) ??
            choice.Intent;
        var plan = intent.Plan;
        var order = plan.Target.Order;
        // Each value shows as before → after, with a null change keeping the current value, e.g.
        // limit 50 with no limit change reads "50 → 50".
        AmendmentReviewLabel.Text =
            intent.Id + " · " + intent.State +
            (plan.ReplacementStop is null ? "" : " · replacement protection revision " + plan.ReplacementRevision) +
            "\nAccount " + order.Account + " · " + plan.Connection.Key +
            "\n" + order.Instrument.DisplaySymbol + " · " + order.Side + " " + order.OrderType +
            " · order ID " + order.OrderId + " · permanent ID " + order.PermanentId + " · parent " + order.ParentId +
            "\nReviewed filled " + AmendmentNumber(plan.Target.LastStatus?.Filled) +
            " / remaining " + AmendmentNumber(plan.Target.LastStatus?.Remaining) +
            " · account position " + AmendmentNumber(plan.AccountPosition) +
            "\nProtection at review: " + plan.Protection.State +
            " · bracket open " + AmendmentNumber(plan.Protection.OpenQuantity) +
            "\n" + (plan.Change.TotalQuantity is null
                ? "Changed prices may execute immediately. Quantities remain unchanged."
                : "Calculated exit quantity repair. Prices and entry remain unchanged; recheck the other exit after confirmation.") +
            "\nTotal quantity " + AmendmentNumber(order.Quantity) + " → " + AmendmentNumber(plan.Change.TotalQuantity ?? order.Quantity) +
            "\nLimit " + AmendmentNumber(order.LimitPrice) + " → " + AmendmentNumber(plan.Change.LimitPrice ?? order.LimitPrice) +
            " · stop " + AmendmentNumber(order.StopPrice) + " → " + AmendmentNumber(plan.Change.StopPrice ?? order.StopPrice) +
            " · trailing " + AmendmentNumber(order.TrailingAmount) + " → " + AmendmentNumber(plan.Change.TrailingAmount ?? order.TrailingAmount) +
            "\nNominal stop risk with fees " + AmendmentNumber(plan.NominalStopRisk) + " " + order.Instrument.Currency +
            "\n" + string.Join(" ", plan.Protection.Reasons) +
            "\n" + intent.Message;
    }
    void AmendmentChanged(object? sender, SelectionChangedEventArgs e)
    {
        // During setup the handler does nothing, so binding the list cannot disarm the service.
        if (!_ready) return;
        _service?.Disarm();
        AmendTypedAccountInput.Text = "";
        AmendPaperConfirmation.IsChecked = false;
        if (AmendmentInput.SelectedItem is null) AmendmentReviewLabel.Text = "Select a prepared or recorded amendment.";
        RefreshAmendment();
    }
    async void PrepareAmendment(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await Perform(async () =>
    {
        // Throws when no bracket is selected; a null total quantity in the change means only
        // prices are amended.
        var parent = (AmendParentInput.SelectedItem as IntentChoice)?.Intent
            ?? throw new InvalidOperationException("Select a transmitted bracket.");
        var result = await _service!.PrepareAmendmentAsync(
            parent.Id, AmendLegInput.SelectedIndex, new OrderAmendmentChange(AmendLimitInput.Value, AmendStopInput.Value,
            AmendTrailingInput.Value, null), AmendLinkedRisk.IsChecked == true, _lifetime.Token);
        // Reset only after a successful prepare, so each later prepare needs the linked-risk box
        // ticked again.
        AmendLinkedRisk.IsChecked = false;
        await ReloadAmendmentsAsync(result.Id);
    });

    void RefreshQuantityRepair()
    {
        // Returns without touching the label unless the window is ready, a service exists and a
        // bracket is selected.
        if (!_ready || _service is null || AmendParentInput.SelectedItem is not IntentChoice item) return;
        try
        {
            var review = ExitQuantityRepairEvaluator.Evaluate(item.Intent, _service.GetContext());
            QuantityRepairLabel.Text = review.Steps.Count == 0
                ? "Open exposure " + AmendmentNumber(review.OpenQuantity) + ". Active exit quantities already match."
                : "Open exposure " + AmendmentNumber(review.OpenQuantity) + " · " + review.Steps.Count +
                    " exit quantities to repair. " + string.Join(" ", review.Steps.Select(step =>
                        (step.LegOffset == 2 ? "Stop" : "Target") + " #" + step.OrderId + ": remaining " +
                        AmendmentNumber(step.CurrentRemaining) + " → " + AmendmentNumber(step.DesiredRemaining) +
                        "; total " + AmendmentNumber(step.DesiredTotal) + " includes " + AmendmentNumber(step.Filled) +
                        " already filled."));
        }
        catch (Exception exception) when (exception is InvalidOperationException or OverflowException)
        {
            // Only InvalidOperationException and OverflowException are shown here; other
            // exceptions propagate.
            QuantityRepairLabel.Text = "Quantity repair: " + exception.Message;
        }
    }
    async void PrepareExitQuantityRepair(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await Perform(async () =>
    {
        var parent = (AmendParentInput.SelectedItem as IntentChoice)?.Intent
            ?? throw new InvalidOperationException("Select a transmitted bracket.");
        // Prepares only the next repair step; the label above previews all steps for the selected
        // bracket.
        var result = await _service!.PrepareNextExitQuantityRepairAsync(
            parent.Id,
            AmendLinkedRisk.IsChecked == true,
            _lifetime.Token);
        AmendLinkedRisk.IsChecked = false;
        await ReloadAmendmentsAsync(result.Id);
    });
    async void ReloadAmendments(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        await Perform(() => ReloadAmendmentsAsync());
    async Task ReloadAmendmentsAsync(string? selected = null)
    {
        // An explicit id wins, else the current selection is kept; if neither is in the new list
        // the first item is picked, and an empty list leaves nothing selected.
        selected ??= (AmendmentInput.SelectedItem as AmendmentChoice)?.Intent.Id;
        var values = (await _service!.Amendments.ListAsync(_lifetime.Token)).Select(item => new AmendmentChoice(item)).ToArray();
        AmendmentInput.ItemsSource = values;
        AmendmentInput.SelectedItem = values.FirstOrDefault(item => item.Intent.Id == selected) ?? values.FirstOrDefault();
    }
    async void ArmAmendment(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await Perform(() =>
    {
        // Confirms against the account of the selected amendment's target order, so the typed
        // account must match that order, not the ticket.
        _service!.ConfirmPaperSession(
            SelectedAmendment().Plan.Target.Order.Account, AmendTypedAccountInput.Text ?? "",
            AmendPaperConfirmation.IsChecked == true);
        return Task.CompletedTask;
    });
    async void SendAmendment(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await Perform(async () =>
    {
        var id = SelectedAmendment().Id;
        // Reloading in finally shows the recorded state even when sending throws.
        try { await _service!.SendAmendmentAsync(id, _lifetime.Token); }
        finally { await ReloadAmendmentsAsync(id); }
    });
    async void ReconcileAmendment(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await Perform(async () =>
    {
        var id = SelectedAmendment().Id;
        try { await _service!.ReconcileAmendmentAsync(id, _lifetime.Token); }
        finally { await ReloadAmendmentsAsync(id); }
    });
    async void DiscardAmendment(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await Perform(async () =>
    {
        var id = SelectedAmendment().Id;
        try { await _service!.DiscardAmendmentAsync(id, _lifetime.Token); }
        finally { await ReloadAmendmentsAsync(id); }
    });
    /// <summary>
    /// Invariant culture with up to 28 optional decimals drops trailing zeros, e.g. 1.50 shows
    /// "1.5"; null shows "—".
    /// </summary>
    static string AmendmentNumber(decimal? value) => value?.ToString(
        "0.############################", System.Globalization.CultureInfo.InvariantCulture) ?? "—";

    /// <summary>
    /// Polls every 25 ms until _busy clears; once the window has closed, the cancelled token makes
    /// the delay throw, ending the wait.
    /// </summary>
    public async Task ReviewIntentionAsync(string id)
    {
        while (_busy) await Task.Delay(25, _lifetime.Token);
        await ReloadAsync(id);
        OrderTabs.SelectedItem = TicketTab;
        // Resets the review scroll to the top so the reloaded intention starts in view.
        ReviewScroll.Offset = default;
        Activate();
    }
}
