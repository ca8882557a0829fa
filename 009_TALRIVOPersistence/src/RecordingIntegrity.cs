using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>The manifest of a recording copy. It is self-describing: it carries the instrument
/// definitions current when the copy was taken.</summary>
public sealed record RecordingCopyManifest(
    int SchemaVersion,
    string ProductVersion,
    DateTimeOffset CreatedUtc,
    IReadOnlyList<RecordingCopyFile> Files,
    IReadOnlyList<ReplayInstrument> InitialDefinitions);

/// <summary>
/// One entry per copied file, with the size and SHA-256 it must match.
/// </summary>
public sealed record RecordingCopyFile(
    string Name,
    string SourceName,
    long Bytes,
    string Sha256,
    DateTimeOffset CapturedUtc,
    ReplayRecordingKind Kind,
    long Events,
    long LastSequence,
    DateTimeOffset StartUtc,
    DateTimeOffset EndUtc,
    bool HasReceptionOrder,
    string SourceRecordingId);

/// <summary>The copy's directory, its validated manifest and the single recording model used by replay.</summary>
public sealed record RecordingCopyInspection(
    string Directory,
    RecordingCopyManifest Manifest,
    IReadOnlyList<ReplayArchiveDescriptor> Recordings)
{
    /// <summary>
    /// One recording is passed through unchanged. Several are merged into one span, from the
    /// earliest start to the latest end, with event counts summed: copies of 100 and 250 events
    /// give 350. Reception order holds only if every copy has it. An empty list throws, because Min
    /// has no element.
    /// </summary>
    public ReplayArchiveDescriptor Archive => ReplayArchiveOrdering.Prepare(Recordings.Count == 1
        ? Recordings[0]
        : new ReplayArchiveDescriptor(
            $"{Recordings.Count} verified copies",
            Recordings.Min(r => r.StartUtc),
            Recordings.Max(r => r.EndUtc),
            Recordings.Sum(r => r.EventCount), Recordings.Sum(r => r.EventCount),
            Recordings.All(r => r.HasReceptionOrder),
            string.Join(" ", Recordings.Select(r => r.QualityMessage).Distinct()))
        {
            // The merged descriptor keeps the individual copies as its parts.
            Parts = Recordings,
            Kind = ReplayRecordingKind.Combined
        });
}
