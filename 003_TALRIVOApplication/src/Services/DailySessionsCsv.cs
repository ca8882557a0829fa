/*
 * Turns a daily-sessions export into CSV text with one row per session. Each row repeats the
 * capture's method tag, time, instrument and benchmark identity beside the session's prices,
 * benchmark comparison and trend fields. Every value goes through Cell, which formats it without
 * depending on the current culture, guards text that spreadsheets would read as a formula, and
 * quotes it.
 */
using System.Text;
using System.Globalization;
using System.Linq;
using TALRIVO.Domain;
namespace TALRIVO.Application.Services;
public static class DailySessionsCsv {
    /// <summary>
    /// Written as the first column of every row, so each row records which calculation produced it.
    /// </summary>
    public const string Method="dated-native-close-relative-trend-v2";
    public static string Write(DailySessionsExport capture){
        var text=new StringBuilder("Method,CapturedAtUtc,InstrumentKey,Symbol,Currency,TimeZone,MarketDate,Current,Open,High,Low,CloseOrLast,Volume,ReferenceDate,ReferenceClose,ChangePercent,PriceObservedAtUtc,BenchmarkKey,BenchmarkSymbol,BenchmarkCurrency,BenchmarkTimeZone,BenchmarkDate,BenchmarkReferenceDate,BenchmarkReferenceClose,BenchmarkCloseOrLast,BenchmarkChangePercent,BenchmarkPriceObservedAtUtc,RelativePercentagePoints,ComparisonStatus,Trend,TrendKind,TrendStatus,TrendObservedAtUtc,TrendBenchmarkKey,TrendAnchorId,TrendSourceBase100,TrendBenchmarkBase100,TrendDefinition\n");
        // Dates are written as yyyy-MM-dd and timestamps as UTC round-trip "O" strings. Null
        // optional values become empty quoted cells.
        foreach(var r in capture.Sessions) {var x=r.Comparison;text.AppendLine(string.Join(',',new object?[]{Method,capture.CapturedAtUtc.ToUniversalTime().ToString("O"),capture.Instrument.StableKey,capture.Instrument.DisplaySymbol,capture.Instrument.Currency,capture.Instrument.TimeZoneId,r.Date.ToString("yyyy-MM-dd"),r.IsCurrentSession,r.Open,r.High,r.Low,r.Close,r.Volume,r.ReferenceDate?.ToString("yyyy-MM-dd"),r.ReferenceClose,r.ChangePercent,r.PriceObservedAtUtc?.ToUniversalTime().ToString("O"),x.BenchmarkKey,capture.Benchmark?.DisplaySymbol,capture.Benchmark?.Currency,capture.Benchmark?.TimeZoneId,x.BenchmarkDate?.ToString("yyyy-MM-dd"),x.BenchmarkReferenceDate?.ToString("yyyy-MM-dd"),x.BenchmarkReferenceClose,x.BenchmarkClose,x.BenchmarkChangePercent,x.BenchmarkPriceObservedAtUtc?.ToUniversalTime().ToString("O"),r.RelativeChangePercent,x.Status,r.Trend.Value,r.Trend.Kind,r.Trend.Status,r.Trend.ObservedAtUtc?.ToUniversalTime().ToString("O"),r.Trend.BenchmarkKey,r.Trend.AnchorId,r.Trend.SourceBase100,r.Trend.BenchmarkBase100,r.Trend.Description}.Select(Cell)));}
        return text.ToString();}
    private static string Cell(object? value) {
        // Numbers, dates and enums are formatted with the invariant culture, so 1.5 never becomes
        // "1,5". Null becomes an empty string.
        var text=value is IFormattable f?f.ToString(null,CultureInfo.InvariantCulture)??"":value?.ToString()??"";
        // Only string values are checked, so a negative number such as -3.2 is not prefixed. A
        // string like " =SUM(A1)" gets a leading apostrophe so spreadsheet apps show it as text.
        // An empty string yields '\0', which matches none of the four characters.
        if(value is string && "=+-@".Contains(text.TrimStart().FirstOrDefault())) text="'"+text;
        // Every cell is quoted and inner quotes are doubled, so He said "hi" becomes "He said
        // ""hi""".
        return "\""+text.Replace("\"","\"\"")+"\"";}
}
