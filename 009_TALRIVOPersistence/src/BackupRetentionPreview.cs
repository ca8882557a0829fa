/*
 * Data shapes for a backup-retention pass: a policy, a preview that lists each backup with whether
 * it may be deleted and why, the outcome of a deletion run, and progress counts. Only this
 * assembly can build a preview.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace TALRIVO.Persistence;

public sealed record BackupRetentionPolicy(int KeepNewest = 3, int MinimumAgeDays = 30);

public sealed record BackupRetentionEntry(
    string Name,
    string? ManifestSha256,
    DateTimeOffset? CompletedUtc,
    long Bytes,
    long ReplayEvents,
    bool CanDelete,
    string Reason);

public sealed class BackupRetentionPreview
{
    internal BackupRetentionPreview(
        string parent,
        BackupRetentionPolicy policy,
        DateTimeOffset createdUtc,
        IEnumerable<BackupRetentionEntry> entries)
    {
        Parent = parent;
        Policy = policy;
        CreatedUtc = createdUtc;
        // Copies the sequence once, so a lazy query isn't re-run and later changes to the caller's
        // collection don't reach Entries.
        Entries = Array.AsReadOnly(entries.ToArray());
    }

    public string Parent { get; }
    public BackupRetentionPolicy Policy { get; }
    public DateTimeOffset CreatedUtc { get; }
    public IReadOnlyList<BackupRetentionEntry> Entries { get; }
}

public sealed record BackupRetentionResult(
    IReadOnlyList<string> Deleted,
    long BytesDeleted,
    string? Interrupted,
    string? PendingDirectory);

public sealed record BackupRetentionProgress(
    string Activity,
    string? Directory,
    int CompletedCopies,
    int SelectedCopies);
