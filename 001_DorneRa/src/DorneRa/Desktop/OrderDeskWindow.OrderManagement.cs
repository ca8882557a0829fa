/*
 * Turns the order desk's protection, amendment, cancellation and liquidation inputs into service
 * requests. Each action reads the current selection and control values, then awaits the matching
 * _service call with the window's _lifetime token. It then clears that action's risk checkbox and
 * reloads the relevant list using the returned item's Id. Some actions also switch OrderTabs to
 * the tab that shows the new item.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Themes.Fluent;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using Avalonia.Threading;

namespace DorneRa.Desktop;

/// <summary>
/// Protective order lifecycle actions.
/// </summary>
public partial class OrderDeskWindow : Window
{
    private async Task PrepareProtectionAsync()
    {
        // If nothing is selected, or the selection is not an IntentChoice, this throws with a
        // localized message before any service call is made.
        var parent = (ProtectionParentInput.SelectedItem as IntentChoice)?.Intent
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_reconciled_bracket_6fd54c"));
        // The target is null when the option is unchecked; when it is checked, an empty box is
        // sent as 0.
        var target = ProtectionWithTarget.IsChecked == true ? ProtectionTarget.Value ?? 0m : (decimal?)null;
        // The stop is sent as 0 when its box is empty. Trailing is sent only when it is positive,
        // so an empty, zero or negative value becomes null.
        var item = await _service.ApplyProtectionAsync(
            parent.Id,
            ProtectionStop.Value ?? 0m,
            ProtectionTrailing.Value is > 0m ? ProtectionTrailing.Value : null,
            ProtectionRisk.IsChecked == true, target, _lifetime.Token);
        // The checkbox is cleared only after the service call returns, so a failed request leaves
        // it set.
        ProtectionRisk.IsChecked = false;
        await ReloadProtectionsAsync(item.Id);
    }

    private async Task PrepareProtectionCancellationAsync()
    {
        var item = await _service.PrepareProtectionCancellationAsync(
            SelectedProtection().Id, ProtectionCancelRisk.IsChecked == true, _lifetime.Token,
            ReplacementTargetLeg.IsChecked == true);
        ProtectionCancelRisk.IsChecked = false;
        await ReloadCancellationsAsync(item.Id);
        OrderTabs.SelectedItem = CancellationTab;
    }

    private async Task PrepareProtectionAmendmentAsync()
    {
        var protection = SelectedProtection();
        var targetLeg = ReplacementTargetLeg.IsChecked == true;
        // A target-leg amendment carries only the target. Otherwise the stop and trailing values
        // are sent and the target stays null.
        var change = targetLeg
            ? new OrderAmendmentChange(ReplacementAmendTarget.Value, null, null, null)
            : new OrderAmendmentChange(
                null, ReplacementAmendStop.Value, ReplacementAmendTrailing.Value, null);
        var item = await _service.PrepareProtectionAmendmentAsync(
            protection.Id, change, ReplacementAmendRisk.IsChecked == true, _lifetime.Token,
            ReplacementTargetLeg.IsChecked == true);
        ReplacementAmendRisk.IsChecked = false;
        await ReloadAmendmentsAsync(item.Id);
        OrderTabs.SelectedItem = AmendmentTab;
        // This is queued at Loaded priority instead of being called directly, so the label is
        // scrolled into view after the tab switch is processed.
        Dispatcher.UIThread.Post(() => AmendmentReviewLabel.BringIntoView(), DispatcherPriority.Loaded);
    }

    private async Task PrepareAmendmentAsync()
    {
        var parent = (AmendParentInput.SelectedItem as IntentChoice)?.Intent
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_transmitted_bracket_824cc3"));
        // This requests the next exit-quantity repair for the chosen bracket rather than sending
        // any edited field values.
        var item = await _service.PrepareNextExitQuantityRepairAsync(
            parent.Id, AmendLinkedRisk.IsChecked == true, _lifetime.Token);
        AmendLinkedRisk.IsChecked = false;
        await ReloadAmendmentsAsync(item.Id);
    }

    private async Task PrepareLiquidationAsync()
    {
        var parent = (LiquidationParentInput.SelectedItem as IntentChoice)?.Intent
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_reconciled_bracket_6fd54c"));
        // An empty quantity box is sent as 0, and this method does no range checking of its own.
        var item = await _service.PrepareLiquidationAsync(
            parent.Id, LiquidationQuantity.Value ?? 0m, LiquidationRisk.IsChecked == true, _lifetime.Token);
        LiquidationRisk.IsChecked = false;
        await ReloadLiquidationsAsync(item.Id);
    }
}
