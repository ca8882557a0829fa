/*
 * These are the order desk's handlers for submitting and confirming tickets, amendments,
 * cancellations, liquidations and protection orders. Each submit method reads the current
 * selection. If the selection carries a Live part, it first swaps in stored connection credentials
 * and then calls the service's live-from-reviewed-paper variant; otherwise it calls the paper
 * variant. The result message goes into that section's result text, and the action buttons are
 * then refreshed. Each confirm method passes the plan's account, the typed account text and the
 * checkbox state to ConfirmPaperSession. Input and selection events feed into TicketChanged or
 * UpdateTicketActions.
 */
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

public partial class OrderDeskWindow : Window
{
    private async Task SubmitTicketAsync()
    {
        var selected = Selected();
        // A null Value becomes 0m, so an empty quantity box submits a zero quantity instead of
        // throwing.
        var quantity = QuantityInput.Value ?? 0m;
        var limitPrice = ParseDecimal(LimitPriceInput.Text);
        // The same pricing object goes to both submit branches and to the trade explanation, so
        // all three see identical quantity and limit price.
        var pricing = new OrderPricingInput(quantity, limitPrice);
        OrderCommandResult result;
        if (selected.Live is not null)
        {
            // The credentials are awaited before the live call, so the live submission runs with
            // the stored credentials when they are available.
            await ConnectionSettings.ReplaceWithStoredCredentialsIfAvailableAsync();
            result = await _service.SubmitLiveFromReviewedPaperAsync(selected.Live, selected.Plan, pricing, request: null, CancellationToken.None);
        }
        else
        {
            result = await _service.SubmitPaperAsync(selected.Plan.Draft, pricing, CancellationToken.None);
        }

        TicketResult.Text = result.Accepted ? $"Paper accepted: {result.Message}" : $"Paper rejected: {result.Message}";
        // The explanation is rebuilt from the draft and the parsed limit price after every submit,
        // whether it was accepted or rejected.
        TicketTradeExplanation.Text = TradeExplanationBuilder.Explain(selected.Plan.Draft, pricing.LimitPrice);
        MessageBox.Text = result.Message;
        UpdateTicketActions();
    }
    private async Task SubmitAmendmentAsync()
    {
        var selected = SelectedAmendment();
        OrderCommandResult result;
        if (selected.Live is not null)
        {
            await ConnectionSettings.ReplaceWithStoredCredentialsIfAvailableAsync();
            result = await _service.SubmitLiveAmendmentFromReviewedPaperAsync(selected.Live, selected.Plan, request: null, CancellationToken.None);
        }
        else
        {
            // Only the paper branch calls RequireCurrentAmendmentPlan before submitting. It then
            // sends the plan's state together with the target order's state.
            RequireCurrentAmendmentPlan(selected);
            result = await _service.SubmitAmendmentAsync(selected.Plan.State, selected.Plan.Target.State, CancellationToken.None);
        }

        AmendmentResult.Text = result.Accepted ? $"{result.Message}. Refresh the blotter to verify IB status." : result.Message;
        UpdateOrderActions();
    }

    private Task ConfirmAmendmentPaperSession()
    {
        var selected = SelectedAmendment();
        // ConfirmPaperSession receives the order's account, the account the user typed and whether
        // the paper box is ticked, so the service can compare the typed account against the real
        // one.
        _service.ConfirmPaperSession(
            selected.Plan.Target.Order.Account,
            AmendTypedAccountInput.Text ?? "",
            AmendPaperConfirmation.IsChecked == true);
        // The work runs synchronously, and the method returns an already completed task.
        return Task.CompletedTask;
    }

    private Task ConfirmTicketPaperSession()
    {
        var selected = Selected();
        _service.ConfirmPaperSession(
            selected.Plan.Draft.Account,
            TypedAccountInput.Text ?? "",
            PaperConfirmation.IsChecked == true);
        return Task.CompletedTask;
    }

    private async Task SubmitCancellationAsync()
    {
        var selected = SelectedCancellation();
        OrderCommandResult result;
        if (selected.Live is not null)
        {
            await ConnectionSettings.ReplaceWithStoredCredentialsIfAvailableAsync();
            result = await _service.SubmitLiveCancellationFromReviewedPaperAsync(selected.Live, selected.Plan, request: null, CancellationToken.None);
        }
        else
        {
            result = await _service.SubmitCancellationAsync(selected.Plan.State, selected.Plan.Target.State, CancellationToken.None);
        }

        CancellationResult.Text = result.Accepted ? $"{result.Message}. Refresh the blotter to verify IB status." : result.Message;
        UpdateOrderActions();
    }

    private Task ConfirmCancellationPaperSession()
    {
        var selected = SelectedCancellation();
        _service.ConfirmPaperSession(
            selected.Plan.Target.Order.Account,
            CancelTypedAccountInput.Text ?? "",
            CancelPaperConfirmation.IsChecked == true);
        return Task.CompletedTask;
    }

    private async Task SubmitLiquidationAsync()
    {
        var selected = SelectedLiquidation();
        OrderCommandResult result;
        if (selected.Live is not null)
        {
            await ConnectionSettings.ReplaceWithStoredCredentialsIfAvailableAsync();
            result = await _service.SubmitLiveLiquidationFromReviewedPaperAsync(selected.Live, selected.Plan, request: null, CancellationToken.None);
        }
        else
        {
            // The paper liquidation receives both the plan and the parent's orders.
            result = await _service.SubmitPaperLiquidationAsync(selected.Plan, selected.Plan.Parent.Orders, CancellationToken.None);
        }

        LiquidationResult.Text = result.Accepted ? $"{result.Message}. Refresh the blotter to verify IB status." : result.Message;
        UpdateOrderActions();
    }

    private Task ConfirmLiquidationPaperSession()
    {
        var selected = SelectedLiquidation();
        _service.ConfirmPaperSession(
            selected.Plan.Parent.Plan.Draft.Account,
            LiquidationTypedAccount.Text ?? "",
            LiquidationPaper.IsChecked == true);
        return Task.CompletedTask;
    }
    private async Task SubmitProtectionAsync()
    {
        var selected = SelectedProtection();
        OrderCommandResult result;
        if (selected.Live is not null)
        {
            await ConnectionSettings.ReplaceWithStoredCredentialsIfAvailableAsync();
            result = await _service.SubmitLiveProtectionFromReviewedPaperAsync(selected.Live, selected.Plan, request: null, CancellationToken.None);
        }
        else
        {
            result = await _service.SubmitPaperProtectionAsync(selected.Plan, CancellationToken.None);
        }

        ProtectionResult.Text = result.Accepted ? $"{result.Message}. Refresh the blotter to verify IB status." : result.Message;
        UpdateOrderActions();
    }

    private Task ConfirmProtectionPaperSession()
    {
        var selected = SelectedProtection();
        _service.ConfirmPaperSession(
            selected.Plan.Exposure.Parent.Plan.Draft.Account,
            ProtectionTypedAccount.Text ?? "",
            ProtectionPaper.IsChecked == true);
        return Task.CompletedTask;
    }

    private void ShowAmendmentReview()
    {
        // This only scrolls the amendment review label into view and changes no state.
        AmendmentReviewLabel.BringIntoView();
    }
    private void NumericUpDown_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs change)
    {
        // PropertyChanged fires for every property of the control, so only Value changes should
        // recompute the ticket.
        if (change.Property == Avalonia.Controls.NumericUpDown.ValueProperty)
            this.TicketChanged();
    }

    private void MetricTabs_SelectionChanged(object? sender, SelectionChangedEventArgs e) => this.TicketChanged();

    private void TextBox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs change)
    {
        // Only changes to the Text property trigger a recompute, for the same reason as the
        // numeric handler.
        if (change.Property == Avalonia.Controls.TextBox.TextProperty)
            this.TicketChanged();
    }

    /// <summary>
    /// Losing focus also triggers a recompute, so the ticket reflects any edit the user has just
    /// finished.
    /// </summary>
    private void Control_OnLostFocus(object? sender, RoutedEventArgs e) => this.TicketChanged();

    /// <summary>
    /// A new amendment selection refreshes only the ticket actions and does not recompute the
    /// ticket.
    /// </summary>
    private void AmendmentList_SelectionChanged(object? sender, SelectionChangedEventArgs e) => this.UpdateTicketActions();
}
