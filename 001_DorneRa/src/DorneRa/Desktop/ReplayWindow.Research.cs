/*
 * Keeps the replay window's execution annotations and the auto-trade simulation history in step
 * with the current replay snapshot. RenderExecutionAnnotations merges recorded ledger executions
 * with simulated backtest annotations into rows and chart markers, and skips the work when a stamp
 * of its inputs is unchanged; RenderAnnotationPage then pages the rows and picks which markers the
 * chart shows. RefreshAutoSimulation loads decision history either from the display snapshot or
 * from the completed backtest result, and RenderAutoHistoryPage and RenderSelectedAutoSimulation
 * fill the picker and the readout. The _updating flags are set while list contents are replaced in
 * code, so the selection-changed handlers ignore those changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using TALRIVO.Domain;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using TALRIVO.Application.Services;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop;

public partial class ReplayWindow
{
    /// <summary>
    /// Clearing the stamp forces RenderExecutionAnnotations past its unchanged-input check, and the
    /// list goes back to its first page.
    /// </summary>
    private void AnnotationOptionsChanged(object? sender, RoutedEventArgs e)
    {
        _annotationStamp = null;
        _annotationPage = 0;
        if (_session != null)
            RenderExecutionAnnotations(_session.Snapshot);
    }

    /// <summary>
    /// Selection changes raised while RenderExecutionAnnotations repopulates the combo are ignored,
    /// so they cannot overwrite the stored ledger key.
    /// </summary>
    void ChartLedgerChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_updatingChartChoices)
            return;
        _annotationLedgerKey =
            (ChartLedgerInput.SelectedItem as TradingChoice)?.Key;
        AnnotationOptionsChanged(sender, e);
    }

    /// <summary>
    /// Rebuilds annotation rows and chart markers for a snapshot, but returns early when the stamp,
    /// session and backtest all match the last render.
    /// </summary>
    private void RenderExecutionAnnotations(ReplaySnapshot snapshot)
    {
        // A different session means the old ledger key, combo signature, selection and page no
        // longer apply. Clearing the signature forces the combo to be repopulated below.
        if (_annotationSession != null && _annotationSession != _session)
        {
            _annotationLedgerKey = null;
            _chartChoiceSignature = "";
            _selectedAnnotationId = null;
            _annotationPage = 0;
        }
        var choices = snapshot.TradingLedgers.Select(ledger => new TradingChoice(ledger))
            .ToArray();
        // The signature changes when a ledger appears or disappears, its source recording changes,
        // or its execution count changes; for example "A:r1:3|B:r2:0" becomes "A:r1:4|B:r2:0"
        // after one fill. Only then is the combo rebuilt.
        string choiceSignature = string.Join('|',
            choices.Select(choice =>
                $"{choice.Key}:{choice.Item.SourceRecordingId}:{choice.Item.Ledger.Executions.Count}"));
        if (choiceSignature != _chartChoiceSignature)
        {
            _updatingChartChoices = true;
            try
            {
                _chartChoiceSignature = choiceSignature;
                // An existing key is kept even if no choice matches it. In that case SelectedItem
                // becomes null, and no recorded ledger is used further down.
                if (_annotationLedgerKey == null)
                    _annotationLedgerKey = choices.FirstOrDefault()?.Key;
                ChartLedgerInput.ItemsSource = choices;
                ChartLedgerInput.SelectedItem = choices.FirstOrDefault(choice =>
                    choice.Key == _annotationLedgerKey);
            }
            finally { _updatingChartChoices = false; }
        }
        var instrument = InstrumentInput.SelectedItem as ResolvedInstrument;
        // The stamp joins every input that affects the rows, summary and button state, including
        // _busy because it gates export. Equal stamps with the same session and backtest
        // references mean nothing needs redrawing.
        string stamp =
            $"{snapshot.EventsProcessed}|{snapshot.PositionUtc:O}|{snapshot.State}|{instrument?.StableKey}|{instrument?.ConId}|{PriceChart.PriceFormat}|" +
            $"{_annotationLedgerKey}|{RecordedMarkersInput.IsChecked}|{SimulatedMarkersInput.IsChecked}|{_busy}";
        if (stamp == _annotationStamp
            && ReferenceEquals(_annotationSession, _session)
            && ReferenceEquals(_annotationBacktest, _backtest))
            return;
        _annotationStamp = stamp;
        _annotationSession = _session;
        _annotationBacktest = _backtest;
        // When recorded markers are off, a null ledger is passed to Build.
        var selectedLedger = RecordedMarkersInput.IsChecked == true
            ? choices.FirstOrDefault(choice => choice.Key == _annotationLedgerKey)?.Item
            : null;
        // Simulated annotations need an instrument, the checkbox and a non-faulted state. A
        // missing backtest or a null result falls back to an empty list.
        IReadOnlyList<ReplayExecutionAnnotation> simulated =
            instrument != null && SimulatedMarkersInput.IsChecked == true
            && snapshot.State != ReplayPlaybackState.Faulted
                ? _backtest?.ReadExecutionAnnotations(instrument,
                    snapshot.PositionUtc, snapshot.EventsProcessed)
                    ?? Array.Empty<ReplayExecutionAnnotation>()
                : Array.Empty<ReplayExecutionAnnotation>();
        // A faulted replay shows no markers at all. Recorded and simulated annotations are merged
        // newest first, and ties are broken by origin and then by ordinal id so the order is
        // stable.
        var annotations = instrument == null || snapshot.State == ReplayPlaybackState.Faulted
            ? Array.Empty<ReplayExecutionAnnotation>()
            : ReplayExecutionAnnotations.Build(instrument, snapshot.PositionUtc,
                    selectedLedger, null)
                .Concat(simulated)
                .OrderByDescending(value => value.KnownAtUtc)
                .ThenBy(value => value.Origin)
                .ThenBy(value => value.Id, StringComparer.Ordinal)
                .ToArray();
        // Bucket start times let BarFor place each plottable annotation on a chart bar. Rows whose
        // CanPlot is false get a null bar.
        var starts = PriceChart.Buckets.Select(value => value.TimestampUtc).ToArray();
        _annotationRows = annotations.Select(value => new AnnotationRow(value, value.CanPlot ? ReplayExecutionAnnotations.BarFor(value.KnownAtUtc!.Value, starts) : null, PriceChart.PriceFormat)).ToArray();
        // Only rows placed on a chart bar become chart markers. The list can still show rows that
        // have no marker.
        _availableMarkers = _annotationRows.Where(value => value.Bar.HasValue)
            .Select(CreateChartMarker).ToArray();
        // A selection whose annotation is gone after the rebuild is dropped.
        if (!_annotationRows.Any(value => value.Value.Id == _selectedAnnotationId))
            _selectedAnnotationId = null;
        Loc.BindExpression(AnnotationSummary, TextBlock.TextProperty, () =>
            Loc.Format("Replay_Filled_triangles_recorded_outlined_triangles__0ad90a1",
                _availableMarkers.Count, _annotationRows.Count, MaximumChartMarkers) +
            Loc.Text("Replay_Chart_time_UTC_Recorded_markers_use_first_rec_11ee409"), "Replay_");
        // A faulted replay binds the fault message to the same summary text right after the count
        // summary.
        if (snapshot.State == ReplayPlaybackState.Faulted)
            Loc.BindExpression(AnnotationSummary, TextBlock.TextProperty, () =>
                Loc.Text("Replay_Chart_markers_stop_when_playback_faults_2e349a8"), "Replay_");
        RenderAnnotationPage();
    }

    /// <summary>
    /// The bar must be set, which callers ensure by filtering on Bar.HasValue. A null IsBuy is
    /// drawn as a sell.
    /// </summary>
    private static MiniPriceChartMarker CreateChartMarker(AnnotationRow row) =>
        new(row.Value.Id, row.Bar!.Value, row.Value.Price, row.Value.IsBuy == true,
            row.Value.Origin == ReplayExecutionOrigin.Simulated, row.Label);

    private void RenderAnnotationPage()
    {
        // Clamps the page to the last page that has rows. With a page size of 10 and 25 rows the
        // highest page is 24 / 10 = 2, and with no rows it is 0.
        _annotationPage = Math.Clamp(_annotationPage, 0,
            Math.Max(0, (_annotationRows.Count - 1) / AnnotationPageSize));
        _updatingAnnotationList = true;
        try
        {
            // The selected row is restored only if it falls on this page; otherwise the list shows
            // no selection.
            var pageRows = _annotationRows.Skip(_annotationPage * AnnotationPageSize)
                .Take(AnnotationPageSize).ToArray();
            AnnotationList.ItemsSource = pageRows;
            AnnotationList.SelectedItem = pageRows.FirstOrDefault(row =>
                row.Value.Id == _selectedAnnotationId);
        }
        finally { _updatingAnnotationList = false; }
        // With a page size of 10, page 2 of 25 rows reads as rows 21 to 25 of 25.
        Loc.BindExpression(AnnotationPageLabel, TextBlock.TextProperty, () =>
            _annotationRows.Count == 0
                ? Loc.Text("Replay_No_executions_at_this_position_c2d7ea0")
                : Loc.Format("Replay_0_N0_1_N0_of_2_N0_3f29e2c",
                    _annotationPage * AnnotationPageSize + 1,
                    Math.Min((_annotationPage + 1) * AnnotationPageSize, _annotationRows.Count),
                    _annotationRows.Count), "Replay_");
        PreviousAnnotationPage.IsEnabled = _annotationPage > 0;
        NextAnnotationPage.IsEnabled =
            (_annotationPage + 1) * AnnotationPageSize < _annotationRows.Count;
        // Export needs an idle window, at least one row and a replay that has not faulted.
        ExportAnnotationsButton.IsEnabled = !_busy && _annotationRows.Count > 0
            && _session.Snapshot.State != ReplayPlaybackState.Faulted;
        // Keep the selected marker on the chart even when it ranks past
        // the marker cap, replacing the last capped marker if needed.
        var markers = _availableMarkers.Take(MaximumChartMarkers).ToList();
        var selectedMarker = _availableMarkers.FirstOrDefault(value =>
            value.Id == _selectedAnnotationId);
        if (selectedMarker != null && !markers.Any(value =>
            value.Id == selectedMarker.Id))
        {
            if (markers.Count == MaximumChartMarkers)
                markers.RemoveAt(markers.Count - 1);
            markers.Add(selectedMarker);
        }
        PriceChart.Markers = markers;
        PriceChart.SelectedMarkerId = _selectedAnnotationId;
    }

    /// <summary>
    /// Handles a marker picked on the chart. Ids not found among the current rows are ignored.
    /// Otherwise the code selects the row, jumps to its page, switches the detail tabs to index 1
    /// and scrolls the row into view.
    /// </summary>
    private void SelectChartAnnotation(string id)
    {
        int index = _annotationRows.ToList().FindIndex(row => row.Value.Id == id);
        if (index < 0)
            return;
        _selectedAnnotationId = id;
        _annotationPage = index / AnnotationPageSize;
        MarketDetailTabs.SelectedIndex = 1;
        RenderAnnotationPage();
        // RenderAnnotationPage has just selected the row on its page, so SelectedItem is set here.
        AnnotationList.ScrollIntoView(AnnotationList.SelectedItem!);
    }

    /// <summary>
    /// A selection made by the user re-renders the page, which moves the chart highlight and can
    /// bring a capped marker back onto the chart.
    /// </summary>
    private void AnnotationSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (_updatingAnnotationList)
            return;
        _selectedAnnotationId = (AnnotationList.SelectedItem as AnnotationRow)?.Value.Id;
        RenderAnnotationPage();
    }

    private void PreviousAnnotations(object? sender, RoutedEventArgs e)
    {
        _annotationPage = Math.Max(0, _annotationPage - 1);
        RenderAnnotationPage();
    }

    private void NextAnnotations(object? sender, RoutedEventArgs e)
    {
        // The next page is capped at the last page that has rows, using the same formula as the
        // clamp in RenderAnnotationPage.
        _annotationPage = Math.Min(_annotationPage + 1, Math.Max(0,
            (_annotationRows.Count - 1) / AnnotationPageSize));
        RenderAnnotationPage();
    }

    /// <summary>
    /// Runs through ExecuteAsync with its cancellation token. The preview object is built before
    /// the save picker opens, and a cancelled picker returns null, so nothing is written.
    /// </summary>
    private async void ExportAnnotations(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            object export = await GetAnnotationPreviewAsync();
            var target = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Loc.Text("Replay_Export_all_selected_execution_annotations_f246389"),
                SuggestedFileName = "dornera-execution-annotations.json",
                DefaultExtension = "json"
            });
            if (target != null)
                await PublishReplayJsonAsync(target, export,
                    new JsonSerializerOptions { WriteIndented = true },
                    token);
        });
    }

    /// <summary>
    /// Keeps the optional simulation history in step with the exact
    /// replay snapshot. A just-completed simulation deliberately
    /// defaults to the newest accepted automatic trade, but remains
    /// fully browsable. An in-progress or cancelled simulation exposes
    /// only the decisions made so far.
    /// </summary>
    private void RefreshAutoSimulation(BacktestDisplaySnapshot? display,
        ReplaySnapshot snapshot)
    {
        // The panel appears only for the two automatic bracket strategies. The decision details
        // expander is collapsed or expanded only when visibility flips, so later refreshes leave
        // the user's choice alone.
        bool panel = display?.Configuration.Strategy is
            BacktestStrategy.AutoTradeT2QualifiedBracket
            or BacktestStrategy.AutoTradeLateStartBracket;
        if (AutoSimulationPanel.IsVisible != panel)
        {
            AutoSimulationPanel.IsVisible = panel;
            BacktestDecisionDetails.IsExpanded = !panel;
        }
        // Full results are used only when playback has completed and the study phase is complete. A
        // running or faulted replay keeps the partial history.
        bool complete = snapshot.State == ReplayPlaybackState.Completed
            && display?.Study.Phase == BacktestStudyPhase.Complete;
        // The history is reloaded only when the display object, the engine or completeness
        // changes.
        if (ReferenceEquals(display, _autoHistoryDisplay)
            && ReferenceEquals(_backtest, _autoHistoryEngine)
            && complete == _autoHistoryComplete)
            return;
        // A new engine discards the record that the user picked a decision.
        bool sameEngine = ReferenceEquals(_backtest, _autoHistoryEngine);
        if (!sameEngine)
            _autoUserSelected = false;
        // The current choice is kept only for the same engine, and only if the earlier history was
        // complete or the user chose it. Otherwise the default choice below applies.
        long? selected = sameEngine && (_autoHistoryComplete || _autoUserSelected)
            ? (AutoSimulationDecisionInput.SelectedItem as AutoSimulationChoice)?.Decision.Sequence
            : null;
        _autoHistoryDisplay = display;
        _autoHistoryEngine = _backtest;
        _autoHistoryComplete = complete;
        // The configuration is stored only while the panel is shown; RenderSelectedAutoSimulation
        // needs it to build a readout.
        _autoHistoryConfiguration = panel ? display!.Configuration : null;
        if (!panel)
        {
            _autoHistory = Array.Empty<AutoTradeDecision>();
            _autoHistoryPlans = Array.Empty<SimulatedBracketPlan>();
            _autoHistoryPage = 0;
        }
        else if (complete)
        {
            // Only the completed engine earns its full decision history
            // and its bracket plans.
            var result = _backtest!.Result;
            _autoHistory = result.AutoTradeDecisions;
            _autoHistoryPlans = result.Brackets;
        }
        else
        {
            // An in-progress or cancelled replay has not published
            // its result yet; the display snapshot carries the
            // decisions made so far.
            _autoHistory = display!.AutoTradeDecisions;
            _autoHistoryPlans = Array.Empty<SimulatedBracketPlan>();
        }
        // If the kept decision is not found in the new history, the code falls back to the newest
        // submitted decision when complete, or else to the newest decision. If nothing was
        // submitted it also takes the newest.
        int index = selected.HasValue ? Index(selected.Value) : -1;
        if (index < 0)
        {
            // Newest accepted automatic trade when complete, else the
            // newest decision of the simulation so far.
            index = complete ? LastAcceptedIndex() : _autoHistory.Count - 1;
            if (index < 0)
                index = _autoHistory.Count - 1;
        }
        // Pages count from the newest decision. With 30 decisions, index 5 and a page size of 10,
        // the decision sits (30 - 1 - 5) / 10 = page 2.
        _autoHistoryPage = index < 0
            ? 0
            : (_autoHistory.Count - 1 - index) / AutoDecisionPageSize;
        RenderAutoHistoryPage(index < 0 ? null : _autoHistory[index].Sequence);

        // Linear search by sequence number; returns -1 when the sequence is absent.
        int Index(long sequence)
        {
            for (int index = 0; index < _autoHistory.Count; index++)
                if (_autoHistory[index].Sequence == sequence)
                    return index;
            return -1;
        }
        // Scans backwards for the newest decision whose execution reason is Submitted.
        int LastAcceptedIndex()
        {
            for (int index = _autoHistory.Count - 1; index >= 0; index--)
                if (_autoHistory[index].ExecutionReason
                    == FutureTrendDecisionReason.Submitted)
                    return index;
            return -1;
        }
    }

    private void RenderAutoHistoryPage(long? selected = null)
    {
        int offset = _autoHistoryPage * AutoDecisionPageSize;
        // Page offsets count from the newest decision. With 25 decisions, a page size of 10 and
        // page 2, the offset is 20 and the page takes min(10, 5) = 5 items, mapped to history
        // indices 4 down to 0.
        var choices = Enumerable.Range(offset,
                Math.Min(AutoDecisionPageSize,
                    Math.Max(0, _autoHistory.Count - offset)))
            .Select(index => new AutoSimulationChoice(
                _autoHistory[_autoHistory.Count - 1 - index])).ToArray();
        _updatingAutoHistory = true;
        try
        {
            AutoSimulationDecisionInput.ItemsSource = choices;
            // If the requested decision is not on this page, or none was requested, the newest
            // decision on the page is selected.
            AutoSimulationDecisionInput.SelectedItem =
                choices.FirstOrDefault(choice => choice.Decision.Sequence == selected)
                ?? choices.FirstOrDefault();
        }
        finally { _updatingAutoHistory = false; }
        // The total comes from the display snapshot and can exceed the number of loaded decisions
        // while the simulation is incomplete. The page count rounds up and is never below 1.
        int total = _autoHistoryDisplay?.AutoTradeDecisionCount ?? 0;
        Loc.BindExpression(AutoSimulationHistoryLabel, TextBlock.TextProperty, () =>
            (_autoHistoryComplete
                ? Loc.Format("Replay_All_0_decisions_from_the_completed_simulation_fa77c6b", total)
                : Loc.Format("Replay_Latest_0_of_1_decisions_at_the_current_comput_1bfe1c6",
                    _autoHistory.Count, total)) +
            Loc.Format("Replay_Page_0_1_newest_first_Choosing_a_decision_doe_55d7755",
                _autoHistoryPage + 1,
                Math.Max(1, (_autoHistory.Count + AutoDecisionPageSize - 1)
                    / AutoDecisionPageSize)), "Replay_");
        AutoNewerPageButton.IsEnabled = _autoHistoryPage > 0;
        AutoOlderPageButton.IsEnabled = offset + AutoDecisionPageSize < _autoHistory.Count;
        AutoSimulationDecisionInput.IsEnabled = choices.Length > 0;
        RenderSelectedAutoSimulation();
    }

    /// <summary>
    /// Paging counts as a user choice, so the next refresh keeps whatever this page selects. The
    /// page is rendered without a requested decision, so its newest entry is selected.
    /// </summary>
    private void AutoNewerPage(object? sender, RoutedEventArgs e)
    {
        if (_autoHistoryPage <= 0)
            return;
        _autoUserSelected = true;
        _autoHistoryPage--;
        RenderAutoHistoryPage();
    }

    /// <summary>
    /// Does nothing when no older decisions lie beyond the current page.
    /// </summary>
    private void AutoOlderPage(object? sender, RoutedEventArgs e)
    {
        if ((_autoHistoryPage + 1) * AutoDecisionPageSize >= _autoHistory.Count)
            return;
        _autoUserSelected = true;
        _autoHistoryPage++;
        RenderAutoHistoryPage();
    }

    /// <summary>
    /// Selection changes made while the page is being filled are ignored. A real pick is marked so
    /// that RefreshAutoSimulation keeps it.
    /// </summary>
    private void AutoSimulationDecisionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_updatingAutoHistory)
            return;
        _autoUserSelected = true;
        RenderSelectedAutoSimulation();
    }

    // The readout is rebuilt only when the selected decision or the
    // plan list changes.
    private void RenderSelectedAutoSimulation()
    {
        // A null decision always falls through, so the empty state is drawn even if nothing
        // changed.
        var selectedDecision = (AutoSimulationDecisionInput.SelectedItem
            as AutoSimulationChoice)?.Decision;
        if (ReferenceEquals(selectedDecision, _renderedAutoSimulation)
            && ReferenceEquals(_autoHistoryPlans, _renderedAutoPlans)
            && selectedDecision != null)
            return;
        _renderedAutoPlans = _autoHistoryPlans;
        _renderedAutoSimulation = selectedDecision;
        // No readout is projected without both a decision and a stored configuration. Price
        // formatting comes from the instruments of the current display snapshot.
        var view = selectedDecision == null || _autoHistoryConfiguration == null ? null
            : AutoTradeBacktestReadout.Project(selectedDecision,
                _autoHistoryConfiguration, _autoHistoryPlans,
                DeskPriceFormat.ForInstruments(DisplaySnapshot().Instruments!));
        Loc.BindExpression(AutoSimulationStatus, TextBlock.TextProperty, () =>
            view == null
                ? Loc.Text("Replay_No_AutoTrade_decision_at_this_replay_position_e5b2a19")
                : ReplayLocalization.Text(view.Status), "Replay_");
        ReplayLocalization.BindText(AutoSimulationMarket, TextBlock.TextProperty, view?.Market);
        ReplayLocalization.BindText(AutoSimulationLeader, TextBlock.TextProperty, view?.Leader);
        ReplayLocalization.BindText(AutoSimulationSelected, TextBlock.TextProperty, view?.Selected);
        ReplayLocalization.BindText(AutoSimulationPlan, TextBlock.TextProperty, view?.Plan);
        ReplayLocalization.BindText(AutoSimulationMethod, TextBlock.TextProperty, view?.Method);
        // Clears the candidate selections before their item sources are swapped.
        AutoSimulationRankedList.SelectedItem = AutoSimulationExcludedList.SelectedItem = null;
        AutoSimulationRankedList.ItemsSource = view?.Ranked ?? Array.Empty<AutoTradeCandidateReadout>();
        AutoSimulationExcludedList.ItemsSource = view?.Excluded ?? Array.Empty<AutoTradeCandidateReadout>();
        AutoSimulationGroupsList.ItemsSource = view?.Groups ?? Array.Empty<AutoTradeGroupReadout>();
        // Each count label compares the rows shown with the full count reported by the readout.
        Loc.BindExpression(AutoSimulationRankedCount, TextBlock.TextProperty,
            () => CandidatePageLabel(view?.Ranked.Count ?? 0, view?.RankedCount ?? 0,
                Loc.Text("Replay_market_eligible_candidates_3268b59")), "Replay_");
        Loc.BindExpression(AutoSimulationExcludedCount, TextBlock.TextProperty,
            () => CandidatePageLabel(view?.Excluded.Count ?? 0, view?.ExcludedCount ?? 0,
                Loc.Text("Replay_market_excluded_stocks_db9fb18")), "Replay_");
        Loc.BindExpression(AutoSimulationGroupCount, TextBlock.TextProperty,
            () => CandidatePageLabel(view?.Groups.Count ?? 0, view?.GroupCount ?? 0,
                Loc.Text("Replay_industry_activity_rows_94e4fbb")), "Replay_");
        Loc.BindExpression(AutoSimulationCandidateDetails, TextBlock.TextProperty,
            () => Loc.Text("Replay_Select_a_stock_to_inspect_captured_simulation_c731bb2"), "Replay_");
    }
}
