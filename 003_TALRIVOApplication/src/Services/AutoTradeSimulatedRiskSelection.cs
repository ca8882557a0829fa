/*
 * Turns an admitted AutoTrade decision into at most one simulated bracket and checks saved
 * evidence of that step. Submit offers the ranked eligible candidates to the execution one at a
 * time, logging each admission, and stops at the first acceptance. Validate recomputes the ranking
 * from the stored decision. It rejects evidence whose order, quantities, risk hand-offs or bracket
 * binding differ from what Submit produces.
 */
using System.Text.Json; using TALRIVO.Domain;
namespace TALRIVO.Application.Services;
public static class AutoTradeSimulatedRiskSelection
{
 public const string Version="autotrade-simulated-account-selection-v2";
 public const string CombinedVersion="ftf-autotrade-shared-account-v2";
 public static AutoTradeSimulatedSelection Submit(AutoTradeDecision signal,ReplayEvent item,BracketBacktestExecution execution,BacktestEntrySchedule? schedule)
 {
  // A decision that failed its gates submits nothing and yields an empty row list with no
  // selection.
  var rows=new List<AutoTradeSimulatedCandidate>();if(signal.Reason!=AutoTradeDecisionReason.Admitted)return new(null,rows);
  if(signal.Sequence!=item.Sequence||signal.AvailableAtUtc!=item.AvailableAtUtc)throw new InvalidOperationException("Candidate selection must use its original reception event.");
  // Ranks start at 1 in submission order. A rejected candidate falls through to the next, so if
  // all are rejected every ranked candidate is tried and the key stays null.
  foreach(var candidate in AutoTradeSelection.RankEligible(signal.Candidates)){var admission=execution.SubmitEvaluated(item,candidate.Input.Instrument,signal.Direction,candidate.Quantity,"Auto Trade",schedule);var key=candidate.Input.Instrument.StableKey;rows.Add(new(rows.Count+1,key,candidate.Quantity,admission));if(admission.Accepted)return new(key,rows);}
  return new(null,rows);
 }
 public static void Validate(AutoTradeDecision decision,IReadOnlyList<SimulatedBracketPlan> plans)
 {
  var selection=decision.ExecutionSelection??throw new InvalidDataException("AutoTrade v2 admission evidence is missing.");
  var ranked=AutoTradeSelection.RankEligible(decision.Candidates).ToArray();var rows=selection.EvaluatedCandidates;
  // Non-admitted decisions must carry no rows, selection or execution reason. Admitted ones need
  // at least one row and never more than the recomputed ranking.
  if(rows is null||rows.Count>ranked.Length||decision.Reason!=AutoTradeDecisionReason.Admitted&&(rows.Count!=0||selection.SelectedKey is not null||decision.ExecutionReason is not null)||decision.Reason==AutoTradeDecisionReason.Admitted&&rows.Count==0)throw new InvalidDataException("AutoTrade admission evidence disagrees with its market gate.");
  // Risk snapshots are compared by their JSON text. A rejected row must leave risk unchanged, and
  // each row must start from the previous row's resulting risk, so reservations chain in rank
  // order.
  for(var index=0;index<rows.Count;index++){var row=rows[index];var admission=row.Admission;if(row.Rank!=index+1||row.InstrumentKey!=ranked[index].Input.Instrument.StableKey||row.Quantity!=ranked[index].Quantity||admission is null||!Enum.IsDefined(admission.Reason)||admission.RiskBefore is null||admission.RiskAfter is null||admission.Accepted&&index!=rows.Count-1||!admission.Accepted&&Json(admission.RiskBefore)!=Json(admission.RiskAfter)||index>0&&Json(rows[index-1].Admission.RiskAfter)!=Json(admission.RiskBefore))throw new InvalidDataException("AutoTrade candidate rank or reservation evidence changed.");if(admission.Plan is { } plan){if(plan.InstrumentKey!=row.InstrumentKey||plan.Quantity!=row.Quantity||plan.SignalSequence!=decision.Sequence||plan.CreatedAtUtc!=decision.AvailableAtUtc||plan.Strategy!="Auto Trade")throw new InvalidDataException("AutoTrade bracket does not bind its candidate and event.");}if(admission.Accepted&&!(admission.Plan is not null&&plans.Any(plan=>Json(plan)==Json(admission.Plan))))throw new InvalidDataException("AutoTrade accepted bracket is missing from the result.");}
  // The final row decides the outcome: its reason and accepted key must match the decision, and a
  // rejected final row is valid only after every ranked candidate was tried.
  var last=rows.LastOrDefault();if(last is not null&&(decision.ExecutionReason!=last.Admission.Reason||selection.SelectedKey!=(last.Admission.Accepted?last.InstrumentKey:null)||!last.Admission.Accepted&&rows.Count!=ranked.Length))throw new InvalidDataException("AutoTrade selection must stop at its first admission or exhaust its candidates.");
 }
 /// <summary>
 /// Both sides of each comparison go through the same default serializer, so equality here means
 /// identical serialized text.
 /// </summary>
 private static string Json<T>(T value)=>JsonSerializer.Serialize(value);
}
