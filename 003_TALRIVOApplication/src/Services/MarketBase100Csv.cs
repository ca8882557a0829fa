/*
 * Turns a MarketBase100Readout into CSV text with one row per retained common minute, copying the
 * readout-level fields onto every row. Every cell goes through Cell, which formats numbers and
 * enums with the invariant culture, adds a leading apostrophe to string cells that start with a
 * formula character, and quotes the result. A readout with no points produces only the header
 * line.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>CSV export for the common-minute Base100 readout.</summary>
public static class MarketBase100Csv
{
    /// <summary>CSV schema method written in the first column of every row.</summary>
    public const string Method = "published-common-minute-base100-v1";

    /// <summary>Serializes each retained common minute as one quoted row with both UTC and Paris timestamps.</summary>
    public static string Write(MarketBase100Readout capture)
    {
        // The 15 header names must stay in the same order as the 15 values built for each row
        // below. The header is written unquoted, while every data cell is quoted.
        var output = new StringBuilder("Method,CapturedAtUtc,SourceKey,SourceSymbol,BenchmarkKey,BenchmarkSymbol,AnchorId,ParisMarketDate,TimestampUtc,ParisTimestamp,SourceBase100,BenchmarkBase100,TrendPercentagePoints,CurrentTrendStatus,RuntimeStatus\n");
        foreach (var point in capture.Points)
        {
            // Dates and timestamps are turned into strings before Cell sees them, so they are
            // quoted but never get a formula prefix, because "O" and yyyy-MM-dd output starts with
            // a digit.
            output.AppendLine(string.Join(',', new object[] { Method, capture.CapturedAtUtc.ToUniversalTime().ToString("O"), capture.SourceKey, capture.SourceSymbol, capture.BenchmarkKey, capture.BenchmarkSymbol, capture.AnchorId, capture.MarketDate.ToString("yyyy-MM-dd"),
                point.TimestampUtc.ToUniversalTime().ToString("O"), MarketBase100Readout.ParisTime(point.TimestampUtc).ToString("O"), point.SourceBase100, point.BenchmarkBase100, point.Delta,
                capture.CurrentTrend.Status, capture.RuntimeStatus }.Select(Cell)));
        }

        return output.ToString();
    }

    private static string Cell(object value)
    {
        // Decimals and enums are IFormattable and use the invariant culture here, so 1.5m is
        // written as 1.5 in any locale. Strings are not IFormattable and pass through as they are,
        // and null becomes an empty cell.
        var text = value as IFormattable is { } formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) ?? "" : value?.ToString() ?? "";
        // Only string cells get the apostrophe, so a decimal Delta of -0.25 stays -0.25 while a
        // symbol text "-X" becomes '-X. An empty string yields '\0' and is left unchanged.
        if (value is string && text.TrimStart().FirstOrDefault() is '=' or '+' or '-' or '@')
            text = "'" + text;

        // Embedded quotes are doubled inside the surrounding quotes, so a"b is written as "a""b".
        return "\"" + text.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
    }
}
