/*
 * Handles the replay window's saved-run comparison view, JSON exports of a saved run or a
 * comparison, queuing of backtest campaign cases, verified recording copies, and loading a
 * backtest or a copy before the window is shown. Every export goes through PublishReplayJsonAsync
 * or PublishReplayFileAsync. These reject destinations inside the bundle directory and give
 * AtomicFileExport.PublishAsync a list of protected files. That list is built from the archives
 * the session has used, the bundle library's protected files and each saved run's result and
 * summary files. The two load methods throw if the window is already visible. When they fail, they
 * release the session through DisposeUnshownCopyAsync before rethrowing.
 */
using System.Text.RegularExpressions;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using TALRIVO.Domain;
using Avalonia.Platform.Storage;
using DorneRa.Desktop.Controls;
using Avalonia.Media;
using System.Threading;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
    /// <summary>
    /// Fills the comparison tab from the runs selected as A and B. It first checks both selectors,
    /// then takes the comparison from SelectedComparison and renders status, metric rows, parameter
    /// differences and run notes.
    /// </summary>
    private void RenderComparison()
    {
        // If either selector lacks a saved run, the hint text replaces the status and the grid and
        // both labels are cleared, so stale results from an earlier pair never remain visible.
        if (SavedLeftInput.SelectedItem is not SavedRunChoice left || SavedRightInput.SelectedItem is not SavedRunChoice right)
        {
            ReplayLocalization.SetText(ComparisonStatusLabel, TextBlock.TextProperty, () => DorneRa.Desktop.Localization.Loc.Text("Replay_Save_a_completed_backtest_change_its_paramete_f803946"), "Replay_");
            ComparisonMetrics.ItemsSource = null;
            ComparisonParametersLabel.Text = ComparisonNotesLabel.Text = "";
            return;
        }
        var comparison = SelectedComparison();
        // Comparable runs get a single confirmation line. Non-comparable runs get a warning
        // followed by each issue on its own line.
        ReplayLocalization.SetText(ComparisonStatusLabel, TextBlock.TextProperty, () => comparison.Comparable
            ? DorneRa.Desktop.Localization.Loc.Text("Replay_Same_recorded_inputs_period_currency_capital__05369c4")
            : DorneRa.Desktop.Localization.Loc.Text("Replay_Side_by_side_values_only_differences_are_unav_d0e2435") + string.Join("\n", comparison.Issues), "Replay_");
        // Signal and execution evidence are appended after the status as separate values, so one
        // can match while the other does not.
        ReplayLocalization.AppendText(ComparisonStatusLabel, () => DorneRa.Desktop.Localization.Loc.Format("Replay_Signal_evidence_0_Execution_evidence_1_3ce345d", FormatComparison(comparison.Evidence.SignalsMatch), FormatComparison(comparison.Evidence.ExecutionMatch)));
        // Ordinary metrics and fee metrics share one grid, with fee rows after the others. Left,
        // right and difference are each formatted with the metric's own unit.
        ComparisonMetrics.ItemsSource = (comparison.Metrics.Concat(comparison.FeeMetrics)).Select(metric => new ComparisonRow(
            metric.Name,
            FormatMetric(metric.Left, metric.Unit),
            FormatMetric(metric.Right, metric.Unit),
            FormatMetric(metric.Difference, metric.Unit),
            metric.Unit)).ToArray();
        // Each differing parameter becomes a block "[Category] Parameter", "A: …", "B: …" ending
        // in a newline. Joining the blocks with "\n" therefore leaves a blank line between them.
        // An empty list shows the identical-configuration message instead.
        DorneRa.Desktop.Localization.Loc.BindExpression(ComparisonParametersLabel, TextBlock.TextProperty, () => comparison.Parameters.Count == 0
            ? DorneRa.Desktop.Localization.Loc.Text("Replay_Identical_configuration_and_signal_execution__2423e25")
            : string.Join("\n", comparison.Parameters.Select(item => $"[{item.Category}] {item.Parameter}\nA: {item.Left}\nB: {item.Right}\n")), "Replay_");
        DorneRa.Desktop.Localization.Loc.BindExpression(ComparisonNotesLabel, TextBlock.TextProperty, () => DescribeRun("A", comparison.Left) + "\n\n" + DescribeRun("B", comparison.Right), "Replay_");
    }
    /// <summary>
    /// Exports only run A, the left selector, as the verified result stream copied byte for byte.
    /// The stream is opened before the save dialog and stays open until the copy ends. Cancelling
    /// the dialog writes nothing. The suggested name uses the run id in "N" form, 32 hex digits
    /// without hyphens.
    /// </summary>
    private async void ExportSavedRun(object? sender, RoutedEventArgs e) => await ExecuteAsync(async token =>
    {
        var choice = SavedLeftInput.SelectedItem as SavedRunChoice ?? throw new InvalidOperationException(DorneRa.Desktop.Localization.Loc.Text("Replay_Choose_run_A_first_5f6c1da"));
        await using var input = await choice.Library.OpenVerifiedResultAsync(choice.Run, token);
        if (await StorageProvider.SaveFilePickerAsync(new Avalonia.Platform.Storage.FilePickerSaveOptions
            {
                Title = DorneRa.Desktop.Localization.Loc.Text("Replay_Export_saved_run_A_566e0c3"),
                SuggestedFileName = $"dornera-run-{choice.Run.RunId:N}.json",
                DefaultExtension = "json"
            }) is { } file)
            await PublishReplayFileAsync(file.TryGetLocalPath()
                ?? throw new IOException(DorneRa.Desktop.Localization.Loc.Text("Replay_Choose_a_local_export_destination_9377b81")),
                (stream, cancellation) => input.CopyToAsync(stream, cancellation), token);
    });
    /// <summary>
    /// Writes a JSON document holding the comparison object plus schema version, application
    /// version and a caveat, not the two raw results.
    /// </summary>
    private async void ExportComparison(object? sender, RoutedEventArgs e) => await ExecuteAsync(async token =>
    {
        var comparison = SelectedComparison();
        // These casts assume both selectors hold saved runs, the same condition RenderComparison
        // checks. Both verified results are opened before the save dialog is shown.
        await using var left = await ((SavedRunChoice)SavedLeftInput.SelectedItem!).Library.OpenVerifiedResultAsync(comparison.Left, token);
        await using var right = await ((SavedRunChoice)SavedRightInput.SelectedItem!).Library.OpenVerifiedResultAsync(comparison.Right, token);
        if (await StorageProvider.SaveFilePickerAsync(new Avalonia.Platform.Storage.FilePickerSaveOptions
            {
                Title = DorneRa.Desktop.Localization.Loc.Text("Replay_Export_backtest_comparison_d7d94d9"),
                SuggestedFileName = "dornera-comparison.json",
                DefaultExtension = "json"
            }) is { } file)
            await PublishReplayJsonAsync(file, new
            {
                schemaVersion = 1,
                applicationVersion = BuildIdentity.Version,
                comparison,
                caveat = "Differences are B minus A, only for matching recorded prefixes/order/initial definitions, effective and observed study periods, capital, currency and product version. Signal and execution evidence are reported separately; missing historical evidence stays unavailable. A run without observations is not a performance sample. Missing values stay null. Configuration changes are explicit experiments, not proof of out-of-sample superiority. Positions may remain open. Full saved run exports contain coverage, decisions and execution assumptions."
            }, BacktestRunComparison.JsonOptions, token);
    });
    /// <summary>
    /// Queues the current settings as a campaign case. The body is synchronous and returns a
    /// completed task only to fit ExecuteAsync.
    /// </summary>
    private async void AddCampaignCase(object? sender, RoutedEventArgs e) => await ExecuteAsync(_ =>
    {
        var configuration = CaptureBacktestConfiguration();
        // A blank name defaults to "Case N" with N one past the queue length, so with two cases
        // queued the new one is "Case 3".
        var name = string.IsNullOrWhiteSpace(RunNameInput.Text) ? DorneRa.Desktop.Localization.Loc.Format("Replay_Case_0_0c657a5", _campaignCases.Count + 1) : RunNameInput.Text.Trim();
        // The whole campaign, existing cases plus the new one, goes through
        // BacktestCampaignValidation.Capture before anything is added to the queue.
        var campaign = BacktestCampaignValidation.Capture(new BacktestCampaign
        {
            SchemaVersion = 1,
            Recordings = ["selected-recording"],
            InitialDefinitions = _initialDefinitions,
            Cases = [.. _campaignCases, new BacktestCampaignCase(name, configuration)]
        });
        // The queue stores the last case as returned by Capture, not the locally built instance.
        _campaignCases.Add(campaign.Cases[^1]);
        DorneRa.Desktop.Localization.Loc.BindExpression(CampaignQueueLabel, TextBlock.TextProperty, () => DorneRa.Desktop.Localization.Loc.Format("Replay_0_cases_queued_Edit_the_settings_and_add_anot_d0c9b9f", _campaignCases.Count), "Replay_");
        return Task.CompletedTask;
    });
    /// <summary>
    /// Adds the current archive's expanded paths to the protected export sources. It runs only when
    /// the session archive object has changed, compared by reference. Earlier archives' paths are
    /// never removed, so files from every archive opened in this window stay protected.
    /// </summary>
    private void RememberReplayExportSources()
    {
        if (ReferenceEquals(_session.Archive, _exportSourceArchive))
        {
            return;
        }
        _exportSourceArchive = _session.Archive;
        foreach (var source in ExpandArchivePaths(_exportSourceArchive))
        {
            _observedExportSources.Add(source);
        }
    }
    /// <summary>
    /// Serializes the payload straight into the export stream. A picked file with no local path
    /// raises IOException before anything is written.
    /// </summary>
    private Task PublishReplayJsonAsync(
        IStorageFile file, object payload, JsonSerializerOptions options, CancellationToken token)
    {
        return PublishReplayFileAsync(
            file.TryGetLocalPath() ?? throw new IOException(DorneRa.Desktop.Localization.Loc.Text("Replay_Choose_a_local_export_destination_9377b81")),
            (stream, cancellation) => JsonSerializer.SerializeAsync(
                stream, payload, options, cancellation),
            token);
    }
    /// <summary>
    /// Builds the list of files an export may not overwrite. It joins the observed archive sources,
    /// the bundle library's protected files (none if there is no library) and, for each saved run
    /// listed in selector A, the result.json and summary.json under Directory/RunId("N")/. Only
    /// selector A's items are read.
    /// </summary>
    private string[] GetReplayProtectedFiles()
    {
        RememberReplayExportSources();
        return [.. _observedExportSources
            .Concat(_bundleLibrary?.ProtectedFiles ?? [])
            .Concat(SavedLeftInput.Items.OfType<SavedRunChoice>().SelectMany(
                choice => new[]
                {
                    Path.Combine(choice.Directory, choice.Run.RunId.ToString("N"), "result.json"),
                    Path.Combine(choice.Directory, choice.Run.RunId.ToString("N"), "summary.json")
                }))];
    }
    /// <summary>
    /// Checks the destination against the bundle directory and collects protected files on the
    /// calling thread, since the list reads SavedLeftInput's items. Only then does it move the
    /// publish to the thread pool, with overwrite enabled.
    /// </summary>
    private Task PublishReplayFileAsync(
        string path, Func<Stream, CancellationToken, Task> write, CancellationToken token)
    {
        if (_bundleLibrary is not null)
        {
            AtomicFileExport.ValidateOutsideDirectory(path, _bundleLibrary.BundleDirectory);
        }
        var protectedFiles = GetReplayProtectedFiles();
        return Task.Run(() => AtomicFileExport.PublishAsync(
            path, async (temporary, cancellation) =>
            {
                // PublishAsync chooses the temporary path, and the caller's write callback fills
                // it. The await-using disposes the stream, flushing it, before the callback
                // returns.
                await using var output = File.Create(temporary);
                await write(output, cancellation);
            }, protectedFiles, overwrite: true, token), token);
    }

    /// <summary>Loads a sealed backtest archive inside the application shell.</summary>
    /// <param name="recording">Loadable descriptor whose QualityMessage must be displayed before start.</param>
    /// <param name="sessionPlan">Immutable setup-owned backtest plan, or null for a direct backtest replay.</param>
    /// <param name="token">Cancellation token linked to shell shutdown.</param>
    internal async Task LoadBacktestBeforeShowingAsync(
        ReplayArchiveDescriptor recording, ReplaySessionPlan? sessionPlan, CancellationToken token)
    {
        // Loading must finish before the viewer is shown, so a visible window is refused.
        if (IsVisible)
        {
            throw new InvalidOperationException(DorneRa.Desktop.Localization.Loc.Text("Replay_Initialize_the_backtest_recording_before_show_2321cee"));
        }
        try
        {
            // The session plan is validated before any recording work starts, so an invalid plan
            // loads nothing.
            if (sessionPlan is not null)
            {
                ReplayRecoverySessionPlanResolver.Validate(sessionPlan);
            }
            await Task.Run(() => _session.LoadDescriptorAsync(recording, token), token);
            // The plan is stored only after the descriptor has loaded successfully.
            _backtestSessionPlan = sessionPlan;
            await LoadBacktestChoicesAsync(token);
            // Backtest must start from the sealed recording head; position at its first event before exposing controls.
            await Task.Run(() => _session.SeekAsync(recording.StartUtc, token), token);
            // Labels are filled only after loading and seeking have succeeded, so a failed start
            // never shows a half-initialized header.
            FileLabel!.Text = Path.GetFileName(recording.Path);
            ReplayLocalization.BindText(QualityLabel!, TextBlock.TextProperty, recording.QualityMessage);
            BacktestSessionPlanLabel!.IsVisible = sessionPlan is not null;
            DorneRa.Desktop.Localization.Loc.BindExpression(BacktestSessionPlanLabel, TextBlock.TextProperty, () => sessionPlan is null
                ? ""
                : DorneRa.Desktop.Localization.Loc.Format("Replay_Reviewed_session_plan_0_Study_bounds_remain_e_bccd646", sessionPlan.PlanId), "Replay_");
            _focusedBacktest = true;
            MainTabs!.SelectedIndex = 4;
            UpdateBacktestPresentation();
            Refresh();
        }
        catch
        {
            // Any failure stops projection and refresh and disposes the session, then rethrows the
            // original exception to the caller.
            await DisposeUnshownCopyAsync();
            throw;
        }
    }

    /// <summary>
    /// Reads the entire archive on the thread pool to find which instruments the backtest can
    /// offer. Definitions start from the initial set and are replaced by any definition found in
    /// the recording, keyed by StableKey without regard to case. Only instruments whose key appears
    /// as some item's InstrumentKey are kept, sorted by display symbol. Example: initial AAA and
    /// BBB with events only for "bbb" yields just BBB.
    /// </summary>
    private async Task LoadBacktestChoicesAsync(CancellationToken token)
    {
        var recording = _session.Archive
            ?? throw new InvalidOperationException(DorneRa.Desktop.Localization.Loc.Text("Replay_Open_a_recording_first_831a17d"));
        _backtestInstruments = (await Task.Run(async () =>
        {
            // Duplicate stable keys among the initial definitions, including keys differing only
            // in case, make ToDictionary throw.
            var definitions = _initialDefinitions.ToDictionary(item => item.Instrument.StableKey, item => item.Instrument, StringComparer.OrdinalIgnoreCase);
            var recordedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            await foreach (var item in _archive.ReadAsync(recording, token))
            {
                if (!string.IsNullOrWhiteSpace(item.InstrumentKey)) recordedKeys.Add(item.InstrumentKey);
                if (item.Definition is { } definition) definitions[definition.Instrument.StableKey] = definition.Instrument;
            }
            return definitions
                .Where(item => recordedKeys.Contains(item.Key))
                .Select(item => item.Value)
                .OrderBy(item => item.DisplaySymbol, StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }, token));
        _choiceSignature = "";
        SetChoices(_session.Snapshot.Instruments.Select(item => item.Instrument).ToArray());
    }

    /// <summary>Opens a fully verified movable copy before the main window exposes this viewer.</summary>
    internal async Task LoadVerifiedCopyBeforeShowingAsync(string directory, CancellationToken token)
    {
        // Same visibility rule as the backtest load: the copy must be opened before the viewer is
        // shown.
        if (IsVisible)
        {
            throw new InvalidOperationException(DorneRa.Desktop.Localization.Loc.Text("Replay_Initialize_a_recording_copy_before_showing_th_28c7881"));
        }
        try
        {
            await OpenCopyDirectoryAsync(directory, token);
        }
        catch
        {
            await DisposeUnshownCopyAsync();
            throw;
        }
    }

    /// <summary>Releases an isolated viewer whose startup failed before user interaction.</summary>
    internal async Task DisposeUnshownCopyAsync()
    {
        // Projection and the refresh timer are stopped first, so no refresh runs against the
        // session after it is disposed.
        MarketAnalysis!.StopProjection();
        _refresh.Stop();
        await _session.DisposeAsync();
    }
    /// <summary>
    /// Pauses playback before asking for a parent folder. A cancelled dialog or a folder without a
    /// local path returns without copying and leaves playback paused.
    /// </summary>
    private async void CopyRecordings(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var recording = _session.Archive
                ?? throw new InvalidOperationException(DorneRa.Desktop.Localization.Loc.Text("Replay_Open_recordings_before_copying_them_95e0b12"));
            await _session.PauseAsync();
            var selected = await StorageProvider.OpenFolderPickerAsync(new Avalonia.Platform.Storage.FolderPickerOpenOptions
            {
                Title = DorneRa.Desktop.Localization.Loc.Text("Replay_Save_complete_recording_copies_in_a_new_subfo_ca6ed0b"),
                AllowMultiple = false
            });
            if (selected.Count == 0 || selected[0].TryGetLocalPath() is not { } parent)
            {
                return;
            }
            await CopyToDirectoryAsync(parent, token);
        });
    }
    /// <summary>
    /// Pauses again, so this step is also safe to call without CopyRecordings. A multi-part archive
    /// copies every part's path, otherwise the single recording path.
    /// </summary>
    private async Task CopyToDirectoryAsync(string parent, CancellationToken token)
    {
        var recording = _session.Archive
            ?? throw new InvalidOperationException(DorneRa.Desktop.Localization.Loc.Text("Replay_Open_recordings_before_copying_them_95e0b12"));
        await _session.PauseAsync();
        var paths = recording.Parts.Count > 0
            ? recording.Parts.Select(p => p.Path).ToArray()
            : [recording.Path];
        // Each copy goes to a new subfolder named from the UTC time (yyyyMMdd-HHmmss) plus the
        // first 8 hex digits of a new GUID, so two copies in the same second still get separate
        // folders.
        var destination = Path.Combine(parent, "DorneRa-recordings-" + DateTimeOffset.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N")[..8]);
        if (_bundleLibrary is not null)
        {
            AtomicFileExport.ValidateOutsideDirectory(destination, _bundleLibrary.BundleDirectory);
        }
        // The copy is created on the thread pool with the initial definitions and the build
        // version. The label then reports the folder, the file count and the total event count in
        // N0 format.
        var result = await Task.Run(() => new RecordingCopyStore(_initialDefinitions).CreateAsync(paths, destination, BuildIdentity.Version, token), token);
        DorneRa.Desktop.Localization.Loc.BindExpression(RecordingCopyLabel!, TextBlock.TextProperty, () => DorneRa.Desktop.Localization.Loc.Format("Replay_Verified_copy_saved_0_1_files_2_N0_events_The_e1b1d91", result.Directory, result.Recordings.Count, result.Recordings.Sum(r => r.EventCount)), "Replay_");
    }

    private async void OpenRecordingCopy(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var selected = await StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = DorneRa.Desktop.Localization.Loc.Text("Replay_Open_a_verified_IB_Desk_recording_copy_ea0cd57"),
                AllowMultiple = false,
                FileTypeFilter = [new Avalonia.Platform.Storage.FilePickerFileType(DorneRa.Desktop.Localization.Loc.Text("Replay_IB_Desk_recording_copy_manifest_eea3d44")) { Patterns = ["dornera-recordings.json"] }]
            });
            if (selected.Count == 0 || selected[0].TryGetLocalPath() is not { } path)
            {
                return;
            }
            // The picker filter is not relied on; the file name must equal
            // "dornera-recordings.json" exactly, case included. The manifest's parent directory is
            // then opened.
            if (Path.GetFileName(path) != "dornera-recordings.json")
            {
                throw new InvalidDataException(DorneRa.Desktop.Localization.Loc.Text("Replay_Select_the_IB_Desk_recording_manifest_490144e"));
            }
            await OpenCopyDirectoryAsync(Path.GetDirectoryName(path)!, token);
        });
    }
}
