using TALRIVO.Application.Updates;

namespace DorneRa.Desktop.Updates;

/// <summary>
/// The main window's hold on the updater: the update card reads Snapshot, downloads on request,
/// and applies a downloaded update only after the desk has shut down.
/// </summary>
public sealed class DesktopUpdateShellController(
    IDesktopUpdateService service,
    Func<bool> isBrokerSafeToRestart)
{
    public DesktopUpdateSnapshot Snapshot => service.Snapshot;

    public Task<DesktopUpdateSnapshot> CheckAsync(CancellationToken cancellationToken) =>
        service.CheckAsync(cancellationToken);

    public Task<DesktopUpdateSnapshot> DownloadAsync(IProgress<int> progress, CancellationToken cancellationToken) =>
        service.DownloadAsync(progress, cancellationToken);

    /// <summary>
    /// A shutdown that stops short returns the current snapshot, so the caller resumes the desk.
    /// The broker state is read after shutdown, when the session should have stopped.
    /// </summary>
    public async Task<DesktopUpdateSnapshot> ApplyAfterShutdownAsync(
        bool userConfirmedRestart,
        Func<Task<bool>> shutdownAsync)
    {
        if (!await shutdownAsync())
            return service.Snapshot;
        return service.ApplyAndRestart(new DesktopUpdateApplyRequest
        {
            UserConfirmedRestart = userConfirmedRestart,
            IsBrokerSafeToRestart = isBrokerSafeToRestart()
        });
    }
}
