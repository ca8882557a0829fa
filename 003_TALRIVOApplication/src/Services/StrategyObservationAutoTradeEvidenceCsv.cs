/*
 * Flattens a StrategyObservationReport into one CSV text whose rows all share a single fixed
 * column list. Each row is built as a dictionary keyed by column name. WriteRow then emits the
 * cells in Columns order, so columns a row never sets come out as whatever
 * StrategyObservationCsv.Cell writes for null. A header dictionary holding session-wide fields is
 * copied into every row. The output is the column line, one Configuration row, and then, for each
 * decided frame and each of its dispatches, a Decision row. When the dispatch carries an
 * auto-trade decision, that row is followed by its Candidate rows and then its Group rows.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class StrategyObservationAutoTradeEvidenceCsv
{
    /// <summary>
    /// Written into the schema_version column of every row, Configuration, Decision, Candidate and
    /// Group alike.
    /// </summary>
    private const string SchemaVersion = "autotrade-evidence-v1";

    /// <summary>
    /// The order here is the CSV column order. Row dictionaries are read only through these names,
    /// so any key not listed is silently dropped.
    /// </summary>
    private static readonly string[] Columns =
    [
        "schema_version", "record_type", "session_id", "report_schema", "product_version",
        "verified_events", "prefix_hash", "terminal_state", "terminal_message", "configuration_json",
        "selection_rules_version", "selection_thresholds_json", "account", "strategy_label", "method",
        "frame_index", "recording_path", "source_sequence", "signal_utc", "dispatch_utc",
        "proposals_enabled", "dispatch_index", "batch_priority", "reservations_before_json",
        "decision_disposition", "decision_reasons", "decision_json", "autotrade_reason", "market_currency",
        "market_direction", "market_relative_strength", "market_last", "market_open", "market_candidate_key",
        "market_quantity", "gate_trading_enabled", "gate_strategy_enabled", "gate_daily_loss_hit",
        "gate_risk_valuation_available", "gate_free_slots", "gate_last_accepted_entry_utc",
        "account_selected_candidate_key",
        "candidate_key", "candidate_symbol", "candidate_security_type", "candidate_currency", "market_eligible",
        "market_selected", "candidate_numeric_rank", "candidate_text_sort_approx_rank", "candidate_quantity",
        "candidate_enabled", "candidate_fresh", "candidate_halt_allowed", "candidate_occupied",
        "candidate_last_price", "candidate_bid", "candidate_ask", "candidate_relative_strength",
        "candidate_recent_high", "candidate_recent_low", "candidate_shortable", "candidate_shortable_shares",
        "positive_bar_count", "mean_positive_bar_volume", "mean_positive_bar_interval_seconds",
        "last_completed_minute_volume", "last_positive_bar_utc", "completed_minute_utc", "industry_direction",
        "activity_direction", "market_exclusions", "account_evaluation_status", "account_evaluation_rank",
        "account_allowed", "account_reasons", "account_draft_json", "account_risk_json", "candidate_json",
        "group_rank", "group_currency", "group_type", "group_industry", "group_activity", "group_change_percent",
        "group_observed_stocks", "group_total_stocks", "group_direction", "group_json"
    ];

    public static string Write(StrategyObservationReport report)
    {
        ArgumentNullException.ThrowIfNull(report);

        // The column names go through the same Cell formatting as data cells. This line ends with
        // '\n', while data rows use AppendLine.
        StringBuilder output = new StringBuilder(string.Join(',', Columns.Select(StrategyObservationCsv.Cell))).Append('\n');
        // These fields repeat on every row so each line can be filtered by session or account
        // without joining to the Configuration row.
        Dictionary<string, object?> header = new()
        {
            ["schema_version"] = SchemaVersion,
            ["session_id"] = report.Header.SessionId,
            ["report_schema"] = report.Header.Schema,
            ["product_version"] = report.Header.ProductVersion,
            ["verified_events"] = report.EventsVerified,
            ["prefix_hash"] = report.PrefixHash,
            ["terminal_state"] = report.Terminal?.State.ToString(),
            ["terminal_message"] = report.Terminal?.Message,
            ["account"] = report.Header.Configuration.Account,
            ["method"] = report.Header.Method,
            ["selection_rules_version"] = "autotrade-selection-v1",
            ["selection_thresholds_json"] = JsonSerializer.Serialize(AutoTradeSelection.RuleThresholds)
        };

        // Copy gives each row its own dictionary, so setting record_type or other per-row keys
        // never changes the shared header or earlier rows.
        Dictionary<string, object?> configuration = Copy(header);
        configuration["record_type"] = "Configuration";
        configuration["strategy_label"] = report.Header.Configuration.StrategyLabel;
        configuration["configuration_json"] = JsonSerializer.Serialize(report.Header.Configuration);
        WriteRow(output, configuration);

        foreach (StrategyObservationFrame frame in report.Decisions)
        {
            // Frames without a decision produce no rows at all, so frame_index values in the
            // output can have gaps.
            if (frame.Decision is not { } decision) continue;
            // A plain decision yields one dispatch, and a combined one yields one per inner
            // dispatch, each written as its own Decision row.
            foreach (DispatchEvidence dispatch in Expand(decision, report.Header.Configuration.StrategyLabel))
            {
                StrategyObservationDecision value = dispatch.Decision;
                Dictionary<string, object?> values = Copy(header);
                values["record_type"] = "Decision";
                values["strategy_label"] = dispatch.StrategyLabel;
                values["frame_index"] = frame.Index;
                values["recording_path"] = frame.RecordingPath;
                values["source_sequence"] = frame.MarketEvent.Sequence;
                values["signal_utc"] = frame.MarketEvent.AvailableAtUtc.ToString("O", CultureInfo.InvariantCulture);
                values["dispatch_utc"] = frame.Context?.NowUtc.ToString("O", CultureInfo.InvariantCulture);
                values["proposals_enabled"] = frame.ProposalsEnabled;
                values["dispatch_index"] = dispatch.Index;
                values["batch_priority"] = dispatch.Priority;
                values["reservations_before_json"] = dispatch.Reservations is null
                    ? null
                    : JsonSerializer.Serialize(dispatch.Reservations);
                values["decision_disposition"] = value.Disposition.ToString();
                values["decision_reasons"] = string.Join(" | ", value.Reasons);
                values["decision_json"] = JsonSerializer.Serialize(value);
                // This does nothing when AutoTrade is null, leaving the market_ and gate_ columns
                // empty on that Decision row.
                AddAutoTradeContext(values, value.AutoTrade, value);
                WriteRow(output, values);

                // Candidate and Group rows are written only for auto-trade decisions and always
                // directly after the Decision row they describe.
                if (value.AutoTrade is not { } auto) continue;
                WriteCandidates(output, header, frame, dispatch, value, auto);
                WriteGroups(output, header, frame, dispatch, value, auto);
            }
        }

        return output.ToString();
    }

    /// <summary>
    /// Lazily yields dispatch evidence. For a non-combined decision, Index, Priority and
    /// Reservations stay null, so those columns are blank.
    /// </summary>
    private static IEnumerable<DispatchEvidence> Expand(StrategyObservationDecision decision, string strategyLabel)
    {
        if (decision.Combined is not { } combined)
        {
            yield return new DispatchEvidence(decision, strategyLabel, null, null, null);
            yield break;
        }

        // Indexes are 1-based in list order: three combined dispatches give dispatch_index 1, 2
        // and 3. All three share the one combined Priority.
        for (int index = 0; index < combined.Dispatches.Count; index++)
        {
            CombinedObservationDispatch row = combined.Dispatches[index];
            yield return new DispatchEvidence(
                row.Decision,
                row.StrategyLabel,
                index + 1,
                combined.Priority.ToString(),
                row.ReservationsBefore);
        }
    }

    private static void WriteCandidates(
        StringBuilder output,
        IReadOnlyDictionary<string, object?> header,
        StrategyObservationFrame frame,
        DispatchEvidence dispatch,
        StrategyObservationDecision decision,
        AutoTradeDecision auto)
    {
        // numeric holds each ranked candidate's 1-based position in the order RankEligible
        // returns. ToDictionary throws if two ranked candidates share a stable key when case is
        // ignored.
        AutoTradeCandidateDecision[] ranked = AutoTradeSelection.RankEligible(auto.Candidates).ToArray();
        Dictionary<string, int> numeric = ranked.Select((candidate, index) =>
            (Key: candidate.Input.Instrument.StableKey, Rank: index + 1)).ToDictionary(
            item => item.Key,
            item => item.Rank,
            StringComparer.OrdinalIgnoreCase);
        // Ranks by the invariant text of RelativeStrength, ordinal and descending, so "9.5" sorts
        // above "10.2" because '9' > '1'. That is why the column is called approximate. A null
        // strength becomes "" and falls last, and ties are broken by stable key.
        Dictionary<string, int> textSort = ranked.OrderByDescending(candidate =>
                candidate.Input.RelativeStrength?.ToString(CultureInfo.InvariantCulture) ?? "", StringComparer.Ordinal)
            .ThenBy(candidate => candidate.Input.Instrument.StableKey, StringComparer.Ordinal)
            .Select((candidate, index) => (Key: candidate.Input.Instrument.StableKey, Rank: index + 1)).ToDictionary(
            item => item.Key,
            item => item.Rank,
            StringComparer.OrdinalIgnoreCase);

        // Every candidate gets a row, including excluded ones. A candidate absent from ranked gets
        // 0 from GetValueOrDefault in both rank columns.
        foreach (AutoTradeCandidateDecision candidate in auto.Candidates)
        {
            AutoTradeCandidateInput input = candidate.Input;
            string key = input.Instrument.StableKey;
            // Account entries are matched case-insensitively, and the first match wins.
            AutoTradeAccountCandidate? account = decision.AccountSelection?.EvaluatedCandidates.FirstOrDefault(item =>
                item.InstrumentKey.Equals(key, StringComparison.OrdinalIgnoreCase));
            bool marketEligible = candidate.Exclusions.Count == 0;
            // An excluded candidate is MarketExcluded whatever the account step did. Otherwise,
            // with no account entry, the status depends on selection. A null AccountSelection
            // gives NotEvaluatedByLegacyMethod, a selection that picked a key gives
            // NotEvaluatedAfterEarlierAdmissible, and anything else gives NotEvaluated. An
            // evaluated candidate is Allowed or Refused.
            string evaluation = !marketEligible
                ? "MarketExcluded"
                : account is null ? decision.AccountSelection is null ? "NotEvaluatedByLegacyMethod"
                    : decision.AccountSelection.SelectedCandidateKey is not null ? "NotEvaluatedAfterEarlierAdmissible"
                    : "NotEvaluated"
                : account.Allowed ? "Allowed"
                : "Refused";

            // CommonDetail repeats the frame and dispatch columns of the Decision row. Candidate
            // rows can therefore be tied back to it by frame_index and dispatch_index.
            // Decision-only columns such as decision_json stay blank here.
            Dictionary<string, object?> values = CommonDetail(header, frame, dispatch);
            values["record_type"] = "Candidate";
            AddAutoTradeContext(values, auto, decision);
            values["candidate_key"] = key;
            values["candidate_symbol"] = input.Instrument.DisplaySymbol;
            values["candidate_security_type"] = input.Instrument.SecurityType;
            values["candidate_currency"] = input.Instrument.Currency;
            values["market_eligible"] = marketEligible;
            // The comparison ignores case. A null auto.CandidateKey makes this false for every
            // candidate.
            values["market_selected"] = key.Equals(auto.CandidateKey, StringComparison.OrdinalIgnoreCase);
            values["candidate_numeric_rank"] = numeric.GetValueOrDefault(key);
            values["candidate_text_sort_approx_rank"] = textSort.GetValueOrDefault(key);
            values["candidate_quantity"] = candidate.Quantity;
            values["candidate_enabled"] = input.Enabled;
            values["candidate_fresh"] = input.Fresh;
            values["candidate_halt_allowed"] = input.HaltAllowed;
            values["candidate_occupied"] = input.Occupied;
            values["candidate_last_price"] = input.LastPrice;
            values["candidate_bid"] = input.Bid;
            values["candidate_ask"] = input.Ask;
            values["candidate_relative_strength"] = input.RelativeStrength;
            values["candidate_recent_high"] = input.RecentHigh;
            values["candidate_recent_low"] = input.RecentLow;
            values["candidate_shortable"] = input.Shortable;
            values["candidate_shortable_shares"] = input.ShortableShares;
            values["positive_bar_count"] = input.Liquidity.PositiveBarCount;
            values["mean_positive_bar_volume"] = input.Liquidity.MeanPositiveBarVolume;
            values["mean_positive_bar_interval_seconds"] = input.Liquidity.MeanPositiveBarIntervalSeconds;
            values["last_completed_minute_volume"] = input.Liquidity.LastCompletedMinuteVolume;
            // Missing liquidity timestamps become null cells instead of a default date.
            values["last_positive_bar_utc"] = Timestamp(input.Liquidity.LastPositiveBarUtc);
            values["completed_minute_utc"] = Timestamp(input.Liquidity.CompletedMinuteUtc);
            values["industry_direction"] = input.IndustryDirection.ToString();
            values["activity_direction"] = input.ActivityDirection.ToString();
            values["market_exclusions"] = string.Join(" | ", candidate.Exclusions);
            values["account_evaluation_status"] = evaluation;
            values["account_evaluation_rank"] = account?.Rank;
            values["account_allowed"] = account?.Allowed;
            values["account_reasons"] = account is null ? null : string.Join(" | ", account.Reasons);
            // The draft and risk JSON are written only when the account entry exists and has that
            // part; otherwise the cell is null.
            values["account_draft_json"] = account?.Draft is null ? null : JsonSerializer.Serialize(account.Draft);
            values["account_risk_json"] = account?.Risk is null ? null : JsonSerializer.Serialize(account.Risk);
            values["candidate_json"] = JsonSerializer.Serialize(candidate);
            WriteRow(output, values);
        }
    }

    private static void WriteGroups(
        StringBuilder output,
        IReadOnlyDictionary<string, object?> header,
        StrategyObservationFrame frame,
        DispatchEvidence dispatch,
        StrategyObservationDecision decision,
        AutoTradeDecision auto)
    {
        // ranks is parallel to auto.Groups, so ranks[index] belongs to the group at the same
        // index.
        int?[] ranks = GroupRanks(auto.Groups);
        for (int index = 0; index < auto.Groups.Count; index++)
        {
            AutoTradeGroupRank group = auto.Groups[index];
            Dictionary<string, object?> values = CommonDetail(header, frame, dispatch);
            values["record_type"] = "Group";
            AddAutoTradeContext(values, auto, decision);
            values["group_rank"] = ranks[index];
            values["group_currency"] = group.Currency;
            // A group counts as Activity when its Activity text has any non-whitespace character,
            // matching the IsActivity test GroupRanks uses.
            values["group_type"] = string.IsNullOrWhiteSpace(group.Activity) ? "Industry" : "Activity";
            values["group_industry"] = group.Industry;
            values["group_activity"] = group.Activity;
            values["group_change_percent"] = group.ChangePercent;
            values["group_observed_stocks"] = group.ObservedStocks;
            values["group_total_stocks"] = group.TotalStocks;
            values["group_direction"] = group.Direction.ToString();
            values["group_json"] = JsonSerializer.Serialize(group);
            WriteRow(output, values);
        }
    }

    /// <summary>
    /// Numbers groups 1, 2, … in list order within each (currency, industry-or-activity) pair.
    /// Groups with a null ChangePercent get a null rank and use up no number. For example, USD
    /// industry 1.2, USD industry null, USD activity 0.5 and USD industry -0.3 get ranks 1, null, 1
    /// and 2.
    /// </summary>
    private static int?[] GroupRanks(IReadOnlyList<AutoTradeGroupRank> groups)
    {
        int?[] ranks = new int?[groups.Count];
        Dictionary<(string Currency, bool IsActivity), int> counters = [];
        for (int index = 0; index < groups.Count; index++)
        {
            if (groups[index].ChangePercent is null) continue;
            (string Currency, bool IsActivity) key = (groups[index].Currency, !string.IsNullOrWhiteSpace(groups[index].Activity));
            int rank = counters.GetValueOrDefault(key) + 1;
            // The new rank is stored both as the group's result and as the counter for the next
            // group with the same key.
            ranks[index] = counters[key] = rank;
        }

        return ranks;
    }

    /// <summary>
    /// Fills the frame and dispatch columns shared by Candidate and Group rows, on a fresh copy of
    /// the header. record_type is left for the caller to set.
    /// </summary>
    private static Dictionary<string, object?> CommonDetail(
        IReadOnlyDictionary<string, object?> header,
        StrategyObservationFrame frame,
        DispatchEvidence dispatch)
    {
        Dictionary<string, object?> values = Copy(header);
        values["strategy_label"] = dispatch.StrategyLabel;
        values["frame_index"] = frame.Index;
        values["recording_path"] = frame.RecordingPath;
        values["source_sequence"] = frame.MarketEvent.Sequence;
        values["signal_utc"] = frame.MarketEvent.AvailableAtUtc.ToString("O", CultureInfo.InvariantCulture);
        values["dispatch_utc"] = frame.Context?.NowUtc.ToString("O", CultureInfo.InvariantCulture);
        values["proposals_enabled"] = frame.ProposalsEnabled;
        values["dispatch_index"] = dispatch.Index;
        values["batch_priority"] = dispatch.Priority;
        values["reservations_before_json"] = dispatch.Reservations is null ? null : JsonSerializer.Serialize(dispatch.Reservations);
        return values;
    }

    /// <summary>
    /// Sets the market and gate columns on Decision, Candidate and Group rows from one
    /// AutoTradeDecision. The row is left untouched when auto is null.
    /// </summary>
    private static void AddAutoTradeContext(
        IDictionary<string, object?> row,
        AutoTradeDecision? auto,
        StrategyObservationDecision decision)
    {
        if (auto is null) return;
        row["autotrade_reason"] = auto.Reason.ToString();
        row["market_currency"] = auto.Currency;
        row["market_direction"] = auto.Direction;
        row["market_relative_strength"] = auto.MarketRelativeStrength;
        row["market_last"] = auto.MarketLast;
        row["market_open"] = auto.MarketOpen;
        row["market_candidate_key"] = auto.CandidateKey;
        row["market_quantity"] = auto.Quantity;
        row["gate_trading_enabled"] = auto.Gate.TradingEnabled;
        row["gate_strategy_enabled"] = auto.Gate.StrategyEnabled;
        row["gate_daily_loss_hit"] = auto.Gate.DailyLossHit;
        row["gate_risk_valuation_available"] = auto.Gate.RiskValuationAvailable;
        row["gate_free_slots"] = auto.Gate.FreeSlots;
        row["gate_last_accepted_entry_utc"] = Timestamp(auto.Gate.LastAcceptedEntryUtc);
        // This comes from the account selection on the decision, not from the auto-trade result,
        // so it can differ from market_candidate_key.
        row["account_selected_candidate_key"] = decision.AccountSelection?.SelectedCandidateKey;
    }

    /// <summary>
    /// The "O" round-trip format keeps the offset and full precision, and null stays null so the
    /// cell is blank.
    /// </summary>
    private static string? Timestamp(DateTimeOffset? value) =>
        value?.ToString("O", CultureInfo.InvariantCulture);

    /// <summary>
    /// The ordinal comparer means keys must match the Columns names exactly, case included.
    /// </summary>
    private static Dictionary<string, object?> Copy(IReadOnlyDictionary<string, object?> source) =>
        new(source, StringComparer.Ordinal);

    /// <summary>
    /// Looks up each column in order, so an unset column yields null. Each row ends with
    /// AppendLine, which uses the environment's newline.
    /// </summary>
    private static void WriteRow(StringBuilder output, IReadOnlyDictionary<string, object?> values) =>
        output.AppendLine(string.Join(',', Columns.Select(column => StrategyObservationCsv.Cell(values.GetValueOrDefault(column)))));

    /// <summary>
    /// Holds one dispatch as written to the CSV. Index, Priority and Reservations are non-null only
    /// for dispatches of a combined decision.
    /// </summary>
    private sealed record DispatchEvidence(
        StrategyObservationDecision Decision,
        string StrategyLabel,
        int? Index,
        string? Priority,
        IReadOnlyList<BracketDraft>? Reservations);
}
