/*
 * Lets the user create a workstation backup bundle, verify one from its manifest, and from the
 * verified bundle open replays, campaigns or session history, import strategy profiles and restore
 * settings. Every button action runs through Work, which runs one operation at a time under a
 * cancellation source linked to the controller's token and reports cancellation or errors in the
 * status line. _inspection holds the bundle the actions apply to. Actions that rely on it first
 * re-inspect the directory and stop if the manifest hash has changed. Closing while busy is
 * deferred: the close is cancelled, the operation is cancelled, and Work's cleanup then closes the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Application.Abstractions;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

/// <summary>
/// Creates, verifies and opens workstation recovery points.
/// </summary>
public partial class WorkstationBackupWindow : Window
{
    private const int LegacyPageSize = 50;
    /// <summary>
    /// Null when the parameterless constructor is used; UpdateButtons then keeps Create and the
    /// recovery controls disabled.
    /// </summary>
    private readonly SessionDeskController? _controller;
    private readonly WorkstationBundleStore _bundles = new();
    /// <summary>
    /// Empty unless a root is supplied; an empty root disables retention and profile import and
    /// leaves replay without an archive folder or profile store.
    /// </summary>
    private readonly string _root = "";
    private readonly IWorkstationBackupFilePicker _picker;
    private readonly Func<Task>? _prepareWorkspace;
    private Func<Guid, Task>? _openLegacySource;
    private LegacyExchangeWindow? _legacySourceWindow;
    private int _legacyPage;
    private bool _legacyUpdating;
    private IReadOnlyList<LegacySourceChoice> _legacySources = Array.Empty<LegacySourceChoice>();
    /// <summary>
    /// The bundle the open, import and recovery actions apply to; UpdateButtons and Recheck read
    /// it.
    /// </summary>
    private WorkstationBundleInspection? _inspection;
    /// <summary>
    /// Non-null only while Work is running an action, so it also serves as the busy flag that
    /// blocks a second operation.
    /// </summary>
    private CancellationTokenSource? _operation;
    private long _revision;
    /// <summary>
    /// Set once the window has closed, so that late continuations skip UI updates and dialogs.
    /// </summary>
    private bool _closed;
    private bool _recovered;
    private bool _profilesImported;
    private bool _positionsRecovered;
    /// <summary>
    /// Set when the user closes during an operation; Work's finally block closes the window once
    /// the operation has unwound.
    /// </summary>
    private bool _closeRequested;

    public WorkstationBackupWindow()
    {
        InitializeComponent();
        PositionSourceInput.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        _picker = new WorkstationBackupFilePicker(this);
        // While an operation runs, the close is refused and the operation is cancelled; otherwise
        // the window would close under work that still writes to its controls.
        Closing += (_, e) =>
        {
            if (_operation is null) return;
            e.Cancel = true;
            _closeRequested = true;
            _operation.Cancel();
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () =>
                Loc.Text("Replay_Finishing_cancellation_before_closing_68bf2cb"), "Replay_");
        };
        Closed += (_, _) =>
        {
            _closed = true;
            _operation?.Cancel();
        };
        UpdateButtons();
    }

    /// <summary>
    /// Runs the parameterless constructor first, so the default picker is replaced only when one is
    /// passed. Workspace preparation falls back to the controller's own. UpdateButtons runs again
    /// because the controller is now set.
    /// </summary>
    public WorkstationBackupWindow(string root, SessionDeskController controller,
        IWorkstationBackupFilePicker? picker = null, Func<Task>? prepareWorkspace = null,
        Func<Guid, Task>? openLegacySource = null) : this()
    {
        _root = root;
        _controller = controller;
        _picker = picker ?? _picker;
        _prepareWorkspace = prepareWorkspace ?? controller.PrepareWorkspaceBackup;
        _openLegacySource = openLegacySource;
        UpdateButtons();
    }

    private void CloseBackup(object? sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Chooses the singular key only for exactly one: 1 gives "1 " plus the text of key, while 1234
    /// gives "1,234 " plus the text of key + "_Plural".
    /// </summary>
    private static string Count(long count, string key)
        => $"{count:N0} {Loc.Text(key + (count == 1 ? "" : "_Plural"))}";
    /// <summary>
    /// Example: 512 is shown in bytes, 2048 as 2.0 KB, and 3,145,728 as 3.0 MB; the KB and MB
    /// values keep one decimal.
    /// </summary>
    private static string FormatBytes(long bytes)
        => bytes < 1_048_576 ? bytes < 1024
                ? Loc.Format("Replay_0_N0_bytes_87303a6", bytes)
                : Loc.Format("Replay_0_N1_KB_a8af62f", bytes / 1024d)
            : Loc.Format("Replay_0_N1_MB_e208a6a", bytes / 1_048_576d);

    // ── Create ──────────────────────────────────────────────────────────
    private async void CreateBundle(object? sender, RoutedEventArgs e)
    {
        await Work(async token =>
        {
            var parent = await _picker.ChooseDestinationParentAsync(token);
            if (parent is null || _closed) return;
            // The folder name joins a UTC timestamp with the first 8 hex characters of a new GUID,
            // so two backups made in the same second still get different folders.
            var selected = Path.Combine(parent, "DorneRa-workstation-" +
                DateTimeOffset.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" +
                Guid.NewGuid().ToString("N")[..8]);
            await CreateAtAsync(selected, token);
        });
    }

    /// <summary>
    /// The workspace is prepared and a preset is captured before the bundle is written. The preset
    /// is named with the backup time. Those calls take no token, so cancellation is checked after
    /// each of them.
    /// </summary>
    private async Task CreateAtAsync(string destination, CancellationToken token)
    {
        if (_prepareWorkspace is not null)
            await _prepareWorkspace();
        token.ThrowIfCancellationRequested();
        var preset = await _controller!.CapturePresetAsync(Loc.Text("Replay_Workspace_at_backup_f2957d8") +
            DateTimeOffset.UtcNow.ToString(Loc.Text("Replay_yyyy_MM_dd_HH_mm_c0c0d69")), null);
        token.ThrowIfCancellationRequested();
        // Holds the operation that started this create. A progress report that arrives after that
        // operation has ended, or after another has taken its place, then leaves the status line
        // alone.
        var operation = _operation;
        var progress = new Progress<WorkstationBundleProgress>(p =>
        {
            if (!_closed && ReferenceEquals(operation, _operation))
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () =>
                    Loc.Format("Replay_0_1_N0_files_542fbe0", p.Activity, p.Completed), "Replay_");
        });
        var inspection = await _bundles.CreateAsync(_root, destination, preset,
            BuildIdentity.Version, AppContext.BaseDirectory, progress, token);
        // Passes no token: the bundle is already written, so showing it should not be undone by a
        // late cancel.
        if (!_closed) await ShowInspectionAsync(inspection, CancellationToken.None);
    }

    // ── Verify and inspect ──────────────────────────────────────────────
    private async void OpenBundle(object? sender, RoutedEventArgs e)
    {
        await Work(async token =>
        {
            var manifest = await _picker.ChooseManifestAsync(token);
            if (manifest is null || _closed) return;
            // Only the manifest is accepted, matched by exact file name; its parent directory is
            // taken as the bundle to verify.
            if (Path.GetFileName(manifest) != "dornera-workstation.json")
                throw new IOException(Loc.Text(
                    "Replay_Select_dornera_workstation_json_from_the_bundl_dd0e55b"));
            await InspectDirectoryAsync(Path.GetDirectoryName(manifest)!, token);
        });
    }

    private async Task InspectDirectoryAsync(string directory, CancellationToken token)
    {
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () =>
            Loc.Text("Replay_Verifying_every_file_and_all_recorded_events_3dfe157"), "Replay_");
        // Inspection reads and hashes every file, so it runs off the UI thread.
        var result = await Task.Run(() => _bundles.InspectAsync(directory, token), token);
        if (!_closed) await ShowInspectionAsync(result, token);
    }

    /// <summary>
    /// Called from outside Work, so its exceptions reach the caller. It refuses the directory if
    /// the manifest hash no longer matches the one recorded at recovery.
    /// </summary>
    public async Task LoadVerifiedDirectoryAsync(string directory,
        string expectedManifestSha256, CancellationToken token = default)
    {
        var result = await Task.Run(() => _bundles.InspectAsync(directory, token), token);
        if (result.ManifestSha256 != expectedManifestSha256)
            throw new IOException(Loc.Text(
                "Replay_The_recovered_copy_changed_since_its_recovery_e542b70"));
        if (!_closed)
        {
            await ShowInspectionAsync(result, token);
            UpdateButtons();
        }
    }

    private void SelectedFileChanged(object? sender, SelectionChangedEventArgs e)
    {
        // The audio line is added only when the file lists references, joined with " · ".
        if (FilesList.SelectedItem is FileChoice row) Loc.BindExpression(FileDetails, TextBlock.TextProperty, () =>
            Loc.Format("Replay_0_Captured_1_O_SHA_256_2_bb8b21f", row.File.Name,
                row.File.CapturedUtc, row.File.Sha256) +
            (row.File.AudioReferences.Count == 0 ? "" : Loc.Text("Replay_Audio_references_1d912f2") +
                string.Join(" · ", row.File.AudioReferences)), "Replay_");
        else FileDetails.Text = "";
    }

    /// <summary>
    /// Inspects the same directory again and compares manifest hashes, so an action never uses a
    /// bundle that changed after it was previewed. With no prior inspection it throws, and Work
    /// shows the message.
    /// </summary>
    private async Task<WorkstationBundleInspection> Recheck(CancellationToken token)
    {
        var previous = _inspection ?? throw new InvalidOperationException(
            Loc.Text("Replay_Verify_a_bundle_first_287ca88"));
        var result = await Task.Run(() => _bundles.InspectAsync(previous.Directory, token), token);
        if (result.ManifestSha256 != previous.ManifestSha256)
            throw new IOException(Loc.Text("Replay_The_bundle_changed_since_preview_Open_it_agai_6d5eba8"));
        return result;
    }

    private async void OpenReplay(object? sender, RoutedEventArgs e)
    {
        await Work(async token =>
        {
            var inspection = await Recheck(token);
            var recordings = inspection.Recordings
                ?? throw new InvalidOperationException(Loc.Text("Replay_This_bundle_has_no_replay_recordings_4a7afab"));
            // The library gets the bundle's backtests folder, the bundle root, and the full paths
            // of every file in the manifest plus the manifest itself.
            var library = new ReplayBundleLibrary(
                Path.Combine(inspection.Directory, "data", "archives", "backtests"),
                inspection.Directory,
                inspection.Manifest.Files.Select(file => Path.Combine(inspection.Directory, file.Name))
                    .Append(Path.Combine(inspection.Directory, "dornera-workstation.json")).ToArray());
            // With no root, replay gets an empty archive path and no profile store.
            var window = new ReplayRecordsWindow(string.IsNullOrWhiteSpace(_root)
                    ? "" : Path.Combine(_root, "archives"),
                recordings.Manifest.InitialDefinitions, null,
                string.IsNullOrWhiteSpace(_root) ? null : new SqliteStrategyProfileStore(
                    Path.Combine(_root, "strategy-profiles.sqlite")),
                library);
            // The bundle is loaded before the dialog opens. If this window closed during loading,
            // the loaded bundle is disposed instead of shown.
            await window.LoadVerifiedBundleBeforeShowingAsync(inspection, token);
            if (!_closed) await window.ShowDialog(this);
            else await window.DisposeUnshownBundleAsync();
        });
    }

    private async void OpenCampaigns(object? sender, RoutedEventArgs e)
    {
        await Work(async token =>
        {
            var inspection = await Recheck(token);
            var window = new BacktestCampaignWindow(new(),
                Array.Empty<string>(), Array.Empty<ReplayInstrument>(), false,
                string.IsNullOrWhiteSpace(_root) ? ""
                    : Path.Combine(_root, "archives"),
                inspection.Directory, null,
                Path.Combine(inspection.Directory, "data", "campaigns"));
            if (!_closed) await window.ShowDialog(this);
        });
    }

    private async void OpenHistory(object? sender, RoutedEventArgs e)
    {
        await Work(async token =>
        {
            var inspection = await Recheck(token);
            // The reader stays open until the history dialog closes and is disposed afterwards.
            await using var reader = await SessionArchiveHistoryReader.OpenAsync(
                inspection.Session.Path!, inspection.Session.Sha256, token);
            if (!_closed)
                await new SessionArchiveHistoryWindow(reader, token).ShowDialog(this);
        });
    }

    private void Recover(object? sender, RoutedEventArgs e)
        => RecoverConfiguration();

    private async void ImportStrategyProfiles(object? sender, RoutedEventArgs e)
        => await Work(ImportStrategyProfilesAsync);

    private async Task ImportStrategyProfilesAsync(CancellationToken token)
    {
        var inspection = _inspection;
        // Repeats the button's conditions, including the one-import-per-inspection flag. A stale
        // click therefore fails with a message instead of importing twice.
        if (inspection is null || inspection.StrategyProfileCount <= 0 ||
            string.IsNullOrWhiteSpace(_root) || _profilesImported)
            throw new InvalidOperationException(Loc.Text(
                "Replay_Verify_a_bundle_containing_strategy_profiles__c78cdac"));
        var imported = await _bundles.ImportStrategyProfilesAsync(inspection.Directory,
            inspection.ManifestSha256, new SqliteStrategyProfileStore(Path.Combine(
                _root, "strategy-profiles.sqlite")), token);
        // Work's finally then calls UpdateButtons, which disables the import button for the rest
        // of this window.
        _profilesImported = true;
        Loc.BindExpression(ProfileRecoveryLabel, Avalonia.Controls.TextBlock.TextProperty, () =>
            Loc.Format("Replay_Imported_0_Reload_the_profile_list_in_Strateg_62e30bb",
                Count(imported.Count, "Replay_new_profile_dd96f48")), "Replay_");
        if (!_closed) Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () =>
            Loc.Format("Replay_Imported_0_existing_profiles_are_kept_Reload__1e92c70",
                Count(imported.Count, "Replay_new_strategy_profile_cef8f43")), "Replay_");
    }
    /// <summary>
    /// The check handler can fire before the named controls are assigned, so it does nothing until
    /// RecoverButton exists.
    /// </summary>
    private void RecoveryChanged(object? sender, RoutedEventArgs e)
    { if (RecoverButton != null) UpdateButtons(); }
    private void Cancel(object? sender, RoutedEventArgs e) => _operation?.Cancel();
    /// <summary>
    /// Retention receives the inspected bundle's directory, or an empty list when nothing has been
    /// verified.
    /// </summary>
    private async void OpenRetention(object? sender, RoutedEventArgs e)
        => await Work(async _ =>
        {
            if (!_closed)
                await new BackupRetentionWindow(_root,
                    _inspection is null ? Array.Empty<string>() : new[] { _inspection.Directory })
                    .ShowDialog(this);
        });

    /// <summary>
    /// Returns without doing anything if an operation is already running or the window has closed.
    /// The token is linked to the controller's cancellation, so cancelling the session also stops
    /// this action. Exception messages go to the status line instead of propagating out of the
    /// async void handlers.
    /// </summary>
    private async Task Work(Func<CancellationToken, Task> action)
    {
        if (_operation is not null || _closed) return;
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(
            _controller?.Cancellation ?? CancellationToken.None);
        try
        {
            _operation = operation;
            UpdateButtons();
            await action(operation.Token);
        }
        catch (OperationCanceledException)
        {
            if (!_closed) Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () =>
                Loc.Text("Replay_Operation_cancelled_Previously_verified_data__9a89795"), "Replay_");
        }
        catch (Exception exception)
        {
            if (!_closed)
                ReplayLocalization.BindText(StatusLabel, TextBlock.TextProperty,
                    ReplayLocalization.Text(exception.Message));
        }
        finally
        {
            // Cleared before UpdateButtons so the controls see the idle state. A deferred close
            // happens only after this cleanup.
            _operation = null;
            if (!_closed)
            {
                UpdateButtons();
                if (_closeRequested) Close();
            }
        }
    }

    /// <summary>
    /// Every control is enabled only when idle. Actions that read a bundle also need an inspection,
    /// and the recovery controls need a controller.
    /// </summary>
    private void UpdateButtons()
    {
        UpdateLegacySourceButtons();
        var idle = _operation is null && !_closed;
        CreateButton.IsEnabled = idle && _controller is not null;
        OpenButton.IsEnabled = idle;
        CancelButton.IsEnabled = !idle && !_closed;
        RetentionButton.IsEnabled = idle && !string.IsNullOrWhiteSpace(_root);
        CampaignsButton.IsEnabled = idle && _inspection?.CampaignCount > 0;
        HistoryButton.IsEnabled = idle && _inspection is not null;
        ReplayButton.IsEnabled = idle && _inspection?.Recordings is not null;
        RecoveryConfirmed.IsEnabled = idle && _inspection is not null && _controller is not null && !_recovered;
        ImportProfilesButton.IsEnabled = idle && !string.IsNullOrWhiteSpace(_root)
            && _inspection?.StrategyProfileCount > 0 && !_profilesImported;
        // Recover and restore-positions also require their confirmation checkbox to be ticked, so
        // each step needs two separate clicks.
        RecoverButton.IsEnabled = RecoveryConfirmed.IsEnabled
            && RecoveryConfirmed.IsChecked == true;
        PositionSourceInput.IsEnabled = idle && _inspection is not null;
        PositionsConfirmed.IsEnabled = idle && _inspection is not null
            && PositionSourceInput.SelectedItem is PositionSourceChoice
            && _controller?.RecoverWindowPositions is not null && !_positionsRecovered;
        RestorePositionsButton.IsEnabled = PositionsConfirmed.IsEnabled
            && PositionsConfirmed.IsChecked == true;
    }
}
