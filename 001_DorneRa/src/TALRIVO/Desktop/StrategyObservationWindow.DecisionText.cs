/*
 * Builds the multi-line text that describes a strategy observation decision for display in this
 * window. Describe handles a shared-account arbitration by numbering each dispatch and recursing
 * into its decision; any other decision goes to BuildDescription, which appends only the parts
 * that are present. DescribeAutoTrade adds the captured settings (when a configuration is
 * supplied), the filter thresholds, the candidate rankings, the exclusion evidence and the group
 * ranks, all to one list. ReadConfiguration binds the profile settings to the selected account and
 * the connected broker session, and throws if either is missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Controls;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
namespace TALRIVO.Desktop;
public partial class StrategyObservationWindow : Window
{
    /// <summary>
    /// For a combined decision, the header counts only dispatches whose own disposition is
    /// Observed. Each dispatch is numbered from 1 and described by a recursive call that passes the
    /// same configuration. For example, three dispatches with two Observed read "Admissible
    /// proposals: 2", followed by sections "1.", "2." and "3." separated by blank lines.
    /// </summary>
    private static string Describe(StrategyObservationDecision decision, StrategyObservationConfiguration? configuration = null) =>
        decision.Combined is { } combined
            ? $"Shared account arbitration · {combined.Priority}\nAdmissible proposals: {combined.Dispatches.Count(d => d.Decision.Disposition==StrategyObservationDisposition.Observed)}. Reservations apply within this event only; no broker order or position is created.\n\n{string.Join("\n\n", combined.Dispatches.Select((dispatch, index) => $"{index+1}. {dispatch.StrategyLabel} · {dispatch.ReservationsBefore.Count} earlier proposal reservations\n{Describe(dispatch.Decision, configuration)}"))}"
            : BuildDescription(decision, configuration);
    /// <summary>
    /// Every optional part is added only when its value is non-null, and the lines are joined with
    /// single newlines. Parts that begin with "\n" therefore produce a blank line before them.
    /// </summary>
    private static string BuildDescription(StrategyObservationDecision decision, StrategyObservationConfiguration? configuration = null)
    {
        var lines=new List<string>{decision.Disposition.ToString()};
        // The performance gap uses N4 with the current culture, not the invariant culture. A
        // missing candidate key prints "none".
        if(decision.FutureTrend is {} trend) lines.Add($"FTF · {trend.Reason}\nBlock {Stamp(trend.BlockStartUtc)} → {Stamp(trend.BlockEndUtc)}\nSource {trend.SourceFirst} → {trend.SourceLast} · Benchmark {trend.BenchmarkFirst} → {trend.BenchmarkLast}\nPerformance gap {trend.RelativePercent:N4} pp · Candidate {trend.CandidateKey ?? "none"} · Direction {Direction(trend.Direction)}");
        if(decision.AutoTrade is {} auto) lines.Add(DescribeAutoTrade(auto,decision,configuration));
        if(decision.Draft is {} draft) lines.Add($"\n{draft.Direction} {draft.Quantity} {draft.Instrument.DisplaySymbol}\nEntry {draft.EntryLimit} · Stop {draft.StopPrice} · Target {draft.TargetPrice} {draft.Instrument.Currency}\nEntry expires {Stamp(draft.GoodTillUtc)}");
        // Whatever AccountStopRiskDisplay.Describe returns is concatenated onto this same line
        // without a separator.
        if(decision.Risk is {} risk) lines.Add($"Notional {risk.OrderNotional:N2} · Stop risk + fees {risk.StopRisk:N2} · Account gross after {risk.GrossNotionalAfter:N2}"+AccountStopRiskDisplay.Describe(risk.AccountStopRisk));
        // With no reasons, the pass message is shown. Otherwise each reason becomes its own "• "
        // bullet after a blank line.
        lines.Add(decision.Reasons.Count==0 ? "\nThe selected proposal passed its captured checks. This is an observation, not an order." : "\n"+string.Join("\n",decision.Reasons.Select(r=>"• "+r)));
        return string.Join("\n",lines);
    }
    /// <summary>
    /// Returns one newline-joined block, built in a fixed order: the header, the settings, the
    /// filters, the rankings, the exclusions and the groups.
    /// </summary>
    private static string DescribeAutoTrade(AutoTradeDecision auto, StrategyObservationDecision decision, StrategyObservationConfiguration? configuration)
    {
        var due=new List<string>();
        due.Add($"AutoTrade · {auto.Reason}\nMarket inputs: relativeStrength={auto.MarketRelativeStrength?.ToString("0.000000",CultureInfo.InvariantCulture) ?? "not observed"} · last/open={Format(auto.MarketLast)}/{Format(auto.MarketOpen)}\nMarket candidate {auto.CandidateKey ?? "none"} · Currency {auto.Currency ?? "unknown"} · Direction {Direction(auto.Direction)}");
        // b is the same list instance as due, not a copy, so the settings lines land in the output
        // between the header and the filter line.
        var b=due;
        if(configuration is { } supplied)
        {
            var sb=supplied.Signals; var at=sb.AutoTrade;
            // Maps each stable key to the display symbol of its first candidate, grouped
            // case-insensitively, so keys that differ only in case collapse to one entry.
            // Allowlist keys that match no candidate are printed bare.
            var symbolsByKey=auto.Candidates.GroupBy(candidate=>candidate.Input.Instrument.StableKey,StringComparer.OrdinalIgnoreCase).ToDictionary(group=>group.Key,group=>group.First().Input.Instrument.DisplaySymbol,StringComparer.OrdinalIgnoreCase);
            // Sorted ordinally and capped at 20 for display. With 25 keys, the header reads "first
            // 20 of 25" and the note about the report header is appended.
            var allowedKeys=at.EnabledInstrumentKeys.OrderBy(key=>key,StringComparer.Ordinal).ToArray();
            var visibleAllowed=allowedKeys.Take(20).Select(key=>symbolsByKey.TryGetValue(key,out var symbol)?$"{symbol} [{key}]":key);
            // Only an explicit false reads as "disabled"; any other value prints "enabled".
            b.Add($"Applied settings: strategy {(at.StrategyEnabled==false ? "disabled" : "enabled")} · allowed instruments {at.EnabledInstrumentKeys.Length} · native notional {Format(at.NativePositionNotional)} per instrument currency · entry interval {Seconds(at.MinimumEntryInterval)} s · extreme lifetime {Seconds(at.ExtremeLifetime)} s · max trend age {Seconds(at.MaximumTrendAge)} s · time zone {sb.TradingTimeZoneId}\n"+$"EUR entry {TimeLabel(at.EuroEntryStart)}–{TimeLabel(at.EuroEntryEnd)} · liquidation {TimeLabel(at.EuroLiquidation)} · USD entry {TimeLabel(at.DollarEntryStart)}–{TimeLabel(at.DollarEntryEnd)} · liquidation {TimeLabel(at.DollarLiquidation)}");
            b.Add($"Allowed instrument keys (first {Math.Min(allowedKeys.Length,20)} of {allowedKeys.Length}):\n"+(allowedKeys.Length==0?"none":string.Join("\n",visibleAllowed))+(allowedKeys.Length>20?"\nFull allowlist is retained in the verified report header.":""));
            // The Monetary unit shows per-position amounts; every other unit shows price points.
            var targetUnit=sb.ProtectionUnit==BacktestProtectionUnit.Monetary?$"stop/target {Format(sb.StopAmount)}/{Format(sb.TargetAmount)} per position in native currency":$"stop/target {Format(sb.StopPoints)}/{Format(sb.TargetPoints)} price points";
            b.Add($"Applied bracket settings: {sb.ProtectionUnit} · {targetUnit} · trailing stop {(sb.TrailingStop ? "enabled" : "disabled")} · entry expiry {Seconds(sb.EntryTimeout)} s.");
            var risk=supplied.Risk;
            // A null account stop budget prints "not configured" instead of a number.
            string accountRisk=risk.MaxAccountStopRisk is { } value ? Format(value) : "not configured";
            b.Add($"Captured account limits ({risk.Currency}): max order {Format(risk.MaxOrderNotional)} · max gross {Format(risk.MaxAccountGrossNotional)} · per-order stop risk incl. fees {Format(risk.MaxStopRisk)} · account stop budget {accountRisk} · max daily loss {Format(risk.MaxDailyLoss)} · min available funds {Format(risk.MinimumAvailableFunds)} · slots {risk.MaxPositionSlots} · entry distance {Format(risk.MaxEntryDistancePercent)}% · fee/unit/side {Format(risk.EstimatedFeePerUnitPerSide)} · quote/account age {Seconds(risk.MaxQuoteAge)}/{Seconds(risk.MaxAccountAge)} s.");
        }
        var filters=AutoTradeSelection.RuleThresholds;
        // The thresholds use the invariant format "0.###", which gives at most three decimals with
        // trailing zeros dropped. For example, 2 prints "2" and 1.25 prints "1.25".
        due.Add($"Implemented filter boundaries (autotrade-selection-v1): mean positive-bar interval ≤{filters.MaximumMeanPositiveBarIntervalSeconds.ToString("0.###",CultureInfo.InvariantCulture)} s; completed-minute volume ×{filters.LastCompletedMinuteVolumeMultiplier.ToString("0.###",CultureInfo.InvariantCulture)} must exceed native notional / last price; mean positive-bar volume × last price must exceed native notional ×{filters.MinimumMeanPositiveBarNotionalMultiplier.ToString("0.###",CultureInfo.InvariantCulture)}; shortability requires available shares ≥ calculated quantity (and >0), otherwise ratio >{filters.MinimumShortableRatioExclusive.ToString("0.###",CultureInfo.InvariantCulture)}.");

        // RankEligible's order is taken as the numeric market rank, and element 0 is reported as
        // the numeric leader.
        var eligible=AutoTradeSelection.RankEligible(auto.Candidates).ToArray();
        // This is a diagnostic that sorts the invariant text of the relative strength descending
        // by ordinal comparison. Missing values become "" and sort last, and ties fall back to the
        // stable key ascending. For example, "9.5" sorts above "10.2" because '9' > '1', even
        // though 10.2 is numerically larger.
        var symbolRanked=eligible.OrderByDescending(candidate=>candidate.Input.RelativeStrength?.ToString(CultureInfo.InvariantCulture)??"",StringComparer.Ordinal).ThenBy(candidate=>candidate.Input.Instrument.StableKey,StringComparer.Ordinal).ToArray();
        // Gives the 1-based text rank per key, case-insensitively. Eligible keys must be unique
        // ignoring case, or ToDictionary throws.
        var stringRankByKey=symbolRanked.Select((candidate,index)=>(candidate.Input.Instrument.StableKey,index+1)).ToDictionary(item=>item.StableKey,item=>item.Item2,StringComparer.OrdinalIgnoreCase);
        // Shown only when at least one candidate is eligible; it names both leaders but does not
        // affect the selection.
        if(eligible.Length>0) due.Add($"Ranking comparison (diagnostic only): current numeric leader {eligible[0].Input.Instrument.DisplaySymbol}; invariant string-sort approximation {symbolRanked[0].Input.Instrument.DisplaySymbol}. The legacy WinForms ranking sorted the Day Trend value text; its culture and tie order are not recorded here. This comparison cannot change the selected candidate.");
        if(decision.AccountSelection is {} account)
        {
            // The evaluated list reflects the account check walking the ranked candidates until
            // the first admissible one.
            due.Add($"Account-selected candidate: {account.SelectedCandidateKey ?? "none"} · checked {account.EvaluatedCandidates.Count} ranked candidate(s), stopping at the first admissible one.");
            // Covers at most the first 100 eligible candidates. An unevaluated candidate reads
            // "not evaluated" when nothing was selected, otherwise as skipped after an earlier
            // admissible one. Refusal reasons are joined with " | ". The ACCOUNT SELECTED mark
            // takes precedence over MARKET LEADER. The text-rank lookup succeeds because both
            // collections come from the same eligible set.
            var visible=eligible.Take(100).Select((candidate,index)=>{var key=candidate.Input.Instrument.StableKey;var evaluated=account.EvaluatedCandidates.FirstOrDefault(item=>item.InstrumentKey.Equals(key,StringComparison.OrdinalIgnoreCase));var outcome=evaluated is null?account.SelectedCandidateKey is null?"not evaluated":"not evaluated after an earlier admissible candidate":evaluated.Allowed?"account admissible":"account refused: "+string.Join(" | ",evaluated.Reasons);var mark=key.Equals(account.SelectedCandidateKey,StringComparison.OrdinalIgnoreCase)?" · ACCOUNT SELECTED":key.Equals(auto.CandidateKey,StringComparison.OrdinalIgnoreCase)?" · MARKET LEADER":"";return $"#{index+1} / text≈#{stringRankByKey[key]} {candidate.Input.Instrument.DisplaySymbol} · relative strength {candidate.Input.RelativeStrength?.ToString("0.000000",CultureInfo.InvariantCulture)??"n/a"} · quantity {candidate.Quantity} · {outcome}{mark}"+AccountStopRiskDisplay.Summary(evaluated?.Risk?.AccountStopRisk);});
            due.Add("Account admission follows the numeric market rank (text≈ is an invariant string-sort diagnostic); it does not change the market signal:\n"+string.Join("\n",visible));
            // Signals that the list above was truncated at 100.
            if(eligible.Length>100) due.Add($"Showing 100 of {eligible.Length} market-eligible candidates; the recording and export retain full evidence.");
        }
        else
        {
            // Without an account selection, only the plain market ranking is listed, with the
            // leader marked.
            due.Add("Legacy observation method: the market leader alone is checked against the account; lower-ranked candidates are not substituted.");
            due.Add("Market ranking (numeric relative strength descending, stable instrument key as tie-break):\n"+string.Join("\n",eligible.Take(100).Select((candidate,index)=>$"#{index+1} / text≈#{stringRankByKey[candidate.Input.Instrument.StableKey]} {candidate.Input.Instrument.DisplaySymbol} · relative strength {candidate.Input.RelativeStrength?.ToString("0.000000",CultureInfo.InvariantCulture)??"n/a"} · quantity {candidate.Quantity}" + (candidate.Input.Instrument.StableKey.Equals(auto.CandidateKey,StringComparison.OrdinalIgnoreCase)?" · MARKET LEADER":""))));
        }
        // A candidate counts as excluded when it has at least one exclusion. Excluded candidates
        // are ordered by stable key ordinally, independent of rank, and only the first 100 are
        // shown in detail.
        var excluded=auto.Candidates.Where(candidate=>candidate.Exclusions.Count!=0).OrderBy(candidate=>candidate.Input.Instrument.StableKey,StringComparer.Ordinal).ToArray();
        if(excluded.Length>0) due.Add("Market exclusions and observed evidence (first 100):\n"+string.Join("\n",excluded.Take(100).Select(DescribeAutoTradeCandidateEvidence)));
        if(excluded.Length>100) due.Add($"Showing 100 of {excluded.Length} market-excluded candidates.");
        // A blank or whitespace Activity marks an industry-level row. Otherwise the row prints as
        // "industry / activity". A missing change percent prints "not observed".
        if(auto.Groups.Count>0)due.Add("Industry/activity group ranks (direction is relative rank, not return sign; industry averages equally weight activity averages):\n"+string.Join("\n",auto.Groups.Take(100).Select(group=>$"{group.Currency} · {(string.IsNullOrWhiteSpace(group.Activity)?"industry":"activity")} {group.Industry}{(string.IsNullOrWhiteSpace(group.Activity)?"":" / "+group.Activity)} · changePercent={group.ChangePercent?.ToString("0.0000",CultureInfo.InvariantCulture)??"not observed"} · observed/rows={group.ObservedStocks}/{group.TotalStocks} · direction={group.Direction}")));
        if(auto.Groups.Count>100)due.Add($"Showing 100 of {auto.Groups.Count} group rows.");
        return string.Join("\n",due);
    }
    /// <summary>
    /// Formats one excluded candidate: the first line holds the symbol and its exclusions, and an
    /// indented second line holds the raw input and liquidity evidence.
    /// </summary>
    private static string DescribeAutoTradeCandidateEvidence(AutoTradeCandidateDecision candidate)
    {
        var i=candidate.Input; var l=i.Liquidity;
        // Uses the invariant N0 format, so 12345 prints as "12,345"; a null value prints "not
        // observed".
        var shortableShares = i.ShortableShares is {} shares ? $"{shares.ToString("N0",CultureInfo.InvariantCulture)}" : "not observed";
        return $"{i.Instrument.DisplaySymbol} · {string.Join(", ", candidate.Exclusions)}\n"
          +$"  enabled={i.Enabled} fresh={i.Fresh} haltAllowed={i.HaltAllowed} occupied={i.Occupied} · "
          +$"currency={i.Instrument.Currency} last/bid/ask={Format(i.LastPrice)}/{Format(i.Bid)}/{Format(i.Ask)} · "
          +$"relativeStrength={Format(i.RelativeStrength)} recentHigh/Low={i.RecentHigh}/{i.RecentLow} · "
          +$"industry/activity={i.IndustryDirection}/{i.ActivityDirection} · "
          +$"positiveBars={l.PositiveBarCount} meanBarVolume={Format(l.MeanPositiveBarVolume)} "
          +$"meanBarIntervalSec={Format(l.MeanPositiveBarIntervalSeconds)} lastCompletedMinuteVolume={Format(l.LastCompletedMinuteVolume)} · "
          +$"lastPositiveBar={MaybeStamp(l.LastPositiveBarUtc)} completedMinute={MaybeStamp(l.CompletedMinuteUtc)} · "
          +$"shortable={Format(i.Shortable)} shortableShares={shortableShares}";
    }
    /// <summary>
    /// Null timestamps print "not observed" instead of being passed to Stamp.
    /// </summary>
    private static string MaybeStamp(DateTimeOffset? time)=> time is {} value ? Stamp(value) : "not observed";
    /// <summary>
    /// The order of checks is: read the profile settings, require an account string to be selected,
    /// capture the account context, then require a Connected session. Each failure throws
    /// InvalidOperationException with a message meant for the user.
    /// </summary>
    private StrategyObservationConfiguration ReadConfiguration()
    {
        var profileSettings=ReadProfileSettings(); var account=AccountInput.SelectedItem as string ?? throw new InvalidOperationException("Choose an account announced by the connected broker."); var context=_controller.CaptureAccount(); if(context.Session.State!=BrokerConnectionState.Connected) throw new InvalidOperationException("Connect IB before starting an observation.");
        return profileSettings.Bind(account,BrokerConnectionIdentity.From(context.Session));
    }
}
