using Avalonia;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Input.TextInput;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using TALRIVO.Domain;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using Avalonia.Threading;
using Avalonia.Controls.Primitives;
using TALRIVO.Persistence;
using System;
using System.Text.Json;
using System.Runtime.CompilerServices;
using Avalonia.Platform.Storage;
using TALRIVO.Commercial;
using Avalonia.Media.Transformation;
using System.Linq;
using TALRIVO.IB;
using Avalonia.Data.Converters;
using System.Net.NetworkInformation;
using Avalonia.VisualTree;
using TALRIVO.Application.Abstractions;
using System.ComponentModel.DataAnnotations;
using System.Net.Sockets;
using System.Security.Cryptography;
using TALRIVO.Updater;
using Velopack;
using Velopack.Sources;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Collections;

namespace DorneRa.Desktop;

public partial class ReplayWindow : Window {
    void Refresh() {
        if (_closing) return;
        RememberReplayExportSources();
        RecordingCopyLabel.IsVisible = !string.IsNullOrWhiteSpace(RecordingCopyLabel.Text);
        var snapshot = DisplaySnapshot();
        BacktestSettingsPanel.IsEnabled = !_busy;
        RefreshBacktestReadiness();
        var saveBacktest = SaveBacktestButton;
        var exportBacktest = ExportBacktestButton;
        // Saving and exporting need a completed study, paused playback and no busy operation, so a
        // result still being written is never saved.
        var backtestCompleted = !_busy && _backtest is not null &&
            snapshot.State == ReplayPlaybackState.Paused && _backtest.Display.Study.Phase == BacktestStudyPhase.Completed;
        saveBacktest.IsEnabled = backtestCompleted;
        exportBacktest.IsEnabled = backtestCompleted;
        ReusableSettingsPanel.IsEnabled = !_busy;
        CopyRecordingsButton.IsEnabled = !_busy && _session.Archive is not null;
        PositionLabel.BindExpression(TextBlock.TextProperty,
            () => $"{snapshot.EventsProcessed:n0} / {snapshot.TotalEvents:n0}  ·  {snapshot.PositionUtc:O}",
            "Replay_");
        if (!_busy && _session.LastError is { } failure)
            ReplayLocalization.BindText(StatusLabel, TextBlock.TextProperty,
                ReplayLocalization.Text(failure.Message));
        else if (!_busy && snapshot.State == ReplayPlaybackState.Ready)
            StatusLabel.BindExpression(TextBlock.TextProperty,
                () => Loc.Text("Replay_Ready__Use_Play_or_step_through_the_archive"), "Replay_");
        // Market analysis is throttled to at most once per 1000 ms of Environment.TickCount64. The
        // projection flag is only recomputed on those ticks, so switching tabs or minimizing takes
        // effect on the next throttled pass.
        if (Environment.TickCount64 - _lastMarketRefresh >= 1000) {
            MarketAnalysis.Update(snapshot.Instruments, snapshot.PositionUtc);
            MarketAnalysis.SetProjectionActive(MainTabs.SelectedIndex == 1 && !_busy && IsVisible && WindowState != WindowState.Minimized);
            _lastMarketRefresh = Environment.TickCount64;
        }
        // The timestamp is stamped inside RenderRecordedAccounts, not here. Account changes made
        // through the selector therefore also restart this 1000 ms window.
        if (Environment.TickCount64 - _lastPortfolioRefresh >= 1000) {
            RenderRecordedAccounts(snapshot);
            RenderRecordedTrading(snapshot);
        }
        if (!_busy && snapshot.Instruments.Count > 0) SetChoices(snapshot.Instruments.Select(state => state.Instrument).ToArray());
        var instrument = InstrumentInput.SelectedItem as ResolvedInstrument;
        if (instrument is not null) {
            if (snapshot.Instruments.FirstOrDefault(state =>
                state.Instrument.LocalSymbol == instrument.LocalSymbol) is { } state) {
                var (priceFormat, _) = DeskPriceFormat.Resolve(state);
                PriceChart.PriceFormat = priceFormat;
                QuoteLabel.BindExpression(TextBlock.TextProperty, () => state.LastQuote is { } quote
                    ? $"{QuoteText(quote.Bid)} × {QuoteText(quote.Ask)}  ·  {QuoteText(quote.Last)}"
                    : Loc.Text("Replay_No_data_at_this_position_d8cbdf4"),
                    "Replay_");
                // Bars are sorted by timestamp before charting, so the order the snapshot stores
                // them in does not affect the chart.
                PriceChart.Buckets = state.Bars.OrderBy(bar => bar.TimestampUtc).Select(bar =>
                    new MiniPriceChartBucket(bar.TimestampUtc, bar.Open, bar.High, bar.Low, bar.Close, bar.Volume, "5s"))
                    .ToArray();
                TapeLabel.BindExpression(TextBlock.TextProperty, () => state.LastTrade is { } tick
                    ? $"{tick.TimestampUtc:O}  ·  {(tick.Side == MarketSide.Bid ? Loc.Text("EnumReplayMarketSide_Sell_e6dc1e7") : tick.Side == MarketSide.Ask ? Loc.Text("EnumReplayMarketSide_Buy_eb80024") : Loc.Text("EnumReplayMarketSide_Market_adc7b18"))}  ·  {QuoteText(tick.Price)}  ×  {Loc.Text("Replay_Qty_")}{tick.Size:f0}"
                    : Loc.Text("Replay_No_trade_tick_in_the_five_second_previous_w_a2e1770"), "Replay_");
                DepthLabel.BindExpression(TextBlock.TextProperty,
                    () => state.LastMarketDepth is { } depth
                    ? $"{depth.TimestampUtc:O}  ·  {(depth.IsAggregatedBook ? Loc.Text("Replay_Aggregated_price_bucket_depth_17f88df") : Loc.Text("Replay_Market_maker_level_2_depth_e6c274c"))}  ·  {depth.Operation}  ·  {Loc.Text("Replay_Position_")}{depth.Position}  ·  {Loc.Text("Replay_Bid_")}{QuoteText(depth.Bid)}  {Loc.Text("Replay_x_")}{depth.BidSize:f0}  ·  {Loc.Text("Replay_Ask_")}{QuoteText(depth.Ask)}  {Loc.Text("Replay_x_")}{depth.AskSize:f0}"
                    : Loc.Text("Replay_No_depth_change_at_this_position_5773ee9"),
                    "Replay_");
            } else {
                QuoteLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_No_data_at_this_position_d8cbdf4"), "Replay_");
                PriceChart.Buckets = [];
                TapeLabel.Text = DepthLabel.Text = "";
            }
        } else {
            QuoteLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_No_market_data_at_this_position_7b4b9b4"), "Replay_");
            PriceChart.Buckets = [];
            TapeLabel.Text = DepthLabel.Text = "";
        }
        var result = _backtest?.Display;
        RefreshAutoSimulation(result, snapshot);
        RenderExecutionAnnotations(snapshot);
        if (result is not null) {
            StudyProgressLabel.BindExpression(TextBlock.TextProperty, () => result.Study.Phase switch {
                BacktestStudyPhase.Completed => Loc.Format("Replay_Completed_0_coverage_1_1d674a8", result.Coverage.Label),
                BacktestStudyPhase.Failed => Loc.Text("Replay_Failed_No_source_recording_was_published_800473c"),
                _ => Loc.Format("Replay_Running_0_of_1_scopes_8893f2f",
                    result.Study.Analyses.Count(static item => item.Phase != BacktestStudyPhase.Pending),
                    result.Study.Analyses.Count),
            }, "Replay_");
            CoverageLabel.BindExpression(TextBlock.TextProperty, () => result.Coverage.Label, "Replay_");
            // The summary expander collapses only when the strategy changes, so a user-expanded
            // summary stays open across refreshes of the same strategy.
            if (_resultSummaryStrategy != result.Configuration.Strategy) {
                _resultSummaryStrategy = result.Configuration.Strategy;
                BacktestSummaryExpander.IsExpanded = false;
            }
            // AutoSimulate runs show the study result text instead of the metrics summary; every
            // other strategy shows metrics and the summary.
            var simulation = result.Configuration.Strategy is not BacktestStrategy.AutoSimulate;
            BacktestSummaryExpander.IsVisible = BacktestMetricsLabel.IsVisible = simulation;
            ResultLabel.IsVisible = !simulation;
            BacktestMetricsLabel.BindExpression(TextBlock.TextProperty, () => result.Metrics.Label, "Replay_");
            BacktestResultSourceLabel.BindExpression(TextBlock.TextProperty, () => result.MetricsSourceRecordingId switch {
                "" => Loc.Text("Replay_Metrics_calculated_from_the_simulation_ledger_b56addc"),
                var value => Loc.Format("Replay_Metrics_calculated_from_0_work_in_progress_db5ecac", value),
            }, "Replay_");
            ResultLabel.BindExpression(TextBlock.TextProperty, () => result.Study.CreatedStrategies.Count == 0
                ? Loc.Text("Replay_This_scope_permitted_no_executable_new_instrument__9e37cae")
                : Loc.Format("Replay_Created_0_strategy_s_and_skipped_1_instrument_s_b1cf0b8",
                    result.Study.CreatedStrategies.Count, result.Study.Diagnostics.Count), "Replay_");
            FillsLabel.BindExpression(TextBlock.TextProperty, () => string.Join('\n', result.Fills.Take(80).Select(fill =>
                $"{fill.TimestampUtc:O}  {fill.Instrument.Symbol}  {(fill.Side == TradingOrderSide.Buy ? Loc.Text("EnumReplayOrderSide_Buy_12161ff") : Loc.Text("EnumReplayOrderSide_Sell_40e8ddc"))} {fill.Quantity:f0} @ {QuoteText(fill.Price)}  {fill.Reason}  n{fill.Sequence}  {fill.SourceStrategyId}")),
                "Replay_");
            SimulatedAccountLabel.BindExpression(TextBlock.TextProperty, () => result.AutoAccount.Label, "Replay_");
            LiquidityStatusLabel.BindExpression(TextBlock.TextProperty, () => result.LiquidityStatus, "Replay_");
            PortfolioRiskLabel.BindExpression(TextBlock.TextProperty, () => result.PortfolioRisk.Label, "Replay_");
            PositionsLabel.BindExpression(TextBlock.TextProperty, () => result.AutoPositions.Items.Length == 0
                ? Loc.Text("Replay_No_simulated_position_is_open_06737e7")
                : string.Join('\n', result.AutoPositions.Items), "Replay_");
            WorkingOrdersLabel.BindExpression(TextBlock.TextProperty, () => result.TradingOrders.Items.Length == 0
                ? Loc.Text("Replay_No_simulated_order_is_open_3fd9948")
                : string.Join('\n', result.TradingOrders.Items.Take(20)), "Replay_");
            SimulatedOrdersLabel.BindExpression(TextBlock.TextProperty, () => result.StrategySignals.Items.Length == 0
                ? Loc.Text("Replay_No_simulated_order_has_been_attempted_958bef2")
                : string.Join('\n', result.StrategySignals.Items.Take(40)), "Replay_");
            // Only the last AutoDecisionPageSize decisions are shown, which bounds the size of the
            // label text.
            var admissionDecisions = result.AutoTradeDecisions.TakeLast(AutoDecisionPageSize).ToDictionary(static d => d.Sequence);
            DecisionsLabel.BindExpression(TextBlock.TextProperty, () => result.AutoTradeDecisions.Count == 0
                ? Loc.Text("Replay_No_execution_admission_check_has_run_fe5a15c")
                : string.Join('\n', result.AutoTradeDecisions.TakeLast(AutoDecisionPageSize).Select(d =>
                    {
                        // Null or blank evaluations become an empty string, so the prefix checks
                        // below never throw and simply fail to match.
                        var evaluation = d.Evaluation?.ToString()?.Trim() ?? "";
                        // Backtest execution uses the simulated account and recorded
                        // push-indicator projection. It cannot manufacture manual
                        // running/warmup projections from forward-time timeouts, so keep
                        // those labels out of its visible diagnostics.
                        if (evaluation.StartsWith(Loc.Text("Replay_Indicator_has_not_opened_0_warmup_bar_s_5_d_675bb6d"), StringComparison.Ordinal) ||
                            evaluation.StartsWith(Loc.Text("Replay_Indicator_has_run_0_bar_s_but_has_no_recor_a41a3d9"), StringComparison.Ordinal))
                            evaluation = Loc.Text("Replay_Recorded_indicator_projection_was_not_ready_4fbbc82");
                        // The admission shown for a decision comes from the last
                        // AutoDecisionPageSize entries keyed by Sequence. If a sequence appears
                        // twice in that window, ToDictionary throws before the label is built.
                        var admission = admissionDecisions.TryGetValue(d.Sequence, out var stored) ? stored.Admission : d.Admission;
                        return $"{d.ObservedAtUtc:O}  {d.Instrument.Symbol}  {ReplayLocalization.Choice((object)d.Kind)}  {d.StrategyName}\n  {ReplayLocalization.Text("Replay_Execution_admission_check_")}{ReplayLocalization.Choice((object)admission.Status)}  ·  {admission.Basis}\n  {ReplayLocalization.Text("Replay_Indicator_state_")}{ReplayLocalization.Choice((object)d.Projection.Status)}  ·  {evaluation}\n  {ReplayLocalization.Text("Replay_Indicator_Snapshot_timestamp_")}{d.Projection.SnapshotTimestampUtc:O}\n  {ReplayLocalization.Text("Replay_Indicator_Snapshot_content_hash_")}{ReplayLocalization.SingleLine(d.Projection.Fingerprint)}  ·  {ReplayLocalization.Text("Replay_Decision_content_hash_")}{ReplayLocalization.SingleLine(d.DecisionFingerprint)}";
                    })), "Replay_");
            // A displayed result returns here; the reset below runs only when no backtest exists.
            return;
        }
        BacktestSummaryExpander.IsVisible = BacktestMetricsLabel.IsVisible = false;
        ResultLabel.IsVisible = true;
        // Clearing this ensures the next result from any strategy collapses the summary expander.
        _resultSummaryStrategy = null;
        BacktestMetricsLabel.Text = BacktestResultSourceLabel.Text = "";
        StudyProgressLabel.Text = CoverageLabel.Text = LiquidityStatusLabel.Text = "";
        ResultLabel.BindExpression(TextBlock.TextProperty,
            () => Loc.Text("Replay_No_backtest_run_yet_Review_the_contracts_and__b578bbd"), "Replay_");
        FillsLabel.Text = DecisionsLabel.Text = PortfolioRiskLabel.Text = WorkingOrdersLabel.Text = SimulatedOrdersLabel.Text = SimulatedAccountLabel.Text = "";
        PositionsLabel.BindExpression(TextBlock.TextProperty,
            () => Loc.Text("Replay_Simulated_positions_and_their_protections_wil_075b5e7"), "Replay_");
    }
    static string Words<T>(T value) where T : System.Enum =>
        ReplayLocalization.Choice(value);
    // Prices on the market panel follow the selected instrument's display precision.
    string QuoteText(decimal? value) => PriceChart.PriceFormat.Format(value);
    ReplaySnapshot DisplaySnapshot() => DeskPriceFormat.ApplyWorkspacePreferences(_session.Snapshot, _displayWorkspace);
    // Changing the ledger in the left Trading tab is a viewer navigation action.
    // Re-project the already-verified recording even while a workbook is loaded,
    // without opening IB, importing a ledger, or changing playback position.
    void TradingLedgerChanged(object? sender, SelectionChangedEventArgs e) {
        if (_updatingTradingChoices || _session is null) return;
        RenderRecordedTrading(DisplaySnapshot());
    }
    void RenderRecordedTrading(ReplaySnapshot snapshot) {
        var choices = snapshot.TradingLedgers.Select(item => new TradingChoice(item)).ToArray();
        var signature = string.Join('|', choices.Select(item => item.Key));
        // The combo box is only rebuilt when the ordered list of ledger keys changes. This keeps
        // the user's selection and avoids raising SelectionChanged on every refresh. For example,
        // keys "a|b" that stay "a|b" leave ItemsSource untouched.
        if (_tradingSignature != signature) {
            // While the flag is set, TradingLedgerChanged ignores the selection events caused by
            // replacing ItemsSource. The finally block clears the flag even if assignment throws.
            _updatingTradingChoices = true;
            try {
                // The previous key is read before ItemsSource is replaced, because the replacement
                // can clear SelectedItem. If that key is gone, the first ledger is selected; with
                // no ledgers, the selection is null.
                var selected = (TradingLedgerInput.SelectedItem as TradingChoice)?.Key;
                _tradingSignature = signature;
                TradingLedgerInput.ItemsSource = choices;
                TradingLedgerInput.SelectedItem = choices.FirstOrDefault(item => item.Key == selected) ?? choices.FirstOrDefault();
            } finally { _updatingTradingChoices = false; }
        }
        var selectedChoice = choices.FirstOrDefault(item => item.Key == (TradingLedgerInput.SelectedItem as TradingChoice)?.Key);
        var ledger = selectedChoice?.Item.Ledger ?? new TradingLedgerSnapshot {
            Message = Loc.Text("Replay_No_trading_snapshot_is_recorded_before_this_r_acb4ab6"),
        };
        // A failed playback state overrides whatever the recorded ledger says, so an unverified
        // recording is never shown with its own state.
        if (snapshot.State == ReplayPlaybackState.Faulted)
            ledger = ledger with {
                State = TradingLedgerState.Faulted,
                Message = Loc.Text("Replay_Recording_validation_failed_Reopen_before_usi_8b5c7dd"),
            };
        RecordedTrading.PriceFormat = DeskPriceFormat.ForInstruments(snapshot.Instruments);
        RecordedTrading.Render(ledger, (TradingLedgerInput.SelectedItem as TradingChoice)?.Key);
        RecordedTrading.UpdateAccountDashboard(AccountDashboardSource.Recording, snapshot.PositionUtc,
            (TradingLedgerInput.SelectedItem as TradingChoice)?.Key ?? "", ledger,
            snapshot.Portfolios);
    }
    async void ExportRecordedTrading(object? sender, RoutedEventArgs e) => await ExecuteAsync(async token => {
        // This reads the raw session snapshot rather than DisplaySnapshot. The exported ledger
        // therefore carries no workspace display preferences.
        var snapshot = _session.Snapshot;
        var selected = snapshot.TradingLedgers.Select(item => new TradingChoice(item))
            .FirstOrDefault(item => item.Key == (TradingLedgerInput.SelectedItem as TradingChoice)?.Key);
        // Export needs a ledger that still exists at the current position and a recording without
        // a validation failure or session error. Otherwise the error text is raised through
        // ExecuteAsync.
        if (selected is null || snapshot.State == ReplayPlaybackState.Faulted || _session.LastError is not null)
            throw new InvalidOperationException(Loc.Text("Replay_Select_a_verified_recorded_ledger_first_9e8435b"));
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions {
            Title = Loc.Text("Replay_Export_recorded_trading_ledger_ffec316"),
            SuggestedFileName = "dornera-recorded-trading.json",
            DefaultExtension = "json",
        });
        // A cancelled save picker returns null and ends the export without writing anything.
        if (file is null) return;
        await PublishReplayJsonAsync(file, new {
            formatVersion = 1,
            version = BuildIdentity.Version,
            archive = _session.Archive,
            appliedPositionUtc = snapshot.PositionUtc,
            eventsProcessed = snapshot.EventsProcessed,
            sourceRecordingId = selected.Item.SourceRecordingId,
            ledger = selected.Item.Ledger,
        }, new JsonSerializerOptions { WriteIndented = true }, token);
    });
    void RecordedAccountChanged(object? sender, SelectionChangedEventArgs e) {
        if (_updatingPortfolioChoices || _session is null) return;
        RenderRecordedAccounts(_session.Snapshot);
    }
    void RenderRecordedAccounts(ReplaySnapshot snapshot) {
        // Stamping here means both the throttled Refresh path and a manual account change reset
        // the portfolio refresh timer.
        _lastPortfolioRefresh = Environment.TickCount64;
        var choices = snapshot.Portfolios.Select(item => new RecordedAccountChoice(item.SourceRecordingId, item.Portfolio)).ToArray();
        var signature = string.Join("|", choices.Select(choice => choice.Key));
        // The same signature guard as the trading ledger applies here, joined with "|". This
        // preserves the chosen account across refreshes unless the set of account keys changes.
        if (_portfolioSignature != signature) {
            _updatingPortfolioChoices = true;
            try {
                var previous = (RecordedAccountInput.SelectedItem as RecordedAccountChoice)?.Key;
                _portfolioSignature = signature;
                RecordedAccountInput.ItemsSource = choices;
                RecordedAccountInput.SelectedItem = choices.FirstOrDefault(choice => choice.Key == previous) ?? choices.FirstOrDefault();
            } finally { _updatingPortfolioChoices = false; }
        }
        var selectedKey = (RecordedAccountInput.SelectedItem as RecordedAccountChoice)?.Key;
        var selected = choices.FirstOrDefault(choice => choice.Key == selectedKey);
        var portfolio = selected?.Portfolio ?? new PortfolioSnapshot {
            Message = Loc.Text("Replay_No_account_snapshot_has_been_recorded_before__abc022f"),
        };
        // When playback has failed, no instrument state is passed to the portfolio view, so it has
        // no market data from an unverified recording to show.
        var competingInstruments = snapshot.State == ReplayPlaybackState.Faulted
            ? Array.Empty<InstrumentRuntimeState>()
            : snapshot.Instruments;
        if (snapshot.State == ReplayPlaybackState.Faulted)
            portfolio = portfolio with {
                State = PortfolioState.Faulted,
                Message = Loc.Text("Replay_The_recording_could_not_be_verified_Reopen_it_226e7f3"),
            };
        // Journal entries are limited to the selected source recording and account. They are
        // rebuilt with only Sequence and Event, which drops any other fields on the snapshot
        // entries. With no selection, the journal is empty.
        var journalEntries = selected == null ? Array.Empty<PortfolioJournalEntry>() : snapshot.PortfolioJournal
            .Where(entry => entry.SourceRecordingId == selected.SourceId && entry.Event.Account == selected.Portfolio.Account)
            .Select(entry => new PortfolioJournalEntry(entry.Sequence, entry.Event)).ToArray();
        RecordedPortfolio.Render(portfolio, competingInstruments, snapshot.PositionUtc, journalEntries);
        // Equity history is offered only when an account is selected and the recording has neither
        // failed nor reported an error. OpenRecordedEquityHistory checks the same conditions again
        // before opening.
        RecordedPortfolio.EnableEquityHistory(selected != null && snapshot.State != ReplayPlaybackState.Faulted && _session.LastError is null);
    }
    void OpenRecordedEquityHistory(object? sender, EventArgs e) {
        var snapshot = _session.Snapshot;
        // The guards repeat the button's enablement rule, because the handler can still run after
        // state changes. An archive is also required because the history is built from it.
        if (RecordedAccountInput.SelectedItem is not RecordedAccountChoice selected
            || _session.Archive is not { } archive || snapshot.State == ReplayPlaybackState.Faulted || _session.LastError is not null) return;
        // The event count and position are captured from the snapshot at open time. The history
        // window reflects that point even if playback moves on.
        new PortfolioEquityWindow(Loc.Format("Replay_0_1_Replay_prefix_2_events_3_u_df46228",
            selected.Portfolio.Account, selected.Portfolio.Connection, snapshot.EventsProcessed, snapshot.PositionUtc),
            token => PortfolioEquityHistory.BuildAsync(_archive, archive,
                snapshot.EventsProcessed, selected.SourceId, selected.Portfolio.Account,
                selected.Portfolio.Connection, new PortfolioEquityConfiguration(), BuildIdentity.Version, token,
                snapshot.PositionUtc),
            GetReplayProtectedFiles(), _bundleLibrary?.BundleDirectory).Show(this);
    }
}
