/*
 * Window logic for three workflows, all tied to the selected account or bracket: importing five
 * Manual amounts from a legacy SQLite file and turning them into a paper suggestion; preparing,
 * arming, sending, reconciling and discarding liquidation intents; and preparing protection
 * intents for a bracket's open exposure. The legacy path needs its steps in order: preview a file,
 * then import it, then calculate a suggestion, then apply it. The counter _legacyAmountsRevision,
 * paired with _legacyImportRevision, makes a preview go stale once amounts change. Liquidation and
 * protection actions run through Perform and read state from the service context's ledger. A
 * selection change in those lists disarms the session, so it must be confirmed again before
 * sending.
 */
using TALRIVO.Application;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.IB;
using TALRIVO.Persistence;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;

namespace TALRIVO.Desktop;

public partial class OrderDeskWindow : Window
{
    /// <summary>
    /// Captures the selected account before awaiting the picker. If the selection differs when the
    /// picker returns, the file is dropped, so a database chosen for one account is never previewed
    /// against another. A cancellation caused by the window's lifetime token is swallowed without a
    /// message.
    /// </summary>
    private async void PreviewLegacyImport(object sender, RoutedEventArgs e)
    {
        ClearLegacyImport();
        if (AccountInput.SelectedItem is not string account)
        {
            LegacyImportLabel.Text = "Choose a connected account before reading legacy settings.";
            return;
        }
        // With no picker available, the handler stops with a message instead of letting
        // OpenFilePickerAsync fail.
        if (!StorageProvider.CanOpen)
        {
            LegacyImportLabel.Text = "A local file picker is unavailable on this desktop.";
            return;
        }

        try
        {
            var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Inspect old WinForms db/Local.db for " + account,
                AllowMultiple = false,
                FileTypeFilter = [new FilePickerFileType("Legacy SQLite database") { Patterns = ["*.db"] }, FilePickerFileTypes.All]
            });
            // A cancelled picker gives an empty list, so file is null. TryGetLocalPath returns
            // null for items without a local path. Both cases end quietly at the check below.
            var file = files.FirstOrDefault();
            var path = file?.TryGetLocalPath();
            if (path is null || AccountInput.SelectedItem as string != account) return;
            await PreviewLegacyImportFileAsync(path);
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (Exception exception)
        {
            // The error is shown only if the same account is still selected, so a late failure
            // cannot overwrite the label for another account.
            if (AccountInput.SelectedItem as string == account) LegacyImportLabel.Text = "Could not choose legacy settings: " + exception.Message;
        }
    }

    /// <summary>
    /// Returns true only when a preview was stored and displayed. It clears any earlier preview
    /// first, so a failed or stale read leaves nothing that ImportLegacyAmounts could save.
    /// </summary>
    public async Task<bool> PreviewLegacyImportFileAsync(string path)
    {
        ClearLegacyImport();
        if (AccountInput.SelectedItem is not string account)
        {
            LegacyImportLabel.Text = "Choose a connected account before reading legacy settings.";
            return false;
        }
        // A snapshot of the amounts revision. If amounts are saved or imported while the file is
        // read, the counter moves and the result below is discarded as stale.
        var revision = _legacyAmountsRevision;
        try
        {
            var preview = await LegacyManualOrderImportReader.InspectAsync(path, account, _lifetime.Token);
            // Three staleness checks after the await: the window is shutting down, the account
            // selection changed, or the amounts revision moved.
            if (_lifetime.IsCancellationRequested || AccountInput.SelectedItem as string != account || _legacyAmountsRevision != revision)
                return false;
            _legacyImportPreview = preview;
            // Records which revision this preview was taken against. ImportLegacyAmounts refuses
            // to save once the current counter differs from it.
            _legacyImportRevision = revision;
            // The preview is still shown when no amounts store exists, but Import stays disabled
            // because there is nowhere to save.
            ImportLegacyAmountsButton.IsEnabled = _manualOrderAmounts is not null;
            // Shows all five values. An empty DefaultedFields list means every key was found in
            // the file; otherwise the keys that fell back to defaults are listed.
            LegacyImportLabel.Text = $"{Path.GetFileName(path)} · {account}: AutoTrade size {F(preview.Amounts.AutoTradeSize)}, "
                + $"stop {F(preview.Amounts.AutoTradeStop)}, exit {F(preview.Amounts.AutoTradeTarget)}; "
                + $"FutureTrend stop {F(preview.Amounts.FutureTrendStop)}, exit {F(preview.Amounts.FutureTrendTarget)}. "
                + (preview.DefaultedFields.Count == 0
                    ? "All five values were saved in the legacy database."
                    : "Legacy defaults used for missing keys: " + string.Join(", ", preview.DefaultedFields) + ".")
                + " Importing replaces the saved Manual amounts for this account only; it does not enable trading.";
            return true;
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { return false; }
        catch (Exception exception)
        {
            if (AccountInput.SelectedItem as string == account && _legacyAmountsRevision == revision)
                LegacyImportLabel.Text = "Could not inspect legacy settings: " + exception.Message;
            return false;
        }
    }

    /// <summary>
    /// Checks the stored preview again against the current account and revision. Any mismatch
    /// clears the preview instead of importing, so only a preview that is still current can be
    /// saved.
    /// </summary>
    private async void ImportLegacyAmounts(object sender, RoutedEventArgs e)
    {
        var preview = _legacyImportPreview;
        if (preview is null || _manualOrderAmounts is null || AccountInput.SelectedItem as string != preview.Account
            || _legacyAmountsRevision != _legacyImportRevision)
        {
            ClearLegacyImport();
            return;
        }
        // Disabled while the save runs, so a second click cannot start a second save of the same
        // preview.
        ImportLegacyAmountsButton.IsEnabled = false;
        try
        {
            await _manualOrderAmounts.SaveAsync(preview.Account, preview.Amounts, _lifetime.Token);
            // If the account or revision changed during the save, the window is left as it is. The
            // save already made is not rolled back.
            if (_lifetime.IsCancellationRequested || AccountInput.SelectedItem as string != preview.Account
                || _legacyAmountsRevision != _legacyImportRevision)
                return;
            SetLegacyAmounts(preview.Amounts);
            // The counter is bumped after applying. Any preview or suggestion taken against the
            // old amounts now fails its revision check, and the suggestion is cleared because it
            // used the old amounts.
            _legacyAmountsRevision++;
            ClearLegacySuggestion();
            ClearLegacyImport();
            LegacyImportLabel.Text = "Imported and saved five Manual amounts for " + preview.Account
                + ". Review them before calculating a paper suggestion.";
            LegacyAmountsStatusLabel.Text = "Saved imported Manual amounts for " + preview.Account + ".";
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (Exception exception)
        {
            // The button is enabled again only while the preview is still current, so a retry
            // saves the same values.
            if (AccountInput.SelectedItem as string == preview.Account && _legacyAmountsRevision == _legacyImportRevision)
            {
                LegacyImportLabel.Text = "Could not import legacy settings: " + exception.Message;
                ImportLegacyAmountsButton.IsEnabled = true;
            }
        }
    }

    /// <summary>
    /// A side change makes the stored suggestion invalid. The _ready check skips this while the
    /// flag is unset.
    /// </summary>
    private void LegacySideChanged(object sender, SelectionChangedEventArgs e) { if (_ready) ClearLegacySuggestion(); }
    /// <summary>
    /// Drops the stored suggestion and disables Apply, so Apply always needs a fresh calculation.
    /// </summary>
    private void ClearLegacySuggestion()
    {
        _legacyManualPreview = null;
        ApplyLegacySuggestionButton.IsEnabled = false;
        LegacySuggestionLabel.Text = "Enter the applicable amounts, then calculate a suggestion.";
    }

    /// <summary>
    /// The instrument is looked up again in the service's Market by StableKey, skipping system
    /// instruments, so a stale list item fails with a message. Side index 0 maps to Buy and any
    /// other index to Sell. A blank entry price becomes 0.
    /// </summary>
    private LegacyManualPreview CalculateLegacyPreview()
    {
        if (_service is null || InstrumentInput.SelectedItem is not ResolvedInstrument selected) throw new InvalidOperationException("Select a resolved instrument first.");
        var instrument = _service.GetContext().Market.FirstOrDefault(item => !item.IsSystemInstrument && item.Instrument.StableKey == selected.StableKey)?.Instrument
            ?? throw new InvalidOperationException("The selected instrument is no longer in the workspace.");
        var amounts = ReadLegacyAmounts();
        var direction = SideInput.SelectedIndex == 0 ? OrderDirection.Buy : OrderDirection.Sell;
        var entry = EntryInput.Value ?? 0;
        var suggestion = LegacyManualOrderCalculator.Calculate(instrument, direction, entry, amounts);
        return new LegacyManualPreview(instrument, direction, entry, amounts, suggestion);
    }

    /// <summary>
    /// Clears the suggestion first, so a failed calculation leaves Apply disabled. Any exception's
    /// message goes to the suggestion label.
    /// </summary>
    private void PreviewLegacySuggestion(object sender, RoutedEventArgs e)
    {
        ClearLegacySuggestion();
        try
        {
            var preview = CalculateLegacyPreview();
            _legacyManualPreview = preview;
            ApplyLegacySuggestionButton.IsEnabled = true;
            LegacySuggestionLabel.Text = $"{preview.Suggestion.SourceDescription}\n{preview.Direction} {F(preview.Suggestion.Quantity)} × {preview.Instrument.DisplaySymbol} at {F(preview.EntryPrice)} {preview.Instrument.Currency} · stop {F(preview.Suggestion.StopPrice)} · target {F(preview.Suggestion.TargetPrice)}. Review before copying; no order was prepared.";
        }
        catch (Exception exception) { LegacySuggestionLabel.Text = exception.Message; }
    }

    /// <summary>
    /// Recalculates from the current inputs and compares the result with the stored preview. If the
    /// instrument, side, entry or amounts changed, the copy is refused and the preview is cleared.
    /// </summary>
    private void ApplyLegacySuggestion(object sender, RoutedEventArgs e)
    {
        if (_legacyManualPreview is not { } preview) return;
        try
        {
            if (CalculateLegacyPreview() != preview) throw new InvalidOperationException("The instrument, side, entry or amounts changed. Recalculate the suggestion.");
            // The draft is about to change, so the session is disarmed and both confirmation
            // inputs are reset. The user must confirm the paper session again for the new values.
            _service!.Disarm();
            TypedAccountInput.Text = "";
            PaperConfirmation.IsChecked = false;
            QuantityInput.Value = preview.Suggestion.Quantity;
            StopInput.Value = preview.Suggestion.StopPrice;
            TargetInput.Value = preview.Suggestion.TargetPrice;
            // Trailing is set to 0, so only the calculated stop and target fields apply to the
            // draft.
            TrailingInput.Value = 0;
            ClearLegacySuggestion();
            LegacySuggestionLabel.Text = preview.Suggestion.SourceDescription + " copied to the paper draft. "
                + "Review quantity, stop, target and risk; trailing and CFD were not selected. No order was prepared or sent.";
            RiskLabel.Text = "Legacy calculation copied to a paper draft. Run Check risk before preparing for review.";
        }
        catch (Exception exception) { ClearLegacySuggestion(); LegacySuggestionLabel.Text = exception.Message; }
    }

    /// <summary>
    /// Throws when nothing is selected; callers rely on this through Perform to stop the action.
    /// </summary>
    private OrderLiquidationIntent SelectedLiquidation() => (LiquidationInput.SelectedItem as LiquidationChoice)?.Intent
        ?? throw new InvalidOperationException("Select a liquidation.");

    /// <summary>
    /// The exposure line comes from the selected parent bracket and is shown even when no
    /// liquidation is selected. The review then uses the ledger's copy of the intent only when it
    /// has the same Id and an UpdatedAtUtc no older than the list item's copy; otherwise it falls
    /// back to the list item.
    /// </summary>
    private void RefreshLiquidation()
    {
        if (_service is not null && LiquidationParentInput.SelectedItem is IntentChoice parent)
        {
            var exposure = BracketProtectionEvaluator.Evaluate(parent.Intent, _service.GetContext().Ledger);
            LiquidationExposureLabel.Text =
                $"Observed bracket exposure {AmendmentNumber(exposure.OpenQuantity)} · {exposure.State}. " +
                "Preparation checks the current portfolio and terminal orders again.";
        }
        if (LiquidationInput.SelectedItem is not LiquidationChoice choice) return;
        var intent = _service?.GetContext().Ledger.Liquidations
            .FirstOrDefault(item => item.Id == choice.Intent.Id && item.UpdatedAtUtc >= choice.Intent.UpdatedAtUtc)
            ?? choice.Intent;
        var plan = intent.Plan;
        var draft = plan.Parent.Plan.Draft;
        // The side shown is the opposite of the entry's side, because liquidation closes the
        // position: a Buy entry is shown as SELL. As an example of the residual, open quantity 10
        // with a plan quantity of 4 gives 6.
        LiquidationReviewLabel.Text =
            $"{intent.Id} · {intent.State}" + Environment.NewLine +
            $"Account {draft.Account} · {plan.Connection.Key}" + Environment.NewLine +
            $"{draft.Instrument.DisplaySymbol} · {(draft.Direction == OrderDirection.Buy ? "SELL" : "BUY")} MKT DAY · " +
            $"{AmendmentNumber(plan.Quantity)} units · order ID {plan.Reservation.FirstOrderId}" + Environment.NewLine +
            $"Reviewed open exposure {AmendmentNumber(plan.OpenQuantity)} · signed account position {AmendmentNumber(plan.AccountPosition)}" + Environment.NewLine +
            $"Planned residual {AmendmentNumber(plan.OpenQuantity - plan.Quantity)} · existing entry/exit orders confirmed terminal: {plan.PriorOrders.Count}" + Environment.NewLine +
            $"Executed {AmendmentNumber(intent.ExecutedQuantity)} · confirmed residual {AmendmentNumber(intent.RemainingExposure)}" + Environment.NewLine +
            "Market execution has no price guarantee. Any residual position is unprotected." + Environment.NewLine +
            intent.Message;
    }

    /// <summary>
    /// Changing the selected liquidation disarms the service and clears the typed account and paper
    /// check. A confirmation made for one liquidation therefore never carries over to another.
    /// </summary>
    private void LiquidationChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (!_ready) return;
        _service?.Disarm();
        LiquidationTypedAccount.Text = "";
        LiquidationPaper.IsChecked = false;
        RefreshLiquidation();
    }

    /// <summary>
    /// The pattern is not &gt; 0 also rejects a null OpenQuantity. Recovering or Liquidating states
    /// are refused, so the full quantity is copied only from a settled exposure.
    /// </summary>
    private async void UseFullLiquidationQuantity(object sender, RoutedEventArgs e) => await Perform(() =>
    {
        var intent = (LiquidationParentInput.SelectedItem as IntentChoice)?.Intent
            ?? throw new InvalidOperationException("Select a reconciled bracket.");
        var exposure = BracketProtectionEvaluator.Evaluate(intent, _service!.GetContext().Ledger);
        if (exposure.OpenQuantity is not > 0 || exposure.State is BracketProtectionState.Recovering or BracketProtectionState.Liquidating)
            throw new InvalidOperationException("Refresh and reconcile the bracket exposure first.");
        LiquidationQuantity.Value = exposure.OpenQuantity.Value;
        return Task.CompletedTask;
    });

    /// <summary>
    /// A blank quantity is sent as 0 for the service to judge. The risk acknowledgement is reset
    /// only after a successful prepare; if prepare throws, the box stays as it was.
    /// </summary>
    private async void PrepareLiquidation(object sender, RoutedEventArgs e) => await Perform(async () =>
    {
        var intent = (LiquidationParentInput.SelectedItem as IntentChoice)?.Intent
            ?? throw new InvalidOperationException("Select a reconciled bracket.");
        var liquidation = await _service!.PrepareLiquidationAsync(
            intent.Id, LiquidationQuantity.Value ?? 0, LiquidationRisk.IsChecked == true, _lifetime.Token);
        LiquidationRisk.IsChecked = false;
        await ReloadLiquidationsAsync(liquidation.Id);
    });

    private async void ReloadLiquidations(object sender, RoutedEventArgs e) => await Perform(() => ReloadLiquidationsAsync());
    /// <summary>
    /// Keeps the current selection by Id unless an Id is passed in. If that Id is missing, the
    /// first item is selected, and an empty list selects null.
    /// </summary>
    private async Task ReloadLiquidationsAsync(string? selected = null)
    {
        selected ??= (LiquidationInput.SelectedItem as LiquidationChoice)?.Intent.Id;
        var values = (await _service!.Liquidations.ListAsync(_lifetime.Token)).Select(item => new LiquidationChoice(item)).ToArray();
        LiquidationInput.ItemsSource = values;
        LiquidationInput.SelectedItem = values.FirstOrDefault(item => item.Intent.Id == selected) ?? values.FirstOrDefault();
        RefreshLiquidation();
    }

    /// <summary>
    /// Confirms the paper session against the account stored in the liquidation's draft, using the
    /// typed account text (null becomes empty) and the paper checkbox.
    /// </summary>
    private async void ArmLiquidation(object sender, RoutedEventArgs e) => await Perform(() =>
    {
        _service!.ConfirmPaperSession(SelectedLiquidation().Plan.Parent.Plan.Draft.Account, LiquidationTypedAccount.Text ?? "", LiquidationPaper.IsChecked == true);
        return Task.CompletedTask;
    });
    /// <summary>
    /// The list is reloaded in finally, so it shows the stored state even when sending fails.
    /// </summary>
    private async void SendLiquidation(object sender, RoutedEventArgs e) => await Perform(async () =>
    {
        var id = SelectedLiquidation().Id;
        try { await _service!.SendLiquidationAsync(id, _lifetime.Token); }
        finally { await ReloadLiquidationsAsync(id); }
    });
    /// <summary>
    /// Reloads in finally for the same reason as sending, keeping the same liquidation selected.
    /// </summary>
    private async void ReconcileLiquidation(object sender, RoutedEventArgs e) => await Perform(async () =>
    {
        var id = SelectedLiquidation().Id;
        try { await _service!.ReconcileLiquidationAsync(id, _lifetime.Token); }
        finally { await ReloadLiquidationsAsync(id); }
    });
    /// <summary>
    /// Reloads after discarding whether or not the call succeeded.
    /// </summary>
    private async void DiscardLiquidation(object sender, RoutedEventArgs e) => await Perform(async () =>
    {
        var id = SelectedLiquidation().Id;
        try { await _service!.DiscardLiquidationAsync(id, _lifetime.Token); }
        finally { await ReloadLiquidationsAsync(id); }
    });

    /// <summary>
    /// Throws when no protection is selected, like SelectedLiquidation.
    /// </summary>
    private OrderProtectionIntent SelectedProtection() => (ProtectionInput.SelectedItem as ProtectionChoice)?.Intent
        ?? throw new InvalidOperationException("Select a protection.");

    /// <summary>
    /// Uses the same ledger-copy rule as RefreshLiquidation: the ledger copy is used only when it
    /// has the same Id and is no older than the list item.
    /// </summary>
    private void RefreshProtection()
    {
        if (_service is not null && ProtectionParentInput.SelectedItem is IntentChoice parent)
        {
            var exposure = BracketProtectionEvaluator.Evaluate(parent.Intent, _service.GetContext().Ledger);
            ProtectionExposureLabel.Text =
                $"Observed bracket exposure {AmendmentNumber(exposure.OpenQuantity)} · {exposure.State}. " +
                "Preparation checks the current portfolio and terminal orders again.";
        }
        if (ProtectionInput.SelectedItem is not ProtectionChoice choice) return;
        var intent = _service?.GetContext().Ledger.Protections
            .FirstOrDefault(item => item.Id == choice.Intent.Id && item.UpdatedAtUtc >= choice.Intent.UpdatedAtUtc)
            ?? choice.Intent;
        var exposureIntent = intent.Plan.Exposure;
        var draft = exposureIntent.Parent.Plan.Draft;
        // The replacement target option works only when the plan has an OCA target. Without one it
        // is also unchecked, so an earlier checked state cannot remain.
        ReplacementTargetLeg.IsEnabled = intent.Plan.OcaTarget is not null;
        if (intent.Plan.OcaTarget is null) ReplacementTargetLeg.IsChecked = false;
        var target = intent.Plan.OcaTarget is null ? "Stop only · no target recreated"
            : $"Linked LMT target {AmendmentNumber(intent.Plan.OcaTarget.Price)} · order ID {intent.Plan.OcaTarget.Reservation.FirstOrderId} · OCA {intent.Id} / type 2";
        // The order type is TRAIL when a trailing amount is set and STP otherwise, and the side is
        // shown opposite the entry's side.
        ProtectionReviewLabel.Text =
            $"{intent.Id} · {intent.State}" + Environment.NewLine +
            $"Account {draft.Account} · {exposureIntent.Connection.Key}" + Environment.NewLine +
            $"{draft.Instrument.DisplaySymbol} · {(draft.Direction == OrderDirection.Buy ? "SELL" : "BUY")} {(intent.Plan.TrailingAmount is null ? "STP" : "TRAIL")} GTC · " +
            $"{AmendmentNumber(exposureIntent.Quantity)} units · order ID {exposureIntent.Reservation.FirstOrderId}" + Environment.NewLine +
            $"Reviewed open exposure {AmendmentNumber(exposureIntent.OpenQuantity)} · signed account position {AmendmentNumber(exposureIntent.AccountPosition)}" + Environment.NewLine +
            $"Stop {AmendmentNumber(intent.Plan.StopPrice)} · trail {AmendmentNumber(intent.Plan.TrailingAmount)} · nominal risk + fees {AmendmentNumber(intent.Plan.NominalStopRisk)} {draft.Instrument.Currency} · existing entry/exit orders confirmed terminal: {exposureIntent.PriorOrders.Count}" + Environment.NewLine +
            $"Executed {AmendmentNumber(intent.ExecutedQuantity)} · confirmed residual {AmendmentNumber(intent.RemainingExposure)}" + Environment.NewLine +
            target + Environment.NewLine +
            "Coverage requires fresh broker acceptance. Execution price is not guaranteed." + Environment.NewLine +
            intent.Message;
    }

    /// <summary>
    /// Works like LiquidationChanged: it disarms the service and clears the confirmation fields for
    /// the protection section.
    /// </summary>
    private void ProtectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (!_ready) return;
        _service?.Disarm();
        ProtectionTypedAccount.Text = "";
        ProtectionPaper.IsChecked = false;
        RefreshProtection();
    }

    /// <summary>
    /// Copies stop, trailing and target from the bracket's original draft. A missing trailing
    /// amount is shown as 0.
    /// </summary>
    private async void UseOriginalProtection(object sender, RoutedEventArgs e) => await Perform(() =>
    {
        var intent = (ProtectionParentInput.SelectedItem as IntentChoice)?.Intent
            ?? throw new InvalidOperationException("Select a reconciled bracket.");
        ProtectionStop.Value = intent.Plan.Draft.StopPrice;
        ProtectionTrailing.Value = intent.Plan.Draft.TrailingAmount ?? 0;
        ProtectionTarget.Value = intent.Plan.Draft.TargetPrice;
        return Task.CompletedTask;
    });

    /// <summary>
    /// Trailing is passed only when above 0; otherwise it is null, which gives a plain stop. The
    /// target is sent only when its checkbox is ticked, with a blank value becoming 0. The risk box
    /// is reset only after a successful prepare.
    /// </summary>
    private async void PrepareProtection(object sender, RoutedEventArgs e) => await Perform(async () =>
    {
        var intent = (ProtectionParentInput.SelectedItem as IntentChoice)?.Intent
            ?? throw new InvalidOperationException("Select a reconciled bracket.");
        var protection = await _service!.PrepareProtectionAsync(intent.Id, ProtectionStop.Value ?? 0,
            ProtectionTrailing.Value is > 0 ? ProtectionTrailing.Value : null,
            ProtectionRisk.IsChecked == true, _lifetime.Token,
            ProtectionWithTarget.IsChecked == true ? ProtectionTarget.Value ?? 0 : null);
        ProtectionRisk.IsChecked = false;
        await ReloadProtectionsAsync(protection.Id);
    });

    /// <summary>
    /// When the target leg is checked, amending the stop and trailing is disabled. Both risk
    /// acknowledgements are cleared on every change, so they must be ticked again for the new
    /// choice.
    /// </summary>
    private void ReplacementTargetChanged(object? sender, RoutedEventArgs e)
    {
        if (!_ready) return;
        var continuingProtection = !(ReplacementTargetLeg.IsChecked == true);
        ReplacementAmendTrailing.IsEnabled = continuingProtection;
        ReplacementAmendStop.IsEnabled = continuingProtection;
        ReplacementAmendRisk.IsChecked = ProtectionCancelRisk.IsChecked = false;
    }
}
