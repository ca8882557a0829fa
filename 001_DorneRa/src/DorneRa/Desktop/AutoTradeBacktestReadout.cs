using System.Globalization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

/// <summary>
/// Read-only projection of one simulated AutoTrade decision for the replay window's evidence
/// panel: market cue, leader, the simulator's selection and bracket, and the ranked, excluded and
/// group rows the decision recorded.
/// </summary>
internal sealed record AutoTradeBacktestReadout(
    string Status,
    string Market,
    string Leader,
    string Selected,
    string Plan,
    string Method,
    int RankedCount,
    int ExcludedCount,
    int GroupCount,
    IReadOnlyList<AutoTradeCandidateReadout> Ranked,
    IReadOnlyList<AutoTradeCandidateReadout> Excluded,
    IReadOnlyList<AutoTradeGroupReadout> Groups)
{
    /// <summary>
    /// A null execution selection leaves Selected as a dash and every candidate unranked.
    /// </summary>
    public static AutoTradeBacktestReadout Project(
        AutoTradeDecision decision,
        BacktestConfiguration configuration,
        IReadOnlyList<SimulatedBracketPlan> plans,
        Func<string, DeskPriceFormat> priceFormat)
    {
        // Ranking is the shared selection method, so the shown order is the simulated order.
        var ranked = AutoTradeSelection.RankEligible(decision.Candidates).ToArray();
        // Any row with at least one exclusion is listed here. Sorting by the ordinal stable key
        // keeps the order fixed whatever order the decision recorded.
        var excluded = decision.Candidates.Where(row => row.Exclusions.Count > 0)
            .OrderBy(row => row.Input.Instrument.StableKey, StringComparer.Ordinal).ToArray();
        var selection = decision.ExecutionSelection;
        var selectedKey = selection?.SelectedKey;
        // The bracket this decision's event created, when the completed run published it.
        var plan = plans.FirstOrDefault(item => item.SignalSequence == decision.Sequence);
        // A zero direction shows a dash rather than BUY or SELL.
        var direction = decision.Direction > 0 ? "BUY" : decision.Direction < 0 ? "SELL" : "—";
        // The counts cover every row, while each list is cut to DisplayLimit, so a count can
        // exceed the rows shown. When an execution reason is set, it takes the place of the
        // decision reason in Status.
        return new AutoTradeBacktestReadout(
            ReplayLocalization.Choice(decision.ExecutionReason is { } execution ? execution : decision.Reason),
            $"{decision.Currency} · {direction} · {Number(decision.MarketLast)} / {Number(decision.MarketOpen)} · {Number(decision.MarketRelativeStrength)}",
            Symbol(decision.CandidateKey),
            Symbol(selectedKey),
            plan is null ? "—"
                : $"{plan.Id} · {Symbol(plan.InstrumentKey)} · {(plan.Direction > 0 ? "BUY" : "SELL")} {Number(plan.Quantity)} · " +
                  $"{Price(plan.InstrumentKey, plan.EntryLimit)} / {Price(plan.InstrumentKey, plan.StopPrice)} / {Price(plan.InstrumentKey, plan.TargetPrice)} · " +
                  $"{plan.ActiveAtUtc.UtcDateTime:HH:mm:ss.fff} → {plan.ExpiresAtUtc.UtcDateTime:HH:mm:ss.fff} UTC",
            configuration.AutoTradeAdmission is { } admission ? ReplayLocalization.Choice(admission) : "—",
            ranked.Length,
            excluded.Length,
            decision.Groups.Count,
            ranked.Take(AutoTradeDecisionReadout.DisplayLimit).Select(row => Candidate(row, false)).ToArray(),
            excluded.Take(AutoTradeDecisionReadout.DisplayLimit).Select(row => Candidate(row, true)).ToArray(),
            decision.Groups.Take(AutoTradeDecisionReadout.DisplayLimit).Select(group => new AutoTradeGroupReadout(
                $"{group.Currency} · {group.Industry}" + (string.IsNullOrWhiteSpace(group.Activity) ? "" : $" / {group.Activity}"),
                Number(group.ChangePercent),
                $"{group.ObservedStocks} / {group.TotalStocks}",
                group.Direction.ToString())).ToArray());

        AutoTradeCandidateReadout Candidate(AutoTradeCandidateDecision row, bool isExcluded)
        {
            var input = row.Input;
            var key = input.Instrument.StableKey;
            // This is matched case-insensitively by key. A row the simulator never evaluated gets
            // no rank and no admission line in its details.
            var evaluated = selection?.EvaluatedCandidates.FirstOrDefault(item => Same(item.InstrumentKey, key));
            // Exclusions win; otherwise the simulator's own admission of this row, if it got that far.
            var admission = isExcluded ? "" : evaluated is null ? "—" : evaluated.Admission.Reason.ToString();
            var reasons = string.Join(" · ", row.Exclusions.Select(exclusion => exclusion.ToString()));
            // A row can carry both markers, shown as LEADER · SELECTED.
            var markers = string.Join(" · ", new[] { Same(key, decision.CandidateKey) ? "LEADER" : "", Same(key, selectedKey) ? "SELECTED" : "" }
                .Where(marker => marker.Length > 0));
            var details = $"{input.Instrument.DisplaySymbol} · {key} · {input.Instrument.Currency}\n" +
                $"{Price(key, input.LastPrice)} / {Price(key, input.Bid)} / {Price(key, input.Ask)} · {Number(row.Quantity)}" +
                (evaluated is null ? "" : $"\n{evaluated.Admission.Reason} · {evaluated.Admission.RiskBefore.UsedSlots} → {evaluated.Admission.RiskAfter.UsedSlots} · " +
                    $"{ReplayWindow.Money(evaluated.Admission.RiskAfter.ReservedStopRisk)} / {ReplayWindow.Money(evaluated.Admission.RiskAfter.GrossExposure)}") +
                (reasons.Length > 0 ? "\n" + reasons : "");
            return new AutoTradeCandidateReadout(
                evaluated?.Rank.ToString(CultureInfo.InvariantCulture) ?? "—",
                input.Instrument.DisplaySymbol,
                input.Instrument.Currency,
                Number(input.RelativeStrength),
                Number(row.Quantity),
                admission,
                markers,
                reasons,
                details);
        }

        // A key that names no recorded candidate is shown as it is.
        string Symbol(string? key) => key is null ? "—"
            : decision.Candidates.FirstOrDefault(row => Same(row.Input.Instrument.StableKey, key))?.Input.Instrument.DisplaySymbol ?? key;

        // Each instrument key gets its own price format from the caller.
        string Price(string key, decimal? value) => priceFormat(key).Format(value);
    }

    /// <summary>
    /// A null other key never matches, and keys compare ordinally, ignoring case.
    /// </summary>
    private static bool Same(string key, string? other) => other is not null && key.Equals(other, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// This prints every significant decimal digit with trailing zeros dropped and a dot separator
    /// in any culture. For example, 1.5000 gives 1.5, 2.0 gives 2, and null gives a dash.
    /// </summary>
    private static string Number(decimal? value) =>
        value?.ToString("0.############################", CultureInfo.InvariantCulture) ?? "—";
}
