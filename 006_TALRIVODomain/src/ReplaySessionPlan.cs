using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>
/// Versioned control artifact that describes which recordings may feed one replay session.
/// Control metadata is deterministic replay input; the source recordings remain the broker-derived facts.
/// </summary>
public sealed record ReplaySessionPlan
{
    /// <summary>
    /// Plans read with a different SchemaVersion can be told apart from ones written against this
    /// shape.
    /// </summary>
    public const int CurrentSchemaVersion = 1;

    public int SchemaVersion { get; init; } = CurrentSchemaVersion;

    public string PlanId { get; init; } = string.Empty;

    public DateOnly AnchorDate { get; init; }

    public string Description { get; init; } = string.Empty;

    public IReadOnlyList<ReplaySessionPlanEntry> Instruments { get; init; } =
        Array.Empty<ReplaySessionPlanEntry>();

    /// <summary>
    /// Returns the first entry whose key matches ignoring case, or null when none match or
    /// Instruments is null; later duplicates under the same key are never returned.
    /// </summary>
    public ReplaySessionPlanEntry? Find(string instrumentKey)
    {
        return Instruments?.FirstOrDefault(item =>
            item.InstrumentKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase));
    }
}

/// <summary>
/// One allowed recording identity.
/// </summary>
public sealed record ReplaySessionPlanEntry
{
    public string InstrumentKey { get; init; } = string.Empty;

    public string DisplaySymbol { get; init; } = string.Empty;

    public int ConId { get; init; }

    public string LocalSymbol { get; init; } = string.Empty;

    public string TradingClass { get; init; } = string.Empty;

    public string Exchange { get; init; } = string.Empty;

    public string TimeZoneId { get; init; } = string.Empty;

    public DateOnly SessionDate { get; init; }

    /// <summary>
    /// Empty means no override is supplied for this entry.
    /// </summary>
    public string TradingHoursOverride { get; init; } = string.Empty;

    public string LiquidHoursOverride { get; init; } = string.Empty;

    /// <summary>
    /// Names where the schedule came from when not set explicitly.
    /// </summary>
    public string ScheduleSource { get; init; } = "broker-contract-details";

    public string ScheduleEvidence { get; init; } = string.Empty;
}
