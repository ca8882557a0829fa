/*
 * Checks and normalizes dashboard layouts and reads and writes them as JSON inside a schema-1
 * envelope. ReadJson checks the size and the envelope, deserializes the Configuration property,
 * and passes the result to Validate. WriteJson validates before it serializes, so what it writes
 * is the normalized form that ReadJson accepts. Validate either throws an ArgumentException with a
 * user-facing message or returns a copy that holds the trimmed, case-normalized indicators.
 */
using System.Text.Json;
using TALRIVO.Domain;
namespace TALRIVO.Application.Services;
public static class DashboardConfiguration {
    public const int MaximumIndicators=128, MaximumJsonCharacters=1_048_576;
    /// <summary>
    /// Indicators are checked in order, and the first failure throws. Later indicators are not
    /// inspected after that.
    /// </summary>
    public static DashboardLayoutDocument Validate(DashboardLayoutDocument document) {
        ArgumentNullException.ThrowIfNull(document);
        if(document.ColumnCount<1||document.ColumnCount>12) throw new ArgumentException("Choose between 1 and 12 dashboard columns.");
        if(document.Indicators is null||document.Indicators.Count>MaximumIndicators) throw new ArgumentException($"A dashboard supports up to {MaximumIndicators} indicators.");
        // The comparison ignores case, so IDs "Gap" and "gap" count as duplicates.
        var identifiers=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var indicators=new List<DashboardIndicatorDefinition>();
        foreach(var indicator in document.Indicators) {
            if(indicator is null||!Enum.IsDefined(indicator.MetricKind)) throw new ArgumentException("Choose a supported metric for every indicator.");
            // A blank ID becomes "indicator-N", where N is the number of indicators accepted so
            // far plus one. The third indicator gets "indicator-3", and an explicit ID of that
            // name later in the list then fails as a duplicate.
            var identifier=Text(indicator.Id,80,"Indicator ID"); if(identifier.Length==0) identifier="indicator-"+(indicators.Count+1);
            if(!identifiers.Add(identifier)) throw new ArgumentException($"Indicator ID '{identifier}' is duplicated.");
            var label=Text(indicator.Label,120,"Label");
            // Keys are uppercased and the anchor is lowercased, so the equality checks below
            // ignore case.
            var source=Text(indicator.SourceInstrumentKey,256,"Source key").ToUpperInvariant();
            var benchmark=Text(indicator.BenchmarkInstrumentKey,256,"Benchmark key").ToUpperInvariant();
            var anchor=Text(indicator.AnchorId,80,"Anchor").ToLowerInvariant();
            // An empty anchor is allowed. Otherwise only these three anchor IDs are accepted.
            if(anchor is not ""and not "fce-ym-0800" and not "sbf-fce-0900" and not "usd-ym-1530") throw new ArgumentException($"Unknown anchor for '{label}'.");
            // A ParityRatio indicator may omit its source, and a CashFutureStructure indicator may
            // omit its benchmark. Every other metric needs both.
            var requiresSource=indicator.MetricKind is not DashboardIndicatorMetricKind.ParityRatio;
            if((indicator.MetricKind!=DashboardIndicatorMetricKind.CashFutureStructure&&benchmark.Length==0)||(requiresSource&&source.Length==0)) throw new ArgumentException($"Choose the source and benchmark required by '{label}'.");
            if(requiresSource&&source==benchmark) throw new ArgumentException($"'{label}' requires a benchmark different from its source.");
            // A row must be 0–999, and the column plus the span must fit in ColumnCount. With 12
            // columns, an indicator at column 10 may span 1 or 2.
            if(indicator.Row<0||indicator.Row>999||indicator.Column<0||indicator.Column>=document.ColumnCount||indicator.ColumnSpan<1||indicator.ColumnSpan>document.ColumnCount-indicator.Column) throw new ArgumentException($"Check the row, column and span of '{label}' against the dashboard column count.");
            // An empty label falls back to the metric's enum name.
            indicators.Add(indicator with{Id=identifier,Label=label.Length==0?indicator.MetricKind.ToString():label,SourceInstrumentKey=source,BenchmarkInstrumentKey=benchmark,AnchorId=anchor});
        }
        // The caller's document is not modified. A copy with the normalized list is returned.
        return document with{Indicators=indicators};
    }
    public static DashboardLayoutDocument ReadJson(string json) {
        // The length is checked before parsing, so an oversized input is rejected without being
        // parsed.
        if(json.Length>MaximumJsonCharacters) throw new ArgumentException("The dashboard model exceeds 1,048,576 characters.");
        using var document=JsonDocument.Parse(json); var root=document.RootElement;
        // The root must be an object whose SchemaVersion is the integer 1 and which has a
        // Configuration property. Otherwise the input is rejected as unsupported.
        if(root.ValueKind!=JsonValueKind.Object||!root.TryGetProperty("SchemaVersion",out var version)||version.ValueKind!=JsonValueKind.Number||!version.TryGetInt32(out var schema)||schema!=1||!root.TryGetProperty("Configuration",out var configuration)) throw new ArgumentException("Choose a supported DorneRa dashboard template or dashboard export (schema 1).");
        // A JSON null Configuration deserializes to null and is reported as missing.
        return Validate(JsonSerializer.Deserialize<DashboardLayoutDocument>(configuration)??throw new ArgumentException("The template has no dashboard configuration."));
    }
    /// <summary>
    /// Uses the same SchemaVersion/Configuration envelope that ReadJson expects.
    /// </summary>
    public static string WriteJson(DashboardLayoutDocument configuration)=>JsonSerializer.Serialize(new{SchemaVersion=1,Configuration=Validate(configuration)},new JsonSerializerOptions{WriteIndented=true});
    private static string Text(string? value,int maximum,string name) {
        // Length is measured after trimming, so surrounding whitespace does not count toward the
        // limit.
        var text=value?.Trim()??""; if(text.Length>maximum) throw new ArgumentException($"{name} must contain at most {maximum} characters."); return text;}
}
