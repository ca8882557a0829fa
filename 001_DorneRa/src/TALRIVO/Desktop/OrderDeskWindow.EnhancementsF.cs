/*
 * Wires the order desk's protection workflow and ticket editing to the service. Each protection
 * handler runs inside Perform, acts on the selected protection's id with the window's lifetime
 * token, and then reloads the protection, amendment or cancellation list so the relevant item is
 * selected after the refresh. Ticket inputs route into TicketChanged, which clears the risk
 * readout and refreshes button states through UpdateTicketActions. UpdateTicketActions allows
 * sending only when the window is idle, the reviewed intent waits for consent, and the current
 * consent matches that intent's account and connection.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

public partial class OrderDeskWindow
{
    // New amendment intention for the selected protection: either the target leg or the
    // stop/trailing pair changes; the review lands on the amendment tab.
    private async void PrepareReplacementAmendment(object? sender, RoutedEventArgs e)
    {
        await Perform(async () =>
        {
            // The target-leg checkbox decides which half of the change is filled. Unchecked, stop
            // and trailing are sent together and the target stays null.
            var change = ReplacementTargetLeg.IsChecked == true
                ? new OrderAmendmentChange(ReplacementAmendTarget.Value, null, null, null)
                : new OrderAmendmentChange(null, ReplacementAmendStop.Value, ReplacementAmendTrailing.Value, null);
            var amendment = await _service.PrepareProtectionAmendmentAsync(
                SelectedProtection().Id, change, ReplacementAmendRisk.IsChecked == true,
                _lifetime.Token, ReplacementTargetLeg.IsChecked == true);
            // The risk acknowledgement is cleared only after the service call succeeds, so the
            // next amendment must tick it again. If the call throws, this line is skipped and the
            // box stays ticked.
            ReplacementAmendRisk.IsChecked = false;
            await ReloadAmendmentsAsync(amendment.Id);
            OrderTabs.SelectedItem = AmendmentTab;
            // This is posted at Loaded priority so the scroll happens after the tab switch has
            // laid out the review label.
            Dispatcher.UIThread.Post(() => AmendmentReviewLabel.BringIntoView(), DispatcherPriority.Loaded);
        });
    }

    // --- protections: reviewed-prepare → arm → send/reconcile/discard ---
    private async void PrepareProtectionCancellation(object? sender, RoutedEventArgs e)
    {
        await Perform(async () =>
        {
            var choice = SelectedProtection();
            var cancellation = await _service.PrepareProtectionCancellationAsync(
                choice.Id, ProtectionCancelRisk.IsChecked == true, _lifetime.Token,
                ReplacementTargetLeg.IsChecked == true);
            ProtectionCancelRisk.IsChecked = false;
            // The new cancellation's id is passed so it becomes the selected item once the list is
            // reloaded.
            await ReloadCancellationsAsync(cancellation.Id);
            OrderTabs.SelectedItem = CancellationTab;
        });
    }

    private async void ReloadProtections(object? sender, RoutedEventArgs e) => await Perform(() => ReloadProtectionsAsync());

    private async Task ReloadProtectionsAsync(string? selected = null)
    {
        // An explicit id wins. Otherwise the current selection is remembered so a plain reload
        // does not move it.
        selected ??= (ProtectionInput.SelectedItem as ProtectionChoice)?.Intent.Id;
        var protections = (await _service.Protections.ListAsync(_lifetime.Token)).Select(item => new ProtectionChoice(item)).ToArray();
        ProtectionInput.ItemsSource = protections;
        // If the remembered id has disappeared, the first protection is selected, or null when the
        // list is empty.
        ProtectionInput.SelectedItem = protections.FirstOrDefault(item => item.Intent.Id == selected) ?? protections.FirstOrDefault();
        RefreshProtection();
    }

    private async void ArmProtection(object? sender, RoutedEventArgs e)
        => await Perform(() =>
        {
            var choice = SelectedProtection();
            // Only confirms the paper session for the account on the selected protection's parent
            // draft. A null typed account becomes an empty string.
            _service.ConfirmPaperSession(choice.Plan.Exposure.Parent.Plan.Draft.Account, ProtectionTypedAccount.Text ?? "", ProtectionPaper.IsChecked == true);
            return Task.CompletedTask;
        });

    /// <summary>
    /// The reload in finally runs even when sending throws, so the list shows the service's
    /// resulting state before the exception reaches Perform.
    /// </summary>
    private async void SendProtection(object? sender, RoutedEventArgs e)
        => await Perform(async () => { var id = SelectedProtection().Id; try { await _service.SendProtectionAsync(id, _lifetime.Token); } finally { await ReloadProtectionsAsync(id); } });

    private async void ReconcileProtection(object? sender, RoutedEventArgs e)
        => await Perform(async () => { var id = SelectedProtection().Id; try { await _service.ReconcileProtectionAsync(id, _lifetime.Token); } finally { await ReloadProtectionsAsync(id); } });

    private async void DiscardProtection(object? sender, RoutedEventArgs e)
        => await Perform(async () => { var id = SelectedProtection().Id; try { await _service.DiscardProtectionAsync(id, _lifetime.Token); } finally { await ReloadProtectionsAsync(id); } });

    // Every value that can change the draft or its risk number marks the clearance stale at once.
    private void TrackTicketChanges()
    {
        foreach (var input in new[] { QuantityInput, EntryInput, StopInput, TargetInput, TrailingInput, ExpiryInput, OrderNotionalInput, GrossInput, RiskInput, AccountStopBudgetInput, LossInput, FundsInput, SlotsInput, FeeInput })
        {
            // Only value changes mark the ticket stale. Other property notifications from the same
            // control are ignored.
            input.PropertyChanged += (_, change) =>
            {
                if (change.Property == NumericUpDown.ValueProperty) TicketChanged();
            };
        }
        foreach (var input in new[] { AccountInput, InstrumentInput, SideInput })
            input.SelectionChanged += (_, _) => TicketChanged();
        // For the currency text box, only edits to its text count as a ticket change.
        CurrencyInput.PropertyChanged += (_, change) => { if (change.Property == TextBox.TextProperty) TicketChanged(); };
        AccountStopBudgetEnabledInput.IsCheckedChanged += (_, _) => TicketChanged();
        // Picking an observed order only affects the copy button, so it refreshes actions without
        // the stale-risk message.
        ObservedOrderInput.SelectionChanged += (_, _) => UpdateTicketActions();
    }

    private void TicketChanged()
    {
        RiskSummaryLabel.Text = "Ticket or limits changed · run Check risk again. The prepared plan on the right stays unchanged.";
        RiskLabel.Text = "";
        InstrumentSummaryLabel.Text = InstrumentInput.SelectedItem is ResolvedInstrument resolved
            ? DescribeTicketInstrument(resolved)
            : "Choose a resolved instrument.";
        UpdateTicketActions();
    }

    private static string DescribeTicketInstrument(ResolvedInstrument instrument)
    {
        // Non-futures show the symbol, with "STK" rendered as Stock and any other type shown
        // verbatim. Futures take their description from StrategyContractSelection instead.
        if (instrument.SecurityType != "FUT")
            return $"{instrument.DisplaySymbol} · {(instrument.SecurityType == "STK" ? "Stock" : instrument.SecurityType)} · {instrument.Currency} · tick {F(instrument.MinTick)}";
        return $"{StrategyContractSelection.Describe(instrument)} · tick {F(instrument.MinTick)}";
    }

    private void UpdateTicketActions()
    {
        // Every action except disarm requires a service and no operation in progress.
        var idle = _service is not null && !_busy;
        TicketFields.IsEnabled = idle;
        CheckRiskButton.IsEnabled = PrepareButton.IsEnabled = ReloadIntentionsButton.IsEnabled = idle;
        UseMarketButton.IsEnabled = idle && InstrumentInput.SelectedItem is ResolvedInstrument;
        CopyObservedButton.IsEnabled = idle && ObservedOrderInput.SelectedItem is not null;
        // Arm, discard, typed account and paper confirmation need an intent waiting for consent.
        // Reconcile only needs some intent under review.
        var ready = _reviewIntent is not null && _reviewIntent.State == OrderIntentState.PreparedWaitingForConsent;
        ArmPaperButton.IsEnabled = DiscardIntentionButton.IsEnabled = idle && ready;
        ReconcileIntentionButton.IsEnabled = idle && _reviewIntent is not null;
        var consent = _service?.Consent;
        // Consent must match both the account and the connection of the reviewed intent. For
        // example, consent for the same account on another connection keeps Send off. The
        // null-forgiving access is only evaluated once ready has proved _reviewIntent non-null.
        SendBracketButton.IsEnabled = idle && ready
            && consent is not null && consent.Account == _reviewIntent!.Plan.Draft.Account
            && consent.Connection == _reviewIntent.Plan.Connection;
        TypedAccountInput.IsEnabled = PaperConfirmation.IsEnabled = idle && ready;
        // Disarm stays enabled even while busy, as long as a service exists.
        DisarmPaperButton.IsEnabled = _service is not null;
    }
}
