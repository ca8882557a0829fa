/*
 * Runs the two member strategies of a combined configuration over one committed market event, in
 * priority order, and folds their decisions into a single frame. The constructor splits the
 * combined configuration into one single-strategy engine per member. Process then gives each
 * member the drafts already made eligible by earlier members and a risk context captured at most
 * once. It then picks which decision the frame returns.
 */
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
namespace TALRIVO.Application.Services;
internal sealed class CombinedStrategyObservationEngine
{
    private readonly BacktestStrategyPriority _priority;
    private readonly (BacktestStrategy Strategy,string Label,StrategyObservationEngine Engine)[] _members;
    public CombinedStrategyObservationEngine(StrategyObservationConfiguration configuration, IBenchmarkPriceIndex? benchmarkIndex = null)
    {
        if(configuration.Signals.WindowBars!=13||
            string.IsNullOrWhiteSpace(configuration.StrategyLabel)||configuration.StrategyLabel.Length>80||
            configuration.Signals.StrategyPriority is not BacktestStrategyPriority priority||
            !Enum.IsDefined(priority)||
            configuration.CombinedLabels is not{} labels||
            new[]{labels.FutureTrend,labels.AutoTrade}.Any(string.IsNullOrWhiteSpace)||
            new[]{labels.FutureTrend,labels.AutoTrade}.Any(s=>s.Length>80)||
            string.Equals(labels.FutureTrend,labels.AutoTrade,StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Choose a combined priority and two distinct strategy labels of at most 80 characters.");
        _priority=priority;
        // Priority FutureTrend yields FutureTrend then AutoTrade, and any other defined priority
        // yields AutoTrade then FutureTrend. This order decides which member runs and reserves
        // drafts first.
        var strategies=priority==BacktestStrategyPriority.FutureTrend?new[]{BacktestStrategy.FutureTrend,BacktestStrategy.AutoTrade}:new[]{BacktestStrategy.AutoTrade,BacktestStrategy.FutureTrend};
        // Each member drops the combined labels and priority, so it is a plain single-strategy
        // configuration, and only the FutureTrend member gets the benchmark index.
        _members=strategies.Select(strategy=>{var label=strategy==BacktestStrategy.FutureTrend?labels.FutureTrend:labels.AutoTrade;var member=configuration with{StrategyLabel=label,CombinedLabels=null,Signals=configuration.Signals with{Strategy=strategy,StrategyPriority=null}};
           return(strategy,label,new StrategyObservationEngine(member,"committed-signal-component-freshness-v3",strategy==BacktestStrategy.FutureTrend?benchmarkIndex:null));}).ToArray();
    }
    public StrategyObservationFrame Process(
        CommittedMarketEvent source,
        bool enabled,
        Func<OrderRiskContext> capture)
    {
        OrderRiskContext? captured=null;
        // Captures lazily, once per Process call, so every member that asks sees the same context
        // from a single capture() invocation.
        OrderRiskContext SharedCapture()=>captured??=OrderRiskInputs.Capture(capture());
        OrderRiskContext? sharedContext=null;
        var dispatches=new List<CombinedObservationDispatch>();
        var drafts=new List<BracketDraft>();
        StrategyObservationFrame? first=null;
        foreach(var member in _members)
        {
            var snapshot=drafts.ToArray();
            var frame=member.Engine.ProcessReserved(source,enabled,SharedCapture,snapshot);
            // This is reassigned on every pass, so after the loop it holds the last member's
            // frame, which is the base of the returned frame.
            first=frame;
            if(frame.Decision is not{} decision)continue;
            // Contexts are compared by their JSON form, and every member that returns a decision
            // must agree on it.
            if(sharedContext is not null&&JsonSerializer.Serialize(sharedContext)!=JsonSerializer.Serialize(frame.Context))throw new InvalidDataException("Combined strategies did not assess the same recorded account and market prefix.");
            sharedContext??=frame.Context;
            dispatches.Add(new(member.Strategy,member.Label,snapshot,decision));
            if(decision.Disposition==StrategyObservationDisposition.Eligible&&decision.Draft is{} draft)drafts.Add(draft);
        }
        if(dispatches.Count==0)return first;
        // The first eligible dispatch in priority order wins, otherwise the first dispatch. For
        // example, with AutoTrade first and only FutureTrend eligible, FutureTrend's decision is
        // returned, carrying both dispatches.
        var selected=dispatches.FirstOrDefault(d=>d.Decision.Disposition==StrategyObservationDisposition.Eligible)??dispatches[0];
        return first with{Context=sharedContext,Decision=selected.Decision with{Combined=new(_priority,dispatches)}};
    }
}
