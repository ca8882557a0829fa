/*
 * Turns one recorded AutoTrade observation decision into display-ready text for the desktop view,
 * or null when the decision carries no AutoTrade data. Project unwraps a combined decision to its
 * AutoTrade member, orders the eligible candidates, sorts the excluded ones, works out which
 * instrument the account selected, and formats every summary field. Candidate, group and
 * instrument rows are built by local functions that capture the unwrapped member, its account
 * selection and the caller's price formatter. Whether an account selection was recorded decides
 * between two paths: the account-selection path and the leader-only path. The choice drives the
 * selected key, the ranking notice and each candidate's account result.
 */
using System.Globalization;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>Copy-ready, front-end projection of one persisted AutoTrade decision record.</summary>
public sealed record AutoTradeDecisionReadout(
    string Status,
    string Reason,
    string RecordedAt,
    string Market,
    string Leader,
    string Selected,
    string Proposal,
    string Risk,
    string Checks,
    string RankingNotice,
    int RankedCount,
    int ExcludedCount,
    int GroupCount,
    IReadOnlyList<AutoTradeCandidateReadout> Ranked,
    IReadOnlyList<AutoTradeCandidateReadout> Excluded,
    IReadOnlyList<AutoTradeGroupReadout> Groups)
{
    /// <summary>
    /// Caps each of the three row lists. The count fields still report the full totals, so 250
    /// ranked rows give RankedCount 250 but only ranks 1 to 100 as rows.
    /// </summary>
    public const int DisplayLimit = 100;

    /// <summary>
    /// Projects the product's shared AutoTrade selection method. Caller price formats are presentation data and never ranking inputs.
    /// </summary>
    public static AutoTradeDecisionReadout? Project(
        StrategyObservationDecision? decision,
        StrategyObservationConfiguration? configuration = null,
        Func<string, DeskPriceFormat?>? priceFormat = null)
    {
        // A combined decision is reduced to the first AutoTrade dispatch's own decision. If no
        // dispatch matches, member is null and the method returns null below.
        var member = decision?.Combined is { } combined
            ? combined.Dispatches.FirstOrDefault(dispatch => dispatch.Strategy == BacktestStrategy.AutoTrade)?.Decision
            : decision;
        var auto = member?.AutoTrade;
        if (auto is null) return null;
        // The ranked order comes from RankEligible unchanged. ToArray lets Length and Take read
        // the same materialised sequence.
        var ranked = AutoTradeSelection.RankEligible(auto.Candidates).ToArray();
        // A row counts as excluded when it has any exclusion at all, sorted by stable key with
        // ordinal comparison.
        var excluded = auto.Candidates.Where(row => row.Exclusions.Count > 0).OrderBy(row => row.Input.Instrument.StableKey, StringComparer.Ordinal).ToArray();
        // The null-forgiving operator holds because auto being non-null implies member is
        // non-null.
        var selection = member!.AccountSelection;
        // With an account selection, its key is used even when null, meaning nothing was admitted.
        // Without one, which is the leader-only path, the draft's instrument counts as selected
        // only when the disposition is Eligible.
        var selectedKey = selection?.SelectedCandidateKey ?? (selection is null && member.Disposition == StrategyObservationDisposition.Eligible ? member.Draft?.Instrument.StableKey : null);
        var proposalStatus = member.Disposition switch
        {
            StrategyObservationDisposition.Eligible => "Proposal passed recorded checks",
            StrategyObservationDisposition.Rejected => "Proposal rejected by recorded checks",
            StrategyObservationDisposition.Disabled => "New proposals disabled",
            _ => "No entry proposal"
        };
        var draft = member.Draft;
        var proposal = draft is null
            ? "No bracket proposal recorded."
            : $"{draft.Direction} {Number(draft.Quantity)} {draft.Instrument.DisplaySymbol} · {draft.Instrument.Currency}\n" +
              $"Entry {Price(draft.Instrument.StableKey, draft.EntryLimit)} · Stop {Price(draft.Instrument.StableKey, draft.StopPrice)} · Target {Price(draft.Instrument.StableKey, draft.TargetPrice)}\n" +
              (draft.TrailingAmount is { } trailingAmount ? $"Trailing distance {Price(draft.Instrument.StableKey, trailingAmount)} · " : "") +
              $"Entry expires {Stamp(draft.GoodTillUtc)}";
        // Recorded reasons win. Otherwise Eligible gets the pass text, and any other disposition
        // gets the no-reason text.
        var checks = member.Reasons.Count > 0 ? string.Join("\n", member.Reasons) : member.Disposition == StrategyObservationDisposition.Eligible ? "Passed its captured checks. Observation alone does not transmit an order." : "No additional account check reason recorded.";
        // The Status field carries the disposition text, while the Market field receives
        // marketCue.
        var market = proposalStatus;
        var decisionReason = ReasonText(auto.Reason);
        var recorded = $"Recorded {Stamp(auto.AvailableAtUtc)} · event {auto.Sequence}";
        // EUR and USD get market prefixes, any other currency is shown as is, and null shows as
        // unavailable. The direction sign maps positive to BUY, negative to SELL, and zero to no
        // direction.
        var marketCue = $"{(auto.Currency == "EUR" ? "FR / EUR" : auto.Currency == "USD" ? "US / USD" : auto.Currency ?? "Market unavailable")} · {(auto.Direction > 0 ? "BUY" : auto.Direction < 0 ? "SELL" : "No direction")}\n" +
                            $"Market last / open {Number(auto.MarketLast)} / {Number(auto.MarketOpen)} · relative strength {Number(auto.MarketRelativeStrength)}";
        var leader = $"Market leader: {Instrument(auto.CandidateKey)}";
        var selected = $"Account selected: {Instrument(selectedKey)}";
        var proposalReadout = proposal;
        // The currency comes from the configuration's risk settings, so a null configuration
        // yields placeholder text instead.
        var risk = member.Risk is { } risk_
            ? $"Recorded order notional {Number(risk_.OrderNotional)} · stop risk + fees {Number(risk_.StopRisk)} · account gross after {Number(risk_.GrossNotionalAfter)} {configuration?.Risk.Currency ?? "(risk currency unavailable)"}."
            : "No account risk assessment recorded.";
        // The ranking notice is chosen by whether an account selection was recorded, matching the
        // two paths used for selectedKey.
        return new AutoTradeDecisionReadout(
            market,
            decisionReason,
            recorded,
            marketCue,
            leader,
            selected,
            proposalReadout,
            risk,
            checks,
            selection is null
                ? "Leader-only account method · lower-ranked candidates are not substituted. Market rank is numeric descending, then stable instrument key."
                : "Market rank: numeric relative strength descending, then stable instrument key. Account admission stops at the first admissible candidate.",
            ranked.Length,
            excluded.Length,
            auto.Groups.Count,
            ranked.Take(DisplayLimit).Select((row, index) => Candidate(row, index + 1, false)).ToArray(),
            excluded.Take(DisplayLimit).Select(row => Candidate(row, null, true)).ToArray(),
            auto.Groups.Take(DisplayLimit).Select(group => new AutoTradeGroupReadout(
                $"{group.Currency} · {group.Industry}" + (string.IsNullOrWhiteSpace(group.Activity) ? " · industry" : $" / {group.Activity}"),
                Number(group.ChangePercent),
                $"{group.ObservedStocks} / {group.TotalStocks}",
                group.Direction.ToString())).ToArray());

        // The rank is 1-based for ranked rows and null for excluded rows. isExcluded chooses
        // exclusion wording over account wording.
        AutoTradeCandidateReadout Candidate(AutoTradeCandidateDecision row, int? rank, bool isExcluded)
        {
            var input = row.Input;
            // This is null when there is no selection or when this instrument was never
            // account-evaluated. Keys match case-insensitively.
            var evaluated = selection?.EvaluatedCandidates.FirstOrDefault(item => Same(item.InstrumentKey, input.Instrument.StableKey));
            var isLeader = Same(input.Instrument.StableKey, auto.CandidateKey);
            var isSelected = Same(input.Instrument.StableKey, selectedKey);
            // Precedence runs as follows: market exclusion, then the recorded evaluation, then the
            // selection path's unevaluated cases, then the leader-only path. On the leader-only
            // path, only the leader is judged from member.Risk, and it is admissible only when the
            // risk is allowed and no reasons exist.
            var accountResult = isExcluded ? "Excluded by market filters" : evaluated is not null ? evaluated.Allowed ? "Account admissible" : "Account refused" : selection is not null ? selection.SelectedCandidateKey is not null ? "Not evaluated after selection" : "Not evaluated" : isLeader ? member.Risk is null ? "Account check unavailable" : member.Risk.Allowed && member.Reasons.Count == 0 ? "Account admissible" : "Account refused" : "Not evaluated · leader-only method";
            // Excluded rows join exclusion texts with " · ". Evaluated rows, and the leader on the
            // leader-only path, merge decision and risk reasons, drop exact duplicates and join
            // them with newlines. All others get an empty string.
            var reasons = isExcluded ? string.Join(" · ", row.Exclusions.Select(ExclusionText)) : evaluated is not null ? string.Join("\n", evaluated.Reasons.Concat(evaluated.Risk?.Reasons ?? []).Distinct()) : selection is null && isLeader ? string.Join("\n", member.Reasons.Concat(member.Risk?.Reasons ?? []).Distinct()) : "";
            // The separator appears only when both badges apply, giving "MARKET LEADER · ACCOUNT
            // SELECTED".
            var badges = (isLeader ? "MARKET LEADER" : "") + (isLeader && isSelected ? " · " : "") + (isSelected ? "ACCOUNT SELECTED" : "");
            // Only rows evaluated by the account method pass a stop-risk value to Describe. All
            // others pass null.
            var detail = $"{input.Instrument.DisplaySymbol} · {input.Instrument.StableKey} · {input.Instrument.Currency}\n{accountResult}" +
                (reasons.Length > 0 ? "\n" + reasons : "") +
                $"\nCaptured last / bid / ask {Price(input.Instrument.StableKey, input.LastPrice)} / {Price(input.Instrument.StableKey, input.Bid)} / {Price(input.Instrument.StableKey, input.Ask)} · quantity {Number(row.Quantity)}\n" +
                $"Industry {input.IndustryDirection} · Activity {input.ActivityDirection} · Recent high / low {input.RecentHigh} / {input.RecentLow}\n" +
                $"Enabled {input.Enabled} · Fresh {input.Fresh} · Halt allowed {input.HaltAllowed} · Occupied {input.Occupied}\n" +
                $"Positive 5-second bars {input.Liquidity.PositiveBarCount} · mean volume {Number(input.Liquidity.MeanPositiveBarVolume)} · mean interval {Number(input.Liquidity.MeanPositiveBarIntervalSeconds)} s\n" +
                $"Completed-minute volume {Number(input.Liquidity.LastCompletedMinuteVolume)} · shortable shares {input.ShortableShares?.ToString(CultureInfo.InvariantCulture) ?? "not observed"} · ratio {Number(input.Shortable)}" +
                AccountStopRiskDisplay.Describe(evaluated?.Risk?.AccountStopRisk);
            // Excluded rows display an em dash in place of a rank.
            return new AutoTradeCandidateReadout(
                rank?.ToString(CultureInfo.InvariantCulture) ?? "—",
                input.Instrument.DisplaySymbol,
                input.Instrument.Currency,
                Number(input.RelativeStrength),
                Number(row.Quantity),
                accountResult,
                badges,
                reasons,
                detail);
        }

        // Resolves a key to a display symbol. A null key gives "none", then the draft's instrument
        // is tried, then a single matching candidate. Zero or several matches fall back to the raw
        // key.
        string Instrument(string? key)
        {
            if (key is null) return "none";
            if (draft?.Instrument is { } target && Same(target.StableKey, key)) return target.DisplaySymbol;
            // The back end retains rich instrument identity for every ranked row. Prefer that immutable observation over a display title resolved from a different form-state Contract.
            var ranked = auto.Candidates.Where(row => Same(row.Input.Instrument.StableKey, key)).ToArray();
            return ranked.Length == 1 ? ranked[0].Input.Instrument.DisplaySymbol : key;
        }

        // Uses the caller's per-key formatter with an em dash for a missing price. When there is
        // no formatter, or it yields null, this falls back to plain Number text.
        string? Price(string key, decimal? price) => priceFormat?.Invoke(key)?.Format(price, missing: "—") ?? Number(price);
    }

    /// <summary>
    /// A null other key never matches. Comparison is ordinal and case-insensitive.
    /// </summary>
    private static bool Same(string key, string? other) => other is not null && key.Equals(other, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Uses invariant culture with no grouping and no trailing zeros, so 12.500m gives "12.5", 0m
    /// gives "0", and null gives "not observed".
    /// </summary>
    private static string Number(decimal? value) => value?.ToString("0.############################", CultureInfo.InvariantCulture) ?? "not observed";

    /// <summary>
    /// Converts to UTC before formatting, so inputs with an offset print as the same UTC instant
    /// with millisecond precision.
    /// </summary>
    private static string Stamp(DateTimeOffset value) => value.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff 'UTC'", CultureInfo.InvariantCulture);

    /// <summary>
    /// Any reason not listed, including future enum values, falls through to the "no candidate"
    /// text.
    /// </summary>
    private static string ReasonText(AutoTradeDecisionReason reason) => reason switch
    {
        AutoTradeDecisionReason.SignalGenerated => "Market filters produced a candidate. Account admission is recorded separately.",
        AutoTradeDecisionReason.TradingDisabled => "New proposals were disabled for this event.",
        AutoTradeDecisionReason.AutoTradeDisabled => "AutoTrade was disabled for this event.",
        AutoTradeDecisionReason.SignalSourceUnavailable => "The market signal was unavailable.",
        AutoTradeDecisionReason.OutsideEntryWindow => "The event was outside configured entry hours.",
        AutoTradeDecisionReason.DailyLossLimitReached => "The recorded loss limit blocked entry.",
        AutoTradeDecisionReason.OrderRiskUnverifiable => "Risk valuation was unavailable.",
        AutoTradeDecisionReason.EntryCooldownActive => "The minimum entry interval had not elapsed.",
        AutoTradeDecisionReason.NoOpenSlot => "No free position slot was recorded.",
        _ => "No candidate passed the market filters."
    };

    /// <summary>
    /// Exclusions without a mapped phrase show their enum name.
    /// </summary>
    private static string ExclusionText(AutoTradeExclusion reason) => reason switch
    {
        AutoTradeExclusion.Disabled => "Instrument disabled",
        AutoTradeExclusion.WrongMarket => "Different market",
        AutoTradeExclusion.QuoteUnavailable => "Quote unavailable or stale",
        AutoTradeExclusion.HaltPolicy => "Halt state blocks entry",
        AutoTradeExclusion.NoExtremeBreakout => "No recent extreme",
        AutoTradeExclusion.ShortBorrowUnavailable => "Short unavailable",
        _ => reason.ToString()
    };
}
