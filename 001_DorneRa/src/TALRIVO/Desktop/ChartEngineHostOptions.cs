/*
 * Immutable chart host settings: engine, title, instrument, price precision, starting bars and a
 * debug switch.
 */
using System.Collections.Generic;

namespace TALRIVO.Desktop;

internal sealed record ChartEngineHostOptions(
    string Engine,
    string Title,
    string? Symbol,
    string? Exchange,
    string Currency,
    decimal TickSize,
    int PriceDigits,
    IReadOnlyList<ChartBridgeBar> InitialBars,
    bool Debug);
