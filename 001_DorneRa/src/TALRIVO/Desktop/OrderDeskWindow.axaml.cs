/*
 * Nested display wrappers for the order desk window. Each one holds a domain intent or an observed
 * order and builds a one-line Label from its state, instrument symbol, quantity or order ID, and
 * intent ID. Only IntentChoice raises PropertyChanged, so a bound label refreshes when Update
 * swaps in a newer intent. ObservedOrderChoice also builds a JSON Key, and LegacyManualPreview
 * just groups preview values.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.IB.Session;
using TALRIVO.Persistence;
using TALRIVO.Domain;
using System.Text.Json;

namespace TALRIVO.Desktop;

public partial class OrderDeskWindow : Window
{
    private sealed record AmendmentChoice(OrderAmendmentIntent Intent)
    {
        public string Label => $"{Intent.State} · {Intent.Plan.Target.Order.Instrument.DisplaySymbol} · order {Intent.Plan.Target.Order.OrderId} · {Intent.Id}";
    }
    private sealed class IntentChoice : System.ComponentModel.INotifyPropertyChanged
    {
        public IntentChoice(OrderIntent intent) => Intent = intent;
        public OrderIntent Intent { get; private set; }
        public string Label => $"{Intent.State} · {Intent.Plan.Draft.Account} · {Intent.Plan.Draft.Instrument.DisplaySymbol} · {Intent.Id}";
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Label is computed from Intent, so Update raises PropertyChanged for Label only after
        /// replacing the intent.
        /// </summary>
        public void Update(OrderIntent current)
        {
            Intent = current;
            PropertyChanged?.Invoke(this, new(nameof(Label)));
        }
    }
    private sealed record ObservedOrderChoice(ObservedOrder Item)
    {
        /// <summary>
        /// Serializes only five identifying fields, so status or quantity changes leave the key
        /// unchanged and two choices for the same order compare equal by key.
        /// </summary>
        public string Key => JsonSerializer.Serialize(new
        {
            Item.Order.Account,
            Item.Order.ClientId,
            Item.Order.OrderId,
            Item.Order.PermanentId,
            Item.Order.Instrument.ConId
        });
        public string Label
        {
            get
            {
                // Falls back to the raw Symbol when DisplaySymbol is null, empty or whitespace.
                var symbol = string.IsNullOrWhiteSpace(Item.Order.Instrument.DisplaySymbol)
                    ? Item.Order.Instrument.Symbol : Item.Order.Instrument.DisplaySymbol;
                // A completed order shows its own status. Otherwise the latest status report wins,
                // falling back to the order status when there is none.
                var status = Item.Order.Completed ? Item.Order.Status : Item.LastStatus?.Status ?? Item.Order.Status;
                // A ParentId of 0 marks a root order. ParentId 12 gives "child of 12".
                var role = Item.Order.ParentId == 0 ? "root" : $"child of {Item.Order.ParentId}";
                return $"{symbol} · {Item.Order.Side} {F(Item.Order.Quantity)} · {Item.Order.OrderType} · {status} · {role} · ID {Item.Order.OrderId}";
            }
        }
    }
    private sealed record CancellationChoice(OrderCancellationIntent Intent)
    {
        public string Label => $"{Intent.State} · {Intent.Plan.Target.Order.Instrument.DisplaySymbol} · order {Intent.Plan.Target.Order.OrderId} · {Intent.Id}";
    }
    private sealed record LegacyManualPreview(
        ResolvedInstrument Instrument,
        OrderDirection Direction,
        decimal EntryPrice,
        LegacyManualOrderAmounts Amounts,
        LegacyManualOrderSuggestion Suggestion);
    private sealed record ProtectionChoice(OrderProtectionIntent Intent)
    {
        public string Label => $"{Intent.State} · {Intent.Plan.Exposure.Parent.Plan.Draft.Instrument.DisplaySymbol} · {Intent.Plan.Exposure.Quantity} units · {Intent.Id}";
    }
    private sealed record LiquidationChoice(OrderLiquidationIntent Intent)
    {
        public string Label => $"{Intent.State} · {Intent.Plan.Parent.Plan.Draft.Instrument.DisplaySymbol} · {Intent.Plan.Quantity} units · {Intent.Id}";
    }
}
