/*
 * Holds the records for a workstation backup receipt, a session action result and a scheduled
 * session task, plus a static validator for scheduled backups. ValidateTask checks where a task's
 * backup goes. ValidateOccurrence first reuses ValidateTask, then checks the claimed run's
 * identity and times. For a completed run, it also checks the receipt against the folder that
 * Destination derives from the planned time and the occurrence id. PortableAbsolute is the shared
 * path test for both the task's parent directory and the receipt directory.
 */
namespace TALRIVO.Domain;

public sealed record WorkstationBackupReceipt(
    string Directory,
    string ManifestSha256,
    DateTimeOffset CompletedUtc,
    int Files,
    long RecordingEvents,
    long ObservationEvents,
    long BacktestRuns,
    int MissingAudio);

/// <summary>
/// Backup defaults to null, so a result can carry a message alone.
/// </summary>
public sealed record SessionActionResult(
    string Message,
    WorkstationBackupReceipt? Backup = null);

/// <summary>Validation for scheduled workstation backup tasks and their
/// receipts.  It accepts only an absolute POSIX or Windows path.
/// </summary>
public static class ScheduledWorkstationBackup
{
    /// <summary>
    /// Accepts a leading '/', a leading "\\", or a drive letter, a colon and a separator: "C:\data"
    /// passes, but "C:data" fails because the third character is not a separator. Blank paths,
    /// paths longer than 4096 characters and paths with any control character fail.
    /// </summary>
    public static bool PortableAbsolute(string? path) =>
        !string.IsNullOrWhiteSpace(path)
        && path.Length <= 4096
        && !path.Any(char.IsControl)
        && (path.StartsWith('/') || path.StartsWith(@"\\")
            || (path.Length >= 3 && char.IsAsciiLetter(path[0])
                && path[1] == ':' && path[2] is '/' or '\\'));

    public static void ValidateTask(SessionTaskDefinition task)
    {
        if (task.Action != SessionTaskAction.BackupWorkstation)
        {
            if (task.BackupTarget is not null)
                throw new ArgumentException("A backup destination applies only to a workstation backup task.");
            return;
        }
        // A backup task awaiting review may still lack a destination; every other backup task
        // needs one with an absolute parent directory.
        if (task.RequiresReview && task.BackupTarget is null)
            return;
        if (task.BackupTarget is null || !PortableAbsolute(task.BackupTarget.ParentDirectory))
            throw new ArgumentException("Choose an absolute parent directory for the workstation backups.");
    }

    /// <summary>
    /// For example, a planned time of 09:00 UTC yields "20240102-090000". The 64 lowercase hex
    /// digits of the id's SHA-256 follow it. The same occurrence always maps to the same folder,
    /// and occurrences planned for the same second still get different ones.
    /// </summary>
    public static string FolderName(SessionOccurrence occurrence) =>
        "DorneRa-scheduled-"
        + occurrence.PlannedUtc.ToUniversalTime().ToString("yyyyMMdd-HHmmss",
            System.Globalization.CultureInfo.InvariantCulture)
        + "-" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
            System.Text.Encoding.UTF8.GetBytes(occurrence.Id))).ToLowerInvariant();

    /// <summary>
    /// Throws InvalidDataException when the occurrence has no backup task or the task has no
    /// target.
    /// </summary>
    public static string Destination(SessionOccurrence occurrence) =>
        Path.Combine((occurrence.BackupTask?.BackupTarget
            ?? throw new InvalidDataException("Missing scheduled backup destination.")).ParentDirectory, FolderName(occurrence));

    public static void ValidateOccurrence(SessionOccurrence occurrence)
    {
        var task = occurrence.BackupTask;
        if (task is null)
        {
            if (occurrence.BackupResult is not null)
                throw new InvalidDataException("A backup receipt requires its claimed task.");
            return;
        }
        // Rethrown so that callers of this method only have to handle InvalidDataException.
        try { ValidateTask(task); }
        catch (ArgumentException error) { throw new InvalidDataException(error.Message, error); }
        // Unlike ValidateTask, this rejects a task that still requires review or has no target.
        // The claim must also match the task's Id and Name and have a set planned time, an update
        // no earlier than that, and a defined state.
        if (task.Action != SessionTaskAction.BackupWorkstation || task.RequiresReview
            || task.BackupTarget is null || task.Id != occurrence.TaskId
            || task.Name != occurrence.Name || string.IsNullOrWhiteSpace(occurrence.Id)
            || occurrence.PlannedUtc == default || occurrence.UpdatedUtc < occurrence.PlannedUtc
            || !Enum.IsDefined(occurrence.State))
            throw new InvalidDataException("Invalid scheduled backup claim identity or time.");
        if (occurrence.State != SessionRunState.Completed)
        {
            if (occurrence.BackupResult is not null)
                throw new InvalidDataException("An unfinished backup cannot carry a completed receipt.");
            return;
        }
        // Both directories become forward-slashed with trailing slashes trimmed, so "D:\b\x\"
        // equals "D:/b/x". The manifest hash must be exactly 64 hex digits. CompletedUtc must fall
        // between PlannedUtc and UpdatedUtc inclusive. Files must be at least 1, and the counts
        // must not be negative.
        if (occurrence.BackupResult is not { } receipt || !PortableAbsolute(receipt.Directory)
            || receipt.Directory.Replace('\\', '/').TrimEnd('/')
                != Destination(occurrence).Replace('\\', '/').TrimEnd('/')
            || receipt.ManifestSha256 is not { Length: 64 } || !receipt.ManifestSha256.All(Uri.IsHexDigit)
            || receipt.CompletedUtc < occurrence.PlannedUtc
            || receipt.CompletedUtc > occurrence.UpdatedUtc
            || receipt.Files <= 0 || receipt.RecordingEvents < 0
            || receipt.ObservationEvents < 0 || receipt.BacktestRuns < 0
            || receipt.MissingAudio < 0)
            throw new InvalidDataException("The scheduled backup needs a complete, matching manifest receipt.");
    }
}

/// <summary>Scheduled session task, run at a local time on selected
/// weekdays.</summary>
public sealed record SessionTaskDefinition
{
    /// <summary>
    /// Defaults to a new GUID as 32 hex digits without hyphens.
    /// </summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
    public string Name { get; init; } = "Session task";
    public bool Enabled { get; init; }
    /// <summary>
    /// Left out of JSON while false.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore(
        Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault)]
    public bool RequiresReview { get; init; }
    public SessionTaskAction Action { get; init; }
    public SessionTaskTrigger Trigger { get; init; }
    public string LocalTime { get; init; } = "09:00";
    public string TimeZoneId { get; init; } = "Europe/Paris";
    /// <summary>
    /// The default mask sets bits 1 through 5.
    /// </summary>
    public int Weekdays { get; init; } = 0b0111110;
    public string InstrumentKey { get; init; } = string.Empty;
    public string PresetId { get; init; } = string.Empty;
    [System.Text.Json.Serialization.JsonIgnore(
        Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? WindowPositionsFingerprint { get; init; }
    public string Message { get; init; } = string.Empty;
    public bool RequireTradingDay { get; init; } = true;
    public int OffsetMinutes { get; init; }
    public int MaximumLatenessMinutes { get; init; } = 5;
    public DateTimeOffset CreatedAtUtc { get; init; } = DateTimeOffset.UtcNow;
    public ScheduledCloseTarget? CloseTarget { get; init; }
    /// <summary>
    /// Left out of JSON while null; ValidateTask rejects it on any action other than
    /// BackupWorkstation.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore(
        Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public WorkstationBackupTarget? BackupTarget { get; init; }
}
