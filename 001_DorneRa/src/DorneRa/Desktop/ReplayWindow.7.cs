using System;
using System.Linq;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Conversion;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using System.Threading.Tasks;
using DorneRa.Desktop.Views;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.Persistence.Databases;

namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
    private sealed partial class SimulationText
    {
        internal string DescribeOrders()
        {
            // The position-mark suffix appears only while a position is open and a mark time
            // exists. "Fresh" requires PositionMarkFresh to be exactly true. A stale mark is
            // worded differently when no equity value is available.
            return Loc.Format("Replay_Simulated_orders_0_brackets_1_order_events_1f1d740", result.BracketCount, result.OrderEventCount) + (result.OpenQuantity != 0m && result.LastPositionMarkUtc.HasValue ? Loc.Format("Replay_Last_position_mark_0_yyyy_MM_dd_HH_mm_ss_UTC__cc3b5d8", result.LastPositionMarkUtc.Value, result.PositionMarkFresh == true ? Loc.Text("Replay_fresh_67a4c84") : result.Equity == null ? Loc.Text("Replay_stale_equity_unavailable_79f4a17") : Loc.Text("Replay_stale_estimate_at_the_last_executable_quote_1a63369")) : "") + string.Join("\n", result.WorkingOrders.Select(hws ?? (hws = new Func<SimulatedWorkingOrder, string>(FormatWorkingOrder))));
        }
        internal string FormatWorkingOrder(SimulatedWorkingOrder order)
        {
            return Loc.Format("Replay_Working_0_1_2_3_4_N4_5_7377f1f", order.Leg, order.Type, order.Side, order.Remaining, order.Price, hwx(order.InstrumentKey));
        }

        internal string DescribeOrderEvents()
        {
            // Only the last 50 events are shown, newest first. The note pointing to the export is
            // added only when more than 50 exist.
            return string.Join("\n", result.OrderEvents.TakeLast(50).Reverse().Select(item => Loc.Format("Replay_0_HH_mm_ss_UTC_1_2_3_quantity_4_remaining_5_6_12c006c", item.TimeUtc, item.BracketId, item.Leg, item.Action, item.Quantity, item.Remaining, item.Price))) + (result.OrderEventCount > 50 ? Loc.Text("Replay_Showing_the_last_50_order_events_Export_inclu_198217b") : "");
        }

        internal string FormatDecision(FutureTrendDecision item)
        {
            return Loc.Format("Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_7eab291", item.AvailableAtUtc, Words(item.Reason)) + (item.CandidateKey == null ? Loc.Text("Replay_No_candidate_604afd2") : (item.Direction > 0 ? Loc.Text("Replay_Buy_7ceca51") : item.Direction < 0 ? Loc.Text("Replay_Sell_fa3cf2a") : Loc.Text("Replay_No_direction_6e1587e")) + " · " + hwx(item.CandidateKey)) + (item.RelativePercent.HasValue ? Loc.Format("Replay_performance_gap_0_0_0000_0_0000_0_0000_pp_8c4285e", item.RelativePercent.Value) : Loc.Text("Replay_performance_gap_unavailable_dfe0630"));
        }
    }
    private sealed class QuoteText
    {
        public InstrumentRuntimeState state;
        public DeskPriceFormat priceFormat;
        public SimulationText summary;
        public Func<TradePrint, string> tradeFormatter;
        public Func<MarketDepthLevel, string> levelFormatter;
        internal string DescribeQuote()
        {
            QuoteTick quote = state.Quote;
            // A missing quote gives a one-line message. Missing prices show "—", and the trend
            // shows "—" when no main trend value exists.
            return quote == null ? Loc.Format("Replay_0_no_quote_at_this_position_f54d142", summary.instrument.DisplaySymbol) : Loc.Format("Replay_0_1_N4_2_Bid_3_N4_Ask_4_N4_Trend_5_de90862", summary.instrument.DisplaySymbol, priceFormat.Format(quote.Last, "—"), summary.instrument.Currency, priceFormat.Format(quote.Bid, "—"), priceFormat.Format(quote.Ask, "—"), state.Indicators.MainTrend.HasValue ? state.Indicators.MainTrend.Value.ToString("N4") + "%" : "—");
        }
        internal string DescribeTape()
        {
            // The delegate is created on first use and stored in the field, so later calls reuse
            // it.
            return Loc.Text("Replay_RECORDED_TRADES_b74b986") + string.Join("\n", state.Tape.Take(AnnotationPageSize).Select(tradeFormatter ?? (tradeFormatter = new Func<TradePrint, string>(FormatTrade))));
        }
        internal string FormatTrade(TradePrint trade)
        {
            return $"{trade.TimestampUtc:HH:mm:ss}  {priceFormat.Format(trade.Price, "—"),12} × {trade.Size:N0}";
        }
        internal string DescribeDepth()
        {
            // A state with no depth book renders just the header, through the empty-array
            // fallback.
            return Loc.Text("Replay_RECORDED_DEPTH_d754eed") + string.Join("\n", (state.MarketDepth?.Levels ?? Array.Empty<MarketDepthLevel>()).Select(levelFormatter ?? (levelFormatter = new Func<MarketDepthLevel, string>(FormatLevel))));
        }
        internal string FormatLevel(MarketDepthLevel level)
        {
            return $"{level.BidSize,8:N0}  {priceFormat.Format(level.BidPrice, "—"),12} | {priceFormat.Format(level.AskPrice, "—"),12}  {level.AskSize,8:N0}";
        }
    }
    private sealed class DecisionText
    {
        public System.Collections.Generic.Dictionary<long, AutoTradeDecision> admissionDecisions;
        public SimulationText summary;
        public Func<BacktestStrategyDispatch, string> formatDispatch;
        internal string DescribeDecisions()
        {
            // There are three layouts. Blended lists dispatches. AutoTrade lists market decisions.
            // Future Trend lists consumed blocks, except the ReturnPathAggression rule set, which
            // shows only a fixed description and no decision list. Every list is newest first:
            // TakeLast then Reverse.
            return summary.result.Configuration.Strategy == BacktestStrategy.Blended ? Loc.Format("Replay_0_1_2_FTF_blocks_3_AutoTrade_decisions_4_acce_6816225", summary.result.SignalRuleVersion, summary.result.Configuration.StrategyPriority, summary.result.DecisionCount, summary.result.AutoTradeDecisionCount, summary.result.BracketCount) + string.Join("\n", (summary.result.StrategyDispatches ?? Array.Empty<BacktestStrategyDispatch>()).TakeLast(AutoDecisionPageSize).Reverse().Select(formatDispatch ?? (formatDispatch = new Func<BacktestStrategyDispatch, string>(FormatDispatch)))) + Loc.Text("Replay_Showing_the_latest_60_dispatches_Export_inclu_77555cb") : summary.result.Configuration.Strategy == BacktestStrategy.AutoTrade ? Loc.Format("Replay_0_1_market_decisions_2_accepted_entries_f77553a", summary.result.SignalRuleVersion, summary.result.AutoTradeDecisionCount, summary.result.AcceptedAutoEntries) + string.Join("\n", summary.result.AutoTradeDecisions.TakeLast(30).Reverse().Select(ReplayWindow.adg.hte ?? (ReplayWindow.adg.hte = new Func<AutoTradeDecision, string>(ReplayWindow.adg.hry.hvk)))) + (summary.result.AutoTradeDecisionCount > 30 ? Loc.Text("Replay_Showing_the_last_30_decisions_Export_includes_13d529e") : "") : summary.result.Configuration.RuleSet == FutureTrendRuleSet.ReturnPathAggression ? Loc.Text("Replay_rolling_study_v1_rolling_window_block_gates_d_75375a8") : Loc.Format("Replay_0_1_consumed_blocks_2_13_bars_in_the_unfinish_ba92fee", summary.result.SignalRuleVersion, summary.result.DecisionCount, summary.result.PendingSignalBars, summary.result.EligibleFtfSignals) + string.Join("\n", summary.result.Decisions.TakeLast(30).Reverse().Select(summary.hwt ?? (summary.hwt = new Func<FutureTrendDecision, string>(summary.FormatDecision)))) + (summary.result.DecisionCount > 30 ? Loc.Text("Replay_Showing_the_last_30_decisions_The_export_incl_a615a66") : "");
        }
        internal string FormatDispatch(BacktestStrategyDispatch d)
        {
            // admissionDecisions is read with the indexer, so every AutoTrade dispatch needs an
            // entry under its Sequence. Other strategies add no admission text and need no entry.
            return Loc.Format("Replay_Event_0_priority_1_2_3_4_5_Slots_6_7_Stop_ris_7c6b4bd", d.Sequence, d.Priority, d.Strategy, d.DecisionReason, d.ExecutionReason, d.CandidateKey, d.RiskBefore.UsedSlots, d.RiskAfter.UsedSlots, ReplayWindow.hld(d.RiskBefore.ReservedStopRisk), ReplayWindow.hld(d.RiskAfter.ReservedStopRisk), d.AcceptedBracketId == null ? Loc.Text("Replay_No_bracket_accepted_57001ad") : Loc.Text("Replay_Accepted_d3a4822") + d.AcceptedBracketId) + (d.Strategy == BacktestStrategy.AutoTrade ? ReplayWindow.DescribeAdmission(admissionDecisions[d.Sequence]) : "");

        }
    }
    private sealed class TradingChoiceMatch
    {
        public string selected;
        internal bool Matches(TradingChoice item)
        {
            return item.Key == selected;
        }
    }
    private sealed class RecordedAccountMatch
    {
        public string selectedKey;
        public RecordedAccountChoice selected;
        internal bool MatchesChoice(RecordedAccountChoice choice)
        {
            return choice.Key == selectedKey;
        }

        internal bool MatchesEntry(RecordedPortfolioJournalEntry entry)
        {
            // An entry matches only when both the recording source and the account equal the
            // selected choice.
            return entry.SourceRecordingId == selected.SourceId && entry.Event.Account == selected.Portfolio.Account;
        }
    }
    private sealed class PreviousAccountMatch
    {
        public string previous;
        internal bool Matches(RecordedAccountChoice choice)
        {
            return choice.Key == previous;
        }
    }
    private sealed class AnnotationView
    {
        public ReplayWindow owner;
        public DateTimeOffset[] starts;
        internal bool IsLedgerChoice(TradingChoice c)
        {
            // IsLedgerChoice and IsSelectedLedger apply the same test against the current ledger
            // key, read at call time.
            return c.Key == owner._annotationLedgerKey;
        }
        internal bool IsSelectedLedger(TradingChoice c)
        {
            return c.Key == owner._annotationLedgerKey;
        }
        internal AnnotationRow ToRow(ReplayExecutionAnnotation row)
        {
            // A chart bar is looked up only for rows that CanPlot, and KnownAtUtc.Value is read
            // only there. Other rows get a null bar.
            return new AnnotationRow(row, row.CanPlot ? ReplayExecutionAnnotations.BarFor(row.KnownAtUtc.Value, starts) : null, owner.PriceChart.PriceFormat);
        }
        internal bool IsSelectedRow(AnnotationRow r)
        {
            return r.Value.Id == owner._selectedAnnotationId;
        }
        internal string DescribeMarkers()
        {
            // The marker count is reported against the total row count and MaximumChartMarkers, so
            // the label shows when markers were capped.
            return Loc.Format("Replay_Filled_triangles_recorded_outlined_triangles__0ad90a1", owner._availableMarkers.Count, owner._annotationRows.Count, ReplayWindow.MaximumChartMarkers) + Loc.Text("Replay_Chart_time_UTC_Recorded_markers_use_first_rec_11ee409");
        }
    }
    private sealed class BacktestSettingsView
    {
        public BacktestConfiguration settings;
        public ResolvedInstrument[] stocks;
        public System.Collections.IList selected;
        public object[] oldStocks;
        internal bool IsSource(ResolvedInstrument i)
        {
            return i.StableKey == settings.SourceKey;
        }
        internal bool IsBenchmark(ResolvedInstrument i)
        {
            return i.StableKey == settings.BenchmarkKey;
        }

        internal bool IsMissing(string k)
        {
            // This is true when no loaded instrument has key k, and also when stocks is empty.
            return stocks.All(i => i.StableKey != k);
        }

        /// <summary>
        /// The list is cleared before the saved items are re-added, so the restored selection is
        /// exactly oldStocks, with no duplicates or leftovers.
        /// </summary>
        internal void RestoreSelection()
        {
            selected.Clear();
            foreach (object instrument in oldStocks)
            {
                selected.Add(instrument);
            }
        }

        internal bool IsUnknown(string k)
        {
            return stocks.All(i => i.StableKey != k);
        }
    }
    private sealed class ComboBoxRestore
    {
        public ComboBox c;
        public object value;
        internal void Apply()
        {
            c.SelectedItem = value;
        }
    }
    private sealed class TextBoxRestore
    {
        public TextBox c;
        public string value;
        internal void Apply()
        {
            c.Text = value;
        }
    }
    private sealed class NumericRestore
    {
        public NumericUpDown c;
        public decimal? value;
        internal void Apply()
        {
            c.Value = value;
        }
    }
    private sealed partial class ToggleRestore
    {
        public bool? value;
        internal void Apply()
        {
            // A null value restores the indeterminate state.
            c.IsChecked = value;
        }
    }
    private sealed class InstrumentMatch
    {
        public string key;
        internal bool Matches(ResolvedInstrument s)
        {
            return s.StableKey == key;
        }
    }
    private async Task<object> GetAnnotationPreviewAsync()
    {
        ReplaySnapshot snapshot;
        // Pausing first keeps the position still, so the snapshot, the rendered rows and
        // PositionUtc in the export all describe the same point.
        await _session.PauseAsync();
        // The snapshot is read once and reused, so every later field comes from one consistent
        // state.
        snapshot = _session.Snapshot;
        RenderExecutionAnnotations(snapshot);

        // The check runs after RenderExecutionAnnotations, so _annotationRows reflects this paused
        // snapshot. An export is refused for a faulted replay, a session with a recorded error, or
        // a position with no execution rows.
        if (snapshot.State == ReplayPlaybackState.Faulted || _session.LastError != null || _annotationRows.Count == 0)
            throw new InvalidOperationException(Loc.Text("Replay_Select_executions_from_a_valid_replay_prefix__8796fdd"));


        // The export is an anonymous object so its property names become the serialized keys;
        // renaming any of them changes the export format that SchemaVersion 1 describes.
        return new { SchemaVersion = 1, Version = BuildIdentity.Version, _session.Archive, PositionUtc = snapshot.PositionUtc, EventsProcessed = snapshot.EventsProcessed, ActiveInstrument = InstrumentInput.SelectedItem as ResolvedInstrument, RecordedMarkers = RecordedMarkersInput.IsChecked == true, SimulatedMarkers = SimulatedMarkersInput.IsChecked == true, LedgerKey = _annotationLedgerKey, BrokerTimeNote = "Recorded: first receipt time, raw broker time retained. Simulated: simulator fill time. Neither series asserts broker execution at receipt time.", Annotations = _annotationRows.Select(r => r.Value).ToArray() };
    }
    private sealed class AnnotationPage
    {
        public ReplayWindow owner;
        public MiniPriceChartMarker selected;
        internal bool IsSelectedRow(AnnotationRow r)
        {
            return r.Value.Id == owner._selectedAnnotationId;
        }
        internal string DescribePage()
        {
            // Page indices are zero based, and the upper bound is clamped to the row count. On
            // page 1 with page size P and 120 rows, this shows P + 1 to min(2P, 120) of 120.
            return owner._annotationRows.Count == 0 ? Loc.Text("Replay_No_executions_at_this_position_c2d7ea0") : Loc.Format("Replay_0_N0_1_N0_of_2_N0_3f29e2c", owner._annotationPage * AnnotationPageSize + 1, Math.Min((owner._annotationPage + 1) * AnnotationPageSize, owner._annotationRows.Count), owner._annotationRows.Count);
        }
        internal bool IsSelectedMarker(MiniPriceChartMarker m)
        {
            return m.Id == owner._selectedAnnotationId;
        }
        internal bool MatchesSelected(MiniPriceChartMarker m)
        {
            return m.Id == selected.Id;
        }
    }
    private sealed class AutoHistoryPage
    {
        public ReplayWindow owner;
        public long? selected;
        public int total;
        internal AutoSimulationChoice ChoiceAt(int offset)
        {
            // _autoHistory is stored oldest first, so offset 0 maps to the last element. This
            // gives the newest-first paging the description announces.
            return new AutoSimulationChoice(owner._autoHistory[owner._autoHistory.Count - 1 - offset]);
        }
        internal bool IsSelected(AutoSimulationChoice choice)
        {
            return selected == choice.Decision.Sequence;
        }
        internal string DescribeHistory()
        {
            // The page count is a ceiling division: with page size P, a history of P + 1 decisions
            // gives 2 pages. Math.Max keeps the label at "1" pages when the history is empty.
            return (owner._autoHistoryComplete ? Loc.Format("Replay_All_0_decisions_from_the_completed_simulation_fa77c6b", total) : Loc.Format("Replay_Latest_0_of_1_decisions_at_the_current_comput_1bfe1c6", owner._autoHistory.Count, total)) + Loc.Format("Replay_Page_0_1_newest_first_Choosing_a_decision_doe_55d7755", owner._autoHistoryPage + 1, Math.Max(1, (owner._autoHistory.Count + AutoDecisionPageSize - 1) / AutoDecisionPageSize));
        }
    }
    private sealed class StrategyLabels
    {
        public bool combined;
        public bool auto;
        internal string StrategyLabel()
        {
            // The combined flag takes precedence over auto when both are set.
            return combined ? Loc.Text("Replay_FTF_AutoTrade_a808e21") : auto ? "AutoTrade" : Loc.Text("Replay_Future_Trend_Following_f22b7c1");
        }
        internal string SourceLabel()
        {
            // The AutoTrade market-source wording is used only for AutoTrade alone; the combined
            // strategy keeps the contract labels.
            return auto && !combined ? Loc.Text("Replay_Market_source_EUR_future_5040e25") : Loc.Text("Replay_FCE_CAC40_contract_ef902c0");
        }
        internal string BenchmarkLabel()
        {
            return auto && !combined ? Loc.Text("Replay_Benchmark_USD_future_adc077d") : Loc.Text("Replay_YM_contract_89d1e4a");
        }
    }
    private sealed class ProtectionLabels
    {
        public bool bracket;
        internal string ProtectionLabel()
        {
            // Bracket mode measures protection in units, and other modes in price points. The
            // entry note changes the same way.
            return bracket ? Loc.Text("Replay_Protection_unit_2e1cbf9") : Loc.Text("Replay_Protection_price_points_381d6a0");
        }
        internal string EntryNote()
        {
            return bracket ? Loc.Text("Replay_Entry_limit_is_fixed_from_a_fresh_quote_withi_1d58eab") : Loc.Text("Replay_Market_study_entries_fill_on_a_subsequent_fre_5e27c77");
        }
    }
    private async void OpenCampaignDesignButton_Click(object sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            // Playback is paused before the modal dialog, so the replay does not advance while
            // campaign cases are edited.
            await _session.PauseAsync();

            var window = new BacktestCampaignWindow(
                _campaignCases,
                hlu(_session.Archive).ToArray(),
                _initialDefinitions,
                EstimatedOrderConsent.IsChecked == true,
                _archiveDirectory,
                _bundleLibrary?.BundleDirectory,
                _settingsProfiles,
                null);

            // The dialog is awaited so the queue count is rebound only after it closes.
            await window.ShowDialog(this);
            // The label is rebound after the dialog because the window may add to _campaignCases.
            // The expression reads the count each time it is evaluated, so language changes keep
            // the current number.
            Loc.BindExpression(CampaignQueueLabel, TextBlock.TextProperty,
                () => Loc.Format("Replay_0_cases_queued_Creation_uses_the_current_reco_d7ae7b3", _campaignCases.Count),
                "Replay_");
        });
    }

    private static Control BuildLabelItem(IServiceProvider services)
    {
        var label = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(4)
        };
        // The extension may return a binding or a plain string. Either is applied, and any other
        // result leaves the text null.
        object text = new DisplayExtension { Path = "Label", Prefix = "Replay_,Trade_,Shell_" }.ProvideValue(services);
        if (text is BindingBase binding)
            label.Bind(TextBlock.TextProperty, binding);
        else
            label.Text = text as string;
        return label;
    }
}
