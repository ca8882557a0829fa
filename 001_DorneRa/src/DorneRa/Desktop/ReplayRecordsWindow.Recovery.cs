/*
 * Runs maintenance and playback for the replay window's selected recording. Recovery downloads and
 * duplicate-bar compaction both follow the same path: check that a writable local recording is
 * loaded, pause and dispose the current ReplaySession, swap in an empty one, and run the heavy
 * work on a background task. They then rescan the archive list, reselect the same path and reload
 * it, so coverage is computed again. The Can* predicates combine shared window state (_busy, the
 * session archive, _coverage, _recovery, _broker, _sessionPlan and the selected instrument key),
 * and RefreshRecoveryState turns that state into button enablement and status text. Playback
 * handlers act on whichever session instance is current, and that instance changes whenever a
 * maintenance operation runs.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.Updater;

namespace DorneRa.Desktop;

public partial class ReplayRecordsWindow
{
    /// <summary>
    /// Downloads history for the given instruments into the selected recording.
    /// replaceExistingInstrumentData separates a repair of present data from a fill of missing
    /// instruments. An empty target list is not an error: it only shows a message, worded for
    /// whichever of those two modes was asked for.
    /// </summary>
    private async Task RunRecoveryAsync(
        IReadOnlyList<ReplayInstrument> targets,
        bool replaceExistingInstrumentData,
        string operationLabel,
        CancellationToken cancellationToken)
    {
        // The read-only and loaded checks come first, so their message wins over the later broker,
        // recording and session-date checks.
        EnsureSelectedRecordingIsLoaded();
        if (_recovery is null)
            throw new InvalidOperationException(Localization.Loc.Text("Replay_Connect_the_broker_session_before_recovering__9442d80"));
        if (RecordingInput.SelectedItem is not RecordingChoice choice)
            throw new InvalidOperationException(Localization.Loc.Text("Replay_Select_a_v4_recording_first_12e8a96"));
        if (SessionDateInput.SelectedItem is not SessionDateChoice session)
            throw new InvalidOperationException(Localization.Loc.Text("Replay_Select_a_market_session_date_first_17ec9cb"));
        if (targets.Count == 0)
        {
            SetOperationMessage(replaceExistingInstrumentData
                ? Localization.Loc.Text("Replay_Select_an_incomplete_or_anomalous_configured__03e8db2")
                : Localization.Loc.Text("Replay_All_configured_instruments_are_already_presen_bdaf6ce"));
            return;
        }
        // A single target that needs an explicit session-plan entry but has none aborts the whole
        // run, before the archive or the session is touched.
        if (!SessionPlanCovers(targets))
            throw new InvalidOperationException(Localization.Loc.Text("Replay_Load_a_reviewed_session_plan_covering_every_F_15c3319"));
        // The old session is released before anything is written, so playback no longer holds the
        // archive while recovery rewrites it. Coverage and any pending seek ratio describe the old
        // load, so they are cleared here.
        await _session.PauseAsync();
        await _session.DisposeAsync();
        _session = new ReplaySession(new V4ReplayArchive());
        _coverage = null;
        _pendingSeekRatio = null;
        // Progress<T> posts each callback to the context captured at construction, which is the UI
        // thread when this runs from a handler, so labels can be set directly. Updates that arrive
        // after the operation has finished or was cancelled are dropped.
        var progress = new Progress<ReplayRecoveryProgress>(update =>
        {
            if (!_busy || cancellationToken.IsCancellationRequested)
                return;
            // A default SessionDate means the update has no resolved schedule yet, so the schedule
            // fragment stays empty.
            var schedule = update.SessionDate == default
                ? ""
                : Localization.Loc.Format("Replay_seance_0_yyyy_MM_dd_1_3be7328", update.SessionDate, update.ScheduleSource);
            SetOperationMessage(Localization.Loc.Format(
                "Replay_0_1_2_3_4_bars_5_N0_trades_6_N0_quotes_7_N0_5f9400d",
                update.InstrumentIndex,
                update.InstrumentCount,
                update.InstrumentLabel,
                schedule,
                update.Phase,
                update.BarCount,
                update.TradeCount,
                update.QuoteCount));
            // The recovery status label is bound again on each update, so the expression captures
            // the page count of that update.
            Localization.Loc.BindExpression(RecoveryStatusLabel, TextBlock.TextProperty, () =>
                Localization.Loc.Format("Replay_0_en_cours_ecrit_directement_dans_le_fichier__d34f716", operationLabel, update.TickPages), "Replay_");
        });
        var request = new ReplayRecoveryRequest
        {
            RecordingPath = choice.Path,
            SessionDate = session.Date,
            SessionPlan = _sessionPlan,
            Instruments = targets,
            ReplaceExistingInstrumentData = replaceExistingInstrumentData
        };
        // The token goes to both Task.Run and RecoverAsync: a cancellation before the task starts
        // skips the recovery entirely, and a later one is left to RecoverAsync.
        var result = await Task.Run(() => _recovery.RecoverAsync(request, progress, cancellationToken), cancellationToken);
        // The rescan and reload make the window show the rewritten file. The refreshed choice
        // replaces the old object in the selection because the scan builds a new list.
        var selected = await RefreshRecordingAsync(choice, cancellationToken);
        RecordingInput.SelectedItem = selected;
        await LoadRecordingAsync(selected, cancellationToken);
        // Only committed instruments appear in the summary, each as label=yyyy-MM-dd (schedule
        // source), joined with "; ". Failed ones count only in FailedCount.
        var committed = string.Join("; ", result.Instruments.Where(item => item.Committed)
            .Select(item => $"{item.InstrumentLabel}={item.SessionDate:yyyy-MM-dd} ({item.ScheduleSource})"));
        SetOperationMessage(Localization.Loc.Format(
            "Replay_0_terminee_1_instrument_s_traite_s_2_echec_s__1def2ef",
            operationLabel,
            result.CommittedCount,
            result.FailedCount,
            committed));
    }

    /// <summary>
    /// Removes identical duplicate bar events from the selected recording. Backup libraries are
    /// refused outright. The `!= true` test treats missing coverage the same as no duplicates, so
    /// in that case only a message is shown and nothing is rewritten.
    /// </summary>
    private async void CompactRecording(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await RunOperationAsync(async cancellationToken =>
        {
            if (_bundleLibrary is not null)
                throw new InvalidOperationException(Localization.Loc.Text("Replay_Backup_recordings_are_read_only_Keep_the_veri_692fcd8"));
            EnsureSelectedRecordingIsLoaded();
            if (RecordingInput.SelectedItem is not RecordingChoice choice)
                throw new InvalidOperationException(Localization.Loc.Text("Replay_Select_a_v4_recording_first_12e8a96"));
            if (_coverage?.HasIdenticalBarDuplicates != true)
            {
                SetOperationMessage(Localization.Loc.Text("Replay_No_identical_five_second_bars_can_be_compacte_5d0435f"));
                return;
            }
            // The same teardown as in recovery, so the compaction does not run against a file that
            // playback still has open.
            await _session.PauseAsync();
            await _session.DisposeAsync();
            _session = new ReplaySession(new V4ReplayArchive());
            _coverage = null;
            _pendingSeekRatio = null;
            // The result carries the removed count and the backup path; the message shows only the
            // backup's file name.
            var result = await Task.Run(() => SqliteReplayJournal.CompactAsync(choice.Path, cancellationToken), cancellationToken);
            var selected = await RefreshRecordingAsync(choice, cancellationToken);
            RecordingInput.SelectedItem = selected;
            await LoadRecordingAsync(selected, cancellationToken);
            SetOperationMessage(Localization.Loc.Format(
                "Replay_Removed_0_N0_duplicate_bar_event_s_Backup_1_7ccd54d",
                result.RemovedDuplicateEvents,
                Path.GetFileName(result.BackupPath)));
        });
    }

    /// <summary>
    /// Rescans the archive directory and returns the entry whose path matches case-insensitively.
    /// If the rescan does not list the file, the file is inspected directly and appended to the
    /// list, so the caller can still select it.
    /// </summary>
    private async Task<RecordingChoice> RefreshRecordingAsync(
        RecordingChoice choice,
        CancellationToken cancellationToken)
    {
        await ScanRecordingsAsync(cancellationToken);
        var selected = _recordings.FirstOrDefault(item => item.Path.Equals(choice.Path, StringComparison.OrdinalIgnoreCase));
        if (selected is not null)
            return selected;
        var descriptor = await Task.Run(() => new ReplayPreviewArchive().InspectAsync(choice.Path, cancellationToken), cancellationToken);
        selected = new RecordingChoice(descriptor, _archiveDirectory);
        SetRecordings(_recordings.Append(selected).ToArray());
        return selected;
    }

    /// <summary>
    /// A click is ignored while an operation is busy, the window is closing or nothing is loaded.
    /// Speed comes from the input and falls back to 1 when the input is empty.
    /// </summary>
    private async void Play(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_busy || _closing || _session.Archive is null)
            return;
        _session.Speed = SpeedInput.Value.GetValueOrDefault(1).ToDouble();
        try
        {
            // PlayAsync starts before RefreshView, so the view shows the playing state during the
            // run; awaiting afterwards routes errors to the message label. The finally block
            // refreshes the view again once playback ends or fails.
            var run = _session.PlayAsync();
            RefreshView();
            await run;
        }
        catch (Exception exception)
        {
            SetOperationMessage(ReplayLocalization.Text(exception.Message));
        }
        finally
        {
            RefreshView();
        }
    }

    /// <summary>
    /// Pause, Step and Stop run through RunOperationAsync. Step and Stop are pushed to the thread
    /// pool with the operation's token.
    /// </summary>
    private async void Pause(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await RunOperationAsync(_ => _session.PauseAsync());
    private async void Step(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        await RunOperationAsync(token => Task.Run(() => _session.StepAsync(token), token));
    /// <summary>
    /// The pending seek is cleared only after Stop completes, so the next refresh follows the
    /// session position again.
    /// </summary>
    private async void Stop(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        await RunOperationAsync(async token => { await Task.Run(() => _session.StopAsync(token), token); _pendingSeekRatio = null; });
    /// <summary>
    /// One cancel button serves two jobs: while busy it cancels the running operation, and
    /// otherwise it cancels a verification in progress.
    /// </summary>
    private void Cancel(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_busy) _operation?.Cancel();
        else _verification?.Cancel();
    }

    /// <summary>
    /// An empty input is ignored, and a new value applies at once to the current session, including
    /// one that is already playing.
    /// </summary>
    private void SpeedChanged(
        object? sender,
        NumericUpDownValueChangedEventArgs e)
    {
        if (_session is not null && SpeedInput.Value is { } value)
            _session.Speed = value.ToDouble();
    }

    /// <summary>
    /// Dropping the pending seek ratio makes the next refresh track the live playback position
    /// instead of a user-chosen one.
    /// </summary>
    private void FollowPlayback(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_busy || _closing)
            return;
        _pendingSeekRatio = null;
        RefreshView();
    }

    /// <summary>
    /// The key changes only when a row is selected, so clearing the selection keeps the previous
    /// instrument as the repair target.
    /// </summary>
    private void InstrumentChanged(
        object? sender,
        SelectionChangedEventArgs e)
    {
        if (InstrumentInput.SelectedItem is InstrumentRow row)
            _selectedInstrumentKey = row.Key;
        RefreshView();
    }

    /// <summary>
    /// Returns the configured definitions whose stable key is absent from coverage, compared
    /// case-insensitively. Without coverage, every configured definition counts as missing.
    /// Example: 3 configured, coverage lists 2 of their keys, so 1 is returned.
    /// </summary>
    private IReadOnlyList<ReplayInstrument> MissingConfiguredDefinitions()
    {
        var present = (_coverage?.Instruments ?? [])
            .Select(item => item.InstrumentKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        return _providedDefinitions
            .Where(definition => !present.Contains(definition.Instrument.StableKey))
            .ToArray();
    }

    /// <summary>
    /// All() is true for an empty list, so the session-plan test alone would pass with nothing to
    /// recover; the final count check is what disables the button in that case.
    /// </summary>
    private bool CanRecoverMissing() =>
        !_busy && CanUseLocalRecordingTools() && _recovery is not null
        && SessionDateInput.SelectedItem is SessionDateChoice
        && SessionPlanCovers(MissingConfiguredDefinitions()) && MissingConfiguredDefinitions().Count > 0;
    private bool CanSearchInstruments() => !_busy && CanUseLocalRecordingTools() && _broker is not null;

    /// <summary>
    /// Adding an instrument needs both the recovery service and the broker, plus a selected search
    /// result that the session plan can cover.
    /// </summary>
    private bool CanAddSelectedInstrument()
    {
        return !_busy && CanUseLocalRecordingTools() && _recovery is not null && _broker is not null
            && SessionDateInput.SelectedItem is SessionDateChoice
            && ManualSearchResultsInput.SelectedItem is ManualSearchResult result
            && CanUseSessionPlan(result.Instrument);
    }

    private ReplayInstrument? SelectedConfiguredDefinition() =>
        _selectedInstrumentKey is null
            ? null
            : _providedDefinitions.FirstOrDefault(item => item.Instrument.StableKey.Equals(_selectedInstrumentKey, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A repair target must be a configured definition, must be in the current session snapshot,
    /// and must have a coverage entry with a known status.
    /// </summary>
    private bool CanRepairSelected()
    {
        var coverage = _selectedInstrumentKey is null ? null : _coverage?.Find(_selectedInstrumentKey);
        return !_busy && CanUseLocalRecordingTools() && _recovery is not null
            && SessionDateInput.SelectedItem is SessionDateChoice
            && SelectedConfiguredDefinition() is { } definition
            && CanUseSessionPlan(definition)
            && _session.Snapshot.Instruments.Any(item => item.Instrument.StableKey.Equals(_selectedInstrumentKey, StringComparison.OrdinalIgnoreCase))
            && coverage is not null && coverage.Status != ReplayCoverageStatus.Unknown;
    }

    /// <summary>
    /// A non-null _coverage ties the check to a completed load, and the selected path must match
    /// the loaded archive's path case-insensitively.
    /// </summary>
    private bool SelectedRecordingIsLoaded()
    {
        return _coverage is not null
            && RecordingInput.SelectedItem is RecordingChoice selected
            && _session.Archive is { } loaded
            && selected.Path.Equals(loaded.Path, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Cloud sources, backup libraries and archives of kind VerifiedBackup are all excluded, as is
    /// any recording that is not the loaded one.
    /// </summary>
    private bool CanUseLocalRecordingTools() =>
        !IsCloudSource && _bundleLibrary is null && SelectedRecordingIsLoaded()
        && _session.Archive is not { Kind: ReplayRecordingKind.VerifiedBackup };

    private bool CanCompactRecording() =>
        !_busy && CanUseLocalRecordingTools() && _coverage?.HasIdenticalBarDuplicates == true;

    /// <summary>
    /// The throwing counterpart of CanUseLocalRecordingTools, used as a guard at the start of
    /// maintenance operations.
    /// </summary>
    private void EnsureSelectedRecordingIsLoaded()
    {
        if (IsCloudSource || _bundleLibrary is not null
            || _session.Archive is { Kind: ReplayRecordingKind.VerifiedBackup })
            throw new InvalidOperationException(Localization.Loc.Text("Replay_Cloud_history_and_verified_backups_are_read_o_a151476"));
        if (!SelectedRecordingIsLoaded())
            throw new InvalidOperationException(Localization.Loc.Text("Replay_Load_the_selected_recording_and_check_its_cov_c7ea207"));
    }

    private bool SessionPlanCovers(IReadOnlyList<ReplayInstrument> definitions)
    {
        return definitions.All(CanUseSessionPlan);
    }

    private bool CanUseSessionPlan(ReplayInstrument definition) =>
        CanUseSessionPlan(definition.Instrument);

    private bool CanUseSessionPlan(ResolvedInstrument instrument) =>
        !RequiresExplicitSessionPlan(instrument)
        || _sessionPlan?.Find(instrument.StableKey) is not null;

    /// <summary>
    /// Only futures can require a plan. Among them, a fixed set of trading classes, symbols and
    /// display/local symbol prefixes match, all compared case-insensitively. Any other instrument
    /// passes CanUseSessionPlan without a plan entry.
    /// </summary>
    private static bool RequiresExplicitSessionPlan(ResolvedInstrument instrument) =>
        instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase) &&
        (instrument.TradingClass.Equals("FCE", StringComparison.OrdinalIgnoreCase) ||
         instrument.TradingClass.Equals("YM", StringComparison.OrdinalIgnoreCase) ||
         instrument.Symbol.Equals("CAC40", StringComparison.OrdinalIgnoreCase) ||
         instrument.Symbol.Equals("YM", StringComparison.OrdinalIgnoreCase) ||
         instrument.DisplaySymbol.StartsWith("FCE", StringComparison.OrdinalIgnoreCase) ||
         instrument.DisplaySymbol.StartsWith("YM", StringComparison.OrdinalIgnoreCase) ||
         instrument.LocalSymbol.StartsWith("FCE", StringComparison.OrdinalIgnoreCase) ||
         instrument.LocalSymbol.StartsWith("YM", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Rebuilds the maintenance panel from the current state. The counts are computed once, before
    /// the bindings. Example: 5 configured with 2 missing gives present = 3.
    /// </summary>
    private void RefreshRecoveryState()
    {
        var configured = _providedDefinitions.Count;
        var present = configured - MissingConfiguredDefinitions().Count;
        var missing = MissingConfiguredDefinitions().Count;
        Localization.Loc.BindExpression(ConfiguredStatusLabel, TextBlock.TextProperty, () => configured == 0
            ? Localization.Loc.Text("Replay_Aucun_instrument_standard_configure_42746bb")
            : _coverage is null
                ? _session.Archive is null
                    ? Localization.Loc.Text("Replay_Load_a_recording_to_check_configured_instrume_e0f163a")
                : Localization.Loc.Text("Replay_Backtests_and_repairs_unlock_after_verificati_aa2dd7f")
            : Localization.Loc.Format("Replay_0_N0_deja_present_s_1_N0_instrument_s_configu_680561f", present, missing), "Replay_");
        RecordingToolsButton.IsEnabled = !_busy && CanUseLocalRecordingTools();
        Localization.Loc.BindExpression(RecordingToolsHint, TextBlock.TextProperty, () =>
            IsCloudSource
                ? Localization.Loc.Text("Replay_Cloud_history_is_read_only_79950c1")
                : _bundleLibrary is not null
                ? Localization.Loc.Text("Replay_Verified_backups_are_read_only_3f12190")
                : _session.Archive is not null && _verifiedRecording is null
                ? Localization.Loc.Text("Replay_Available_after_verification_19c0824")
                : !CanUseLocalRecordingTools()
                ? Localization.Loc.Text("Replay_Load_a_local_recording_to_use_these_tools_12aef57")
                : Localization.Loc.Text("Replay_Repair_add_instruments_or_remove_duplicates_7d11e23"), "Replay_");
        // The repair target is read once, so the label and the button text agree even if the
        // selection changes later.
        var repairTarget = SelectedConfiguredDefinition()?.Instrument.DisplaySymbol;
        Localization.Loc.BindExpression(SelectedRepairLabel, TextBlock.TextProperty, () => repairTarget is null
            ? Localization.Loc.Text("Replay_Select_a_configured_instrument_in_Records_bef_9adce42")
            : Localization.Loc.Format("Replay_Replace_incomplete_history_for_0_Other_instru_8f26f1f", repairTarget), "Replay_");
        Localization.Loc.BindExpression(RepairSelectedButton, ContentControl.ContentProperty, () => repairTarget is null
            ? Localization.Loc.Text("Replay_Repair_selected_instrument_5ff4cc5")
            : Localization.Loc.Format("Replay_Repair_0_c124873", repairTarget), "Replay_");
        Localization.Loc.BindExpression(AddTargetLabel, TextBlock.TextProperty, () =>
        {
            if (!SelectedRecordingIsLoaded() || SessionDateInput.SelectedItem is not SessionDateChoice selectedDate)
                return Localization.Loc.Text("Replay_Load_a_local_recording_and_select_its_trading_68d9b22");
            return Localization.Loc.Format("Replay_Download_history_from_IB_for_0_yyyy_MM_dd_FCE_ee03937", selectedDate.Date);
        }, "Replay_");
        Localization.Loc.BindExpression(MaintenanceFileLabel, TextBlock.TextProperty, () =>
            _session.Archive is { } archive ? Path.GetFileName(archive.Path) : Localization.Loc.Text("Replay_No_local_recording_loaded_55d7298"), "Replay_");
        Localization.Loc.BindExpression(CompactionStatusLabel, TextBlock.TextProperty, () =>
        {
            if (!SelectedRecordingIsLoaded())
                return Localization.Loc.Text("Replay_Load_a_local_recording_to_check_for_duplicate_3b40c20");
            return _coverage?.HasIdenticalBarDuplicates == true
                ? Localization.Loc.Text("Replay_Identical_duplicate_bars_were_found_in_this_r_e6e75c0")
                : Localization.Loc.Text("Replay_No_identical_duplicate_bars_found_There_is_no_a5916ce");
        }, "Replay_");
        MaintenanceCancelButton.IsVisible = _busy;
        // The progress label mirrors the operation message when one is visible, and otherwise
        // shows the general status only while busy.
        MaintenanceProgressLabel.Text = OperationMessageLabel.IsVisible
            ? OperationMessageLabel.Text
            : _busy ? StatusLabel.Text : string.Empty;
        // While busy, the recovery status label is not bound again, so the progress text written
        // by RunRecoveryAsync stays in place, and button enablement is not recomputed here.
        if (_busy)
            return;
        Localization.Loc.BindExpression(RecoveryStatusLabel, TextBlock.TextProperty, () =>
            IsCloudSource
                ? Localization.Loc.Text("Replay_Cloud_history_is_read_only_Choose_Local_in_Re_1e0265d")
                : _bundleLibrary is not null
                ? Localization.Loc.Text("Replay_Verified_backups_are_read_only_3f12190")
                : !SelectedRecordingIsLoaded()
                ? Localization.Loc.Text("Replay_Load_a_local_recording_in_Records_then_open_t_1d951a8")
                : _recovery is null
                ? Localization.Loc.Text("Replay_Connect_to_IB_to_download_or_repair_history_D_12287c7")
                : Localization.Loc.Text("Replay_Ready_Downloads_and_repairs_update_this_local_a4f88b8"), "Replay_");
        RecoverMissingButton.IsEnabled = CanRecoverMissing();
        RepairSelectedButton.IsEnabled = CanRepairSelected();
        SearchInstrumentsButton.IsEnabled = CanSearchInstruments();
        AddSelectedInstrumentButton.IsEnabled = CanAddSelectedInstrument();
    }

    /// <summary>
    /// Without a quote, reports the last update time and the feed state instead. Missing prices
    /// render as "—" through the price format. The change appears only when the previous close is
    /// known and non-zero: last 101.5 with close 100 gives " · Δ 1.5000". A second fragment with
    /// the raw volume and the session low/high is appended.
    /// </summary>
    private static string DescribeQuote(
        InstrumentRuntimeState state,
        DeskPriceFormat format)
    {
        var quote = state.Quote;
        if (quote is null)
            return Localization.Loc.Format("Replay_No_quote_at_0_HH_mm_ss_UTC_feed_1_b02f73b", state.LastUpdatedUtc, state.QuoteStatus.State);
        var change = quote.PreviousClose is { } close && close != 0
            ? $" · Δ {quote.Last - close:N4}"
            : "";
        return Localization.Loc.Format(
            "Replay_Last_0_N4_1_Bid_2_N4_3_N0_Ask_4_N4_5_N0_1e7f5e1",
            format.Format(quote.Last, "—"), change,
            format.Format(quote.Bid, "—"), quote.BidSize, format.Format(quote.Ask, "—"), quote.AskSize)
            + Localization.Loc.Format("Replay_Compteur_IB_brut_0_N0_Low_1_High_2_b3aacd3", quote.Volume, format.Format(quote.SessionLow, "—"), format.Format(quote.SessionHigh, "—"));
    }
}
