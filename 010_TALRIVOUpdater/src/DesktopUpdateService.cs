/*
 * Runs desktop self-update as a sequence of states published through Snapshot. CheckAsync fetches
 * a signed release manifest and compares its version with the installed one. It then lets Velopack
 * pick a release, which must match the manifest's version, file name, SHA-256 and size.
 * DownloadAsync stages that package and hashes it again, and ApplyAndRestart hands it to Velopack.
 * The calls must run in that order, because each relies on _manager, _pendingUpdate and the
 * Snapshot left by the step before; failures other than cancellation come back as a Failed
 * snapshot rather than an exception.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using TALRIVO.Application.Updates;
using Velopack;
using Velopack.Locators;
using Velopack.Sources;

namespace TALRIVO.Updater;

/// <summary>
/// State lives in instance fields that each step overwrites, so callers read the current outcome
/// from Snapshot or the returned value after awaiting.
/// </summary>
public sealed class DesktopUpdateService : IDesktopUpdateService
{
    private readonly DesktopUpdateConfiguration _configuration;
    private readonly HttpClient _httpClient;
    private readonly IVelopackLocator _locator;
    /// <summary>
    /// Created by CheckAsync and reused by DownloadAsync and ApplyAndRestart; a later failed check
    /// can leave it set, which is why both of those methods also test Snapshot before using it.
    /// </summary>
    private UpdateManager? _manager;
    /// <summary>
    /// Release reported by the last check; its TargetFullRelease is the file that gets downloaded,
    /// hashed and applied.
    /// </summary>
    private UpdateInfo? _pendingUpdate;

    public DesktopUpdateService(
        DesktopUpdateConfiguration configuration,
        HttpClient httpClient,
        IVelopackLocator? locator = null)
    {
        _configuration = configuration;
        _httpClient = httpClient;
        // Without an injected locator the process-wide Velopack locator is used, so installed
        // version, channel and packages directory come from the running install.
        _locator = locator ?? VelopackLocator.Current;
        Snapshot = NewSnapshot(DesktopUpdateStatus.Idle, "Updates are ready to check.");
    }
    /// <summary>
    /// Replaced on each transition rather than edited in place, so a reader always gets one
    /// consistent status, candidate and progress value.
    /// </summary>
    public DesktopUpdateSnapshot Snapshot { get; private set; }

    /// <summary>
    /// Yields the current snapshot once and then ends; later transitions are not streamed.
    /// </summary>
    public async IAsyncEnumerable<DesktopUpdateSnapshot> ReadUpdatesAsync(
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        yield return Snapshot;
        await Task.CompletedTask;
    }

    public async Task<DesktopUpdateSnapshot> CheckAsync(
        CancellationToken cancellationToken = default)
    {
        // Set before any network call, so an observer reading Snapshot during the check sees
        // Checking.
        Snapshot = NewSnapshot(DesktopUpdateStatus.Checking, "Checking the signed release channel…");
        try
        {
            var client = new SignedReleaseManifestClient(_httpClient);
            // Fetched before the portable test, so a manifest failure yields Failed even where the
            // result would otherwise be NotInstalled.
            var verified = await client.GetVerifiedAsync(_configuration, cancellationToken);
            var currentVersion = _locator.CurrentlyInstalledVersion?.ToFullString();
            if (_locator.IsPortable || currentVersion is null)
            {
                return Snapshot = NewSnapshot(
                    DesktopUpdateStatus.NotInstalled,
                    "Automatic updates are available only for an installed DorneRa package.",
                    currentVersion);
            }
            // Example: manifest 1.2.0 against installed 1.3.0 gives a negative result and the
            // check is refused; equal versions report UpToDate; only a strictly newer manifest
            // version continues.
            var comparison = ReleaseVersion.Parse(verified.Version).CompareTo(
                ReleaseVersion.Parse(currentVersion));
            if (comparison < 0)
                throw new UpdateSecurityException(
                    "The signed release is older than the installed version; rollback was refused.");
            if (comparison == 0)
            {
                return Snapshot = NewSnapshot(
                    DesktopUpdateStatus.UpToDate,
                    $"DorneRa is up to date.",
                    currentVersion);
            }
            var source = new AuthenticatedUpdateSource(_httpClient, verified, cancellationToken);
            // Turning off downgrades and pinning the channel to the manifest's value keeps
            // Velopack from choosing an older release or another channel.
            _manager = new UpdateManager(source, new UpdateOptions
            {
                AllowVersionDowngrade = false,
                ExplicitChannel = verified.UpdateChannel,
                MaximumDeltasBeforeFallback = -1
            }, _locator);
            // Tested after building the manager because IsInstalled comes from it; the locator's
            // channel must equal the manifest's exactly.
            if (!_manager.IsInstalled || _locator.Channel != verified.UpdateChannel)
                throw new UpdateSecurityException(
                    "The installed update channel does not match the authenticated platform feed.");
            _pendingUpdate = await _manager.CheckForUpdatesAsync();
            // The version comparison already proved the manifest is newer than the install, so
            // finding no update here means the feed and the manifest disagree.
            if (_pendingUpdate is null)
                throw new UpdateSecurityException(
                    "The signed product manifest announces a release absent from its Velopack feed.");
            var target = _pendingUpdate.TargetFullRelease;
            // Velopack has now parsed the remote layout. Enforce equality with the artifact the
            // platform manifest announced; no field learned after metadata verification may
            // replace either of them.
            if (_pendingUpdate.IsDowngrade ||
                target.Version.ToFullString() != verified.Version ||
                !verified.Packages.TryGetValue(target.FileName, out var packageMetadata) ||
                !string.Equals(target.SHA256, packageMetadata.Sha256,
                    StringComparison.OrdinalIgnoreCase) ||
                target.Size != packageMetadata.Size)
                throw new UpdateSecurityException(
                    "Velopack selected a release that is not authorized by the signed manifest.");
            // Resolving "." against the feed URL drops its last path segment, so a URL ending in
            // /app/releases.json gives a base ending in /app/.
            var feedBase = new Uri(verified.Feed.Url, ".");
            // Digest and size are taken from the signed manifest entry, not from Velopack's parsed
            // release; only the file name and notes come from the target.
            var candidate = new DesktopUpdateCandidate
            {
                Version = verified.Version,
                RuntimeIdentifier = verified.RuntimeIdentifier,
                Channel = verified.Channel,
                FeedBaseUri = feedBase,
                UpdateChannel = verified.UpdateChannel,
                PackageFileName = target.FileName,
                PackageSha256 = packageMetadata.Sha256,
                PackageSize = packageMetadata.Size,
                ReleaseNotesMarkdown = target.NotesMarkdown
            };
            return Snapshot = NewSnapshot(DesktopUpdateStatus.Available,
                $"DorneRa {verified.Version} is ready to download.", currentVersion, candidate);
        }
        catch (OperationCanceledException)
        {
            // Records Failed but rethrows, so the caller still observes the cancellation;
            // CurrentVersion is not kept in this snapshot.
            Snapshot = NewSnapshot(DesktopUpdateStatus.Failed, "The update check was cancelled.");
            throw;
        }
        catch (Exception exception)
        {
            // NewSnapshot drops any earlier candidate, so DownloadAsync stays blocked until a
            // later check succeeds.
            return Snapshot = NewSnapshot(DesktopUpdateStatus.Failed, ToUserMessage(exception));
        }
    }
    public async Task<DesktopUpdateSnapshot> DownloadAsync(
        IProgress<int>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Download needs the manager, the pending update and the candidate from a successful
        // check. A Failed snapshot carries no candidate, so a failed check blocks downloading.
        if (_manager is null || _pendingUpdate is null || Snapshot.Candidate is null)
            throw new InvalidOperationException(
                "A verified update must be checked before it can be downloaded.");
        // Keeps the candidate and CurrentVersion from the Available snapshot while resetting
        // progress to zero.
        Snapshot = Snapshot with
        {
            Status = DesktopUpdateStatus.Downloading,
            ProgressPercent = 0,
            UserMessage = "Downloading the verified update…"
        };
        try
        {
            await _manager.DownloadUpdatesAsync(
                _pendingUpdate,
                value =>
                {
                    progress?.Report(value);
                    // Each progress value goes to the caller and is mirrored into Snapshot.
                    Snapshot = Snapshot with { ProgressPercent = value };
                },
                cancellationToken);
            var packagesDir = _locator.PackagesDir ??
                              throw new InvalidOperationException(
                                  "The installed update package directory is unavailable.");
            var packagePath = Path.Combine(packagesDir,
                _pendingUpdate.TargetFullRelease.FileName);
            // The hash covers the file Velopack staged, found by the target's file name in the
            // locator's packages directory.
            await using var stream = File.OpenRead(packagePath);
            // Produces lowercase hex, and the comparison below is ordinal, so a match needs the
            // candidate digest in lowercase.
            var actual = Convert.ToHexStringLower(await SHA256.HashDataAsync(stream, cancellationToken));
            // Re-check our signed artifact digest and size before accepting the staged package as ready.
            if (stream.Length != Snapshot.Candidate.PackageSize ||
                actual != Snapshot.Candidate.PackageSha256)
                throw new UpdateSecurityException(
                    "The downloaded update package failed final verification.");
            return Snapshot = Snapshot with
            {
                Status = DesktopUpdateStatus.ReadyToApply,
                ProgressPercent = 100,
                UserMessage = "The verified update is ready. Restart DorneRa to apply it."
            };
        }
        catch (OperationCanceledException)
        {
            // Returns to Available with the candidate intact, so the download can be retried
            // without a new check; ProgressPercent keeps its last reported value.
            Snapshot = Snapshot with
            {
                Status = DesktopUpdateStatus.Available,
                UserMessage = "The update download was cancelled."
            };
            throw;
        }
        catch (Exception exception)
        {
            // Unlike a failed check, this keeps the candidate, so DownloadAsync can be called
            // again.
            return Snapshot = Snapshot with
            {
                Status = DesktopUpdateStatus.Failed,
                UserMessage = ToUserMessage(exception)
            };
        }
    }

    public DesktopUpdateSnapshot ApplyAndRestart(DesktopUpdateApplyRequest request)
    {
        // Both conditions are checked before any state changes, so a refused request leaves
        // Snapshot at ReadyToApply.
        if (!request.UserConfirmedRestart || !request.IsBrokerSafeToRestart)
            throw new InvalidOperationException(
                "Update restart requires explicit user confirmation and a broker-safe shutdown state.");
        // Only a package that passed the final hash and size check reaches ReadyToApply, so
        // nothing unverified is handed to the apply step.
        if (_manager is null || _pendingUpdate is null ||
            Snapshot.Status != DesktopUpdateStatus.ReadyToApply)
            throw new InvalidOperationException("No verified downloaded update is ready to apply.");
        // Applying is set before Velopack is handed the release, so the returned snapshot reflects
        // the handoff.
        Snapshot = Snapshot with
        {
            Status = DesktopUpdateStatus.Applying,
            UserMessage = "DorneRa will restart to apply the update."
        };
        // Velopack waits for this process to exit, applies the full release and restarts with the
        // caller's arguments.
        _manager.WaitExitThenApplyUpdates(
            _pendingUpdate.TargetFullRelease,
            silent: false,
            restart: true,
            restartArgs: request.RestartArguments.ToArray());
        return Snapshot;
    }

    /// <summary>
    /// Progress always starts at zero; CurrentVersion and Candidate stay null unless given.
    /// </summary>
    private static DesktopUpdateSnapshot NewSnapshot(
        DesktopUpdateStatus status,
        string message,
        string? currentVersion = null,
        DesktopUpdateCandidate? candidate = null) => new()
        {
            Status = status,
            CurrentVersion = currentVersion,
            Candidate = candidate,
            ProgressPercent = 0,
            UserMessage = message
        };

    /// <summary>
    /// Security refusals are tested first, then HTTP failures; exception details never reach the
    /// user-facing text.
    /// </summary>
    private static string ToUserMessage(Exception exception) =>
        exception is UpdateSecurityException
            ? "The update was refused because its authenticity or target could not be verified."
            : exception is HttpRequestException
                ? "The update server could not be reached. Your installed version was left unchanged."
                : "The update could not be completed. Your installed version was left unchanged.";
}

/// <summary>
/// Stands in when updates are turned off: every read, check and download returns the same Disabled
/// snapshot built from the reason, and applying throws with that reason.
/// </summary>
public sealed class DisabledDesktopUpdateService : IDesktopUpdateService
{
    private readonly string _reason;

    public DisabledDesktopUpdateService(string reason)
    {
        _reason = reason;
        Snapshot = new DesktopUpdateSnapshot
        {
            Status = DesktopUpdateStatus.Disabled,
            ProgressPercent = 0,
            UserMessage = _reason
        };
    }
    /// <summary>
    /// Get-only and set once in the constructor, so it never leaves Disabled.
    /// </summary>
    public DesktopUpdateSnapshot Snapshot { get; }

    public async IAsyncEnumerable<DesktopUpdateSnapshot> ReadUpdatesAsync(
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        yield return Snapshot;
        await Task.CompletedTask;
    }

    /// <summary>
    /// The token is ignored and no work is done; the fixed snapshot comes back already completed.
    /// </summary>
    public Task<DesktopUpdateSnapshot> CheckAsync(
        CancellationToken cancellationToken = default) =>
        Task.FromResult(Snapshot);
    /// <summary>
    /// Progress is never reported, because nothing is downloaded.
    /// </summary>
    public Task<DesktopUpdateSnapshot> DownloadAsync(
        IProgress<int>? progress = null,
        CancellationToken cancellationToken = default) =>
        Task.FromResult(Snapshot);
    public DesktopUpdateSnapshot ApplyAndRestart(DesktopUpdateApplyRequest request) =>
        throw new InvalidOperationException(_reason);
}
