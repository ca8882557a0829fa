/*
 * Turns the replay window's form controls into a backtest configuration, keeps the visibility and
 * enabled state of those controls consistent with the chosen strategy, rules and execution model,
 * and runs user operations through one busy-guarded wrapper. A strategy change cascades through
 * RulesChanged into UpdateExecutionOptions, so all three views of the form are recomputed
 * together. ReadBacktestSettings starts from _settingsTemplate when one exists and overrides
 * fields from the inputs, keeping template values wherever a control does not apply. ExportResult
 * runs inside ExecuteAsync, which owns _busy, the _operation cancellation source and the status
 * label.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
    /// <summary>
    /// Any missing or inconsistent choice throws InvalidOperationException carrying localized text,
    /// so no partial configuration is returned.
    /// </summary>
    private BacktestConfiguration ReadBacktestSettings()
    {
        var source = SourceInput.SelectedItem as ResolvedInstrument
            ?? throw new InvalidOperationException(Loc.Text("Replay_Select_the_source_and_benchmark_instruments_00384be"));
        var benchmark = BenchmarkInput.SelectedItem as ResolvedInstrument
            ?? throw new InvalidOperationException(Loc.Text("Replay_Select_the_source_and_benchmark_instruments_00384be"));
        // Strategy index 1 is AutoTrade, 2 is Combined and any other index is Future Trend
        // Following; the configured-stock check applies only to the two AutoTrade-based choices.
        if ((StrategyInput.SelectedIndex is 1 or 2) && _missingSettingsStocks.Length!=0) throw new InvalidOperationException(Loc.Text("Replay_Configured_stocks_are_absent_from_the_loaded__3690c6d")+string.Join(", ", _missingSettingsStocks));
        // With AutoTrade active, its settings come from the inputs. StrategyEnabled is true only
        // when the checkbox is ticked and the template already had it true, and null otherwise.
        // Without AutoTrade, the template's AutoTrade block is kept, but EnabledInstrumentKeys is
        // copied into a new array so the configuration does not share the template's array.
        var autoTrade = StrategyInput.SelectedIndex is 1 or 2;
        // future is true for index 0 and 2. Trading zone, start and end come from the inputs only
        // when future holds and legacy rules or bracket execution is chosen; otherwise the
        // template values are used, or "UTC" and default times without a template.
        var future = StrategyInput.SelectedIndex != 1;
        // The resolved pair is discarded; the call runs only for futures strategies, so any
        // exception it raises stops the read before a configuration is built.
        if(future)_=FutureTrendContractPairResolver.Resolve([source,benchmark],source.StableKey,benchmark.StableKey);
        // The record `with` copy keeps every template field not listed below, so settings that
        // have no control on this form survive unchanged.
        var template = _settingsTemplate ?? new BacktestConfiguration();
        // LiquidationTime is read from its input only for a futures strategy with session
        // liquidation ticked and legacy rules or bracket execution. Example: index 0, Practical
        // rules and market execution keep the template value. EntryTimeout reads its input only
        // for bracket execution, otherwise it is the template value or 120 seconds. Zero-valued
        // risk and exposure inputs become null.
        var config = template with
        {
            StudyStartUtc = BacktestStudyPeriod.ParseUtc(StudyStartInput.Text),
            StudyEndUtc = BacktestStudyPeriod.ParseUtc(StudyEndInput.Text),
            Strategy = StrategyInput.SelectedIndex == 2 ? BacktestStrategy.Combined : autoTrade ? BacktestStrategy.AutoTrade : BacktestStrategy.FutureTrendFollowing,
            AutoTradeAdmission=StrategyInput.SelectedIndex is 1 or 2 ? AutoAdmissionInput.SelectedIndex switch
            {
                0=>AutoTradeAdmissionMode.Live,
                1=>AutoTradeAdmissionMode.ContinuousAdmission,
                2=>(AutoTradeAdmissionMode?)null,
                _=>throw new InvalidOperationException(Loc.Text("Replay_Choose_an_AutoTrade_admission_method_cc5ff8d"))
            }:null,
            StrategyPriority=StrategyInput.SelectedIndex==2 ? PriorityInput.SelectedIndex switch
            {
                0=>BacktestStrategyPriority.Ftf,
                1=>BacktestStrategyPriority.AutoTrade,
                _=>throw new InvalidOperationException(Loc.Text("Replay_Choose_a_strategy_priority_55b74f3"))
            }:null,
            AutoTrade=autoTrade ? template.AutoTrade with
            {
                StrategyEnabled=AutoStrategyEnabledInput.IsChecked==true && template.AutoTrade.StrategyEnabled==true ? true : null,
                EnabledInstrumentKeys=AutoTradeStocksInput.SelectedItems.Cast<ResolvedInstrument>().Select(item=>item.StableKey).ToArray(),
                NativePositionNotional=AutoNotionalInput.Value??0,
                MinimumEntryInterval=TimeSpan.FromSeconds(StableNumerics.ToDouble(AutoPaceInput.Value??0)),
                ExtremeLifetime=TimeSpan.FromSeconds(StableNumerics.ToDouble(AutoExtremeInput.Value??0)),
                MaximumTrendAge=TimeSpan.FromSeconds(StableNumerics.ToDouble(AutoTrendAgeInput.Value??0)),
                EuroEntryStart=TimeInput(AutoEuroStartInput),EuroEntryEnd=TimeInput(AutoEuroEndInput),EuroLiquidation=TimeInput(AutoEuroExitInput),
                DollarEntryStart=TimeInput(AutoDollarStartInput),DollarEntryEnd=TimeInput(AutoDollarEndInput),DollarLiquidation=TimeInput(AutoDollarExitInput)
            }:template.AutoTrade with{EnabledInstrumentKeys=[.. template.AutoTrade.EnabledInstrumentKeys]},
            RuleSet = RulesInput.SelectedIndex == 0 ? FutureTrendRuleSet.Legacy : FutureTrendRuleSet.Practical,
            ExecutionModel = ExecutionInput.SelectedIndex == 0 ? BacktestExecutionModel.BracketOrder : BacktestExecutionModel.MarketSignal,
            ProtectionUnit = ProtectionInput.SelectedIndex == 0 ? BacktestProtectionUnit.Amount : BacktestProtectionUnit.Points,
            FxPolicy = RecordedFxInput.IsChecked == true ? BacktestFxPolicy.RecordedQuotes : BacktestFxPolicy.None,
            LiquidityPolicy = LiquidityInput.SelectedIndex switch
            {
                0 => BacktestLiquidityPolicy.ExecutionTrades,
                1 => BacktestLiquidityPolicy.AnyTrade,
                _=>throw new InvalidOperationException(Loc.Text("Replay_Choose_a_liquidity_policy_9a75f76"))
            },
            MaximumConcurrentPositions = (int)(PortfolioSlotsInput.Value ?? 1),
            MaximumPortfolioStopRisk = PortfolioRiskInput.Value > 0 ? PortfolioRiskInput.Value : null,
            MaximumGrossExposure = PortfolioExposureInput.Value > 0 ? PortfolioExposureInput.Value : null,
            MaxFxQuoteAge = TimeSpan.FromSeconds(StableNumerics.ToDouble(FxAgeInput.Value ?? 0)),
            StopAmount = StopAmountInput.Value ?? 0, TargetAmount = TargetAmountInput.Value ?? 0,
            TrailingStop = TrailingInput.IsChecked == true,
            LiquidateAtSessionEnd = LiquidationInput.IsChecked == true,
            LiquidationTime = !future || ((RulesInput.SelectedIndex!=0 && ExecutionInput.SelectedIndex!=0) || LiquidationInput.IsChecked!=true) ? _settingsTemplate?.LiquidationTime ?? default : TimeInput(LiquidationTimeInput),
            ExecutionLatency = TimeSpan.FromMilliseconds(StableNumerics.ToDouble(LatencyInput.Value ?? 0)),
            EntryTimeout = ExecutionInput.SelectedIndex == 0 ? TimeSpan.FromSeconds(StableNumerics.ToDouble(EntryLifetimeInput.Value ?? 0)) : _settingsTemplate?.EntryTimeout ?? TimeSpan.FromSeconds(120),
            SourceKey=source.StableKey,BenchmarkKey=benchmark.StableKey,AccountCurrency=CurrencyInput.Text?.Trim().ToUpperInvariant()??"",
            InitialCash=CapitalInput.Value??0,Quantity=QuantityInput.Value??0,StopPoints=StopInput.Value??0,
            TargetPoints=TargetInput.Value??0,FeePerUnit=FeeInput.Value??0,SlippageTicks=(int)(SlippageInput.Value??0),
            WindowBars=(int)(WindowInput.Value??13),
            TradingTimeZoneId=(RulesInput.SelectedIndex==0 || ExecutionInput.SelectedIndex==0)&&future ? TradingZoneInput.Text?.Trim()??"" : _settingsTemplate?.TradingTimeZoneId??"UTC",
            TradingStart=(RulesInput.SelectedIndex==0 || ExecutionInput.SelectedIndex==0)&&future ? TimeInput(TradingStartInput) : _settingsTemplate?.TradingStart??default,
            TradingEnd=(RulesInput.SelectedIndex==0 || ExecutionInput.SelectedIndex==0)&&future ? TimeInput(TradingEndInput) : _settingsTemplate?.TradingEnd??default,
            MaximumDailyLoss=DailyLossInput.Value??0,
            MaxQuoteAge=TimeSpan.FromSeconds(StableNumerics.ToDouble(SignalQuoteAgeInput.Value ?? 0))
        };
        return config;
    }
    private void StrategyChanged(object? _, SelectionChangedEventArgs __)
    {
        // Does nothing while any of these controls is still null.
        if (RulesInput is null || AutoTradeSettings is null || ExecutionInput is null) return;
        var selected=StrategyInput.SelectedIndex;
        // Combined (index 2) counts as AutoTrade here, so it shows the AutoTrade settings and also
        // keeps the FTF quantity and rules visible.
        var auto=selected is 1 or 2;
        var combined=selected==2;
        AutoTradeSettings.IsVisible=auto; AutoTradeSettings.IsExpanded=auto;
        BacktestFtfQuantityPanel.IsVisible=!auto || combined; CombinedSettings.IsVisible=combined;
        if(AutoTrendAgeInput is not null)AutoTrendAgeInput.IsEnabled=auto;
        RulesInput.IsVisible=!auto || combined; RulesInput.IsEnabled=!auto; ExecutionInput.IsEnabled=!auto;
        // AutoTrade strategies pin execution to bracket (0) and rules to legacy (0) and disable
        // both selectors. ReadBacktestSettings then treats them as bracket and legacy.
        if(auto){ExecutionInput.SelectedIndex=0;RulesInput.SelectedIndex=0;}
        Loc.BindExpression(BacktestTitle,TextBlock.TextProperty,()=>combined?Loc.Text("Replay_FTF_AutoTrade_a808e21"):auto?"AutoTrade":Loc.Text("Replay_Future_Trend_Following_f22b7c1"),"Replay_");
        Loc.BindExpression(BacktestSourceRole,TextBlock.TextProperty,()=>auto && !combined ? Loc.Text("Replay_Market_source_EUR_future_5040e25") : Loc.Text("Replay_FCE_CAC40_contract_ef902c0"),"Replay_");
        Loc.BindExpression(BacktestBenchmarkRole,TextBlock.TextProperty,()=>auto && !combined ? Loc.Text("Replay_Benchmark_USD_future_adc077d") : Loc.Text("Replay_YM_contract_89d1e4a"),"Replay_");
        // RulesChanged runs first so panel state is settled before readiness and presentation are
        // recomputed.
        RulesChanged(); RefreshBacktestReadiness(); UpdateBacktestPresentation();
    }
    private void RulesChanged(object? _=null, SelectionChangedEventArgs? __=null)
    {
        // With legacy rules the bar window is pinned to this value and cannot be edited.
        var legacyTiming=6;
        if (WindowInput is null || LegacyHoursPanel is null) return;
        // Only index 1 counts as AutoTrade here. Combined therefore falls into legacy handling,
        // because StrategyChanged forces its rules index to 0.
        var auto=StrategyInput?.SelectedIndex==1;
        var legacy = !auto && RulesInput.SelectedIndex == 0;
        WindowInput.IsEnabled = !legacy && !auto; QuantityInput.IsEnabled=!auto;
        if(legacy)WindowInput.Value=legacyTiming;
        LegacyHoursPanel.IsVisible = legacy;
        if (LegacyRulesHint is not null) LegacyRulesHint.IsVisible=legacy;
        // The loss hint appears for legacy rules and for pure AutoTrade, matching the cases in
        // which UpdateExecutionOptions enables the daily-loss input.
        if (LegacyLossHint is not null) LegacyLossHint.IsVisible=legacy || auto;
        UpdateExecutionOptions();
    }
    private void ExecutionChanged(object? _=null, SelectionChangedEventArgs? __=null)=>UpdateExecutionOptions();
    private void UpdateExecutionOptions()
    {
        if(BracketSettings is null || ProtectionInput is null || PointStopPanel is null || ExecutionHint is null)return;
        bool bracket=ExecutionInput.SelectedIndex==0;
        // Amount-based stop and target panels are shown only for bracket execution with protection
        // index 0. Every other combination uses the point panels.
        var amounts=bracket && ProtectionInput.SelectedIndex==0;
        ProtectionInput.IsEnabled=EntryLifetimeInput.IsEnabled=bracket;ProtectionInput.IsVisible=bracket;
        Loc.BindExpression(ProtectionUnitLabel,TextBlock.TextProperty,()=>bracket ? Loc.Text("Replay_Protection_unit_2e1cbf9") : Loc.Text("Replay_Protection_price_points_381d6a0"),"Replay_");
        BracketSettings.IsVisible=bracket;
        PointStopPanel.IsVisible=PointTargetPanel.IsVisible=!amounts;
        AmountStopPanel!.IsVisible=AmountTargetPanel!.IsVisible=amounts;
        var auto=StrategyInput?.SelectedIndex==1;
        // Hours are shown for legacy non-AutoTrade rules or for bracket execution, the same
        // condition under which ReadBacktestSettings reads the hour inputs for futures strategies.
        LegacyHoursPanel!.IsVisible=(!auto && RulesInput.SelectedIndex==0) || bracket;
        TradingZoneInput.IsEnabled=RulesInput.SelectedIndex==0 || bracket;
        DailyLossInput.IsEnabled=auto || RulesInput.SelectedIndex==0;
        // For pure AutoTrade the session hours are fixed, because its entry windows come from the
        // AutoTrade settings instead.
        TradingStartInput.IsEnabled=TradingEndInput.IsEnabled=LiquidationTimeInput.IsEnabled=!auto;
        Loc.BindExpression(ExecutionHint,TextBlock.TextProperty,()=>bracket ? Loc.Text("Replay_Entry_limit_is_fixed_from_a_fresh_quote_withi_1d58eab") : Loc.Text("Replay_Market_study_entries_fill_on_a_subsequent_fre_5e27c77"),"Replay_");
    }
    /// <summary>
    /// An async void event handler; ExecuteAsync catches every exception, so failures become status
    /// text instead of escaping the handler.
    /// </summary>
    private async void ExportResult(object? _, RoutedEventArgs __)
        => await ExecuteAsync(async token =>
        {
            // Export requires a backtest object and playback that has reached Completed.
            if(_backtest is null || _session.Snapshot.State != ReplayPlaybackState.Completed)
                throw new InvalidOperationException(Loc.Text("Replay_Complete_a_backtest_before_exporting_the_resu_a5f7347"));
            var file=await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {Title=Loc.Text("Replay_Export_backtest_result_92b090d"),SuggestedFileName="dornera-backtest.json",DefaultExtension="json"});
            // A cancelled picker returns normally, so the status ends as Ready instead of showing
            // an error.
            if(file is null) return;
            await PublishReplayJsonAsync(file,CaptureCurrentRun(),BacktestRunComparison.JsonOptions,token);
        });
    private async Task ExecuteAsync(Func<CancellationToken,Task> action)
    {
        // A second operation started while one is running, or while the window is closing, is
        // silently ignored instead of queued.
        if(_busy || _closing)return;
        // Each operation gets a fresh cancellation source; the previous one is disposed first. The
        // market projection is switched off for the duration of the run.
        _busy=true; MarketAnalysis.SetProjectionActive(false);_operation?.Dispose();_operation=new();
        Loc.BindExpression(StatusLabel,TextBlock.TextProperty,()=>Loc.Text("Replay_Working_13b7bfc"),"Replay_");
        Refresh();
        try
        {
            // Only the token of the current operation is passed on, so cancelling affects this run
            // alone.
            await action(_operation.Token);
            Loc.BindExpression(StatusLabel,TextBlock.TextProperty,()=>Loc.Text("Replay_Ready_20c7c55"),"Replay_");
        }
        catch(OperationCanceledException)
        {
            // Cancellation is a normal user action, not a failed analytical run.
            Loc.BindExpression(StatusLabel,TextBlock.TextProperty,()=>Loc.Text("Replay_Operation_cancelled_No_live_orders_were_sent_672a202"),"Replay_");
        }
        catch(Exception ex)
        {
            // Any other failure shows its message through the replay text lookup, including the
            // localized messages thrown by ReadBacktestSettings.
            ReplayLocalization.BindText(StatusLabel,TextBlock.TextProperty, ReplayLocalization.Text(ex.Message));
        }
        finally
        {
            // Clears the busy flag and zeroes both last-refresh stamps before the final Refresh,
            // whether the action succeeded, was cancelled or failed.
            _busy=false; _lastMarketRefresh=_lastPortfolioRefresh=0;Refresh();
        }
    }
    private void InstrumentChanged(object? _, SelectionChangedEventArgs __)
    {
        // Skipped while instrument lists are being repopulated, so changing the choices from code
        // does not trigger a refresh for every item.
        if(_session is not null && !_updatingInstrumentChoices)Refresh();
    }
}
