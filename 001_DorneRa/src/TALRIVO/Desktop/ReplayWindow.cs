/*
 * Builds the replay window's execution-annotation views and its AutoTrade/Momentum decision
 * history from the current replay snapshot and backtest engine. RenderExecutionAnnotations merges
 * recorded ledger executions with the simulator's saved records and maps each one to a chart
 * bucket. It then hands the rows to RenderAnnotationPage, which fills the paged list and the
 * capped chart marker set. Selection flows both ways: chart clicks arrive through
 * SelectChartAnnotation, and list picks arrive through AnnotationSelected, both sharing
 * _selectedAnnotationId and _annotationPage. The _updating* flags mute selection handlers while
 * the code itself swaps items, and the stamp/reference caches skip rebuilds when nothing relevant
 * changed.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Application.UseCases;
using TALRIVO.Desktop.Controls;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

public partial class ReplayWindow : Window
{
    internal ReplaySessionPlan BacktestSessionPlan => _backtestSessionPlan;

    private void AnnotationOptionsChanged(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Clearing the stamp forces the next render to rebuild even if no snapshot value moved,
        // and the list returns to its first page.
        _annotationStamp = null;
        _annotationPage = 0;
        if (_session is not null) RenderExecutionAnnotations(_session.Snapshot);
    }

    private void ChartLedgerChanged(object? s, Avalonia.Controls.SelectionChangedEventArgs e)
    {
        // Replacing ItemsSource or SelectedItem inside RenderExecutionAnnotations raises this
        // event; without the guard, that would overwrite the chosen ledger key, possibly with
        // null.
        if (_updatingChartChoices) return;
        _annotationLedgerKey = (ChartLedgerInput.SelectedItem as TradingChoice)?.Key;
        AnnotationOptionsChanged(s, e);
    }

    private void RenderExecutionAnnotations(ReplaySnapshot snapshot)
    {
        // A different session since the last render invalidates the ledger choice, the combo
        // contents, the selection and the page, so they are reset before anything is rebuilt.
        if (_annotationSession is not null && _annotationSession != _session)
        {
            _annotationLedgerKey = null;
            _chartChoiceSignature = "";
            _selectedAnnotationId = null;
            _annotationPage = 0;
        }
        var options = snapshot.TradingLedgers.Select(x => new TradingChoice(x)).ToArray();
        var signature = string.Join('|', options.Select(o => o.Key + "\u001f" + o.Label));
        if (signature != _chartChoiceSignature)
        {
            _updatingChartChoices = true;
            try
            {
                _chartChoiceSignature = signature;
                // An existing key is kept even if it is no longer offered; in that case
                // SelectedItem becomes null and no recorded ledger is used below.
                _annotationLedgerKey ??= options.FirstOrDefault()?.Key;
                ChartLedgerInput.ItemsSource = options;
                ChartLedgerInput.SelectedItem = options.FirstOrDefault(o =>
                    o.Key == _annotationLedgerKey);
            }
            finally { _updatingChartChoices = false; }
        }
        var instrument = InstrumentInput.SelectedItem as ResolvedInstrument;
        // The stamp collects every input that changes the output: position, state, instrument,
        // ledger, both checkboxes and busy. Together with the same session and engine references,
        // an equal stamp means the previous rows are still valid.
        var stamp = $"{snapshot.EventsProcessed}|{snapshot.PositionUtc:O}|" +
            $"{snapshot.State}|{instrument?.StableKey}|{instrument?.ConId}|" +
            $"{_annotationLedgerKey}|{RecordedMarkersInput.IsChecked}|" +
            $"{SimulatedMarkersInput.IsChecked}|{_busy}";
        if (_annotationStamp == stamp && _annotationSession == _session
            && _annotationBacktest == _backtest) return;
        _annotationStamp = stamp;
        _annotationSession = _session;
        _annotationBacktest = _backtest;
        // Recorded executions come only from the ledger whose key matches the chosen one, and only
        // when the recorded checkbox is checked.
        var recorded = RecordedMarkersInput.IsChecked == true
            ? options.FirstOrDefault(o => o.Key == _annotationLedgerKey)?.Item : null;
        // Simulated records are requested only with an instrument, the simulated checkbox checked
        // and a valid recording; a missing engine also yields null, which becomes an empty array.
        var savedRangeRecords = instrument is not null &&
            SimulatedMarkersInput.IsChecked == true &&
            snapshot.State != ReplayPlaybackState.ValidationFailed
            ? _backtest?.ReadExecutionAnnotations(
                instrument, snapshot.PositionUtc, snapshot.EventsProcessed)
            : null;
        savedRangeRecords ??= [];
        // Rows are newest first, with ties broken by origin and then ordinal source key, so the
        // order is deterministic and the marker cap below keeps the newest executions.
        var annotations = instrument is null ||
            snapshot.State == ReplayPlaybackState.ValidationFailed
            ? Array.Empty<ReplayExecutionAnnotation>()
            : ReplayExecutionAnnotations.Build(
                instrument, snapshot.PositionUtc, recorded)
                .Concat(savedRangeRecords)
                .OrderByDescending(a => a.Occurred)
                .ThenBy(a => a.Origin)
                .ThenBy(a => a.SourceKey, StringComparer.Ordinal)
                .ToArray();
        // Array.BinarySearch expects the bucket starts in ascending order; it returns the exact
        // bucket index or a negative complement when the time falls between starts.
        var starts = PriceChart.Buckets.Select(b => b.Start).ToArray();
        _annotationRows = annotations.Select(a =>
        {
            var index = Array.BinarySearch(starts, a.Occurred);
            var bucket = ExecutionChartTiming.BucketForTimestamp(
                starts, a.Occurred);
            // A negative bucket from ExecutionChartTiming leaves Bucket null, so the execution
            // stays in the paged list but never becomes a chart marker.
            return new AnnotationRow(a, index, bucket >= 0 ? bucket : null);
        }).ToArray();
        _availableMarkers = _annotationRows.Where(r => r.Bucket is not null)
            .Select(r => new MiniPriceChartMarker(
                r.Value.Id, r.Value.Occurred, r.Bucket!.Value, r.Value.Side,
                r.Value.Origin, r.Value.Series, r.Value.DisplayPrice,
                r.Value.CountsTowardRealizedAccounting, r.Value.PresentationOrder))
            .ToArray();
        // A selection whose row disappeared is dropped, so neither the list nor the chart
        // highlights a stale id.
        if (!_annotationRows.Any(r => r.Value.Id == _selectedAnnotationId))
            _selectedAnnotationId = null;
        AnnotationSummary.Text = "Filled triangles: recorded · outlined triangles: simulated · up: buy / down: sell. " +
            $"{_availableMarkers.Count:N0} chartable / {_annotationRows.Count:N0} executions; " +
            $"at most {MaximumChartMarkers:N0} markers.\n" +
            "Chart time: UTC. Recorded markers use first receipt time; raw broker time is in details. Corrected executions and times without a recorded 5s bar stay in the paged list.";
        // This replaces the summary entirely; under validation failure the annotation array is
        // empty.
        if (snapshot.State == ReplayPlaybackState.ValidationFailed)
            AnnotationSummary.Text = "Recording validation failed. Reopen the recordings before inspecting execution annotations.";
        RenderAnnotationPage();
    }

    private void RenderAnnotationPage()
    {
        // The last page index is (count − 1) / size; for 25 rows and page size 10 that is page 2.
        // With 0 rows, Math.Max keeps it at 0. The clamp also absorbs out-of-range steps from the
        // page buttons and shrinking row sets.
        _annotationPage = Math.Clamp(_annotationPage, 0,
            Math.Max(0, (_annotationRows.Count - 1) / AnnotationPageSize));
        _updatingAnnotationList = true;
        List<MiniPriceChartMarker> availableMarkers;
        try
        {
            // The flag stays set while items and selection are swapped, so AnnotationSelected does
            // not treat these changes as user picks.
            var page = _annotationRows.Skip(_annotationPage * AnnotationPageSize)
                .Take(AnnotationPageSize).ToArray();
            AnnotationList.ItemsSource = page;
            AnnotationList.SelectedItem = page.FirstOrDefault(r => r.Value.Id == _selectedAnnotationId);
        }
        finally { _updatingAnnotationList = false; }
        // Page 1 of 25 rows with size 10 reads "11–20 of 25", and page 2 reads "21–25 of 25".
        AnnotationPageLabel.Text = _annotationRows.Count == 0 ? "No executions at this position"
            : $"{_annotationPage * AnnotationPageSize + 1:N0}–{Math.Min((_annotationPage + 1) * AnnotationPageSize, _annotationRows.Count):N0} of {_annotationRows.Count:N0}";
        PreviousAnnotationPage.IsEnabled = _annotationPage > 0;
        NextAnnotationPage.IsEnabled = (_annotationPage + 1) * AnnotationPageSize < _annotationRows.Count;
        ExportAnnotationsButton.IsEnabled = !_busy && _annotationRows.Count > 0 &&
            _session.Snapshot.State != ReplayPlaybackState.ValidationFailed;
        // Markers are capped at MaximumChartMarkers. A selected marker beyond the cap replaces the
        // last kept one: with a cap of 500, the first 499 plus the selection are drawn, so the
        // highlight stays visible.
        availableMarkers = _availableMarkers.Take(MaximumChartMarkers).ToList();
        var selected = _availableMarkers.FirstOrDefault(m => m.Id == _selectedAnnotationId);
        if (selected is not null && !availableMarkers.Any(m => m.Id == selected.Id))
        {
            if (availableMarkers.Count == MaximumChartMarkers)
                availableMarkers.RemoveAt(availableMarkers.Count - 1);
            availableMarkers.Add(selected);
        }
        PriceChart.Markers = availableMarkers;
        PriceChart.SelectedMarkerId = _selectedAnnotationId;
    }

    private void SelectChartAnnotation(string id)
    {
        // The page is derived from the row's position in the full list; index 23 with page size 10
        // lands on page 2.
        var index = _annotationRows.ToList().FindIndex(row => row.Value.Id == id);
        if (index < 0) return;
        _selectedAnnotationId = id;
        _annotationPage = index / AnnotationPageSize;
        // Switches the details tab control to its second tab before rendering the page that holds
        // the row.
        MarketDetailTabs.SelectedIndex = 1;
        RenderAnnotationPage();
        // Scrolling happens after RenderAnnotationPage, because that is where SelectedItem is
        // assigned.
        AnnotationList.ScrollIntoView(AnnotationList.SelectedItem!);
    }

    private void AnnotationSelected(object? s, Avalonia.Controls.SelectionChangedEventArgs e)
    {
        if (_updatingAnnotationList) return;
        // A cleared selection yields null; re-rendering then updates the chart's highlighted
        // marker.
        _selectedAnnotationId = (AnnotationList.SelectedItem as AnnotationRow)?.Value.Id;
        RenderAnnotationPage();
    }

    private void PreviousAnnotations(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // No bound check here; RenderAnnotationPage clamps the page into range.
        _annotationPage--;
        RenderAnnotationPage();
    }

    private void NextAnnotations(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _annotationPage++;
        RenderAnnotationPage();
    }

    private async void ExportAnnotations(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            // The export is captured before the file picker opens, so it reflects the paused
            // position rather than wherever playback would move during the dialog.
            var export = await CaptureAnnotationExportAsync();
            var file = await StorageProvider.SaveFilePickerAsync(new()
            {
                Title = "Export all selected execution annotations",
                SuggestedFileName = "dornera-execution-annotations.json",
                DefaultExtension = "json",
            });
            if (file is not null) await PublishReplayJsonAsync(
                file, export,
                new() { WriteIndented = true }, token);
        });
    }

    private async Task<object> CaptureAnnotationExportAsync()
    {
        // Pausing first fixes the snapshot, and re-rendering ensures _annotationRows match that
        // paused position before they are exported.
        await _session!.PauseAsync();
        var snapshot = _session.Snapshot;
        RenderExecutionAnnotations(snapshot);
        if (snapshot.State == ReplayPlaybackState.ValidationFailed ||
            _session.LastError is not null || _annotationRows.Count == 0)
            throw new InvalidOperationException(
                "Select executions from a valid replay prefix first.");
        // An anonymous object carries the export; EventsProcessed takes its property name from the
        // snapshot member.
        return new
        {
            SchemaVersion = 1, StudyMode = BuildIdentity.Version,
            Archive = _session.Archive,
            Position = snapshot.PositionUtc, snapshot.EventsProcessed,
            Instrument = InstrumentInput.SelectedItem as ResolvedInstrument, RecordedChartMarkers = RecordedMarkersInput.IsChecked == true,
            SimulatedChartMarkers = SimulatedMarkersInput.IsChecked == true,
            ChartLedger = _annotationLedgerKey,
            Timestamps = "Recorded: first receipt time, raw broker time retained. Simulated: simulator fill time. Neither series asserts broker execution at receipt time.",
            Annotations = _annotationRows.Select(r => r.Value).ToArray(),
        };
    }

    /// <summary>
    /// Keeps the current AutoTrade decision selected when background
    /// processing advances, while providing deliberate access to the rest of
    /// the completed simulation's ranking evidence.
    /// </summary>
    private void RefreshAutoSimulation(
        Application.Services.BacktestDisplaySnapshot? display, ReplaySnapshot snapshot)
    {
        // A null display makes the pattern fail, so the panel is hidden. Visibility and the
        // expander are touched only on change, so a user's expander choice survives repeated
        // refreshes.
        var performance = display?.Configuration.Strategy is BacktestStrategy.AutoTrade
            or BacktestStrategy.Momentum;
        if (AutoSimulationPanel.IsVisible != performance)
        {
            AutoSimulationPanel.IsVisible = performance;
            BacktestDecisionDetails.IsExpanded = !performance;
        }
        var complete = snapshot.State == ReplayPlaybackState.Completed &&
            display?.Study.Phase == BacktestStudyPhase.Completed;
        // An identical display reference, the same engine and an unchanged completion state mean
        // the shown history is current.
        if (ReferenceEquals(display, _autoHistoryDisplay) &&
            ReferenceEquals(_backtest, _autoHistoryEngine)
            && complete == _autoHistoryComplete) return;
        // A new engine clears the user-selected flag. A selection is carried over only for the
        // same engine once complete or after a user pick; otherwise a running simulation follows
        // its newest decision.
        var retainedEngine = ReferenceEquals(_backtest, _autoHistoryEngine);
        if (!retainedEngine) _autoUserSelected = false;
        var retained = retainedEngine && (_autoHistoryComplete || _autoUserSelected)
            ? (AutoSimulationDecisionInput.SelectedItem as AutoSimulationChoice)
                ?.Decision.Sequence : null;
        _autoHistoryDisplay = display!;
        _autoHistoryEngine = _backtest;
        _autoHistoryComplete = complete;
        _autoHistoryConfiguration = performance ? display.Configuration : null;
        if (!performance)
        {
            _autoHistory = [];
            _autoHistoryPlans = [];
            _autoHistoryPage = 0;
        }
        else if (complete)
        {
            // A completed run shows the full decision list and its brackets from the engine
            // result; while running, only the display's decision list is used and there are no
            // plans.
            var result = _backtest!.Result;
            _autoHistory = result.AutoTradeDecisions;
            _autoHistoryPlans = result.Brackets;
        }
        else
        {
            _autoHistory = display!.AutoTradeDecisions;
            _autoHistoryPlans = [];
        }
        int Index(long sequence)
        {
            for (var i = 0; i < _autoHistory.Count; i++)
                if (_autoHistory[i].Sequence == sequence) return i;
            return -1;
        }
        // Finds the newest decision whose bracket was accepted, scanning from the end.
        int LastAcceptedIndex()
        {
            for (var i = _autoHistory.Count - 1; i >= 0; i--)
                if (_autoHistory[i].ExecutionReason ==
                    FutureTrendDecisionReason.BracketAccepted) return i;
            return -1;
        }
        // Preference order: the retained sequence if still present; otherwise, when complete, the
        // last accepted decision, or else the newest; the newest is also the fallback; -1 only
        // when the list is empty.
        var sequenceIndex = retained is null ? -1 : Index((long)retained);
        if (sequenceIndex < 0)
        {
            sequenceIndex = complete ? LastAcceptedIndex() : _autoHistory.Count - 1;
            if (sequenceIndex < 0) sequenceIndex = _autoHistory.Count - 1;
        }
        // Pages count newest first; with 45 decisions, index 20 and page size 10, the page is (44
        // − 20) / 10 = 2.
        _autoHistoryPage = sequenceIndex < 0 ? 0
            : (_autoHistory.Count - 1 - sequenceIndex) / AutoDecisionPageSize;
        var selected = sequenceIndex < 0 ? (long?)null
            : _autoHistory[sequenceIndex].Sequence;
        RenderAutoHistoryPage(selected);
    }

    private void RenderAutoHistoryPage(long? selected = null)
    {
        var start = _autoHistoryPage * AutoDecisionPageSize;
        // Offsets run backwards from the end of the list. Starting at 20 with 45 decisions,
        // offsets 20–29 show indices 24 down to 15.
        var page = Enumerable.Range(start, Math.Min(AutoDecisionPageSize,
            Math.Max(0, _autoHistory.Count - start)))
            .Select(offset => new AutoSimulationChoice(_autoHistory[_autoHistory.Count - 1 - offset]))
            .ToArray();
        _updatingAutoHistory = true;
        try
        {
            AutoSimulationDecisionInput.ItemsSource = page;
            // When the requested sequence is not on this page, including page-button calls that
            // pass none, the page's newest entry is selected.
            AutoSimulationDecisionInput.SelectedItem = page.FirstOrDefault(choice =>
                choice.Decision.Sequence == selected) ?? page.FirstOrDefault();
        }
        finally { _updatingAutoHistory = false; }
        // The display's total can exceed _autoHistory.Count while the simulation is still running.
        var total = _autoHistoryDisplay?.AutoTradeDecisionCount ?? 0;
        AutoSimulationHistoryLabel.Text =
            (_autoHistoryComplete
                ? $"All {total} decisions from the completed simulation are available."
                : $"Latest {_autoHistory.Count} of {total} decisions at the current computed replay boundary. Full history becomes available on completion.")
            + $"\nPage {_autoHistoryPage + 1} / {Math.Max(1, (_autoHistory.Count + AutoDecisionPageSize - 1) / AutoDecisionPageSize)} · newest first. Choosing a decision does not move replay or change the simulated portfolio.";
        AutoNewerPageButton.IsEnabled = _autoHistoryPage > 0;
        AutoOlderPageButton.IsEnabled = start + AutoDecisionPageSize < _autoHistory.Count;
        AutoSimulationDecisionInput.IsEnabled = page.Length != 0;
        RenderSelectedAutoSimulation();
    }

    private void AutoNewerPage(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_autoHistoryPage <= 0) return;
        // Marking the choice as the user's keeps it retained on later refreshes of the same
        // engine.
        _autoUserSelected = true;
        _autoHistoryPage--;
        RenderAutoHistoryPage();
    }

    private void AutoOlderPage(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Stops once the next page would start at or past the end of the history.
        if ((_autoHistoryPage + 1) * AutoDecisionPageSize >= _autoHistory.Count) return;
        _autoUserSelected = true;
        _autoHistoryPage++;
        RenderAutoHistoryPage();
    }

    private void AutoSimulationDecisionChanged(object? s, Avalonia.Controls.SelectionChangedEventArgs e)
    {
        // Item swaps made by RenderAutoHistoryPage are ignored here; only user picks set the flag.
        if (_updatingAutoHistory) return;
        _autoUserSelected = true;
        RenderSelectedAutoSimulation();
    }

    private void RenderSelectedAutoSimulation()
    {
        var decision = (AutoSimulationDecisionInput.SelectedItem as AutoSimulationChoice)
            ?.Decision;
        // Rendering is skipped only for the same non-null decision with the same plan list; a null
        // decision always re-renders so the fallback texts appear.
        if (ReferenceEquals(decision, _renderedAutoSimulation) &&
            ReferenceEquals(_autoHistoryPlans, _renderedAutoPlans) && decision is not null) return;
        _renderedAutoPlans = _autoHistoryPlans;
        _renderedAutoSimulation = decision;
        // Without a decision or a stored configuration there is no projection, and each field
        // falls back to its placeholder.
        var projection = decision is null || _autoHistoryConfiguration is null ? null
            : ViewModels.AutoTradeBacktestReadout.Project(
                decision, _autoHistoryConfiguration, _autoHistoryPlans);
        AutoSimulationStatus.Text = projection?.Status ?? "No AutoTrade decision at this replay position.";
        AutoSimulationMarket.Text = projection?.Market ?? "";
        AutoSimulationLeader.Text = projection?.Leader ?? "";
        AutoSimulationSelected.Text = projection?.Selected ?? "";
        AutoSimulationPlan.Text = projection?.Plan ?? "";
        AutoSimulationMethod.Text = projection?.Method ?? "";
        // Selections are cleared before ItemsSource is replaced, so no stale candidate stays
        // selected.
        AutoSimulationRankedList.SelectedItem = AutoSimulationExcludedList.SelectedItem = null;
        AutoSimulationRankedList.ItemsSource = projection?.Ranked
            ?? Array.Empty<ViewModels.AutoTradeCandidateReadout>();
        AutoSimulationExcludedList.ItemsSource = projection?.Excluded
            ?? Array.Empty<ViewModels.AutoTradeCandidateReadout>();
        AutoSimulationGroupsList.ItemsSource = projection?.Groups
            ?? Array.Empty<ViewModels.AutoTradeGroupReadout>();
        AutoSimulationRankedCount.Text = Count(projection?.Ranked.Count ?? 0, projection?.RankedCount ?? 0, "market-eligible candidates");
        AutoSimulationExcludedCount.Text = Count(projection?.Excluded.Count ?? 0, projection?.ExcludedCount ?? 0, "market-excluded stocks");
        AutoSimulationGroupCount.Text = Count(projection?.Groups.Count ?? 0, projection?.GroupCount ?? 0, "industry/activity rows");
        AutoSimulationCandidateDetails.Text = "Select a stock to inspect captured simulation evidence. This never places an order.";
    }

    private void AutoSimulationCandidateChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
    {
        // Both candidate lists share this handler. Clearing the other list's selection re-enters
        // it, and that call returns at the next check because its SelectedItem is null.
        if (sender is not Avalonia.Controls.ListBox candidates) return;
        if (candidates.SelectedItem is not ViewModels.AutoTradeCandidateReadout candidate) return;
        (candidates == AutoSimulationRankedList ? AutoSimulationExcludedList
            : AutoSimulationRankedList).SelectedItem = null;
        AutoSimulationCandidateDetails.Text = candidate.Details;
        AutoSimulationCandidateDetailsExpander.IsExpanded = true;
    }
}
