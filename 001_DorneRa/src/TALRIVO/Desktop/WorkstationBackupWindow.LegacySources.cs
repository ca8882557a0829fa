/*
 * Drives two recovery panels of the backup window: legacy source copies saved in a verified
 * bundle, and saved window positions. ReadLegacySourcesAsync lists the copies off the UI thread
 * and wraps each in a choice whose selection callback refreshes the buttons. ShowLegacySourcePage
 * pages them, and UpdateLegacySourceButtons rebuilds the summary, paging and enabled state from
 * the shared _legacySources array, _legacyPage and _operation. Recovery, opening and position
 * restore run through Work, which passes them the cancellation token. For positions, the list
 * offers the current workspace first and then presets, renders a review grid for the chosen one,
 * and rechecks the bundle before the layout is applied through the controller.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using Avalonia.Interactivity;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace TALRIVO.Desktop;

public partial class WorkstationBackupWindow : Window
    {
        /// <summary>
        /// Recomputes every main action's enabled state. "Idle" means no operation is running and
        /// the window is not closed, so Cancel is enabled only while an operation is running. The
        /// legacy panel is refreshed first so both panels agree.
        /// </summary>
        private void UpdateButtons()
        {
            UpdateLegacySourceButtons();
            var idle = _operation is null && !_closed;
            CreateButton.IsEnabled = idle && _controller is not null;
            OpenButton.IsEnabled = idle;
            CancelButton.IsEnabled = !idle && !_closed;
            RetentionButton.IsEnabled = idle && !string.IsNullOrWhiteSpace(_root);
            // The lifted comparison on a null inspection yields false, so the button stays
            // disabled until a bundle has been inspected.
            CampaignsButton.IsEnabled = idle && _inspection?.CampaignCount > 0;
            HistoryButton.IsEnabled = idle && _inspection is not null;
            ReplayButton.IsEnabled = idle && _inspection?.Recordings is not null;
            RecoveryConfirmed.IsEnabled = idle && _inspection is not null && _controller is not null && !_recovered;
            ImportProfilesButton.IsEnabled = idle && !string.IsNullOrWhiteSpace(_root) &&
                _inspection?.StrategyProfileCount > 0 && !_profilesImported;
            // Must follow the line that sets RecoveryConfirmed.IsEnabled, because it reads that
            // value; recovery needs both an enabled and a ticked confirmation.
            RecoverButton.IsEnabled = RecoveryConfirmed.IsEnabled && RecoveryConfirmed.IsChecked == true;
            PositionSourceInput.IsEnabled = idle && _inspection is not null;
            PositionsConfirmed.IsEnabled = idle && _inspection is not null &&
                PositionSourceInput.SelectedItem is PositionSourceChoice &&
                _controller?.RecoverWindowPositions is not null &&
                !_positionsRecovered;
            // Reads PositionsConfirmed.IsEnabled computed just above, so these two assignments
            // must stay in this order.
            RestorePositionsButton.IsEnabled = PositionsConfirmed.IsEnabled &&
                PositionsConfirmed.IsChecked == true;
        }

        private async Task ReadLegacySourcesAsync(WorkstationBundleInspection bundle, CancellationToken token)
        {
            // Listing runs on the thread pool; after the await, cancellation and _closed are
            // checked so a closed or cancelled window is not repopulated.
            var entries = await Task.Run(
                () => WorkstationLegacySourceRecovery.ListAsync(bundle, token),
                token);
            token.ThrowIfCancellationRequested();
            if (_closed) return;
            _legacySources = entries.Select(e =>
                new LegacySourceChoice(e, LegacySelectionChanged)).ToArray();
            // A new listing always restarts at the first page and clears any message left by a
            // previous recovery.
            _legacyPage = 0;
            LegacyRecoveryLabel.Text = "";
            ShowLegacySourcePage();
        }

        private void LegacySelectionChanged()
        {
            // Skipped while _legacyUpdating is set, so bulk changes cause one refresh instead of
            // one per item. Also skipped while the summary label field is still null.
            if (_legacyUpdating || LegacySourcesSummaryLabel is null) return;
            UpdateLegacySourceButtons();
        }

        private void LegacySourceSelected(Object? sender, SelectionChangedEventArgs e)
        {
            UpdateLegacySourceButtons();
        }

        private void ShowLegacySourcePage()
        {
            // Shows the slice starting at _legacyPage * LegacyPageSize. The last page may be
            // shorter than LegacyPageSize.
            LegacySourcesList.ItemsSource = _legacySources
                .Skip(_legacyPage * LegacyPageSize).Take(LegacyPageSize).ToArray();
            // Preselects the first row so the Open button reflects a concrete item; an empty page
            // gets -1.
            LegacySourcesList.SelectedIndex = LegacySourcesList.Items.Count > 0 ? 0 : -1;
            UpdateLegacySourceButtons();
        }

        private void UpdateLegacySourceButtons()
        {
            // Returns early while the button fields are still null, so calls that arrive before
            // the controls exist do nothing.
            if (RecoverLegacySourcesButton is null) return;
            var idle = _operation is null && !_closed;
            var recovered = _legacySources.Count(s => s.Local is not null);
            // Only unrecovered copies count as selected, so a copy that is already recovered never
            // enables Clear or Recover.
            var selected = _legacySources.Count(s => s.Selected && s.Local is null);
            LegacySourcesSummaryLabel.Text = _legacySources.Count == 0
                ? "This backup contains no saved legacy source copies."
                : $"{_legacySources.Count:N0} saved source copies · {selected:N0} selected · {recovered:N0} recovered in this preview";
            LegacySourcesList.IsEnabled = idle;
            // Select-all stays enabled only while at least one copy is still unrecovered.
            SelectLegacySourcesButton.IsEnabled = idle && recovered < _legacySources.Count;
            ClearLegacySourcesButton.IsEnabled = idle && selected > 0;
            RecoverLegacySourcesButton.IsEnabled = idle && _inspection is not null && !string.IsNullOrWhiteSpace(_root) && selected > 0;
            OpenRecoveredLegacyButton.IsEnabled = idle &&
                LegacySourcesList.SelectedItem is LegacySourceChoice { Local: not null };
            PreviousLegacySourcesButton.IsEnabled = idle && _legacyPage > 0;
            // Next is enabled while the next page would start inside the list. For 120 copies and
            // a page size of 50, page 1 gives 100 < 120 (enabled) and page 2 gives 150 (disabled).
            NextLegacySourcesButton.IsEnabled = idle && (_legacyPage + 1) * LegacyPageSize < _legacySources.Count;
            // With the same numbers, page 1 reads "51–100 of 120" and page 2 reads "101–120 of
            // 120". Math.Min caps the upper bound on the short last page.
            LegacySourcesPageLabel.Text = _legacySources.Count == 0 ? "No source copies" :
                $"{_legacyPage * LegacyPageSize + 1:N0}–{Math.Min((_legacyPage + 1) * LegacyPageSize, _legacySources.Count):N0} of {_legacySources.Count:N0}";
        }

        private void SelectLegacySources(Object? sender, RoutedEventArgs e)
        {
            SetLegacySelection(true);
        }

        private void ClearLegacySources(Object? sender, RoutedEventArgs e)
        {
            SetLegacySelection(false);
        }

        /// <summary>
        /// Changes the selection of every unrecovered copy under _legacyUpdating, then refreshes
        /// once in finally even if a setter throws.
        /// </summary>
        private void SetLegacySelection(Boolean selected)
        {
            _legacyUpdating = true;
            try
            {
                foreach (var source in _legacySources.Where(s => s.Local is null)) source.Selected = selected;
            }
            finally
            {
                _legacyUpdating = false;
                UpdateLegacySourceButtons();
            }
        }

        private void PreviousLegacySources(Object? sender, RoutedEventArgs e)
        {
            if (_legacyPage == 0) return;
            _legacyPage--;
            ShowLegacySourcePage();
        }

        private void NextLegacySources(Object? sender, RoutedEventArgs e)
        {
            // Uses the same bound as the Next button, so extra clicks past the last page are
            // ignored.
            if ((_legacyPage + 1) * LegacyPageSize >= _legacySources.Count) return;
            _legacyPage++;
            ShowLegacySourcePage();
        }

        private async void RecoverLegacySources(Object? sender, RoutedEventArgs e)
        {
            await Work(async token =>
            {
                // Failures thrown here, before any work starts, surface through Work.
                var bundle = _inspection ?? throw new InvalidOperationException("Verify a backup first.");
                var selected = _legacySources.Where(s => s.Selected && s.Local is null).ToArray();
                if (selected.Length == 0 || string.IsNullOrWhiteSpace(_root))
                    throw new InvalidOperationException("Choose source copies to recover into this installation.");
                // Shown before the background call, so the user sees progress while RecoverAsync
                // runs.
                LegacyRecoveryLabel.Text =
                    $"Verifying backup and recovering {selected.Length:N0} selected source copies…";
                LegacySourceRecoveryResult result;
                try
                {
                    // Receives the bundle directory, its manifest SHA-256, the receipt ids of the
                    // selected copies, and a library under "legacy-exchanges" in the installation
                    // root. Runs on the thread pool with the same token.
                    result = await Task.Run(() =>
                        WorkstationLegacySourceRecovery.RecoverAsync(bundle.Directory,
                            bundle.ManifestSha256, selected.Select(s => s.Entry.Receipt.Id),
                            new LegacyExchangeLibrary(Path.Combine(_root, "legacy-exchanges")),
                            null, token), token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation and failures during the call are caught and returned normally,
                    // so Work does not see them. No copy is marked recovered, so the selection
                    // stays intact for a retry.
                    LegacyRecoveryLabel.Text = "Recovery cancelled before publication. The selection is kept for retry.";
                    StatusLabel.Text = "Source recovery cancelled.";
                    return;
                }
                catch (Exception ex)
                {
                    LegacyRecoveryLabel.Text = "Recovery stopped before publication: " + ex.Message +
                        " The selection is kept; reopen a verified backup before retrying.";
                    StatusLabel.Text = "Source recovery stopped before publication.";
                    return;
                }
                // Maps each selected choice by its archived receipt id so that the returned copies
                // can be matched back to it.
                var byDigest = selected.ToDictionary(s => s.Entry.Receipt.Id);
                _legacyUpdating = true;
                try
                {
                    // Each returned copy marks its own choice as recovered. _legacyUpdating
                    // suppresses per-item refreshes until the single refresh in finally.
                    foreach (var copy in result.Copies)
                        byDigest[copy.Archived.Id].Recovered(copy.Local);
                }
                finally
                {
                    _legacyUpdating = false;
                    UpdateLegacySourceButtons();
                }
                if (result.Copies.Count > 0)
                {
                    // Finds the first recovered copy by its local receipt id and jumps to the page
                    // that holds it. For example, index 130 with a page size of 50 gives page 2.
                    // It is then selected so Open is enabled at once.
                    var first = _legacySources.First(s =>
                        s.Local?.Receipt.Id == result.Copies[0].Local.Receipt.Id);
                    _legacyPage = _legacySources.ToList().IndexOf(first) / LegacyPageSize;
                    ShowLegacySourcePage();
                    LegacySourcesList.SelectedItem = first;
                }
                // The message reports partial counts and one of three outcomes: complete,
                // cancelled, or stopped with result.Error. Copies already finished stay recovered
                // in every case.
                LegacyRecoveryLabel.Text =
                    $"Recovered {result.Copies.Count:N0} of {selected.Length:N0} selected copies. Names and original bytes are kept. " +
                    (result.Complete
                        ? "Select a recovered copy to open its review. Copies are also available in Parameters → Legacy import & export."
                        : result.Cancelled
                            ? "Recovery cancelled. Complete copies are kept; the remaining selection can be retried."
                            : "Recovery stopped: " + result.Error +
                              " Complete copies are kept; review the remaining selection before retrying.");
                StatusLabel.Text = $"Recovered {result.Copies.Count:N0} source copies. " +
                    (result.Complete ? "Recovery complete." : result.Cancelled ? "Recovery cancelled." : "Recovery stopped; see the result above.");
            });
        }

        private async void OpenRecoveredLegacySource(Object? sender, RoutedEventArgs e)
        {
            // Only a selected row whose Local copy is set can be opened. The id goes to
            // _openLegacySource when that delegate is provided; otherwise a single exchange window
            // owned by this one is reused.
            await Work(async token =>
            {
                if (LegacySourcesList.SelectedItem is not LegacySourceChoice { Local: { } copy })
                    throw new InvalidOperationException("Select a recovered source copy.");
                token.ThrowIfCancellationRequested();
                if (_openLegacySource is not null)
                {
                    await _openLegacySource(copy.Receipt.Id);
                    return;
                }
                if (_legacySourceWindow is null)
                {
                    _legacySourceWindow = new LegacyExchangeWindow(_root!, controller: _controller);
                    // Clearing the field on close makes the next open create a fresh window
                    // instead of touching a closed one.
                    _legacySourceWindow.Closed += (_, _) => _legacySourceWindow = null;
                    _legacySourceWindow.Show(this);
                }
                _legacySourceWindow.Activate();
                await _legacySourceWindow.ShowSourceCopyAsync(copy.Receipt.Id);
            });
        }

        /// <summary>
        /// Offers the current workspace first (IsCurrent true), then each preset, and collapses the
        /// review until a source is chosen.
        /// </summary>
        private void SetPositionSources(WorkstationBundleInspection bundle)
        {
            PositionReviewExpander.IsExpanded = false;
            PositionSourceInput.ItemsSource = new[]
                {
                    new PositionSourceChoice(true, bundle.Session.CurrentWorkspace),
                }
                .Concat(bundle.Session.Presets.Select(preset => new PositionSourceChoice(false, preset)))
                .ToArray();
            PositionSourceInput.SelectedIndex = 0;
        }

        private void PositionSourceChanged(Object? sender, SelectionChangedEventArgs e)
        {
            // Skipped while PositionsConfirmed is still null. Every real change clears the
            // recovered flag and the confirmation, so a newly chosen source must be reviewed and
            // confirmed again.
            if (PositionsConfirmed is null) return;
            _positionsRecovered = false;
            PositionsConfirmed.IsChecked = false;
            PositionReviewGrid.Children.Clear();
            PositionReviewGrid.RowDefinitions.Clear();
            if (PositionSourceInput.SelectedItem is not PositionSourceChoice choice)
            {
                PositionSourceLabel.Text = "Verify a backup to choose its saved positions.";
                PositionsRecoveryLabel.Text = "";
                UpdateButtons();
                return;
            }
            var saved = choice.Preset.Layout.Window;
            ToolTip.SetTip(PositionSourceInput, choice.Label);
            // The main desk's shown placement is the one produced by the placement workflow from
            // the saved window, not the raw saved values.
            var main = new WorkspaceWindowPlacementWorkflow().Apply(saved);
            var children = DeskWindowLayouts.Normalize(saved.DeskWindows);
            PositionSourceLabel.Text =
                $"Saved {choice.Preset.SavedAtUtc:u} · main desk, {children.Count} secondary windows and " +
                $"{saved.FloatingTrade.Positions.Count} Trade positions and " +
                $"{FloatingWindowPositions.Read(saved).Count} floating positions and " +
                $"{HeatMapRegionalPositions.Read(saved.HeatMap).Count} regional Heatmap positions. " +
                "Windows absent from this selection keep their local positions. " +
                "Sizes use logical units; positions use screen pixels. " +
                "Missing secondary values keep the local value; the main desk without valid saved placement is positioned automatically. " +
                "Available screens may adjust the placement.";
            // Without a RecoverWindowPositions delegate on the controller, the review can be shown
            // but not applied.
            PositionsRecoveryLabel.Text = _controller?.RecoverWindowPositions is null
                ? "Open this backup from the main desk to apply saved positions."
                : "Review the selected saved positions, then confirm to replace this workstation's positions.";
            StatusLabel.Text = "Saved position source selected. Review its positions before applying them.";
            // Row 0 holds the headers and row 1 the main desk; secondary desk windows follow from
            // row 2 in DeskWindowLayouts.Keys order, and only those present in the saved layout.
            PositionReviewGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            string[] headers = ["Window", "Saved normal size", "Saved position", "Display"];
            for (var column = 0; column < headers.Length; column++) AddPositionCell(0, column, headers[column], true);
            AddPositionRow(1, "Main desk", main.Width, main.Height, main.Position?.X, main.Position?.Y, main.ShouldMaximize, true);
            var row = 2;
            foreach (var key in DeskWindowLayouts.Keys.Where(key => children.ContainsKey(key)))
            {
                var window = children[key];
                // Gives friendly names to some desk keys; any other key is shown as it stands.
                var name = key switch
                {
                    "Session" => "Clock & session",
                    "HeatMap" => "Heatmap",
                    "Replay" => "Records",
                    "OrderDesk" => "Order ticket",
                    "StrategyObservation" => "Strategy observation",
                    _ => key,
                };
                AddPositionRow(row++, name, window.Width, window.Height, window.X, window.Y, window.IsMaximized, false);
            }
            // Only the readout rows for Trade, Heatmap, Clock, Dashboard and WeekView are added;
            // each gets its own auto-height row with four cells.
            foreach (var workspace in PresetWindowPositionReadout.Rows(saved, choice.Preset.Instruments)
                .Where(value => value.Window.StartsWith("Trade · ", StringComparison.Ordinal) ||
                                value.Window.StartsWith("Heatmap · ", StringComparison.Ordinal) ||
                                value.Window is "Clock" or "Dashboard" or "WeekView"))
            {
                PositionReviewGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                AddPositionCell(row, 0, workspace.Window, false);
                AddPositionCell(row, 1, workspace.Size, false);
                AddPositionCell(row, 2, workspace.Position, false);
                AddPositionCell(row++, 3, workspace.Display, false);
            }
            // Scrolls back to the top so a new review does not open partway down.
            PositionReviewScroll.Offset = default;
            UpdateButtons();
        }

        private async void RestorePositions(Object? sender, RoutedEventArgs e)
        {
            await Work(async token =>
            {
                // Repeats the button's conditions because state may change between enabling and
                // clicking.
                if (PositionsConfirmed.IsChecked != true || _positionsRecovered ||
                    PositionSourceInput.SelectedItem is not PositionSourceChoice selected ||
                    _controller?.RecoverWindowPositions is not { } restore)
                    throw new InvalidOperationException(
                        "Review the selected positions and open this backup from the desk first.");
                // The preset is looked up again in the bundle returned by Recheck, so the layout
                // applied comes from the rechecked data, not from the cached choice.
                var bundle = await Recheck(token);
                var preset = selected.IsCurrent
                    ? bundle.Session.CurrentWorkspace
                    : bundle.Session.Presets.SingleOrDefault(p => p.Id == selected.Preset.Id) ??
                      throw new IOException("The selected preset is missing. Open the backup again.");
                await restore(preset.Layout.Window, token);
                // Set only after restore completes. It keeps the restore button disabled until
                // another source is chosen, which resets the flag.
                _positionsRecovered = true;
                PositionsConfirmed.IsChecked = false;
                PositionsRecoveryLabel.Text =
                    "Saved positions applied from " + selected.Label + ". Existing windows remain open; other placements are kept for their next manual opening. Startup reopening is unchanged.";
                StatusLabel.Text = "Saved window positions applied to this workstation.";
            });
        }
    }
