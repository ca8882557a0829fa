/*
 * Code-behind for the order desk's ticket area and its protection list. Ticket inputs are hooked
 * so that any edit clears the last risk result and re-runs the button-state check. The protection
 * actions send, reconcile or discard the selected protection through the service, then reload the
 * list and keep the same entry selected. The enabled state of every ticket button comes from
 * service readiness, the prepared intent under review, and the paper consent held by the service.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Avalonia.Threading;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class OrderDeskWindow : Avalonia.Controls.Window
{
    /// <summary>
    /// Keeps the selection across reloads: it uses the passed id, or else the id of the currently
    /// selected row, matches it against the fresh rows, and falls back to the first row (null when
    /// the list is empty).
    /// </summary>
    private async Task ReloadProtectionsAsync(string? selected = null)
    {
        selected ??= (ProtectionInput.SelectedItem as ProtectionChoice)?.Intent.Id;
        var rows = (await _service.Protections.ListAsync(_lifetime.Token)).Select(item => new ProtectionChoice(item)).ToArray();
        ProtectionInput.ItemsSource = rows;
        // Example: selected is "b" and the rows are a, b, c, so b is selected; if b has gone, a is
        // selected.
        ProtectionInput.SelectedItem = rows.FirstOrDefault(item => item.Intent.Id == selected) ?? rows.FirstOrDefault();
        RefreshProtection();
    }

    private void ArmProtection(object sender, Avalonia.Interactivity.RoutedEventArgs e) => OnConfirmProtectionPaperClick(e);

    /// <summary>
    /// The id is captured before the call, and the reload sits in finally, so the list shows the
    /// service's current state and reselects this protection even when sending throws.
    /// </summary>
    private async void SendProtection(object sender, Avalonia.Interactivity.RoutedEventArgs e) => await Perform(async () =>
    {
        var id = SelectedProtection().Id;
        try { await _service.SendProtectionAsync(id, _lifetime.Token); }
        finally { await ReloadProtectionsAsync(id); }
    });

    private async void ReconcileProtection(object sender, Avalonia.Interactivity.RoutedEventArgs e) => await Perform(async () =>
    {
        var id = SelectedProtection().Id;
        try { await _service.ReconcileProtectionAsync(id, _lifetime.Token); }
        finally { await ReloadProtectionsAsync(id); }
    });

    private async void DiscardProtection(object sender, Avalonia.Interactivity.RoutedEventArgs e) => await Perform(async () =>
    {
        var id = SelectedProtection().Id;
        try { await _service.DiscardProtectionAsync(id, _lifetime.Token); }
        finally { await ReloadProtectionsAsync(id); }
    });

    /// <summary>
    /// Wires every ticket input to TicketChanged, so an edit to any field invalidates the risk
    /// result shown.
    /// </summary>
    private void TrackTicketChanges()
    {
        foreach (var input in new[]
                 {
                     QuantityInput, EntryInput, StopInput, TargetInput, TrailingInput, ExpiryInput, OrderNotionalInput,
                     GrossInput, RiskInput, AccountStopBudgetInput, LossInput, FundsInput, SlotsInput, FeeInput
                 }) input.PropertyChanged += (_, change) =>
        {
            // PropertyChanged is raised for every Avalonia property, so only Value changes count
            // as ticket edits.
            if (change.Property == Avalonia.Controls.NumericUpDown.ValueProperty) TicketChanged();
        };
        foreach (var choice in new Avalonia.Controls.ComboBox[] { AccountInput, InstrumentInput, SideInput })
            choice.SelectionChanged += (_, _) => TicketChanged();
        CurrencyInput.PropertyChanged += (_, change) =>
        {
            if (change.Property == Avalonia.Controls.TextBox.TextProperty) TicketChanged();
        };
        AccountStopBudgetEnabledInput.IsCheckedChanged += (_, _) => TicketChanged();
        // Choosing an observed order changes only whether Copy is available, not the ticket, so
        // the risk result is kept.
        ObservedOrderInput.SelectionChanged += (_, _) => UpdateTicketActions();
    }

    /// <summary>
    /// Replaces the previous risk outcome with a prompt to check risk again, and re-describes the
    /// selected instrument.
    /// </summary>
    private void TicketChanged()
    {
        Loc.Bind(RiskSummaryLabel, Avalonia.Controls.TextBlock.TextProperty, "Trade_CS_Ticket_or_limits_changed_run_Check_risk_again__a18f1a");
        RiskLabel.Text = "";
        Loc.BindExpression(
            InstrumentSummaryLabel,
            Avalonia.Controls.TextBlock.TextProperty,
            () => InstrumentInput.SelectedItem is ResolvedInstrument instrument ? DescribeTicketInstrument(instrument) : Loc.Text("Trade_CS_Choose_a_resolved_instrument_bb06c1"),
            "Trade_");
        UpdateTicketActions();
    }

    /// <summary>
    /// Futures are described by StrategyContractSelection plus their tick size. Other types show
    /// symbol, type, currency and tick, with "STK" replaced by the localized stock label.
    /// </summary>
    private static string DescribeTicketInstrument(ResolvedInstrument instrument) => instrument.SecurityType switch
    {
        "FUT" => StrategyContractSelection.Describe(instrument) + Loc.Format("Trade_CS_tick_0_08bf30", F(instrument.MinTick)),
        _ => Loc.Format(
            "Trade_CS_0_1_2_tick_3_754967",
            instrument.DisplaySymbol,
            instrument.SecurityType == "STK" ? Loc.Text("Trade_CS_Stock_bcecf4") : instrument.SecurityType,
            instrument.Currency,
            F(instrument.MinTick)),
    };

    private void UpdateTicketActions()
    {
        var serviceReady = _service is not null && !_busy;
        TicketFields.IsEnabled = serviceReady;
        // The chained assignment gives Prepare and Reload the value of serviceReady, and Check
        // risk mirrors them.
        var draftButtonsReady = PrepareButton.IsEnabled = ReloadIntentionsButton.IsEnabled = serviceReady;
        CheckRiskButton.IsEnabled = draftButtonsReady;
        UseMarketButton.IsEnabled = serviceReady && InstrumentInput.SelectedItem is ResolvedInstrument;
        CopyObservedButton.IsEnabled = serviceReady && ObservedOrderInput.SelectedItem is not null;
        var intent = _reviewIntent;
        // Only a Prepared intent counts as unsent. Arm, discard, send and typed confirmation need
        // one, while reconcile accepts an intent in any state.
        var hasUnsentIntent = intent is not null && intent.State == OrderIntentState.Prepared;
        ArmPaperButton.IsEnabled = serviceReady && hasUnsentIntent;
        DiscardIntentionButton.IsEnabled = serviceReady && hasUnsentIntent;
        ReconcileIntentionButton.IsEnabled = serviceReady && _reviewIntent is not null;
        // Arm first: the Send button becomes available only after this workflow's
        // typed paper consent exists.
        var consent = _service?.Consent;
        // The consent must match both the draft account and the plan connection of the intent
        // under review. hasUnsentIntent already guarantees that _reviewIntent is non-null here.
        SendBracketButton.IsEnabled = serviceReady && hasUnsentIntent
            && consent is not null
            && consent.Account == _reviewIntent!.Plan.Draft.Account
            && consent.Connection == _reviewIntent.Plan.Connection;
        TypedAccountInput.IsEnabled = PaperConfirmation.IsEnabled = serviceReady && hasUnsentIntent;
        // Disarm ignores the busy flag and stays available whenever a service exists.
        DisarmPaperButton.IsEnabled = _service is not null;
    }
}
