/*
 * Lets the user configure strategy observation (strategy, priority, protection unit, paper limits,
 * market contracts and allowed stocks) and shows the latest recorded AutoTrade decision. The
 * parameterless constructor fills the choice lists and input ranges; the controller constructor
 * adds the instrument source, optional review callback and profile store, then starts a 300 ms
 * timer that keeps calling Refresh. LoadInstruments rebuilds the contract and stock lists, and
 * contract edits go through RefreshContractSelection, which recomputes readiness before
 * refreshing. Refresh shields the UI from any exception thrown by RefreshCore.
 */
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.Desktop.ViewModels;
using Avalonia.Controls;
using Avalonia.Threading;

namespace TALRIVO.Desktop;
public partial class StrategyObservationWindow:Window
{
    private readonly CancellationTokenSource _lifetime=new();
    private string _accountSignature="";
    private long _lastDecision=-1;
    private string _lastFile="";
    /// <summary>
    /// Starts empty, so a contract projection made before LoadInstruments runs has no contracts to
    /// choose from.
    /// </summary>
    private IReadOnlyList<ResolvedInstrument> _contractDefinitions=Array.Empty<ResolvedInstrument>();
    public StrategyObservationWindow()
    {
        // Paper attempts are limited to 1 through 100.
        InitializeComponent();ResultTabs.SelectionChanged+=ResultTabChanged;PaperAttemptsInput.Minimum=1;PaperAttemptsInput.Maximum=100;
        // Duration is entered in minutes, capped by the contract's maximum duration.
        PaperDurationInput.Minimum=1;PaperDurationInput.Maximum=(decimal)StrategyPaperAuthorityContract.MaximumDuration.TotalMinutes;
        PaperDurationInput.Value=(decimal)StrategyPaperAuthorityContract.DefaultDuration.TotalMinutes;
        StrategyInput.ItemsSource=new[]{new StrategyChoice(BacktestStrategy.FutureTrend,"Future trend following"),new StrategyChoice(BacktestStrategy.AutoTrade,"AutoTrade"),new StrategyChoice(BacktestStrategy.CombinedFutureTrendAndAutoTrade,"FTF + AutoTrade · account arbitration")};
        StrategyInput.SelectedIndex=0;PriorityInput.ItemsSource=new[]{new PriorityChoice(BacktestStrategyPriority.FutureTrendFollowingFirst,"Future Trend Following first"),new PriorityChoice(BacktestStrategyPriority.AutoTradeFirst,"AutoTrade first")};
        PriorityInput.SelectedIndex=0;ProtectionInput.ItemsSource=new[]{new ProtectionChoice(BacktestProtectionUnit.Ticks,"Price points"),new ProtectionChoice(BacktestProtectionUnit.NativeAmountPerPosition,"Native amount per position")};
        // Index 1 makes native amount per position the default protection unit.
        ProtectionInput.SelectedIndex=1;
        // _ready is set only after every list is filled, so ContractChanged ignores the selection
        // events raised while the constructor populates the controls.
        HistoryInput.SelectedDate=DateTimeOffset.UtcNow;_ready=true;UpdateStrategy();
    }
    public StrategyObservationWindow(StrategyObservationController controller,Func<IReadOnlyList<InstrumentRuntimeState>> instruments,Func<string,Task>? reviewPrepared=null,SqliteStrategyProfileStore? profiles=null):this()
    {
        _controller=controller;_instruments=instruments;_reviewPrepared=reviewPrepared;_profiles=profiles;
        ProfilesPanel.IsVisible=profiles!=null;LoadInstruments();
        // Profiles are reloaded when the window opens, and only if a profile store was supplied.
        Opened+=async(_,_)=>{if(_profiles!=null)await Perform(ReloadProfilesAsync);};
        // The timer ticks every 300 ms at background priority; the direct Refresh call fills the
        // first view without waiting for a tick.
        _timer=new(TimeSpan.FromMilliseconds(300),DispatcherPriority.Background,(_,_)=>Refresh());_timer.Start();Closing+=ClosingWindow;Refresh();
    }
    public TALRIVO.Application.Services.AutoTradeLegacySignalProjection.DashboardObservation? DashboardObservation=>_controller?.DashboardObservation;
    public TALRIVO.Application.Services.AutoTradeLegacySignalProjection.DashboardCapacity? DashboardCapacity=>_controller?.DashboardCapacity;
    private void LoadInstruments()
    {
        if(_instruments==null)return;
        // Selected stock keys are captured before the lists are replaced, because the selection is
        // cleared further down.
        var selected=StocksInput.SelectedItems;
        var remembered=selected==null?Array.Empty<string>():selected.Cast<InstrumentChoice>().Select(c=>c.Instrument.StableKey)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        // Only STK and FUT instruments are offered, sorted by display symbol without regard to
        // case.
        var choices=_instruments().Where(s=>s.Instrument.SecurityType.Equals("STK",StringComparison.OrdinalIgnoreCase)||s.Instrument.SecurityType.Equals("FUT",StringComparison.OrdinalIgnoreCase))
            .Select(s=>new InstrumentChoice(s.Instrument)).OrderBy(c=>c.Instrument.DisplaySymbol,StringComparer.OrdinalIgnoreCase).ToArray();
        _contractDefinitions=choices.Select(item=>item.Instrument).ToArray();
        var currentStrategy=(StrategyInput.SelectedItem as StrategyChoice)?.Value??BacktestStrategy.FutureTrend;
        var defaults=StrategyContractSelection.Project(_contractDefinitions,currentStrategy,_requestedSourceKey,_requestedBenchmarkKey,true);
        // While this flag is set, ContractChanged ignores the selection events fired by the
        // assignments below.
        _loadingInstruments=true;
        try
        {
            SourceInput.ItemsSource=choices;BenchmarkInput.ItemsSource=choices;
            SourceInput.SelectedItem=choices.FirstOrDefault(c=>c.Instrument==defaults.Source);
            BenchmarkInput.SelectedItem=choices.FirstOrDefault(c=>c.Instrument==defaults.Benchmark);
            // ??= keeps any key the user already requested and only fills it from the defaults the
            // first time.
            _requestedSourceKey??=defaults.Source?.StableKey;_requestedBenchmarkKey??=defaults.Benchmark?.StableKey;
            var stocks=choices.Where(c=>c.Instrument.SecurityType.Equals("STK",StringComparison.OrdinalIgnoreCase)).ToArray();
            StocksInput.ItemsSource=stocks;StocksInput.SelectedItems.Clear();
            foreach(var key in remembered)
            {
                // Remembered keys missing from the new list are dropped; SingleOrDefault throws if
                // two stocks share the same key.
                var item=stocks.SingleOrDefault(c=>c.Instrument.StableKey==key);
                if(item!=null)StocksInput.SelectedItems.Add(item);
            }
        }
        finally{_loadingInstruments=false;}
        // Runs after the flag is cleared, so readiness reflects the rebuilt lists.
        RefreshContractSelection();
    }
    private void ContractChanged(object? sender,SelectionChangedEventArgs e)
    {
        if(!_ready||_loadingInstruments)return;
        // Only the list that raised the event updates its requested key; the other request stays
        // as it was.
        if(sender==SourceInput)_requestedSourceKey=(SourceInput.SelectedItem as InstrumentChoice)?.Instrument.StableKey;
        if(sender==BenchmarkInput)_requestedBenchmarkKey=(BenchmarkInput.SelectedItem as InstrumentChoice)?.Instrument.StableKey;
        RefreshContractSelection();
    }
    private void RefreshContractSelection()
    {
        var strategy=(StrategyInput.SelectedItem as StrategyChoice)?.Value??BacktestStrategy.FutureTrend;
        var selection=StrategyContractSelection.Project(_contractDefinitions,strategy,_requestedSourceKey,_requestedBenchmarkKey,false);
        _contractsReady=selection.IsReady;
        // Only the contract error is cleared once contracts are ready; any other error message
        // stays visible.
        if(selection.IsReady&&_error!=null&&_error==_contractErrorMessage)_error=null;
        // The summary is dimmed to 0.8 when ready and shown at full opacity when the selection
        // needs attention.
        ContractPairSummary.Text=selection.Message;ContractPairSummary.Opacity=selection.IsReady?0.8:1;Refresh();
    }
    private void Refresh()
    {
        try{RefreshCore();}
        catch(Exception exception)
        {
            // Both buttons are disabled so nothing can be started from a view that failed to
            // refresh.
            StatusLabel.Text=exception.Message;StartButton.IsEnabled=EnableButton.IsEnabled=false;
        }
    }
    private void RenderAutoTradeDecision(StrategyObservationDecision? decision,BacktestStrategy strategy,StrategyObservationConfiguration configuration)
    {
        var projection=AutoTradeDecisionReadout.Project(decision,configuration);
        // The panel is shown only for AutoTrade or the combined strategy.
        AutoDecisionPanel.IsVisible=strategy is BacktestStrategy.AutoTrade or BacktestStrategy.CombinedFutureTrendAndAutoTrade;
        AutoDecisionContent.IsVisible=projection!=null;
        // The fallback tells apart "no decision recorded yet" from "a decision without an
        // AutoTrade part".
        AutoDecisionStatus.Text=projection?.Status??(decision==null?"Waiting for a recorded AutoTrade decision":"No AutoTrade decision in this event");
        AutoDecisionReason.Text=projection?.Reason??"Choose market contracts and allowed stocks, then start observation. No entry is transmitted by observation alone.";
        AutoRecordedAt.Text=projection?.RecordedAt??"";AutoMarketLabel.Text=projection?.Market??"";AutoLeaderLabel.Text=projection?.Leader??"";
        AutoSelectedLabel.Text=projection?.Selected??"";AutoProposalLabel.Text=projection?.Proposal??"";AutoRiskLabel.Text=projection?.Risk??"";
        AutoChecksLabel.Text=projection?.Checks??"";AutoRankingNotice.Text=projection?.RankingNotice??"";
        // Selections are cleared before the sources change, so the details text does not describe
        // a row from the previous decision.
        AutoRankedList.SelectedItem=AutoExcludedList.SelectedItem=null;
        AutoRankedList.ItemsSource=projection?.Ranked??Array.Empty<AutoTradeCandidateReadout>();
        AutoExcludedList.ItemsSource=projection?.Excluded??Array.Empty<AutoTradeCandidateReadout>();
        AutoGroupsList.ItemsSource=projection?.Groups??Array.Empty<AutoTradeGroupReadout>();
        AutoCandidateDetails.Text="Select a candidate or excluded stock to inspect its recorded checks.";
        // With 25 rows shown out of 140 recorded, this reads "25 of 140 market-eligible
        // candidates. Full evidence remains in the recording and exports."
        AutoRankedCountLabel.Text=Count(projection?.Ranked.Count??0,projection?.RankedCount??0,"market-eligible candidates");
        AutoExcludedCountLabel.Text=Count(projection?.Excluded.Count??0,projection?.ExcludedCount??0,"market-excluded stocks");
        AutoGroupCountLabel.Text=Count(projection?.Groups.Count??0,projection?.GroupCount??0,"industry/activity rows");
    }
    private static string Count(int shown,int total,string label)=>$"{shown} of {total} {label}. Full evidence remains in the recording and exports.";
    private void AutoCandidateSelected(object? sender,SelectionChangedEventArgs e)
    {
        if(sender is not ListBox list||list.SelectedItem is not AutoTradeCandidateReadout row)return;
        // Clearing the other list keeps at most one selected row across both lists; the resulting
        // event on that list has a null item and returns early.
        var other=sender==AutoRankedList?AutoExcludedList:AutoRankedList;other.SelectedItem=null;
        AutoCandidateDetails.Text=row.Details;AutoCandidateDetailsExpander.IsExpanded=true;
    }
}
