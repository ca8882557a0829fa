/*
 * Loads and shows the session desk's event history, run list, plan overview and clocks, and
 * handles the note, export, backup and recovery buttons. RefreshHistoryAsync reads events, runs
 * and the plan from the controller's store and merges in the executor's runs. It then passes the
 * plan and runs to RefreshOverview, which builds the task readout and redraws the desk clock. Most
 * user actions go through PerformAsync, whose _busy flag lets only one run at a time and whose
 * handlers put any error into StatusLabel. The backup handlers go through BackupWorkAsync instead,
 * and every step checks _closed before touching controls after an await.
 */
using System.IO;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Commercial;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class SessionDeskWindow : Window
{
    /// <summary>
    /// A call that arrives while a refresh is still running returns at once and is not queued. It
    /// also returns when there is no controller or the window is closed.
    /// </summary>
    private async Task RefreshHistoryAsync()
    {
        if (_controller is null || _refreshing || _closed) return;
        _refreshing = true;
        // Cancellation is ignored silently and other errors go to StatusLabel. The finally block
        // always clears _refreshing, so a failed refresh does not block later ones.
        try
        {
            // A selection that is not a string, or that does not parse as a DeskEventCategory,
            // sends null to the store instead of a category.
            var category = CategoryInput.SelectedItem is string raw && Enum.TryParse<DeskEventCategory>(raw, out var parsed) ? parsed : (DeskEventCategory?)null;
            // Reads at most 500 events matching the search box, and a null search text becomes an
            // empty string.
            _events = await _controller.Store.ReadEventsAsync(SearchInput.Text ?? "", category, 500, _controller.Cancellation);
            var localRuns = await _controller.Store.ReadRunsAsync(200, _controller.Cancellation);
            var executorRuns = _controller.Cloud?.ExecutorRuns ?? [];
            var executorName = _controller.Cloud?.ExecutorName;
            // Executor runs win over local runs with the same Id. For example, executor [A] and
            // local [A, B] give executor A plus local B, sorted newest PlannedUtc first.
            var runs = executorRuns.Concat(localRuns.Where(run => executorRuns.All(remote => remote.Id != run.Id)))
                .OrderByDescending(run => run.PlannedUtc).ToArray();
            // Holds the executor run Ids so the run list can label those rows with the executor
            // name, while local rows get null.
            var remoteIds = executorRuns.Select(run => run.Id).ToHashSet(StringComparer.Ordinal);
            var plan = await _controller.Store.LoadPlanAsync(_controller.Cancellation);
            // The window may close during the awaits above, so no control is touched after that.
            if (_closed) return;
            RefreshOverview(plan, runs);
            EventsList.ItemsSource = _events.Select(item => Loc.Format(
                "Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_f48d318",
                item.TimestampUtc, item.Category, item.Level, ReplayLocalization.Text(item.Message))).ToArray();
            // The selected run Id is saved before ItemsSource is replaced, then restored by Id. If
            // that run is gone, the selection becomes null.
            var selectedRun = (RunsList.SelectedItem as RunChoice)?.Run.Id;
            var choices = runs.Select(run => new RunChoice(run, remoteIds.Contains(run.Id) ? executorName : null)).ToArray();
            RunsList.ItemsSource = choices;
            RunsList.SelectedItem = choices.FirstOrDefault(r => r.Run.Id == selectedRun);
            // Called directly so the backup button matches the restored selection; the method
            // never reads its arguments.
            RunSelected(null, null!);
            if (_ready) Preview();
            // StatusLabel shows the controller's last error only when it is non-empty.
            if (_controller.LastError.Length > 0) ReplayLocalization.BindText(StatusLabel, TextBlock.TextProperty, _controller.LastError);
        }
        catch (OperationCanceledException) { }
        catch (Exception error) { ReplayLocalization.BindText(StatusLabel, TextBlock.TextProperty, ReplayLocalization.Text(error.Message)); }
        finally { _refreshing = false; }
    }

    private void RunSelected(object? sender, SelectionChangedEventArgs e)
    {
        // The button is enabled only with a workstation root and a selected run that has a backup
        // result.
        if (OpenScheduledBackupButton is not null)
            OpenScheduledBackupButton.IsEnabled = _controller?.WorkstationRoot is not null
                && (RunsList.SelectedItem as RunChoice)?.Run.BackupResult is not null;
    }

    private async void OpenScheduledBackup(object? sender, RoutedEventArgs e)
    {
        await PerformAsync(async () =>
        {
            // The same conditions are checked again here, because the selection may have changed
            // after the button was enabled.
            if (_controller?.WorkstationRoot is not { } root
                || (RunsList.SelectedItem as RunChoice)?.Run.BackupResult is not { } receipt) return;
            var window = new WorkstationBackupWindow(root, _controller);
            await window.PreviewReceiptAsync(receipt, _controller.Cancellation);
            // Each step after an await checks _closed again, because the window can close while
            // the receipt preview runs.
            if (!_closed) await window.ShowDialog(this);
            if (!_closed) await ReloadAsync();
        });
    }

    private async void BrowseBackupParent(object? sender, RoutedEventArgs e)
    {
        await PerformAsync(async () =>
        {
            var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = Loc.Text("Replay_Choose_a_parent_folder_for_scheduled_workstat_395a16f"), AllowMultiple = false
            });
            // A cancelled picker returns an empty list. A folder with no local path throws, and
            // PerformAsync shows that message in the status label.
            if (folders.Count > 0 && !_closed)
                BackupParentInput.Text = folders[0].TryGetLocalPath() ?? throw new IOException(
                    Loc.Text("Replay_Choose_a_local_backup_folder_110334b"));
        });
    }

    /// <summary>
    /// This only asks the scheduler to cancel. The status text is set whether or not anything was
    /// running.
    /// </summary>
    private void CancelCurrent(object? sender, RoutedEventArgs e) { _controller?.Scheduler.CancelCurrent(); Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Cancellation_requested_for_the_running_action_d2caa10")); }

    private async void AddNote(object? sender, RoutedEventArgs e)
    {
        await PerformAsync(async () =>
        {
            // Blank or whitespace-only notes are ignored, and the stored message is trimmed.
            if (_controller is null || string.IsNullOrWhiteSpace(NoteInput.Text)) return;
            await _controller.Store.AppendEventAsync(new DeskEvent { Category = DeskEventCategory.Operator, Source = "Operator", Message = NoteInput.Text.Trim() }, _controller.Cancellation);
            NoteInput.Text = "";
            // RefreshHistoryAsync has its own _refreshing guard. If a refresh is already running,
            // this call returns and the new note appears at the next refresh.
            await RefreshHistoryAsync();
        });
    }

    private async void ExportEvents(object? sender, RoutedEventArgs e)
    {
        await PerformAsync(async () =>
        {
            // The events are captured before the picker is awaited. The file therefore holds what
            // was visible when the button was pressed, even if a refresh replaces _events in the
            // meantime.
            var (json, count) = CaptureEventExport();
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions { Title = Loc.Text("Replay_Export_visible_events_72e966f"), SuggestedFileName = "dornera-events.json", DefaultExtension = "json" });
            if (file is null) return;
            await PublishEventsAsync(file.TryGetLocalPath() ?? throw new IOException(
                Loc.Text("Replay_Choose_a_local_export_destination_9377b81")),
                json, _exportLifetime.Token);
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
                () => Loc.Format("Replay_Exported_0_visible_events_e9c9d64", count));
        });
    }

    /// <summary>
    /// Writes indented JSON of the form {Version: 1, Events: [...]}, and the count returned is the
    /// length of the same snapshot.
    /// </summary>
    private (byte[] Json, int Count) CaptureEventExport()
    {
        var snapshot = _events.ToArray();
        return (JsonSerializer.SerializeToUtf8Bytes(new { Version = 1, Events = snapshot }, new JsonSerializerOptions { WriteIndented = true }),
            snapshot.Length);
    }

    private Task PublishEventsAsync(string path, byte[] json, CancellationToken token)
    {
        // The SQLite store's file path is passed to PublishAsync as its only sibling path; any
        // other store passes an empty list.
        var siblings = _controller?.Store is SqliteSessionPlanStore sqlite ? [sqlite.FilePath] : Array.Empty<string>();
        return SnapshotFileExport.PublishAsync(
            path, ".json", async (output, cancellation) => await output.WriteAsync(json, cancellation), siblings,
            token: token);
    }

    /// <summary>
    /// Runs one action at a time: while an action runs, or once the window is closed, new actions
    /// are dropped, not queued. Cancellation shows a fixed message, other errors show their own
    /// message, and _busy is always cleared.
    /// </summary>
    private async Task PerformAsync(Func<Task> action)
    {
        if (_busy || _closed) return;
        _busy = true;
        try { await action(); }
        catch (OperationCanceledException) { Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Operation_cancelled_05f9452")); }
        catch (Exception error) { ReplayLocalization.BindText(StatusLabel, TextBlock.TextProperty, ReplayLocalization.Text(error.Message)); }
        finally { _busy = false; }
    }
}

public partial class SessionDeskWindow
{
    /// <summary>
    /// Throws with a localized message when there is no controller or its store is not the SQLite
    /// store.
    /// </summary>
    private SqliteSessionPlanStore BackupStore => _controller?.Store as SqliteSessionPlanStore
        ?? throw new InvalidOperationException(Loc.Text("Replay_Session_backups_require_the_local_SQLite_stor_29fb841"));

    private async void SaveBackup(object? sender, RoutedEventArgs e)
    {
        await BackupWorkAsync(async token =>
        {
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Loc.Text("Replay_Save_complete_session_desk_backup_5dbec95"),
                SuggestedFileName = "dornera-session-backup.sqlite",
                DefaultExtension = "sqlite"
            });
            if (file is null) return;
            // Checked after the picker closes, because the backup work may have been cancelled
            // while the dialog was open.
            token.ThrowIfCancellationRequested();
            var path = file.TryGetLocalPath() ?? throw new InvalidOperationException(
                Loc.Text("Replay_Choose_a_local_backup_destination_e8a4ee8"));
            // The preset name is a localized prefix plus the current UTC time, formatted with a
            // localized pattern.
            var preset = await _controller!.CapturePresetAsync(
                Loc.Text("Replay_Workspace_at_backup_f2957d8") + DateTimeOffset.UtcNow.ToString(Loc.Text("Replay_yyyy_MM_dd_HH_mm_c0c0d69")));
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
                () => Loc.Text("Replay_Copying_and_verifying_the_complete_session_de_1f88ce4"));
            await BackupStore.ExportArchiveAsync(path, preset, BuildIdentity.Version,
                cancellationToken: token);
            // The success message is shown only if the window is still open when export finishes.
            if (!_closed)
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
                    () => Loc.Text("Replay_Complete_session_backup_verified_and_publishe_bba4bb2"));
        });
    }

    private void RecoveryChanged(object? sender, RoutedEventArgs e) => UpdateRecoveryButton();

    private void UpdateRecoveryButton()
    {
        // Both buttons need an open window, no backup work in progress and an opened backup.
        // Recover also needs the confirmation box checked, and an unset IsChecked (null) counts as
        // unchecked.
        var available = !_closed && _backupWork is null && _backup is not null;
        BrowseHistoryButton.IsEnabled = available;
        RecoverButton.IsEnabled = available && RecoveryConfirmed.IsChecked == true;
    }

    private async void BrowseArchivedHistory(object? sender, RoutedEventArgs e)
    {
        await BackupWorkAsync(async token =>
        {
            var archive = _backup ?? throw new InvalidOperationException(Loc.Text("Replay_Open_and_verify_a_backup_first_2c98ca9"));
            // The reader is opened with the backup's path and Sha256. The await using block
            // disposes it after the dialog closes, and also when the window closed and the dialog
            // was skipped.
            var reader = await SessionArchiveHistoryReader.OpenAsync(archive.Path, archive.Sha256, token);
            await using (reader)
                if (!_closed)
                    await new SessionArchiveHistoryWindow(reader, token).ShowDialog(this);
        });
    }

    private async void RecoverBackup(object? sender, RoutedEventArgs e)
        => await BackupWorkAsync(RecoverBackupAsync);
}

public partial class SessionDeskWindow
{
    /// <summary>
    /// Cancels the running backup work if there is any; with none it does nothing.
    /// </summary>
    private void CancelBackup(object? sender, RoutedEventArgs e) => _backupWork?.Cancel();

    // Current wall clock in the workstation timezone; independent of replay playback.
    private void RefreshDeskClock()
    {
        if (_closed) return;
        // Falls back to the computer's local zone when there is no controller or no zone is
        // selected.
        var zone = _controller?.WorkspaceViewModel.SelectedTimeZone?.TimeZone ?? System.TimeZoneInfo.Local;
        // The time is taken once, so both bindings below show the same instant.
        var now = System.TimeZoneInfo.ConvertTime(
            System.DateTimeOffset.UtcNow, zone);
        Loc.BindExpression(DeskClockLabel, TextBlock.TextProperty,
            () => now.ToString(Loc.Text("Replay_yyyy_MM_dd_HH_mm_ss_57d29d2")));
        Loc.BindExpression(DeskClockZoneLabel, TextBlock.TextProperty,
            () => Loc.Format("Replay_Computer_clock_0_UTC_1_zzz_bb3b70e", zone.Id, now));
        // Broker time is only meaningful on an authenticated session.
        Loc.BindExpression(BrokerClockLabel, TextBlock.TextProperty, () =>
        {
            // Broker time is shown only while the broker session is Connected.
            if (_controller?.BrokerSession.State == BrokerConnectionState.Connected)
            {
                var server = _controller.WorkspaceViewModel.SessionServerTimeText;
                // A server time text of "-" or empty means no broker time has arrived yet.
                return server is "-" or ""
                    ? Loc.Text("Replay_Unavailable_awaiting_broker_time_0a1be2f")
                    : _controller.WorkspaceViewModel.SessionServerTimeText;
            }
            return Loc.Text("Replay_Unavailable_broker_disconnected_bfadbc9");
        });
    }

    private void RefreshOverview(SessionPlanDocument plan, System.Collections.Generic.IReadOnlyList<SessionOccurrence> runs)
    {
        // The plan is kept so OpenEditor edits the plan last shown in the overview.
        _overviewPlan = plan;
        // The selected task Id is saved before the list is rebuilt and restored by Id afterwards.
        var selectedId = (OverviewTasksList.SelectedItem as SessionTaskReadout)?.Definition.Id;
        var zone = _controller?.WorkspaceViewModel.SelectedTimeZone?.TimeZone ?? System.TimeZoneInfo.Local;
        // The presets are the WorkspacePreset items currently in PresetsList.
        var readout = SessionPlanReadout.Create(plan, _controller?.Instruments ?? Array.Empty<InstrumentRuntimeState>(),
            runs, System.DateTimeOffset.UtcNow, zone, PresetsList.Items.OfType<WorkspacePreset>().ToArray());
        OverviewTasksList.ItemsSource = readout.Tasks;
        OverviewTasksList.SelectedItem = readout.Tasks.FirstOrDefault(row => row.Definition.Id == selectedId);
        Loc.BindDisplay(TaskSummaryLabel, TextBlock.TextProperty, readout.Summary, "Replay_,Shell_");
        Loc.BindDisplay(HistorySummaryLabel, TextBlock.TextProperty, readout.HistorySummary,
            "Replay_,Shell_");
        EmptyPlanLabel.IsVisible = readout.Tasks.Count == 0;
        Loc.BindExpression(SchedulerStateLabel, TextBlock.TextProperty, () => _controller?.IsRunning == true
            ? Loc.Text("Replay_Scheduler_running_enabled_actions_follow_the__fcb083e")
            : Loc.Text("Replay_Scheduler_stopped_the_times_below_are_preview_38640ac"));
        // The desk clock is redrawn every time the overview refreshes.
        RefreshDeskClock();
    }

    private void OverviewTaskSelected(object? sender, SelectionChangedEventArgs e)
    {
        // The button may not be assigned yet when this handler first fires, so the null check is
        // needed.
        if (EditOverviewTaskButton is not null) EditOverviewTaskButton.IsEnabled = OverviewTasksList.SelectedItem is SessionTaskReadout;
    }
    private void NewOverviewTask(object? sender, RoutedEventArgs e) => OpenEditor(new SessionTaskDefinition());
    private void EditOverviewTask(object? sender, RoutedEventArgs e)
    {
        if (OverviewTasksList.SelectedItem is SessionTaskReadout row) OpenEditor(row.Definition);
    }
    private void OpenEditor(SessionTaskDefinition rule)
    {
        // The editor starts from the overview's plan, so edits made in the editor without a save
        // are replaced by it.
        _plan = _overviewPlan;
        var choices = _plan.Tasks.Select(task => new TaskChoice(task)).ToArray();
        TaskList.ItemsSource = choices;
        // The task list selects the entry whose Id matches the rule, or nothing if none matches.
        TaskList.SelectedItem = choices.FirstOrDefault(choice => choice.Definition.Id == rule.Id);
        Edit(rule);
        DeskTabs.SelectedItem = EditorTab;
    }
    /// <summary>
    /// Runs through PerformAsync, so a reload is dropped while another action is running.
    /// </summary>
    private async void ReloadOverview(object? sender, RoutedEventArgs e) => await PerformAsync(RefreshHistoryAsync);
    private void ShowHistory(object? sender, RoutedEventArgs e) => DeskTabs.SelectedItem = HistoryTab;
}
