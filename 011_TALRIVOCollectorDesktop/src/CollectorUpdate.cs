/*
 * Builds the desktop update service from assembly metadata and drives a repeating check, download,
 * countdown and apply cycle. The bootstrap returns a disabled service unless the mode is Enforced,
 * the runtime identifier resolves, the manifest URI is absolute, the keyring loads and the
 * configuration validates. The controller is driven by repeated TickAsync calls and by
 * CheckNowAsync. Each pass restores a saved postponement once, checks for updates, downloads when
 * an update is available, and then runs a five-minute countdown that the restart predicate can
 * stop before the update is applied. A _working flag keeps passes from overlapping, and each state
 * change is pushed through Changed as a freshly built Presentation.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json;
using TALRIVO.Application.Updates;
using TALRIVO.Updater;
using Velopack;
using Velopack.Sources;

namespace TALRIVO.Collector.Desktop;

internal static class CollectorUpdateBootstrap
{
    /// <summary>
    /// Each failure returns a disabled service carrying a user message instead of throwing; for
    /// example, missing mode metadata gives null, which is not "Enforced".
    /// </summary>
    public static IDesktopUpdateService Create(HttpClient http)
    {
        var assembly = typeof(CollectorUpdateBootstrap).Assembly;
        // ToDictionary throws on duplicate keys; null values become empty strings.
        var metadata = assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .ToDictionary(item => item.Key, item => item.Value ?? "", StringComparer.Ordinal);
        var mode = metadata.GetValueOrDefault("DorneRaUpdaterMode");
        if (mode != "Enforced")
            return new DisabledDesktopUpdateService("Updates are disabled in this development build.");
        var rid = DesktopUpdateRuntime.ResolveCurrentRuntimeIdentifier();
        // A missing manifest key yields null, which TryCreate rejects, so the service is also
        // disabled then.
        if (rid is null || !Uri.TryCreate(metadata.GetValueOrDefault("DorneRaUpdateManifestUri"), UriKind.Absolute, out var manifestUri))
            return new DisabledDesktopUpdateService("Update configuration is unavailable for this platform.");
        var keys = UpdatePublicKeyring.LoadKeyring(assembly, out var configError);
        if (configError is not null) return new DisabledDesktopUpdateService(configError);
        var configuration = new DesktopUpdateConfiguration
        {
            Product = DesktopUpdateProduct.Collector,
            ManifestUri = manifestUri,
            Channel = DesktopUpdateChannel.Stable,
            RuntimeIdentifier = rid,
            PublicKeyPemById = keys,
        };
        var validationError = DesktopUpdateConfigurationValidator.Validate(configuration);
        return validationError is null
            ? new DesktopUpdateService(configuration, http)
            : new DisabledDesktopUpdateService(validationError);
    }
}

public sealed record CollectorUpdatePresentation(
    DesktopUpdateSnapshot Update,
    TimeSpan? Remaining,
    bool Deferred,
    bool Applying,
    string? Notice);

public sealed class CollectorUpdateController
{
    /// <summary>
    /// The countdown length; the shutdown margin is added whenever the restart predicate is asked
    /// for a time window.
    /// </summary>
    public static readonly TimeSpan WarningDuration = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan ShutdownMargin = TimeSpan.FromMinutes(1);
    private readonly IDesktopUpdateService _service;
    private readonly Func<TimeSpan, bool> _mayRestart;
    private readonly Func<TimeSpan, bool>? _mayRestartManually;
    private readonly Func<CancellationToken, Task<bool>> _prepareRestart;
    private readonly Action _exit;
    private readonly string _postponementPath;
    private readonly TimeProvider _time;
    /// <summary>
    /// _working marks a running pass or a manual apply; _applying stays set from the start of
    /// restart preparation until it fails or the process exits.
    /// </summary>
    private bool _working;
    private bool _loaded;
    private bool _applying;
    private long? _countdownStart;
    private long? _lastCheck;
    private Postponement? _postponement;
    private string? _notice;
    public IReadOnlyList<string> RestartArguments { get; set; } = [];
    public bool IsChecking { get; private set; }
    public bool IsManualRestart { get; private set; }
    public event Action<CollectorUpdatePresentation>? Changed;
    public event Action? RestartAborted;
    /// <summary>
    /// While a check runs, the service snapshot is shown with the Checking status and message laid
    /// over it.
    /// </summary>
    public CollectorUpdatePresentation Presentation => new(
        IsChecking
            ? _service.Snapshot with { Status = DesktopUpdateStatus.Checking, UserMessage = "Checking for updates…" }
            : _service.Snapshot,
        Remaining,
        IsDeferred,
        _applying,
        _notice);
    /// <summary>
    /// A postponement only counts for the same candidate version and before its end time, so a
    /// newer candidate ends it.
    /// </summary>
    private bool IsDeferred => _postponement is { } postponement
        && postponement.Version == _service.Snapshot.Candidate?.Version
        && postponement.Until > _time.GetUtcNow();
    /// <summary>
    /// Rounds the seconds left up and clamps them at zero: 0.4 s elapsed gives 299.6, shown as 300
    /// s; 301 s elapsed gives 0.
    /// </summary>
    private TimeSpan? Remaining => _countdownStart is { } start
        ? TimeSpan.FromSeconds(Math.Max(0, Math.Ceiling((WarningDuration - _time.GetElapsedTime(start)).TotalSeconds)))
        : null;

    public CollectorUpdateController(
        IDesktopUpdateService service,
        Func<TimeSpan, bool> mayRestart,
        Func<CancellationToken, Task<bool>> prepareRestart,
        Action exit,
        string postponementPath,
        TimeProvider? timeProvider = null,
        Func<TimeSpan, bool>? mayRestartManually = null)
    {
        _service = service;
        _mayRestart = mayRestart;
        _mayRestartManually = mayRestartManually;
        _prepareRestart = prepareRestart;
        _exit = exit;
        _postponementPath = postponementPath;
        _time = timeProvider ?? TimeProvider.System;
    }

    public Task CheckNowAsync(CancellationToken ct) => RunAsync(ct, true);
    public Task TickAsync(CancellationToken ct) => RunAsync(ct, false);
    private async Task RunAsync(CancellationToken ct, bool forceCheck)
    {
        // Skips the pass while another pass or an apply is in progress, or when cancellation has
        // already been requested.
        if (_working || _applying || ct.IsCancellationRequested) return;
        _working = true;
        try
        {
            if (!_loaded)
            {
                // Set before the read so that a failed restore is not retried on later passes.
                _loaded = true;
                try
                {
                    _postponement = await CollectorFiles.ReadAsync<Postponement>(_postponementPath, ct);
                }
                catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
                {
                    _notice = "The update reminder could not be restored.";
                }
            }
            // A forced check always runs; otherwise a check runs only in the Idle, UpToDate or
            // Available state and at most once an hour.
            if (forceCheck || (_service.Snapshot.Status is DesktopUpdateStatus.Idle or DesktopUpdateStatus.UpToDate or DesktopUpdateStatus.Available
                && (_lastCheck is not { } prior || _time.GetElapsedTime(prior) >= TimeSpan.FromHours(1))))
            {
                // Recorded before the check, so a failed check still counts toward the one-hour
                // spacing.
                _lastCheck = _time.GetTimestamp();
                _notice = null;
                IsChecking = true;
                Publish();
                try { await _service.CheckAsync(ct); }
                finally
                {
                    IsChecking = false;
                    Publish();
                }
            }
            if (_service.Snapshot.Status == DesktopUpdateStatus.Available)
            {
                // Each progress report publishes, and one extra publish right after the start
                // shows the service's new state.
                var download = _service.DownloadAsync(new InlineProgress(_ => Publish()), ct);
                Publish();
                await download;
                Publish();
            }
            // Any state other than ReadyToApply drops a running countdown.
            if (_service.Snapshot.Status != DesktopUpdateStatus.ReadyToApply)
            {
                _countdownStart = null;
                return;
            }
            if (_countdownStart is null)
            {
                // The countdown starts only when no postponement is active and the predicate
                // allows the full window of 5 + 1 = 6 minutes.
                if (!IsDeferred && _mayRestart(WarningDuration + ShutdownMargin))
                {
                    _countdownStart = _time.GetTimestamp();
                    _notice = null;
                }
            }
            else if (!_mayRestart(Remaining!.Value + ShutdownMargin))
            {
                // During the countdown the predicate is asked again for the time left plus one
                // minute (120 s left asks for 3 minutes); a refusal drops the countdown, so a
                // later pass starts again from five minutes.
                _countdownStart = null;
                _notice = "The update will wait until collection and other operations have finished.";
            }
            else if (Remaining == TimeSpan.Zero)
                await ApplyCoreAsync(ct);
            Publish();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
        }
        catch (Exception)
        {
            // Cancellation through ct ends the pass silently; any other failure drops the
            // countdown and asks the user to retry.
            _countdownStart = null;
            _notice = "The update check could not finish. Click the version number to try again.";
        }
        finally
        {
            _working = false;
            Publish();
        }
    }
    public async Task CancelAsync(CancellationToken ct)
    {
        // Does nothing while applying or when the service has no candidate version.
        if (_applying || _service.Snapshot.Candidate is not { } candidate) return;
        _countdownStart = null;
        _postponement = new Postponement(candidate.Version, _time.GetUtcNow().AddHours(24));
        _notice = "Automatic installation postponed for 24 hours. You can still use Apply now.";
        Publish();
        // The postponement is already in memory and published before the write, so a failed write
        // only changes the notice.
        try { await CollectorFiles.WriteAtomicAsync(_postponementPath, _postponement, ct); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _notice = "Postponed for this run. The reminder could not be saved to disk.";
            Publish();
        }
    }
    /// <summary>
    /// A manual apply skips both the countdown and any postponement, but it still needs the
    /// ReadyToApply state and a yes from CanApply.
    /// </summary>
    public async Task ApplyNowAsync(CancellationToken ct)
    {
        if (_working || _applying || _service.Snapshot.Status != DesktopUpdateStatus.ReadyToApply) return;
        _working = true;
        IsManualRestart = true;
        try { await ApplyCoreAsync(ct); }
        finally
        {
            IsManualRestart = false;
            _working = false;
            Publish();
        }
    }
    /// <summary>
    /// Manual restarts use the manual predicate when one was given and fall back to the automatic
    /// one; both are asked for the one-minute margin.
    /// </summary>
    private bool CanApply() => (IsManualRestart ? _mayRestartManually ?? _mayRestart : _mayRestart)(ShutdownMargin);
    private async Task ApplyCoreAsync(CancellationToken ct)
    {
        if (!CanApply())
        {
            _countdownStart = null;
            return;
        }
        // Setting _applying blocks RunAsync and CancelAsync while the restart is prepared.
        _applying = true;
        _notice = "Saving collection progress and preparing to restart…";
        Publish();
        try
        {
            // The predicate is asked again after the awaited preparation, because the situation
            // may have changed in the meantime.
            if (!await _prepareRestart(ct) || !CanApply())
            {
                _notice = "The restart was deferred because the collection schedule changed.";
                _countdownStart = null;
                _applying = false;
                RestartAborted?.Invoke();
                return;
            }
            var response = _service.ApplyAndRestart(new DesktopUpdateApplyRequest
            {
                UserConfirmedRestart = true,
                IsBrokerSafeToRestart = true,
                RestartArguments = RestartArguments,
            });
            // Any other status is sent through the general catch below.
            if (response.Status != DesktopUpdateStatus.Applying)
                throw new InvalidOperationException("The updater did not accept the restart.");
            // The process exits only after the updater has accepted the restart.
            _exit();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            _applying = false;
            _countdownStart = null;
        }
        catch (Exception)
        {
            _applying = false;
            // _applying is cleared first because CancelAsync returns early while it is set; the
            // postponement then keeps the countdown from retrying at once, and its notice is
            // replaced.
            await CancelAsync(ct);
            _notice = "The update could not be applied. Your current version and saved progress are unchanged.";
            RestartAborted?.Invoke();
        }
        finally { Publish(); }
    }
    private void Publish() => Changed?.Invoke(Presentation);
    /// <summary>
    /// Saved to the postponement file and read back on the first pass.
    /// </summary>
    public sealed record Postponement(string Version, DateTimeOffset Until);
    /// <summary>
    /// Adapts a delegate to IProgress; RunAsync's handler ignores the reported value and only
    /// publishes.
    /// </summary>
    private sealed class InlineProgress(Action<int> report) : IProgress<int>
    {
        public void Report(int value) => report(value);
    }
}
