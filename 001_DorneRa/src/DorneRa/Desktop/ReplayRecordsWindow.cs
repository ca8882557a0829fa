/*
 * These handlers let the user add local v4 SQLite recordings to the list, import or clear a replay
 * session plan, load a recording into a ReplaySession, open a heat map over that session, and run
 * recovery, repair or manual instrument addition. Most handlers here pass their work to
 * RunOperationAsync, which supplies the cancellation token; inspection, loading and seeking run
 * through Task.Run. State moves between handlers through shared fields such as _session,
 * _coverage, _verifiedRecording, _sessionPlan and _heatMapWindow. Loading a recording, changing
 * the plan or changing the session date ends with RefreshRecoveryState.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using DorneRa.Desktop;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace DorneRa.Desktop;

public partial class ReplayRecordsWindow : Window
{
    /// <summary>
    /// Keeps at most one heat map window per records window: while one is open, another click only
    /// activates it.
    /// </summary>
    private void OpenHeatMap(object? sender, RoutedEventArgs e)
    {
        // Nothing is opened until an archive is loaded into the session.
        if (_session.Archive is null) return;
        if (_heatMapWindow is not null)
        {
            _heatMapWindow.Activate();
            return;
        }

        // The frame lambda runs each time the heat map asks for a frame, so every frame reads the
        // current _session snapshot with workspace preferences applied, not a snapshot taken when
        // the window opened.
        _heatMapWindow = new HeatMapWindow(
            () =>
            {
                var snapshot = DeskPriceFormat.ApplyWorkspacePreferences(_session.Snapshot, _displayWorkspace);
                return new HeatMapFrame(
                    snapshot.Instruments,
                    snapshot.PositionUtc,
                    snapshot.EventsProcessed,
                    Source: _session);
            },
            SelectFromHeatMap, true);
        // Clearing the field on close lets the next click build a new window instead of activating
        // a closed one.
        _heatMapWindow.Closed += (_, _) => _heatMapWindow = null;
        _heatMapWindow.Show(this);
    }

    /// <summary>
    /// Heat map callback. It returns null while the window is closing or disposed, or when no
    /// listed InstrumentRow has a matching key, and returns true after selecting the row. Keys
    /// match ignoring case, so "abc" selects a row keyed "ABC".
    /// </summary>
    private bool? SelectFromHeatMap(string instrumentKey)
    {
        if (_closing || _disposed) return null;
        var target = InstrumentInput.Items.OfType<InstrumentRow>()
            .FirstOrDefault(item => item.Key.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase));
        if (target is null) return null;

        // The key is stored as the heat map passed it, not in the row's own casing.
        _selectedInstrumentKey = instrumentKey;
        InstrumentInput.SelectedItem = target;
        Activate();
        return true;
    }

    /// <summary>
    /// Refused while a bundle library is set. Files with no local path are dropped and repeated
    /// paths are removed ignoring case, so picking the same file twice inspects it once.
    /// </summary>
    private async void OpenRecording(object? sender, RoutedEventArgs e) => await RunOperationAsync(async cancellationToken =>
    {
        if (_bundleLibrary is not null) throw new InvalidOperationException(Loc.Text("Replay_This_Records_window_reads_the_verified_backup_6d253d9"));
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Loc.Text("Replay_Open_v4_recordings_784eb8f"),
            AllowMultiple = true,
            FileTypeFilter = [new FilePickerFileType(Loc.Text("Replay_IB_Desk_v4_SQLite_recording_cba05b7")) { Patterns = ["*.sqlite"] }]
        });
        var paths = files.Select(file => file.TryGetLocalPath()).OfType<string>().Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        if (paths.Length == 0) return;

        // The new list starts from the current recordings, so picked files are merged in. A file
        // whose inspected descriptor path is already listed, ignoring case, is not added a second
        // time.
        var choices = new List<RecordingChoice>(_recordings);
        foreach (var path in paths)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Format("Replay_Inspecting_0_1b3ed35", Path.GetFileName(path)));
            var descriptor = await Task.Run(() => new ReplayPreviewArchive().InspectAsync(path, cancellationToken), cancellationToken);
            if (choices.All(choice => !string.Equals(choice.Path, descriptor.Path, StringComparison.OrdinalIgnoreCase))) choices.Add(new RecordingChoice(descriptor, _archiveDirectory));
        }
        // The list is shown newest first by StartUtc. The selection comes from the unsorted list,
        // so the first match in insertion order wins. The message counts every distinct picked
        // path, including paths that were already listed.
        SetRecordings(choices.OrderByDescending(choice => choice.Descriptor.StartUtc).ToArray());
        RecordingInput.SelectedItem = choices.FirstOrDefault(choice => paths.Contains(choice.Path, StringComparer.OrdinalIgnoreCase));
        SetOperationMessage(Loc.Format("Replay_0_recording_s_added_Select_one_then_load_it_6a9d4d7", paths.Length));
    });

    private async void OpenSessionPlan(object? sender, RoutedEventArgs e) => await RunOperationAsync(async cancellationToken =>
    {
        // The maintenance window's storage provider is used when that window exists, otherwise
        // this window's.
        var provider = (_maintenanceWindow ?? this).StorageProvider;
        var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Loc.Text("Replay_Open_a_reviewed_replay_session_plan_7efedec"),
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType(Loc.Text("Replay_IB_Desk_replay_session_plan_8234499")) { Patterns = ["*.json"] }]
        });
        if (files.Count == 0) return;

        await using var input = await files[0].OpenReadAsync();
        // Property names match ignoring case. A JSON null body becomes an InvalidDataException.
        // Validate is called before the plan is stored in _sessionPlan.
        var plan = await JsonSerializer.DeserializeAsync<ReplaySessionPlan>(input,
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true }, cancellationToken)
            ?? throw new InvalidDataException(Loc.Text("Replay_The_session_plan_is_empty_or_invalid_3b80262"));
        ReplayRecoverySessionPlanResolver.Validate(plan);
        _sessionPlan = plan;
        Loc.BindExpression(SessionPlanLabel, TextBlock.TextProperty,
            () => Loc.Format("Replay_Plan_0_anchor_1_yyyy_MM_dd_2_instrument_s_d3a89db", plan.PlanId, plan.AnchorDate, plan.Instruments.Count));
        SetOperationMessage(Loc.Format("Replay_Session_plan_loaded_0_It_will_be_checked_agai_ff58de7", plan.PlanId));
        RefreshRecoveryState();
    });

    private void ClearSessionPlan(object? sender, RoutedEventArgs e)
    {
        // Ignored while an operation is running or the window is closing.
        if (_busy || _closing) return;
        _sessionPlan = null;
        Loc.BindExpression(SessionPlanLabel, TextBlock.TextProperty, () => Loc.Text("Replay_No_session_plan_imported_9ffb0c3"));
        RefreshRecoveryState();
    }

    private async void LoadRecording(object? sender, RoutedEventArgs e) => await RunOperationAsync(async cancellationToken =>
    {
        if (RecordingInput.SelectedItem is not RecordingChoice choice) throw new InvalidOperationException(Loc.Text("Replay_Select_a_v4_recording_first_12e8a96"));
        await LoadRecordingAsync(choice, cancellationToken);
    });

    /// <summary>
    /// The previous recording is cleared first. The selected session date is read before the date
    /// list is rebuilt, so the same date can be restored afterwards if the new recording has it.
    /// </summary>
    private async Task LoadRecordingAsync(RecordingChoice choice, CancellationToken cancellationToken)
    {
        await ClearLoadedRecordingAsync();
        var recoveryDate = (SessionDateInput.SelectedItem as SessionDateChoice)?.Date;
        IReplayArchive preview = new ReplayPreviewArchive();
        ReplayArchiveDescriptor descriptor;
        // A cloud choice first builds a cloud playback, which then serves as the session's
        // archive, and its local cache path is inspected instead of choice.Path.
        if (choice.Cloud is { } cloudChoice)
        {
            _cloudPlayback = await CreateCloudPlaybackAsync(choice, cancellationToken);
            preview = _cloudPlayback;
            descriptor = await Task.Run(() => preview.InspectAsync(_cloudPlayback.CachePath, cancellationToken), cancellationToken);
            _loadedCloudLabel = Loc.Format("Replay_Cloud_0_yyyy_MM_dd_1_356e4d1", cloudChoice.Date, choice.CloudLabel);
        }
        else
        {
            descriptor = await Task.Run(() => preview.InspectAsync(choice.Path, cancellationToken), cancellationToken);
        }

        // A null SpeedInput value falls back to 1.
        _session = new ReplaySession(preview) { Speed = StableNumerics.ToDouble(SpeedInput.Value ?? 1m) };
        _pendingSeekRatio = null;
        // The descriptor is loaded before seeking to its StartUtc, so the session starts at the
        // beginning of the recording.
        await Task.Run(async () =>
        {
            await _session.LoadDescriptorAsync(descriptor, cancellationToken);
            await _session.SeekAsync(descriptor.StartUtc, cancellationToken);
        }, cancellationToken);

        // There are three outcomes. A preview with a saved inspection reuses the stored
        // descriptor, coverage and figures. A preview without one starts a background
        // verification. Any other descriptor is loaded through ReplayFileOperations with _archive
        // and marked verified at once.
        ReplayInspectionCache.Inspection? saved = ReplayPreviewArchive.IsPreview(descriptor)
            ? await Task.Run(() => _inspectionCache.TryLoadAsync(descriptor, cancellationToken), cancellationToken) : null;
        if (saved is not null)
        {
            _verifiedRecording = saved.Descriptor;
            _coverage = saved.Coverage;
            UpdateAnalysisFigures(saved.Figures);
        }
        else if (ReplayPreviewArchive.IsPreview(descriptor))
        {
            StartVerification(descriptor, _cloudPlayback);
        }
        else
        {
            _coverage = await ReplayFileOperations.LoadAsync(_archive!, _session, descriptor, _providedDefinitions, cancellationToken);
            _verifiedRecording = descriptor;
        }
        // Dates come from the verified descriptor when one exists, otherwise from the choice's own
        // descriptor. The earlier date is reselected if it is present, else the first date; with
        // no dates the selection is null.
        var dates = (_verifiedRecording ?? choice.Descriptor).MarketDates.Select(date => new SessionDateChoice(date)).ToArray();
        SessionDateInput.ItemsSource = dates;
        SessionDateInput.SelectedItem = dates.FirstOrDefault(item => item.Date == recoveryDate) ?? dates.FirstOrDefault();
        _selectedInstrumentKey = null;
        _instrumentSignature = string.Empty;
        _tapeSignature = string.Empty;
        FileLabel.Text = choice.Path;
        ArchiveQualityLabel.Text = choice.Descriptor.QualityMessage;
        // While _coverage is null the label shows the check as still in progress.
        Loc.BindExpression(CoverageSummaryLabel, TextBlock.TextProperty,
            () => _coverage is null ? Loc.Text("Replay_Integrity_and_coverage_check_in_progress_74ec0ce") : ReplayLocalization.CoverageReport(_coverage));
        _loadedChoicePath = choice.Path;
        SetOperationMessage(saved is null
            ? Loc.Format("Replay_Opened_0_You_can_play_now_integrity_and_cover_18bbb00", choice.Label)
            : Loc.Format("Replay_Opened_0_saved_analysis_reused_311b922", choice.Label));
        RefreshRecoveryState();
    }

    /// <summary>
    /// Recovery adds missing configured definitions and keeps existing instrument data; repair
    /// replaces data only for the selected definition.
    /// </summary>
    private async void RecoverMissing(object? sender, RoutedEventArgs e)
        => await RunOperationAsync(token => RunRecoveryAsync(MissingConfiguredDefinitions(), replaceExistingInstrumentData: false, Loc.Text("Replay_Recovery_ea924f7"), token));

    private async void RepairSelected(object? sender, RoutedEventArgs e)
        => await RunOperationAsync(token =>
        {
            // With no selected definition the recovery call receives an empty array.
            var selected = SelectedConfiguredDefinition() is { } state ? [state] : Array.Empty<ReplayInstrument>();
            return RunRecoveryAsync(selected, replaceExistingInstrumentData: true, Loc.Text("Replay_Repair_5f60b1c"), token);
        });

    private async void SearchInstruments(object? sender, RoutedEventArgs e) => await RunOperationAsync(async cancellationToken =>
    {
        // A blank or whitespace query clears the results and shows a hint without calling the
        // broker.
        if (_broker is null) throw new InvalidOperationException(Loc.Text("Replay_Connect_the_broker_session_before_searching_i_d66db7f"));
        var query = ManualSearchInput.Text?.Trim();
        if (string.IsNullOrWhiteSpace(query))
        {
            Loc.BindExpression(ManualSearchStatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Enter_a_symbol_company_name_or_ISIN_fragment_2abe17a"));
            ManualSearchResultsInput.ItemsSource = null;
            return;
        }

        var matches = await _broker.SearchAsync(query, cancellationToken);
        // Only the first 25 matches are shown, and the first one is preselected; with no matches
        // the index is -1.
        var results = matches.Take(25).ToArray();
        ManualSearchResultsInput.ItemsSource = results.Select(item => new ManualSearchResult(item)).ToArray();
        ManualSearchResultsInput.SelectedIndex = results.Length == 0 ? -1 : 0;
        Loc.BindExpression(ManualSearchStatusLabel, TextBlock.TextProperty,
            () => results.Length == 0 ? Loc.Text("Replay_No_instrument_found_64c5c8e") : Loc.Format("Replay_0_N0_result_s_Resolve_one_then_add_it_to_the__aa670af", results.Length));
    });

    private void ManualSearchSelectionChanged(object? sender, SelectionChangedEventArgs e)
        => AddSelectedInstrumentButton.IsEnabled = CanAddSelectedInstrument();

    private async void AddSelectedInstrument(object? sender, RoutedEventArgs e) => await RunOperationAsync(async cancellationToken =>
    {
        // The selected recording must be loaded and a broker connected before any broker call.
        EnsureSelectedRecordingIsLoaded();
        if (_broker is null) throw new InvalidOperationException(Loc.Text("Replay_Connect_the_broker_session_before_adding_an_i_619ae62"));
        if (ManualSearchResultsInput.SelectedItem is not ManualSearchResult selected) throw new InvalidOperationException(Loc.Text("Replay_Search_and_select_an_instrument_first_371ce7b"));
        var resolved = await _broker.ResolveAsync(selected.Instrument, cancellationToken);
        // The check uses the resolved StableKey. When _coverage is null the check is skipped and
        // the instrument is added.
        if (_coverage?.Find(resolved.StableKey) is not null)
        {
            Loc.BindExpression(ManualSearchStatusLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_is_already_present_in_this_recording_Use_re_7a2d054", resolved.DisplaySymbol));
            return;
        }
        // The new definition gets default QuotePreferences and goes through the same recovery
        // path, without replacing existing data.
        var definition = new ReplayInstrument(resolved, new QuotePreferences(), null, false, null);
        await RunRecoveryAsync([definition], replaceExistingInstrumentData: false, Loc.Text("Replay_Ajout_manuel_00a5e9e"), cancellationToken);
        Loc.BindExpression(ManualSearchStatusLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_added_to_the_selected_recording_7be5383", resolved.DisplaySymbol));
    });

    /// <summary>
    /// A date change re-evaluates the four recovery and search buttons and then the recovery state.
    /// </summary>
    private void SessionDateChanged(object? sender, SelectionChangedEventArgs e)
    {
        RecoverMissingButton.IsEnabled = CanRecoverMissing();
        RepairSelectedButton.IsEnabled = CanRepairSelected();
        SearchInstrumentsButton.IsEnabled = CanSearchInstruments();
        AddSelectedInstrumentButton.IsEnabled = CanAddSelectedInstrument();
        RefreshRecoveryState();
    }
}
