/*
 * Renders one recorded strategy decision into the observation window. RenderDecision projects the
 * decision and configuration into an FTF readout, shows the FTF panels only for strategies that
 * use them, binds localized text to every label and the details box, then passes the chosen
 * strategy to RenderAutoTradeDecision. Describe builds the plain-text details, recursing into each
 * dispatch of a combined decision. The small helpers format numbers, timestamps, durations, times
 * and direction in invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Controls;
using DorneRa.Desktop.Localization;using DorneRa.Desktop.ViewModels;using TALRIVO.Domain;

namespace DorneRa.Desktop;

    public partial class StrategyObservationWindow : Window {

        private void RenderDecision(StrategyObservationDecision? decision,StrategyObservationConfiguration? configuration) {
            // Price formats come from the current instruments; an absent delegate or a null result
            // falls back to an empty array.
            var readout=FutureTrendDecisionReadout.Project(
                decision,configuration,_contractDefinitions,
                DeskPriceFormat.ForInstruments(_instruments?.Invoke()??Array.Empty<InstrumentRuntimeState>()));
            // Strategy is taken from the configuration first, then the selected combo item, and
            // finally defaults to FutureTrendBreakout.
            var strategy=configuration?.Signals.Strategy??(StrategyInput.SelectedItem as StrategyChoice)?.Value??BacktestStrategy.FutureTrendBreakout;
            FtfDecisionPanel.IsVisible=strategy==BacktestStrategy.FutureTrendBreakout||strategy==BacktestStrategy.Combined;
            // A null readout hides the block panel, and the labels below are bound to empty
            // strings.
            FtfBlockPanel.IsVisible=readout!=null;
            // Without a readout, the fallback text tells apart an event with no FTF block from no
            // recorded decision at all.
            Loc.BindExpression(FtfDecisionStatus,TextBlock.TextProperty,()=>readout?.Status??(decision!=null?Loc.Text("Trade_CS_No_FTF_block_decision_in_this_event_98c30b"):Loc.Text("Trade_CS_Waiting_for_a_recorded_FTF_block_8eb1aa")),"Trade_,Shell_");
            Loc.BindExpression(FtfSignalReason,TextBlock.TextProperty,()=>readout?.SignalReason??(decision!=null?Loc.Text("Trade_CS_This_event_contains_no_FTF_block_decision_Open_9c25f9"):Loc.Text("Trade_CS_Each_FTF_decision_consumes_13_positive_volume__e3a2f7")),"Trade_");
            Loc.BindDisplay(FtfRecordedAt,TextBlock.TextProperty,readout?.RecordedAt??"","Trade_,Shell_");
            Loc.BindDisplay(FtfBlockLabel,TextBlock.TextProperty,readout?.Block??"","Trade_,Shell_");
            Loc.BindDisplay(FtfSourcePrices,TextBlock.TextProperty,readout?.Source??"","Trade_,Shell_");
            Loc.BindDisplay(FtfBenchmarkPrices,TextBlock.TextProperty,readout?.Benchmark??"","Trade_,Shell_");
            Loc.BindDisplay(FtfPerformanceGap,TextBlock.TextProperty,readout?.Gap??"","Trade_,Shell_");
            Loc.BindDisplay(FtfCandidateLabel,TextBlock.TextProperty,readout?.Candidate??"","Trade_,Shell_");
            Loc.BindDisplay(FtfProposalLabel,TextBlock.TextProperty,readout?.Proposal??"","Trade_,Shell_");
            Loc.BindDisplay(FtfRiskLabel,TextBlock.TextProperty,readout?.Risk??"","Trade_,Shell_");
            Loc.BindDisplay(FtfChecksLabel,TextBlock.TextProperty,readout?.Checks??"","Trade_,Shell_");
            // A null decision shows the waiting hint instead of calling Describe, which requires a
            // non-null decision.
            Loc.BindExpression(LiveDetails,TextBox.TextProperty,()=>decision==null?Loc.Text("Trade_CS_Waiting_for_the_first_strategy_decision_Start__f504e0"):Describe(decision,configuration),"Trade_");
            RenderAutoTradeDecision(decision,strategy,configuration);
        }
        /// <summary>
        /// A null value shows the "not observed" text; 1234.5 becomes "1,234.50".
        /// </summary>
        private static string Format(decimal? value)=>value?.ToString("N2",CultureInfo.InvariantCulture)??Loc.Text("Trade_CS_not_observed_858b88");
        /// <summary>
        /// The offset is normalised to UTC first, so 10:00 at +02:00 prints as 08:00:00.000 UTC.
        /// </summary>
        private static string Stamp(DateTimeOffset time)=>time.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff 'UTC'",CultureInfo.InvariantCulture);
        /// <summary>
        /// Up to three decimals with trailing zeros dropped: 1.5 s gives "1.5", 90 ms gives "0.09".
        /// </summary>
        private static string Seconds(TimeSpan value)=>value.TotalSeconds.ToString("0.###",CultureInfo.InvariantCulture);
        /// <summary>
        /// Whole minutes print short, e.g. "09:30"; any seconds or sub-second ticks switch to the
        /// full seven-digit fraction form.
        /// </summary>
        private static string TimeLabel(TimeOnly time)=>time.Ticks%TimeSpan.TicksPerMinute==0?time.ToString("HH:mm",CultureInfo.InvariantCulture):time.ToString("HH:mm:ss.fffffff",CultureInfo.InvariantCulture);
        /// <summary>
        /// Only the sign matters, so 5 and 1 both read as Buy.
        /// </summary>
        private static string Direction(int direction)=>direction>0?Loc.Text("Trade_CS_Buy_7ceca5"):direction<0?Loc.Text("Trade_CS_Sell_fa3cf2"):Loc.Text("Trade_CS_None_6eef66");
        private static string Describe(StrategyObservationDecision decision,StrategyObservationConfiguration?configuration=null) {
            // A combined decision returns early: the header counts Eligible dispatches, then each
            // dispatch is numbered from 1 and described recursively, separated by blank lines, so
            // the outer decision's other sections are not printed.
            if (decision.Combined is {} combined) {
                return Loc.Format("Trade_CS_Shared_account_arbitration_0_Admissible_propos_490651",combined.Priority,combined.Dispatches.Count(d=>d.Decision.Disposition==StrategyObservationDisposition.Eligible))+string.Join("\n\n",combined.Dispatches.Select((dispatch,index)=>Loc.Format("Trade_CS_0_1_2_earlier_proposal_reservations_8c7958",index+1,dispatch.StrategyLabel,dispatch.ReservationsBefore.Count)+Describe(dispatch.Decision, configuration)));
            }
            // Disposition always comes first, followed only by the sections that are present.
            var lines=new List<string>{decision.Disposition.ToString()};
            if (decision.FutureTrend is {} block) lines.Add(Loc.Format("Trade_CS_FTF_0_Block_1_2_Source_3_4_Benchmark_5_6_Perfo_04eefb",TradingLocalization.Display(block.Reason),Stamp(block.BlockStartUtc),Stamp(block.BlockEndUtc),block.SourceFirst,block.SourceLast,block.BenchmarkFirst,block.BenchmarkLast,block.RelativePercent,block.CandidateKey??Loc.Text("Trade_CS_none_71f8e7"),Direction(block.Direction)));
            if (decision.AutoTrade is {} auto) lines.Add(DescribeAutoTrade(auto,decision,configuration));
            if (decision.Draft is {} draft) lines.Add(Loc.Format("Trade_CS_0_1_2_Entry_3_Stop_4_Target_5_6_Entry_expires__006730",draft.Direction,draft.Quantity,draft.Instrument.DisplaySymbol,draft.EntryLimit,draft.StopPrice,draft.TargetPrice,draft.Instrument.Currency,Stamp(draft.GoodTillUtc)));
            if (decision.Risk is {} risk) lines.Add(Loc.Format("Trade_CS_Notional_0_N2_Stop_risk_fees_1_N2_Account_gros_0dc711",risk.OrderNotional,risk.StopRisk,risk.GrossNotionalAfter)
                +AccountStopRiskDisplay.Describe(risk.AccountStopRisk));
            // No reasons means the proposal passed its checks; otherwise each reason becomes a
            // bullet after a blank line.
            lines.Add(decision.Reasons.Count==0?Loc.Text("Trade_CS_The_selected_proposal_passed_its_captured_chec_b79880"):"\n"+string.Join("\n",decision.Reasons.Select(r=>"• "+TradingLocalization.Display(r))));
            return string.Join("\n",lines);
        }
}
