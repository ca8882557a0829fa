/*
 * Holds the stored summary of one backtest run and one entry in a list of parameter differences,
 * as records whose values are fixed once created. Nullable members marked with JsonIgnore
 * WhenWritingNull are left out of the JSON when they are null. Configuration and Study are
 * required, so every object initializer must set them.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record BacktestRunSummary
{
    /// <summary>
    /// Defaults to 1 when an initializer does not set it.
    /// </summary>
    public int SchemaVersion { get; init; } = 1;
    public Guid RunId { get; init; }
    public string Label { get; init; } = "";
    public DateTimeOffset CreatedAtUtc { get; init; }
    public string ProductVersion { get; init; } = "";
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RecordingCaptureSummary? CaptureSummary { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SessionPlanId { get; init; }
    public string ResultSha256 { get; init; } = "";
    /// <summary>Comparison-only fingerprint of the validated inputs.</summary>
    public string InputIdentity { get; init; } = "";
    public bool HasVerifiedInputIdentity { get; init; }

    /// <summary>
    /// Because this is required, creating the record without setting Configuration is a compile
    /// error.
    /// </summary>
    public required BacktestConfiguration Configuration { get; init; }
    public DateTimeOffset StudyStartUtc { get; init; }
    public DateTimeOffset StudyEndUtc { get; init; }
    public required BacktestStudyProgress Study { get; init; }
    public string SignalRuleVersion { get; init; } = "";
    public string ExecutionModelVersion { get; init; } = "";

    /// <summary>
    /// These nullable metrics have no JsonIgnore attribute, so a null value is written as null
    /// rather than left out.
    /// </summary>
    public decimal? Equity { get; init; }
    public decimal? RealizedNet { get; init; }
    public decimal? Unrealized { get; init; }
    public decimal? MaximumDrawdown { get; init; }
    public decimal? ReturnPercent { get; init; }
    public int Fills { get; init; }
    public int ClosedTrades { get; init; }
    public int OpenPositions { get; init; }
    public int WorkingOrders { get; init; }
    /// <summary>
    /// These optional counts are dropped from the JSON when null, unlike Fills through
    /// WorkingOrders, which default to 0.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? FutureTrendDecisions { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? AutoTradeDecisions { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Brackets { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? OrderEvents { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, decimal>? FeesByCurrency { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SignalEvidenceSha256 { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ExecutionEvidenceSha256 { get; init; }
    /// <summary>
    /// Defaults to an empty list, so readers see an empty list rather than null unless an
    /// initializer sets it to null.
    /// </summary>
    public IReadOnlyList<string> Warnings { get; init; } = [];
}

/// <summary>
/// Category is "Configuration" unless a caller overrides it through an initializer or a with
/// expression.
/// </summary>
public sealed record BacktestParameterDifference(string Parameter, string Left, string Right)
{
    public string Category { get; init; } = "Configuration";
}
