/*
 * Decides, for one market snapshot, whether AutoTrade may open a position and on which instrument.
 * Evaluate derives a direction and currency from the market index and runs every input through
 * Candidate to record all its exclusions. It applies the account gates in a fixed order to pick
 * one reason, and only when admitted names the top eligible candidate from RankEligible. The
 * returned decision keeps every candidate row, eligible or not, in ordinal key order.
 */
using TALRIVO.Domain;
namespace TALRIVO.Application.Services;
public sealed class AutoTradeSelection
{
 public const string Version = "autotrade-selection-v1";
 private readonly AutoTradeConfiguration _config;
 private readonly TimeZoneInfo _zone;
 public AutoTradeSelection(AutoTradeConfiguration config,string timeZoneId)
 {
  // The entry interval may be zero, while the notional and both lifetimes must be strictly
  // positive.
  if(config.NativePositionNotional<=0||config.MinimumEntryInterval<TimeSpan.Zero||config.ExtremeLifetime<=TimeSpan.Zero||config.MaximumTrendAge<=TimeSpan.Zero) throw new ArgumentException("Invalid AutoTrade notional or timing.",nameof(config));
  // Copying the enabled keys into a new array keeps later changes to the caller's collection out
  // of this instance, and an unknown zone id throws here rather than during evaluation.
  _config=config with{EnabledInstrumentKeys=config.EnabledInstrumentKeys.ToArray()}; _zone=TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
 }
 public AutoTradeDecision Evaluate(long sequence,DateTimeOffset now,decimal? marketRelative,decimal? marketLast,decimal? marketOpen,IReadOnlyList<AutoTradeCandidateInput> inputs,AutoTradeGate gate)
 {
  // The index is usable only with a nonzero relative value and positive last and open prices.
  // Direction is +1 when last ≥ open, else −1. Currency is EUR when that direction agrees in sign
  // with the relative value, else USD. Example: open 100, last 101 and relative −0.4 give
  // direction +1 and USD.
  var marketValid=marketRelative is not null and not 0m&&marketLast>0&&marketOpen>0; int direction=marketValid?marketLast>=marketOpen?1:-1:0; string? currency=marketValid?(direction>0)==(marketRelative>0)?"EUR":"USD":null;
  var candidates=inputs.OrderBy(input=>input.Instrument.StableKey,StringComparer.Ordinal).Select(input=>Candidate(input,currency,direction)).ToArray();
  var local=TimeOnly.FromDateTime(TimeZoneInfo.ConvertTime(now,_zone).DateTime);
  var start=currency=="EUR"?_config.EuroEntryStart:_config.DollarEntryStart; var end=currency=="EUR"?_config.EuroEntryEnd:_config.DollarEntryEnd;
  // A start after the end means the window wraps past midnight: 22:00–02:00 admits 23:30 and 01:00
  // but not 12:00.
  bool withinWindow=start<=end?local>=start&&local<=end:local>=start||local<=end;
  // The first failed gate wins in the order written, so a disabled account reports TradingDisabled
  // even when the market index is also invalid.
  var reason=!gate.TradingEnabled?AutoTradeDecisionReason.TradingDisabled:!gate.StrategyEnabled?AutoTradeDecisionReason.StrategyDisabled:!marketValid?AutoTradeDecisionReason.MarketIndexUnavailable:gate.DailyLossHit?AutoTradeDecisionReason.DailyLossHit:!gate.RiskValuationAvailable?AutoTradeDecisionReason.RiskValuationUnavailable:!withinWindow?AutoTradeDecisionReason.EntryWindowClosed:gate.LastAcceptedEntryUtc is not null&&now<gate.LastAcceptedEntryUtc.Value+_config.MinimumEntryInterval?AutoTradeDecisionReason.EntryIntervalActive:gate.FreeSlots<=0?AutoTradeDecisionReason.SlotsUnavailable:AutoTradeDecisionReason.Admitted;
  var selected=RankEligible(candidates).FirstOrDefault();
  // Passing all gates without an eligible candidate becomes NoCandidate; a key and quantity are
  // reported only when the reason stays Admitted.
  if(reason==AutoTradeDecisionReason.Admitted&&selected is null)reason=AutoTradeDecisionReason.NoCandidate;
  return new(sequence,now,currency,direction,marketRelative,marketLast,marketOpen,reason,reason==AutoTradeDecisionReason.Admitted?selected!.Input.Instrument.StableKey:null,reason==AutoTradeDecisionReason.Admitted?selected!.Quantity:0m,gate,candidates);
 }
 /// <summary>
 /// Largest absolute relative strength first, with ties broken by ordinal key, so the ranking is
 /// deterministic for replay and validation.
 /// </summary>
 public static IOrderedEnumerable<AutoTradeCandidateDecision> RankEligible(IEnumerable<AutoTradeCandidateDecision> rows)=>rows.Where(row=>row.Exclusions.Count==0).OrderByDescending(row=>Math.Abs(row.Input.RelativeStrength.GetValueOrDefault())).ThenBy(row=>row.Input.Instrument.StableKey,StringComparer.Ordinal);
 private AutoTradeCandidateDecision Candidate(AutoTradeCandidateInput input,string? currency,int direction)
 {
  // Exclusions accumulate rather than stopping at the first one, so each row records every rule it
  // fails.
  var exclusions=new List<AutoTradeExclusion>(); if(!input.Enabled)exclusions.Add(AutoTradeExclusion.Disabled);if(input.Instrument.SecurityType!="STK")exclusions.Add(AutoTradeExclusion.SecurityType);
  // A null currency from an invalid market never equals the instrument currency, so that case
  // always adds Currency.
  if(!input.Instrument.Currency.Equals(currency,StringComparison.OrdinalIgnoreCase)) exclusions.Add(AutoTradeExclusion.Currency); if(!input.Fresh||input.LastPrice<=0||input.Bid<=0||input.Ask<input.Bid) exclusions.Add(AutoTradeExclusion.Quote);if(!input.HaltAllowed) exclusions.Add(AutoTradeExclusion.Halted);if(input.Occupied) exclusions.Add(AutoTradeExclusion.Occupied);
  var liquidity=input.Liquidity; var thresholds=RuleThresholds;
  if(liquidity.MeanPositiveBarVolume is null||liquidity.MeanPositiveBarIntervalSeconds is null||liquidity.LastCompletedMinuteVolume is null)exclusions.Add(AutoTradeExclusion.MissingLiquidity);
  // Lifted comparisons against a missing value are false, so a missing interval is reported only
  // as MissingLiquidity.
  if(liquidity.MeanPositiveBarIntervalSeconds>thresholds.MaximumMeanPositiveBarIntervalSeconds)exclusions.Add(AutoTradeExclusion.BarInterval);
  // The last minute's volume, scaled by its multiplier, must exceed the shares the notional buys
  // at the last price: a 10,000 notional at 50 is 200 shares. The price check also stops the
  // division from running on a zero price.
  if(liquidity.LastCompletedMinuteVolume is {} minuteVolume&&(input.LastPrice<=0||minuteVolume*thresholds.LastCompletedMinuteVolumeMultiplier<=_config.NativePositionNotional/input.LastPrice))exclusions.Add(AutoTradeExclusion.MinuteAverage);
  // Mean bar volume times last price, the notional traded in a typical bar, must exceed the
  // position notional times its multiplier.
  if(liquidity.MeanPositiveBarVolume is {} meanVolume&&meanVolume*input.LastPrice<=_config.NativePositionNotional*thresholds.MinimumMeanPositiveBarNotionalMultiplier)exclusions.Add(AutoTradeExclusion.MeanNotional);
  // A direction of 0 maps to Down, but such a row then fails RelativeStrength or RelativeDirection
  // below, so it is never eligible.
  var wanted=direction>0?AutoTradeGroupDirection.Up:AutoTradeGroupDirection.Down;if(input.IndustryDirection!=wanted)exclusions.Add(AutoTradeExclusion.IndustryDirection);if(input.ActivityDirection!=wanted)exclusions.Add(AutoTradeExclusion.ActivityDirection);
  if(input.RelativeStrength is not {}relative)exclusions.Add(AutoTradeExclusion.RelativeStrength);else if(relative*direction<=0)exclusions.Add(AutoTradeExclusion.RelativeDirection);
  if(!(direction>0?input.RecentHigh:input.RecentLow))exclusions.Add(AutoTradeExclusion.RecentPriceLevel);
  // Longs are sized at the ask and shorts at the bid, rounding down to whole shares: a 10,000
  // notional at an ask of 33 gives 303 shares. A result under one share excludes the row.
  var priceForSizing=direction>0?input.Ask:input.Bid;var sized=priceForSizing>0?decimal.Floor(_config.NativePositionNotional/priceForSizing):0m;if(sized<1m)exclusions.Add(AutoTradeExclusion.Size);
  // Only short candidates are checked here. A known share count must be positive and cover the
  // sized quantity; otherwise the shortable ratio must strictly exceed its threshold.
  if(direction<0&&!(input.ShortableShares is {}shares?shares>=sized&&shares>0:input.Shortable>thresholds.MinimumShortableRatioExclusive))exclusions.Add(AutoTradeExclusion.Shortable);
  return new(input,sized,exclusions);
 }
 public static AutoTradeSelectionRuleThresholds RuleThresholds { get; }=new(120,2m,1m,2.5m);
}
