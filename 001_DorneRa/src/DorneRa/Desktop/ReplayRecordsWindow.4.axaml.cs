using System.IO.Compression;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.Threading;

namespace DorneRa.Desktop;

/// <summary>Local record manager for date-only replay sessions.</summary>
public partial class ReplayRecordsWindow : Window
{
    /// <summary>
    /// Runs one cancellable operation at a time and does nothing if another is running or the
    /// window is closing. The finally block always clears the busy flag and hides the cancel
    /// button, even when the operation throws or is cancelled.
    /// </summary>
    private async Task RunOperationAsync(Func<CancellationToken, Task> operation)
    {
        if (_busy || _closing) return;
        _busy = true; _operation = new CancellationTokenSource();
        CancelOperationButton.IsVisible = true;
        // The status is bound through Loc so the in-progress text follows a language change while
        // the operation runs.
        SetOperationMessage(null); Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Operation_in_progress_c80f66b"), "Replay_"); RefreshView();
        try { await operation(_operation.Token); }
        catch (OperationCanceledException) { SetOperationMessage(Loc.Text("Replay_Operation_cancelled_05f9452")); }
        catch (Exception exception) { SetOperationMessage(ReplayLocalization.Text(exception.Message)); }
        finally { _operation.Dispose(); _operation = null; _busy = false; CancelOperationButton.IsVisible = false; RefreshView(); }
    }

    /// <summary>
    /// Starts background verification of the loaded recording and does nothing when no archive is
    /// loaded. Results reach the UI only if the token has not been cancelled and the window is not
    /// closing.
    /// </summary>
    private void Verify()
    {
        if (_session.Archive is null) return;
        // Reads _verificationCts with a null-forgiving operator, so a token source must exist
        // before this is called.
        _verificationGeneration++; var token = _verificationCts!.Token;
        StatusLabel.Text = Loc.Text("Replay_Verifying_recording_integrity_b80bf98");
        // Clears cached inspections of this recording kind before re-checking, so a stale result
        // is not shown while the new one is built.
        _inspectionCache.RemoveKindAsync(_session.Archive.Kind);
        var cloud = _session.Archive is ReplayCloudArchive cloudArchive ? cloudArchive.Source : null;
        // Captures the archive now so the background task keeps working on this recording even if
        // the session loads another one meanwhile.
        var preview = _session.Archive;
        _ = Task.Run(async () =>
        {
            try
            {
                // The stamp is taken before reading so the cache entry matches the file state the
                // analysis started from.
                var stamp = ReplayInspectionCache.Stamp(preview.Path);
                ReplayCoverageReport coverage;
                ReplayArchiveDescriptor descriptor;
                if (cloud is not null)
                {
                    var events = cloud.ReadAsync(preview, token);
                    coverage = await ReplayCoverageAnalyzer.AnalyzeAsync(events, _providedDefinitions, token, UpdateAnalysisFigures);
                    // For cloud sources the stamp is taken again after streaming, because reading
                    // may have extended the local file that the cache entry describes.
                    stamp = ReplayInspectionCache.Stamp(preview.Path);
                    descriptor = await _archive.InspectAsync(preview.Path, token);
                }
                else
                {
                    (descriptor, coverage) = await new SqliteReplayJournal().InspectWithCoverageAsync(
                        preview.Path,
                        _providedDefinitions,
                        token,
                        preview.LastSequence,
                        UpdateAnalysisFigures);
                    // Historical imports get a second inspection through the archive service, and
                    // its descriptor replaces the one from the journal.
                    if (preview.Kind == ReplayRecordingKind.HistoricalImport)
                        descriptor = await _archive.InspectAsync(preview.Path, token);
                }
                // The cache is saved before the UI is updated, and it receives the same token, so
                // a cancelled check stores nothing.
                await _inspectionCache.SaveAsync(
                    new ReplayInspectionCache.Inspection(descriptor, coverage, Volatile.Read(ref _analysisFigures)),
                    stamp,
                    token);
                // Control state must change on the UI thread, and the guard drops results that
                // arrive after cancellation or closing.
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (token.IsCancellationRequested || _closing) return;
                    _verifiedRecording = descriptor; _coverage = coverage;
                    var dates = descriptor.MarketDates.Select(date => new SessionDateChoice(date)).ToArray();
                    SessionDateInput.ItemsSource = dates;
                    // Selects the first market date, or nothing when the recording has no dates.
                    SessionDateInput.SelectedItem = dates.FirstOrDefault();
                    RefreshView();
                });
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // A cancelled check counts as paused rather than failed, so playback stays
                // available and no error is shown.
                _verificationPaused = true;
            }
            catch (Exception exception)
            {
                // Any other failure pauses the session first, so playback does not continue on a
                // recording that failed verification.
                await _session.PauseAsync();
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (token.IsCancellationRequested || _closing) return;
                    // Network errors and timeouts from a cloud source only pause verification and
                    // keep cached data. Every other error is treated as a verification failure.
                    if (cloud is not null && exception is HttpRequestException or TaskCanceledException)
                    {
                        _verificationPaused = true;
                        SetOperationMessage(
                            Loc.Text("Replay_Cloud_download_paused_Cached_data_is_retained_ce1e5fa") +
                            ReplayLocalization.Text(exception.Message));
                    }
                    else
                    {
                        _verificationError = Loc.Text("Replay_Recording_verification_failed_d920ed6") +
                            ReplayLocalization.Text(exception.Message);
                        SetOperationMessage(_verificationError);
                    }
                    RefreshView();
                });
            }
            finally { await Dispatcher.UIThread.InvokeAsync(RefreshView); }
        });
    }

    /// <summary>
    /// Rebinds all status labels from the current snapshot, then rebuilds the instrument list and
    /// coverage picks. The binding lambdas capture the parameters, so the text stays frozen until
    /// the next call.
    /// </summary>
    private void UpdateManagerButtons(ReplaySnapshot snapshot, ReplayArchiveDescriptor? archive, string quality, ReplayInstrumentCoverage? coverage, InstrumentRuntimeState selectedState)
    {
        Loc.BindExpression(CancelOperationButton, Button.ContentProperty, () => _busy ? Loc.Text("Replay_Cancel_operation_37aa44a") : Loc.Text("Replay_Stop_checking_a61d4eb"), "Replay_");
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => snapshot.State switch
        {
            ReplayPlaybackState.Empty => _session.Archive is null
                ? Loc.Text("Replay_No_recording_loaded_c43861b")
                : Loc.Text("Replay_Recording_is_empty_a8c8c07"),
            ReplayPlaybackState.Ready => Loc.Text("Replay_Recording_ready_81a4f68"),
            ReplayPlaybackState.Playing => Loc.Format("Replay_Playing_0_N0_events_6403331", snapshot.EventsProcessed),
            ReplayPlaybackState.Paused => Loc.Format("Replay_Paused_0_N0_events_1aed200", snapshot.EventsProcessed),
            ReplayPlaybackState.Completed => Loc.Format("Replay_Replay_complete_0_N0_events_8b3e5c9", snapshot.EventsProcessed),
            ReplayPlaybackState.Failed => Loc.Format("Replay_Replay_error_0_e903253", _session.LastError?.Message),
            _ => StatusLabel.Text
        }, "Replay_");
        Loc.BindExpression(
            ReplayButton,
            ContentControl.ContentProperty,
            () =>
            {
                var selectedRecording = RecordingInput.SelectedItem as RecordingChoice;
                // The button reads "Reload" only when the selected recording is the one already
                // loaded.
                return selectedRecording is null || selectedRecording.Path != _loadedChoicePath
                    ? Loc.Text("Replay_Load_selected_recording_ac50a0d")
                    : Loc.Text("Replay_Reload_recording_9e760c4");
            },
            "Replay_");
        Loc.BindExpression(RecordingLabel, TextBlock.TextProperty, () => _loadedCloudLabel ?? archive?.Path ?? Loc.Text("Replay_No_recording_loaded_c43861b"), "Replay_");
        Loc.BindExpression(QualityLabel, TextBlock.TextProperty, () =>
            _verificationError ??
            (archive is not null && ReplayPreviewArchive.IsPreview(archive) && _verifiedRecording is null
                ? Loc.Text("Replay_Preview_playback_is_available_7c58fda")
                : _verifiedRecording is { Kind: ReplayRecordingKind.EngineCapture, CaptureSummary: { } summary }
                    ? summary.QualityMessage
                    : quality), "Replay_");
        Loc.BindExpression(CoverageLabel, TextBlock.TextProperty, () => _coverage is null
            ? archive is null
                ? ""
                : _verificationPaused
                    ? Loc.Text("Replay_Verification_paused_playback_is_available_Rel_00ecc05")
                    : Loc.Text("Replay_Checking_recording_figures_update_as_data_is__95623d3")
            : ReplayLocalization.CoverageReport(_coverage), "Replay_");
        Loc.BindExpression(PositionLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_N0_events_2ecb7ce", snapshot.PositionUtc, snapshot.EventsProcessed), "Replay_");
        // All repair buttons are disabled here, and none of the code below re-enables them.
        ConfirmButton.IsEnabled = RepairButton.IsEnabled = CancelButton.IsEnabled = false;
        EnableManualRepairButton.IsEnabled = false;
        // While a loaded recording is still unverified and not paused, the session gets no
        // coverage picks and the instrument list stays unchanged.
        if (_session.Archive is not null && _verifiedRecording is null && !_verificationPaused) { _session.CoveragePicks = null; return; }
        // Picks are set to null without coverage, so the session never sees an empty dictionary
        // standing for "no coverage".
        _session.CoveragePicks = _coverage is null ? null : new Dictionary<string, ReplayCoveragePick>(_session.Instruments.Count);
        if (_coverage is not null)
            foreach (var state in _session.Instruments)
            {
                var pick = _coverage.Find(state.Instrument.StableKey);
                // Add throws on a duplicate key, so each stable key must appear only once among
                // the session instruments.
                _session.CoveragePicks?.Add(state.Instrument.StableKey, pick);
            }
        var visible = _session.Instruments
            .Select(state => GetInstrumentRow(state, _coverage?.Find(state.Instrument.StableKey)))
            .ToArray();
        var previousInstrument = (InstrumentInput.SelectedItem as InstrumentRow)?.Key;
        // Before the user has chosen, a key remembered from earlier is used when the list has no
        // current selection.
        if (!_selectionTouched && _selectedInstrumentKey is not null)
            previousInstrument ??= _selectedInstrumentKey;
        // On the first pass with the records screen visible and rows present, the first row is
        // forced as the selection and the choice is marked as touched.
        if (!_selectionTouched && RecordingScreen.IsVisible && visible.Length > 0)
        {
            previousInstrument = visible[0].Key;
            _selectionTouched = true;
            _selectedInstrumentKey = previousInstrument;
            ResetSelectedDetails();
        }
        InstrumentInput.ItemsSource = visible;
        var restoredInstrument = visible
            .FirstOrDefault(row => row.Key == previousInstrument) ??
            visible.FirstOrDefault(row => row.Removable);
        if (_selectionTouched) InstrumentInput.SelectedItem = restoredInstrument;
        _selectedInstrumentKey = (InstrumentInput.SelectedItem as InstrumentRow)?.Key;
        Loc.BindExpression(DetailsLabel, TextBlock.TextProperty, () => (InstrumentInput.SelectedItem as InstrumentRow)?.Label ?? Loc.Text("Replay_No_instrument_selected_fdcb841"), "Replay_");
        var recordingCoverage = archive is null ? Loc.Text("Replay_Load_a_recording_and_advance_it_to_inspect_th_694d0a5") : Loc.Text("Replay_No_quote_at_this_replay_position_Advance_play_ad69013");
        Loc.BindExpression(InstrumentCoverageLabel, TextBlock.TextProperty, () => coverage is null
            ? Loc.Format("Replay_0_N0_recorded_5_sec_bars_1_N0_trade_prints_2_b4b6f88", selectedState.Bars.Count, selectedState.Tape.Count, selectedState.Instrument.StableKey)
            : ReplayLocalization.CoverageInstrument(coverage), "Replay_");
    }

    /// <summary>
    /// Counts the standard instruments shown on the default left chart or in a separate workspace,
    /// and how many of them the recording defines. Bundles and cloud sources take their keys from
    /// the provided definitions. Local journals are read from disk on each call.
    /// </summary>
    private void UpdateRecordingRepairSection()
    {
        int configured = 0, present = 0;
        var keys = _session.Archive is null
            ? []
            : (_session.Archive is ReplayBundleArchive || IsCloudSource)
                ? _providedDefinitions.Select(d => d.StableKey).ToHashSet(StringComparer.Ordinal)
                : new SqliteReplayJournal().InspectDefinitions(_session.Archive.Path).Select(d => d.StableKey).ToHashSet(StringComparer.Ordinal);
        foreach (var standard in StandardInstrumentCatalog.Definitions)
        {
            if (standard.WorkspacePresentation is not WorkspacePresentation.DefaultLeftChart
                and not WorkspacePresentation.SeparateWorkspace)
                continue;
            configured++;
            if (keys.Contains(standard.StableKey)) present++;
        }
        Loc.BindExpression(RepairSummaryLabel, TextBlock.TextProperty, () => configured == 0
            ? Loc.Text("Replay_Aucun_instrument_standard_configure_42746bb")
            : _coverage is null
                ? _session.Archive is null ? Loc.Text("Replay_Load_a_recording_to_check_configured_instrume_e0f163a") : Loc.Text("Replay_Backtests_and_repairs_unlock_after_verificati_aa2dd7f")
                : Loc.Format("Replay_0_N0_deja_present_s_1_N0_instrument_s_configu_680561f", present, configured - present), "Replay_");
        // The checks run in priority order: cloud, then backup library, then pending verification,
        // then missing local tools. The first match decides the text.
        Loc.BindExpression(ReplayRepairSourceLabel, TextBlock.TextProperty, () =>
            IsCloudSource ? Loc.Text("Replay_Cloud_history_is_read_only_79950c1") : _bundleLibrary is not null ? Loc.Text("Replay_Verified_backups_are_read_only_3f12190") : _session.Archive is not null && _verifiedRecording is null ? Loc.Text("Replay_Available_after_verification_19c0824") : !CanUseLocalRecordingTools() ? Loc.Text("Replay_Load_a_local_recording_to_use_these_tools_12aef57") :
            Loc.Text("Replay_Repair_add_instruments_or_remove_duplicates_7d11e23"), "Replay_");
        // Null when no instrument is selected or the selected key no longer matches a session
        // instrument. Both cases show the prompt to choose one.
        string? repairTarget = _selectedInstrumentKey is null
            ? null
            : _session.Instruments.FirstOrDefault(state => state.Instrument.StableKey == _selectedInstrumentKey)?.Instrument.DisplayName;
        Loc.BindExpression(TargetLabel, TextBlock.TextProperty, () => repairTarget is null
            ? Loc.Text("Replay_Select_a_configured_instrument_in_Records_bef_9adce42")
            : Loc.Format("Replay_Replace_incomplete_history_for_0_Other_instru_8f26f1f", repairTarget), "Replay_");
        Loc.BindExpression(RepairStandardInstrumentButton, Button.ContentProperty, () => repairTarget is null
            ? Loc.Text("Replay_Repair_selected_instrument_5ff4cc5")
            : Loc.Format("Replay_Repair_0_c124873", repairTarget), "Replay_");
        Loc.BindExpression(
            DownloadCloudButton,
            Button.ContentProperty,
            () => SelectedRecordingIsLoaded() && SessionDateInput.SelectedItem is SessionDateChoice downloadChoice
                ? Loc.Format("Replay_Download_history_from_IB_for_0_yyyy_MM_dd_FCE_ee03937", downloadChoice.Date)
                : Loc.Text("Replay_Load_a_local_recording_and_select_its_trading_68d9b22"),
            "Replay_");
        Loc.BindExpression(
            CloudLocalRecordingLabel,
            TextBlock.TextProperty,
            () => _session.Archive is not { } cloudArchive
                ? Loc.Text("Replay_No_local_recording_loaded_55d7298")
                : Path.GetFileName(cloudArchive.Path),
            "Replay_");
        Loc.BindExpression(
            DuplicateStatusLabel,
            TextBlock.TextProperty,
            () => SelectedRecordingIsLoaded()
                ? _coverage?.HasIdenticalBarDuplicates ?? false
                    ? Loc.Text("Replay_Identical_duplicate_bars_were_found_in_this_r_e6e75c0")
                    : Loc.Text("Replay_No_identical_duplicate_bars_found_There_is_no_a5916ce")
                : Loc.Text("Replay_Load_a_local_recording_to_check_for_duplicate_3b40c20"),
            "Replay_");
        Loc.BindExpression(DuplicateSourceLabel, TextBlock.TextProperty, () => IsCloudSource
            ? Loc.Text("Replay_Cloud_history_is_read_only_Choose_Local_in_Re_1e0265d")
            : _bundleLibrary is not null
                ? Loc.Text("Replay_Verified_backups_are_read_only_3f12190")
                : !SelectedRecordingIsLoaded()
                    ? Loc.Text("Replay_Load_a_local_recording_in_Records_then_open_t_1d951a8")
                    : _recovery is null
                        ? Loc.Text("Replay_Connect_to_IB_to_download_or_repair_history_D_12287c7")
                        : Loc.Text("Replay_Ready_Downloads_and_repairs_update_this_local_a4f88b8"), "Replay_");
        // Clears the previous duplicate-removal result every time the section refreshes, so an old
        // outcome is never shown against another recording.
        DuplicateResultLabel.IsVisible = false;
        DuplicateRemovalResult = null;
        DuplicateRemovalMessage = null;
        DuplicateRemovalRecording = null;
    }
}
