/*
 * Keeps the market list in step with each projection result and fills the panels that depend on
 * the selected instrument. ApplyProjection changes the row collection while _refreshing is set,
 * which stops SelectionChanged from starting a new Refresh. After the flag clears, it calls
 * RefreshSelection. RefreshSelection refreshes the summary, intraday and daily benchmark pickers,
 * classification inputs and daily gap views for the selected row. The save handlers send draft
 * picker and input values through the injected delegates inside RunAction, and _editingKey and
 * _intradayEditingKey record which instrument the drafts belong to.
 */
using System.Diagnostics;
using TALRIVO.Application.Services;
using TALRIVO.Desktop.Services;
using TALRIVO.Domain;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace TALRIVO.Desktop.Controls;

    public partial class MarketAnalysisView : UserControl
    {
        /// <summary>
        /// Settable hook whose delegate takes a string, a callback that writes into a Stream, and a
        /// CancellationToken.
        /// </summary>
        public Func<string, Func<Stream, CancellationToken, Task>, CancellationToken, Task>? TableExportPublisher { get; set; }

        private void ApplyProjection(MarketViewProjectionResult result)
        {
            // The flag is set before the collection and SelectedItem change, so SelectionChanged
            // ignores those events; the finally block clears it even if a step throws.
            _refreshing = true;
            try
            {
                _snapshot = result.Table;
                var selected = result.SelectedKey;
                var visible = result.VisibleRows;
                var visibleKeys = visible
                    .Select(row => row.InstrumentKey)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
                // Walks backwards so that RemoveAt does not shift indices that are still to be
                // checked.
                for (var index = _rows.Count - 1; index >= 0; index--)
                    if (!visibleKeys.Contains(_rows[index].Row.InstrumentKey))
                        _rows.RemoveAt(index);

                // Updates rows in place instead of replacing the collection, so existing
                // presentation objects and the list selection survive. For example, _rows [A,B,C]
                // and visible [C,A]: B is removed giving [A,C], then C is moved from 1 to 0 giving
                // [C,A], and A is already at index 1.
                for (var index = 0; index < visible.Count; index++)
                {
                    var row = visible[index];
                    var presentation = _rows.FirstOrDefault(item => item.Row.InstrumentKey == row.InstrumentKey);
                    if (presentation is null) _rows.Insert(index, new(row));
                    else
                    {
                        presentation.Update(row);
                        var current = _rows.IndexOf(presentation);
                        if (current != index) _rows.Move(current, index);
                    }
                }
                // Falls back to the first row when the previous key is no longer visible; with no
                // rows the selection becomes null, which RefreshSelection reports as no match.
                RowsList.SelectedItem = _rows.FirstOrDefault(item => item.Row.InstrumentKey == selected) ?? _rows.FirstOrDefault();
                var counts = _snapshot.Breadth;
                CoverageLabel.Text = $"{_now:yyyy-MM-dd HH:mm:ss} UTC · {counts.Observed}/{counts.Total} fresh observations · ↑ {counts.Gainers} / ↓ {counts.Losers} / = {counts.Unchanged} · {counts.Unavailable} unavailable · {visible.Count} rows · {_snapshot.Rows.Count(row => row.IsEligible)} candidates" + (_industry.Length > 0 ? " · " + _industry + " / " + _activity : "");
                ClearSectorButton.IsVisible = _industry.Length > 0;
                UpdateTiles(_snapshot);
            }
            finally { _refreshing = false; }
            // Runs after the finally block has cleared _refreshing, so these refreshes are not
            // treated as being inside the bulk update.
            RefreshSelection(); RefreshDashboard();
        }
        private void RefreshIntradayBenchmark(MarketScanRow row)
        {

            var configured = row.State.Indicators.BenchmarkInstrumentKey;
            var relation = _states.FirstOrDefault(state => state.Instrument.StableKey.Equals(configured, StringComparison.OrdinalIgnoreCase));
            // When no save delegate is set, the label describes a recorded relationship at the
            // replay position instead of an editable setting.
            IntradayBenchmarkLabel.Text = $"{row.Symbol} · Intraday benchmark: {relation?.Instrument.DisplaySymbol ?? (string.IsNullOrEmpty(configured) ? "no effective relation" : configured)}. " +
                (_saveIntradayBenchmark == null ? "Recorded relationship at this replay position." : "Applies to intraday relative strength; daily comparison has its own benchmark.");
            // The row's own instrument is left out, so it cannot be chosen as its own intraday
            // benchmark.
            var choices = _states
                .Where(state => !state.Instrument.StableKey.Equals(row.InstrumentKey, StringComparison.OrdinalIgnoreCase))
                .Select(state => new BenchmarkChoice(state.Instrument.StableKey, state.Instrument.DisplaySymbol + " · " + state.Instrument.StableKey))
                .ToArray();
            var choiceSignature = string.Join('|', choices.Select(choice => choice.Label));
            var selectedKey = (IntradayBenchmarkInput.SelectedItem as BenchmarkChoice)?.Key;
            // Warns only when the same instrument's draft was made under an older workspace
            // revision and the user had picked something other than the configured key; the draft
            // is then reset through resetDraft below.
            if (_intradayEditingKey == row.InstrumentKey && _intradayDraftRevision != _workspaceRevision &&
                !string.IsNullOrEmpty(selectedKey) && !string.Equals(selectedKey, configured, StringComparison.OrdinalIgnoreCase))
                StatusLabel.Text = "Workspace configuration changed. The intraday selection was reloaded; review it before saving.";
            // The draft is reset to the configured key on an instrument switch, a revision change,
            // a configuration change seen on the previous call, or when saving is not available.
            var resetDraft = _intradayEditingKey != row.InstrumentKey || _intradayDraftRevision != _workspaceRevision ||
                             _intradayWasChanging || _saveIntradayBenchmark is null;
            if (choiceSignature != _intradayChoices || resetDraft)
            {
                // When the list is rebuilt without a reset, the user's current pick is carried
                // over by key, because replacing ItemsSource would otherwise lose it.
                var preserved = resetDraft ? configured : (IntradayBenchmarkInput.SelectedItem as BenchmarkChoice)?.Key;
                IntradayBenchmarkInput.ItemsSource = choices;
                IntradayBenchmarkInput.SelectedItem = choices.FirstOrDefault(choice =>
                    string.Equals(choice.Key, preserved, StringComparison.OrdinalIgnoreCase));
                _intradayChoices = choiceSignature;
            }
            // Records what this draft belongs to; the next call compares these values to decide
            // whether the user's selection must be discarded.
            _intradayEditingKey = row.InstrumentKey;
            _intradayDraftRevision = _workspaceRevision;
            _intradayWasChanging = _configurationChanging;
            // Editing is blocked while a configuration change or another action is running, and
            // when no other instrument exists to choose.
            IntradayBenchmarkEditor.IsEnabled = IsProjectionReady && !_busy && !_configurationChanging && choices.Length > 0;

        }
        private async void SaveIntradayBenchmark(object? sender, RoutedEventArgs e) => await RunAction(async () =>
        {
            // The revision captured with the draft is passed to the save delegate, together with
            // the source and target keys read here.
            var source = _intradayEditingKey;
            var target = (IntradayBenchmarkInput.SelectedItem as BenchmarkChoice)?.Key;
            var revision = _intradayDraftRevision;
            // A missing target, a missing delegate or an empty source is raised as an exception
            // inside RunAction instead of being ignored.
            if (_saveIntradayBenchmark is null || source.Length == 0 || string.IsNullOrEmpty(target))
                throw new InvalidOperationException("Select another instrument as the intraday benchmark.");
            await _saveIntradayBenchmark(source, target, revision);
            StatusLabel.Text = "Intraday benchmark saved for " + source + ". Other effective relationships are preserved.";
        });

        /// <summary>
        /// Ignores selection events before the view is ready and those caused by ApplyProjection's
        /// own list changes.
        /// </summary>
        private void SelectionChanged(object? sender, SelectionChangedEventArgs e) { if (_ready && !_refreshing) Refresh(); }
        private void RefreshSelection()
        {
            SynchronizeDailySelection();
            var selected = (RowsList.SelectedItem as MarketRowPresentation)?.Row;
            // With nothing selected, every editor and key is cleared, so a later selection is
            // treated as a new instrument and reloads its saved values.
            if (selected is null)
            {
                SelectionLabel.Text = "No instrument matches these filters.";
                ClearDailyViews("No instrument matches these filters.");
                SelectedMarketMetricsLabel.Text = "";
                ClassificationInstrumentLabel.Text = "Select an instrument in Markets.";
                _editingKey = ""; IndustryInput.Text = ActivityInput.Text = SubactivityInput.Text = "";
                _intradayEditingKey = "";
                IntradayBenchmarkInput.SelectedItem = null; IntradayBenchmarkEditor.IsEnabled = false;
                IntradayBenchmarkLabel.Text = "Select an instrument to inspect its intraday benchmark.";
                return;
            }
            ClassificationInstrumentLabel.Text = selected.Symbol + " · " + selected.State.Instrument.LongName;
            SelectionLabel.Text = selected.Symbol + " · " + selected.State.Instrument.LongName + " · " +
                selected.State.Instrument.Currency + " · " + (selected.State.Quote is { } quote ? $"Quote {quote.TimestampUtc:HH:mm:ss} UTC · " : "") +
                (selected.IsEligible ? "Passes the configured screening filters." : string.Join(" · ", selected.Exclusions));
            RefreshIntradayBenchmark(selected);
            SelectedMarketMetricsLabel.Text = $"From open {Number(selected.OpenChangePercent)}% · intraday relative {Number(selected.RelativeStrength)} pp · spread {Number(selected.SpreadPercent)}% · observed volume/min {Number(selected.VolumePerMinute)} · {selected.Classification.Industry} / {selected.Classification.Activity}";
            var benchmarkKey = selected.State.Preferences.DailyBenchmarkInstrumentKey;
            var benchmark = _states.FirstOrDefault(item => item.Instrument.StableKey.Equals(benchmarkKey, StringComparison.OrdinalIgnoreCase));
            // The daily picker is rebuilt only when the set of instrument keys or symbols changes,
            // compared through this joined string.
            var choiceSignature = string.Join('|', _states.Select(item => item.Instrument.StableKey + ":" + item.Instrument.DisplaySymbol));
            var choicesChanged = choiceSignature != _benchmarkChoices;
            if (choicesChanged)
            {
                _benchmarkChoices = choiceSignature;
                var currentChoice = (DailyBenchmarkInput.SelectedItem as BenchmarkChoice)?.Key;
                // The first item has a null key and stands for no daily benchmark; it is also the
                // fallback when the configured key is not found. The list can include the selected
                // instrument itself, which SaveDailyBenchmark rejects.
                DailyBenchmarkInput.ItemsSource = new[] { new BenchmarkChoice(null, "No daily benchmark") }
                    .Concat(_states.Select(item => new BenchmarkChoice(item.Instrument.StableKey, item.Instrument.DisplaySymbol)))
                    .ToArray();
                DailyBenchmarkInput.SelectedItem = DailyBenchmarkInput.Items.OfType<BenchmarkChoice>().FirstOrDefault(item => item.Key == currentChoice);
            }
            // Must run before _editingKey is updated below. Otherwise a switch to another
            // instrument would not reset the daily picker to that instrument's configured
            // benchmark.
            if (choicesChanged || _editingKey != selected.InstrumentKey || _saveDailyBenchmark == null)
                DailyBenchmarkInput.SelectedItem = DailyBenchmarkInput.Items.OfType<BenchmarkChoice>().FirstOrDefault(item => string.Equals(item.Key, benchmarkKey, StringComparison.OrdinalIgnoreCase)) ?? DailyBenchmarkInput.Items[0];
            // Inputs are reloaded only on an instrument switch or when saving is unavailable, so
            // typed but unsaved classification text survives routine refreshes.
            if (_editingKey != selected.InstrumentKey || _saveClassification == null)
            {
                _editingKey = selected.InstrumentKey;
                IndustryInput.Text = selected.Classification.Industry;
                ActivityInput.Text = selected.Classification.Activity;
                SubactivityInput.Text = selected.Classification.Subactivity;
            }
            // Daily data held for another instrument is ignored, and the method stops with a
            // placeholder until data for this key arrives; the week and base-100 views are not
            // rendered in that case.
            var daily = _selectedDailyKey == selected.InstrumentKey ? _selectedDaily : null;
            if (daily is null)
            {
                ClearDailyViews(selected.Symbol + " · updating recorded daily sessions…");
                return;
            }
            DailySelectionLabel.Text = $"{selected.Symbol} · {selected.InstrumentKey} · {selected.State.Instrument.Currency} · market date {daily.MarketDate:yyyy-MM-dd} · {(selected.IsFresh ? "fresh quote" : "quote unavailable / cached values")}";
            GapSummaryLabel.Text = $"Quote opening difference {Number(daily.OpeningGapPoints)} pts ({Number(daily.OpeningGapPercent)}%) · daily range gap {daily.RangeGap} · {Number(daily.RangeGapRemainingPoints)} pts remaining";
            GapLabel.Text = $"{selected.Symbol} · Quote opening difference {Number(daily.OpeningGapPoints)} pts ({Number(daily.OpeningGapPercent)}%) · Range gap {daily.RangeGap} ({Number(daily.RangeGapRemainingPoints)} pts remaining)\n" +
                        $"Previous recorded session {daily.PreviousSessionDate?.ToString("yyyy-MM-dd") ?? "—"} · {selected.State.Instrument.TimeZoneId} · Daily change uses the previous recorded daily close. Relative pp compares the same recorded dates vs {benchmark?.Instrument.DisplaySymbol ?? "no available daily benchmark"}; current comparison requires both last prices fresh (30 s). Native-price returns; no FX conversion or total-return adjustment. Missing dates are not reconstructed from an exchange calendar.";
            var opening = daily.OpeningGap;
            // Only two states get custom wording; every other state shows the enum member name.
            var openingState = opening.State switch
            {
                OpeningGapState.NoGap => "No gap",
                OpeningGapState.PartiallyFilled => "Partially filled",
                _ => opening.State.ToString()
            };
            OpeningGapSummaryLabel.Text = $"Regular-session opening gap: {openingState} · {Number(opening.RemainingPoints)} pts remaining · {Number(opening.FilledPercent)}% observed closure · bars {opening.ObservedBars}/{opening.ExpectedBars}";
            OpeningGapLabel.Text = $"Regular-session opening gap: {openingState} · {Number(opening.SignedPoints)} pts · {Number(opening.RemainingPoints)} pts remaining · {Number(opening.FilledPercent)}% observed gap closure\n" +
                $"Open {opening.SessionStartUtc?.ToString("yyyy-MM-dd HH:mm:ss 'UTC'") ?? "—"} · previous recorded daily close {opening.ReferenceDate?.ToString("yyyy-MM-dd") ?? "—"}: {Number(opening.ReferenceClose)} · bars {opening.ObservedBars}/{opening.ExpectedBars}" +
                (opening.FirstObservedFillBarUtc is { } touchedAt ? $" · observed contact bar {touchedAt:yyyy-MM-dd HH:mm:ss} UTC" : "") + "\n" + opening.Detail;
            // Reverses the order of daily.Sessions before wrapping each session for display.
            DailyList.ItemsSource = daily.Sessions.Reverse().Select(day => new DailyRowPresentation(day)).ToArray();
            RenderWeek(daily, selected);
            RenderBase100();
        }
        private void UpdateTiles(MarketAnalysisSnapshot snapshot)
        {
            // The tiles are rebuilt only when the text form of the industry and activity entries
            // changes, which avoids rebuilding controls on every projection.
            var signature = string.Join('|', snapshot.Industries.Concat(snapshot.Activities).Select(item => item.ToString()));
            if (signature == _tileSignature) return; _tileSignature = signature;
            Fill(IndustryTiles, snapshot.Industries);
            Fill(ActivityTiles, snapshot.Activities);
        }
        private static IBrush HeatColor(decimal? change)
        {
            // A missing change gets a fixed neutral colour, separate from the colour used for an
            // exact zero.
            if (change is null) return new SolidColorBrush(Color.Parse("#424751"));
            const decimal maximum = 3m;
            // The absolute change is capped at 3, giving a channel value from 55 to 100. For
            // example, 1.5 gives 55 + 0.5 × 45 = 77.5, which the byte cast truncates to 77; a
            // change of 7 gives 100.
            var transparency = (byte)(55 + Math.Min(Math.Abs(change.Value), maximum) / maximum * 45);
            // Gains drive the green channel and losses drive the red channel, so larger moves give
            // stronger colour up to the cap.
            if (change > 0) return new SolidColorBrush(Color.FromRgb(20, transparency, 62));
            if (change < 0) return new SolidColorBrush(Color.FromRgb(transparency, 35, 48));
            return new SolidColorBrush(Color.Parse("#465568"));
        }
        private void ShowDaily(object? sender, RoutedEventArgs e) => AnalysisTabs.SelectedIndex = 1;
        /// <summary>
        /// Clears both sector filters together, so an activity filter never stays without its
        /// industry.
        /// </summary>
        private void ClearSector(object? sender, RoutedEventArgs e) { _industry = _activity = ""; Refresh(); }
        private async void SaveClassification(object? sender, RoutedEventArgs e) => await RunAction(async () =>
        {
            // Returns without a message when saving is unavailable or no instrument is being
            // edited.
            if (_saveClassification is null || _editingKey.Length == 0) return;
            // Trimmed text is sent, and a null input text becomes an empty string.
            await _saveClassification(_editingKey, new MarketClassification
            {
                Industry = IndustryInput.Text?.Trim() ?? "",
                Activity = ActivityInput.Text?.Trim() ?? "",
                Subactivity = SubactivityInput.Text?.Trim() ?? ""
            });
            StatusLabel.Text = "Classification saved.";
        });
        private async void ResetClassification(object? sender, RoutedEventArgs e) => await RunAction(async () =>
        {
            if (_saveClassification is null || _editingKey.Length == 0) return;
            // A null classification is passed here, which is distinct from saving empty strings.
            await _saveClassification(_editingKey, null);
            // Clearing the key makes RefreshSelection treat the row as newly selected, so it
            // reloads the classification inputs and resets the daily benchmark picker.
            _editingKey = "";
            RefreshSelection();
            StatusLabel.Text = "Broker classification restored.";
        });
        private async void SaveDailyBenchmark(object? sender, RoutedEventArgs e) => await RunAction(async () =>
        {
            if (_saveDailyBenchmark == null || _editingKey.Length == 0) return;
            var selected = (DailyBenchmarkInput.SelectedItem as BenchmarkChoice)?.Key;
            // Uses ordinal, case-sensitive equality; choosing the instrument itself is reported as
            // an error, and the null no-benchmark key passes.
            if (selected == _editingKey) throw new InvalidOperationException("Choose a different benchmark instrument.");
            await _saveDailyBenchmark(_editingKey, selected);
            StatusLabel.Text = "Daily benchmark saved. Load daily sessions for both instruments to compare them.";
        });
        private async void FetchDaily(object? sender, RoutedEventArgs e) => await RunAction(async () =>
        {
            // Loads data for the row currently selected in the list, not the instrument held in
            // _editingKey.
            if (_fetchDaily == null || RowsList.SelectedItem is not MarketRowPresentation presentation) return;
            StatusLabel.Text = "Loading daily sessions…";
            await _fetchDaily(presentation.Row.State.Instrument);
            StatusLabel.Text = "Daily sessions loaded. The current session remains based on recorded quotes.";
        });
    }
