/*
 * Turns a StrategyObservationReport into CSV text. The output is one header row, then one row per
 * decision frame, or one row per dispatch when a frame carries a combined decision. Every cell
 * passes through Cell, which formats values with the invariant culture, guards strings that start
 * like formulas, and quotes the result. Reports using the combined method get four extra trailing
 * columns.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class StrategyObservationCsv
{
    public static string Write(StrategyObservationReport report)
    {
        // The header widens only for the combined method, while each row's extra cells come from
        // that frame's own Combined dispatches.
        var expanded = report.Header.Method == StrategyObservationMethods.CombinedAccountPriority;
        var builder = new StringBuilder("session,account,strategy,event_index,source_file,source_sequence,signal_utc,dispatch_utc,enabled,disposition,candidate,direction,quantity,entry,stop,target,order_notional,stop_risk,reasons,method,raw_market_candidate,account_selected_candidate,account_candidate_checks_json");
        if (expanded) builder.Append(",batch_priority,dispatch_order,reservations_before_json,account_gross_after");
        builder.Append('\n');
        foreach (var frame in report.Decisions)
        {
            var combined = frame.Decision.Combined;
            // A plain frame yields one row with the configured strategy label and no extra cells.
            // A combined frame yields one row per dispatch, carrying the batch priority, a 1-based
            // dispatch order (i + 1), the serialized reservations and the gross notional after.
            var rows = combined is null
                ? [(frame.Decision, report.Header.Configuration.StrategyLabel, Array.Empty<object>())]
                : combined.Dispatches.Select((d, i) => (d.Decision, d.StrategyLabel, (object[])[combined.Priority, i + 1, JsonSerializer.Serialize(d.ReservationsBefore), d.Decision.Risk?.GrossNotionalAfter])).ToArray();
            foreach (var (observation, strategy, extra) in rows)
            {
            // The candidate column prefers the account-selected key, then the FutureTrend key,
            // then the AutoTrade key.
            object[] values = [
                report.Header.SessionId,
                report.Header.Configuration.Account,
                strategy,
                frame.Index,
                frame.RecordingPath,
                frame.MarketEvent.Sequence,
                frame.MarketEvent.AvailableAtUtc.ToString("O"),
                frame.Context.NowUtc.ToString("O"),
                frame.ProposalsEnabled,
                observation.Disposition,
                observation.AccountSelection is { } selection ? selection.SelectedCandidateKey : observation.FutureTrend?.CandidateKey ?? observation.AutoTrade?.CandidateKey,
                observation.Draft?.Direction.ToString(),
                observation.Draft?.Quantity,
                observation.Draft?.EntryLimit,
                observation.Draft?.StopPrice,
                observation.Draft?.TargetPrice,
                observation.Risk?.OrderNotional,
                observation.Risk?.StopRisk,
                string.Join(" | ", observation.Reasons),
                report.Header.Method,
                observation.AutoTrade?.CandidateKey,
                observation.AccountSelection?.SelectedCandidateKey,
                observation.AccountSelection is null ? null : JsonSerializer.Serialize(observation.AccountSelection.EvaluatedCandidates),
            ];
            // Extras follow the base cells, so they line up with the header's trailing combined
            // columns.
            builder.AppendLine(string.Join(',', values.Concat(extra).Select(Cell)));
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// IFormattable values such as decimals and dates are formatted with the invariant culture, so
    /// 1.5m gives "1.5" and not "1,5". Null gives an empty cell.
    /// </summary>
    internal static string Cell(object? value)
    {
        var text = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) ?? "" : value?.ToString() ?? "";
        // Only string values are prefixed. The string "-5" becomes '-5, while the decimal -5 stays
        // -5. An empty string yields '\0', which is not in the set.
        if (value is string && "\t\r+-=@".Contains(text.TrimStart().FirstOrDefault())) text = "'" + text;
        // Every cell is quoted, and inner quotes are doubled as CSV requires.
        return "\"" + text.Replace("\"", "\"\"") + "\"";
    }
}
