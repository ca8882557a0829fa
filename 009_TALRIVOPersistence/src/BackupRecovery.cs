namespace TALRIVO.Persistence;

/// <summary>One file listed in a recoverable-deletion receipt: its name, size, SHA-256 and whether it is present.</summary>
public sealed record BackupRecoveryFile(string Name, long Bytes, string Sha256, bool Present);

/// <summary>
/// Steps a backup recovery may take for a staged copy.
/// </summary>
public enum BackupRecoveryAction
{
    RestoreCopy, FinishDeletion, FinalizeReceipt
}

/// <summary>
/// Outcome states a backup recovery may report.
/// </summary>
public enum BackupRecoveryState
{
    Intact, Partial, NoStagedFiles, RestoredCopyVerified
}

/// <summary>Read-only view of an interrupted recoverable-deletion receipt, its proof files and
/// the actions that may be performed on it.</summary>
public sealed class BackupRecoveryPreview
{
    /// <summary>
    /// Internal, so only this assembly builds previews; the permission flags are passed in rather
    /// than derived from State, and the constructor does not check them against it.
    /// </summary>
    internal BackupRecoveryPreview(string directory, DateTimeOffset createdUtc, string fingerprint,
        string originalName, string manifestSha256, string restoreDirectory, BackupRecoveryState state,
        IEnumerable<BackupRecoveryFile> files, bool canRestore, bool canFinishDeletion, bool canFinalize,
        string explanation)
    {
        Directory = directory; CreatedUtc = createdUtc; Fingerprint = fingerprint;
        OriginalName = originalName; ManifestSha256 = manifestSha256; RestoreDirectory = restoreDirectory;
        // The file sequence is copied into an array before wrapping, so later changes to the
        // caller's collection never show through the preview, and a lazy sequence is enumerated
        // once, here.
        State = state; Files = Array.AsReadOnly(files.ToArray()); CanRestore = canRestore;
        CanFinishDeletion = canFinishDeletion; CanFinalize = canFinalize; Explanation = explanation;
    }

    public string Directory { get; }
    public DateTimeOffset CreatedUtc { get; }
    public string Fingerprint { get; }
    public string OriginalName { get; }
    public string ManifestSha256 { get; }
    public string RestoreDirectory { get; }
    public BackupRecoveryState State { get; }
    /// <summary>
    /// Read-only wrapper over a private array; callers cannot add, remove or replace entries.
    /// </summary>
    public IReadOnlyList<BackupRecoveryFile> Files { get; }
    public bool CanRestore { get; }
    public bool CanFinishDeletion { get; }
    public bool CanFinalize { get; }
    public string Explanation { get; }
}

/// <summary>Outcome of one recovery action. <c>Action</c> reports what was done;
/// <c>BytesRemovedThisAttempt</c> counts the bytes removed by this attempt.</summary>
public sealed record BackupRecoveryResult(BackupRecoveryAction Action, string ReceiptDirectory,
    string? RestoredDirectory, long BytesRemovedThisAttempt, string? Interrupted);
