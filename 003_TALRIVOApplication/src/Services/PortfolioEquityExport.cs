/*
 * Reads, checks and exports portfolio equity reports. ReadVerifiedAsync deserializes a report with
 * the shared JsonOptions and passes it to Verify, which rebuilds the report from its own inputs
 * through PortfolioEquityHistory.Reconstruct and returns it only when both serialize to identical
 * JSON. PointsCsv flattens the points into quoted CSV rows, formatting every value through Cell.
 */
using System.Text;
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class PortfolioEquityExport
{
    public static JsonSerializerOptions JsonOptions { get; } = new() { WriteIndented = true };
    public static async Task<PortfolioEquityReport> ReadVerifiedAsync(Stream input, CancellationToken token = default)
        => Verify(await JsonSerializer.DeserializeAsync<PortfolioEquityReport>(input, JsonOptions, token) ?? throw new InvalidDataException("Missing equity report."), token);
    public static PortfolioEquityReport Verify(PortfolioEquityReport report, CancellationToken token = default)
    {
        var derived = PortfolioEquityHistory.Reconstruct(report, token);
        // Every stored field that Reconstruct recomputes (fingerprint, points, gaps, periods,
        // status, assumptions) must match exactly, so one edited value in the file makes this
        // throw.
        if (JsonSerializer.Serialize(report, JsonOptions) != JsonSerializer.Serialize(derived, JsonOptions))
            throw new InvalidDataException("Equity report fingerprint or derived results differ from its inputs.");
        return report;
    }
    public static string PointsCsv(PortfolioEquityReport report)
    {
        var result = new StringBuilder(); Row("SchemaVersion","Method","InputSha256","Account","Connection","SourceRecordingId","InputOrdinal","EventId","AvailableAtUtc","ValueReceivedAtUtc","Generation","Currency","Segment","NetLiquidation","SegmentPeak","Drawdown","DrawdownPercent");
        // Report-level fields are repeated on each point row, so each line stands alone.
        foreach (var point in report.Points) Row(report.SchemaVersion,report.Method,report.InputSha256,report.Account,report.Connection,report.SourceRecordingId,point.InputOrdinal,point.EventId,point.AvailableAtUtc,point.ValueReceivedAtUtc,point.Generation,point.Currency,point.Segment,point.Value,point.Peak,point.Drawdown,point.DrawdownPercent);
        return result.ToString();

        // Rows end with CRLF, and every value, including the header names, goes through Cell.
        void Row(params object[] values) => result.AppendJoin(',', values.Select(Cell)).Append("\r\n");
    }
    private static string Cell(object? value)
    {
        // Times are written as UTC round-trip text, and other formattable values use the invariant
        // culture, so output does not depend on the machine's locale.
        var text = value is DateTimeOffset time ? time.ToUniversalTime().ToString("O",System.Globalization.CultureInfo.InvariantCulture) : value is IFormattable formattable ? formattable.ToString(null,System.Globalization.CultureInfo.InvariantCulture) : value?.ToString() ?? "";
        // Only string values get the apostrophe prefix; a negative decimal such as -5 is not a
        // string and stays unprefixed.
        if (value is string && (text.TrimStart().FirstOrDefault() is '+' or '-' or '=' or '@' || (text.Length > 0 && text[0] is '\t' or '\n' or '\r'))) text = "'" + text;
        // Every cell is quoted, and embedded quotes are doubled.
        return "\"" + text.Replace("\"","\"\"",StringComparison.Ordinal) + "\"";
    }
}
