/*
 * Swaps in a verified recording copy as the replay session, and loads backtest settings into the
 * settings panel from a stored profile, a profile JSON file or a saved run. Each settings loader
 * pauses the session and ends in ApplyBacktestSettings. That method checks the settings, snapshots
 * every panel control, writes the values, then reads them back and compares the serialized JSON.
 * Any failure replays the snapshot and restores the earlier fields before rethrowing. Configured
 * stocks that are not available here are kept in _missingSettingsStocks, shown in a label, and can
 * be dropped with a button.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Rendering;
using Avalonia.Threading;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
        /// <summary>
        /// Inspection and descriptor loading run on the thread pool. The current session is
        /// disposed only after the replacement has loaded its descriptor, so a failed load leaves
        /// the existing session in place.
        /// </summary>
        private async Task OpenCopyDirectoryAsync(string directory, CancellationToken token)
        {
            var copy = await Task.Run(
                () => new RecordingCopyStore().InspectAsync(directory, token), token);
            var copyArchive = new V4ReplayArchive();
            var replacement = new ReplaySession(copyArchive);
            try
            {
                await Task.Run(
                    () => replacement.LoadDescriptorAsync(copy.Archive, token), token);
                // Because this sits inside the try, a failure while disposing the current session
                // also disposes the replacement before the exception is rethrown.
                await DisposeSessionAsync();
            }
            catch
            {
                await replacement.DisposeAsync();
                throw;
            }
            // Fields change only after the swap has succeeded. The backtest result and session
            // plan are cleared, and the plan label is hidden to match.
            _session = replacement;
            _archive = copyArchive;
            _initialDefinitions = copy.Manifest.InitialDefinitions;
            _backtest = null;
            _backtestSessionPlan = null;
            BacktestSessionPlanLabel.IsVisible = false;
            await LoadBacktestChoicesAsync(token);
            // Source names of the manifest files are joined with a middle dot, e.g. "a.csv" and
            // "b.csv" give "a.csv · b.csv".
            FileLabel.Text = string.Join(" · ", copy.Manifest.Files.Select(f => f.SourceName));
            ReplayLocalization.BindText(QualityLabel, TextBlock.TextProperty,
                _session.Archive.QualityMessage);
            Loc.BindExpression(RecordingCopyLabel, TextBlock.TextProperty, () => Loc.Format(
                "Replay_Verified_copy_opened_0_created_1_yyyy_MM_dd_H_9c25715",
                copy.Directory, copy.Manifest.CreatedUtc), "Replay_");
            // Seeks to the archive's start before the backtest presentation is updated.
            await Task.Run(() => _session.SeekAsync(_session.Archive.StartUtc, token), token);
            UpdateBacktestPresentation();
        }

    /// <summary>
    /// Shows the count of missing stocks with at most the first 20 keys, e.g. 25 missing shows 25
    /// and lists 20. The label is an empty string and the remove button is hidden when none are
    /// missing.
    /// </summary>
    private void ShowMissingSettingsStocks()
    {
        Loc.BindExpression(MissingSettingsStocksLabel, TextBlock.TextProperty, () =>
            _missingSettingsStocks.Length == 0 ? "" : Loc.Format("Replay_0_configured_stocks_unavailable_here_1_Load_t_941b7c5",
                _missingSettingsStocks.Length,
                string.Join(", ", _missingSettingsStocks.Take(20))), "Replay_");
        RemoveMissingSettingsStocksButton.IsVisible = _missingSettingsStocks.Length > 0;
    }

    /// <summary>
    /// Ignored while busy or closing. Except removes keys by ordinal comparison and also collapses
    /// duplicate keys, so a repeated key in the order survives only once.
    /// </summary>
    private void RemoveMissingSettingsStocks(object? sender, RoutedEventArgs e)
    {
        if (_busy || _closing) return;
        _settingsStockOrder = _settingsStockOrder.Except(_missingSettingsStocks,
            StringComparer.Ordinal).ToArray();
        // With no template loaded, only the stock order is trimmed.
        if (_settingsTemplate is { } settings)
        {
            _settingsTemplate = settings with
            {
                AutoTrade = settings.AutoTrade with
                {
                    EnabledInstrumentKeys = settings.AutoTrade.EnabledInstrumentKeys
                        .Except(_missingSettingsStocks, StringComparer.Ordinal).ToArray()
                }
            };
        }
        _missingSettingsStocks = Array.Empty<string>();
        ShowMissingSettingsStocks();
    }

    /// <summary>
    /// No-op when no profile store exists. The selected profile Id is remembered across the refresh
    /// and reselected. If that profile is gone, FirstOrDefault yields null and the selection is
    /// cleared.
    /// </summary>
    private async Task ReloadSettingsProfilesAsync(CancellationToken token)
    {
        if (_settingsProfiles is null) return;
        var selected = (SettingsProfileInput.SelectedItem as SettingsProfileChoice)?.Profile.Id;
        var profiles = await _settingsProfiles.ListAsync(token);
        SettingsProfileInput.ItemsSource = profiles.Select(
            p => new SettingsProfileChoice(p)).ToArray();
        SettingsProfileInput.SelectedItem = SettingsProfileInput.Items.OfType<SettingsProfileChoice>()
            .FirstOrDefault(p => p.Profile.Id == selected);
    }

    /// <summary>
    /// The async void handlers go through ExecuteAsync, which supplies the cancellation token.
    /// </summary>
    private async void ReloadSettingsProfiles(object? sender, RoutedEventArgs e) =>
        await ExecuteAsync(ReloadSettingsProfilesAsync);

    private async void LoadSettingsProfile(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async _ =>
        {
            // Throws a localized error when nothing is selected. The pause comes before applying
            // because ApplyBacktestSettings refuses to run while playback is playing.
            var profile = (SettingsProfileInput.SelectedItem as SettingsProfileChoice)?.Profile
                ?? throw new InvalidOperationException(Loc.Text("Replay_Select_a_profile_first_5f422ea"));
            await _session!.PauseAsync();
            ApplySettingsProfile(profile);
        });
    }

    private async void LoadSettingsFile(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Loc.Text("Replay_Load_backtest_settings_from_a_v4_strategy_pro_77ce469"),
                AllowMultiple = false,
                FileTypeFilter =
                [
                    new FilePickerFileType(Loc.Text("Replay_Strategy_profile_dac28d0"))
                    {
                        Patterns = ["*.json"]
                    }
                ]
            });
            // A cancelled picker, or a file without a local path, returns quietly without pausing
            // the session.
            if (files.Count == 0 || files[0].TryGetLocalPath() is not { } path) return;
            var profile = await SqliteStrategyProfileStore.ReadDocumentAsync(path, token);
            await _session!.PauseAsync();
            ApplySettingsProfile(profile);
        });
    }

    /// <summary>
    /// The profile is validated first, and only its signal settings are applied. The source label
    /// carries the name, revision and the update time in UTC.
    /// </summary>
    private void ApplySettingsProfile(StrategyProfile profile)
    {
        StrategyProfileContract.Validate(profile);
        ApplyBacktestSettings(profile.Settings.Signals, Loc.Format(
            "Replay_Profile_0_r_1_saved_2_yyyy_MM_dd_HH_mm_UTC_Si_a5e83bd",
            profile.Name, profile.Revision, profile.UpdatedUtc.ToUniversalTime()));
    }

    private async void LoadSavedRunSettings(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            // Run A's selection supplies both the library and the run whose stored configuration
            // is read.
            var choice = SavedLeftInput.SelectedItem as SavedRunChoice
                ?? throw new InvalidOperationException(Loc.Text("Replay_Choose_run_A_first_5f6c1da"));
            var settings = await choice.Library.ReadConfigurationAsync(choice.Run, token);
            await _session!.PauseAsync();
            ApplyBacktestSettings(settings, Loc.Format(
                "Replay_Saved_run_0_IB_Desk_1_Settings_copied_from_th_ba3db42",
                choice.Run.Label, choice.Run.ProductVersion));
            // Switches to the tab at index 4 once the settings are in place.
            MainTabs.SelectedIndex = 4;
        });
    }

    private void ApplyBacktestSettings(BacktestConfiguration settings, string sourceLabel)
    {
        // Callers pause first; this guard still rejects a closing window or a session that is
        // playing.
        if (_closing || _session!.Snapshot.State == ReplayPlaybackState.Playing)
            throw new InvalidOperationException(Loc.Text("Replay_Pause_replay_before_loading_settings_ff6e74e"));
        // The JSON round trip yields new objects with the same serialized content, so the stored
        // template shares nothing with the caller's instance. The later read-back comparison also
        // uses this JSON form.
        settings = System.Text.Json.JsonSerializer.Deserialize<BacktestConfiguration>(
            System.Text.Json.JsonSerializer.Serialize(settings))!;
        // The instance is discarded. Only its construction matters, so an exception it raises for
        // these settings aborts the load before any control is touched.
        _ = new FutureTrendBacktest(settings);
        // SingleOrDefault also throws if two available instruments share the key.
        var source = SourceInput.Items.OfType<ResolvedInstrument>()
            .SingleOrDefault(i => i.StableKey == settings.SourceKey)
            ?? throw new InvalidOperationException(
                Loc.Text("Replay_Settings_source_is_absent_from_the_available__88e705c") + settings.SourceKey);
        var benchmark = BenchmarkInput.Items.OfType<ResolvedInstrument>()
            .SingleOrDefault(i => i.StableKey == settings.BenchmarkKey)
            ?? throw new InvalidOperationException(
                Loc.Text("Replay_Settings_benchmark_is_absent_from_the_availab_8380c84") + settings.BenchmarkKey);
        var stocks = AutoTradeStocksInput.Items.OfType<ResolvedInstrument>().ToArray();
        // Only the auto-trading strategies require every enabled stock to be available. For other
        // strategies, unknown keys are tolerated and reported afterwards as missing.
        if (settings.Strategy is BacktestStrategy.AutoTrading or BacktestStrategy.CombinedAutoTrading &&
            settings.AutoTrade.EnabledInstrumentKeys.Any(k =>
                stocks.All(i => i.StableKey != k)))
            throw new InvalidOperationException(Loc.Text("Replay_Some_configured_stocks_are_absent_from_the_av_67da590"));
        // Each closure captures one control and its current value, so running the list puts the
        // whole panel back as it was.
        var restore = new List<Action>();
        foreach (var combo in BacktestSettingsPanel.GetLogicalDescendants().OfType<ComboBox>())
        {
            var value = combo.SelectedItem;
            restore.Add(() => combo.SelectedItem = value);
        }
        // The live selection collection is captured by reference, and its current items are copied
        // so they can be re-added on restore.
        var selected = AutoTradeStocksInput.SelectedItems;
        var oldStocks = selected.Cast<object?>().ToArray();
        restore.Add(() =>
        {
            selected.Clear();
            foreach (var item in oldStocks) selected.Add(item);
        });
        foreach (var text in BacktestSettingsPanel.GetLogicalDescendants().OfType<TextBox>())
        {
            var value = text.Text;
            restore.Add(() => text.Text = value);
        }
        foreach (var number in BacktestSettingsPanel.GetLogicalDescendants().OfType<NumericUpDown>())
        {
            var value = number.Value;
            restore.Add(() => number.Value = value);
        }
        foreach (var check in BacktestSettingsPanel.GetLogicalDescendants().OfType<CheckBox>())
        {
            var value = check.IsChecked;
            restore.Add(() => check.IsChecked = value);
        }
        // Field values are snapshotted alongside the controls so the catch block can roll them
        // back too.
        var oldTemplate = _settingsTemplate;
        var oldMissing = _missingSettingsStocks;
        var oldSource = _settingsSourceKey;
        var oldBenchmark = _settingsBenchmarkKey;
        try
        {
            _settingsTemplate = settings;
            _missingSettingsStocks = Array.Empty<string>();
            // Casting the enum to an index assumes the combo items follow the enum's numeric
            // order.
            StrategyInput.SelectedIndex = (int)settings.Strategy;
            // These two-item combos map one named value to one index and every other value to the
            // other, e.g. Csv priority selects 1 and anything else selects 0.
            RulesInput.SelectedIndex = settings.RuleSet == FutureTrendRuleSet.Legacy ? 0 : 1;
            ExecutionInput.SelectedIndex = settings.ExecutionModel == BacktestExecutionModel.BracketOrder ? 0 : 1;
            PriorityInput.SelectedIndex = settings.StrategyPriority == BacktestStrategyPriority.Csv ? 1 : 0;
            // Any admission mode other than Live or ContinuousAdmission selects index 2.
            AutoAdmissionInput.SelectedIndex = settings.AutoTradeAdmission switch
            {
                AutoTradeAdmissionMode.Live => 0,
                AutoTradeAdmissionMode.ContinuousAdmission => 1,
                _ => 2
            };
            SourceInput.SelectedItem = source;
            BenchmarkInput.SelectedItem = benchmark;
            // Round-trip "O" format with invariant culture; a missing bound shows as an empty box.
            StudyStartInput.Text = settings.StudyStartUtc?.ToString("O", System.Globalization.CultureInfo.InvariantCulture) ?? "";
            StudyEndInput.Text = settings.StudyEndUtc?.ToString("O", System.Globalization.CultureInfo.InvariantCulture) ?? "";
            ProtectionInput.SelectedIndex = settings.ProtectionUnit == BacktestProtectionUnit.Amount ? 0 : 1;
            RecordedFxInput.IsChecked = settings.FxPolicy == BacktestFxPolicy.Recorded;
            LiquidityInput.SelectedIndex = settings.LiquidityPolicy switch
            {
                BacktestLiquidityPolicy.Midpoint => 0,
                BacktestLiquidityPolicy.Conservative => 1,
                _ => 2
            };
            // Spans are entered as decimal seconds, e.g. a 90-second quote age shows as 90.
            FxAgeInput.Value = StableNumerics.ToDecimal(settings.MaxFxQuoteAge.TotalSeconds);
            PortfolioSlotsInput.Value = settings.MaximumConcurrentPositions;
            // Absent portfolio caps are displayed as 0.
            PortfolioRiskInput.Value = settings.MaximumPortfolioStopRisk ?? 0;
            PortfolioExposureInput.Value = settings.MaximumGrossExposure ?? 0;
            StopAmountInput.Value = settings.StopAmount;
            TargetAmountInput.Value = settings.TargetAmount;
            TrailingInput.IsChecked = settings.TrailingStop;
            LiquidationInput.IsChecked = settings.LiquidateAtSessionEnd;
            LiquidationTimeInput.Text = FormatTime(settings.LiquidationTime);
            LatencyInput.Value = StableNumerics.ToDecimal(settings.ExecutionLatency.TotalMilliseconds);
            EntryLifetimeInput.Value = StableNumerics.ToDecimal(settings.EntryTimeout.TotalSeconds);
            CurrencyInput.Text = settings.AccountCurrency;
            CapitalInput.Value = settings.InitialCash;
            QuantityInput.Value = settings.Quantity;
            StopInput.Value = settings.StopPoints;
            TargetInput.Value = settings.TargetPoints;
            FeeInput.Value = settings.FeePerUnit;
            SlippageInput.Value = settings.SlippageTicks;
            WindowInput.Value = settings.WindowBars;
            TradingZoneInput.Text = settings.TradingTimeZoneId;
            TradingStartInput.Text = FormatTime(settings.TradingStart);
            TradingEndInput.Text = FormatTime(settings.TradingEnd);
            DailyLossInput.Value = settings.MaximumDailyLoss;
            SignalQuoteAgeInput.Value = StableNumerics.ToDecimal(settings.MaxQuoteAge.TotalSeconds);
            var auto = settings.AutoTrade;
            // Only an explicit false unchecks the box, so a null StrategyEnabled reads as enabled.
            AutoStrategyEnabledInput.IsChecked = auto.StrategyEnabled != false;
            selected.Clear();
            // Keys without an available stock are skipped here and listed as missing at the end.
            foreach (var key in auto.EnabledInstrumentKeys)
            {
                var stock = stocks.SingleOrDefault(s => s.StableKey == key);
                if (stock is not null) selected.Add(stock);
            }
            AutoNotionalInput.Value = auto.NativePositionNotional;
            AutoPaceInput.Value = StableNumerics.ToDecimal(auto.MinimumEntryInterval.TotalSeconds);
            AutoExtremeInput.Value = StableNumerics.ToDecimal(auto.ExtremeLifetime.TotalSeconds);
            AutoTrendAgeInput.Value = StableNumerics.ToDecimal(auto.MaximumTrendAge.TotalSeconds);
            AutoEuroStartInput.Text = FormatTime(auto.EuroEntryStart);
            AutoEuroEndInput.Text = FormatTime(auto.EuroEntryEnd);
            AutoEuroExitInput.Text = FormatTime(auto.EuroLiquidation);
            AutoDollarStartInput.Text = FormatTime(auto.DollarEntryStart);
            AutoDollarEndInput.Text = FormatTime(auto.DollarEntryEnd);
            AutoDollarExitInput.Text = FormatTime(auto.DollarLiquidation);
            // Any numeric value outside its control's range, or any difference between the
            // settings read back from the controls and the requested settings, means the panel
            // cannot hold them exactly. In that case the load is rolled back instead of running
            // with altered values.
            if (BacktestSettingsPanel.GetLogicalDescendants()
                    .OfType<NumericUpDown>()
                    .Any(c => c.Value is { } value && (value < c.Minimum || value > c.Maximum)) ||
                System.Text.Json.JsonSerializer.Serialize(settings) !=
                System.Text.Json.JsonSerializer.Serialize(ReadBacktestSettings()))
                throw new InvalidOperationException(
                    Loc.Text("Replay_These_settings_cannot_be_represented_exactly__8fdbc18"));
            // Order consent is cleared on every successful load, so it must be given again.
            EstimatedOrderConsent.IsChecked = false;
            ReplayLocalization.BindText(SettingsSourceLabel, TextBlock.TextProperty, sourceLabel);
            LoadedSettingsJson.Text = System.Text.Json.JsonSerializer.Serialize(
                settings, BacktestRunComparison.JsonOptions);
            // Source, benchmark and stock order are stored only after the read-back check has
            // passed.
            _settingsSourceKey = settings.SourceKey;
            _settingsBenchmarkKey = settings.BenchmarkKey;
            _settingsStockOrder = settings.AutoTrade.EnabledInstrumentKeys.ToArray();
            // Missing stocks are the configured keys absent from the available list, kept in the
            // configured order.
            _missingSettingsStocks = _settingsStockOrder.Where(
                k => stocks.All(i => i.StableKey != k)).ToArray();
            ShowMissingSettingsStocks();
            // Scrolls the settings panel back to the top.
            BacktestSettingsScroll.Offset = default;
        }
        catch
        {
            // Fields and controls are restored and readiness is recomputed. The exception is then
            // rethrown so the caller still reports the failure.
            _settingsTemplate = oldTemplate;
            _missingSettingsStocks = oldMissing;
            foreach (var restoreAction in restore) restoreAction();
            _settingsSourceKey = oldSource;
            _settingsBenchmarkKey = oldBenchmark;
            RefreshBacktestReadiness();
            throw;
        }
    }
}
