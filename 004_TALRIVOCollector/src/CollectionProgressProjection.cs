/*
 * Projects a recovery checkpoint into a per-contract, per-stream progress model. Each contract's
 * report comes from the stored reports if it is already passed, from the live report if it is
 * current, and otherwise from the previous job's reports. Each stream's status then depends on its
 * position against ContractIndex and Phase. Phase is matched through StreamOrder. Only the active
 * stream gets a fractional value, from Coverage and SavedWindows, which both read WindowIndex and
 * Cursor.
 */
namespace TALRIVO.Collector;

/// <summary>
/// Derives a complete progress model from the same durable checkpoint used for recovery.
/// </summary>
public static class CollectionProgressProjection
{
    /// <summary>
    /// The index in this array picks the outcome field of a report (0 BidAsk, 1 Trades, 2 Bars) and
    /// marks BARS as phase 2; run order comes from StreamOrder instead.
    /// </summary>
    private static readonly string[] Names = ["BID_ASK", "TRADES", "BARS"];

    public static CollectionProgress From(CollectionCheckpoint state, CollectionStage stage, string message)
    {
        var contracts = state.Contracts ?? [];
        // ToDictionary throws if two reports share a (ConId, Exchange) key.
        var reports = state.Reports.ToDictionary(r => (r.ConId, r.Exchange));
        var previous = state.Job.PreviousReports.ToDictionary(r => (r.ConId, r.Exchange));
        var progress = contracts.Select((c, index) =>
        {
            var report = index < state.ContractIndex
                ? reports.GetValueOrDefault((c.ConId, c.Exchange))
                : index == state.ContractIndex ? state.Report : null;
            report ??= previous.GetValueOrDefault((c.ConId, c.Exchange));
            return new ContractProgress(c.ConId, c.LocalSymbol, Names.Select((name, phase) =>
            {
                var order = Array.IndexOf(state.StreamOrder, name);
                var outcome = report switch { null => "PENDING", _ => phase switch { 0 => report.BidAsk, 1 => report.Trades, _ => report.Bars } };
                // A contract reused from another job, or an AVAILABLE outcome, counts as complete
                // wherever it sits in the plan.
                if (c.SourceJobId is not null || outcome == "AVAILABLE") return new StreamProgress(name, 1, "AVAILABLE") { SavedWindows = c.Windows };
                // A stream already passed without an AVAILABLE outcome keeps DENIED or EMPTY and
                // is otherwise reported as ERROR.
                if (index < state.ContractIndex || (index == state.ContractIndex && order < state.Phase))
                    return new StreamProgress(name, 1, outcome is "DENIED" or "EMPTY" ? outcome : "ERROR");
                if (index == state.ContractIndex && state.Phase >= 3)
                    return new StreamProgress(name, 1, outcome is "DENIED" or "EMPTY" or "ERROR" ? outcome : "SKIPPED");
                if (index == state.ContractIndex && order == state.Phase)
                    return new StreamProgress(name, Coverage(c, state, phase), "ACTIVE") { SavedWindows = SavedWindows(c, state, phase) };
                return new StreamProgress(name, 0, "PENDING");
            }).ToArray(), report?.Reason) { Windows = c.Windows, TimeZoneId = c.TimeZoneId };
        }).ToArray();
        // Past the last contract this is null, so Symbol becomes empty and ConId 0.
        var current = contracts.ElementAtOrDefault(state.ContractIndex);
        // Fraction averages each contract's stream average, so every contract weighs the same, and
        // it is 0 while no plan is known.
        return new CollectionProgress
        {
            Stage = stage, Message = message, JobId = state.Job.Id, Group = state.Job.Label,
            SessionDate = state.Job.SessionDate, PlanKnown = state.Contracts is not null, Contracts = progress,
            Fraction = progress.Length == 0 ? 0 : progress.Average(c => c.Streams.Average(s => s.Fraction)),
            Symbol = current?.LocalSymbol ?? "", ConId = current?.ConId ?? 0,
            Stream = state.Phase < 3 ? state.StreamOrder[state.Phase] : "",
            UploadedRows = state.UploadedRows, Pages = state.Pages,
            Cursor = state.Cursor == 0 ? null : DateTimeOffset.FromUnixTimeSeconds(state.Cursor),
            Window = current?.Windows.ElementAtOrDefault(state.WindowIndex)
        };
        // The checkpoint cursor is the start for forward windows and the exclusive
        // end for backwards windows.
    }

    private static CollectionWindow[] SavedWindows(CollectionContract contract, CollectionCheckpoint state, int phase)
    {
        var windows = contract.Windows.Take(state.WindowIndex).ToList();
        // A zero cursor means no position inside the current window, so only whole earlier windows
        // are saved.
        if (state.Cursor != 0 && state.WindowIndex < contract.Windows.Length)
        {
            var window = contract.Windows[state.WindowIndex];
            var value = DateTimeOffset.FromUnixTimeSeconds(state.Cursor);
            // The cursor is clamped into the window so the partial window never extends past its
            // bounds.
            value = value < window.Start ? window.Start : value > window.End ? window.End : value;
            var partial = phase == 2 ? new CollectionWindow(window.Start, value) : new CollectionWindow(value, window.End);
            // A cursor sitting on a window edge yields an empty partial window, which is dropped.
            if (partial.End > partial.Start) windows.Add(partial);
        }
        return [.. windows];
    }

    private static double Coverage(CollectionContract contract, CollectionCheckpoint state, int phase)
    {
        // For example, with windows of 3600 s and 1800 s, WindowIndex 1 and the cursor 600 s into
        // the second window, coverage is (3600 + 1200) / 5400 ≈ 0.89. For BARS it is (3600 + 600)
        // / 5400 ≈ 0.78.
        var total = contract.Windows.Sum(w => (w.End - w.Start).TotalSeconds);
        if (total <= 0) return 0;
        var complete = contract.Windows.Take(state.WindowIndex).Sum(w => (w.End - w.Start).TotalSeconds);
        if (state.Cursor != 0 && state.WindowIndex < contract.Windows.Length)
        {
            var window = contract.Windows[state.WindowIndex];
            var value = DateTimeOffset.FromUnixTimeSeconds(state.Cursor);
            complete += Math.Clamp(phase == 2 ? (value - window.Start).TotalSeconds : (window.End - value).TotalSeconds,
                0, (window.End - window.Start).TotalSeconds);
        }
        return Math.Clamp(complete / total, 0, 1);
    }
}
