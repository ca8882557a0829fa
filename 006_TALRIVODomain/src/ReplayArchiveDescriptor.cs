/*
 * Describes one replay archive as an immutable record. The positional values give its path, time
 * span, event count and last sequence, and init-only properties add optional metadata that the
 * JSON writer leaves out when null.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record ReplayArchiveDescriptor(
    string Path,
    DateTimeOffset StartUtc,
    DateTimeOffset EndUtc,
    long EventCount,
    long LastSequence,
    bool HasReceptionOrder,
    string QualityMessage)
{
    public IReadOnlyList<DateOnly> MarketDates { get; init; } = [];
    public string? SourceFingerprint { get; init; }
    public string? SourceRecordingId { get; init; }
    public ReplayRecordingKind Kind { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? MergeIdentity { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? MergeOrderPolicy { get; init; }

    /// <summary>
    /// Holds nested descriptors of the same type, so one descriptor can carry a tree of others;
    /// defaults to an empty list rather than null.
    /// </summary>
    public IReadOnlyList<ReplayArchiveDescriptor> Parts { get; init; } = [];

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RecordingCaptureSummary? CaptureSummary { get; init; }

    /// <summary>Set from a verification: the highest instrument revision seen and whether it found gaps.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public long? LargestRevision { get; init; }

    /// <summary>
    /// Left out of the JSON when false, so a missing value reads back as false.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool HasGaps { get; init; }
}
