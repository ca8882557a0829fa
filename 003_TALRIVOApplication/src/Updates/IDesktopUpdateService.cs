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

/// <summary>
/// Candidate is set only once a signed release has been checked; ProgressPercent runs from 0 to
/// 100 while downloading.
/// </summary>
public sealed record DesktopUpdateSnapshot
{
    public required DesktopUpdateStatus Status { get; init; }
    public string? CurrentVersion { get; init; }
    public DesktopUpdateCandidate? Candidate { get; init; }
    public int ProgressPercent { get; init; }
    public string UserMessage { get; init; } = string.Empty;
}

/// <summary>
/// The release a verified manifest announced, with the package it pins.
/// </summary>
public sealed record DesktopUpdateCandidate
{
    public required string Version { get; init; }
    public required string RuntimeIdentifier { get; init; }
    public required DesktopUpdateChannel Channel { get; init; }
    public required Uri FeedBaseUri { get; init; }
    public required string UpdateChannel { get; init; }
    public required string PackageFileName { get; init; }
    public required string PackageSha256 { get; init; }
    public required long PackageSize { get; init; }
    public string? ReleaseNotesMarkdown { get; init; }
}

/// <summary>
/// Both confirmations must be true before an update is applied.
/// </summary>
public sealed record DesktopUpdateApplyRequest
{
    public bool UserConfirmedRestart { get; init; }
    public bool IsBrokerSafeToRestart { get; init; }
    public IReadOnlyList<string> RestartArguments { get; init; } = [];
}
