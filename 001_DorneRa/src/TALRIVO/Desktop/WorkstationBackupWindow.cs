/*
 * Creates, verifies and restores workstation backup bundles through a WorkstationBundleStore,
 * showing progress and errors in StatusLabel. Every button handler runs through Work, which allows
 * one operation at a time and links its cancellation to the controller's token. Create and open
 * paths both end in ShowInspectionAsync. Later actions read _inspection, and the replay, campaign
 * and history viewers first call Recheck, which re-verifies the bundle and stops if its manifest
 * hash has changed. Closing the window while an operation runs is put off until that operation
 * unwinds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace TALRIVO.Desktop;

public partial class WorkstationBackupWindow : Window
{
    /// <summary>
    /// The second constructor may replace this with a caller-supplied picker.
    /// </summary>
    private readonly IWorkstationBackupFilePicker _picker;
    /// <summary>
    /// Null when only the parameterless constructor runs; CreateAtAsync then skips workspace
    /// preparation.
    /// </summary>
    private readonly Func<Task> _prepareWorkspace;
    private Func<System.Guid, Task>? _openLegacySource;
    private readonly WorkstationBundleStore _bundles = new();
    private LegacyExchangeWindow? _legacySourceWindow;
    private int _legacyPage;
    private bool _legacyUpdating;
    private const int LegacyPageSize = 50;
    private readonly SessionDeskController _controller;
    private readonly string _root = "";
    private IReadOnlyList<LegacySourceChoice> _legacySources = [];
    private WorkstationBundleInspection? _inspection;
    /// <summary>
    /// Non-null only while Work is running an action; both the Closing handler and Work's reentry
    /// guard test it.
    /// </summary>
    private CancellationTokenSource? _operation;
    private long _revision;
    private bool _closed;
    private bool _recovered;
    private bool _profilesImported;
    private bool _positionsRecovered;
    /// <summary>
    /// Set when the user tries to close during an operation, so that Work's finally block can close
    /// the window once the operation has ended.
    /// </summary>
    private bool _closeRequested;

    public WorkstationBackupWindow()
    {
        InitializeComponent();
        _picker = new WorkstationBackupFilePicker(this);
        // Closing is vetoed while an operation runs; the operation is cancelled instead, and Work
        // closes the window afterwards.
        Closing += (_, e) =>
        {
            if (_operation is null) return;
            e.Cancel = true;
            _closeRequested = true;
            _operation.Cancel();
            StatusLabel.Text = "Finishing cancellation before closing…";
        };
        // After Closed, _closed stops every later step from touching controls or opening dialogs.
        Closed += (_, _) => { _closed = true; _operation?.Cancel(); };
        UpdateButtons();
    }

    public WorkstationBackupWindow(
        string root,
        SessionDeskController controller,
        IWorkstationBackupFilePicker? picker = null,
        Func<Task>? prepareWorkspace = null,
        Func<System.Guid, Task>? openLegacySource = null) : this()
    {
        _root = root;
        _controller = controller;
        // Keeps the default picker built by this() when no picker is injected.
        _picker = picker ?? _picker;
        _prepareWorkspace = prepareWorkspace ?? controller.PrepareWorkspaceBackup;
        _openLegacySource = openLegacySource;
        UpdateButtons();
    }

    private void CloseBackup(object? sender, RoutedEventArgs e) => Close();
    /// <summary>
    /// Adds a plural "s" unless the count is exactly 1, e.g. Count(1, "new profile") gives "1 new
    /// profile" and Count(3, "new profile") gives "3 new profiles".
    /// </summary>
    private static string Count(long count, string name) => $"{count:N0} {name}" + (count == 1 ? "" : "s");
    /// <summary>
    /// Uses 1024-based thresholds, e.g. 1536 gives "1.5 KB", 1023 gives "1,023 bytes" and 1048576
    /// gives "1.0 MB" (separators depend on the current culture).
    /// </summary>
    private static string FormatBytes(long bytes) => bytes < 1048576 ? bytes < 1024 ? $"{bytes:N0} bytes" : $"{bytes / 1024d:N1} KB" : $"{bytes / 1048576d:N1} MB";

    private async void CreateBundle(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        var parent = await _picker.ChooseDestinationParentAsync(token);
        if (parent is null || _closed) return;
        // The folder name joins a UTC timestamp with the first 8 hex digits of a new GUID, so two
        // backups made in the same second still get different names.
        await CreateAtAsync(Path.Combine(parent, "DorneRa-workstation-"
            + DateTimeOffset.UtcNow.ToString("yyyyMMdd-HHmmss") + "-"
            + System.Guid.NewGuid().ToString("N")[..8]), token);
    });

    /// <summary>
    /// Runs in a fixed order: prepare the workspace, capture a layout preset, then write the
    /// bundle. The first two calls take no token, so cancellation is checked by hand after each
    /// one.
    /// </summary>
    private async Task CreateAtAsync(string destination, CancellationToken token)
    {
        if (_prepareWorkspace is not null)
            await _prepareWorkspace();
        token.ThrowIfCancellationRequested();
        var preset = await _controller.CapturePresetAsync(
            "Workspace at backup " + DateTimeOffset.UtcNow.ToString("yyyy-MM-dd HH:mm"));
        token.ThrowIfCancellationRequested();
        // The callback compares against the operation captured here, so progress that arrives
        // after this operation has ended cannot overwrite the status of a later one.
        var operation = _operation;
        var progress = new Progress<WorkstationBundleProgress>(p =>
        {
            if (!_closed && ReferenceEquals(operation, _operation))
                StatusLabel.Text = $"{p.Activity} · {p.Completed:N0} files";
        });
        var result = await _bundles.CreateAsync(_root, destination, preset,
            BuildIdentity.Version, AppContext.BaseDirectory, progress, token);
        // The bundle is already written at this point, so showing its inspection is not tied to
        // the operation token.
        if (!_closed) await ShowInspectionAsync(result, CancellationToken.None);
    }

    private async void OpenBundle(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        var manifest = await _picker.ChooseManifestAsync(token);
        if (manifest is null || _closed) return;
        // Only the exact manifest file name is accepted, and the bundle directory is taken as its
        // parent folder.
        if (Path.GetFileName(manifest) != "dornera-workstation.json")
            throw new IOException("Select dornera-workstation.json from the bundle folder.");
        await InspectDirectoryAsync(Path.GetDirectoryName(manifest)!, token);
    });

    private async Task InspectDirectoryAsync(string directory, CancellationToken token)
    {
        StatusLabel.Text = "Verifying every file and all recorded events…";
        // Task.Run moves the verification of every file off the UI thread.
        var result = await global::System.Threading.Tasks.Task.Run(() => _bundles.InspectAsync(directory, token), token);
        if (!_closed) await ShowInspectionAsync(result, token);
    }

    /// <summary>
    /// Public entry that does not go through Work, so its exceptions reach the caller. A manifest
    /// hash that differs from the receipt's throws before anything is shown.
    /// </summary>
    public async Task LoadVerifiedDirectoryAsync(
        string directory,
        string expectedManifestSha256,
        CancellationToken token = default)
    {
        var result = await global::System.Threading.Tasks.Task.Run(() =>
            _bundles.InspectAsync(directory, token), token);
        if (result.ManifestSha256 != expectedManifestSha256)
            throw new IOException("The recovered copy changed since its recovery receipt.");
        if (_closed) return;
        await ShowInspectionAsync(result, token);
        UpdateButtons();
    }

    private void SelectedFileChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (FilesList.SelectedItem is FileChoice choice)
        {
            var file = choice.File;
            // The audio line is left out when the file has no audio references.
            FileDetails.Text = $"{file.Name}\nCaptured {file.CapturedUtc:O} · SHA-256 {file.Sha256}"
                    + (file.AudioReferences.Count == 0 ? ""
                        : "\nAudio references: " + string.Join(" · ", file.AudioReferences));
        }
        else
            FileDetails.Text = "";
    }

    /// <summary>
    /// Re-inspects the directory of the last verified bundle and throws if its manifest hash
    /// differs from that preview, so viewers never open files that changed after verification.
    /// </summary>
    private async Task<WorkstationBundleInspection> Recheck(CancellationToken token)
    {
        var previous = _inspection ?? throw new InvalidOperationException("Verify a bundle first.");
        var current = await global::System.Threading.Tasks.Task.Run(() => _bundles.InspectAsync(previous.Directory, token), token);
        if (current.ManifestSha256 != previous.ManifestSha256) throw new IOException("The bundle changed since preview. Open it again.");
        return current;
    }

    private async void OpenReplay(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        var bundle = await Recheck(token);
        var recordings = bundle.Recordings ?? throw new InvalidOperationException("This bundle has no replay recordings.");
        // The library is given the backtests folder, the bundle root, and the full paths of every
        // manifest-listed file plus the manifest itself.
        var library = new ReplayBundleLibrary(Path.Combine(bundle.Directory, "data", "archives", "backtests"), bundle.Directory,
            [.. bundle.Manifest.Files.Select(file => Path.Combine(bundle.Directory, file.Name)), Path.Combine(
                bundle.Directory, "dornera-workstation.json")]);
        // With no installation root, the archive path is empty and no strategy profile store is
        // passed.
        var window = new ReplayRecordsWindow(
            string.IsNullOrWhiteSpace(_root) ? "" : Path.Combine(_root, "archives"), recordings.Manifest.InitialDefinitions,
            null,
            string.IsNullOrWhiteSpace(_root) ? null : new SqliteStrategyProfileStore(Path.Combine(_root, "strategy-profiles.sqlite")),
            library);
        // The bundle is loaded before the dialog is shown. If the window closed in the meantime,
        // the loaded bundle is released without showing it.
        await window.LoadVerifiedBundleBeforeShowingAsync(bundle, token);
        if (!_closed) await window.ShowDialog(this);
        else await window.DisposeUnshownBundleAsync();
    });

    private async void OpenCampaigns(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        var bundle = await Recheck(token);
        var window = new BacktestCampaignWindow([], [], [], false,
            string.IsNullOrWhiteSpace(_root) ? "" : Path.Combine(_root, "archives"),
            bundle.Directory, null, Path.Combine(bundle.Directory, "data", "campaigns"));
        if (!_closed) await window.ShowDialog(this);
    });

    private async void OpenHistory(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        var bundle = await Recheck(token);
        // Session is dereferenced with no null check, so a bundle without a session archive fails
        // here and Work reports the message.
        var reader = await SessionArchiveHistoryReader.OpenAsync(bundle.Session!.Path, bundle.Session.Sha256, token);
        // The reader is disposed in finally even if the dialog throws or is skipped because the
        // window closed.
        try { if (!_closed) await new SessionArchiveHistoryWindow(reader, token).ShowDialog(this); }
        finally { if (reader is not null) await reader.DisposeAsync(); }
    });

    private async void Recover(object? sender, RoutedEventArgs e) => await Work(RecoverAsync);

    /// <summary>
    /// Requires a verified bundle, a ticked acknowledgement, no earlier recovery in this window,
    /// and a controller whose store is a SqliteSessionPlanStore.
    /// </summary>
    private async Task RecoverAsync(CancellationToken token)
    {
        var bundle = _inspection;
        if (bundle is null || RecoveryConfirmed.IsChecked != true || _recovered)
            throw new InvalidOperationException("Verify and acknowledge the configuration recovery first.");
        if (_controller?.Store is not SqliteSessionPlanStore store)
            throw new InvalidOperationException("Recovery needs this installation's session store.");
        // Included sounds are recovered into a recovered-audio folder under the installation root.
        var missingAudioPath = Path.Combine(_root, "recovered-audio");
        var result = await _bundles.RecoverConfigurationAsync(bundle.Directory, bundle.ManifestSha256,
            store, _revision, missingAudioPath, token);
        // Marking recovery done and clearing the checkbox stops a second recovery into the same
        // store.
        _recovered = true;
        RecoveryConfirmed.IsChecked = false;
        ConfigurationRecoveryLabel.Text = $"Recovered {result.Presets:N0} layout presets and {result.Tasks:N0} disabled tasks. Open Layout presets in Parameters to review a recovered workspace.";
        if (!_closed) StatusLabel.Text = $"Added {result.Tasks} disabled tasks requiring review and {result.Presets} preset copies. Included sounds are stored locally. Close this window to review them in Session desk.";
    }

    private async void ImportStrategyProfiles(object? sender, RoutedEventArgs e)
        => await Work(ImportStrategyProfilesAsync);

    private async Task ImportStrategyProfilesAsync(CancellationToken token)
    {
        var bundle = _inspection;
        // Needs a verified bundle with at least one strategy profile, a known root, and no import
        // already done in this window.
        if (bundle is null || bundle.StrategyProfileCount <= 0
                || string.IsNullOrWhiteSpace(_root) || _profilesImported)
            throw new InvalidOperationException("Verify a bundle containing strategy profiles first.");
        var profiles = await _bundles
            .ImportStrategyProfilesAsync(bundle.Directory, bundle.ManifestSha256,
                new SqliteStrategyProfileStore(Path.Combine(_root, "strategy-profiles.sqlite")), token);
        _profilesImported = true;
        ProfileRecoveryLabel.Text = "Imported " + Count(profiles.Count, "new profile") + ". Reload the profile list in Strategy observation and choose a profile to review.";
        if (!_closed) StatusLabel.Text = "Imported " + Count(profiles.Count, "new strategy profile")
            + "; existing profiles are kept. Reload the profile list in Strategy observation and load a profile explicitly to review it.";
    }

    private void RecoveryChanged(object? sender, RoutedEventArgs e)
    {
        // Skips UpdateButtons while RecoverButton is still null.
        if (RecoverButton is not null)
            UpdateButtons();
    }

    /// <summary>
    /// Only signals the token; Work's catch and finally blocks do the cleanup and update the
    /// status.
    /// </summary>
    private void Cancel(object? sender, RoutedEventArgs e) => _operation?.Cancel();

    private async void OpenRetention(object? sender, RoutedEventArgs e) => await Work(async _ =>
    {
        if (!_closed)
        {
            // The currently inspected directory, if any, is passed to the retention window.
            var current = _inspection is null ? [] : new[] { _inspection.Directory };
            await new BackupRetentionWindow(_root, current).ShowDialog(this);
        }
    });

    private async Task Work(Func<CancellationToken, Task> action)
    {
        // A second request while one is running, or after close, is ignored without any message.
        if (_operation is not null || _closed) return;
        // Linking to the controller's token means cancelling the session desk also cancels this
        // operation. The source is disposed after the finally block.
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(
            _controller?.Cancellation ?? CancellationToken.None);
        try
        {
            // Assigned inside try so the finally block always clears it, even if UpdateButtons or
            // the action throws.
            _operation = operation;
            UpdateButtons();
            await action(operation.Token);
        }
        catch (OperationCanceledException)
        {
            // Cancellation leaves the last verified inspection in place.
            if (!_closed) StatusLabel.Text = "Operation cancelled. Previously verified data is retained.";
        }
        catch (Exception ex)
        {
            if (!_closed) StatusLabel.Text = ex.Message;
        }
        finally
        {
            // Clearing _operation before UpdateButtons re-enables the buttons, and only then is a
            // deferred close carried out, so the Closing handler no longer vetoes it.
            _operation = null;
            if (!_closed)
            {
                UpdateButtons();
                if (_closeRequested) Close();
            }
        }
    }
}
