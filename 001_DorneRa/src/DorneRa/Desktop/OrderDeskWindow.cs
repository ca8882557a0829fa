/*
 * Lists amendment intents from the service, shows a localized review of the selected one, and
 * sends, reconciles or discards it through Perform. After each of these three actions the list is
 * reloaded and the same intent id is selected again. Once the window is ready, every selection
 * change disarms the service and clears the typed account and the paper confirmation.
 * ReviewIntentionAsync waits until no operation is running, then reloads and brings the ticket tab
 * forward.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class OrderDeskWindow : Window
{
  /// <summary>
  /// Its token is passed to the service calls and to the wait loop in ReviewIntentionAsync.
  /// </summary>
  private readonly CancellationTokenSource _lifetime = new();
  private readonly OrderCommandService _service;
  private IManualOrderAmountsStore? _manualOrderAmounts;
  private bool _busy, _ready;
  private string _choices = "", _observedChoices = "", _observedConnection = "";
  private string? _draftInstrumentKey;
  private OrderIntent? _reviewIntent;
  private LegacyManualPreview? _legacyManualPreview;
  private LegacyManualOrderImportPreview? _legacyImportPreview;
  private long _legacyImportRevision, _legacyAmountsRevision;
  private bool _settingLegacyAmounts;

  public OrderDeskWindow()
  {
    InitializeComponent();
    TradingLocalization.Attach(this, null);
    TrackTicketChanges();
  }

  /// <summary>
  /// Throws with a localized message when nothing is selected, so send, reconcile and discard stop
  /// before reaching the service.
  /// </summary>
  private OrderAmendmentIntent SelectedAmendment()
  {
    return (AmendmentInput.SelectedItem as AmendmentChoice)?.Intent ??
      throw new InvalidOperationException(Loc.Text("Trade_CS_Select_an_amendment_to_review_d536e3"));
  }

  private void RefreshAmendment()
  {
    if (AmendmentInput.SelectedItem is not AmendmentChoice choice)
      return;
    // Uses the ledger copy of the same intent if it is at least as recent as the list item's copy,
    // so the review shows changes made since the list loaded. It falls back to the list item when
    // the service is null or nothing matches.
    var intent = _service?.GetContext().Ledger.Amendments
      .FirstOrDefault(item => item.Id == choice.Intent.Id && item.UpdatedAtUtc >= choice.Intent.UpdatedAtUtc) ?? choice.Intent;
    var plan = intent.Plan;
    var order = plan.Target.Order;
    // Missing numbers show as a dash through AmendmentNumber, and proposed values fall back to the
    // current order values when the change leaves them unset.
    Loc.BindExpression(AmendmentReviewLabel, TextBlock.TextProperty, () => Loc.Format(
      "Trade_CS_0_1_2_Account_3_4_5_6_7_order_ID_8_permanent_I_405560",
      intent.Id, intent.State,
      plan.ReplacementStop is null ? "" : Loc.Format("Trade_CS_replacement_protection_revision_0_82b8f8", plan.ReplacementRevision),
      order.Account, plan.Connection.Key,
      order.Instrument.DisplaySymbol, order.Side, order.OrderType,
      order.OrderId, order.PermanentId, order.ParentId,
      AmendmentNumber(plan.Target.LastStatus?.Filled), AmendmentNumber(plan.Target.LastStatus?.Remaining),
      AmendmentNumber(plan.AccountPosition), plan.Protection.State, AmendmentNumber(plan.Protection.OpenQuantity),
      !plan.Change.TotalQuantity.HasValue
        ? Loc.Text("Trade_CS_Changed_prices_may_execute_immediately_Quantit_53dad0")
        : Loc.Text("Trade_CS_Calculated_exit_quantity_repair_Prices_and_ent_a5cbe7"),
      AmendmentNumber(order.Quantity), AmendmentNumber(plan.Change.TotalQuantity ?? order.Quantity),
      AmendmentNumber(order.LimitPrice), AmendmentNumber(plan.Change.LimitPrice ?? order.LimitPrice),
      AmendmentNumber(order.StopPrice), AmendmentNumber(plan.Change.StopPrice ?? order.StopPrice),
      AmendmentNumber(order.TrailingAmount), AmendmentNumber(plan.Change.TrailingAmount ?? order.TrailingAmount),
      AmendmentNumber(plan.NominalStopRisk), order.Instrument.Currency,
      TradingLocalization.Reasons(plan.Protection.Reasons), TradingLocalization.Display(intent.Message)), "Trade_");
  }

  private void AmendmentChanged(object? sender, SelectionChangedEventArgs e)
  {
    // Ignores selection events raised while _ready is false.
    if (!_ready)
      return;
    // Disarms and clears the confirmation inputs so a confirmation given for one amendment does
    // not carry over to another.
    _service?.Disarm();
    AmendTypedAccountInput.Text = "";
    AmendPaperConfirmation.IsChecked = false;
    if (AmendmentInput.SelectedItem is null)
      Loc.Bind(AmendmentReviewLabel, TextBlock.TextProperty, "Trade_CS_Select_a_prepared_or_recorded_amendment_c86af2");
    RefreshAmendment();
  }

  private async void PrepareAmendment(object? sender, RoutedEventArgs e) => await Perform(AmendParentAsync);

  private async void PrepareExitQuantityRepair(object? sender, RoutedEventArgs e) => await Perform(PrepareAmendmentAsync);

  private async void ReloadAmendments(object? sender, RoutedEventArgs e) => await Perform(() => ReloadAmendmentsAsync());

  private async Task ReloadAmendmentsAsync(string? selected = null)
  {
    // Keeps the current selection by id when none is passed. If that id is gone after the reload,
    // the first item is chosen, and an empty list leaves the selection null.
    selected ??= (AmendmentInput.SelectedItem as AmendmentChoice)?.Intent.Id;
    var choices = (await _service.Amendments.ListAsync(_lifetime.Token))
      .Select(item => new AmendmentChoice(item)).ToArray();
    AmendmentInput.ItemsSource = choices;
    AmendmentInput.SelectedItem = choices.FirstOrDefault(item => item.Intent.Id == selected) ?? choices.FirstOrDefault();
  }

  private void ArmAmendment(object? sender, RoutedEventArgs e) => ConfirmAmendPaperSession();

  private async void SendAmendment(object? sender, RoutedEventArgs e)
  {
    await Perform(async () =>
    {
      var id = SelectedAmendment().Id;
      // The finally reloads even when the call throws, so the list shows the recorded state of the
      // same intent.
      try
      { await _service.SendAmendmentAsync(id, _lifetime.Token); }
      finally { await ReloadAmendmentsAsync(id); }
    });
  }

  private async void ReconcileAmendment(object? sender, RoutedEventArgs e)
  {
    await Perform(async () =>
    {
      var id = SelectedAmendment().Id;
      try
      { await _service.ReconcileAmendmentAsync(id, _lifetime.Token); }
      finally { await ReloadAmendmentsAsync(id); }
    });
  }

  private async void DiscardAmendment(object? sender, RoutedEventArgs e)
  {
    await Perform(async () =>
    {
      var id = SelectedAmendment().Id;
      try
      { await _service.DiscardAmendmentAsync(id, _lifetime.Token); }
      finally { await ReloadAmendmentsAsync(id); }
    });
  }

  /// <summary>
  /// Trims trailing zeros with a dot separator, so 1.50m gives "1.5" and 100m gives "100", while
  /// null gives a dash.
  /// </summary>
  private static string AmendmentNumber(decimal? value) =>
    value?.ToString("0.############################", System.Globalization.CultureInfo.InvariantCulture) ?? "—";

  public async Task ReviewIntentionAsync(string id)
  {
    // Polls every 25 ms until no operation is running. Cancelling _lifetime makes Task.Delay throw
    // and ends the wait.
    while (_busy)
      await Task.Delay(25, _lifetime.Token);
    await ReloadAsync(id);
    OrderTabs.SelectedItem = TicketTab;
    // Scrolls the review back to the top before the window is activated.
    ReviewScroll.Offset = default;
    Activate();
  }
}
