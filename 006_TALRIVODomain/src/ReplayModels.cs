/*
 * Defines immutable records for a simulated portfolio's risk snapshot and for a stored backtest
 * run, which bundles the recording descriptor, initial instrument definitions, assumptions,
 * warnings and result for JSON serialization.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record SimulatedPortfolioRisk(
    int UsedSlots,
    int MaximumSlots,
    decimal? ReservedStopRisk,
    decimal? GrossExposure,
    decimal? Equity,
    IReadOnlyList<string> Issues);

public sealed record BacktestRunDocument
{
    /// <summary>
    /// Defaults to the current schema version, so a new document, or JSON that lacks this property,
    /// gets that value.
    /// </summary>
    public int SchemaVersion { get; init; } = ReplayArchiveFormat.BacktestSchemaVersion;
    public Guid RunId { get; init; }
    public string Label { get; init; } = "";
    public DateTimeOffset CreatedAtUtc { get; init; }
    public string ProductVersion { get; init; } = "";

    /// <summary>
    /// Left out of the JSON when null, as is SessionPlan.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RecordingCaptureSummary? CaptureSummary { get; init; }

    public required ReplayArchiveDescriptor Recording { get; init; }
    public IReadOnlyList<ReplayInstrument> InitialDefinitions { get; init; } = [];

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ReplaySessionPlan? SessionPlan { get; init; }

    public string Assumptions { get; init; } = "";
    public IReadOnlyList<string> StudyCoverageWarnings { get; init; } = [];
    public required BacktestResult Result { get; init; }
}
