/*
 * Turns one relative-strength point into display strings for a base-100 list row: the timestamp in
 * UTC and Paris time, both base-100 values and the signed delta.
 */
using TALRIVO.Application.Services;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;

namespace DorneRa.Desktop.Controls;

public sealed record Base100RowPresentation(RelativeStrengthPoint Point)
{
    public string Utc => Point.TimestampUtc.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
    public string Local => MarketBase100Readout.ParisTime(Point.TimestampUtc).ToString("yyyy-MM-dd HH:mm:ss");
    public string Source => WeekViewReadout.Number(Point.SourceBase100);
    public string Benchmark => WeekViewReadout.Number(Point.BenchmarkBase100);
    public string Delta => WeekViewReadout.Signed(Point.Delta);
}
