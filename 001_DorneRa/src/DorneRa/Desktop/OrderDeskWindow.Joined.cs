using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using DorneRa.Desktop.Localization;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

/// <summary>
/// Order desk members that only the older copy of this window held
/// (src/TALRIVO/Desktop/OrderDeskWindow*.cs), joined here and pointed at this copy's helpers.
/// </summary>
public partial class OrderDeskWindow
{
    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // Forces the choice lists to be rebuilt so their labels follow the new language.
        _choices = _observedChoices = "";
        Refresh();
    }

    private void RefreshQuantityRepair()
    {
        // The label is left as it is when the window is not ready, there is no service, or no
        // transmitted bracket is selected.
        if (!_ready || _service is null || AmendParentInput.SelectedItem is not IntentChoice item) return;
        // Only invalid-operation and overflow failures become label text; any other exception
        // propagates to the caller.
        try
        {
            QuantityRepairLabel.Text = QuantityRepairDetails(ExitQuantityRepairEvaluator.Evaluate(item.Intent, _service.GetContext()));
        }
        catch (Exception exception) when (exception is InvalidOperationException or OverflowException)
        {
            QuantityRepairLabel.Text = QuantityRepairFailure(exception);
        }
    }

    private async void PreviewLegacyImport(object? sender, RoutedEventArgs e)
    {
        // Cleared first, so a cancelled or failed pick leaves the import button disabled with no
        // stale preview behind.
        ClearLegacyImport();
        if (AccountInput.SelectedItem is not string account)
        {
            Loc.Bind(LegacyImportLabel, TextBlock.TextProperty, "Trade_CS_Choose_a_connected_account_before_reading_lega_e66568");
            return;
        }
        if (!StorageProvider.CanOpen)
        {
            Loc.Bind(LegacyImportLabel, TextBlock.TextProperty, "Trade_CS_A_local_file_picker_is_unavailable_on_this_des_ce5a1f");
            return;
        }
        try
        {
            var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Loc.Format("Trade_CS_Inspect_old_WinForms_db_Local_db_for_0_4e2d27", account),
                AllowMultiple = false,
                FileTypeFilter = [new FilePickerFileType(Loc.Text("Trade_CS_Legacy_SQLite_database_6b4ae9")) { Patterns = ["*.db"] }, FilePickerFileTypes.All]
            });
            // A cancelled picker gives an empty list, and a non-local item gives no path. Both end
            // here without a message.
            var path = files.FirstOrDefault()?.TryGetLocalPath();
            // An account switch while the picker is open drops the selection.
            if (path is null || AccountInput.SelectedItem as string != account) return;
            await PrepareLegacyImportAsync(path);
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (Exception exception)
        {
            // The error is shown only while the same account is still selected, so it does not
            // land on another account's view.
            if (AccountInput.SelectedItem as string == account)
                Loc.Bind(LegacyImportLabel, TextBlock.TextProperty, "Trade_CS_Could_not_choose_legacy_settings_0_ecb0d6", exception.Message);
        }
    }

    private void ClearLegacyImport()
    {
        _legacyImportPreview = null;
        ImportLegacyAmountsButton.IsEnabled = false;
        Loc.Bind(LegacyImportLabel, TextBlock.TextProperty, "Trade_CS_Optional_inspect_the_old_WinForms_db_Local_db__4b37c2");
    }

    /// <summary>
    /// A preview calculated for the other side must not stay applicable.
    /// </summary>
    private void LegacySideChanged(object? sender, SelectionChangedEventArgs e) { if (_ready) ClearLegacySuggestion(); }

    private void ClearLegacySuggestion()
    {
        _legacyManualPreview = null;
        ApplyLegacySuggestionButton.IsEnabled = false;
        Loc.Bind(LegacySuggestionLabel, TextBlock.TextProperty, "Trade_CS_Enter_the_applicable_amounts_then_calculate_a__0664f4");
    }

    private LegacyManualPreview CalculateLegacyPreview()
    {
        if (_service is null || InstrumentInput.SelectedItem is not ResolvedInstrument selected)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_resolved_instrument_first_7fe83b"));
        // Re-read from the current context by StableKey, skipping system instruments. An
        // instrument dropped since it was selected therefore throws instead of being used.
        var instrument = _service.GetContext().Market.FirstOrDefault(item => !item.IsSystemInstrument && item.Instrument.StableKey == selected.StableKey)?.Instrument
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Instrument_is_no_longer_in_the_current_workspa_ada0d7"));
        var amounts = ReadLegacyAmounts();
        // Index 0 is Buy; every other index is Sell.
        var direction = SideInput.SelectedIndex == 0 ? OrderDirection.Buy : OrderDirection.Sell;
        // An empty entry field becomes 0 before it reaches the calculator.
        var entry = EntryInput.Value ?? 0;
        var suggestion = LegacyManualOrderCalculator.Calculate(instrument, direction, entry, amounts);
        return new LegacyManualPreview(instrument, direction, entry, amounts, suggestion);
    }

    private void PreviewLegacySuggestion(object? sender, RoutedEventArgs e)
    {
        // Cleared first, so a failed calculation leaves Apply disabled and shows only the error.
        ClearLegacySuggestion();
        try
        {
            var preview = CalculateLegacyPreview();
            _legacyManualPreview = preview;
            ApplyLegacySuggestionButton.IsEnabled = true;
            LegacySuggestionLabel.Text = LegacySuggestionSummary(preview);
        }
        catch (Exception exception) { LegacySuggestionLabel.Text = exception.Message; }
    }

    private void ApplyLegacySuggestion(object? sender, RoutedEventArgs e)
    {
        if (_legacyManualPreview is not { } preview) return;
        try
        {
            // Recalculated and compared by value, so only the suggestion that was shown is copied.
            if (CalculateLegacyPreview() != preview)
                throw new InvalidOperationException(Loc.Text("Trade_CS_The_instrument_side_entry_or_amounts_changed_R_edf8b3"));
            // The draft's values are about to change, so the armed state and both confirmation
            // inputs are reset, as in Arm.
            _service!.Disarm();
            TypedAccountInput.Text = "";
            PaperConfirmation.IsChecked = false;
            QuantityInput.Value = preview.Suggestion.Quantity;
            StopInput.Value = preview.Suggestion.StopPrice;
            TargetInput.Value = preview.Suggestion.TargetPrice;
            // The suggestion carries no trailing amount, so the trailing input is set to 0.
            TrailingInput.Value = 0;
            // Clearing drops the stored preview, so the same suggestion cannot be copied twice.
            // The label is then overwritten with the copied message.
            ClearLegacySuggestion();
            LegacySuggestionLabel.Text = LegacySuggestionCopied(preview);
            Loc.Bind(RiskLabel, TextBlock.TextProperty, "Trade_CS_Legacy_calculation_copied_to_a_paper_draft_Run_c09e3c");
        }
        catch (Exception exception) { ClearLegacySuggestion(); LegacySuggestionLabel.Text = exception.Message; }
    }

    private OrderLiquidationIntent SelectedLiquidation() => (LiquidationInput.SelectedItem as LiquidationChoice)?.Intent
        ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_liquidation_3567fb"));

    private void ShowExposure(TextBlock label, IntentChoice parent)
    {
        var exposure = BracketProtectionEvaluator.Evaluate(parent.Intent, _service!.GetContext().Ledger);
        Loc.Bind(label, TextBlock.TextProperty, "Trade_CS_Observed_bracket_exposure_0_1_Preparation_chec_118bbb", AmendmentNumber(exposure.OpenQuantity), exposure.State);
    }

    private void RefreshLiquidation()
    {
        if (_service is not null && LiquidationParentInput.SelectedItem is IntentChoice parent) ShowExposure(LiquidationExposureLabel, parent);
        if (LiquidationInput.SelectedItem is not LiquidationChoice choice) return;
        // Prefers the ledger's record when it is not older than the choice. Without a service or a
        // match, the choice's own intent is shown.
        var intent = _service?.GetContext().Ledger.Liquidations.FirstOrDefault(item => IsCurrentLiquidation(choice, item)) ?? choice.Intent;
        LiquidationReviewLabel.Text = LiquidationDetails(new LiquidationChoice(intent));
    }

    private void LiquidationChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (!_ready) return;
        // A new selection must be armed again before anything is sent.
        _service?.Disarm();
        LiquidationTypedAccount.Text = "";
        LiquidationPaper.IsChecked = false;
        RefreshLiquidation();
    }

    private async void UseFullLiquidationQuantity(object? sender, RoutedEventArgs e) => await Perform(() =>
    {
        var intent = (LiquidationParentInput.SelectedItem as IntentChoice)?.Intent
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_reconciled_bracket_6fd54c"));
        var exposure = BracketProtectionEvaluator.Evaluate(intent, _service!.GetContext().Ledger);
        // Also true for null, so an unevaluated exposure is rejected just like a zero or negative
        // one.
        if (exposure.OpenQuantity is not > 0)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Refresh_and_reconcile_the_bracket_exposure_fir_6976e1"));
        LiquidationQuantity.Value = exposure.OpenQuantity.Value;
        return Task.CompletedTask;
    });

    private async void ReloadLiquidations(object? sender, RoutedEventArgs e) => await Perform(() => ReloadLiquidationsAsync());

    private async Task ReloadLiquidationsAsync(string? selected = null)
    {
        // A reload keeps the previous selection by Id. When that item is gone the first item is
        // taken, and an empty list leaves nothing selected.
        selected ??= (LiquidationInput.SelectedItem as LiquidationChoice)?.Intent.Id;
        var values = (await _service!.Liquidations.ListAsync(_lifetime.Token)).Select(item => new LiquidationChoice(item)).ToArray();
        LiquidationInput.ItemsSource = values;
        LiquidationInput.SelectedItem = values.FirstOrDefault(item => item.Intent.Id == selected) ?? values.FirstOrDefault();
        RefreshLiquidation();
    }

    private async void SendLiquidation(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        var id = SelectedLiquidation().Id;
        // The list reloads even when sending fails, so it reflects whatever state was recorded;
        // the exception still reaches Perform.
        try { await _service!.SendLiquidationAsync(id, _lifetime.Token); }
        finally { await ReloadLiquidationsAsync(id); }
    });

    private async void ReconcileLiquidation(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        var id = SelectedLiquidation().Id;
        try { await _service!.ReconcileLiquidationAsync(id, _lifetime.Token); }
        finally { await ReloadLiquidationsAsync(id); }
    });

    private async void DiscardLiquidation(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        var id = SelectedLiquidation().Id;
        try { await _service!.DiscardLiquidationAsync(id, _lifetime.Token); }
        finally { await ReloadLiquidationsAsync(id); }
    });

    private OrderProtectionIntent SelectedProtection() => (ProtectionInput.SelectedItem as ProtectionChoice)?.Intent
        ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_protection_43ca6e"));

    private void RefreshProtection()
    {
        if (_service is not null && ProtectionParentInput.SelectedItem is IntentChoice parent) ShowExposure(ProtectionExposureLabel, parent);
        if (ProtectionInput.SelectedItem is not ProtectionChoice choice) return;
        // Same staleness rule as IsCurrentLiquidation, written inline.
        var intent = _service?.GetContext().Ledger.Protections
            .FirstOrDefault(item => item.Id == choice.Intent.Id && item.UpdatedAtUtc >= choice.Intent.UpdatedAtUtc) ?? choice.Intent;
        var exposure = intent.Plan.Exposure;
        var draft = exposure.Parent.Plan.Draft;
        // Without an OCA target there is no target leg to replace.
        ReplacementTargetLeg.IsEnabled = intent.Plan.OcaTarget is not null;
        if (intent.Plan.OcaTarget is null) ReplacementTargetLeg.IsChecked = false;
        var target = intent.Plan.OcaTarget is null ? Loc.Text("Trade_Readout_Stop_only_no_target_recreated_7352c8e1")
            : Loc.Format("Trade_Readout_Linked_LMT_target_0_order_ID_1_OCA_2_type_2_32ce8e81", AmendmentNumber(intent.Plan.OcaTarget.Price), intent.Plan.OcaTarget.Reservation.FirstOrderId, intent.Id);
        ProtectionReviewLabel.Text = Loc.Format("Trade_CS_0_1_Account_2_3_4_5_6_GTC_7_units_order_ID_8_R_e93972",
            intent.Id, intent.State, draft.Account, exposure.Connection.Key, draft.Instrument.DisplaySymbol,
            draft.Direction == OrderDirection.Buy ? "SELL" : "BUY", intent.Plan.TrailingAmount is null ? "STP" : "TRAIL",
            AmendmentNumber(exposure.Quantity), exposure.Reservation.FirstOrderId,
            AmendmentNumber(exposure.OpenQuantity), AmendmentNumber(exposure.AccountPosition),
            AmendmentNumber(intent.Plan.StopPrice), AmendmentNumber(intent.Plan.TrailingAmount), AmendmentNumber(intent.Plan.NominalStopRisk),
            draft.Instrument.Currency, exposure.PriorOrders.Count,
            AmendmentNumber(intent.ExecutedQuantity), AmendmentNumber(intent.RemainingExposure), target, TradingLocalization.Display(intent.Message));
    }

    private void ProtectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (!_ready) return;
        // As with a liquidation change, a new protection must be armed and confirmed again.
        _service?.Disarm();
        ProtectionTypedAccount.Text = "";
        ProtectionPaper.IsChecked = false;
        RefreshProtection();
    }

    private async void ReloadProtections(object? sender, RoutedEventArgs e) => await Perform(() => ReloadProtectionsAsync());

    private async void UseOriginalProtection(object? sender, RoutedEventArgs e) => await Perform(() =>
    {
        var intent = (ProtectionParentInput.SelectedItem as IntentChoice)?.Intent
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_reconciled_bracket_6fd54c"));
        ProtectionStop.Value = intent.Plan.Draft.StopPrice;
        // A null trailing amount is shown as 0.
        ProtectionTrailing.Value = intent.Plan.Draft.TrailingAmount ?? 0;
        ProtectionTarget.Value = intent.Plan.Draft.TargetPrice;
        return Task.CompletedTask;
    });

    private void ReplacementTargetChanged(object? sender, RoutedEventArgs e)
    {
        if (!_ready) return;
        // Replacing the target leg leaves stop and trailing unchanged; both acknowledgements reset.
        var continuingProtection = ReplacementTargetLeg.IsChecked != true;
        ReplacementAmendTrailing.IsEnabled = continuingProtection;
        ReplacementAmendStop.IsEnabled = continuingProtection;
        // Both acknowledgements reset on every toggle, whichever way it goes.
        ReplacementAmendRisk.IsChecked = ProtectionCancelRisk.IsChecked = false;
    }
}
