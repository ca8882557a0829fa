/*
 * Turns market scan rows, daily analysis rows and base-100 points into the display strings the
 * market analysis view binds to. Each presentation wraps one domain record and formats its prices,
 * percentages, dates and statuses through shared number helpers. The base-100 grid template binds
 * its cells by property name to Base100RowPresentation. Only MarketRowPresentation can swap its
 * record in place; the daily and base-100 presentations keep the record they were built with.
 */
using System;
using TALRIVO.Domain;
using TALRIVO.Desktop.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TALRIVO.Desktop.Controls;

public partial class MarketAnalysisView
{
    /// <summary>
    /// Five columns, the last taking the remaining width. Cell indices 0 to 4 must match this
    /// order, and the paths must match Base100RowPresentation's property names, because reflection
    /// bindings are not checked at compile time.
    /// </summary>
    private static Grid BuildBase100Row()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("180,180,130,130,*"),
            Margin = new Thickness(8, 6, 8, 6)
        };
        grid.Children.Add(Base100Cell("Utc", 0, false));
        grid.Children.Add(Base100Cell("Local", 1, false));
        grid.Children.Add(Base100Cell("Source", 2, true));
        grid.Children.Add(Base100Cell("Benchmark", 3, true));
        grid.Children.Add(Base100Cell("Delta", 4, true));
        return grid;
    }

    /// <summary>
    /// A trimmed cell cuts overflow with an ellipsis and binds the same path to its tooltip, so the
    /// full value stays readable. The two timestamp columns are left untrimmed.
    /// </summary>
    private static TextBlock Base100Cell(string path, int column, bool trimmed)
    {
        var cell = new TextBlock();
        Grid.SetColumn(cell, column);
        cell.Bind(TextBlock.TextProperty, new ReflectionBinding(path));
        if (trimmed)
        {
            cell.TextTrimming = TextTrimming.CharacterEllipsis;
            cell.Bind(ToolTip.TipProperty, new ReflectionBinding(path));
        }
        return cell;
    }
}

public sealed class MarketRowPresentation : ObservableObject
{
    public MarketRowPresentation(MarketScanRow row) => Row = row;
    public MarketScanRow Row { get; private set; }
    public string Symbol => Row.Symbol;
    public string Type => Row.State.Instrument.SecurityType;
    public string Name => Row.State.Instrument.LongName;
    public string Currency => Row.State.Instrument.Currency;
    /// <summary>
    /// A missing, zero or negative last price is passed on as null, so it is shown as no price
    /// rather than as 0.
    /// </summary>
    public string Last => WeekViewReadout.Number(Row.State.Quote?.Last is > 0 ? Row.State.Quote.Last : null);
    public string PreviousClose => WeekViewReadout.Number(Row.Daily.PreviousClose);
    /// <summary>
    /// Volume is shown only when a quote exists and QuoteFreshness reports a market observation for
    /// it; otherwise null goes to the formatter.
    /// </summary>
    public string TotalVolume => WeekViewReadout.Volume(Row.State.Quote is { } q && QuoteFreshness.HasMarketObservation(q) ? q.Volume : null);
    public string InstrumentLabel => $"{Symbol} · {Currency} · {Row.InstrumentKey}";
    /// <summary>
    /// Values above zero and below zero each get their own colour; anything else falls through to
    /// the third, neutral colour.
    /// </summary>
    public string ChangeBrush => Row.ChangePercent > 0 ? "#8DD9B0" : Row.ChangePercent < 0 ? "#EF9D9D" : "#A8B5C1";
    /// <summary>
    /// The previous-close note follows the same test as the value: a positive quote PreviousClose
    /// is reported as an undated quote reference, otherwise the recorded daily session date is
    /// named. Exclusions are joined with " · ".
    /// </summary>
    public string Detail => $"{Name} · {Row.InstrumentKey} · Quote observed {Row.State.Quote?.TimestampUtc:yyyy-MM-dd HH:mm:ss} UTC · "
        + (Row.State.Quote?.PreviousClose is > 0 ? "Previous close from quote reference (undated)." : $"Previous close from recorded daily session {Row.Daily.PreviousSessionDate:yyyy-MM-dd}.")
        + " " + string.Join(" · ", Row.Exclusions);
    public string Change => MarketAnalysisView.Number(Row.ChangePercent);
    public string OpenChange => MarketAnalysisView.Number(Row.OpenChangePercent);
    public string Relative => MarketAnalysisView.Number(Row.RelativeStrength);
    public string Spread => MarketAnalysisView.Number(Row.SpreadPercent);
    public string Volume => MarketAnalysisView.Number(Row.VolumePerMinute);
    public string Freshness => Row.IsFresh ? "Fresh" : "Unavailable";
    public string Sector => Row.Classification.Industry + " / " + Row.Classification.Activity;
    /// <summary>
    /// Every property is computed from Row, so an empty property name tells bound views that all of
    /// them changed. Without this call, a swapped row would not refresh on screen.
    /// </summary>
    public void Update(MarketScanRow row) { Row = row; OnPropertyChanged(string.Empty); }
}

public sealed class DailyRowPresentation
{
    private readonly DailyAnalysisRow row;
    public DailyRowPresentation(DailyAnalysisRow row) => this.row = row;
    /// <summary>
    /// A current-session row gets " · current" after its date.
    /// </summary>
    public string Date => row.Date.ToString("yyyy-MM-dd") + (row.IsCurrentSession ? " · current" : "");
    public string Open => MarketAnalysisView.Number(row.Open);
    public string High => MarketAnalysisView.Number(row.High);
    public string Low => MarketAnalysisView.Number(row.Low);
    public string Close => MarketAnalysisView.Number(row.Close);
    /// <summary>
    /// A missing volume shows an em dash; N0 adds group separators with no decimals, using the
    /// current culture.
    /// </summary>
    public string Volume => row.Volume?.ToString("N0") ?? "—";
    public string Change => MarketAnalysisView.Number(row.ChangePercent);
    public string Relative => MarketAnalysisView.Number(row.RelativeChangePercent);
    public string Trend => MarketAnalysisView.Number(row.Trend.Value);
    public string TrendDetail => $"{row.Trend.Description} Status {row.Trend.Status}";
    public string Comparison => DailyComparisonPresentation.Describe(row) + " " + TrendDetail;
}

public static class DailyComparisonPresentation
{
    public static string Describe(DailyAnalysisRow row)
    {
        var c = row.Comparison;
        // Each known status maps to its own reason, and any other value falls back to a generic
        // message.
        var reason = c.Status switch
        {
            DailyRelativeStatus.Comparable => "Comparable recorded dates",
            DailyRelativeStatus.NoBenchmark => "No daily benchmark",
            DailyRelativeStatus.SourcePriceUnavailable => "Instrument last price unavailable or not fresh",
            DailyRelativeStatus.BenchmarkPriceUnavailable => "Benchmark last price unavailable or not fresh",
            DailyRelativeStatus.DifferentDates => "Different or missing end dates",
            DailyRelativeStatus.SourceCloseUnavailable => "Instrument close unavailable",
            DailyRelativeStatus.BenchmarkCloseUnavailable => "Benchmark close unavailable",
            DailyRelativeStatus.SourceReferenceCloseUnavailable => "Instrument dated reference close unavailable",
            DailyRelativeStatus.BenchmarkReferenceCloseUnavailable => "Benchmark dated reference close unavailable",
            DailyRelativeStatus.DifferentReferenceDates => "Different reference dates",
            _ => "Comparison unavailable"
        };
        // The observation time is added only for the current session, and only when a timestamp
        // exists.
        var observed = row.IsCurrentSession && row.PriceObservedAtUtc is { } at ? $" · last observed {at.UtcDateTime:HH:mm:ss} UTC" : "";
        // The benchmark segment is left out entirely when no benchmark key is set. Missing dates
        // read "unknown" through Day.
        return $"{reason} · instrument {Day(row.ReferenceDate)} → {row.Date:yyyy-MM-dd}" + (
            c.BenchmarkKey is null
                ? ""
                : $" · benchmark {Day(c.BenchmarkReferenceDate)} → {Day(c.BenchmarkDate)}") + observed;
    }
    internal static string Day(DateOnly? day) => day?.ToString("yyyy-MM-dd") ?? "unknown";
}
public sealed record BenchmarkChoice(string Key, string Label);
public sealed record Base100RowPresentation(RelativeStrengthPoint Point)
{
    /// <summary>
    /// The timestamp is converted to UTC before formatting, so the column reads UTC whatever offset
    /// it carries.
    /// </summary>
    public string Utc => Point.TimestampUtc.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
    /// <summary>
    /// The Local column comes from MarketBase100Readout.ParisTime, not from the machine's time
    /// zone.
    /// </summary>
    public string Local => TALRIVO.Application.Services.MarketBase100Readout.ParisTime(Point.TimestampUtc).ToString("yyyy-MM-dd HH:mm:ss");
    public string Source => WeekViewReadout.Number(Point.SourceBase100);
    public string Benchmark => WeekViewReadout.Number(Point.BenchmarkBase100);
    /// <summary>
    /// Delta uses the Signed formatter, while the two base-100 levels use Number.
    /// </summary>
    public string Delta => WeekViewReadout.Signed(Point.Delta);
}
