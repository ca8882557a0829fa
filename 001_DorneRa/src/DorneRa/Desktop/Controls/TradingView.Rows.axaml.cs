/*
 * Row records for the trading view's lists: one turns an amendment risk check into a single
 * localized label with its pass or refused outcome, the other projects an observed order into
 * display columns and a selection key.
 */
namespace DorneRa.Desktop.Controls;

using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using TALRIVO.Updater;
using Rejection = TALRIVO.Domain.OrderRiskRejection;

public partial class TradingView : UserControl
{
    private sealed record AmendmentRiskChoice(OrderAmendmentRiskCheck Check)
    {
        public string Label => Loc.Format(
            "Trade_CS_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_4_c2f403",
            Check.Context.NowUtc,
            Check.Parent.Plan.Draft.Instrument.DisplaySymbol,
            Check.Stage,
            Check.Report.Allowed ? Loc.Text("Trade_CS_Passed_271d60") : Loc.Text("Trade_CS_Refused_735ec5"),
            Check.AmendmentId);
    }
    private sealed record OrderRow(ObservedOrder Item)
    {
        /// <summary>
        /// Joins the permanent, client and order ids with colons, e.g. 7:1:42, so two rows match
        /// only when all three ids agree.
        /// </summary>
        public string Key => $"{Item.Order.PermanentId}:{Item.Order.ClientId}:{Item.Order.OrderId}";
        public string Instrument => Item.Order.Instrument.DisplaySymbol;
        public string Side => Item.Order.Side;
        public string Type => Item.Order.OrderType;
        public string Requested => F(Item.Order.Quantity);
        public string Executed => F(Item.ExecutionQuantity);
        /// <summary>
        /// Completed orders show their own status, while open orders prefer the last observed
        /// status and fall back to the order status when none is known.
        /// </summary>
        public string Status => Item.Order.Completed ? Item.Order.Status : Item.LastStatus?.Status ?? Item.Order.Status;
        public string Observation => Item.ObservedInCurrentSnapshot
            ? Loc.Text("Trade_CS_Observed_2e159b")
            : Loc.Text("Trade_CS_Historical_unverified_1ceac3");
    }
}
