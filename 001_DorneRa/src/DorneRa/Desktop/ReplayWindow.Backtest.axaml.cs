/*
 * Backtest side of the replay window: exporting the chosen recorded account state as JSON, filling
 * the market, source, benchmark and stock pickers, enabling the run button, and saving, listing
 * and comparing backtest runs. Async actions go through ExecuteAsync, which hands each body a
 * cancellation token. Filling the pickers and reloading the run lists raise selection-change
 * events. The _updatingInstrumentChoices and _updatingRuns flags make those handlers return early
 * until the new lists and selections are in place. The _settings*Key fields remember the chosen
 * source and benchmark by StableKey, so choices survive when the lists are replaced.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Converters;
using Avalonia.Media;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using Avalonia.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Text.Json;
using System.Threading.Tasks;

namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
    private async void ExportRecordedAccount(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var snapshot = _session.Snapshot;
            // The combo item is not used directly: choices are rebuilt from the current snapshot
            // and matched on Key, so a stale item that is no longer in the snapshot gives null.
            var key = (RecordedAccountInput.SelectedItem as RecordedAccountChoice)?.Key;
            var selected = snapshot.Portfolios.Select(item => new RecordedAccountChoice(item.SourceRecordingId, item.Portfolio))
                .FirstOrDefault(choice => choice.Key == key);
            // Export is refused before any file picker opens if nothing matched, playback has
            // faulted or the session holds an error; the exception is thrown inside ExecuteAsync.
            if (selected is null || snapshot.State == ReplayPlaybackState.Faulted || _session.LastError is not null)
                throw new InvalidOperationException(Loc.Text("Replay_Select_a_verified_recorded_account_state_firs_9875412"));
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions { Title = Loc.Text("Replay_Export_recorded_account_state_d7df16a"), SuggestedFileName = "dornera-recorded-portfolio.json", DefaultExtension = "json" });
            // A null file means the user cancelled the picker, so nothing is written.
            if (file is null) return;
            // Serialized indented. Instrument runtime states feed the estimates only when the
            // portfolio is Ready; otherwise each position is estimated against an empty array.
            await PublishReplayJsonAsync(file, new
            {
                SchemaVersion = 2,
                ApplicationVersion = BuildIdentity.Version,
                Archive = _session.Archive,
                EvaluatedAtUtc = snapshot.PositionUtc,
                snapshot.EventsProcessed,
                RecordingId = selected.SourceId,
                selected.Portfolio,
                AccountPnlStatus = PortfolioProjection.BrokerPnlStatus(selected.Portfolio, selected.Portfolio.AccountPnl, snapshot.PositionUtc),
                PositionPnlStatuses = selected.Portfolio.Positions
                    .Select(position => new
                    {
                        position.Instrument.ConId,
                        Status = PortfolioProjection.BrokerPnlStatus(selected.Portfolio,
                            selected.Portfolio.PositionPnls.FirstOrDefault(pnl => pnl.ConId == position.Instrument.ConId),
                            snapshot.PositionUtc)
                    })
                    .ToArray(),
                ValuationEstimateNote = Loc.Text("Replay_Currency_and_valuation_reset_timestamps_are_n_6d11c89"),
                Estimates = selected.Portfolio.Positions
                    .Select(position => PortfolioProjection.Estimate(position,
                        selected.Portfolio.State == PortfolioState.Ready ? snapshot.Instruments : Array.Empty<InstrumentRuntimeState>(),
                        snapshot.PositionUtc))
                    .ToArray()
            }, new JsonSerializerOptions { WriteIndented = true }, token);
        });
    }

    /// <summary>
    /// Fills every instrument picker from two lists: markets from instruments, and contracts from
    /// _backtestInstruments when it is non-empty, else instruments. The signature joins each item's
    /// fields, with a '#' between the two lists. An unchanged signature returns at once, so
    /// repeated calls with equal lists keep the user's selections.
    /// </summary>
    private void SetChoices(IReadOnlyList<ResolvedInstrument> instruments)
    {
        // Replacing ItemsSource and SelectedItem below raises selection events that would call
        // back into this method and BacktestContractChanged.
        if (_updatingInstrumentChoices) return;
        var contracts = _backtestInstruments.Count > 0 ? _backtestInstruments : instruments;
        var signature = string.Join("|", instruments.Select(item =>
            $"{item.StableKey}:{item.DisplaySymbol}:{item.Currency}:{item.SecurityType}:{item.ConId}"))
            + "#" + string.Join("|", contracts.Select(item =>
                $"{item.StableKey}:{item.DisplaySymbol}:{item.LastTradeDateOrContractMonth}:{item.Multiplier}"));
        if (signature == _choiceSignature) return;
        _updatingInstrumentChoices = true;
        try
        {
            _choiceSignature = signature;
            var marketKey = (InstrumentInput.SelectedItem as ResolvedInstrument)?.StableKey;
            InstrumentInput.ItemsSource = instruments;
            // Keeps the previous market by StableKey, else the first item; null when the list is
            // empty.
            InstrumentInput.SelectedItem = instruments.FirstOrDefault(item => item.StableKey == marketKey) ?? instruments.FirstOrDefault();
            // Current source and benchmark keys are read before ItemsSource is replaced; with no
            // selection the remembered key is kept.
            _settingsSourceKey = (SourceInput.SelectedItem as ResolvedInstrument)?.StableKey ?? _settingsSourceKey;
            _settingsBenchmarkKey = (BenchmarkInput.SelectedItem as ResolvedInstrument)?.StableKey ?? _settingsBenchmarkKey;
            // Index 1 gives AutoTrade; index 0, 2 and any other give FutureTrendFollowing.
            var strategy = StrategyInput.SelectedIndex == 2 ? BacktestStrategy.FutureTrendFollowing
                : StrategyInput.SelectedIndex == 1 ? BacktestStrategy.AutoTrade
                : BacktestStrategy.FutureTrendFollowing;
            // The last argument is true only when there is no settings template and an archive is
            // loaded.
            var initialSelection = StrategyContractSelection.Project(contracts, strategy,
                _settingsSourceKey, _settingsBenchmarkKey, _settingsTemplate is null && _session?.Archive is not null);
            SourceInput.ItemsSource = BenchmarkInput.ItemsSource = contracts;
            SourceInput.SelectedItem = initialSelection.Source;
            BenchmarkInput.SelectedItem = initialSelection.Benchmark;
            // ??= fills a key only when none is remembered yet.
            _settingsSourceKey ??= initialSelection.Source?.StableKey;
            _settingsBenchmarkKey ??= initialSelection.Benchmark?.StableKey;
            // Selected stock keys are captured now because the selection is cleared below.
            var selectedStocks = AutoTradeStocksInput.SelectedItems!.Cast<ResolvedInstrument>()
                .Select(item => item.StableKey).ToArray();
            // With a template that named unavailable stocks, template order is kept for keys that
            // are missing or selected, then other selected keys are appended. Example: order
            // [X,Y,Z], missing [Y], selected [X,W] gives [X,Y,W].
            if (_settingsTemplate is not null && _missingSettingsStocks.Length > 0)
                selectedStocks = _settingsStockOrder.Where(k => _missingSettingsStocks.Contains(k) || selectedStocks.Contains(k))
                    .Concat(selectedStocks.Where(k => !_settingsStockOrder.Contains(k))).ToArray();
            // Only contracts whose SecurityType is "STK" are offered as stocks.
            AutoTradeStocksInput.ItemsSource = contracts.Where(item => item.SecurityType == "STK").ToArray();
            AutoTradeStocksInput.SelectedItems!.Clear();
            // Re-selects by key; keys without a matching stock, such as missing Y, are skipped but
            // stay in selectedStocks.
            foreach (var key in selectedStocks)
            {
                if (((IEnumerable<ResolvedInstrument>)AutoTradeStocksInput.ItemsSource!).FirstOrDefault(item => item.StableKey == key) is { } stock)
                    AutoTradeStocksInput.SelectedItems!.Add(stock);
            }
            if (_settingsTemplate is not null)
            {
                // The new order keeps unmatched keys, so they can be re-selected if a later
                // contract list contains them. Missing keys are recomputed as those with no STK
                // contract.
                _settingsStockOrder = selectedStocks;
                _missingSettingsStocks = selectedStocks.Where(k => contracts.All(i => i.SecurityType != "STK" || i.StableKey != k)).ToArray();
                ShowMissingSettingsStocks();
            }
        }
        finally { _updatingInstrumentChoices = false; }
        // Runs after the flag is cleared, so readiness reflects the final selections.
        RefreshBacktestReadiness();
    }

    /// <summary>
    /// Records a user-chosen source or benchmark key, and clears it when the selection becomes
    /// null. Ignored during programmatic refills.
    /// </summary>
    private void BacktestContractChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_updatingInstrumentChoices) return;
        if (sender == SourceInput) _settingsSourceKey = (SourceInput.SelectedItem as ResolvedInstrument)?.StableKey;
        if (sender == BenchmarkInput) _settingsBenchmarkKey = (BenchmarkInput.SelectedItem as ResolvedInstrument)?.StableKey;
        RefreshBacktestReadiness();
    }

    /// <summary>
    /// Applies only in focused backtest mode. Tab index 4 counts as configuring: transport and seek
    /// are hidden and the configure titles are shown. The window title is built from the resulting
    /// ReplayTitle and FileLabel text.
    /// </summary>
    private void UpdateBacktestPresentation()
    {
        if (!_focusedBacktest) return;
        var configuring = MainTabs.SelectedIndex == 4;
        ReplayTransport.IsVisible = ReplaySeek.IsVisible = !configuring;
        Loc.BindExpression(ReplayTitle, TextBlock.TextProperty,
            () => configuring ? Loc.Format("Replay_0_backtest_0da75e9", BacktestTitle.Text) : Loc.Text("Replay_Replay_backtest_d6b9884"),
            "Replay_");
        Loc.BindExpression(ReplaySubtitle, TextBlock.TextProperty,
            () => configuring ? Loc.Text("Replay_Configure_the_loaded_recording_run_its_simula_98aa4e9") : Loc.Text("Replay_Inspect_the_recorded_market_and_account_state_77cb468"),
            "Replay_");
        Loc.BindExpression(this, TitleProperty, () => Loc.Format("Replay_IB_Desk_0_1_5c27958", ReplayTitle.Text, FileLabel.Text),
            "Replay_");
    }

    private void RefreshBacktestReadiness()
    {
        // Returns early while any of these controls is still null.
        if (RunBacktestButton is null || SourceInput is null || BenchmarkInput is null) return;
        var strategy = StrategyInput.SelectedIndex == 2 ? BacktestStrategy.FutureTrendFollowing
            : StrategyInput.SelectedIndex == 1 ? BacktestStrategy.AutoTrade
            : BacktestStrategy.FutureTrendFollowing;
        // Projects from the items and selections currently shown, passing false for the final
        // flag, unlike SetChoices.
        var pair = StrategyContractSelection.Project(SourceInput.Items.OfType<ResolvedInstrument>().ToArray(),
            strategy, (SourceInput.SelectedItem as ResolvedInstrument)?.StableKey,
            (BenchmarkInput.SelectedItem as ResolvedInstrument)?.StableKey, false);
        ReplayLocalization.BindText(BacktestPairSummary, TextBlock.TextProperty, pair.Message);
        // Enabled only when not busy, an archive is loaded and the projected pair is ready.
        RunBacktestButton.IsEnabled = !_busy && _session?.Archive is not null && pair.IsReady;
    }

    /// <summary>
    /// Two decimals in the current culture, e.g. 1234.5 gives "1,234.50" under en-US; null gives
    /// the localized unavailable text.
    /// </summary>
    private static string AdmissionAmount(decimal? value)
        => value?.ToString("N2", CultureInfo.CurrentCulture) ?? Loc.Text("Replay_Unavailable_2c9c1f7");

    /// <summary>
    /// Returns an empty string when the decision has no execution selection. Otherwise it lists at
    /// most AnnotationPageSize candidates with rank, key, quantity, reason and used slots before
    /// and after. Proposed stop risk and gross exposure are added when the plan carries admission
    /// risk. A note is appended when more candidates exist.
    /// </summary>
    private static string DescribeAdmission(AutoTradeDecision decision)
    {
        var selection = decision.ExecutionSelection;
        if (selection is null) return "";
        var detail = Loc.Format("Replay_Market_candidate_0_admitted_1_ed1da60", decision.CandidateKey ?? Loc.Text("Replay_none_71f8e79"), selection.SelectedKey ?? Loc.Text("Replay_none_71f8e79"))
            + string.Concat(selection.EvaluatedCandidates.Take(AnnotationPageSize).Select(c =>
                Loc.Format("Replay_0_1_quantity_2_3_slots_4_5_528f694", c.Rank, c.InstrumentKey, c.Quantity, Words(c.Admission.Reason), c.Admission.RiskBefore.UsedSlots, c.Admission.RiskAfter.UsedSlots)
                + (c.Admission.Plan?.AdmissionRisk is { } risk
                    ? Loc.Format("Replay_proposed_stop_risk_0_gross_1_a2d297a", AdmissionAmount(risk.ReservedStopRisk), AdmissionAmount(risk.GrossExposure))
                    : "")));
        return detail + (selection.EvaluatedCandidates.Count > AnnotationPageSize
            ? Loc.Text("Replay_First_100_candidates_shown_the_saved_result_i_cdfdcfc") : "");
    }

    private BacktestRunDocument CaptureCurrentRun()
    {
        // Needs a completed backtest and a loaded archive; a null run name is stored as an empty
        // string and the capture time is the current UTC time.
        if (_backtest is null || _session.Archive is null) throw new InvalidOperationException(Loc.Text("Replay_Complete_a_backtest_first_fb32522"));
        return BacktestRunCapture.Create(_backtest.Result, _session.Snapshot, _session.Archive, _initialDefinitions,
            BuildIdentity.Version, RunNameInput.Text ?? "", DateTimeOffset.UtcNow, _backtestSessionPlan);
    }

    private async void SaveRun(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var captured = CaptureCurrentRun();
            // Saving runs on the thread pool. The list is then reloaded and the saved,
            // non-archived run is selected on the right. First throws if that run is not in the
            // reloaded list.
            var summary = await Task.Run(() => _runLibrary.SaveAsync(captured, token), token);
            await ReloadRunsAsync(token);
            SavedRightInput.SelectedItem = ((IEnumerable<SavedRunChoice>)SavedRightInput.ItemsSource!)
                .First(item => item.Run.RunId == summary.RunId && !item.Archived);
            Loc.BindExpression(LibraryStatusLabel, TextBlock.TextProperty,
                () => Loc.Format("Replay_Saved_0_Choose_two_runs_below_to_compare_the__896ebba", summary.Label), "Replay_");
        });
    }

    private async void ReloadRuns(object? sender, RoutedEventArgs e) => await ExecuteAsync(ReloadRunsAsync);

    /// <summary>
    /// Current selections are read before the lists are replaced. The archived library is listed
    /// only when present, with its entries marked archived under the bundle directory. Its issues
    /// are merged with those of the active library.
    /// </summary>
    private async Task ReloadRunsAsync(CancellationToken token)
    {
        var left = SavedLeftInput.SelectedItem as SavedRunChoice;
        var right = SavedRightInput.SelectedItem as SavedRunChoice;
        var (runs, issues) = await Task.Run(() => _runLibrary.ListAsync(token), token);
        var choices = runs.Select(run => new SavedRunChoice(run, _runLibrary, _runLibraryDirectory, false)).ToList();
        if (_archivedRunLibrary is not null)
        {
            var (archivedRuns, archivedIssues) = await Task.Run(() => _archivedRunLibrary.ListAsync(token), token);
            choices.AddRange(archivedRuns.Select(run => new SavedRunChoice(run, _archivedRunLibrary, _bundleLibrary!.Directory, true)));
            issues = issues.Concat(archivedIssues).ToArray();
        }
        // Suppresses ComparisonChanged while both sources are swapped, so RenderComparison runs
        // once at the end.
        _updatingRuns = true;
        try
        {
            SavedLeftInput.ItemsSource = SavedRightInput.ItemsSource = choices;
            // Selections are restored by RunId and Archived. Otherwise left takes the first run
            // and right the second, or the first when only one exists, so both sides then show the
            // same run.
            SavedLeftInput.SelectedItem = choices.FirstOrDefault(item => left is not null && item.Run.RunId == left.Run.RunId && item.Archived == left.Archived) ?? choices.FirstOrDefault();
            SavedRightInput.SelectedItem = choices.FirstOrDefault(item => right is not null && item.Run.RunId == right.Run.RunId && item.Archived == right.Archived)
                ?? choices.Skip(1).FirstOrDefault() ?? choices.FirstOrDefault();
        }
        finally { _updatingRuns = false; }
        // Shows the run count, the bundle note when a bundle library exists, and each listing
        // issue on its own line.
        Loc.BindExpression(LibraryStatusLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_saved_runs_Saving_is_explicit_changing_or_r_c960b53", choices.Count)
            + (_bundleLibrary is null ? "" : Loc.Text("Replay_Bundle_entries_are_read_only_new_runs_are_sav_21ed48e"))
            + (issues.Count > 0 ? "\n" + string.Join("\n", issues) : ""), "Replay_");
        RenderComparison();
    }

    private void ComparisonChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Ignored during reloads and while the status label does not exist yet.
        if (!_updatingRuns && ComparisonStatusLabel is not null) RenderComparison();
    }

    private BacktestComparison SelectedComparison()
    {
        // Throws unless both sides hold a saved run; the comparison is always left against right.
        if (SavedLeftInput.SelectedItem is not SavedRunChoice left || SavedRightInput.SelectedItem is not SavedRunChoice right)
            throw new InvalidOperationException(Loc.Text("Replay_Choose_two_saved_runs_101b1cf"));
        return BacktestRunComparison.Compare(left.Run, right.Run);
    }
}
