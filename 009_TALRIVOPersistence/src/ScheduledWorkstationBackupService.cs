/*
 * Runs a scheduled workstation backup for one claimed session occurrence and returns a receipt
 * plus a readable summary. The steps run in a fixed order: validate the task and occurrence,
 * confirm the claim in the SQLite plan store, create the bundle, then build the receipt. Because
 * of this order, no archive is read until the claim has been checked.
 */
using System.IO;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// Writes verified local bundles for explicitly scheduled session tasks.
/// </summary>
public sealed class ScheduledWorkstationBackupService
{
    /// <summary>
    /// root locates session-desk.sqlite and is also passed as the first argument to the bundle
    /// store.
    /// </summary>
    private readonly string root, productVersion, audioBase;
    public ScheduledWorkstationBackupService(string root, string productVersion, string audioBaseDirectory)
    {
        this.root = root;
        this.productVersion = productVersion;
        audioBase = audioBaseDirectory;
    }

    public async Task<SessionActionResult> ExecuteAsync(
        SessionTaskDefinition task,
        SessionOccurrence occurrence,
        WorkspacePreset currentWorkspace,
        CancellationToken token = default,
        IProgress<WorkstationBundleProgress>? progress = null)
    {
        SessionTaskScheduler.ValidateTask(task);
        ScheduledWorkstationBackup.ValidateOccurrence(occurrence);
        // The task must equal the occurrence's BackupTask, the occurrence must be Running, and a
        // backup target must exist; otherwise an InvalidOperationException is thrown.
        if (task != occurrence.BackupTask || occurrence.State != SessionRunState.Running || task.BackupTarget is null)
            throw new InvalidOperationException("The backup needs its matching, running session claim.");
        // IsPathFullyQualified rejects relative paths, and on Windows it also rejects
        // drive-relative forms such as "C:dir" or "\dir".
        if (!Path.IsPathFullyQualified(task.BackupTarget.ParentDirectory))
            throw new IOException("Choose an absolute backup directory on this operating system.");

        // A manual replay or another desk instance must lose this race before any archive is
        // inspected or copied.
        await SqliteSessionPlanStore.VerifyBackupClaimAsync(
            Path.Combine(root, "session-desk.sqlite"), occurrence, token);
        // The destination is derived only from the occurrence.
        var destination = ScheduledWorkstationBackup.Destination(occurrence);
        var inspection = await new WorkstationBundleStore().CreateAsync(
            root, destination, currentWorkspace, productVersion, audioBase, progress, token, occurrence);

        // RecordingEvents sums EventCount over all recordings, so recordings with 10 and 5 events
        // give 15; when Recordings is null the count is 0.
        var backup = new WorkstationBackupReceipt(
            destination,
            inspection.ManifestSha256,
            DateTimeOffset.UtcNow,
            inspection.Manifest.Files.Count,
            inspection.Recordings?.Recordings.Sum(r => r.EventCount) ?? 0,
            inspection.ObservationEvents,
            inspection.BacktestRuns,
            inspection.Manifest.MissingAudio.Count);
        // "N0" adds group separators for the current culture, for example 12345 becomes "12,345".
        return new SessionActionResult(
            $"Verified workstation backup: {destination}\n" +
            $"{backup.Files:N0} files · {backup.RecordingEvents:N0} replay events · " +
            $"{backup.ObservationEvents:N0} observation frames · " +
            $"{backup.BacktestRuns:N0} saved backtests · " +
            $"{backup.MissingAudio:N0} unavailable audio references. " +
            $"Manifest SHA-256: {backup.ManifestSha256}",
            backup);
    }
}
