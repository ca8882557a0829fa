/*
 * Drives the order desk's review panels and the per-account Manual amount inputs. Order and
 * cancellation buttons run their work through Perform, which lets one action run at a time, shows
 * the result or error in the status label, and refreshes the window afterwards. Send, reconcile
 * and discard reload their list in a finally block, so the selection shows the stored state even
 * when the service call fails. Manual amounts use a revision counter and a suppression flag, so
 * async loads and saves that finish late cannot overwrite newer edits or another account's status.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

public partial class OrderDeskWindow : Window
{
    /// <summary>
    /// Builds the short summary and the detailed text for one order intent and remembers it in
    /// _reviewIntent. Account stop risk prefers the submission-time report and falls back to the
    /// preparation report when there is none.
    /// </summary>
    private void RenderReview(OrderIntent i)
    {
        var d = i.Plan.Draft;
        // The bracket uses three consecutive reserved IDs; FirstOrderId 100 prints "IDs 100 / 101
        // / 102".
        var first = i.Plan.Reservation.FirstOrderId;
        _reviewIntent = i;
        // Unlisted enum values fall to the default arm instead of throwing, so a newer recorded
        // state still renders.
        ReviewStateLabel.Text = i.State switch
        {
            OrderIntentState.Prepared => "Prepared for review · nothing transmitted",
            OrderIntentState.Claimed => "Transmission claimed · broker outcome not confirmed",
            OrderIntentState.Submitted => "Sent · waiting for broker observation",
            OrderIntentState.Uncertain => "Transmission outcome uncertain · reconcile; do not resend",
            OrderIntentState.Ambiguous => "Multiple matching brokerage records · reconcile; do not resend",
            OrderIntentState.Transmitted => "Broker bracket observed · inspect its position and protection",
            OrderIntentState.Discarded => "Discarded before transmission",
            OrderIntentState.Aborted => "Stopped before transmission",
            _ => "Unknown recorded state · review the details"
        };
        // In a $$ raw string, single braces are literal text and only double braces interpolate; a
        // missing risk report formats as "—" through F.
        ReviewSummaryLabel.Text = $$"""
{{d.Account}} · {{d.Instrument.DisplaySymbol}} · {{d.Instrument.Currency}}

{{(d.Direction == OrderDirection.Buy ? "BUY" : "SELL")}} {{F(d.Quantity)}} · entry limit {{F(d.EntryLimit)}}

Stop {{F(d.StopPrice)}} · target {{F(d.TargetPrice)}} · trailing {{F(d.TrailingAmount)}}

Entry expires {{d.GoodTillUtc:yyyy-MM-dd HH:mm:ss}} UTC · exits GTC

Prepared stop risk + fees {{F(i.PreparationRisk?.Report.StopRisk)}} {{i.Policy.Currency}}{{AccountStopRiskDisplay.Describe(i.SubmissionRisk?.Report.AccountStopRisk ?? i.PreparationRisk?.Report.AccountStopRisk)}}
""";
        // A null TrailingAmount labels the stop leg STP, any value labels it TRAIL.
        ReviewLabel.Text = $"""
{i.Id} · {i.State}
Account {d.Account} · {i.Plan.Connection.Key}
{d.Direction} {F(d.Quantity)} × {d.Instrument.DisplaySymbol} ({d.Instrument.StableKey})
Entry LMT {F(d.EntryLimit)} · expires {d.GoodTillUtc:yyyy-MM-dd HH:mm:ss} UTC
Stop {(d.TrailingAmount is null ? "STP" : "TRAIL")} {F(d.StopPrice)} · trailing distance {F(d.TrailingAmount)} · target LMT {F(d.TargetPrice)} · protection GTC
IDs {first} / {first + 1} / {first + 2} · parent sent untransmitted, final stop transmits the bracket · OCA proportional reduction with blocking
Prepared nominal values: notional {F(i.PreparationRisk?.Report.OrderNotional)} · stop risk + fees {F(i.PreparationRisk?.Report.StopRisk)} · gross after {F(i.PreparationRisk?.Report.GrossNotionalAfter)}
Risk currency {i.Policy.Currency} · max order {F(i.Policy.MaxOrderNotional)} · max gross {F(i.Policy.MaxAccountGrossNotional)} · max order stop risk {F(i.Policy.MaxStopRisk)} · account stop-risk budget {F(i.Policy.MaxAccountStopRisk)} · max reported loss {F(i.Policy.MaxDailyLoss)}
Minimum available funds {F(i.Policy.MinimumAvailableFunds)} · slots {i.Policy.MaxPositionSlots} · estimated fee/unit/side {F(i.Policy.EstimatedFeePerUnitPerSide)} · max entry distance {F(i.Policy.MaxEntryDistancePercent)}% · max quote age {i.Policy.MaxQuoteAge.TotalSeconds}s
{i.Message}
{AccountStopRiskDisplay.Describe(i.SubmissionRisk?.Report.AccountStopRisk ?? i.PreparationRisk?.Report.AccountStopRisk)}
""";
        // Strategy provenance lines are appended only when the intent carries a source.
        if (i.StrategySource is { } strategySource)
        {
            ReviewLabel.Text += $"\nObserved strategy: {d.Strategy} · session {strategySource.SessionId} · decision {strategySource.FrameIndex}\nSource available {strategySource.AvailableAtUtc:yyyy-MM-dd HH:mm:ss} UTC · signal valid until {strategySource.ValidUntilUtc:HH:mm:ss} UTC";
        }
        if (i.Reconciliation is { } reconciliation)
        {
            // Protection can be null, and the text then reads "observed structure only".
            var protection = reconciliation.Assessment.Protection;
            ReviewLabel.Text += $"\nReconciliation proof: {reconciliation.Method} · snapshot {reconciliation.Ledger.Generation}\nChecked {reconciliation.EvaluatedAtUtc:yyyy-MM-dd HH:mm:ss} UTC · {protection?.State.ToString() ?? "observed structure only"}";
        }
        // Setting null when there is no source removes the tooltip left by a previously shown
        // intent.
        ToolTip.SetTip(ReviewLabel, i.StrategySource is { } source ? $"Observation: {source.ObservationPath}\nMethod: {source.Method}\nDecision SHA-256: {source.FrameSha256}\nSource key: {source.Key}" : null);
    }
    private async void Reload(object? sender, RoutedEventArgs e) => await Perform(ReloadAsync);

    /// <summary>
    /// Reloads while keeping the currently selected intent when it still exists.
    /// </summary>
    private Task ReloadAsync() => ReloadAsync((IntentInput.SelectedItem as IntentChoice)?.Intent.Id);
    private async Task ReloadAsync(string? selected)
    {
        // One list snapshot feeds all five selectors, so they never show different store contents.
        var choices = (await _service.Store.ListAsync(_lifetime.Token)).Select(item => new IntentChoice(item)).ToArray();
        var protectionParentId = (ProtectionParentInput.SelectedItem as IntentChoice)?.Intent.Id;
        ProtectionParentInput.ItemsSource = choices;
        // Each selector keeps its previous intent by ID, else takes the first choice, else becomes
        // null on an empty list; a removed intent "A" moves the selection to choices[0].
        ProtectionParentInput.SelectedItem = choices.FirstOrDefault(item => item.Intent.Id == protectionParentId) ?? choices.FirstOrDefault();
        var liquidationParentId = (LiquidationParentInput.SelectedItem as IntentChoice)?.Intent.Id;
        LiquidationParentInput.ItemsSource = choices;
        LiquidationParentInput.SelectedItem = choices.FirstOrDefault(item => item.Intent.Id == liquidationParentId) ?? choices.FirstOrDefault();
        var amendParentId = (AmendParentInput.SelectedItem as IntentChoice)?.Intent.Id;
        AmendParentInput.ItemsSource = choices;
        AmendParentInput.SelectedItem = choices.FirstOrDefault(item => item.Intent.Id == amendParentId) ?? choices.FirstOrDefault();
        var managedId = (ManageParentInput.SelectedItem as IntentChoice)?.Intent.Id;
        ManageParentInput.ItemsSource = choices;
        ManageParentInput.SelectedItem = choices.FirstOrDefault(item => item.Intent.Id == managedId) ?? choices.FirstOrDefault();
        IntentInput.ItemsSource = choices;
        // Unlike the other selectors, the main one restores the ID passed in, so a caller can pin
        // the intent it just acted on.
        IntentInput.SelectedItem = choices.FirstOrDefault(item => item.Intent.Id == selected) ?? choices.FirstOrDefault();
    }
    /// <summary>
    /// Confirmation binds the selected intent's account to the typed text (null becomes "") and the
    /// checkbox; a thrown mismatch shows in the status label.
    /// </summary>
    private async void Arm(object? sender, RoutedEventArgs e) => await Perform(() => { _service.ConfirmPaperSession(Selected().Plan.Draft.Account, TypedAccountInput.Text ?? "", PaperConfirmation.IsChecked == true); return Task.CompletedTask; });
    /// <summary>
    /// Disarm skips Perform, so it works even while another action is busy, and it tolerates a null
    /// service.
    /// </summary>
    private void Disarm(object? sender, RoutedEventArgs e) { _service?.Disarm(); Refresh(); }
    /// <summary>
    /// The ID is captured before the call, so the reload reselects the same intent even if the
    /// selection changes while sending.
    /// </summary>
    private async void Send(object? sender, RoutedEventArgs e) => await Perform(async () => { var id = Selected().Id; try { await _service.SendAsync(id, _lifetime.Token); } finally { await ReloadAsync(id); } });
    private async void Reconcile(object? sender, RoutedEventArgs e) => await Perform(async () => { var id = Selected().Id; try { await _service.ReconcileAsync(id, _lifetime.Token); } finally { await ReloadAsync(id); } });
    private async void Discard(object? sender, RoutedEventArgs e) => await Perform(async () => { var id = Selected().Id; try { await _service.DiscardAsync(id, _lifetime.Token); } finally { await ReloadAsync(id); } });

    /// <summary>
    /// Re-entry guard: a second click during an action, or any click without a service, returns
    /// silently. The busy flag is set before UpdateTicketActions, so the buttons can reflect it,
    /// and it is cleared in finally so a failure never leaves the window locked.
    /// </summary>
    private async Task Perform(Func<Task> action)
    {
        if (_busy || _service is null) return;
        _busy = true; UpdateTicketActions();
        try { await action(); StatusLabel.Text = "Ready"; }
        catch (Exception exception) { StatusLabel.Text = exception.Message; }
        finally { _busy = false; Refresh(); }
    }

    /// <summary>
    /// Up to 28 fractional digits with trailing zeros dropped, in invariant culture: 1.2500m gives
    /// "1.25", 3m gives "3", null gives "—".
    /// </summary>
    private static string F(decimal? value) => value?.ToString("0.############################", CultureInfo.InvariantCulture) ?? "—";

    /// <summary>
    /// Throws instead of returning null; Perform turns the exception text into the status message.
    /// </summary>
    private OrderCancellationIntent SelectedCancellation() =>
        (CancellationInput.SelectedItem as CancellationChoice)?.Intent ?? throw new InvalidOperationException("Select a cancellation to review.");

    private void RefreshCancellation()
    {
        if (CancellationInput.SelectedItem is not CancellationChoice choice) return;
        // The ledger copy is used only when it has the same ID and is at least as new as the
        // selected snapshot; otherwise, or with no service, the snapshot itself is shown.
        var intent = _service?.GetContext().Ledger.Cancellations.FirstOrDefault(item => item.Id == choice.Intent.Id && item.UpdatedAtUtc >= choice.Intent.UpdatedAtUtc) ?? choice.Intent;
        var plan = intent.Plan;
        var order = plan.Target.Order;
        CancellationReviewLabel.Text = $"""
{intent.Id} · {intent.State}
Account {order.Account} · {plan.Connection.Key}
{order.Instrument.DisplaySymbol} · {order.Side} {order.OrderType} · order ID {order.OrderId} · permanent ID {order.PermanentId} · parent {order.ParentId}
Reviewed filled {F(plan.Target.LastStatus?.Filled)} / remaining {F(plan.Target.LastStatus?.Remaining)} · account position {F(plan.AccountPosition)}
Protection at review: {plan.Protection.State} · bracket open {F(plan.Protection.OpenQuantity)}
Cancelling this leg may affect linked orders and remove protection. It does not liquidate an existing position.
{string.Join(" ", plan.Protection.Reasons)}
{intent.Message}
""";
    }
    /// <summary>
    /// Changing the cancellation disarms the session and clears the typed account and checkbox, so
    /// arming must be repeated for each cancellation; _ready skips this during window setup.
    /// </summary>
    private void CancellationChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (!_ready) return;
        _service?.Disarm(); CancelTypedAccountInput.Text = ""; CancelPaperConfirmation.IsChecked = false;
        // RefreshCancellation returns early on a null selection, so this placeholder stays
        // visible.
        if (CancellationInput.SelectedItem is null) CancellationReviewLabel.Text = "Select a prepared or recorded cancellation.";
        RefreshCancellation();
    }
    private async void PrepareCancellation(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        // The leg index is passed straight from the selector, so it is -1 when no leg is chosen,
        // and the linked-risk checkbox becomes a plain bool.
        var parent = (ManageParentInput.SelectedItem as IntentChoice)?.Intent ?? throw new InvalidOperationException("Select a transmitted bracket."); var intent = await _service.PrepareCancellationAsync(parent.Id, CancelLegInput.SelectedIndex, CancelLinkedRisk.IsChecked == true, _lifetime.Token);
        // Reached only after preparation succeeds, so a failed attempt keeps the linked-risk
        // opt-in as the user set it.
        CancelLinkedRisk.IsChecked = false;
        await ReloadCancellationsAsync(intent.Id);
    });
    private async void ReloadCancellations(object? sender, RoutedEventArgs e) => await Perform(() => ReloadCancellationsAsync());
    private async Task ReloadCancellationsAsync(string? selected = null)
    {
        // Without an explicit ID, the current selection is kept across the reload.
        selected ??= (CancellationInput.SelectedItem as CancellationChoice)?.Intent.Id;
        var choices = (await _service.Cancellations.ListAsync(_lifetime.Token)).Select(item => new CancellationChoice(item)).ToArray();
        CancellationInput.ItemsSource = choices;
        CancellationInput.SelectedItem = choices.FirstOrDefault(item => item.Intent.Id == selected) ?? choices.FirstOrDefault();
    }
    /// <summary>
    /// Arming for a cancellation checks the typed account against the target order's account, not
    /// the bracket draft's.
    /// </summary>
    private async void ArmCancellation(object? sender, RoutedEventArgs e) => await Perform(() => { _service.ConfirmPaperSession(SelectedCancellation().Plan.Target.Order.Account, CancelTypedAccountInput.Text ?? "", CancelPaperConfirmation.IsChecked == true); return Task.CompletedTask; });
    private async void SendCancellation(object? sender, RoutedEventArgs e) => await Perform(async () => { var id = SelectedCancellation().Id; try { await _service.SendCancellationAsync(id, _lifetime.Token); } finally { await ReloadCancellationsAsync(id); } });
    private async void ReconcileCancellation(object? sender, RoutedEventArgs e) => await Perform(async () => { var id = SelectedCancellation().Id; try { await _service.ReconcileCancellationAsync(id, _lifetime.Token); } finally { await ReloadCancellationsAsync(id); } });
    private async void DiscardCancellation(object? sender, RoutedEventArgs e) => await Perform(async () => { var id = SelectedCancellation().Id; try { await _service.DiscardCancellationAsync(id, _lifetime.Token); } finally { await ReloadCancellationsAsync(id); } });

    /// <summary>
    /// Every value change clears the suggestion, including programmatic ones. Only user edits of
    /// the five amount inputs bump the revision, drop the import preview and mark the amounts
    /// unsaved.
    /// </summary>
    private void LegacyInputChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (!_ready) return;
        ClearLegacySuggestion();
        if (_settingLegacyAmounts || !IsLegacyAmountInput(sender)) return;
        // Bumping the revision invalidates any load or save still in flight, so its completion
        // won't overwrite the status or the inputs.
        _legacyAmountsRevision++;
        ClearLegacyImport();
        var account = AccountInput.SelectedItem as string;
        LegacyAmountsStatusLabel.Text = account is null
            ? "Select a connected account to save these Manual amounts."
            : "Unsaved Manual amounts for " + account + ".";
    }

    private bool IsLegacyAmountInput(object? sender) => sender == LegacyAutoSizeInput
        || sender == LegacyAutoStopInput || sender == LegacyAutoTargetInput
        || sender == LegacyFutureStopInput || sender == LegacyFutureTargetInput;

    /// <summary>
    /// Empty numeric inputs are read as 0 rather than rejected.
    /// </summary>
    private LegacyManualOrderAmounts ReadLegacyAmounts() => new()
    {
        AutoTradeSize = LegacyAutoSizeInput.Value ?? 0m,
        AutoTradeStop = LegacyAutoStopInput.Value ?? 0m,
        AutoTradeTarget = LegacyAutoTargetInput.Value ?? 0m,
        FutureTrendStop = LegacyFutureStopInput.Value ?? 0m,
        FutureTrendTarget = LegacyFutureTargetInput.Value ?? 0m
    };

    private void SetLegacyAmounts(LegacyManualOrderAmounts amounts)
    {
        // While set, LegacyInputChanged ignores these assignments; finally resets the flag even if
        // a setter throws.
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
    /// Resets the inputs to defaults before loading, so the previous account's amounts never stay
    /// visible under the new account.
    /// </summary>
    private async Task LoadLegacyAmountsForAccountAsync()
    {
        _legacyAmountsRevision++;
        ClearLegacyImport();
        SetLegacyAmounts(new LegacyManualOrderAmounts());
        // Captured after the increment, so any later edit or reload makes this load's result
        // stale.
        var revision = _legacyAmountsRevision;
        if (AccountInput.SelectedItem is not string account)
        {
            LegacyAmountsStatusLabel.Text = "Select a connected account to load or save its Manual amounts.";
            return;
        }
        if (_manualOrderAmounts is null)
        {
            LegacyAmountsStatusLabel.Text = "Manual amount storage is unavailable in this session.";
            return;
        }
        LegacyAmountsStatusLabel.Text = "Loading Manual amounts for " + account + "…";
        try
        {
            var loaded = await _manualOrderAmounts.LoadAsync(account, _lifetime.Token);
            // The result is dropped if the window is closing, the account changed, or the revision
            // moved: a load that starts at revision 5 and finishes after a keystroke made it 6 is
            // discarded.
            if (_lifetime.IsCancellationRequested || AccountInput.SelectedItem as string != account || revision != _legacyAmountsRevision) return;
            // A null result means nothing is saved, and the reset defaults remain.
            if (loaded is not null) SetLegacyAmounts(loaded);
            LegacyAmountsStatusLabel.Text = loaded is null ? "No saved Manual amounts for " + account + "; enter and save them explicitly." : "Loaded saved Manual amounts for " + account + ".";
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (Exception exception)
        {
            // Errors are shown only while this load is still current, so a stale failure can't
            // replace newer status.
            if (AccountInput.SelectedItem as string == account && revision == _legacyAmountsRevision)
                LegacyAmountsStatusLabel.Text = "Could not load Manual amounts for " + account + ": " + exception.Message;
        }
    }

    /// <summary>
    /// Saves the values as read at click time; the revision is captured too, so edits made during
    /// the save keep their "unsaved" status.
    /// </summary>
    private async void SaveLegacyAmounts(object? sender, RoutedEventArgs e)
    {
        if (_manualOrderAmounts is null) { LegacyAmountsStatusLabel.Text = "Manual amount storage is unavailable in this session."; return; }
        if (AccountInput.SelectedItem is not string account) { LegacyAmountsStatusLabel.Text = "Choose a connected account before saving Manual amounts."; return; }
        var amounts = ReadLegacyAmounts();
        var revision = _legacyAmountsRevision;
        // The save button is disabled while saving to prevent overlapping saves, and finally
        // re-enables it even on failure or cancellation.
        SaveLegacyAmountsButton.IsEnabled = false;
        try
        {
            await _manualOrderAmounts.SaveAsync(account, amounts, _lifetime.Token);
            // Success is reported only when the window is open, the account is the same and no
            // edit happened during the save.
            if (!_lifetime.IsCancellationRequested && AccountInput.SelectedItem as string == account && revision == _legacyAmountsRevision) LegacyAmountsStatusLabel.Text = "Saved Manual amounts for " + account + ".";
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (Exception exception) { if (AccountInput.SelectedItem as string == account && revision == _legacyAmountsRevision) LegacyAmountsStatusLabel.Text = "Could not save Manual amounts for " + account + ": " + exception.Message; }
        finally { SaveLegacyAmountsButton.IsEnabled = true; }
    }

    /// <summary>
    /// Drops any pending import preview and disables the import button, so an import can't apply to
    /// amounts or an account that changed after the preview.
    /// </summary>
    private void ClearLegacyImport()
    {
        _legacyImportPreview = null;
        ImportLegacyAmountsButton.IsEnabled = false;
        LegacyImportLabel.Text = "Optional: inspect the old WinForms db/Local.db for this connected account before importing.";
    }
}
