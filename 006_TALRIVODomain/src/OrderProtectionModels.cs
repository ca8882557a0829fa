/*
 * Describes and checks a protective stop order that may be paired with an OCA target leg. A plan
 * wraps a reviewed liquidation exposure with a stop price, an optional trailing amount and a
 * nominal risk figure. ValidatePlan recomputes that figure through NominalRisk and requires an
 * exact match. An intent adds identity, times, state and claim evidence;
 * OrderProtectionContract.Validate checks one intent alone, while OrderProtectionProgress.Validate
 * checks the step from a stored intent to its successor. OrderId, IsTarget and CanCancel map a
 * plan and its state to broker order ids and cancel eligibility.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>The optional target leg of an OCA protection pair.</summary>
public sealed record OrderProtectionTarget(decimal Price, OrderIdReservation Reservation);

/// <summary>A reviewed protective stop with an optional OCA target leg; serialized plans without a target stay compatible.</summary>
public sealed record OrderProtectionPlan(
    OrderLiquidationPlan Exposure,
    decimal StopPrice,
    decimal? TrailingAmount,
    decimal NominalStopRisk)
{
    /// <summary>
    /// Left out of the JSON when null, so a stop-only plan serializes without this key.
    /// OrderProtectionProgress compares plans by their serialized JSON, so this also shapes that
    /// comparison.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public OrderProtectionTarget? OcaTarget { get; init; }
}

/// <summary>Durable state for one protection order or OCA pair.</summary>
public sealed record OrderProtectionIntent
{
    public string Id { get; init; } = "";
    /// <summary>
    /// When Plan is missing, Validate fails through the null check in ValidatePlan.
    /// </summary>
    public OrderProtectionPlan Plan { get; init; } = null!;
    public OrderProtectionState State { get; init; }
    public DateTimeOffset CreatedAtUtc { get; init; }
    public DateTimeOffset UpdatedAtUtc { get; init; }
    public DateTimeOffset? TransmissionClaimedAtUtc { get; init; }
    public PaperSessionConsent? PaperConfirmation { get; init; }
    public decimal? ExecutedQuantity { get; init; }
    public decimal? RemainingExposure { get; init; }
    public string Message { get; init; } = "";
    /// <summary>
    /// Prepared counts as pending but not as possibly transmitted, while Uncertain counts as both.
    /// </summary>
    public bool IsPending => State is OrderProtectionState.Prepared
        or OrderProtectionState.TransmissionClaimed or OrderProtectionState.SentAwaitingBroker
        or OrderProtectionState.Uncertain;
    public bool MayHaveTransmitted => State is not (OrderProtectionState.Prepared
        or OrderProtectionState.StoppedBeforeSend or OrderProtectionState.Discarded);
}

/// <summary>Exact order identity and protection-risk checks for protective orders.</summary>
public static class OrderProtectionContract
{
    /// <summary>
    /// Throws InvalidDataException unless the reviewed exposure is valid, the stop and any trailing
    /// amount are positive, the recorded nominal risk replays exactly and an OCA target has its own
    /// positive price and reservation.
    /// </summary>
    public static void ValidatePlan(OrderProtectionPlan plan)
    {
        if (plan?.Exposure is null) throw new InvalidDataException("Missing protection exposure.");
        OrderLiquidationContract.ValidatePlan(plan.Exposure);
        // A null trailing amount passes the positivity check. The target leg must use the stop's
        // client id and a different first order id, so the two legs never share a broker id.
        // Because && binds tighter than ||, the target conditions apply only when a target exists.
        if (plan.StopPrice <= 0m || plan.TrailingAmount is <= 0m
            || plan.NominalStopRisk != NominalRisk(plan.Exposure, plan.StopPrice, plan.TrailingAmount)
            || plan.OcaTarget is { } target && (target.Price <= 0m || target.Reservation is null
                || target.Reservation.ClientId != plan.Exposure.Connection.ClientId
                || target.Reservation.FirstOrderId == plan.Exposure.Reservation.FirstOrderId))
            throw new InvalidDataException("Invalid protection stop, target or nominal risk.");
    }

    /// <summary>Throws InvalidDataException unless the intent, its plan and its claim evidence agree.</summary>
    public static void Validate(OrderProtectionIntent intent)
    {
        // A creation time of MinValue counts as unset, and an update may not predate creation.
        if (intent is null || string.IsNullOrWhiteSpace(intent.Id) || !Enum.IsDefined(intent.State)
            || intent.CreatedAtUtc == DateTimeOffset.MinValue || intent.UpdatedAtUtc < intent.CreatedAtUtc)
            throw new InvalidDataException("Invalid protection identity or time.");
        ValidatePlan(intent.Plan);
        // Past preparation a protection carries its claim time and the paper-session confirmation
        // of this connection and account.
        if (intent.State is not (OrderProtectionState.Prepared or OrderProtectionState.Discarded)
            && (intent.TransmissionClaimedAtUtc is not { } claimedAt || claimedAt == DateTimeOffset.MinValue
                || intent.PaperConfirmation is not { } evidence || evidence.Connection != intent.Plan.Exposure.Connection
                || evidence.Account != intent.Plan.Exposure.Parent.Plan.Draft.Account))
            throw new InvalidDataException("Missing protection claim or paper-session evidence.");
    }

    /// <summary>
    /// Asking for the target leg of a stop-only plan throws rather than falling back to the stop's
    /// id.
    /// </summary>
    public static int OrderId(OrderProtectionPlan plan, bool targetLeg) => targetLeg
        ? (plan.OcaTarget ?? throw new InvalidDataException("This protection has no target leg.")).Reservation.FirstOrderId
        : plan.Exposure.Reservation.FirstOrderId;

    /// <summary>
    /// Returns false for a stop-only plan, because the null target id never equals an order id.
    /// </summary>
    public static bool IsTarget(OrderProtectionPlan plan, BrokerOrder order) => plan.OcaTarget?.Reservation.FirstOrderId == order.OrderId;

    /// <summary>
    /// Observed protection can always be cancelled. The claimed, sent and uncertain states qualify
    /// only when the plan has an OCA target.
    /// </summary>
    public static bool CanCancel(OrderProtectionIntent intent) => intent.State == OrderProtectionState.ObservedProtection
        || (intent.Plan.OcaTarget is not null && intent.State is OrderProtectionState.TransmissionClaimed
            or OrderProtectionState.SentAwaitingBroker or OrderProtectionState.Uncertain);

    public static decimal NominalRisk(OrderLiquidationPlan exposure, decimal stop, decimal? trailing)
    {
        var parent = exposure.Parent.Plan.Draft;
        var instrument = parent.Instrument;
        var policy = exposure.Parent.Policy;
        // Exactly one prior order must carry the parent's id as its reference and its reserved
        // first order id. Single throws InvalidOperationException, not InvalidDataException, on
        // zero or several matches.
        var entry = exposure.PriorOrders.Single(item =>
            item.Order.OrderReference == exposure.Parent.Id &&
            item.Order.OrderId == exposure.Parent.Plan.Reservation.FirstOrderId);
        if (entry.ExecutionAveragePrice is not > 0 || policy.EstimatedFeePerUnitPerSide < 0 ||
            string.IsNullOrWhiteSpace(instrument.Currency) || instrument.Currency != policy.Currency)
            throw new InvalidDataException("Entry average, risk currency and estimated fees are required for stop review.");
        decimal multiplier;
        // Only a stock with a blank multiplier defaults to 1. A blank, unparsable or non-positive
        // multiplier on any other type throws.
        if (instrument.SecurityType == "STK" && string.IsNullOrWhiteSpace(instrument.Multiplier)) multiplier = 1;
        else if (!decimal.TryParse(instrument.Multiplier, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out multiplier) || multiplier <= 0)
            throw new InvalidDataException("A known contract multiplier is required for stop review.");
        // Example: a buy filled at 100 with stop 95, no trailing, multiplier 1, fee 0.01 and open
        // quantity 10 gives adverse 5 and risk 10 × (5 + 0.02) = 50.2. With trailing 7 the
        // distance becomes 7 and the risk 70.2.
        var adverse = parent.Direction == OrderDirection.Buy ? entry.ExecutionAveragePrice.Value - stop
            : stop - entry.ExecutionAveragePrice.Value;
        // A stop beyond entry on the favourable side clamps to zero, leaving only round-trip fees
        // unless a trailing amount applies.
        var adverseDistance = Math.Max(0, adverse);
        var stopDistance = Math.Max(adverseDistance, trailing ?? 0);
        return exposure.OpenQuantity * (stopDistance * multiplier + 2 * policy.EstimatedFeePerUnitPerSide);
    }
}

/// <summary>Validates phase transitions and immutable evidence of OCA protection intents.</summary>
public static class OrderProtectionProgress
{
    public static void Validate(OrderProtectionIntent? previous, OrderProtectionIntent next)
    {
        // Histories where neither record has a target are not checked here. Adding or removing a
        // target later still fails the plan comparison below.
        if (previous?.Plan.OcaTarget is null && next.Plan.OcaTarget is null) return;
        // The first stored OCA record has no predecessor to compare, so it only needs to be
        // Prepared.
        if (previous is null) { if (next.State != OrderProtectionState.Prepared) throw new InvalidDataException("OCA protection history must start with its complete prepared review."); return; }
        // Every accepted write must change state. A repeated state, such as Prepared to Prepared,
        // is rejected, and ObservedProtection, TerminalBeforeProtection, StoppedBeforeSend and
        // Discarded have no successors.
        var allowed = (previous.State, next.State) is
            (OrderProtectionState.Prepared, OrderProtectionState.TransmissionClaimed or OrderProtectionState.Discarded) or
            (OrderProtectionState.TransmissionClaimed, OrderProtectionState.SentAwaitingBroker or OrderProtectionState.Uncertain or
                OrderProtectionState.StoppedBeforeSend or OrderProtectionState.TerminalBeforeProtection or OrderProtectionState.ObservedProtection) or
            (OrderProtectionState.SentAwaitingBroker or OrderProtectionState.Uncertain,
                OrderProtectionState.ObservedProtection or OrderProtectionState.TerminalBeforeProtection);
        // True when something that must stay fixed changed. The plan is compared through its JSON
        // form, time may not go backwards, and once the previous record has left Prepared the
        // claim time and paper confirmation are frozen.
        var immutable = System.Text.Json.JsonSerializer.Serialize(previous.Plan) != System.Text.Json.JsonSerializer.Serialize(next.Plan) ||
            previous.CreatedAtUtc != next.CreatedAtUtc || previous.UpdatedAtUtc > next.UpdatedAtUtc ||
            (previous.State != OrderProtectionState.Prepared && (previous.TransmissionClaimedAtUtc != next.TransmissionClaimedAtUtc ||
                System.Text.Json.JsonSerializer.Serialize(previous.PaperConfirmation) != System.Text.Json.JsonSerializer.Serialize(next.PaperConfirmation)));
        if (!allowed || immutable) throw new InvalidDataException("OCA protection phase, immutable plan or claimed evidence changed.");
    }
}

/// <summary>Outcome of an order reconciliation: whether it is allowed, the reasons, and the bracket protection assessment.</summary>
public sealed record OrderReconciliationAssessment(
    bool Allowed,
    IReadOnlyList<string> Reasons,
    BracketProtectionAssessment Protection);
