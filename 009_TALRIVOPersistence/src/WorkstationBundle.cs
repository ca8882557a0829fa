using System.Text.Json.Serialization;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// Manifest written into a bundle; the optional scheduling members sit outside the positional
/// parameters so unscheduled manifests serialize without them.
/// </summary>
public sealed record WorkstationBundleManifest(
    int SchemaVersion,
    string ProductVersion,
    DateTimeOffset StartedUtc,
    DateTimeOffset CompletedUtc,
    IReadOnlyList<WorkstationBundleFile> Files,
    IReadOnlyList<string> MissingAudio,
    IReadOnlyList<string> Exclusions)
{
    /// <summary>The session schedule occurrence this bundle captures; null for an
    /// unscheduled bundle. Omitted from the serialized manifest when absent.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SessionOccurrence? ScheduledOccurrence { get; init; }

    /// <summary>True for an unattended scheduled capture. Omitted when absent.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? IsScheduledCapture { get; init; }
}

/// <summary>
/// Progress of building a bundle; Completed counts against Total within the current Activity.
/// </summary>
public sealed record WorkstationBundleProgress(string Activity, int Completed, int Total);

/// <summary>
/// Result of reading an existing bundle back; ManifestSha256 identifies the exact manifest bytes
/// inspected.
/// </summary>
public sealed record WorkstationBundleInspection(
    string Directory,
    string ManifestSha256,
    WorkstationBundleManifest Manifest,
    SessionDeskArchiveInspection Session,
    RecordingCopyInspection Recordings,
    long ObservationEvents,
    long BacktestRuns)
{
    /// <summary>Instrument audio the bundle references that its capture did not copy.</summary>
    public IReadOnlyList<string> UncoveredInstrumentAudio { get; init; } = [];

    /// <summary>Evaluation-studio content; zero when the bundle carries none.</summary>
    public int StrategyProfileCount { get; init; }
    /// <summary>
    /// Zero when the bundle carries no evaluation-studio content, like StrategyProfileCount.
    /// </summary>
    public int CampaignCount { get; init; }
    public int CampaignCaseCount { get; init; }

    /// <summary>Capture events across all campaign-copy recordings the bundle carries.</summary>
    public long CampaignRecordingEvents { get; init; }

    /// <summary>How many verified files the bundle holds of each kind.</summary>
    public IReadOnlyDictionary<WorkstationBundleFileKind, int> ComponentCounts =>
        Manifest.Files.GroupBy(file => file.Kind).ToDictionary(group => group.Key, group => group.Count());
}
