/*
 * Picks the first ranked eligible candidate whose observed bracket passes the reserved risk check,
 * and returns every candidate it evaluated along with that candidate's reasons. A signal that
 * already carries a decision reason yields no selection and no candidates. Each candidate gets the
 * shared session reasons, plus a pacing reason when a recent transmission claim exists.
 */
using TALRIVO.Domain;
namespace TALRIVO.Application.Services;
public static class AutoTradeAccountRiskSelection
{
 public static AutoTradeAccountSelection Evaluate(AutoTradeDecision signal,StrategyObservationConfiguration config,OrderRiskContext context,IReadOnlyList<string> sessionReasons,IReadOnlyList<BracketDraft>? reservations=null)
 {
  var candidates=new List<AutoTradeAccountCandidate>();
  if(signal.Reason!=AutoTradeDecisionReason.None)return new AutoTradeAccountSelection(null,candidates);
  // Max over nullable timestamps yields null when no intent has a claim, which leaves pacing off.
  var latestTransmission=context.Ledger.Intents.Where(i=>i.TransmissionClaimedAtUtc!=null).Select(i=>i.TransmissionClaimedAtUtc).Max();
  // A claim stamped later than now also counts as pacing, not only one inside the minimum
  // interval.
  bool paced=latestTransmission is { } at && (at>context.NowUtc || (context.NowUtc-at)<config.Signals.AutoTrade.MinimumEntryInterval);
  foreach(var candidate in AutoTradeSelection.RankEligible(signal.Candidates))
  {
   string key=candidate.Input.Instrument.StableKey;
   // Copying the list keeps each candidate's added reasons out of the shared session list and out
   // of other candidates.
   var reasons=sessionReasons.ToList();
   if(paced)reasons.Add("AutoTrade is paced by a recorded transmission claim for this account and strategy.");
   BracketDraft? draft=null;OrderRiskReport? risk=null;
   try
   {
    draft=ObservedBracketBuilder.Build(config,context.Market.FirstOrDefault(s=>s.Instrument.StableKey.Equals(key,StringComparison.OrdinalIgnoreCase)),signal.Direction,candidate.Quantity,signal.AvailableAtUtc);
    risk=OrderRiskValidator.EvaluateReserved(draft,config.Risk,context,reservations??[]);reasons.AddRange(risk.Reasons);
   }
   catch(Exception exception) when(exception is InvalidOperationException or OverflowException or ArgumentOutOfRangeException)
   {reasons.Add("Cannot construct the observed bracket: "+exception.Message);}
   // The rank is the 1-based position among evaluated candidates. Evaluation stops at the first
   // allowed candidate, so later ones are not built or listed.
   var account=new AutoTradeAccountCandidate(candidates.Count+1,key,draft,risk,reasons.Distinct().ToArray());candidates.Add(account);
   if(account.Allowed)return new AutoTradeAccountSelection(key,candidates);
  }
  return new AutoTradeAccountSelection(null,candidates);
 }
}
