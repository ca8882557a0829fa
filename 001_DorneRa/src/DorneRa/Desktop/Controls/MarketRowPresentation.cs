/*
 * Wraps one market-scan row as bindable text for the markets list. Every property is computed from
 * the current row on each read, so Update only swaps the row and raises a change notification for
 * all properties. That lets the list refresh an item in place without replacing it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using System;
using System.Linq;

namespace DorneRa.Desktop.Controls;

public sealed class MarketRowPresentation : ObservableObject
{
    public MarketRowPresentation(MarketScanRow row) { Row = row; }
    public MarketScanRow Row { get; private set; }
    public string Symbol => Row.Symbol;
    public string Type => Row.State.Instrument.SecurityType;
    public string Name => Row.State.Instrument.LongName;
    public string Currency => Row.State.Instrument.Currency;
    /// <summary>
    /// Only a positive last price is formatted; zero, a negative price or a missing quote are
    /// passed as null.
    /// </summary>
    public string Last => DeskPriceFormat.Resolve(Row.State).Item1.Format(Row.State.Quote?.Last is > 0 ? Row.State.Quote.Last : null);
    public string PreviousClose => DeskPriceFormat.Resolve(Row.State).Item1.Format(Row.Daily.PreviousClose);
    /// <summary>
    /// Volume comes from the last session flagged as current; without one, null is passed to the
    /// volume formatter.
    /// </summary>
    public string TotalVolume => WeekViewReadout.Volume(Row.Daily.Sessions.LastOrDefault(session => session.IsCurrentSession)?.Volume);
    public string InstrumentLabel => $"{Symbol} · {Currency} · {Row.InstrumentKey}";
    /// <summary>
    /// Positive change gives green, negative gives red, and any other case gives the neutral grey.
    /// </summary>
    public string ChangeBrush => Row.ChangePercent > 0 ? "#8DD9B0" : Row.ChangePercent < 0 ? "#EF9D9D" : "#A8B5C1";
    public string Detail =>
        Loc.Format("Trade_CS_0_1_Quote_observed_2_yyyy_MM_dd_HH_mm_ss_UTC_aa3b62",
            Name,
            Row.InstrumentKey,
            Row.State.Quote?.TimestampUtc) +
        (Row.State.Quote?.PreviousClose is > 0 ? Loc.Text("Trade_CS_Previous_close_from_quote_reference_undated_04849f") : Loc.Format("Trade_CS_Previous_close_from_recorded_daily_session_0_y_ba0dcb", Row.Daily.PreviousSessionDate)) + " " + string.Join(" · ", Row.Exclusions);
    public string Change => MarketAnalysisView.Number(Row.ChangePercent);
    public string OpenChange => MarketAnalysisView.Number(Row.OpenChangePercent);
    public string Relative => MarketAnalysisView.Number(Row.RelativeStrength);
    public string Spread => MarketAnalysisView.Number(Row.SpreadPercent);
    public string Volume => MarketAnalysisView.Number(Row.VolumePerMinute);
    public string Freshness => Row.IsFresh ? Loc.Text("Trade_CS_Fresh_f65d32") : Loc.Text("Trade_CS_Unavailable_2c9c1f");
    public string Sector => Row.Classification.Industry + " / " + Row.Classification.Activity;

    public void Update(MarketScanRow row)
    {
        Row = row;
        // An empty property name marks every property as changed, so all bindings read the new row
        // again.
        OnPropertyChanged(string.Empty);
    }
}
