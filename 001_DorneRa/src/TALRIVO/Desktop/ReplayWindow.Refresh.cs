/*
 * Redraws the replay window from the session's current snapshot and the backtest's latest display.
 * Refresh sets which controls are enabled, updates market analysis and portfolio views at most
 * about once per second, and shows the quote, chart, tape and depth for the selected instrument.
 * It then fills every backtest result label, or clears them when no backtest exists. Words turns
 * enum names into spaced text for those labels. TradingLedgerChanged re-renders recorded trading
 * only for selection changes made while _updatingTradingChoices is false.
 */
using System;
using System.Linq;

namespace TALRIVO.Desktop;

public partial class ReplayWindow : Avalonia.Controls.Window
{
    private void Refresh()
    {
        // Once _closing is set, the method returns before touching any control.
        if (_closing) return;
        RememberReplayExportSources();
        RecordingCopyLabel.IsVisible = !string.IsNullOrWhiteSpace(RecordingCopyLabel.Text);
        // Snapshot is read once into a local, and that one value is used for every label in this
        // pass.
        var snapshot = _session.Snapshot;
        BacktestSettingsPanel.IsEnabled = !_busy;
        RefreshBacktestReadiness();
        // Save and Export share one condition, and all four parts must hold: not busy, a backtest
        // exists, playback is AtEnd, and the study phase is Completed.
        SaveBacktestButton.IsEnabled = ExportBacktestButton.IsEnabled = !_busy && _backtest is not null &&
            snapshot.State == TALRIVO.Domain.ReplayPlaybackState.AtEnd &&
            _backtest.Display.Study.Phase == TALRIVO.Domain.BacktestStudyPhase.Completed;
        ReusableSettingsPanel.IsEnabled = !_busy;
        CopyRecordingsButton.IsEnabled = !_busy && _session.Archive is not null;
        // A default PositionUtc is shown as an empty label rather than as the year-one date.
        PositionLabel.Text = snapshot.PositionUtc == default ? "" :
            $"{snapshot.PositionUtc:yyyy-MM-dd HH:mm:ss} UTC";
        // A session error takes precedence over the playing status. While busy, neither branch
        // writes, so StatusLabel keeps whatever text it already had. The same happens when there
        // is no error and playback is not Playing.
        if (!_busy && _session.LastError is { } replayProblem) StatusLabel.Text = replayProblem.Message;
        else if (!_busy && snapshot.State == TALRIVO.Domain.ReplayPlaybackState.Playing)
            StatusLabel.Text = $"Playing · {snapshot.EventsProcessed:N0} events";
        // TickCount64 counts milliseconds, so this is a one-second gate. For example, if the last
        // update was at 5000 ms, a pass at 5800 ms skips the block and a pass at 6000 ms runs it.
        if (Environment.TickCount64 - _lastMarketRefresh >= 1_000)
        {
            MarketAnalysis.Update(snapshot.Instruments, snapshot.PositionUtc);
            // The projection stays active only while the second tab (index 1) is selected, nothing
            // is busy, and the window is visible and not minimized.
            MarketAnalysis.SetProjectionActive(MainTabs.SelectedIndex == 1 && !_busy &&
                IsVisible && WindowState != Avalonia.Controls.WindowState.Minimized);
            _lastMarketRefresh = Environment.TickCount64;
        }
        // This uses the same one-second gate, keyed on _lastPortfolioRefresh. This method reads
        // that timestamp but never assigns it.
        if (Environment.TickCount64 - _lastPortfolioRefresh >= 1_000)
        {
            RenderRecordedAccounts(snapshot);
            RenderRecordedTrading(snapshot);
        }
        // The instrument choices are rebuilt only when not busy and the snapshot has at least one
        // instrument. An empty snapshot therefore leaves the previous list in place.
        if (!_busy && snapshot.Instruments.Count > 0)
            SetChoices([.. snapshot.Instruments.Select(static state => state.Instrument)]);
        var selected = InstrumentInput.SelectedItem;
        // A null selection, or a selection that is not a ResolvedInstrument, falls through to the
        // "No market data" branch.
        var instrument = selected as TALRIVO.Domain.ResolvedInstrument;
        if (instrument is not null)
        {
            // The snapshot state is matched by InstrumentKey rather than by object identity.
            var market = snapshot.Instruments.FirstOrDefault(state =>
                state.Instrument.InstrumentKey == instrument.InstrumentKey);
            if (market is not null)
            {
                // Without a quote, only the symbol and a notice are shown. Otherwise prices use
                // four decimals, and the trend is shown as a percentage or as a dash when
                // MainTrend is null.
                QuoteLabel.Text = market.Quote is null ?
                    $"{instrument.DisplaySymbol} · no quote at this position" :
                    $"{instrument.DisplaySymbol}   {market.Quote.Last:N4} {instrument.Currency}   " +
                    $"Bid {market.Quote.Bid:N4} / Ask {market.Quote.Ask:N4}   Trend {(market.Indicators.MainTrend is { } trend ? trend.ToString("N4") + "%" : "—")}";
                // Bars are sorted ascending by timestamp before charting, and each bucket is
                // labelled "5s".
                PriceChart.Buckets = [.. market.Bars.OrderBy(bar => bar.TimestampUtc).Select(bar =>
                    new ViewModels.MiniPriceChartBucket(bar.TimestampUtc, bar.Open, bar.High,
                        bar.Low, bar.Close, bar.Volume, "5s"))];
                // The tape shows at most AnnotationPageSize trades, taken from the front of Tape
                // in the order it already has.
                TapeLabel.Text = "RECORDED TRADES\n" + string.Join("\n",
                    market.Tape.Take(AnnotationPageSize).Select(trade =>
                        $"{trade.TimestampUtc:HH:mm:ss}  {trade.Price,12:N4} × {trade.Size:N0}"));
                // A null MarketDepth becomes an empty sequence, so only the header line is shown.
                DepthLabel.Text = "RECORDED DEPTH\n" + string.Join("\n",
                    (market.MarketDepth?.Levels ?? []).Select(level =>
                        $"{level.BidSize,8:N0}  {level.BidPrice,12:N4} | {level.AskPrice,12:N4}  {level.AskSize,8:N0}"));
            }
            else
            {
                // The selected instrument has no state in this snapshot, so the quote is replaced
                // by a notice and the chart, tape and depth are cleared.
                QuoteLabel.Text = "No data at this position.";
                PriceChart.Buckets = [];
                TapeLabel.Text = DepthLabel.Text = "";
            }
        }
        else
        {
            QuoteLabel.Text = "No market data at this position.";
            PriceChart.Buckets = [];
            TapeLabel.Text = DepthLabel.Text = "";
        }
        // This is null when no backtest has been created, which selects the reset branch below.
        var result = _backtest?.Display;
        // Both of these calls run on every pass, whether or not a backtest result exists.
        RefreshAutoSimulation(result, snapshot);
        RenderExecutionAnnotations(snapshot);
        if (result is not null)
        {
            // The progress text has three lines: how far computation has reached with the study
            // window, the warmup and study counts, and either the last included event or a note
            // that no study sample exists yet. The model versions follow on a fourth line.
            StudyProgressLabel.Text =
                $"Computation through recorded event {result.ComputedThroughSequence:N0}. {result.Study.Phase} · Study UTC {F(result.Configuration.StudyStartUtc)} → {F(result.Configuration.StudyEndUtc)}\n{result.Study.WarmupEvents:N0} warmup events · {result.Study.WarmupBlocksConsumed:N0} FTF blocks consumed before start · {result.Study.StudyEvents:N0} study events\n" +
                (result.Study.LastStudyEventUtc is { } studyTime
                    ? $"Last included event: {studyTime:yyyy-MM-dd HH:mm:ss} UTC. Results are valued at that event."
                    : "No study observations yet; capital shown below is not a performance sample.") +
                $"\nSignal model: {result.SignalRuleVersion} · Execution model: {result.ExecutionModelVersion}";
            // The archive coverage warnings come first, then a fixed caveat, then at most
            // AutoDecisionPageSize coverage rows. A truncation note is added only when
            // CoverageCount exceeds that page size.
            CoverageLabel.Text = string.Join("\n", TALRIVO.Application.Services.BacktestStudyPeriod.CoverageWarnings(_session.Archive,
                    result.Configuration.StudyStartUtc, result.Configuration.StudyEndUtc)) +
                "\nCounts include recorded context and corrections. Receipt gaps may include closed markets; they do not prove missing trades.\n" +
                string.Join("\n", result.Coverage.Take(AutoDecisionPageSize).Select(row =>
                    $"{row.InstrumentKey} · {Words(row.Kind)} · warmup {row.WarmupRecords:N0}, study {row.StudyRecords:N0}, recorded context {row.ContextRecords:N0}, future-dated {row.FutureDatedRecords:N0} · longest study receipt gap {row.MaximumStudyReceiptGap.TotalSeconds:N1}s")) +
                (result.CoverageCount > AutoDecisionPageSize
                    ? $"\nShowing 60 of {result.CoverageCount:N0} streams; export includes all coverage rows." : "");
            // The summary expander collapses only when the strategy changes. For example, going
            // from FtfTrend to GeneralAuto collapses it once, and later passes with GeneralAuto
            // leave the user's choice alone.
            if (_resultSummaryStrategy != result.Configuration.Strategy)
            {
                _resultSummaryStrategy = result.Configuration.Strategy;
                BacktestSummaryExpander.IsExpanded = false;
            }
            // Every strategy other than FtfTrend counts as custom. Custom results show the
            // expander and the metrics label and hide ResultLabel; FtfTrend shows the reverse.
            var customResult = result.Configuration.Strategy != TALRIVO.Domain.BacktestStrategy.FtfTrend;
            BacktestSummaryExpander.IsVisible = BacktestMetricsLabel.IsVisible = customResult;
            ResultLabel.IsVisible = !customResult;
            // A null MaximumDrawdown adds a pointer to the valuation summary instead of a drawdown
            // figure.
            BacktestMetricsLabel.Text =
                $"Equity {Fiat(result.Equity)} {result.Configuration.AccountCurrency} · {result.FillCount} fills · {result.ClosedTradeCount} closed trades" +
                (result.MaximumDrawdown is null ? "\nDrawdown unavailable · inspect the valuation summary." : "");
            BacktestResultSourceLabel.Text =
                $"Computed {result.Configuration.Strategy} · {result.Configuration.AutoTradeAdmission?.ToString() ?? "historical admission"} · {result.Configuration.InitialCash:N2} {result.Configuration.AccountCurrency}. Results keep the run settings when the form is edited.";
            // When MaximumDrawdown is null, ObservedMaximumDrawdown is appended as a figure
            // computed from the available samples only.
            ResultLabel.Text =
                $"Equity {Fiat(result.Equity)} {result.Configuration.AccountCurrency} · Translated net realized {Fiat(result.RealizedNet)} · Unrealized {Fiat(result.Unrealized)}\n" +
                $"Max drawdown {Fiat(result.MaximumDrawdown)} · Open quantity {result.OpenQuantity?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? "see positions"} · {result.FillCount} fills · {result.ClosedTradeCount} closed trades · fees {Money(result.FeesByCurrency)}\n{result.Status}" +
                (result.MaximumDrawdown is null
                    ? $"\nValuation gaps: drawdown from available samples only = {result.ObservedMaximumDrawdown:N2}." : "");
            // TakeLast followed by Reverse lists the most recent AnnotationPageSize fills, newest
            // first.
            FillsLabel.Text = string.Join("\n", result.Fills.TakeLast(AnnotationPageSize).Reverse().Select(fill =>
                $"{fill.InstrumentKey} · {fill.Leg} · quantity {fill.Quantity} · price {fill.Price:N4} · {fill.Currency} · fee {fill.Fee:N2}")) +
                (result.FillCount > AnnotationPageSize
                    ? $"\nShowing the last 100 of {result.FillCount:N0} fills. Export includes the complete execution history." : "");
            // With no account, the label is empty. Otherwise each currency balance gets a line, an
            // FX evidence line is added when the balance has a Conversion, and account issues
            // follow.
            SimulatedAccountLabel.Text = result.Account is { } account
                ? "NATIVE CASH AND P&L (FX valuation does not exchange balances)\n" + string.Join("\n", account.Balances.Select(row =>
                    $"{row.Currency} · Cash {row.Cash:N2} · Gross realized {row.RealizedGross:N2} · Fees {row.Fees:N2} · Unrealized {row.Unrealized:N2} · Asset value {row.AssetValue:N2} · Equity in {account.AccountCurrency}: {Fiat(row.EquityInAccount)}" +
                    (row.Conversion is { } evidence
                        ? $"\n  FX {evidence.InstrumentKey} · rate {evidence.Rate:N6} · quote {evidence.QuoteTimeUtc:yyyy-MM-dd HH:mm:ss} UTC · sequence {evidence.QuoteSequence}" : ""))) +
                (account.Issues.Count > 0 ? "\n" + string.Join("\n", account.Issues) : "") : "";
            // The liquidity text is empty when LiquidityStatistics is null.
            LiquidityStatusLabel.Text = result.LiquidityStatistics is { } liquidityStatistics
                ? $"Liquidity: {liquidityStatistics.Policy} · {liquidityStatistics.ConstrainedFillAttempts:N0} fill attempts limited by capacity\n{liquidityStatistics.UnchangedSideObservations:N0} unchanged bid/ask observations · {liquidityStatistics.StaleSideObservations:N0} older observations ignored · {liquidityStatistics.TrackedPriceLevels:N0} retained price levels. Full exports include each fill's capacity before and after consumption."
                : "";
            // The shared portfolio text is empty when PortfolioRisk is null, and issues are
            // appended only when present.
            PortfolioRiskLabel.Text = result.PortfolioRisk is { } shared
                ? $"SHARED PORTFOLIO · Occupied slots {shared.UsedSlots}/{shared.MaximumSlots} (including pending entries)\n" +
                    $"Reserved stop risk {Fiat(shared.ReservedStopRisk)} · Gross exposure {Fiat(shared.GrossExposure)} · Equity {Fiat(shared.Equity)} {result.Configuration.AccountCurrency}" +
                    (shared.Issues.Count > 0 ? $"\n{string.Join("\n", shared.Issues)}" : "")
                : "";
            // The sign of Quantity picks LONG or SHORT, and the size is shown as its absolute
            // value.
            PositionsLabel.Text = result.Positions.Count == 0
                ? "No open simulated position at this replay position."
                : $"OPEN POSITIONS · {result.Positions.Count}\n" + string.Join("\n", result.Positions.Select(position =>
                    $"{position.InstrumentKey} · {(position.Quantity > 0 ? "LONG" : "SHORT")} {Math.Abs(position.Quantity):N0} @ {position.AverageCost:N4} {position.Currency} · mark {position.MarkPrice:N4} · unrealized {position.UnrealizedPerformance:N2} · entry {position.EntryTimeUtc:yyyy-MM-dd HH:mm:ss} UTC"));
            // The mark line appears when OpenQuantity is anything other than 0m, including null,
            // and LastPositionMarkUtc has a value. It reads "fresh" only when PositionMarkFresh is
            // true; otherwise its wording depends on whether Equity is null.
            WorkingOrdersLabel.Text = $"Simulated orders · {result.BracketCount} brackets · {result.OrderEventCount} order events\n" +
                (result.OpenQuantity is not 0m && result.LastPositionMarkUtc is { } openMark
                    ? $"Last position mark: {openMark:yyyy-MM-dd HH:mm:ss} UTC · " +
                        $"{(result.PositionMarkFresh == true ? "fresh" : result.Equity is null ? "stale; equity unavailable" : "stale; estimate at the last executable quote")}\n" : "") +
                string.Join("\n", result.WorkingOrders.Select(item =>
                    $"{item.InstrumentKey} · {(item.ProtectionRole is { } role ? role.ToString() : item.Leg.ToString())} {item.Action} {item.Remaining:N0} @ {item.Price:N4} · proves exclusive position closure · since {item.ActiveFromUtc:yyyy-MM-dd HH:mm:ss} UTC"));
            // This shows the 50 most recent order events, newest first.
            SimulatedOrdersLabel.Text = string.Join("\n", result.OrderEvents.TakeLast(50).Reverse().Select(item =>
                $"{item.TimeUtc:HH:mm:ss} UTC · {item.BracketId} · {item.Leg} {item.Action} · quantity {item.Quantity}, remaining {item.Remaining} · {item.Price:N4}")) +
                (result.OrderEventCount > 50 ? "\nShowing the last 50 order events. Export includes the full journal." : "");
            // The last AutoDecisionPageSize decisions are keyed by Sequence. ToDictionary requires
            // unique sequences. Each GeneralAuto dispatch below is looked up with the indexer,
            // which requires a decision with the same Sequence among these.
            var admissionDecisions = result.AutoTradeDecisions.TakeLast(AutoDecisionPageSize)
                .ToDictionary(static decision => decision.Sequence);
            // The text depends on the strategy. Combined lists the recent dispatches with their
            // slot and stop-risk changes. GeneralAuto lists the last 30 decisions with their
            // candidates. The Legacy rule set gets fixed text. Any other case lists the last 30
            // block decisions plus the pending bars out of 13.
            DecisionsLabel.Text = result.Configuration.Strategy == TALRIVO.Domain.BacktestStrategy.Combined
                ? $"{result.SignalRuleVersion} · {result.Configuration.StrategyPriority}\n{result.DecisionCount} FTF blocks · {result.AutoTradeDecisionCount} AutoTrade decisions · {result.BracketCount} accepted brackets\n" +
                    string.Join("\n", (result.StrategyDispatches ?? []).TakeLast(AutoDecisionPageSize).Reverse().Select(dispatch =>
                        $"Event {dispatch.Sequence} · priority {dispatch.Priority} · {dispatch.Strategy} · {dispatch.DecisionReason} {dispatch.ExecutionReason} · {dispatch.CandidateKey}\n" +
                        $"  Slots {dispatch.RiskBefore.UsedSlots} → {dispatch.RiskAfter.UsedSlots} · Stop risk {Fiat(dispatch.RiskBefore.ReservedStopRisk)} → {Fiat(dispatch.RiskAfter.ReservedStopRisk)} · {(dispatch.AcceptedBracketId is null ? "No bracket accepted" : "Accepted " + dispatch.AcceptedBracketId)}" +
                        (dispatch.Strategy == TALRIVO.Domain.BacktestStrategy.GeneralAuto
                            ? DescribeAdmission(admissionDecisions[dispatch.Sequence])
                            : ""))) +
                    "\nShowing the latest 60 dispatches. Export includes every decision, candidate and shared-risk evaluation."
                : result.Configuration.Strategy == TALRIVO.Domain.BacktestStrategy.GeneralAuto
                ? $"{result.SignalRuleVersion} · {result.AutoTradeDecisionCount} market decisions · {result.AcceptedAutoEntries} accepted entries\n" +
                    string.Join("\n", result.AutoTradeDecisions.TakeLast(30).Reverse().Select(item =>
                    $"{item.AvailableAtUtc:yyyy-MM-dd HH:mm:ss} UTC · {item.Currency} · {(item.Direction > 0 ? "BUY" : "SELL")} · {Words(item.Reason)} · {item.CandidateKey} · {(item.ExecutionReason is { } execution ? Words(execution) : "")}\n" +
                    DescribeAdmission(item) + "\n" + string.Join("\n", item.Candidates.Select(row =>
                        $"  {row.Input.Instrument.DisplaySymbol} · relative {row.Input.RelativeStrength:N4} · quantity {row.Quantity} · {string.Join(", ", row.Exclusions.Select(Words))}")))) +
                    (result.AutoTradeDecisionCount > 30 ? "\nShowing the last 30 decisions. Export includes all candidate evidence and group rankings." : "")
                : result.Configuration.RuleSet == TALRIVO.Domain.FutureTrendRuleSet.Legacy
                ? "rolling-study-v1 · rolling window; block gates do not apply."
                : $"{result.SignalRuleVersion} · {result.DecisionCount} consumed blocks · {result.PendingSignalBars}/13 bars in the unfinished block · {result.EligibleFtfSignals} eligible signals\n" +
                string.Join("\n", result.Decisions.TakeLast(30).Reverse().Select(decision =>
                    $"{decision.InstrumentKey} · block {decision.BlockIndex}{(decision.SkippedBlocks > 0 ? $" after skipping {decision.SkippedBlocks}" : "")} · {F(decision.VerificationTimeUtc)} · {decision.CurrentSide} → {decision.Verdict} · {decision.PrimaryReason}")) +
                    (result.DecisionCount > 30 ? "\nShowing the last 30 decisions. The export includes every decision." : "");
        }
        else
        {
            // With no backtest, the FtfTrend-style layout is restored and all result text is
            // cleared or reset to placeholders.
            BacktestSummaryExpander.IsVisible = BacktestMetricsLabel.IsVisible = false;
            ResultLabel.IsVisible = true;
            // Clearing this makes the next result differ from it, so the summary expander
            // collapses the first time a result appears again.
            _resultSummaryStrategy = null;
            BacktestMetricsLabel.Text = BacktestResultSourceLabel.Text = StudyProgressLabel.Text =
                CoverageLabel.Text = LiquidityStatusLabel.Text = "";
            ResultLabel.Text = "No backtest run yet. Review the contracts and settings, then run explicitly.";
            FillsLabel.Text = DecisionsLabel.Text = PortfolioRiskLabel.Text = WorkingOrdersLabel.Text =
                SimulatedOrdersLabel.Text = SimulatedAccountLabel.Text = "";
            PositionsLabel.Text = "Simulated positions and their protections will appear here.";
        }
    }

    /// <summary>
    /// The regex inserts a space before every uppercase letter except the first. For example,
    /// "GeneralAuto" becomes "General Auto", and consecutive capitals are each separated, so
    /// "FTFBlock" becomes "F T F Block".
    /// </summary>
    private static string Words<T>(T value) where T : Enum => System.Text.RegularExpressions.Regex.Replace(value.ToString()!, "(?<!^)([A-Z])", " $1");

    private void TradingLedgerChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
    {
        // Changes raised while _updatingTradingChoices is set are ignored, and a null session
        // skips the redraw.
        if (!_updatingTradingChoices && _session is not null)
            RenderRecordedTrading(_session.Snapshot);
    }
}
