/*
 * Builds the multi-line diagnostic text for an automated-trade decision, and reads the
 * configuration an observation starts with. DescribeAutoTrade collects localized lines in a list:
 * the market inputs, then the applied settings and account limits when a configuration is given,
 * the selection thresholds, the candidate ranking, exclusions and group rows. It joins them with
 * newlines. Ranked candidates go through the selection service twice: once in its own order and
 * once in a lexical order, so both leaders can be compared. Long lists are capped at 20 or 100
 * rows, with a note giving the full count. ReadConfiguration needs a selected account and a
 * connected session before it binds the profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class StrategyObservationWindow : Window
{
    /// <summary>
    /// Returns a single string of lines joined by "\n". A null configuration skips the settings,
    /// bracket and account-limit sections, but the thresholds, ranking, exclusions and groups still
    /// appear.
    /// </summary>
    private static string DescribeAutoTrade(TALRIVO.Domain.AutoTradeDecision auto,
        TALRIVO.Domain.StrategyObservationDecision decision,
        TALRIVO.Domain.StrategyObservationConfiguration? configuration)
    {
        // The header line is always present. Relative strength is printed with six decimals in the
        // invariant culture, and missing key, currency or strength values fall back to localized
        // placeholders.
        var lines = new List<string>
        {
            Loc.Format("Trade_CS_AutoTrade_0_Market_inputs_relativeStrength_1_l_d6d1fb",
                TradingLocalization.Display(auto.Reason),
                auto.MarketRelativeStrength?.ToString("0.000000",
                    System.Globalization.CultureInfo.InvariantCulture) ?? Loc.Text("Trade_CS_not_observed_858b88"),
                Format(auto.MarketLast),
                Format(auto.MarketOpen),
                auto.CandidateKey ?? Loc.Text("Trade_CS_none_71f8e7"),
                auto.Currency ?? Loc.Text("Trade_CS_unknown_50d8b4"),
                Direction(auto.Direction))
        };
        if (configuration is not null)
        {
            var parameters = configuration.Signals;
            var autoTrade = parameters.AutoTrade;
            // Grouping by stable key, ignoring case, lets ToDictionary accept candidates whose
            // keys differ only in case; the first candidate's display symbol wins. For example,
            // "abc" and "ABC" collapse to one entry.
            var symbolsByKey = auto.Candidates
                .GroupBy(candidate => candidate.Input.Instrument.StableKey,
                    StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key,
                    group => group.First().Input.Instrument.DisplaySymbol,
                    StringComparer.OrdinalIgnoreCase);
            // Ordinal sorting keeps the allowlist order the same from run to run, whatever order
            // the configuration stores the keys in.
            var allowedKeys = autoTrade.EnabledInstrumentKeys
                .OrderBy(key => key, StringComparer.Ordinal)
                .ToArray();
            // Prove the exact terms used by the pure scanner; no cached account
            // boundary, market status, or identity is substituted.
            var allowedDisplay = allowedKeys.Take(20)
                .Select(key => symbolsByKey.TryGetValue(key, out var symbol)
                    ? symbol + " [" + key + "]"
                    : key)
                .ToArray();
            // Only a value equal to false is shown as disabled; any other value reads as enabled.
            // The count uses every enabled key, not just the 20 listed below.
            lines.Add(Loc.Format("Trade_CS_Applied_settings_strategy_0_allowed_instrument_a94abd",
                autoTrade.StrategyEnabled == false
                    ? Loc.Text("Trade_CS_disabled_07596f")
                    : Loc.Text("Trade_CS_enabled_3ea3f9"),
                autoTrade.EnabledInstrumentKeys.Length,
                Format(autoTrade.NativePositionNotional),
                Seconds(autoTrade.MinimumEntryInterval),
                Seconds(autoTrade.ExtremeLifetime),
                Seconds(autoTrade.MaximumTrendAge),
                parameters.TradingTimeZoneId)
                + Loc.Format("Trade_CS_EUR_entry_0_1_liquidation_2_USD_entry_3_4_liqu_20a07e",
                    TimeLabel(autoTrade.EuroEntryStart), TimeLabel(autoTrade.EuroEntryEnd),
                    TimeLabel(autoTrade.EuroLiquidation), TimeLabel(autoTrade.DollarEntryStart),
                    TimeLabel(autoTrade.DollarEntryEnd), TimeLabel(autoTrade.DollarLiquidation)));
            // The header reports min(length, 20) of the full length, so 35 keys read "first 20 of
            // 35" and add the retained-allowlist note. Keys that match a candidate show as "SYMBOL
            // [key]"; keys that match none show bare.
            lines.Add(Loc.Format("Trade_CS_Allowed_instrument_keys_first_0_of_1_fbda32",
                Math.Min(allowedKeys.Length, 20), allowedKeys.Length)
                + (allowedKeys.Length == 0
                    ? Loc.Text("Trade_CS_none_71f8e7")
                    : string.Join("\n", allowedDisplay))
                + (allowedKeys.Length > 20
                    ? Loc.Text("Trade_CS_Full_allowlist_is_retained_in_the_verified_rep_0ffb07") : ""));
            // Unit-specific attach limits are parameters, not account evidence
            // (a monetary stop otherwise refuses every Delta-unknown product).
            var bracketUnit = parameters.ProtectionUnit == TALRIVO.Domain.BacktestProtectionUnit.Currency
                ? Loc.Format("Trade_CS_stop_target_0_1_per_position_in_native_currenc_d6b470",
                    Format(parameters.StopAmount), Format(parameters.TargetAmount))
                : Loc.Format("Trade_CS_stop_target_0_1_price_points_b1e741",
                    Format(parameters.StopPoints), Format(parameters.TargetPoints));
            // The bracket text depends on ProtectionUnit. Currency shows StopAmount/TargetAmount
            // per position, and every other unit shows StopPoints/TargetPoints as price points.
            lines.Add(Loc.Format("Trade_CS_Applied_bracket_settings_0_1_trailing_stop_2_e_fa2e74",
                parameters.ProtectionUnit, bracketUnit, parameters.TrailingStop
                    ? Loc.Text("Trade_CS_enabled_3ea3f9")
                    : Loc.Text("Trade_CS_disabled_07596f"), Seconds(parameters.EntryTimeout)));
            var risk = configuration.Risk;
            // MaxAccountStopRisk is optional; when it has no value, the line shows "not
            // configured" instead of a number.
            var maxAccountStopRisk = risk.MaxAccountStopRisk is { } accountStopRisk
                ? Format(accountStopRisk)
                : Loc.Text("Trade_CS_not_configured_67f214");
            lines.Add(Loc.Format(
                "Trade_CS_Captured_account_limits_0_max_order_1_max_gros_edfb5a",
                risk.Currency, Format(risk.MaxOrderNotional), Format(risk.MaxAccountGrossNotional),
                Format(risk.MaxStopRisk), maxAccountStopRisk, Format(risk.MaxDailyLoss),
                Format(risk.MinimumAvailableFunds), risk.MaxPositionSlots,
                Format(risk.MaxEntryDistancePercent), Format(risk.EstimatedFeePerUnitPerSide),
                Seconds(risk.MaxQuoteAge), Seconds(risk.MaxAccountAge)));
        }
        // The thresholds come from the service's static RuleThresholds, so they print whether or
        // not a configuration exists. The "0.###" format drops trailing zeros and rounds to three
        // decimals: 2 prints "2" and 0.12345 prints "0.123".
        var selectionRules = TALRIVO.Application.Services.AutoTradeSelection.RuleThresholds;
        lines.Add(Loc.Format("Trade_CS_Implemented_filter_boundaries_0_mean_positive__befc3e",
            "autotrade-selection-v1",
            selectionRules.MaximumMeanPositiveBarIntervalSeconds
                .ToString("0.###", System.Globalization.CultureInfo.InvariantCulture),
            selectionRules.LastCompletedMinuteVolumeMultiplier
                .ToString("0.###", System.Globalization.CultureInfo.InvariantCulture),
            selectionRules.MinimumMeanPositiveBarNotionalMultiplier
                .ToString("0.###", System.Globalization.CultureInfo.InvariantCulture),
            selectionRules.MinimumShortableRatioExclusive
                .ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)));
        // This order, as returned by RankEligible, is the primary ranking: it sets the first row
        // number and the primary leader.
        var candidates = TALRIVO.Application.Services.AutoTradeSelection
            .RankEligible(auto.Candidates).ToArray();
        // This second ordering sorts the text of relative strength, not its value, descending by
        // ordinal comparison, with ties broken by key. "9.5" therefore ranks above "10.2", and a
        // null strength becomes "" and falls to the end.
        var ranked = candidates
            .OrderByDescending(candidate => candidate.Input.RelativeStrength?
                .ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "", StringComparer.Ordinal)
            .ThenBy(candidate => candidate.Input.Instrument.StableKey, StringComparer.Ordinal)
            .ToArray();
        // Maps each key to its 1-based position in the lexical order, shown as each row's second
        // number. Keys must be unique ignoring case, or ToDictionary throws.
        var stringRankByKey = ranked.Select((candidate, index) =>
                (candidate.Input.Instrument.StableKey, Rank: index + 1))
            .ToDictionary(item => item.StableKey, item => item.Rank,
                StringComparer.OrdinalIgnoreCase);
        // The guard is needed because indexing [0] on an empty array would throw.
        if (candidates.Length > 0)
        {
            // The primary leader is the service's first candidate, while the string leader is
            // first in the lexical order; printing both exposes where the two orderings disagree.
            var primaryLeader = candidates[0].Input.Instrument.DisplaySymbol;
            var stringLeader = ranked[0].Input.Instrument.DisplaySymbol;
            lines.Add(Loc.Format("Trade_CS_Ranking_comparison_diagnostic_only_current_num_c83d44",
                primaryLeader, stringLeader));
        }
        // With account-selection evidence, rows show each candidate's admission outcome; without
        // it, the legacy branch lists the market ranking alone.
        if (decision.AccountSelection is { } accountSelection)
        {
            lines.Add(Loc.Format("Trade_CS_Account_selected_candidate_0_checked_1_ranked__258090",
                accountSelection.SelectedCandidateKey ?? Loc.Text("Trade_CS_none_71f8e7"),
                accountSelection.EvaluatedCandidates.Count));
            // At most 100 rows; index + 1 is the position in the primary order.
            var accountRankRows = candidates.Take(100).Select((candidate, index) =>
            {
                var key = candidate.Input.Instrument.StableKey;
                // Looks up the evaluation case-insensitively and takes the first match. The result
                // is null for a candidate the account check never reached.
                var admission = accountSelection.EvaluatedCandidates.FirstOrDefault(item =>
                    item.InstrumentKey.Equals(key, StringComparison.OrdinalIgnoreCase));
                // An unevaluated candidate reads "not evaluated" when nothing was selected, and
                // "after an earlier admissible candidate" otherwise. A refusal appends its reasons
                // joined by " | ".
                var outcome = admission is null
                    ? accountSelection.SelectedCandidateKey is null
                        ? Loc.Text("Trade_CS_not_evaluated_4bb5e3")
                        : Loc.Text("Trade_CS_not_evaluated_after_an_earlier_admissible_cand_75af7e")
                    : admission.Allowed
                        ? Loc.Text("Trade_CS_account_admissible_18439f")
                        : Loc.Text("Trade_CS_account_refused_cc1543") +
                          TradingLocalization.Reasons(admission.Reasons, " | ");
                // The account-selected tag takes precedence over the market-leader tag when one
                // key matches both.
                var selected = key.Equals(accountSelection.SelectedCandidateKey,
                    StringComparison.OrdinalIgnoreCase)
                    ? Loc.Text("Trade_CS_ACCOUNT_SELECTED_533851")
                    : key.Equals(auto.CandidateKey, StringComparison.OrdinalIgnoreCase)
                        ? Loc.Text("Trade_CS_MARKET_LEADER_c0d845")
                        : "";
                // The stop-risk summary gets null when there is no admission or risk, leaving
                // AccountStopRiskDisplay to render that case.
                return Loc.Format("Trade_CS_0_text_1_2_relative_strength_3_quantity_4_5_6_5ccf4f",
                    index + 1, stringRankByKey[key], candidate.Input.Instrument.DisplaySymbol,
                    candidate.Input.RelativeStrength?.ToString("0.000000",
                        System.Globalization.CultureInfo.InvariantCulture)
                    ?? Loc.Text("Trade_CS_n_a_50f013"), candidate.Quantity, outcome, selected)
                    + AccountStopRiskDisplay.Summary(admission?.Risk?.AccountStopRisk);
            });
            lines.Add(Loc.Text("Trade_CS_Account_admission_follows_the_numeric_market_r_e49c02")
                + string.Join("\n", accountRankRows));
            // The note appears only when rows were cut at 100, giving the full eligible count.
            if (candidates.Length > 100)
                lines.Add(Loc.Format("Trade_CS_Showing_100_of_0_market_eligible_candidates_th_e5cb80",
                    candidates.Length));
        }
        else
        {
            // The legacy branch tags only the market leader, since there is no per-candidate
            // account outcome.
            lines.Add(Loc.Text("Trade_CS_Legacy_observation_method_the_market_leader_al_405837"));
            lines.Add(Loc.Text("Trade_CS_Market_ranking_numeric_relative_strength_desce_9c87c8")
                + string.Join("\n", candidates.Take(100).Select((candidate, index) => Loc.Format("Trade_CS_0_text_1_2_relative_strength_3_quantity_4_18149e",
                    index + 1, stringRankByKey[candidate.Input.Instrument.StableKey],
                    candidate.Input.Instrument.DisplaySymbol,
                    candidate.Input.RelativeStrength?.ToString("0.000000",
                        System.Globalization.CultureInfo.InvariantCulture)
                    ?? Loc.Text("Trade_CS_n_a_50f013"), candidate.Quantity)
                    + (candidate.Input.Instrument.StableKey.Equals(auto.CandidateKey,
                        StringComparison.OrdinalIgnoreCase) ? Loc.Text("Trade_CS_MARKET_LEADER_c0d845") : ""))));
        }
        // Draws from all candidates, not only eligible ones; any candidate with at least one
        // exclusion is listed, ordinal by key.
        var excluded = auto.Candidates.Where(candidate => candidate.Exclusions.Count > 0)
            .OrderBy(candidate => candidate.Input.Instrument.StableKey, StringComparer.Ordinal)
            .ToArray();
        if (excluded.Length > 0)
            lines.Add(Loc.Text("Trade_CS_Market_exclusions_and_observed_evidence_first__c4c40f")
                + string.Join("\n", excluded.Take(100).Select(DescribeAutoTradeCandidateEvidence)));
        if (excluded.Length > 100)
            lines.Add(Loc.Format("Trade_CS_Showing_100_of_0_market_excluded_candidates_a95e39",
                excluded.Length));
        // A group with a blank Activity is labelled as an industry; otherwise it is labelled as an
        // activity and " / Activity" follows the industry. Change percent prints with four
        // decimals or "not observed".
        if (auto.Groups.Count > 0)
            lines.Add(Loc.Text("Trade_CS_Industry_activity_group_ranks_direction_is_rel_69c853")
                + string.Join("\n", auto.Groups.Take(100).Select(group =>
                    $"{group.Currency} · {(string.IsNullOrWhiteSpace(group.Activity) ? Loc.Text("Trade_CS_industry_198433") : Loc.Text("Trade_CS_activity_0bf417"))} {group.Industry}"
                    + (string.IsNullOrWhiteSpace(group.Activity) ? "" : " / " + group.Activity)
                    + Loc.Format("Trade_CS_changePercent_0_8c64f6",
                        group.ChangePercent?.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture)
                            ?? Loc.Text("Trade_CS_not_observed_858b88"))
                    + Loc.Format("Trade_CS_observed_rows_0_1_direction_2_d8577a", group.ObservedStocks, group.TotalStocks,
                        group.Direction))));
        if (auto.Groups.Count > 100)
            lines.Add(Loc.Format("Trade_CS_Showing_100_of_0_group_rows_b4dac4", auto.Groups.Count));
        // Sections are themselves joined with "\n", so the result is a flat newline-separated
        // block.
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Renders one excluded candidate: symbol and comma-separated exclusions on the first line,
    /// then the observed inputs and liquidity figures after a newline.
    /// </summary>
    private static string DescribeAutoTradeCandidateEvidence(TALRIVO.Domain.AutoTradeCandidateDecision candidate)
    {
        var input = candidate.Input;
        var liquidity = input.Liquidity;
        // "N0" in the invariant culture groups thousands, so 1234567 prints "1,234,567"; a missing
        // count prints "not observed".
        var shortableShares = input.ShortableShares?.ToString("N0",
            System.Globalization.CultureInfo.InvariantCulture)
            ?? Loc.Text("Trade_CS_not_observed_858b88");
        return input.Instrument.DisplaySymbol + " · " + string.Join(", ", candidate.Exclusions)
            + "\n" + Loc.Format("Trade_CS_enabled_0_fresh_1_haltAllowed_2_occupied_3_90fccd", input.Enabled, input.Fresh, input.HaltAllowed, input.Occupied)
            + Loc.Format("Trade_CS_currency_0_last_bid_ask_1_2_3_b2b373", input.Instrument.Currency, Format(input.LastPrice),
                Format(input.Bid), Format(input.Ask))
            + Loc.Format("Trade_CS_relativeStrength_0_recentHigh_Low_1_2_0e2dc7", Format(input.RelativeStrength),
                input.RecentHigh, input.RecentLow)
            + Loc.Format("Trade_CS_industry_activity_0_1_4a8830", input.IndustryDirection, input.ActivityDirection)
            + Loc.Format("Trade_CS_positiveBars_0_meanBarVolume_1_79aa04",
                liquidity.PositiveBarCount, Format(liquidity.MeanPositiveBarVolume))
            + Loc.Format("Trade_CS_meanBarIntervalSec_0_lastCompletedMinuteVolume_569464",
                Format(liquidity.MeanPositiveBarIntervalSeconds),
                Format(liquidity.LastCompletedMinuteVolume))
            + Loc.Format("Trade_CS_lastPositiveBar_0_completedMinute_1_e26f63",
                MaybeStamp(liquidity.LastPositiveBarUtc), MaybeStamp(liquidity.CompletedMinuteUtc))
            + Loc.Format("Trade_CS_shortable_0_shortableShares_1_2ae941",
                Format(input.Shortable), shortableShares);
    }

    /// <summary>
    /// Formats an optional timestamp with Stamp, or the "not observed" text when it has no value.
    /// </summary>
    private static string MaybeStamp(DateTimeOffset? time) => time is { } observed ? Stamp(observed)
        : Loc.Text("Trade_CS_not_observed_858b88");

    /// <summary>
    /// The profile is read before the account check. The selected item must be a string, or
    /// InvalidOperationException asks the user to choose an account.
    /// </summary>
    private TALRIVO.Domain.StrategyObservationConfiguration ReadConfiguration()
    {
        var profile = ReadProfileSettings();
        var account = AccountInput.SelectedItem as string
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_an_account_announced_by_the_connected_b_9f2c16"));
        // A new account read consolidates the differently ordered API members
        // into one point-in-time owner check before the account enters the claim.
        var context = _controller.CaptureAccount();
        // Connection state is checked on the captured context, so the identity bound below comes
        // from the same snapshot that passed this check.
        if (context.Session.State != TALRIVO.Domain.BrokerConnectionState.Connected)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Connect_IB_before_starting_an_observation_d8b25c"));
        return profile.Bind(account, TALRIVO.Domain.BrokerConnectionIdentity.From(context.Session));
    }
}
