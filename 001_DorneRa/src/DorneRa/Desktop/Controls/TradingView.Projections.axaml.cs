/*
 * Nested view-model projections turn the owning view's amendment-risk paging state and
 * order-protection intents into display text. Both properties are computed on every read, so the
 * summary follows the owner's current page and check count rather than a snapshot.
 */
using System.Text.Json;
using System.Threading.Channels;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.Persistence;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop.Controls;

public partial class TradingView : UserControl
{
    /// <summary>
    /// The id and choices are fixed at construction, while page position and total are read from
    /// the owner.
    /// </summary>
    private sealed class AmendmentRiskPageSummary(TradingView owner, string id, AmendmentRiskChoice[] choices) : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        public bool Matches(AmendmentRiskChoice choice) => choice.Check.Id == id;

        /// <summary>
        /// The page index is zero-based: with page 2, size 10, three choices and 25 checks the text
        /// is "21–23 / 25". An empty page shows the no-checks text whatever the total.
        /// </summary>
        public string Message => choices.Length == 0 ? Loc.Text("Trade_CS_No_checks_014812")
            : $"{owner._amendmentRiskPage * AmendmentRiskPageSize + 1}–{owner._amendmentRiskPage * AmendmentRiskPageSize + choices.Length} / {owner._amendmentRiskChecks.Count}";
    }

    private sealed class OrderProtectionProjection(TradingView owner, OrderProtectionIntent intent) : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        /// <summary>
        /// Without an OCA target, both the target order id and OCA group show the localized "none"
        /// text, and Price receives a null price.
        /// </summary>
        public string Label => DorneRa.Desktop.Localization.Loc.Format("Trade_List_0_1_2_Stop_ID_3_target_4_ID_5_OCA_6_Stop_7_tr_37b3bd33",
            intent.Plan.Exposure.Parent.Plan.Draft.Instrument.DisplaySymbol,
            intent.State,
            intent.Id,
            intent.Plan.Exposure.Reservation.FirstOrderId,
            owner.Price(intent.Plan.Exposure.Parent.Plan.Draft.Instrument, intent.Plan.OcaTarget?.Price),
            intent.Plan.OcaTarget?.Reservation.FirstOrderId.ToString() ?? DorneRa.Desktop.Localization.Loc.Text("Trade_CS_none_71f8e7"),
            intent.Plan.OcaTarget is null ? DorneRa.Desktop.Localization.Loc.Text("Trade_CS_none_71f8e7") : intent.Id + DorneRa.Desktop.Localization.Loc.Text("Trade_List_type_2_5986adf1"),
            AmendmentNumber(intent.Plan.StopPrice),
            AmendmentNumber(intent.Plan.TrailingAmount),
            AmendmentNumber(intent.Plan.Exposure.Quantity),
            AmendmentNumber(intent.ExecutedQuantity),
            AmendmentNumber(intent.RemainingExposure),
            intent.UpdatedAtUtc,
            TradingLocalization.Display(intent.Message));
    }
}
