/*
 * Exposes one daily bar as display strings for a list row. Prices go through the supplied price
 * format, percentages through MarketAnalysisView.Number, and the comparison text joins
 * DailyComparisonPresentation's sentence with the trend detail.
 */
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using System;

namespace DorneRa.Desktop.Controls;

public sealed class DailyRowPresentation
{
    private DailyAnalysisRow row;
    private DeskPriceFormat format;
    /// <summary>
    /// The price format defaults to default(DeskPriceFormat) when a caller passes none.
    /// </summary>
    public DailyRowPresentation(DailyAnalysisRow row, DeskPriceFormat format = default) { this.row = row; this.format = format; }
    public string Date => row.Date.ToString("yyyy-MM-dd") + (row.IsCurrentSession ? Loc.Text("Trade_CS_current_14bb87") : "");
    public string Open => format.Format(row.Open);
    public string High => format.Format(row.High);
    public string Low => format.Format(row.Low);
    public string Close => format.Format(row.Close);
    /// <summary>
    /// A missing volume shows an em dash; otherwise it uses thousands separators and no decimals.
    /// </summary>
    public string Volume => (row.Volume is { } volume ? volume.ToString("N0") : null) ?? "—";
    public string Change => MarketAnalysisView.Number(row.ChangePercent);
    public string Relative => MarketAnalysisView.Number(row.RelativeChangePercent);
    public string Trend => MarketAnalysisView.Number(row.Trend.Value);
    public string TrendDetail => row.Trend.Description + Loc.Text("Trade_CS_Status_5f10ac") + row.Trend.Status;
    /// <summary>
    /// A single space separates the comparison sentence from the trend description and status.
    /// </summary>
    public string Comparison => DailyComparisonPresentation.Describe(row) + " " + TrendDetail;
}
