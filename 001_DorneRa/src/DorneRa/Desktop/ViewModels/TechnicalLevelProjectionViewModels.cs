/*
 * Immutable display records for auto-trade group and candidate readouts, holding preformatted
 * strings, plus a selectable chart bar-interval option.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed record AutoTradeGroupReadout(
    string Group,
    string Change,
    string Observed,
    string Direction);

public sealed record AutoTradeCandidateReadout(
    string Rank,
    string Symbol,
    string Currency,
    string Strength,
    string Quantity,
    string Admission,
    string Markers,
    string Reasons,
    string Details);

public sealed record ChartBarIntervalOptionViewModel(
    QuoteChartBarInterval Interval,
    string Label,
    bool IsAuto = false)
{
    /// <summary>
    /// Controls that render items through ToString show the label.
    /// </summary>
    public override string ToString() => Label;
}
