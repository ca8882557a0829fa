/*
 * Turns a reconciled bracket order intent into a completed-trade record, but only once the ledger
 * and account snapshots show that the position opened and closed within the current broker
 * connection. It then hands each new record to subscribers. TradeClosureProjection.Build runs a
 * chain of checks on the intent, session, snapshots, orders and fills, and returns false at the
 * first failure. Only after every check passes does it sum entry and exit fills into a net profit.
 * TradeExecutionTime turns broker fill times into UTC for those checks. TradeClosureNotifier reads
 * a context snapshot, builds closures for the intents in it, asks the store to claim each one
 * once, and raises Closed only when a claim succeeds.
 */
using TALRIVO.Domain;
using System.Globalization;

namespace TALRIVO.Application.Services;

/// <summary>
/// NetProfit is already scaled by the contract multiplier and reduced by commission. ClosedAtUtc is
/// the latest broker fill time among the exit fills.
/// </summary>
public sealed record CompletedTradeClosure(
    string Account,
    string Connection,
    string ParentIntentId,
    ResolvedInstrument Instrument,
    decimal NetProfit,
    string Currency,
    DateTimeOffset ClosedAtUtc);

public static class TradeClosureProjection
{
    /// <summary>
    /// Wraps Build so that arithmetic overflow, failures from Single or nullable .Value, and
    /// argument errors report false instead of escaping. Build assigns closure only as its last
    /// step, so a failed attempt leaves it null.
    /// </summary>
    public static bool TryBuild(OrderIntent intent, OrderRiskContext context, out CompletedTradeClosure? closure)
    {
        closure = null;
        try { return Build(intent, context, out closure); }
        catch (Exception exception) when (
            exception is OverflowException or InvalidOperationException or ArgumentException) { return false; }
    }

    private static bool Build(
        OrderIntent intent, OrderRiskContext context, out CompletedTradeClosure? closure)
    {
        closure = null;
        var ledger = context.Ledger;
        var account = context.Portfolio;
        var session = context.Session;
        var claimed = intent.TransmissionClaimedAtUtc;
        var plan = intent.Plan;
        if (plan is null) return false;
        var draft = plan.Draft;
        var instrument = draft.Instrument;
        // Every guard must hold. The claim, the submission risk evaluation, the intent's creation
        // and both snapshots must fall within the connection the plan was made on, and the session
        // must still be that same connection. The account snapshot must be complete and fresh, the
        // net quantity over all positions in this contract must be zero, and bracket protection
        // must report all legs inactive.
        if (claimed is null || claimed < plan.Connection.ConnectedAtUtc || claimed > context.NowUtc ||
            intent.State is not OrderIntentState.Reconciled ||
            intent.SubmissionRisk?.Report.Allowed is not true ||
            intent.SubmissionRisk.EvaluatedAtUtc < plan.Connection.ConnectedAtUtc ||
            intent.CreatedAtUtc < plan.Connection.ConnectedAtUtc ||
            session.State is not BrokerConnectionState.Connected ||
            session.ConnectedAtUtc != plan.Connection.ConnectedAtUtc ||
            BrokerConnectionIdentity.From(session).Key != plan.Connection.Key ||
            ledger.StartedAtUtc < plan.Connection.ConnectedAtUtc ||
            account.StartedAtUtc < plan.Connection.ConnectedAtUtc ||
            !ObservedAccountSnapshots.Complete(draft.Account, account, ledger, context.NowUtc, intent.Policy.MaxAccountAge) ||
            ledger.Connection != plan.Connection.Key ||
            instrument.ConId <= 0 ||
            account.Positions.Where(position => position.Instrument.ConId == instrument.ConId)
                .Sum(position => position.Quantity) != 0 ||
            BracketProtectionEvaluator.Evaluate(intent, ledger).State is not BracketProtectionState.AllInactive)
            return false;
        // A stock with no multiplier uses 1. A future needs a positive invariant-culture decimal,
        // so "50" gives 50, while "0" or non-numeric text fails. Any other security type yields no
        // closure.
        decimal multiplier;
        if (instrument.SecurityType == "STK" && string.IsNullOrWhiteSpace(instrument.Multiplier))
            multiplier = 1m;
        else if (instrument.SecurityType == "FUT")
        {
            if (!decimal.TryParse(instrument.Multiplier, NumberStyles.Number,
                    CultureInfo.InvariantCulture, out multiplier) ||
                multiplier <= 0m)
                return false;
        }
        else return false;
        if (string.IsNullOrWhiteSpace(instrument.Currency)) return false;
        // The intent's own orders are found by account and by an order reference equal to the
        // intent id.
        var submitted = ledger.Orders.Where(
            order => order.Order.Account == draft.Account &&
                order.Order.OrderReference == intent.Id).ToArray();
        var recoveryOrders = LiquidationEvidence.Orders(intent, ledger)
            .Concat(ProtectionEvidence.Orders(intent, ledger)).ToArray();
        var relevantOrders = submitted.Concat(recoveryOrders).ToArray();
        // A bracket needs exactly three submitted orders. Those three, plus any recovery orders
        // from liquidation and protection evidence, must all be in the current snapshot with
        // unique positive permanent ids, because fills are later looked up by that id.
        if (submitted.Length != 3 || relevantOrders.Any(order =>
                !order.ObservedInCurrentSnapshot || order.Order.PermanentId <= 0) ||
            relevantOrders.Select(order => order.Order.PermanentId).Distinct().Count() !=
                relevantOrders.Length)
            return false;
        // The order whose id equals the reservation's first order id is the entry leg. Single
        // throws if none or several match, and TryBuild turns that into false.
        var day = submitted.Single(order => order.Order.OrderId == plan.Reservation.FirstOrderId);
        var identities = relevantOrders.ToDictionary(order => order.Order.PermanentId);
        var executions = ledger.Executions.Where(
            execution => !execution.Superseded &&
                execution.Execution.Account == draft.Account &&
                execution.Execution.Instrument.ConId == instrument.ConId).ToArray();
        // A fill on this account and contract from some other order breaks attribution to this
        // intent. That applies when the fill arrived at or after the claim, or when its receipt
        // time is unknown.
        if (executions.Any(execution => !identities.ContainsKey(execution.Execution.PermanentId)
            && (execution.FirstReceivedAtUtc is null || execution.FirstReceivedAtUtc >= claimed))) return false;
        var matched = executions.Where(
            execution => identities.ContainsKey(execution.Execution.PermanentId)).ToArray();
        // Execution ids must be unique under ordinal comparison, so a repeated report cannot be
        // counted twice.
        if (matched.Length == 0 || matched.Select(row => row.Execution.ExecutionId)
                .Distinct(StringComparer.Ordinal).Count() != matched.Length) return false;
        var entryQuantity = 0m; var exitQuantity = 0m; var entryValue = 0m; var exitValue = 0m;
        var commission = 0m;
        DateTimeOffset? entryAt = null; DateTimeOffset? exitAt = null;
        foreach (var row in matched)
        {
            var execution = row.Execution;
            var order = identities[execution.PermanentId].Order;
            // Each fill must belong to its mapped order, have positive quantity and price, come
            // from the current ledger generation, and carry a commission in the instrument's
            // currency. It must also match the instrument's contract terms, and its broker time
            // must be no later than its receipt and no earlier than one second before the
            // connection began.
            if (execution.OrderId != order.OrderId || execution.ClientId != order.ClientId ||
                execution.Quantity <= 0m || execution.Price <= 0m ||
                row.FirstReceivedAtUtc is not { } observedAt ||
                row.Generation != ledger.Generation ||
                row.Commission is not { Amount: { } fee } commissionRow ||
                commissionRow.ExecutionId != execution.ExecutionId ||
                commissionRow.Currency != instrument.Currency ||
                execution.Instrument.SecurityType != instrument.SecurityType ||
                execution.Instrument.Currency != instrument.Currency ||
                execution.Instrument.Multiplier != instrument.Multiplier ||
                !TradeExecutionTime.TryParse(
                    execution.BrokerTime, null,
                    out var fillTime, out _) ||
                fillTime > observedAt ||
                fillTime < plan.Connection.ConnectedAtUtc.AddSeconds(-1))
                return false;
            // The entry leg trades in the draft direction and the other legs trade opposite to it.
            // BOT and SLD reports are normalized to BUY and SELL before the comparison.
            var isDay = ReferenceEquals(order, day.Order);
            var expectedSide = isDay
                ? draft.Direction == OrderDirection.Buy ? "BUY" : "SELL"
                : draft.Direction == OrderDirection.Buy ? "SELL" : "BUY";
            var side = execution.Side switch { "BOT" => "BUY", "SLD" => "SELL", var other => other };
            if (side != expectedSide ||
                !(string.IsNullOrEmpty(execution.OrderReference) ||
                  execution.OrderReference == order.OrderReference))
                return false;
            if (isDay)
            {
                entryQuantity += execution.Quantity;
                entryValue += execution.Quantity * execution.Price;
            }
            else
            {
                exitQuantity += execution.Quantity;
                exitValue += execution.Quantity * execution.Price;
                // Both timestamps come only from exit fills: entryAt keeps the latest broker fill
                // time and exitAt keeps the latest receipt time.
                entryAt = entryAt is null || fillTime > entryAt.Value ? fillTime : entryAt;
                exitAt = exitAt is null || observedAt > exitAt.Value ? observedAt : exitAt;
            }
            // Commission is summed from every matched fill, on both the entry and the exit side.
            commission += fee;
        }
        // Entry and exit quantities must balance, and account data must have been received after
        // the last exit. entryAt may not be earlier than the ledger start truncated to whole
        // seconds, so a start of 09:30:00.750 allows 09:30:00.000. Each order's matched fill
        // quantity must also equal its reported executed quantity.
        if (entryQuantity <= 0m || entryQuantity != exitQuantity || entryAt is null || exitAt is null ||
            account.LastReceivedAtUtc < exitAt.Value ||
            entryAt.Value < ledger.StartedAtUtc.Value.AddTicks(-ledger.StartedAtUtc.Value.Ticks % TimeSpan.TicksPerSecond) ||
            relevantOrders.Any(order => matched.Where(
                row => row.Execution.PermanentId == order.Order.PermanentId).Sum(
                row => row.Execution.Quantity) != order.ExecutionQuantity))
            return false;
        // Flatness after the exit is proven in one of two ways. Either a position snapshot started
        // and completed after the last exit and no later than the last account message, or a flat
        // observation for this contract falls in that same window.
        var completedTimestamps = account.StartedAtUtc > exitAt.Value &&
            account.PositionsCompletedAtUtc is { } accountCompleted &&
            accountCompleted > exitAt.Value &&
            account.PositionsCompletedAtUtc <= account.LastReceivedAtUtc;
        var flatObservedAt = account.FlatPositionObservedAtUtcByConId.TryGetValue(
            instrument.ConId, out var observed)
            ? observed
            : (DateTimeOffset?)null;
        var currentlyFlat = flatObservedAt > exitAt.Value &&
            flatObservedAt <= account.LastReceivedAtUtc;
        if (!completedTimestamps && !currentlyFlat) return false;
        // Example: a futures buy of 2 at 100, closed at 105 with multiplier 50 and total
        // commission 4, gives (210 - 200) × 50 - 4 = 496.
        var sideProfit = draft.Direction == OrderDirection.Buy
            ? exitValue - entryValue : entryValue - exitValue;
        closure = new(draft.Account, plan.Connection.Key, intent.Id, instrument,
            sideProfit * multiplier - commission, instrument.Currency, entryAt.Value);
        return true;
    }
}

/// <summary>Parses Interactive Brokers' execution times without adopting the host clock zone as fact.</summary>
public static partial class TradeExecutionTime
{
    /// <summary>
    /// An ISO timestamp with an explicit Z or numeric offset is parsed directly. Otherwise the
    /// compact form is expected: an eight-digit date, a dash or space separator, HH:mm:ss and an
    /// optional zone id, read as wall-clock time in that zone.
    /// </summary>
    public static bool TryParse(string? value, string? unzonedTimeZoneId, out DateTimeOffset result, out string issue)
    {
        result = default;
        issue = "Execution time is missing or has no explicit, usable time zone.";
        value = value?.Trim() ?? "";
        if (ExplicitOffset().IsMatch(value) &&
            DateTimeOffset.TryParse(
                value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
        { result = result.ToUniversalTime(); issue = ""; return true; }
        var match = IbTime().Match(value);
        if (!match.Success || !DateTime.TryParseExact(
                $"{match.Groups[1].Value} {match.Groups[3].Value}", "yyyyMMdd HH:mm:ss",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var local))
            return false;
        var zone = match.Groups[4].Value.Trim();
        // Without a zone id, a lone dash separator means UTC. Any other separator falls back to
        // unzonedTimeZoneId, which Build passes as null.
        if (zone.Length == 0) zone = match.Groups[2].Value == "-" ? "UTC" : unzonedTimeZoneId ?? "";
        try
        {
            var timeZone = TimeZoneInfo.FindSystemTimeZoneById(zone);
            // Wall-clock times skipped or repeated by a daylight-saving change are rejected rather
            // than resolved to one of the possible instants.
            if (timeZone.IsInvalidTime(local) || timeZone.IsAmbiguousTime(local))
            { issue = "Execution time falls in an invalid or ambiguous daylight-saving interval."; return false; }
            result = new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(local, timeZone));
            issue = "";
            return true;
        }
        catch (Exception exception) when (exception is TimeZoneNotFoundException or
            InvalidTimeZoneException or ArgumentException) { return false; }
    }

    [System.Text.RegularExpressions.GeneratedRegex(
        @"^\d{4}-\d{2}-\d{2}T.*(?:Z|[+-]\d{2}:\d{2})$",
        System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex ExplicitOffset();

    [System.Text.RegularExpressions.GeneratedRegex(
        @"^(\d{8})([- ]+)\s*(\d{2}:\d{2}:\d{2})(?:\s+(.+))?$",
        System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex IbTime();
}

public sealed class TradeClosureNotifier(
    ITradeClosureNotificationStore store,
    Func<OrderRiskContext> context)
{
    /// <summary>
    /// Holds the keys already offered to the store by this instance. A key is added whether or not
    /// the claim succeeded, so each closure reaches the store at most once per instance.
    /// </summary>
    private readonly HashSet<(string Account, string Connection, string ParentIntentId)> _claimed = [];
    public event Action<CompletedTradeClosure>? Closed;

    public async Task PollAsync(CancellationToken token = default)
    {
        // The context is read once per poll, so every intent is checked against the same snapshot.
        var snapshot = context();
        foreach (var intent in snapshot.Ledger.Intents)
        {
            token.ThrowIfCancellationRequested();
            if (!TradeClosureProjection.TryBuild(intent, snapshot, out var closure)) continue;
            var key = (closure!.Account, closure.Connection, closure.ParentIntentId);
            if (_claimed.Contains(key)) continue;
            var claimedNow = await store.TryClaimAsync(closure, token);
            _claimed.Add(key);
            if (!claimedNow) continue;
            // Each subscriber is called separately and its exceptions are swallowed, so one
            // failing handler stops neither the others nor the poll.
            foreach (Action<CompletedTradeClosure> subscriber in Closed?.GetInvocationList() ?? [])
                try { subscriber(closure); } catch {}
        }
    }
}
