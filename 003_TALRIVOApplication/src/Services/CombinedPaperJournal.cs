/*
 * Checks each combined-strategy paper event against earlier events and keeps the latest progress
 * per mandate, the accepted member claims and the combined order intentions. Paper progress is
 * handled before any intention carried by the same event. A claim must therefore be recorded
 * before an intention that cites it, and an intention must be recorded before progress marks it
 * Prepared or Submitted.
 */
using TALRIVO.Domain;
namespace TALRIVO.Application.Services;
public sealed class CombinedPaperJournal{
 private readonly Dictionary<string,StrategyPaperProgress> _progress=new(),_claims=new(); private readonly Dictionary<string,OrderIntent> _intents=new();
 /// <summary>
 /// The engine built for an activation is discarded, so only what its constructor checks or throws
 /// takes effect.
 /// </summary>
 public void Apply(TradingEvent item){var p=item.StrategyPaper; if(p is not null&&p.Mandate.Observation.Configuration.Signals.Strategy==BacktestStrategy.Combined){ StrategyPaperContract.Validate(item);StrategyPaperRefresh.Validate(p); if(p.Outcome==StrategyPaperOutcome.Activated) _=new StrategyObservationEngine(p.Mandate.Observation.Configuration,p.Mandate.Observation.Method);
 if(_progress.TryGetValue(p.Mandate.Id,out var old))StrategyPaperContract.ValidateProgress(old,p);else if(p.Outcome!=StrategyPaperOutcome.Activated)throw new InvalidDataException("Combined execution has no recorded activation.");
 // Replaying a claim with the same hash is accepted and overwrites it, while a different claim for
 // the same session, frame and member throws.
 if(p.Outcome==StrategyPaperOutcome.AttemptClaimed){var b=p.CombinedBatch;if(b!=null){var kay=CombinedPaperContract.MemberKey(p.Mandate.Observation.SessionId,b.Frame.Index,b.Member);if(_claims.TryGetValue(kay,out var claimed)&&CombinedPaperContract.Hash(claimed)!=CombinedPaperContract.Hash(p))throw new InvalidDataException("A combined member was claimed more than once.");_claims[kay]=p;}}
 if(p.Outcome is StrategyPaperOutcome.Prepared or StrategyPaperOutcome.Submitted){
 if(p.IntentId is null||!_intents.TryGetValue(p.IntentId,out var intent)||(p.Outcome==StrategyPaperOutcome.Submitted&&intent.State!=OrderIntentState.SentAwaitingBroker)||(p.Outcome==StrategyPaperOutcome.Prepared&&intent.State is not OrderIntentState.Prepared))throw new InvalidDataException("Combined progress has no preceding intention in its required state.");
 CombinedPaperContract.ValidateIntent(intent,p);
 }
 _progress[p.Mandate.Id]=p;
 }
 // Only intentions tied to a combined member are kept, and each must match a claim already
 // recorded under its source key.
 if(item.Kind==TradingEventKind.OrderIntentChanged){var i=item.Intent;if(i is not null){CombinedPaperContract.ValidateSource(i);if(i.StrategySource?.CombinedMember is not null){if(!_claims.TryGetValue(i.StrategySource.Key,out var claim))throw new InvalidDataException("A combined intention has no preceding durable member claim.");CombinedPaperContract.ValidateIntent(i,claim); _intents[i.Id]=i;}}}
}
}
