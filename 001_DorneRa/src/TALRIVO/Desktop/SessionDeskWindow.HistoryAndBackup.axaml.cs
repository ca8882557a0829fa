/*
 * Drives the session desk window's preset, history and backup panels, each handler working through
 * the controller and its store and then reloading or refreshing the lists. Most handlers run
 * inside PerformAsync, whose _busy flag drops a second action while one is running and which
 * reports failures in StatusLabel. Backup handlers add BackupWorkAsync, which keeps a linked
 * cancellation source in _backupWork so CancelBackup can stop the work, and resets the recovery
 * buttons when the work ends. Recovery needs OpenBackup and InspectBackupAsync to set _backup and
 * _backupRevision first, then the confirmation box checked; RecoverBackupAsync clears _backup
 * after it runs.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using TALRIVO.Application;
using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.Persistence;
using System.Linq;
using System.Text.Json;

namespace TALRIVO.Desktop;

public partial class SessionDeskWindow : Window
{
    /// <summary>
    /// Rebuilds the summary and tooltip on every selection change. With no preset selected it shows
    /// the prompt, and the review calls above receive null.
    /// </summary>
    private void PresetSelected(object? sender, SelectionChangedEventArgs e)
    {
        ReviewPresetPositions(PresetsList.SelectedItem as WorkspacePreset);
        // Enabled only when the captured quote card sets hold an FR or a US capture; a missing
        // preset or capture gives false.
        ReviewPresetQuoteSetsButton.IsEnabled = (PresetsList.SelectedItem as WorkspacePreset)?.Layout.Window.QuoteCardSets is { } capture && (capture.FR is not null || capture.US is not null);
        if (PresetsList.SelectedItem is not WorkspacePreset preset) { PresetDescription.Text = "Select a preset or save the current workspace."; return; }
        PresetNameInput.Text = preset.Name;
        PresetDescription.Text = $"{preset.Instruments.Count} instruments · saved {preset.SavedAtUtc:yyyy-MM-dd HH:mm} UTC";
        if (preset.LegacyContracts is { } legacy)
        {
            // Lists at most ten selected rows, e.g. 12 rows show ten and then "…". Each row is the
            // stock, its group in parentheses when non-empty, then the chosen expiry and exchange
            // with "IB identified" when ConId is positive and "lookup" otherwise.
            PresetDescription.Text += $"\nImported from a verified legacy Contracts copy: {legacy.SelectedRows.Count} selected contracts, {legacy.AvailableRows} available rows retained in the source.\n" + string.Join(", ", legacy.SelectedRows.Take(10).Select(row => row.Stock + (row.Group.Length > 0 ? " (" + row.Group + ")" : "") + (row.FutureChoice is { } choice ? " · " + choice.ChosenExpiry + " · " + choice.ChosenExchange + (choice.ConId > 0 ? " · IB identified" : " · lookup") : ""))) + (legacy.SelectedRows.Count > 10 ? "…" : "") + "\nConnected application verifies broker identities before changing the universe. Offline application waits for verification at the next connection.";
            ToolTip.SetTip(PresetDescription, "Source copy " + legacy.SourceCopyId + "\nSHA-256 " + legacy.SourceSha256);
        }
        else ToolTip.SetTip(PresetDescription, null);
        // Runs after the Contracts block, so when a preset has both legacy sources this tooltip
        // replaces the Contracts tooltip.
        if (preset.LegacyParameters is { } parameters)
        {
            PresetDescription.Text += $"\nLegacy Parameters: {parameters.Rows.Count(row => row.Disposition == "Mapped")} mapped rows · {parameters.Rows.Count(row => row.Disposition == "Preserved")} preserved in source. The preset uses the desk captured at review; inspect its instruments before applying.";
            // The tooltip lists only Mapped rows, capped at 100, each described through
            // LegacyParameterReviewWindow.DescribeTarget.
            ToolTip.SetTip(PresetDescription, "Parameters source copy " + parameters.SourceCopyId + "\nSHA-256 " + parameters.SourceSha256 + "\n" + string.Join("\n", parameters.Rows.Where(row => row.Disposition == "Mapped").Take(100).Select(row => row.Parameter + " → " + LegacyParameterReviewWindow.DescribeTarget(preset, row.Target) + ": " + row.Before + " → " + row.After)));
        }
    }

    private async void CapturePreset(object? sender, RoutedEventArgs e) => await SavePresetAsync(false);
    private async void ReplacePreset(object? sender, RoutedEventArgs e) => await SavePresetAsync(true);

    /// <summary>
    /// The replace flag decides the id passed to capture: the selected preset's id when replacing,
    /// null otherwise. A null name becomes an empty string after the trim fallback.
    /// </summary>
    private async Task SavePresetAsync(bool replace)
    {
        await PerformAsync(async () =>
        {
            if (_controller is null) return;
            // Checked before capture so a replace with nothing selected fails with a status
            // message rather than at target!.
            if (replace && PresetsList.SelectedItem is not WorkspacePreset)
                throw new InvalidOperationException("Select a preset to replace.");
            var target = PresetsList.SelectedItem as WorkspacePreset;
            var preset = await _controller.CapturePresetAsync(PresetNameInput.Text?.Trim() ?? "",
                replace ? target!.Id : null);
            await _controller.Store.SavePresetAsync(preset, _controller.Cancellation);
            await _controller.Store.AppendEventAsync(new DeskEvent
            {
                Category = DeskEventCategory.Operator,
                Source = "Presets",
                Message = "Saved workspace preset: " + preset.Name
            }, _controller.Cancellation);
            // Reloading replaces the list items, so the saved preset is found again by Id. First
            // throws if it is missing, and PerformAsync shows that as the status.
            await ReloadAsync();
            PresetsList.SelectedItem = PresetsList.Items.OfType<WorkspacePreset>()
                .First(item => item.Id == preset.Id);
            StatusLabel.Text = "Preset saved.";
        });
    }

    private async void ApplyPreset(object? sender, RoutedEventArgs e)
    {
        await PerformAsync(async () =>
        {
            if (_controller is null || PresetsList.SelectedItem is not WorkspacePreset preset) return;
            await _controller.ApplyPresetAsync(preset);
            await RefreshHistoryAsync();
            StatusLabel.Text = "Preset execution finished. Check Execution history for the result.";
        });
    }

    private async void DeletePreset(object? sender, RoutedEventArgs e)
    {
        await PerformAsync(async () =>
        {
            if (_controller is null || PresetsList.SelectedItem is not WorkspacePreset preset) return;
            await _controller.Store.DeletePresetAsync(preset.Id, _controller.Cancellation);
            await ReloadAsync();
            StatusLabel.Text = "Preset deleted.";
        });
    }

    private async void EventFilterChanged(object? sender, RoutedEventArgs e)
    {
        if (_ready) await RefreshHistoryAsync();
    }

    /// <summary>
    /// _refreshing drops overlapping refreshes, since the filter handler and other actions can call
    /// this while a refresh is still awaiting the store.
    /// </summary>
    private async Task RefreshHistoryAsync()
    {
        if (_controller is null || _refreshing || _closed) return;
        _refreshing = true;
        try
        {
            // A selected item that does not parse as a DeskEventCategory becomes null, which is
            // passed to the store in place of a category.
            var category = Enum.TryParse<DeskEventCategory>(CategoryInput.SelectedItem as string,
                out var parsed) ? parsed : (DeskEventCategory?)null;
            // Reads at most 500 events and 200 runs. _events keeps the event list for the export
            // snapshot.
            var events = await _controller.Store.ReadEventsAsync(SearchInput.Text ?? "", category,
                500, _controller.Cancellation);
            _events = events;
            var runs = await _controller.Store.ReadRunsAsync(200, _controller.Cancellation);
            var plan = await _controller.Store.LoadPlanAsync(_controller.Cancellation);
            // The window may close during the awaits above, so controls are left alone once
            // _closed is set.
            if (_closed) return;
            RefreshOverview(plan, runs);
            EventsList.ItemsSource = _events.Select(item =>
                $"{item.TimestampUtc:yyyy-MM-dd HH:mm:ss} UTC · {item.Category} · {item.Level}\n{item.Message}").ToArray();
            // The selected run's Id is taken before ItemsSource is replaced, then matched against
            // the new choices. If that run is gone, FirstOrDefault yields null and the selection
            // clears.
            var selectedRun = (RunsList.SelectedItem as RunChoice)?.Run.Id;
            var runChoices = runs.Select(run => new RunChoice(run)).ToArray();
            RunsList.ItemsSource = runChoices;
            RunsList.SelectedItem = runChoices.FirstOrDefault(r => r.Run.Id == selectedRun);
            // Called directly so the backup button follows the selection set in code.
            RunSelected(null, null);
            if (_ready) Preview();
            // A controller error, when present, overrides any status set earlier in the refresh.
            if (_controller.LastError.Length > 0) StatusLabel.Text = _controller.LastError;
        }
        catch (OperationCanceledException) { return; }
        catch (Exception exception)
        {
            StatusLabel.Text = exception.Message;
        }
        finally { _refreshing = false; }
    }

    /// <summary>
    /// The backup button needs both a workstation root and a selected run that carries a
    /// BackupResult. The handler does nothing while the button field is null.
    /// </summary>
    private void RunSelected(object? sender, SelectionChangedEventArgs? e)
    {
        if (OpenScheduledBackupButton is not null)
            OpenScheduledBackupButton.IsEnabled = _controller?.WorkstationRoot is not null
                && (RunsList.SelectedItem as RunChoice)?.Run.BackupResult is not null;
    }

    private async void OpenScheduledBackup(object? sender, RoutedEventArgs e)
    {
        await PerformAsync(async () =>
        {
            // Returns quietly unless there is a root and the selected run has a backup receipt.
            if (_controller?.WorkstationRoot is not { } root || RunsList.SelectedItem is not RunChoice
                { Run.BackupResult: { } receipt })
                return;
            var backup = new WorkstationBackupWindow(root, _controller);
            await backup.LoadReceiptAsync(receipt, _controller.Cancellation);
            // The receipt loads before the dialog opens. The dialog and the reload are skipped if
            // the window closed in between.
            if (!_closed) await backup.ShowDialog(this);
            if (!_closed) await ReloadAsync();
        });
    }

    private async void BrowseBackupParent(object? sender, RoutedEventArgs e)
    {
        await PerformAsync(async () =>
        {
            var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = "Choose a parent folder for scheduled workstation backups",
                AllowMultiple = false
            });
            // An empty selection leaves the field unchanged. A folder with no local path raises an
            // IOException, which PerformAsync shows.
            if (folders.Count > 0 && !_closed)
                BackupParentInput.Text = folders[0].TryGetLocalPath()
                    ?? throw new IOException("Choose a local backup folder.");
        });
    }

    private void CancelCurrent(object? sender, RoutedEventArgs e)
    {
        // The status text is set whether or not anything was running, and also when there is no
        // controller.
        _controller?.Scheduler.CancelCurrent();
        StatusLabel.Text = "Cancellation requested for the running action.";
    }

    private async void AddNote(object? sender, RoutedEventArgs e)
    {
        await PerformAsync(async () =>
        {
            // Empty or whitespace-only notes are ignored. The stored message is trimmed, and the
            // input clears only after the append succeeds.
            if (_controller is null || string.IsNullOrWhiteSpace(NoteInput.Text)) return;
            await _controller.Store.AppendEventAsync(new DeskEvent
            {
                Category = DeskEventCategory.Operator,
                Source = "Operator",
                Message = NoteInput.Text.Trim()
            }, _controller.Cancellation);
            NoteInput.Text = "";
            await RefreshHistoryAsync();
        });
    }

    private async void ExportEvents(object? sender, RoutedEventArgs e)
    {
        await PerformAsync(async () =>
        {
            // The snapshot is taken before the picker opens, so the file holds the events visible
            // when the button was pressed, even if a refresh runs meanwhile.
            var (json, count) = CaptureEventExport();
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Export visible events",
                SuggestedFileName = "dornera-events.json",
                DefaultExtension = "json"
            });
            if (file is null) return;
            var destination = file.TryGetLocalPath()
                ?? throw new IOException("Choose a local export destination.");
            // Uses _exportLifetime's token, not the controller's cancellation.
            await PublishEventsAsync(destination, json, _exportLifetime.Token);
            StatusLabel.Text = $"Exported {count} visible events.";
        });
    }

    /// <summary>
    /// The copy means the serialized events and the reported count come from the same array. The
    /// events are wrapped in an object with schema 1.
    /// </summary>
    private (byte[] Json, int Count) CaptureEventExport()
    {
        var snapshot = _events.ToArray();
        var json = JsonSerializer.SerializeToUtf8Bytes(
            new { schema = 1, events = snapshot },
            new JsonSerializerOptions { WriteIndented = true });
        return (json, snapshot.Length);
    }

    /// <summary>
    /// Passes the SQLite store's file path as the single extra path when that store is in use, and
    /// an empty list otherwise.
    /// </summary>
    private Task PublishEventsAsync(string path, byte[] json, CancellationToken token)
        => SnapshotFileExport.PublishAsync(
            path,
            ".json",
            (output, cancellation) => output.WriteAsync(json, cancellation).AsTask(),
            _controller?.Store is SqliteSessionPlanStore store
                ? [store.FilePath]
                : [],
            cancellation: token);

    /// <summary>
    /// Returns without running the action when another is in progress or the window is closed.
    /// _busy is cleared in finally, so a failed action does not block later ones.
    /// </summary>
    private async Task PerformAsync(Func<Task> action)
    {
        if (_busy || _closed) return;
        _busy = true;
        try { await action(); }
        catch (OperationCanceledException) { StatusLabel.Text = "Operation cancelled."; }
        catch (Exception exception) { StatusLabel.Text = exception.Message; }
        finally { _busy = false; }
    }

    /// <summary>
    /// Throws when the controller is null or uses another store type. Callers inside PerformAsync
    /// show the message as the status.
    /// </summary>
    private SqliteSessionPlanStore BackupStore =>
        _controller?.Store as SqliteSessionPlanStore
        ?? throw new InvalidOperationException("Session backups require the local SQLite store.");

    /// <summary>
    /// The linked source stops on either controller cancellation or CancelBackup. Both recovery
    /// buttons stay disabled while the action runs.
    /// </summary>
    private async Task BackupWorkAsync(Func<CancellationToken, Task> action)
    {
        await PerformAsync(async () =>
        {
            using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_controller!.Cancellation);
            try
            {
                _backupWork = cancellation;
                RecoverButton.IsEnabled = BrowseHistoryButton.IsEnabled = false;
                await action(cancellation.Token);
            }
            finally { _backupWork = null; UpdateRecoveryButton(); }
        });
    }

    private async void SaveBackup(object? sender, RoutedEventArgs e)
    {
        await BackupWorkAsync(async token =>
        {
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Save complete session desk backup",
                SuggestedFileName = "dornera-session-backup.sqlite",
                DefaultExtension = "sqlite"
            });
            if (file is null) return;
            // The picker takes no token, so a cancellation requested while it was open is checked
            // here before any work starts.
            token.ThrowIfCancellationRequested();
            var path = file.TryGetLocalPath()
                ?? throw new InvalidOperationException("Choose a local backup destination.");
            // Captures the current workspace as a preset named with the UTC time in yyyy-MM-dd
            // HH:mm form, and sends it with the archive.
            var workspace = await _controller!.CapturePresetAsync(
                "Workspace at backup " + DateTimeOffset.UtcNow.ToString("yyyy-MM-dd HH:mm"), null);
            StatusLabel.Text = "Copying and verifying the complete session desk…";
            await BackupStore.ExportArchiveAsync(path, workspace, BuildIdentity.Version, true,
                token);
            if (!_closed) StatusLabel.Text = "Complete session backup verified and published.";
        });
    }

    private async void OpenBackup(object? sender, RoutedEventArgs e)
    {
        await BackupWorkAsync(async token =>
        {
            // The previous verified backup is dropped before the picker opens, so cancelling the
            // picker leaves nothing to recover.
            _backup = null;
            RecoveryConfirmed.IsChecked = false;
            var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Open and verify session backup",
                AllowMultiple = false
            });
            if (files.Count == 0) return;
            var path = files[0].TryGetLocalPath()
                ?? throw new InvalidOperationException("Choose a local session backup.");
            await InspectBackupAsync(path, token);
        });
    }

    private async Task InspectBackupAsync(string path, CancellationToken token)
    {
        // Resetting first keeps the recover buttons disabled while verification runs and if it
        // fails.
        _backup = null;
        RecoveryConfirmed.IsChecked = false;
        UpdateRecoveryButton();
        BackupPreview.Text = "Verifying every saved event and execution…";
        // Archive inspection runs on the thread pool. The current plan revision is read afterwards
        // and kept for RecoverBackupAsync.
        var result = await Task.Run(() => SqliteSessionPlanStore.InspectArchiveAsync(path, token), token);
        var plan = await BackupStore.LoadPlanAsync(token);
        if (_closed) return;
        _backup = result;
        _backupRevision = plan.Revision;
        // The preset count includes the captured workspace, e.g. 3 saved presets give 4 copies.
        BackupPreview.Text = $"""
Verified session backup · DorneRa {result.ProductVersion}
Captured {result.CapturedUtc:yyyy-MM-dd HH:mm:ss} UTC
{result.Events:N0} events · {result.Runs:N0} executions · {result.Plan.Tasks.Count} tasks · {result.Presets.Count} saved presets
Current workspace: {result.CurrentWorkspace.Name} ({result.CurrentWorkspace.Instruments.Count} instruments)

Recovery adds {result.Plan.Tasks.Count} disabled task copies and {result.Presets.Count + 1} preset copies, including the captured workspace.
Historical executions and events remain in this backup; they are not inserted into the active scheduler. Paper closure targets must be selected and acknowledged again. Backup destinations must be selected again.

Tasks:
{string.Join('\n', result.Plan.Tasks.Select(t => $"• {t.Name} · {t.Action}"))}

Presets:
{string.Join('\n', result.Presets.Select(p => $"• {p.Name} · {p.Instruments.Count} instruments"))}

SHA-256 {result.Sha256}
""";
        StatusLabel.Text = "Backup verified. Review its contents before recovering configuration copies.";
    }

    private void RecoveryChanged(object? sender, RoutedEventArgs? e) => UpdateRecoveryButton();

    /// <summary>
    /// Browsing needs an open window, no backup work running and a verified backup. Recovering also
    /// needs the box checked; IsChecked is nullable, so only true counts.
    /// </summary>
    private void UpdateRecoveryButton()
    {
        var available = !_closed && _backupWork is null && _backup is not null;
        BrowseHistoryButton.IsEnabled = available;
        RecoverButton.IsEnabled = available && RecoveryConfirmed.IsChecked == true;
    }

    private async void BrowseArchivedHistory(object? sender, RoutedEventArgs e)
    {
        await BackupWorkAsync(async token =>
        {
            var backup = _backup ?? throw new InvalidOperationException("Open and verify a backup first.");
            // await using disposes the reader once the dialog closes or the open fails.
            await using var reader = await SessionArchiveHistoryReader.OpenAsync(
                backup.Path, backup.Sha256, token);
            if (!_closed) await new SessionArchiveHistoryWindow(reader, token).ShowDialog(this);
        });
    }

    private async void RecoverBackup(object? sender, RoutedEventArgs e)
        => await BackupWorkAsync(RecoverBackupAsync);

    /// <summary>
    /// Confirmation is checked again because this method does not depend on the button state. The
    /// revision read at inspection is passed to the store with the archive path and hash.
    /// </summary>
    private async Task RecoverBackupAsync(CancellationToken token)
    {
        var backup = _backup ?? throw new InvalidOperationException("Open and verify a backup first.");
        if (RecoveryConfirmed.IsChecked != true)
            throw new InvalidOperationException("Confirm recovery of configuration copies first.");
        var recovered = await Task.Run(() => BackupStore.RecoverArchiveConfigurationAsync(
            backup.Path, backup.Sha256, _backupRevision, token), token);
        // Clearing _backup and the checkbox means the archive must be opened and verified again
        // before another recovery; BackupWorkAsync then refreshes the buttons.
        _backup = null;
        RecoveryConfirmed.IsChecked = false;
        if (_closed) return;
        await ReloadAsync();
        StatusLabel.Text = $"Recovered {recovered.Tasks} disabled tasks requiring review and {recovered.Presets} preset copies. Select a task, review its settings and save it before running.";
    }

    /// <summary>
    /// Does nothing when no backup work is running.
    /// </summary>
    private void CancelBackup(object? sender, RoutedEventArgs e) => _backupWork?.Cancel();
}
