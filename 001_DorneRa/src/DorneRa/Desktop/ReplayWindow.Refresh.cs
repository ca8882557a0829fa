/*
 * Rebuilds the replay window's visible state from the current replay snapshot and, when one
 * exists, the backtest result. Refresh is the central pass: it sets button and panel enablement,
 * then fills the market panel for the selected instrument and the backtest result labels. It also
 * redraws the recorded market analysis and the recorded account and trading panels, each at most
 * about once per second. The recorded account and trading views can also be redrawn on their own
 * when the user picks another account or ledger. Their selection handlers are guarded by flags, so
 * that the item lists these render methods rebuild do not trigger a second render. Exporting a
 * recorded ledger and opening equity history both refuse a faulted or failed recording.
 */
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
    /// <summary>
    /// Redraws every replay panel from one display snapshot taken near the start, so all labels
    /// describe the same position. It returns at once while the window is closing. With a backtest
    /// result it renders the result labels and returns early; without one it falls through to the
    /// reset block at the end, which clears or replaces those labels.
    /// </summary>
    void Refresh() {
        if (_closing) return;
        RememberReplayExportSources();
        // The copy label only takes up space once it has text; an empty or whitespace-only text
        // hides it.
        RecordingCopyLabel.IsVisible = !string.IsNullOrWhiteSpace(RecordingCopyLabel.Text);
        var snapshot = DisplaySnapshot();
        BacktestSettingsPanel.IsEnabled = !_busy;
        RefreshBacktestReadiness();
        // Saving and exporting need a completed study, finished playback and no busy operation, so a
        // result still being written is never saved.
        var backtestCompleted = !_busy && _backtest is not null &&
            snapshot.State == ReplayPlaybackState.Completed && _backtest.Display.Study.Phase == BacktestStudyPhase.Completed;
        SaveBacktestButton.IsEnabled = backtestCompleted;
        ExportBacktestButton.IsEnabled = backtestCompleted;
        ReusableSettingsPanel.IsEnabled = !_busy;
        // Copying recordings needs an opened archive as well as an idle window.
        CopyRecordingsButton.IsEnabled = !_busy && _session.Archive is not null;
        PositionLabel.BindExpression(TextBlock.TextProperty,
            () => $"{snapshot.EventsProcessed:n0} / {_session.Archive?.EventCount:n0}  ·  {snapshot.PositionUtc:O}",
            "Replay_");
        // A session error takes priority over the ready message. While busy, or in any other
        // playback state, the status text is left as it was.
        if (!_busy && _session.LastError is { } failure)
            ReplayLocalization.BindText(StatusLabel, TextBlock.TextProperty,
                ReplayLocalization.Text(failure.Message));
        else if (!_busy && snapshot.State == ReplayPlaybackState.Ready)
            StatusLabel.BindExpression(TextBlock.TextProperty,
                () => Loc.Text("Replay_Ready__Use_Play_or_step_through_the_archive"), "Replay_");
        // Environment.TickCount64 counts milliseconds, so market analysis updates at most once per
        // second. For example, with _lastMarketRefresh at 5000 a tick of 5999 skips the update and
        // a tick of 6000 runs it.
        if (Environment.TickCount64 - _lastMarketRefresh >= 1000) {
            MarketAnalysis.Update(snapshot.Instruments, snapshot.PositionUtc);
            // Projection runs only while the tab at index 1 is selected, the window is idle and
            // visible, and it is not minimized.
            MarketAnalysis.SetProjectionActive(MainTabs.SelectedIndex == 1 && !_busy && IsVisible && WindowState != WindowState.Minimized);
            _lastMarketRefresh = Environment.TickCount64;
        }
        // This gate has no timestamp update of its own. _lastPortfolioRefresh is reset inside
        // RenderRecordedAccounts, so a user's account selection change also pushes the next timed
        // redraw back.
        if (Environment.TickCount64 - _lastPortfolioRefresh >= 1000) {
            RenderRecordedAccounts(snapshot);
            RenderRecordedTrading(snapshot);
        }
        // The instrument list is refreshed only when idle and only from a non-empty snapshot, so
        // an empty position keeps the previous choices.
        if (!_busy && snapshot.Instruments.Count > 0) SetChoices(snapshot.Instruments.Select(state => state.Instrument).ToArray());
        // With no selected instrument, the else branch below clears the chart, tape and depth and
        // shows a no-market-data message.
        var instrument = InstrumentInput.SelectedItem as ResolvedInstrument;
        if (instrument is not null) {
            // The selected instrument is matched to snapshot state by LocalSymbol. If the current
            // position has no state for that symbol, the panel shows "no data" instead of stale
            // figures.
            if (snapshot.Instruments.FirstOrDefault(state =>
                state.Instrument.LocalSymbol == instrument.LocalSymbol) is { } state) {
                var (priceFormat, _) = DeskPriceFormat.Resolve(state);
                // The chart's price format is set before the quote, tape and depth texts are
                // bound, because QuoteText formats through PriceChart.PriceFormat.
                PriceChart.PriceFormat = priceFormat;
                QuoteLabel.BindExpression(TextBlock.TextProperty, () => state.Quote is not { } quote
                    ? Loc.Format("Replay_0_no_quote_at_this_position_f54d142", instrument.DisplaySymbol)
                    : Loc.Format("Replay_0_1_N4_2_Bid_3_N4_Ask_4_N4_Trend_5_de90862", instrument.DisplaySymbol,
                        QuoteText(quote.Last), instrument.Currency, QuoteText(quote.Bid), QuoteText(quote.Ask),
                        state.Indicators.MainTrend is { } trend ? trend.ToString("N4") + "%" : "—"),
                    "Replay_");
                // Bars are sorted ascending by timestamp before they become chart buckets, and
                // each bucket is labelled with a 5s span.
                PriceChart.Buckets = state.Bars.OrderBy(bar => bar.TimestampUtc).Select(bar =>
                    new MiniPriceChartBucket(bar.TimestampUtc, bar.Open, bar.High, bar.Low, bar.Close, bar.Volume, "5s"))
                    .ToArray();
                // The tape shows at most AnnotationPageSize trades, taken in the order the state's
                // Tape holds them.
                TapeLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_RECORDED_TRADES_b74b986") +
                    string.Join("\n", state.Tape.Take(AnnotationPageSize).Select(trade =>
                        $"{trade.TimestampUtc:HH:mm:ss}  {QuoteText(trade.Price),12} × {trade.Size:N0}")), "Replay_");
                // A state with no depth book renders just the header.
                DepthLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_RECORDED_DEPTH_d754eed") +
                    string.Join("\n", (state.MarketDepth?.Levels ?? Array.Empty<MarketDepthLevel>()).Select(level =>
                        $"{level.BidSize,8:N0}  {QuoteText(level.BidPrice),12} | {QuoteText(level.AskPrice),12}  {level.AskSize,8:N0}")),
                    "Replay_");
            } else {
                // Clearing the chart and both texts here keeps another instrument's figures from
                // lingering after a failed match.
                QuoteLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_No_data_at_this_position_d8cbdf4"), "Replay_");
                PriceChart.Buckets = [];
                TapeLabel.Text = DepthLabel.Text = "";
            }
        } else {
            QuoteLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_No_market_data_at_this_position_7b4b9b4"), "Replay_");
            PriceChart.Buckets = [];
            TapeLabel.Text = DepthLabel.Text = "";
        }
        // The result is null until a backtest has been started, which selects the reset block at
        // the end of this method.
        var result = _backtest?.Display;
        // Both calls run whether or not a result exists, so they must accept a null result.
        RefreshAutoSimulation(result, snapshot);
        RenderExecutionAnnotations(snapshot);
        if (result is not null) {
            // The results are valued at the last included study event, which can be behind the
            // replay position while the run is still computing.
            StudyProgressLabel.BindExpression(TextBlock.TextProperty, () =>
                Loc.Format("Replay_Computation_through_recorded_event_0_N0_1_Stu_3b8633c", result.ComputedThroughSequence,
                    Words(result.Study.Phase), FormatBoundaryTime(result.Configuration.StudyStartUtc), FormatBoundaryTime(result.Configuration.StudyEndUtc)) +
                Loc.Format("Replay_0_N0_warmup_events_1_N0_FTF_blocks_consumed_b_b53ed45", result.Study.WarmupEvents,
                    result.Study.WarmupBlocksConsumed, result.Study.StudyEvents) +
                (result.Study.LastStudyEventUtc is { } studyTime
                    ? Loc.Format("Replay_Last_included_event_0_yyyy_MM_dd_HH_mm_ss_UTC_3454e88", studyTime)
                    : Loc.Text("Replay_No_study_observations_yet_capital_shown_below_9a4cd29")) +
                Loc.Format("Replay_Signal_model_0_Execution_model_1_6666f57", result.SignalRuleVersion, result.ExecutionModelVersion), "Replay_");
            // Coverage rows are capped at AutoDecisionPageSize; the export holds all of them.
            CoverageLabel.BindExpression(TextBlock.TextProperty, () =>
                string.Join("\n", BacktestStudyPeriod.CoverageWarnings(_session.Archive,
                    result.Configuration.StudyStartUtc, result.Configuration.StudyEndUtc).Select(ReplayLocalization.Text)) +
                Loc.Text("Replay_Counts_include_recorded_context_and_correctio_5c15101") +
                string.Join("\n", result.Coverage.Take(AutoDecisionPageSize).Select(row =>
                    Loc.Format("Replay_0_1_warmup_2_N0_study_3_N0_recorded_context_4_da0eed7", row.InstrumentKey, Words(row.Kind),
                        row.WarmupRecords, row.StudyRecords, row.ContextRecords, row.FutureDatedRecords, row.MaximumStudyReceiptGap.TotalSeconds))) +
                (result.CoverageCount > AutoDecisionPageSize
                    ? Loc.Format("Replay_Showing_60_of_0_N0_streams_export_includes_al_3b2ee68", result.CoverageCount) : ""), "Replay_");
            // The summary expander collapses only when the result's strategy differs from the last
            // one rendered. Later refreshes of the same run keep the user's expand state.
            if (_resultSummaryStrategy != result.Configuration.Strategy) {
                _resultSummaryStrategy = result.Configuration.Strategy;
                BacktestSummaryExpander.IsExpanded = false;
            }
            // The flag is true for every strategy except AutoSimulate. In that case the summary
            // expander and metrics line are shown and the detailed ResultLabel is hidden;
            // AutoSimulate does the reverse.
            var simulation = result.Configuration.Strategy is not BacktestStrategy.AutoSimulate;
            BacktestSummaryExpander.IsVisible = BacktestMetricsLabel.IsVisible = simulation;
            ResultLabel.IsVisible = !simulation;
            // A null MaximumDrawdown adds a note that drawdown is unavailable, rather than showing
            // a figure.
            BacktestMetricsLabel.BindExpression(TextBlock.TextProperty, () =>
                Loc.Format("Replay_Equity_0_1_2_fills_3_closed_trades_d568b7f", Money(result.Equity),
                    result.Configuration.AccountCurrency, result.FillCount, result.ClosedTradeCount) +
                (result.MaximumDrawdown is null ? Loc.Text("Replay_Drawdown_unavailable_inspect_the_valuation_su_0ddf3eb") : ""), "Replay_");
            // A configuration without an AutoTradeAdmission is described as historical admission.
            BacktestResultSourceLabel.BindExpression(TextBlock.TextProperty, () =>
                Loc.Format("Replay_Computed_0_1_2_3_Results_keep_the_run_setting_ba2b91d", Words(result.Configuration.Strategy),
                    result.Configuration.AutoTradeAdmission is { } admission ? Words(admission) : Loc.Text("Replay_historical_admission_8f1727d"),
                    result.Configuration.InitialCash, result.Configuration.AccountCurrency), "Replay_");
            // When MaximumDrawdown is null, the observed drawdown from the available sample is
            // appended instead.
            ResultLabel.BindExpression(TextBlock.TextProperty, () =>
                Loc.Format("Replay_Equity_0_1_Translated_net_realized_2_Unrealiz_3777202", Money(result.Equity),
                    result.Configuration.AccountCurrency, Money(result.RealizedNet), Money(result.Unrealized),
                    Money(result.MaximumDrawdown), result.OpenQuantity, result.FillCount, result.ClosedTradeCount,
                    FormatFees(result.FeesByCurrency), ReplayLocalization.Text(result.Status)) +
                (result.MaximumDrawdown is null
                    ? Loc.Format("Replay_Valuation_gaps_drawdown_from_available_sample_6dd4048", result.ObservedMaximumDrawdown) : ""), "Replay_");
            // The newest fills come first.
            FillsLabel.BindExpression(TextBlock.TextProperty, () => string.Join('\n', result.Fills.TakeLast(AnnotationPageSize).Reverse().Select(fill =>
                Loc.Format("Replay_0_HH_mm_ss_1_2_3_4_5_N4_6_fee_7_N2_8_d0c0138", fill.TimeUtc, fill.InstrumentKey, fill.Side,
                    fill.Quantity, fill.Strategy, fill.Price, fill.Currency, fill.Fee, fill.Reason))) +
                (result.FillCount > AnnotationPageSize
                    ? Loc.Format("Replay_Showing_the_last_100_of_0_N0_fills_Export_inc_0a512f9", result.FillCount) : ""),
                "Replay_");
            // Each currency balance is listed in its own currency; FX evidence gets its own line.
            SimulatedAccountLabel.BindExpression(TextBlock.TextProperty, () => result.Account is not { } account ? "" :
                Loc.Text("Replay_NATIVE_CASH_AND_P_L_FX_valuation_does_not_exc_579fb7d") + string.Join("\n", account.Balances.Select(row =>
                    Loc.Format("Replay_0_Cash_1_N2_Gross_realized_2_N2_Fees_3_N2_Unr_1e8b0d9", row.Currency, row.Cash, row.RealizedGross,
                        row.Fees, row.NativeUnrealized, row.NativeAssetValue, account.Currency, Money(row.PropertyInAccountCurrency)) +
                    (row.PropertyConversion is { } evidence
                        ? Loc.Format("Replay_FX_0_rate_1_N6_quote_2_yyyy_MM_dd_HH_mm_ss_UT_b541f3b", evidence.InstrumentKey, evidence.Rate,
                            evidence.QuoteTimeUtc, evidence.QuoteSequence) : ""))) +
                (account.Issues.Count > 0 ? "\n" + string.Join("\n", account.Issues.Select(ReplayLocalization.Text)) : ""), "Replay_");
            // Each of the liquidity, portfolio-risk and account texts is empty when its part of
            // the result is absent.
            LiquidityStatusLabel.BindExpression(TextBlock.TextProperty, () => result.LiquidityStatistics is not { } liquidity ? "" :
                Loc.Format("Replay_Liquidity_0_1_N0_fill_attempts_limited_by_cap_4c844a0", Words(liquidity.Policy), liquidity.ConstrainedFillAttempts) +
                Loc.Format("Replay_0_N0_unchanged_bid_ask_observations_1_N0_olde_d4f3eff", liquidity.UnchangedSideObservations,
                    liquidity.StaleSideObservations, liquidity.TrackedPriceLevels), "Replay_");
            PortfolioRiskLabel.BindExpression(TextBlock.TextProperty, () => result.PortfolioRisk is not { } shared ? "" :
                Loc.Format("Replay_SHARED_PORTFOLIO_Occupied_slots_0_1_including_e2478be", shared.UsedSlots, shared.MaximumSlots,
                    Money(shared.ReservedStopRisk), Money(shared.GrossExposure), Money(shared.Equity), result.Configuration.AccountCurrency) +
                (shared.Issues.Count > 0 ? "\n" + string.Join("\n", shared.Issues.Select(ReplayLocalization.Text)) : ""), "Replay_");
            // With no open positions, a single explanatory line replaces the header and rows.
            PositionsLabel.BindExpression(TextBlock.TextProperty, () => result.Positions.Count == 0
                ? Loc.Text("Replay_No_open_simulated_position_at_this_replay_pos_45e5dcd")
                : Loc.Format("Replay_OPEN_POSITIONS_0_5569fe1", result.Positions.Count) + string.Join('\n', result.Positions.Select(position =>
                    Loc.Format("Replay_0_1_Quantity_2_Entry_3_N4_Stop_4_N4_Target_5__627b34e", position.InstrumentKey, position.Strategy,
                        position.SignedQuantity, position.AverageEntryPrice, position.StopPrice, position.TargetPrice,
                        position.NativeUnrealized, position.Currency))), "Replay_");
            // The position-mark line appears only while a position is open and a mark time exists.
            WorkingOrdersLabel.BindExpression(TextBlock.TextProperty, () =>
                Loc.Format("Replay_Simulated_orders_0_brackets_1_order_events_1f1d740", result.BracketCount, result.OrderEventCount) +
                (result.OpenQuantity != 0m && result.LastPositionMarkUtc.HasValue
                    ? Loc.Format("Replay_Last_position_mark_0_yyyy_MM_dd_HH_mm_ss_UTC__cc3b5d8", result.LastPositionMarkUtc.Value,
                        result.PositionMarkFresh == true ? Loc.Text("Replay_fresh_67a4c84")
                        : result.Equity == null ? Loc.Text("Replay_stale_equity_unavailable_79f4a17")
                        : Loc.Text("Replay_stale_estimate_at_the_last_executable_quote_1a63369")) : "") +
                string.Join("\n", result.WorkingOrders.Select(order => Loc.Format("Replay_Working_0_1_2_3_4_N4_5_7377f1f",
                    order.Leg, order.Type, order.Side, order.Remaining, order.Price, order.InstrumentKey))), "Replay_");
            // Only the last 50 order events are shown, newest first.
            SimulatedOrdersLabel.BindExpression(TextBlock.TextProperty, () => string.Join("\n", result.OrderEvents.TakeLast(50).Reverse().Select(item =>
                    Loc.Format("Replay_0_HH_mm_ss_UTC_1_2_3_quantity_4_remaining_5_6_12c006c", item.TimeUtc, item.BracketId, item.Leg,
                        Words(item.Action), item.Quantity, item.Remaining, item.Price))) +
                (result.OrderEventCount > 50 ? Loc.Text("Replay_Showing_the_last_50_order_events_Export_inclu_198217b") : ""), "Replay_");
            // Every AutoTrade dispatch among the latest AutoDecisionPageSize is described with the
            // admission of its decision, found by Sequence.
            var admissionDecisions = result.AutoTradeDecisions.TakeLast(AutoDecisionPageSize).ToDictionary(static d => d.Sequence);
            // Combined lists dispatches, AutoTrade lists market decisions, Future Trend lists
            // consumed blocks; every list is newest first.
            DecisionsLabel.BindExpression(TextBlock.TextProperty, () => result.Configuration.Strategy == BacktestStrategy.Combined
                ? Loc.Format("Replay_0_1_2_FTF_blocks_3_AutoTrade_decisions_4_acce_6816225", result.SignalRuleVersion,
                        result.Configuration.StrategyPriority, result.DecisionCount, result.AutoTradeDecisionCount, result.BracketCount) +
                    string.Join("\n", result.StrategyDispatches.TakeLast(AutoDecisionPageSize).Reverse().Select(d =>
                        Loc.Format("Replay_Event_0_priority_1_2_3_4_5_Slots_6_7_Stop_ris_7c6b4bd", d.Sequence, d.Priority, d.Strategy,
                            d.DecisionReason, d.ExecutionReason, d.CandidateKey, d.RiskBefore.UsedSlots, d.RiskAfter.UsedSlots,
                            Money(d.RiskBefore.ReservedStopRisk), Money(d.RiskAfter.ReservedStopRisk),
                            d.AcceptedBracketId == null ? Loc.Text("Replay_No_bracket_accepted_57001ad") : Loc.Text("Replay_Accepted_d3a4822") + d.AcceptedBracketId) +
                        (d.Strategy == BacktestStrategy.AutoTrade && admissionDecisions.TryGetValue(d.Sequence, out var admitted) ? DescribeAdmission(admitted) : ""))) +
                    Loc.Text("Replay_Showing_the_latest_60_dispatches_Export_inclu_77555cb")
                : result.Configuration.Strategy == BacktestStrategy.AutoTrade
                ? Loc.Format("Replay_0_1_market_decisions_2_accepted_entries_f77553a", result.SignalRuleVersion,
                        result.AutoTradeDecisionCount, result.AcceptedAutoEntries) +
                    string.Join("\n", result.AutoTradeDecisions.TakeLast(30).Reverse().Select(item =>
                        Loc.Format("Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_4_5_625a1ac", item.AvailableAtUtc, item.Currency,
                            item.Direction > 0 ? Loc.Text("Replay_BUY_6bb45f3") : Loc.Text("Replay_SELL_264137b"), Words(item.Reason),
                            item.CandidateKey, item.ExecutionReason is { } execution ? Words(execution) : "") +
                        DescribeAdmission(item) + string.Concat(item.Candidates.Select(row =>
                            Loc.Format("Replay_0_relative_1_N4_quantity_2_3_47a6cb0", row.Input.Instrument.DisplaySymbol,
                                row.Input.RelativeStrength, row.Quantity, string.Join(", ", row.Exclusions.Select(exclusion => Words(exclusion)))))))) +
                    (result.AutoTradeDecisionCount > 30 ? Loc.Text("Replay_Showing_the_last_30_decisions_Export_includes_13d529e") : "")
                : result.Configuration.RuleSet == FutureTrendRuleSet.ReturnPathAggression
                ? Loc.Text("Replay_rolling_study_v1_rolling_window_block_gates_d_75375a8")
                : Loc.Format("Replay_0_1_consumed_blocks_2_13_bars_in_the_unfinish_ba92fee", result.SignalRuleVersion,
                        result.DecisionCount, result.PendingSignalBars, result.EligibleFtfSignals) +
                    string.Join("\n", result.Decisions.TakeLast(30).Reverse().Select(item =>
                        Loc.Format("Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_7eab291", item.AvailableAtUtc, Words(item.Reason)) +
                        (item.CandidateKey == null ? Loc.Text("Replay_No_candidate_604afd2")
                            : (item.Direction > 0 ? Loc.Text("Replay_Buy_7ceca51") : item.Direction < 0 ? Loc.Text("Replay_Sell_fa3cf2a") : Loc.Text("Replay_No_direction_6e1587e")) + " · " + item.CandidateKey) +
                        (item.RelativePercent.HasValue
                            ? Loc.Format("Replay_performance_gap_0_0_0000_0_0000_0_0000_pp_8c4285e", item.RelativePercent.Value)
                            : Loc.Text("Replay_performance_gap_unavailable_dfe0630")))) +
                    (result.DecisionCount > 30 ? Loc.Text("Replay_Showing_the_last_30_decisions_The_export_incl_a615a66") : ""),
                "Replay_");
            // Returning here skips the reset block below, which is only for the no-result case.
            return;
        }
        // Without a result, the layout switches back to the single ResultLabel, which then shows
        // the no-run hint.
        BacktestSummaryExpander.IsVisible = BacktestMetricsLabel.IsVisible = false;
        ResultLabel.IsVisible = true;
        // Clearing the remembered strategy means the next result, whatever its strategy, collapses
        // the summary expander once.
        _resultSummaryStrategy = null;
        BacktestMetricsLabel.Text = BacktestResultSourceLabel.Text = "";
        StudyProgressLabel.Text = CoverageLabel.Text = LiquidityStatusLabel.Text = "";
        ResultLabel.BindExpression(TextBlock.TextProperty,
            () => Loc.Text("Replay_No_backtest_run_yet_Review_the_contracts_and__b578bbd"), "Replay_");
        // The result-specific texts are cleared, while PositionsLabel gets an explanatory
        // placeholder instead of being left empty.
        FillsLabel.Text = DecisionsLabel.Text = PortfolioRiskLabel.Text = WorkingOrdersLabel.Text = SimulatedOrdersLabel.Text = SimulatedAccountLabel.Text = "";
        PositionsLabel.BindExpression(TextBlock.TextProperty,
            () => Loc.Text("Replay_Simulated_positions_and_their_protections_wil_075b5e7"), "Replay_");
    }
    /// <summary>
    /// Turns an enum value into its localized word through ReplayLocalization.Choice; the labels
    /// above use it for phases, strategies, reasons and actions.
    /// </summary>
    static string Words<T>(T value) where T : System.Enum =>
        ReplayLocalization.Choice(value);
    // Prices on the market panel follow the selected instrument's display precision.
    string QuoteText(decimal? value) => PriceChart.PriceFormat.Format(value);
    /// <summary>
    /// Applies the display workspace's preferences to the session snapshot. Refresh and the trading
    /// ledger handler use this view; export, the account selection handler and equity history read
    /// _session.Snapshot directly.
    /// </summary>
    ReplaySnapshot DisplaySnapshot() => DeskPriceFormat.ApplyWorkspacePreferences(_session.Snapshot, _displayWorkspace);
    // Changing the ledger in the left Trading tab is a viewer navigation action.
    // Re-project the already-verified recording even while a workbook is loaded,
    // without opening IB, importing a ledger, or changing playback position.
    void TradingLedgerChanged(object? sender, SelectionChangedEventArgs e) {
        // RenderRecordedTrading replaces ItemsSource and SelectedItem while the flag is set, so
        // the selection events that raises are ignored here instead of causing a nested render.
        if (_updatingTradingChoices || _session is null) return;
        RenderRecordedTrading(DisplaySnapshot());
    }
    /// <summary>
    /// Rebuilds the ledger choices only when the joined key signature changes, so that an unchanged
    /// list keeps the user's selection. For example, going from keys A|B to A|B|C replaces the
    /// items and keeps B selected if it was. If the selected key disappears, the first choice is
    /// selected, or none if the list is empty.
    /// </summary>
    void RenderRecordedTrading(ReplaySnapshot snapshot) {
        var choices = snapshot.TradingLedgers.Select(item => new TradingChoice(item)).ToArray();
        var signature = string.Join('|', choices.Select(item => item.Key));
        if (_tradingSignature != signature) {
            _updatingTradingChoices = true;
            try {
                var selected = (TradingLedgerInput.SelectedItem as TradingChoice)?.Key;
                _tradingSignature = signature;
                TradingLedgerInput.ItemsSource = choices;
                TradingLedgerInput.SelectedItem = choices.FirstOrDefault(item => item.Key == selected) ?? choices.FirstOrDefault();
            } finally { _updatingTradingChoices = false; }
        }
        // The selection is matched by key against the fresh choices, so the ledger rendered comes
        // from this snapshot and not from an older TradingChoice object.
        var selectedChoice = choices.FirstOrDefault(item => item.Key == (TradingLedgerInput.SelectedItem as TradingChoice)?.Key);
        // Before any trading snapshot has been recorded, an empty ledger carrying only an
        // explanatory message is rendered.
        var ledger = selectedChoice?.Item.Ledger ?? new TradingLedgerSnapshot {
            Message = Loc.Text("Replay_No_trading_snapshot_is_recorded_before_this_r_acb4ab6"),
        };
        // A faulted replay overrides whatever ledger was found, so no figures are shown as valid
        // for a recording that failed validation.
        if (snapshot.State == ReplayPlaybackState.Faulted)
            ledger = ledger with {
                State = TradingLedgerState.Faulted,
                Message = Loc.Text("Replay_Recording_validation_failed_Reopen_before_usi_8b5c7dd"),
            };
        RecordedTrading.PriceFormat = DeskPriceFormat.ForInstruments(snapshot.Instruments);
        RecordedTrading.Render(ledger, (TradingLedgerInput.SelectedItem as TradingChoice)?.Key);
        // An empty key is passed when nothing is selected.
        RecordedTrading.UpdateAccountDashboard(AccountDashboardSource.Recording, snapshot.PositionUtc,
            (TradingLedgerInput.SelectedItem as TradingChoice)?.Key ?? "", ledger,
            snapshot.Portfolios);
    }
    /// <summary>
    /// Exports the selected recorded ledger as indented JSON through ExecuteAsync. It reads the raw
    /// session snapshot and re-matches the selection by key against it. Without a match, or with a
    /// faulted replay or a session error, it throws before any file picker opens.
    /// </summary>
    async void ExportRecordedTrading(object? sender, RoutedEventArgs e) => await ExecuteAsync(async token => {
        var snapshot = _session.Snapshot;
        var selected = snapshot.TradingLedgers.Select(item => new TradingChoice(item))
            .FirstOrDefault(item => item.Key == (TradingLedgerInput.SelectedItem as TradingChoice)?.Key);
        if (selected is null || snapshot.State == ReplayPlaybackState.Faulted || _session.LastError is not null)
            throw new InvalidOperationException(Loc.Text("Replay_Select_a_verified_recorded_ledger_first_9e8435b"));
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions {
            Title = Loc.Text("Replay_Export_recorded_trading_ledger_ffec316"),
            SuggestedFileName = "dornera-recorded-trading.json",
            DefaultExtension = "json",
        });
        // A cancelled picker returns null, and nothing is written.
        if (file is null) return;
        // The payload records the archive and the applied position and event count with the
        // ledger, so the exported data is tied to the exact replay point.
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
        // Like the trading handler, this ignores the selection events caused by
        // RenderRecordedAccounts rebuilding the list, and it does nothing before a session exists.
        if (_updatingPortfolioChoices || _session is null) return;
        RenderRecordedAccounts(_session.Snapshot);
    }
    /// <summary>
    /// Renders the selected recorded account. It first stamps _lastPortfolioRefresh, which Refresh
    /// uses to space these redraws about one second apart. The choice list is rebuilt only when the
    /// key signature changes, keeping the previous selection by key or falling back to the first
    /// choice.
    /// </summary>
    void RenderRecordedAccounts(ReplaySnapshot snapshot) {
        _lastPortfolioRefresh = Environment.TickCount64;
        var choices = snapshot.Portfolios.Select(item => new RecordedAccountChoice(item.SourceRecordingId, item.Portfolio)).ToArray();
        var signature = string.Join("|", choices.Select(choice => choice.Key));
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
        // With no recorded account, an empty snapshot carrying a message is rendered instead of
        // nothing.
        var portfolio = selected?.Portfolio ?? new PortfolioSnapshot {
            Message = Loc.Text("Replay_No_account_snapshot_has_been_recorded_before__abc022f"),
        };
        // A faulted replay passes no instruments and marks the portfolio faulted, so no prices
        // from an unverified recording are shown with the account.
        var competingInstruments = snapshot.State == ReplayPlaybackState.Faulted
            ? Array.Empty<InstrumentRuntimeState>()
            : snapshot.Instruments;
        if (snapshot.State == ReplayPlaybackState.Faulted)
            portfolio = portfolio with {
                State = PortfolioState.Faulted,
                Message = Loc.Text("Replay_The_recording_could_not_be_verified_Reopen_it_226e7f3"),
            };
        // Journal entries are limited to the selected account within the same source recording.
        // They are rebuilt from Sequence and Event only; without a selection the list is empty.
        var journalEntries = selected == null ? Array.Empty<PortfolioJournalEntry>() : snapshot.PortfolioJournal
            .Where(entry => entry.SourceRecordingId == selected.SourceId && entry.Event.Account == selected.Portfolio.Account)
            .Select(entry => new PortfolioJournalEntry(entry.Sequence, entry.Event)).ToArray();
        RecordedPortfolio.Render(portfolio, competingInstruments, snapshot.PositionUtc, journalEntries);
        // Equity history is offered only for a selected account from a healthy replay.
        // OpenRecordedEquityHistory checks the same conditions again.
        RecordedPortfolio.EnableEquityHistory(selected != null && snapshot.State != ReplayPlaybackState.Faulted && _session.LastError is null);
    }
    /// <summary>
    /// Opens an equity history window for the selected account at the current replay point. The
    /// event count and position are captured from the snapshot at click time and passed to the
    /// builder, so the history stops at that point even if playback moves on. The handler returns
    /// silently without a selection or archive, or if the replay is faulted or has an error.
    /// </summary>
    void OpenRecordedEquityHistory(object? sender, EventArgs e) {
        var snapshot = _session.Snapshot;
        if (RecordedAccountInput.SelectedItem is not RecordedAccountChoice selected
            || _session.Archive is not { } archive || snapshot.State == ReplayPlaybackState.Faulted || _session.LastError is not null) return;
        new PortfolioEquityWindow(Loc.Format("Replay_0_1_Replay_prefix_2_events_3_u_df46228",
            selected.Portfolio.Account, selected.Portfolio.Connection, snapshot.EventsProcessed, snapshot.PositionUtc),
            token => PortfolioEquityHistory.BuildAsync(_archive, archive,
                snapshot.EventsProcessed, selected.SourceId, selected.Portfolio.Account,
                selected.Portfolio.Connection, new PortfolioEquityConfiguration(), BuildIdentity.Version, token,
                snapshot.PositionUtc),
            GetReplayProtectedFiles(), _bundleLibrary?.BundleDirectory).Show(this);
    }
}
