/*
 * Declares the trading desk grid's columns and the brushes used to colour it. Each column pairs a
 * key, a header text, a width, a function that turns a row into display text, and a boolean flag.
 * Cell functions read the row's opportunity, quote, input and runtime data and fall back to a dash
 * or a localized label when a value is missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Updater;

namespace DorneRa.Desktop;

public partial class TradingDeskWindow : Window
{
    /// <summary>
    /// Cells are built from the same list in this order. Side shows a dash when Direction is zero.
    /// Spread is (Ask - Bid) / Bid * 100, so bid 10 and ask 10.05 give 0.5, and a quote with Bid 0
    /// or no quote gives a dash. Halt passes a cast of -1 when there is no quote. Industry and
    /// Activity take the Value of an Unavailable result, so they never read the row. Account shows
    /// one fixed localized text for every row.
    /// </summary>
    internal static IReadOnlyList<Column> Columns { get; } =
    [
        new("Stock", "Stock", 85, r => r.Opportunity.Symbol, false),
        new("State", "Signal", 155, SignalCaption, false),
        new("Side", "Side", 55, r => r.Opportunity.Direction > 0 ? TradingLocalization.ChoiceLabel(OrderDirection.Buy) :
            r.Opportunity.Direction < 0 ? TradingLocalization.ChoiceLabel(OrderDirection.Sell) : "—", true),
        new("Last", "Last", 75, r => r.Price(r.Quote?.Last), false),
        new("Change", "Change %", 70, r => Percent(r.Quote?.Last, r.Quote?.PreviousClose), false),
        new("Strength", "Trend", 95, r => Number(r.Opportunity.Strength), false),
        new("Gap", "Gap", 50, r => TradingLocalization.ChoiceLabel(MarketAnalysisService.ReadLegacyGap(r.Runtime, r.Quote?.TimestampUtc ?? DateTimeOffset.MinValue).State), false),
        new("Trigger", "Trigger", 70, r => Flag(TriggerReady(r)), true),
        new("High", Loc.Text("Trade_Column_High"), 75, r => Flag(r.Input?.RecentHigh), true),
        new("Low", Loc.Text("Trade_Column_Low"), 75, r => Flag(r.Input?.RecentLow), true),
        new("Liquidity", "Liquidity", 135, Liquidity, false),
        new("Minute", "Volume/min", 100, r => Number(r.Input?.Liquidity.LastCompletedMinuteVolume), true),
        new("Industry", "Industry", 65, r => ListedMarketIntelligence.Unavailable(Loc.Text("Industry")).Value, false),
        new("Activity", "Activity", 65, r => ListedMarketIntelligence.Unavailable(Loc.Text("Activity")).Value, false),
        new("Spread", "Spread", 120, r => r.Quote is { Bid: > 0 } q ? Number((q.Ask - q.Bid) / q.Bid * 100m) : "—", false),
        new("Feed", "Data", 65, r => TradingLocalization.ChoiceLabel(r.Runtime.QuoteStatus.State), true),
        new("Halt", "Status", 95, r => TradingLocalization.ChoiceLabel(r.Quote?.HaltState ?? (TradingHaltState)(-1)), false),
        new("MeanVolume", Loc.Text("Trade_Column_MeanVolume"), 110, r => Number(r.Input?.Liquidity.MeanPositiveBarVolume), true),
        new("Interval", Loc.Text("Trade_Column_Interval"), 110, r => Number(r.Input?.Liquidity.MeanPositiveBarIntervalSeconds), true),
        new("BidSize", Loc.Text("Trade_Column_BidSize"), 85, r => Number(r.Quote?.BidSize), true),
        new("Bid", "Bid", 85, r => r.Price(r.Quote?.Bid), true),
        new("Ask", "Ask", 85, r => r.Price(r.Quote?.Ask), true),
        new("AskSize", Loc.Text("Trade_Column_AskSize"), 85, r => Number(r.Quote?.AskSize), true),
        new("Short", "Shortable", 110, r => r.Quote?.ShortableShares is { } shares ? shares.ToString("N0", CultureInfo.InvariantCulture) : Number(r.Quote?.Shortable), true),
        new("Open", "Open", 85, r => r.Price(r.Quote?.Open), true),
        new("Close", "Prev. close", 95, r => r.Price(r.Quote?.PreviousClose), true),
        new("FromOpen", Loc.Text("Trade_Column_FromOpen"), 100, r => Percent(r.Quote?.Last, r.Quote?.Open), true),
        new("PriceHigh", Loc.Text("Trade_Column_PriceHigh"), 100, r => r.Price(r.Quote?.SessionHigh), true),
        new("PriceLow", Loc.Text("Trade_Column_PriceLow"), 100, r => r.Price(r.Quote?.SessionLow), true),
        new("Currency", "Currency", 80, r => r.Opportunity.Currency, true),
        new("Account", Loc.Text("Trade_Column_Account"), 155, _ => Loc.Text("Trade_Readout_Not_assessed_e02dc975"), true)
    ];

    /// <summary>
    /// These four brushes are parsed once, when the type is initialized, and are shared by every
    /// row.
    /// </summary>
    private static readonly IBrush Good = Brush.Parse("#29CE9B");
    private static readonly IBrush Bad = Brush.Parse("#F07178");
    private static readonly IBrush Quiet = Brush.Parse("#90A5B4");
    private static readonly IBrush Warning = Brush.Parse("#E6BE65");
    /// <summary>
    /// There are eight steps from the Bad colour at index 0 to the Good colour at index 7. The
    /// array is built from the literal strings, not from the Bad and Good fields.
    /// </summary>
    private static readonly IBrush[] LiquidityColors =
        new[] { "#F07178", "#EC8C60", "#E8A854", "#E6BE65", "#9BC56B", "#63C87C", "#39CC91", "#29CE9B" }
            .Select(Brush.Parse).ToArray();
    /// <summary>
    /// This holds the same eight brushes in reverse order, so index 0 is the Good colour and index
    /// 7 is the Bad colour. A spread index gets the opposite end of the scale from the same
    /// liquidity index.
    /// </summary>
    private static readonly IBrush[] SpreadColors =
        Enumerable.Reverse(LiquidityColors).ToArray();
    /// <summary>
    /// This colour is not one of the eight gradient entries.
    /// </summary>
    private static readonly IBrush EmptyBar = Brush.Parse("#2C3C49");
}
