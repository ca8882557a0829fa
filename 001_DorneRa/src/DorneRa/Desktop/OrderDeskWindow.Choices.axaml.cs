/*
 * Wraps domain intents and observed orders as list items that carry localized labels for the order
 * desk's choice lists. It also turns the selected transmitted bracket and the form inputs into a
 * prepared amendment or cancellation. Both handlers read the selection and call the service with
 * the window's lifetime token. They then clear the linked-risk checkbox and reload the matching
 * list with the new intent's id.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using TALRIVO.Domain;
using TALRIVO.Application;
using TALRIVO.Application.Services;
using Avalonia.Threading;
using System.Text.Json;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;
public partial class OrderDeskWindow : Window
{
    private sealed record AmendmentChoice(OrderAmendmentIntent Intent)
    {
        public string Label => Loc.Format("Trade_CS_0_1_order_2_3_3927af",Intent.State,Intent.Plan.Target.Order.Instrument.DisplaySymbol,Intent.Plan.Target.Order.OrderId,Intent.Id);
    }
    /// <summary>
    /// Unlike the record wrappers, this item is mutable, so a bound list can refresh its text when
    /// Update swaps in a newer intent without the item being replaced.
    /// </summary>
    private sealed class IntentChoice(OrderIntent intent):System.ComponentModel.INotifyPropertyChanged
    {
        public OrderIntent Intent{get;private set;}=intent;
        public string Label=>$"{Intent.State} · {Intent.Plan.Draft.Account} · {Intent.Plan.Draft.Instrument.DisplaySymbol} · {Intent.Id}";
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Only Label is announced as changed, although Intent is replaced too.
        /// </summary>
        public void Update(OrderIntent current){Intent=current;PropertyChanged?.Invoke(this,new System.ComponentModel.PropertyChangedEventArgs(nameof(Label)));}
    }
    /// <summary>
    /// Key serializes account, client id, order id, permanent id and contract id into one JSON
    /// string as a composite identity. Label falls back to Symbol when DisplaySymbol is blank. A
    /// completed order shows its own status, and otherwise the last status report wins if present.
    /// A ParentId of 0 marks a root, and any other value is shown as the parent's id.
    /// </summary>
    private sealed record ObservedOrderChoice(ObservedOrder Item) { public string Key=>JsonSerializer.Serialize(new { Item.Order.Account, Item.Order.ClientId, Item.Order.OrderId, Item.Order.PermanentId, Item.Order.Instrument.ConId }); public string Label { get { var symbol=string.IsNullOrWhiteSpace(Item.Order.Instrument.DisplaySymbol)?Item.Order.Instrument.Symbol:Item.Order.Instrument.DisplaySymbol; var status=Item.Order.Completed?Item.Order.Status:Item.LastStatus?.Status??Item.Order.Status; var role=Item.Order.ParentId==0?Loc.Text("Trade_CS_root_dc76e9"):Loc.Format("Trade_CS_child_of_0_175766",Item.Order.ParentId); return Loc.Format("Trade_CS_0_1_2_3_4_5_ID_6_801870",symbol,Item.Order.Side,F(Item.Order.Quantity),Item.Order.OrderType,status,role,Item.Order.OrderId); } } }
    /// <summary>
    /// With no selection this throws a localized InvalidOperationException. The linked-risk box is
    /// cleared only after preparation succeeds, so a failed call leaves it checked.
    /// </summary>
    private async System.Threading.Tasks.Task AmendParentAsync(){var draft = (AmendParentInput.SelectedItem as IntentChoice)?.Intent ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_transmitted_bracket_824cc3")); var prepared = await _service.PrepareAmendmentAsync(draft.Id,AmendLegInput.SelectedIndex,new OrderAmendmentChange(AmendLimitInput.Value,AmendStopInput.Value,AmendTrailingInput.Value),AmendLinkedRisk.IsChecked==true,_lifetime.Token); AmendLinkedRisk.IsChecked=false; await ReloadAmendmentsAsync(prepared.Id); }
    /// <summary>
    /// Follows the amendment flow, but sends only the leg index and linked-risk flag, with no price
    /// changes.
    /// </summary>
    private async System.Threading.Tasks.Task CancelParentAsync(){var draft=(ManageParentInput.SelectedItem as IntentChoice)?.Intent ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_transmitted_bracket_824cc3"));var prepared=await _service.PrepareCancellationAsync(draft.Id,CancelLegInput.SelectedIndex,CancelLinkedRisk.IsChecked==true,_lifetime.Token);CancelLinkedRisk.IsChecked=false;await ReloadCancellationsAsync(prepared.Id);}
    private sealed record ProtectionChoice(OrderProtectionIntent Intent) { public string Label => Loc.Format("Trade_CS_0_1_2_units_3_c45cc7",Intent.State,Intent.Plan.Exposure.Parent.Plan.Draft.Instrument.DisplaySymbol,Intent.Plan.Exposure.Quantity,Intent.Id); }
    /// <summary>
    /// Shares the protection label format, but reads the symbol and quantity straight from the
    /// plan's parent rather than through an exposure.
    /// </summary>
    private sealed record LiquidationChoice(OrderLiquidationIntent Intent) { public string Label => Loc.Format("Trade_CS_0_1_2_units_3_c45cc7",Intent.State,Intent.Plan.Parent.Plan.Draft.Instrument.DisplaySymbol,Intent.Plan.Quantity,Intent.Id); }
    private sealed record CancellationChoice(OrderCancellationIntent Intent) { public string Label=>Loc.Format("Trade_CS_0_1_order_2_3_3927af",Intent.State,Intent.Plan.Target.Order.Instrument.DisplaySymbol,Intent.Plan.Target.Order.OrderId,Intent.Id); }
    /// <summary>
    /// Bundles the inputs of a manual order preview into one immutable value.
    /// </summary>
    private sealed record LegacyManualPreview(ResolvedInstrument Instrument,OrderDirection Direction,decimal EntryPrice,LegacyManualOrderAmounts Amounts,LegacyManualOrderSuggestion Suggestion);
}
