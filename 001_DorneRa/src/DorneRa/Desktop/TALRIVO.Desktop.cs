using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

#nullable enable

namespace DorneRa.Desktop;

/// <summary>
/// Options for the chart engine host.
/// </summary>
internal sealed record ChartEngineHostOptions(
    string Engine,
    string Title,
    string Symbol,
    string Exchange,
    string Currency,
    decimal TickSize,
    int? PriceDigits,
    IReadOnlyList<ChartBridgeBar> InitialBars,
    bool Debug,
    /// <summary>Stable per-window/instrument routing key.</summary>
    string InstrumentKey = "",
    string ContextId = "",
    bool TruncatePrices = false);

/// <summary>
/// One OHLCV bar as serialized to the engine HTML, with bid and ask.
/// </summary>
internal sealed record ChartBridgeBar(
    [property: JsonPropertyName("timestamp")] long Timestamp,
    [property: JsonPropertyName("open")] decimal Open,
    [property: JsonPropertyName("high")] decimal High,
    [property: JsonPropertyName("low")] decimal Low,
    [property: JsonPropertyName("close")] decimal Close,
    [property: JsonPropertyName("volume")] long Volume,
    [property: JsonPropertyName("bid")] decimal Bid,
    [property: JsonPropertyName("ask")] decimal Ask);

/// <summary>
/// Persisted drawing state: trendlines, fib range and price levels.
/// </summary>
internal sealed record ChartBridgeDrawingState(
    [property: JsonPropertyName("trendlines")] IReadOnlyList<ChartBridgeIndexRange> Trendlines,
    [property: JsonPropertyName("fib")] ChartBridgeIndexRange Fib,
    [property: JsonPropertyName("levels")] IReadOnlyList<decimal> Levels);

/// <summary>
/// Pair of bar indices used by trendline/fib primitives.
/// </summary>
internal sealed record ChartBridgeIndexRange(
    [property: JsonPropertyName("fromIndex")] int FromIndex,
    [property: JsonPropertyName("toIndex")] int ToIndex);

/// <summary>
/// HTML document plus the WebView base URI.
/// </summary>
internal readonly record struct ChartEngineDocument(string Html, Uri BaseUri);
