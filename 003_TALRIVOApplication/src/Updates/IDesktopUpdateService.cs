namespace TALRIVO.Application.Updates;

public enum DesktopUpdateChannel
{
    Stable,
    Beta,
}

public enum DesktopUpdateStatus
{
    Disabled,
    Idle,
    NotInstalled,
    Checking,
    UpToDate,
    Available,
    Downloading,
    ReadyToApply,
    Applying,
    Failed,
}

/// <summary>
/// Self-update service; Snapshot is the current state and ReadUpdatesAsync streams changes.
/// </summary>
public interface IDesktopUpdateService
{
    DesktopUpdateSnapshot Snapshot { get; }

    IAsyncEnumerable<DesktopUpdateSnapshot> ReadUpdatesAsync(CancellationToken cancellationToken = default);
    Task<DesktopUpdateSnapshot> CheckAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// progress reports download progress as an integer value.
    /// </summary>
    Task<DesktopUpdateSnapshot> DownloadAsync(IProgress<int>? progress = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Synchronous and takes no token, since the app is expected to restart once the update is
    /// applied.
    /// </summary>
    DesktopUpdateSnapshot ApplyAndRestart(DesktopUpdateApplyRequest request);
}
