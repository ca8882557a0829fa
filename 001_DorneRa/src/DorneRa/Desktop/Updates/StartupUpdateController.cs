using TALRIVO.Application.Updates;

namespace DorneRa.Desktop.Updates;

/// <summary>
/// The update run before access. It ends NotInstalled when startup should go on, Applying when
/// the process must exit for the staged update, and Failed when the user must retry or quit.
/// </summary>
internal sealed class StartupUpdateController(
    IDesktopUpdateService service,
    FileStartupUpdateAttemptStore attempts,
    string installedVersion,
    Func<bool> mayApply)
{
    public async Task<DesktopUpdateSnapshot> RunAsync(
        IProgress<DesktopUpdateSnapshot> progress,
        bool explicitRetry,
        CancellationToken cancellationToken)
    {
        // An attempt whose version is now installed took. One that did not is not repeated at
        // every start: only the Retry button tries it again.
        if (attempts.Load() is { } attempted)
        {
            if (attempted == installedVersion)
                attempts.Clear();
            else if (!explicitRetry)
                return service.Snapshot with
                {
                    Status = DesktopUpdateStatus.Failed,
                    UserMessage = $"The update to {attempted} did not complete. Your installed version was left unchanged."
                };
        }

        var snapshot = await service.CheckAsync(cancellationToken);
        progress.Report(snapshot);
        if (snapshot.Status == DesktopUpdateStatus.Available)
        {
            snapshot = await service.DownloadAsync(
                new Progress<int>(_ => progress.Report(service.Snapshot)),
                cancellationToken);
            progress.Report(snapshot);
        }

        if (snapshot.Status == DesktopUpdateStatus.ReadyToApply && snapshot.Candidate is { } candidate)
        {
            // Once access has begun, the startup run no longer restarts the program.
            if (!mayApply())
                return snapshot with { Status = DesktopUpdateStatus.NotInstalled };
            attempts.Save(candidate.Version);
            // Nothing runs yet at startup, so no broker session stands in the way, and starting
            // the program is the user's go-ahead for the update it was started into.
            try
            {
                return service.ApplyAndRestart(new DesktopUpdateApplyRequest
                {
                    UserConfirmedRestart = true,
                    IsBrokerSafeToRestart = true
                });
            }
            catch (InvalidOperationException error)
            {
                attempts.Clear();
                return snapshot with { Status = DesktopUpdateStatus.Failed, UserMessage = error.Message };
            }
        }

        return snapshot.Status == DesktopUpdateStatus.Failed
            ? snapshot
            : snapshot with { Status = DesktopUpdateStatus.NotInstalled };
    }
}
