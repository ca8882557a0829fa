using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>
/// Versioned plan of session tasks; Version defaults to 1 when a stored document omits it.
/// </summary>
public sealed record SessionPlanDocument
{
    public int Version { get; init; } = 1;
    public long Revision { get; init; }
    public List<SessionTaskDefinition> Tasks { get; init; } = [];
}

/// <summary>
/// One planned run of a task on a session date, with its state and last message.
/// </summary>
public sealed record SessionOccurrence(
    string Id,
    string TaskId,
    string Name,
    DateOnly SessionDate,
    DateTimeOffset PlannedUtc,
    SessionRunState State,
    string Message,
    DateTimeOffset UpdatedUtc)
{
    /// <summary>
    /// Captures the exact task that produced this occurrence.
    /// Existing occurrence logs may omit it; UI and executor fall back to the task id.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SessionTaskDefinition? BackupTask { get; init; }

    /// <summary>
    /// Omitted from JSON while null, so occurrences without a backup run serialize without this
    /// field.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public WorkstationBackupReceipt? BackupResult { get; init; }

    /// <summary>
    /// Points occurrence result cards at the retained immutable Window Positions
    /// snapshot they used. Older logs may omit this value and fall back to profile folder checks.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SessionTaskDefinition? WindowPositionsTask { get; init; }
}
