using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DorneRa.Desktop;

// The transport model for the desktop chart.
internal sealed record ChartBridgeMessage(
    [property: JsonPropertyName("type")] string Type,
    [property: JsonPropertyName("bars")] IReadOnlyList<ChartBridgeBar>? Bars = null,
    [property: JsonPropertyName("bar")] ChartBridgeBar? Bar = null,
    [property: JsonPropertyName("drawings")] ChartBridgeDrawingState? Drawings = null,
    [property: JsonPropertyName("executions")] ChartExecutionBatch? Executions = null,
    [property: JsonPropertyName("revision")] long Revision = 0,
    [property: JsonPropertyName("contextId")] string ContextId = "",
    [property: JsonPropertyName("labels")][property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] IReadOnlyDictionary<string, string>? Labels = null,
    [property: JsonPropertyName("language")][property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Language = null,
    [property: JsonPropertyName("priceDigits")] int? PriceDigits = null,
    [property: JsonPropertyName("truncatePrices")] bool TruncatePrices = false);
