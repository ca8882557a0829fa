/*
 * Fills the market view's selection panels, which are the selection, classification, intraday and
 * daily benchmark editors, and the daily gap readouts, from the selected row. Editor drafts are
 * tracked in fields such as _editingKey, _intradayEditingKey, _intradayDraftRevision and the
 * choice signatures. These let repeated refreshes keep a user's unsaved pick unless the
 * instrument, workspace revision or choice list changes. Save handlers run inside RunAction and
 * pass the remembered instrument key to injected delegates. When a delegate is null, its editor is
 * reset to the recorded value on every pass. Sector tiles re-render only when their text signature
 * changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    /// <summary>
    /// Builds the intraday benchmark label and choices for the row, leaving out the row's own
    /// instrument. The choices are replaced and the selection reset to the recorded key in four
    /// cases: the edited instrument changed, the workspace revision moved since the draft, a
    /// configuration change was active on the previous pass, or there is no save delegate.
    /// Otherwise the list is only rebuilt when its signature differs, and the user's current pick
    /// is kept.
    /// </summary>
    private void RefreshIntradayBenchmark(MarketScanRow row)
    {
        var currentKey = row.State.Indicators.BenchmarkInstrumentKey;
        var current = _states.FirstOrDefault(state => state.Instrument.StableKey.Equals(currentKey, StringComparison.OrdinalIgnoreCase));
        Loc.BindExpression(IntradayBenchmarkLabel, TextBlock.TextProperty, () => string.Concat(
            Loc.Format("Trade_CS_0_Intraday_benchmark_1_de3ae6", row.Symbol, current?.Instrument.DisplaySymbol ?? (string.IsNullOrEmpty(currentKey) ? Loc.Text("Trade_CS_no_effective_relation_1ed2f7") : currentKey)),
            _saveIntradayBenchmark is null ? Loc.Text("Trade_CS_Recorded_relationship_at_this_replay_position_c45dc2") : Loc.Text("Trade_CS_Applies_to_intraday_relative_strength_daily_co_ff19db")), "Trade_");
        var choices = _states.Where(state => !state.Instrument.StableKey.Equals(row.InstrumentKey, StringComparison.OrdinalIgnoreCase))
            .Select(state => new BenchmarkChoice(
                state.Instrument.StableKey,
                $"{state.Instrument.DisplaySymbol} · {state.Instrument.StableKey}")).ToArray();
        // Comparing this joined label text with _intradayChoices avoids resetting ItemsSource on
        // every refresh, which would drop the user's selection.
        var signature = string.Join('|', choices.Select(choice => choice.Label));
        var typedKey = (IntradayBenchmarkInput.SelectedItem as BenchmarkChoice)?.Key;
        // Warns that a pending pick differing from the recorded key is about to be discarded
        // because the workspace revision moved. This must run before the draft fields are
        // overwritten below.
        if (_intradayEditingKey == row.InstrumentKey && _intradayDraftRevision != _workspaceRevision &&
            !string.IsNullOrEmpty(typedKey) && !string.Equals(typedKey, currentKey, StringComparison.OrdinalIgnoreCase))
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Workspace_configuration_changed_The_intraday_s_e7d000");
        var replaceChoices = _intradayEditingKey != row.InstrumentKey || _intradayDraftRevision != _workspaceRevision ||
            _intradayWasChanging || _saveIntradayBenchmark is null;
        if (signature != _intradayChoices || replaceChoices)
        {
            var selected = replaceChoices ? currentKey : (IntradayBenchmarkInput.SelectedItem as BenchmarkChoice)?.Key;
            IntradayBenchmarkInput.ItemsSource = choices;
            // If the wanted key is no longer among the choices, FirstOrDefault yields null and the
            // selection is cleared.
            IntradayBenchmarkInput.SelectedItem = choices.FirstOrDefault(choice => string.Equals(choice.Key, selected, StringComparison.OrdinalIgnoreCase));
            _intradayChoices = signature;
        }
        // Records the context of the draft so the next call can detect staleness. Keeping
        // _intradayWasChanging makes the pass right after a configuration change also reset the
        // selection.
        _intradayEditingKey = row.InstrumentKey;
        _intradayDraftRevision = _workspaceRevision;
        _intradayWasChanging = _configurationChanging;
        // Editing needs a ready projection, no running action, no configuration change and at
        // least one other instrument to pick.
        IntradayBenchmarkEditor.IsEnabled = IsProjectionReady && !_busy && !_configurationChanging && choices.Length > 0;
    }

    /// <summary>
    /// Reads the source, target and draft revision from the state left by RefreshIntradayBenchmark.
    /// The revision handed to the delegate is the one the choices were built against, not
    /// necessarily the current one.
    /// </summary>
    private async void SaveIntradayBenchmark(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await RunAction(async () =>
        {
            var source = _intradayEditingKey;
            var target = (IntradayBenchmarkInput.SelectedItem as BenchmarkChoice)?.Key;
            var revision = _intradayDraftRevision;
            // A missing delegate, no edited instrument or no selected target becomes an exception
            // inside RunAction rather than a silent return.
            if (_saveIntradayBenchmark is null || source.Length == 0 || string.IsNullOrEmpty(target))
                throw new InvalidOperationException(Loc.Text("Trade_CS_Select_another_instrument_as_the_intraday_benc_0def2c"));
            await _saveIntradayBenchmark(source, target, revision);
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Intraday_benchmark_saved_for_0_Other_effective_92c617", source);
        });
    }

    /// <summary>
    /// Ignores selection events before the view is ready and while a refresh is running, so
    /// programmatic selection changes do not re-enter Refresh.
    /// </summary>
    private void SelectionChanged(object? sender, SelectionChangedEventArgs e) { if (_ready && !_refreshing) Refresh(); }
    private void RefreshSelection()
    {
        SynchronizeDailySelection();
        var row = (RowsList.SelectedItem as MarketRowPresentation)?.Row;
        if (row is null)
        {
            Loc.Bind(SelectionLabel, TextBlock.TextProperty, "Trade_CS_No_instrument_matches_these_filters_7bdf4d");
            ClearDailyViews(Loc.Text("Trade_CS_No_instrument_matches_these_filters_7bdf4d"));
            SelectedMarketMetricsLabel.Text = ""; Loc.Bind(ClassificationInstrumentLabel, TextBlock.TextProperty, "Trade_CS_Select_an_instrument_in_Markets_6b6c27");
            // Blanking both editing keys guarantees the next selected row counts as a new
            // instrument, so its recorded values get loaded into the editors.
            _editingKey = ""; IndustryInput.Text = ActivityInput.Text = SubactivityInput.Text = "";
            _intradayEditingKey = ""; IntradayBenchmarkInput.SelectedItem = null; IntradayBenchmarkEditor.IsEnabled = false;
            Loc.Bind(IntradayBenchmarkLabel, TextBlock.TextProperty, "Trade_CS_Select_an_instrument_to_inspect_its_intraday_b_bafcdb");
            return;
        }
        ClassificationInstrumentLabel.Text = $"{row.Symbol} · {row.State.Instrument.LongName}";
        Loc.BindExpression(SelectionLabel, TextBlock.TextProperty, () => $"{row.Symbol} · {row.State.Instrument.LongName} · {row.State.Instrument.Currency} · " +
            (row.State.Quote is null ? "" : Loc.Format("Trade_CS_Quote_0_HH_mm_ss_UTC_739d36", row.State.Quote.TimestampUtc)) +
            (row.IsEligible ? Loc.Text("Trade_CS_Passes_the_configured_screening_filters_c54b3e") : string.Join(" · ", row.Exclusions)), "Trade_");
        RefreshIntradayBenchmark(row);
        Loc.Bind(SelectedMarketMetricsLabel, TextBlock.TextProperty, "Trade_CS_From_open_0_intraday_relative_1_pp_spread_2_ob_05b597", Number(row.OpenChangePercent), Number(row.RelativeStrength), Number(row.SpreadPercent), Number(row.VolumePerMinute), row.Classification.Industry, row.Classification.Activity);
        var benchmarkKey = row.State.Preferences.DailyBenchmarkInstrumentKey;
        var benchmark = _states.FirstOrDefault(item => item.Instrument.StableKey.Equals(benchmarkKey, StringComparison.OrdinalIgnoreCase));
        // The signature pairs each key with its symbol, so a renamed symbol also rebuilds the
        // list.
        var choices = string.Join('|', _states.Select(item => $"{item.Instrument.StableKey}:{item.Instrument.DisplaySymbol}"));
        var choicesChanged = choices != _benchmarkChoices;
        if (choicesChanged)
        {
            _benchmarkChoices = choices;
            var selectedKey = (DailyBenchmarkInput.SelectedItem as BenchmarkChoice)?.Key;
            // The first entry has a null Key and stands for having no daily benchmark.
            DailyBenchmarkInput.ItemsSource = new[] { new BenchmarkChoice(null, "No daily benchmark") }.Concat(_states.Select(item => new BenchmarkChoice(item.Instrument.StableKey, item.Instrument.DisplaySymbol))).ToArray();
            DailyBenchmarkInput.SelectedItem = DailyBenchmarkInput.Items.OfType<BenchmarkChoice>().FirstOrDefault(item => item.Key == selectedKey);
        }
        // Here _editingKey still holds the previous instrument, because it is updated only further
        // down. Moving that update above this line would stop the reset on instrument change. A
        // null or unknown benchmark key falls back to Items[0], the null entry;
        // string.Equals(null, null) is true, so a null key matches that entry directly.
        if (choicesChanged || _editingKey != row.InstrumentKey || _saveDailyBenchmark is null)
            DailyBenchmarkInput.SelectedItem = DailyBenchmarkInput.Items.OfType<BenchmarkChoice>().FirstOrDefault(item => string.Equals(item.Key, benchmarkKey, StringComparison.OrdinalIgnoreCase)) ?? DailyBenchmarkInput.Items[0];
        // Classification text is reloaded only for a new instrument or when saving is unavailable,
        // so typed text survives periodic refreshes.
        if (_editingKey != row.InstrumentKey || _saveClassification is null)
        {
            _editingKey = row.InstrumentKey;
            IndustryInput.Text = row.Classification.Industry; ActivityInput.Text = row.Classification.Activity; SubactivityInput.Text = row.Classification.Subactivity;
        }
        // Daily data is used only if it was loaded for this instrument. Otherwise an updating
        // message is shown and the gap, list, week and base-100 rendering is skipped.
        var daily = _selectedDailyKey == row.InstrumentKey ? _selectedDaily : null;
        if (daily is null)
        {
            ClearDailyViews(Loc.Format("Trade_Readout_0_updating_recorded_daily_sessions_3616659e", row.Symbol));
            return;
        }
        Loc.BindExpression(DailySelectionLabel, TextBlock.TextProperty, () => Loc.Format("Trade_CS_0_1_2_market_date_3_yyyy_MM_dd_4_b4db6d", row.Symbol, row.InstrumentKey, row.State.Instrument.Currency, daily.MarketDate,
            row.IsFresh ? Loc.Text("Trade_CS_fresh_quote_e7fec8") : Loc.Text("Trade_CS_quote_unavailable_cached_values_fe7c3f")), "Trade_");
        Loc.Bind(GapSummaryLabel, TextBlock.TextProperty, "Trade_CS_Quote_opening_difference_0_pts_1_daily_range_g_bb0461", Number(daily.OpeningGapPoints), Number(daily.OpeningGapPercent), daily.RangeGap, Number(daily.RangeGapRemainingPoints));
        Loc.BindExpression(GapLabel, TextBlock.TextProperty, () => Loc.Format("Trade_CS_0_Quote_opening_difference_1_pts_2_Range_gap_3_822f6f", row.Symbol, Number(daily.OpeningGapPoints), Number(daily.OpeningGapPercent), daily.RangeGap, Number(daily.RangeGapRemainingPoints))
            + Loc.Format("Trade_CS_Previous_recorded_session_0_1_Daily_change_use_539c8a", daily.PreviousSessionDate?.ToString("yyyy-MM-dd") ?? "—", row.State.Instrument.TimeZoneId, benchmark?.Instrument.DisplaySymbol ?? Loc.Text("Trade_CS_no_available_daily_benchmark_79987c")), "Trade_");
        var opening = daily.OpeningGap;
        // NoGap and PartiallyFilled get their own text, and every other state shows the enum name.
        var openingState = opening.State switch
        {
            OpeningGapState.NoGap => "No gap",
            OpeningGapState.PartiallyFilled => Loc.Text("Trade_Readout_Partially_filled_bd89d7ef"),
            _ => opening.State.ToString()
        };
        Loc.Bind(OpeningGapSummaryLabel, TextBlock.TextProperty, "Trade_CS_Regular_session_opening_gap_0_1_pts_remaining__824882", openingState, Number(opening.RemainingPoints), Number(opening.FilledPercent), opening.ObservedBars, opening.ExpectedBars);
        Loc.BindExpression(OpeningGapLabel, TextBlock.TextProperty, () => Loc.Format("Trade_CS_Regular_session_opening_gap_0_1_pts_2_pts_rema_7c9f4b", openingState, Number(opening.SignedPoints), Number(opening.RemainingPoints), Number(opening.FilledPercent)) +
            Loc.Format("Trade_CS_Open_0_previous_recorded_daily_close_1_2_bars__500952", opening.SessionStartUtc?.ToString("yyyy-MM-dd HH:mm:ss 'UTC'") ?? "—", opening.ReferenceDate?.ToString("yyyy-MM-dd") ?? "—", Number(opening.ReferenceClose), opening.ObservedBars, opening.ExpectedBars) +
            (opening.FirstObservedFillBarUtc is { } bar ? Loc.Format("Trade_CS_observed_contact_bar_0_yyyy_MM_dd_HH_mm_ss_UTC_d29958", bar) : "") + "\n" + opening.Detail, "Trade_");
        // The price format is resolved once from the row state and shared by every daily row.
        var priceFormat = DeskPriceFormat.Resolve(row.State).Format;
        DailyList.ItemsSource = daily.Sessions.Reverse().Select(day => new DailyRowPresentation(day, priceFormat)).ToArray();
        RenderWeek(daily, row);
        RenderBase100();
    }
    private void UpdateTiles(MarketAnalysisSnapshot snapshot)
    {
        // The signature is the ToString text of all industry and activity items, so the tiles are
        // rebuilt only when that text changes.
        var signature = string.Join("|", snapshot.Industries.Concat(snapshot.Activities).Select(item => item.ToString()));
        if (signature == _tileSignature) return; _tileSignature = signature;
        RenderSectorTiles(IndustryTiles, snapshot.Industries); RenderSectorTiles(ActivityTiles, snapshot.Activities);
    }
    private static IBrush HeatColor(decimal? change)
    {
        if (change is null) return new SolidColorBrush(Color.Parse("#424751"));
        // The colour intensity is 55 + min(|change|, 3) / 3 × 45, and the byte cast truncates it.
        // For example, 1.5 gives 77.5, which becomes 77, while 3 or more gives 100. A positive
        // change drives the green channel and a negative one the red channel; null and zero get
        // fixed neutral colours.
        var strength = (byte)(55 + Math.Min(Math.Abs(change.Value), 3m) / 3m * 45);
        return new SolidColorBrush(change > 0 ? Color.FromRgb(20, strength, 62) : change < 0 ? Color.FromRgb(strength, 35, 48) : Color.Parse("#465568"));
    }
    /// <summary>
    /// Switches the analysis tabs to index 1.
    /// </summary>
    private void ShowDaily(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => AnalysisTabs.SelectedIndex = 1;
    /// <summary>
    /// Clears both sector filters at once before refreshing.
    /// </summary>
    private void ClearSector(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { _industry = _activity = ""; Refresh(); }
    /// <summary>
    /// Trims each input and turns a null Text into an empty string. It does nothing without a
    /// delegate or an edited instrument.
    /// </summary>
    private async void SaveClassification(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await RunAction(async () => { if (_saveClassification is null || _editingKey.Length == 0) return; await _saveClassification(_editingKey, new MarketClassification { Industry = IndustryInput.Text?.Trim() ?? "", Activity = ActivityInput.Text?.Trim() ?? "", Subactivity = SubactivityInput.Text?.Trim() ?? "" }); Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Classification_saved_826997"); });
    /// <summary>
    /// A null classification is passed to the delegate. Blanking _editingKey before
    /// RefreshSelection forces the inputs to reload from the row.
    /// </summary>
    private async void ResetClassification(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await RunAction(async () => { if (_saveClassification is null || _editingKey.Length == 0) return; await _saveClassification(_editingKey, null); _editingKey = ""; RefreshSelection(); Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Broker_classification_restored_fa30fd"); });
    private async void SaveDailyBenchmark(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await RunAction(async () =>
    {
        if (_saveDailyBenchmark is null || _editingKey.Length == 0) return;
        var selected = (DailyBenchmarkInput.SelectedItem as BenchmarkChoice)?.Key;
        // A null selection (no benchmark) is allowed, but choosing the edited instrument itself is
        // rejected by an exact string comparison.
        if (selected == _editingKey)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_a_different_benchmark_instrument_c60d9a"));
        await _saveDailyBenchmark(_editingKey, selected);
        Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Daily_benchmark_saved_Load_daily_sessions_for__17d6fa");
    });
    private async void FetchDaily(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await RunAction(async () =>
    {
        // Needs both the fetch delegate and a selected row, and otherwise returns without any
        // status change.
        if (_fetchDaily is not null && (RowsList.SelectedItem as MarketRowPresentation) is { } row)
        {
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Loading_daily_sessions_e6c1c8");
            await _fetchDaily(row.Row.State.Instrument);
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Daily_sessions_loaded_The_current_session_rema_3c5e94");
        }
    });
    /// <summary>
    /// An optional delegate set by the host. It takes a string, a callback that writes to a Stream
    /// under a CancellationToken, and a CancellationToken.
    /// </summary>
    public Func<string, Func<System.IO.Stream, CancellationToken, Task>, CancellationToken, Task>? TableExportPublisher { get; set; }
}
