/*
 * Runs a one-instrument test of a collection group against the broker and reports each step
 * through a callback as it goes. After validating the policy and rejecting future session dates,
 * it narrows the group to its first member or a single futures contract. It then connects,
 * resolves the contract, reads the session schedule and requests one sample each of bid/ask ticks,
 * trades and 5-second bars. Each step uses the previous step's result, and a missing or
 * just-opened window ends the run early.
 */
using System.Globalization;

namespace TALRIVO.Collector;

public sealed record DiagnosticResult(string Step, string Status, string Message);
public sealed record CollectionDiagnosticRequest(GatewayProfile Profile, CollectionGroup Group, string SessionDate);

public static class CollectionDiagnostic
{
    public static async Task<DiagnosticResult[]> RunAsync(
        CollectionDiagnosticRequest request, CollectorPolicy policy, IHistoricalCollectionBroker broker,
        Action<DiagnosticResult> progress, CancellationToken ct,
        TimeProvider? time = null)
    {
        policy.Validate();
        var now = (time ?? TimeProvider.System).GetUtcNow();
        var today = DateOnly.FromDateTime(now.UtcDateTime);
        // Compares against today's UTC date, and a string not in yyyy-MM-dd form throws from
        // ParseExact.
        if (DateOnly.ParseExact(request.SessionDate, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None) > today)
            throw new InvalidDataException("Choose today or an earlier session.");

        var definition = request.Group.Definition;
        if (definition.Kind == "members")
        {
            if (definition.Members.Length == 0) throw new InvalidDataException("This group has no members to test.");
            // An empty member list is rejected before indexing, and keeping only the first member
            // limits the test to one instrument.
            definition = definition with { Members = [definition.Members[0]] };
        }
        else if (definition.Kind == "futures")
        {
            definition = definition with { ContractCount = 1 };
        }
        else throw new InvalidDataException("This group cannot be tested.");

        var results = new List<DiagnosticResult>();
        // Every notice reaches the callback, but only final statuses are kept, so the returned
        // array has no RUNNING entries.
        void Log(string step, string status, string message)
        {
            var result = new DiagnosticResult(step, status, message);
            progress(result);
            if (status != "RUNNING") results.Add(result);
        }

        Log("Connection", "RUNNING", $"Connecting to {request.Profile.Label}…");
        await broker.ConnectAsync(request.Profile, ct);
        Log("Connection", "PASSED", "TWS / IB Gateway API connected.");

        Log("Contract", "RUNNING", "Resolving the selected test instrument…");
        var contracts = await broker.ResolveAsync(definition, request.SessionDate, ct);
        var contract = contracts.FirstOrDefault() ?? throw new InvalidDataException("IB did not resolve a contract.");
        Log("Contract", "PASSED", $"{contract.LocalSymbol} · {contract.Exchange} · conId {contract.ConId}");

        Log("Session hours", "RUNNING", "Reading the actual IB session schedule…");
        var schedule = await broker.ScheduleAsync(contract, request.SessionDate,
            definition.UseRegularTradingHours, ct);
        // Takes the latest window that started before now and has positive length, so it may still
        // be in progress.
        var window = schedule.Windows.LastOrDefault(w => w.Start < now && w.End > w.Start);
        if (window is null)
        {
            Log("Session hours", "EMPTY", "No elapsed trading window for this date. Choose an earlier open session.");
            return results.ToArray();
        }
        // For an open window, end is now rounded down to a multiple of 5 seconds, minus 5. For
        // example, Unix 1003 gives 1000 and then 995.
        var end = window.End < now ? window.End : DateTimeOffset.FromUnixTimeSeconds(
            now.ToUnixTimeSeconds() / 5 * 5 - 5);
        if (end <= window.Start)
        {
            Log("Session hours", "EMPTY", "The session has just opened. Retry after the first minute.");
            return results.ToArray();
        }
        Log("Session hours", "PASSED",
            $"{window.Start:yyyy-MM-dd HH:mm} – {window.End:yyyy-MM-dd HH:mm} UTC · {schedule.TimeZoneId}");

        foreach (var stream in new[] { "BID_ASK", "TRADES", "BARS" })
        {
            var label = stream switch { "BID_ASK" => "Bid/ask", "TRADES" => "Trades", _ => "5-second bars" };
            Log(label, "RUNNING", "Requesting one historical sample…");
            try
            {
                // Bars cover the last 60 seconds before end, clipped to the window start. Ticks
                // are requested as one page ending at end.
                CollectionRow[] rows = stream == "BARS"
                    ? await broker.BarsAsync(contract,
                        end.AddSeconds(-60) > window.Start ? end.AddSeconds(-60) : window.Start, end,
                        definition.UseRegularTradingHours, ct)
                    : await broker.TicksAsync(contract, end, stream, definition.UseRegularTradingHours, ct);
                // Only rows whose Unix-second timestamp lies between the window start and end
                // count, so data outside the session is ignored.
                var count = rows.Count(r => r.Timestamp >= window.Start.ToUnixTimeSeconds()
                    && r.Timestamp <= end.ToUnixTimeSeconds());
                Log(label, count > 0 ? "PASSED" : "EMPTY",
                    count > 0
                        ? $"{count:N0} observations in the selected session · {(stream == "BARS" ? "up to one minute" : "one tick page")}."
                        : "IB returned no observations in this session. Empty data does not prove missing permissions.");
            }
            catch (HistoricalIbException e)
            {
                // A broker error marks only this stream and the loop moves on. Other exception
                // types escape the whole run.
                Log(label, e.PermissionDenied ? "DENIED" : "FAILED", e.Message);
            }
        }
        return results.ToArray();
    }
}
