/*
 * Immutable records describe an analysis window with its declared external flows, and a report
 * that carries that declaration, its equity input, the pairing of each flow with a weight, and the
 * resulting estimate. The records only hold data and compute nothing. The report defaults its
 * schema version, method label and assumptions text, so a report built with only the numeric
 * fields still carries them.
 */
namespace TALRIVO.Domain;

/// <summary>A declared analysis window. Supports an estimated return only; not trading evidence or performance claim.</summary>
public sealed record PortfolioFlowDeclaration
{
    public string Account { get; init; } = "";
    public string Connection { get; init; } = "";
    public string SourceRecordingId { get; init; } = "";
    public string Currency { get; init; } = "";
    public int Segment { get; init; }
    public DateTimeOffset StartUtc { get; init; }
    public DateTimeOffset EndUtc { get; init; }
    public string EvidenceReference { get; init; } = "";
    /// <summary>
    /// A caller-set flag; nothing in these records checks it against the contents of Flows.
    /// </summary>
    public bool CompleteExternalFlowsDeclared { get; init; }
    public IReadOnlyList<PortfolioExternalFlow> Flows { get; init; } = [];
}

/// <summary>
/// Pairs one declared flow with its weight and weighted amount, so the report can show each flow's
/// share of the weighted capital.
/// </summary>
public sealed record PortfolioWeightedFlow(PortfolioExternalFlow Flow, decimal Weight, decimal WeightedAmount);

public sealed record PortfolioPerformanceReport
{
    public int SchemaVersion { get; init; } = 1;
    public string Method { get; init; } = "declared-flows-modified-dietz-receipt-time-v1";
    public PortfolioEquityReport Equity { get; init; } = new();
    /// <summary>
    /// Defaults to an empty declaration, so Declaration is never null unless a caller sets it to
    /// null.
    /// </summary>
    public PortfolioFlowDeclaration Declaration { get; init; } = new();
    public string InputSha256 { get; init; } = "";
    public decimal BeginningValue { get; init; }
    public decimal EndingValue { get; init; }
    public decimal NetExternalFlows { get; init; }
    public decimal ChangeExcludingDeclaredFlows { get; init; }
    public decimal WeightedCapital { get; init; }
    /// <summary>
    /// Nullable, so a report can state its figures and Status without a return estimate.
    /// </summary>
    public decimal? EstimatedReturnPercent { get; init; }
    public IReadOnlyList<PortfolioWeightedFlow> WeightedFlows { get; init; } = [];
    public string Status { get; init; } = "";
    /// <summary>
    /// This default text goes with every report unless an initializer replaces it.
    /// </summary>
    public string Assumptions { get; init; } = "Retrospective account study using operator-declared external flows and recorded NetLiquidation. Completeness and broker reconciliation are not independently verified. Receipt times approximate valuation times. The opening value includes flows at the start; declared flows must be strictly after the start and at or before the end, and the closing value is assumed to include them. Weights use elapsed UTC ticks. One currency and one uninterrupted observation segment only; no inferred FX, interpolation, annualization or linked periods. Modified Dietz is an estimate, sensitive to large flows and volatile returns, not exact time-weighted performance. Remaining change includes all account effects, fees and income; it is not strategy profit. This report does not supply causal inputs to replay or restore trading authority.";
}
