using Xunit;
using TALRIVO.Domain;

namespace TALRIVO.Tests.Domain;

public sealed class SessionSchedulingTests
{
    /// <summary>
    /// A fixed planned time keeps the backup folder names predictable.
    /// </summary>
    private static readonly DateTimeOffset Planned = new(2025, 3, 4, 18, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Both slash styles, UNC shares and rooted drive paths count as absolute. A bare drive, a
    /// relative name, an embedded control character or an empty path do not.
    /// </summary>
    [Theory]
    [InlineData("/srv/backups", true)]
    [InlineData(@"\\server\share", true)]
    [InlineData(@"C:\Backups", true)]
    [InlineData("C:/Backups", true)]
    [InlineData("backups", false)]
    [InlineData("C:", false)]
    [InlineData("/srv/\tbackups", false)]
    [InlineData("", false)]
    public void BackupTargetsMustBeAbsolute(string path, bool accepted) =>
        Assert.Equal(accepted, ScheduledWorkstationBackup.PortableAbsolute(path));

    [Fact]
    public void ABackupDestinationAppliesOnlyToBackupTasks()
    {
        var target = new WorkstationBackupTarget("/srv/backups");
        Assert.Throws<ArgumentException>(() => ScheduledWorkstationBackup.ValidateTask(
            new SessionTaskDefinition { Action = SessionTaskAction.Notification, BackupTarget = target }));
        Assert.Throws<ArgumentException>(() => ScheduledWorkstationBackup.ValidateTask(
            new SessionTaskDefinition { Action = SessionTaskAction.BackupWorkstation, BackupTarget = new("relative") }));
        // A backup awaiting review may still lack its destination.
        ScheduledWorkstationBackup.ValidateTask(new SessionTaskDefinition { Action = SessionTaskAction.BackupWorkstation, RequiresReview = true });
    }

    [Fact]
    public void ACompletedBackupNeedsAReceiptForItsOwnFolder()
    {
        var task = new SessionTaskDefinition
        {
            Id = "backup", Name = "Nightly backup", Action = SessionTaskAction.BackupWorkstation,
            BackupTarget = new WorkstationBackupTarget("/srv/backups")
        };
        var occurrence = new SessionOccurrence("backup:2025-03-04", task.Id, task.Name, new DateOnly(2025, 3, 4),
            Planned, SessionRunState.Completed, "", Planned.AddMinutes(5)) { BackupTask = task };
        var folder = ScheduledWorkstationBackup.Destination(occurrence);
        Assert.StartsWith("/srv/backups", folder);
        Assert.Contains(ScheduledWorkstationBackup.FolderName(occurrence), folder);

        // The trailing slash still matches the folder; completion at two minutes lies after the
        // planned time.
        var receipt = new WorkstationBackupReceipt(folder + "/", new string('a', 64), Planned.AddMinutes(2), 3, 10, 0, 0, 0);
        ScheduledWorkstationBackup.ValidateOccurrence(occurrence with { BackupResult = receipt });

        // A receipt for any folder other than the occurrence's own is refused.
        Assert.Throws<InvalidDataException>(() => ScheduledWorkstationBackup.ValidateOccurrence(
            occurrence with { BackupResult = receipt with { Directory = "/srv/backups/other" } }));
        // A receipt dated before the planned time is refused.
        Assert.Throws<InvalidDataException>(() => ScheduledWorkstationBackup.ValidateOccurrence(
            occurrence with { BackupResult = receipt with { CompletedUtc = Planned.AddMinutes(-1) } }));
        // A receipt is accepted only on a completed occurrence.
        Assert.Throws<InvalidDataException>(() => ScheduledWorkstationBackup.ValidateOccurrence(
            occurrence with { State = SessionRunState.Running, BackupResult = receipt }));
        // A completed backup without a receipt is refused.
        Assert.Throws<InvalidDataException>(() => ScheduledWorkstationBackup.ValidateOccurrence(occurrence));
    }

    [Fact]
    public void BackupFoldersOfOccurrencesPlannedInTheSameSecondDiffer()
    {
        var first = new SessionOccurrence("backup:2025-03-04", "backup", "Nightly", new DateOnly(2025, 3, 4),
            Planned, SessionRunState.Running, "", Planned);
        var second = first with { Id = "manual:" + Guid.NewGuid().ToString("N") };
        // The name carries the planned time to the second, 18:00:00 on 2025-03-04, followed by a
        // part taken from the occurrence.
        Assert.StartsWith("DorneRa-scheduled-20250304-180000-", ScheduledWorkstationBackup.FolderName(first));
        // Only the Id differs, and that alone keeps the two folders apart.
        Assert.NotEqual(ScheduledWorkstationBackup.FolderName(first), ScheduledWorkstationBackup.FolderName(second));
    }
}
