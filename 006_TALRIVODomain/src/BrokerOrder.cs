/*
 * Defines two immutable records: a full snapshot of a broker order and a progress report for one
 * order. BrokerOrder takes its identifiers, instrument, side and pricing as constructor
 * parameters. It adds init-only properties for OCA grouping, transmission flags and diagnostic
 * text. Members tagged ComparisonSemantics Ignore are marked for exclusion from order-parameter
 * comparison. BrokerOrderStatus repeats the order, client, permanent and parent ids.
 */
using System.Runtime.CompilerServices;

namespace TALRIVO.Domain;

/// <summary>
/// Nullable decimals keep an unset quantity or price distinct from zero.
/// </summary>
public sealed record BrokerOrder(
    [property: ComparisonSemantics(Comparison = NativeParameterComparison.Ignore, Reason = "Broker-assigned temporary id; durable identity is PermanentId.")]
    int OrderId,
    int ClientId,
    long PermanentId,
    int ParentId,
    string Account,
    ResolvedInstrument Instrument,
    string Side,
    string OrderType,
    string TimeInForce,
    decimal? Quantity,
    decimal? LimitPrice,
    decimal? StopPrice,
    decimal? TrailingAmount,
    string GoodTillDate,
    string OrderReference,
    string Status,
    bool Completed = false)
{
    /// <summary>
    /// The compiler-generated record equality still compares these tagged members, because the
    /// attribute does not change Equals.
    /// </summary>
    [property: ComparisonSemantics(Comparison = NativeParameterComparison.Ignore, Reason = "Derived diagnostic summary, not an independent order parameter.")]
    public string NativeParametersFingerprint { get; init; } = "";

    [property: ComparisonSemantics(Comparison = NativeParameterComparison.Ignore, Reason = "Derived diagnostic summary, not an independent order parameter.")]
    public string NativeQuantityIndependentFingerprint { get; init; } = "";

    [property: ComparisonSemantics(Comparison = NativeParameterComparison.Ignore, Reason = "Diagnostic parse detail; the typed source controls reconciliation equality.")]
    public string NativeParametersIssue { get; init; } = "";

    public decimal? TrailingPercent { get; init; }

    [property: ComparisonSemantics(Comparison = NativeParameterComparison.Ignore, Reason = "One-cancels-all group identifier is scoped and assigned by IBKR; reconciliation compares the OCA type semantics.")]
    public string OcaGroup { get; init; } = "";

    /// <summary>
    /// OcaType, Transmit and OutsideRegularHours default to 0 and false when no initializer sets
    /// them.
    /// </summary>
    public int OcaType { get; init; }

    public bool Transmit { get; init; }

    public bool OutsideRegularHours { get; init; }

    [property: ComparisonSemantics(Comparison = NativeParameterComparison.Ignore, Reason = "Broker WHAT-IF server time, not an independently configured identity or submission parameter.")]
    public string BrokerCompletedTime { get; init; } = "";
}

public sealed record BrokerOrderStatus(
    int OrderId,
    int ClientId,
    long PermanentId,
    int ParentId,
    string Status,
    decimal? Filled,
    decimal? Remaining,
    decimal? AverageFillPrice,
    decimal? LastFillPrice,
    string WhyHeld);
