/*
 * Decides whether a submitted order intention can be marked reconciled by checking a broker
 * session and ledger snapshot for its three bracket legs, collecting one reason string per failed
 * check. Capture strips the ledger of nested evidence and unrelated records, takes JSON round-trip
 * copies of it and the session, and stores them with the assessment that Evaluate gives on those
 * same copies. Validate later replays Evaluate on that stored evidence, using the state before
 * reconciliation, and requires an identical serialized assessment. ValidatePrevious and
 * ValidateEvent tie the proof to the unchanged intention and to its event, and WithoutEvidence
 * keeps proofs from nesting inside proofs.
 */
using System.Globalization;
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed record ScheduledCloseReview(
    OrderIntent Parent, ScheduledCloseEvidence Evidence,
    int? CancelLegOffset, string CancelProtectionId);

public static class OrderReconciliation
{
    /// <summary>
    /// Only an undefined method throws; every other failed check appends a message, and the
    /// assessment is allowed only when none were added. The automatic method adds stricter checks
    /// on top of the shared ones.
    /// </summary>
    public static OrderReconciliationAssessment Evaluate(
        OrderIntent intent,
        BrokerSessionSnapshot session,
        TradingLedgerSnapshot ledger,
        DateTimeOffset now,
        OrderReconciliationMethod method)
    {
        var reasons = new List<string>();
        var draft = intent.Plan.Draft;
        var first = intent.Plan.Reservation.FirstOrderId;
        if (!Enum.IsDefined(method))
            throw new InvalidDataException("Unsupported reconciliation method.");
        var selectableState = intent.State is OrderIntentState.SentAwaitingBroker or OrderIntentState.TransmissionClaimed
            or OrderIntentState.Uncertain;
        if (!selectableState)
            reasons.Add("Select a submitted or uncertain intention.");
        // The snapshot must start strictly after the transmission claim and no earlier than the
        // connection, so it cannot predate the send; a claim and a snapshot start at the same
        // instant fail. A missing LastReceivedAtUtc passes the final test because a lifted
        // comparison with null is false.
        var evidenceCurrent = session.State == BrokerConnectionState.Connected
            && session.ConnectedAtUtc.HasValue
            && BrokerConnectionIdentity.From(session).Key == intent.Plan.Connection.Key
            && ledger.State == TradingLedgerState.Ready
            && ledger.OpenOrdersComplete && ledger.CompletedOrdersComplete
            && ledger.ExecutionsComplete && ledger.Account == draft.Account
            && ledger.Connection == intent.Plan.Connection.Key
            && ledger.StartedAtUtc.HasValue
            && ledger.StartedAtUtc.Value >= session.ConnectedAtUtc
            && intent.TransmissionClaimedAtUtc.HasValue
            && ledger.StartedAtUtc.Value > intent.TransmissionClaimedAtUtc
            && ledger.StartedAtUtc.Value <= now
            && !(ledger.LastReceivedAtUtc > now);
        if (!evidenceCurrent)
            reasons.Add(
                "Refresh and complete the broker order/execution snapshot after this transmission attempt.");
        // Sorting by order id puts the parent first, because the legs are expected to use
        // consecutive ids starting at the reserved first id.
        var orders = ledger.Orders.Where(
            o => o.ObservedInCurrentSnapshot
                  && o.Order.OrderReference == intent.Id
                  && o.Order.Account == draft.Account
                  && o.Order.Instrument.ConId == draft.Instrument.ConId)
            .OrderBy(o => o.Order.OrderId).ToArray();
        // The range check keeps first + 2 from overflowing. With first = 100, exactly ids 100, 101
        // and 102 must each appear once under the plan's client id.
        var observedIds = first is >= 0 and <= int.MaxValue - 2 && orders.Length == 3
                           && Enumerable.Range(first, 3).All(id => orders.Count(
                               o => o.Order.OrderId == id
                                     && o.Order.ClientId == intent.Plan.Connection.ClientId) == 1);
        if (!observedIds)
            reasons.Add(
                "All three exact bracket legs have not been observed. Missing orders do not prove non-transmission; no resend is allowed.");
        // The last reported status overrides the order's own status when one was received.
        if (orders.Any(o => (o.LastStatus?.Status ?? o.Order.Status) == "Inactive"))
            reasons.Add("A bracket leg is inactive/rejected. Resolve its protection before reconciling the intention.");
        var side = draft.Direction == OrderDirection.Buy ? "BUY" : "SELL";
        // The parent must have ParentId 0 and the draft's side, and each child must point to the
        // first id and take the opposite side. These checks run on whichever legs matched, even
        // when the id check above failed.
        if (orders.Any(
            o => (o.Order.ParentId != (o.Order.OrderId == first ? 0 : first))
                  || o.Order.Side != (o.Order.OrderId == first
                                         ? side
                                         : side == "BUY" ? "SELL" : "BUY")
                  || o.Order.Quantity is null or <= 0m || o.Order.Quantity > draft.Quantity))
            reasons.Add("Observed bracket links, sides or quantities differ from the prepared structure.");
        BracketProtectionAssessment? bracket = null;
        if (method == OrderReconciliationMethod.AutomaticProtectedBracketV1) {
            if (intent.State != OrderIntentState.SentAwaitingBroker)
                reasons.Add("Claimed or uncertain submissions require explicit operator reconciliation.");
            // Freshness means the last message falls between the snapshot start and now, and is no
            // older than the policy's MaxAccountAge. The generation must be non-blank, and the
            // account must appear in the session's comma-separated managed-account list.
            if (!(!(ledger.StartedAtUtc > now)
                  && (ledger.LastReceivedAtUtc.HasValue
                       && !(ledger.LastReceivedAtUtc.Value < ledger.StartedAtUtc)
                       && ledger.LastReceivedAtUtc.Value <= now
                       && now - ledger.LastReceivedAtUtc.Value <= intent.Policy.MaxAccountAge)
                  && !string.IsNullOrWhiteSpace(ledger.Generation)
                  && session.ManagedAccounts.Split(
                         ',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                     .Contains(draft.Account)))
                reasons.Add("Automatic reconciliation requires a fresh, current snapshot of a managed account.");
            if (orders.Any(o => o.Order.PermanentId <= 0)
                || orders.Select(o => o.Order.PermanentId).Distinct().Count() != 3)
                reasons.Add("Three distinct permanent broker identities are required for automatic reconciliation.");
            // Summing decimal quantities can throw on overflow, so the overflow is turned into a
            // reason instead of failing the evaluation.
            try {
                // For each leg, the sum of its non-superseded executions, matched by permanent id,
                // must equal the fill quantity recorded on the order.
                if (orders.Any(
                    o => ledger.Executions.Where(
                            e => !e.Superseded && e.Execution.PermanentId == o.Order.PermanentId)
                        .Sum(e => e.Execution.Quantity) != o.ExecutionQuantity))
                    reasons.Add("Observed fill aggregates do not match the retained effective executions.");
            } catch (OverflowException) {
                reasons.Add("Recorded execution quantities exceed the supported numeric range.");
            }
            if (observedIds) {
                // These indexes are valid only because observedIds proved three consecutive sorted
                // ids, giving parent, target and stop in that order.
                var parent = orders[0].Order;
                var target = orders[1].Order;
                var stop = orders[2].Order;
                // GoodTillDate is compared as UTC text in the yyyyMMdd-HH:mm:ss form. The stop
                // must be STP when the draft has no trailing amount and TRAIL otherwise, and both
                // children must share OCA group intent.Id with OCA type 2.
                if (orders.Any(
                        o => o.Order.Quantity != draft.Quantity || o.Order.OutsideRegularHours
                              || !string.IsNullOrEmpty(o.Order.NativeParametersIssue))
                    || parent.OrderType != "LMT" || parent.LimitPrice != draft.EntryLimit
                    || parent.TimeInForce != "GTD"
                    || parent.GoodTillDate != draft.GoodTillUtc.UtcDateTime
                        .ToString("yyyyMMdd-HH:mm:ss", CultureInfo.InvariantCulture)
                    || target.OrderType != "LMT" || target.LimitPrice != draft.TargetPrice
                    || target.TimeInForce != "GTC" || stop.TimeInForce != "GTC"
                    || stop.OrderType != (draft.TrailingAmount is null ? "STP" : "TRAIL")
                    || stop.StopPrice != draft.StopPrice
                    || stop.TrailingAmount != draft.TrailingAmount || stop.TrailingPercent is not null
                    || target.OcaGroup != intent.Id || stop.OcaGroup != intent.Id
                    || target.OcaType != 2 || stop.OcaType != 2)
                    reasons.Add("The visible bracket parameters changed or are incomplete; review them explicitly.");
            }
            // Bracket reasons are added only when the protection state is not Pending, Protected
            // or Closed.
            bracket = BracketProtectionEvaluator.Evaluate(intent, ledger);
            if (bracket.State is not (BracketProtectionState.Pending
                or BracketProtectionState.Protected
                or BracketProtectionState.Closed))
                reasons.AddRange(bracket.Reasons);
        }
        // Duplicate messages are collapsed. The bracket result stays null for any method other
        // than the automatic one.
        return new OrderReconciliationAssessment(
            reasons.Count == 0, [.. reasons.Distinct()], bracket);
    }

    public static OrderReconciliationEvidence Capture(
        OrderIntent intent,
        OrderRiskContext context,
        OrderReconciliationMethod method)
    {
        // The clearing matches the checks in Validate, which rejects stored evidence still holding
        // intents, journal entries, rejections, scheduled closes or nested proofs.
        var ledger = WithoutEvidence(context.Ledger) with {
            Intents = [], Journal = [], RiskRejections = [],
            StrategyPaperRuns = null, ScheduledCloses = [], Message = string.Empty
        };
        ledger = Copy(ledger);
        var session = Copy(context.Session with { StatusMessage = string.Empty });
        // Evaluate runs on the copied session and ledger, the same objects that are stored, so a
        // replay in Validate sees identical inputs.
        return new(method, intent.State, context.NowUtc, session, ledger,
            Evaluate(intent, session, ledger, context.NowUtc, method));
    }

    /// <summary>
    /// Evidence is accepted only on a reconciled intent whose proof was evaluated at its update time,
    /// and it must still pass when re-evaluated.
    /// </summary>
    public static void Validate(OrderIntent intent)
    {
        CombinedPaperContract.ValidateSource(intent);
        var proof = intent.Reconciliation;
        // An intention without a proof needs no further checks.
        if (proof is null) return;
        // EvaluatedAtUtc must equal UpdatedAtUtc, because the replay below uses that time as
        // "now".
        if (intent.State != OrderIntentState.Reconciled || proof.Ledger.Intents.Count != 0
            || proof.Ledger.Journal.Count != 0 || proof.Ledger.RiskRejections.Count != 0
            || proof.Ledger.AmendmentRiskChecks is not null
            || proof.Ledger.StrategyPaperRuns is { Count: > 0 } || proof.Ledger.ScheduledCloses.Count != 0
            || proof.Ledger.Liquidations.Any(i => i.Plan.Parent.Reconciliation is not null)
            || proof.Ledger.Protections.Any(i => i.Plan.Exposure.Parent.Reconciliation is not null)
            || proof.EvaluatedAtUtc != intent.UpdatedAtUtc
            || !proof.Assessment.Allowed)
            throw new InvalidDataException("Invalid or recursive reconciliation evidence.");
        // Re-evaluation uses the state before reconciliation, since Evaluate rejects a reconciled
        // intent.
        var previous = intent with { State = proof.PreviousState, Reconciliation = null };
        // Comparing serialized JSON catches any difference in the reason text, reason order or
        // bracket result, not just in Allowed.
        var recomputed = Evaluate(previous, proof.Session, proof.Ledger, proof.EvaluatedAtUtc, proof.Method);
        if (!recomputed.Allowed || JsonSerializer.Serialize(recomputed)
            != JsonSerializer.Serialize(proof.Assessment))
            throw new InvalidDataException("Reconciliation evidence no longer matches its recorded assessment.");
    }

    /// <summary>
    /// Requires that reconciling changed only the state, the proof and a non-decreasing
    /// UpdatedAtUtc. Plan and Policy are compared through their JSON form so that all nested
    /// content is covered.
    /// </summary>
    public static void ValidatePrevious(OrderIntent previous, OrderIntent reconciled)
    {
        var proof = reconciled.Reconciliation;
        if (proof is null)
            return;
        if (proof.PreviousState != previous.State
            || reconciled.TransmissionClaimedAtUtc != previous.TransmissionClaimedAtUtc
            || reconciled.Id != previous.Id
            || reconciled.CreatedAtUtc != previous.CreatedAtUtc
            || reconciled.UpdatedAtUtc < previous.UpdatedAtUtc
            || JsonSerializer.Serialize(reconciled.Plan)
                != JsonSerializer.Serialize(previous.Plan)
            || JsonSerializer.Serialize(reconciled.Policy)
                != JsonSerializer.Serialize(previous.Policy))
            throw new InvalidDataException(
                "Reconciliation evidence changed the original intention or transmission claim.");
    }

    public static void ValidateEvent(TradingEvent item)
    {
        // Only intent-change events that carry a proof are checked; all other events pass
        // untouched.
        if (item.Kind != TradingEventKind.OrderIntentChanged
            || item.Intent?.Reconciliation is null) return;
        Validate(item.Intent);
        // Because Validate ties UpdatedAtUtc to EvaluatedAtUtc, the event's receive time must also
        // equal the evaluation time.
        if (item.ReceivedAtUtc != item.Intent.UpdatedAtUtc
            || item.Account != item.Intent.Plan.Draft.Account
            || item.Connection != item.Intent.Plan.Connection.Key)
            throw new InvalidDataException("Reconciliation event identity or availability differs from its proof.");
    }

    /// <summary>
    /// Clears AmendmentRiskChecks and removes the proof from every intent, including parent intents
    /// nested in liquidation and protection plans. The input snapshot is left as it was.
    /// </summary>
    public static TradingLedgerSnapshot WithoutEvidence(TradingLedgerSnapshot ledger) => ledger with {
        AmendmentRiskChecks = null,
        Intents = [.. ledger.Intents.Select(i => i with { Reconciliation = null })],
        Liquidations = [
            .. ledger.Liquidations.Select(
                i => i with { Plan = i.Plan with {
                    Parent = i.Plan.Parent with { Reconciliation = null } } })
        ],
        Protections = [
            .. ledger.Protections.Select(
                i => i with { Plan = i.Plan with {
                    Exposure = i.Plan.Exposure with {
                        Parent = i.Plan.Exposure.Parent with { Reconciliation = null } } } })
        ]
    };

    /// <summary>
    /// A JSON round trip yields new object instances, so later changes to the source cannot alter
    /// stored evidence.
    /// </summary>
    private static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(
        JsonSerializer.Serialize(value))!;
}
