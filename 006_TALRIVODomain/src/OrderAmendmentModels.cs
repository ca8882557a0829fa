namespace TALRIVO.Domain;

/// <summary>
/// The requested new values of one order; a null value stays unchanged. Only one leg changes per
/// amendment.
/// </summary>
public sealed record OrderAmendmentChange(
    decimal? LimitPrice = null,
    decimal? StopPrice = null,
    decimal? TrailingAmount = null,
    decimal? TotalQuantity = null);

/// <summary>
/// A reviewed amendment of one bracket order: the cancellation baseline fields, the change, the
/// bracket legs and the projected nominal stop risk.
/// </summary>
public sealed record OrderAmendmentPlan(
    string ParentIntentId,
    BrokerConnectionIdentity Connection,
    string TradingGeneration,
    ObservedOrder Target,
    decimal AccountPosition,
    BracketProtectionAssessment Protection,
    bool LinkedOrderRiskAcknowledged,
    DateTimeOffset ReviewedAtUtc,
    OrderAmendmentChange Change,
    IReadOnlyList<ObservedOrder> Bracket,
    decimal NominalStopRisk)
{
    public string ExpectedNativeFingerprint { get; init; } = "";
    public string ExpectedNativeQuantityIndependentFingerprint { get; init; } = "";
    public IReadOnlyList<ObservedOrder> OtherOrders { get; init; } = [];
    /// <summary>Set when the amended order is a leg of a replacement protection.</summary>
    public OrderProtectionIntent? ReplacementStop { get; init; }
    /// <summary>One above the highest revision recorded for the same replacement stop.</summary>
    public int ReplacementRevision { get; init; }
}

/// <summary>The risk figures and reasons of one amendment evaluation.</summary>
public sealed record OrderAmendmentRiskReport(
    decimal? NominalStopRisk,
    OrderRiskReport? EntryRisk,
    AccountStopRiskAmendmentAssessment? WorkingAccountRisk,
    IReadOnlyList<string> Reasons)
{
    public bool Allowed => Reasons.Count == 0;
}

/// <summary>Replayable evidence of one amendment risk check at one stage.</summary>
public sealed record OrderAmendmentRiskCheck
{
    public int SchemaVersion { get; init; } = 1;
    public string Id { get; init; } = "";
    public string AmendmentId { get; init; } = "";
    public OrderAmendmentRiskStage Stage { get; init; }
    public string ProductVersion { get; init; } = "";
    public OrderIntent Parent { get; init; } = null!;
    public OrderProtectionIntent? ReplacementStop { get; init; }
    public int LegOffset { get; init; }
    public OrderAmendmentChange Change { get; init; } = null!;
    public bool LinkedRiskAcknowledged { get; init; }
    public OrderRiskContext Context { get; init; } = null!;
    public OrderAmendmentPlan? ExpectedReview { get; init; }
    public OrderAmendmentRiskReport Report { get; init; } = null!;
}

/// <summary>Identity, change and claim checks of amendment intents.</summary>
public static class OrderAmendmentContract
{
    /// <summary>True for a native order fingerprint: "native-v1:" and 64 hex digits.</summary>
    public static bool Fingerprint(string? value) =>
        value is { Length: 74 } && value.StartsWith("native-v1:", StringComparison.Ordinal) && value[10..].All(Uri.IsHexDigit);

    /// <summary>The cancellation review an amendment rests on, so ownership rules are shared.</summary>
    public static OrderCancellationPlan Baseline(OrderAmendmentPlan plan) =>
        new(plan.ParentIntentId, plan.Connection, plan.TradingGeneration, plan.Target, plan.AccountPosition,
            plan.Protection, plan.LinkedOrderRiskAcknowledged, plan.ReviewedAtUtc) { ReplacementStop = plan.ReplacementStop };

    /// <summary>
    /// Throws InvalidDataException unless the change sets at least one positive value that the
    /// order carries: a limit price for limit orders, a stop or trailing amount for stop orders.
    /// </summary>
    public static void ValidateChange(BrokerOrder order, OrderAmendmentChange change)
    {
        if (order is null || change is null
            || change is { LimitPrice: null, StopPrice: null, TrailingAmount: null, TotalQuantity: null }
            || new[] { change.LimitPrice, change.StopPrice, change.TrailingAmount, change.TotalQuantity }.Any(value => value is <= 0m)
            || change.LimitPrice is not null && order.LimitPrice is null
            || (change.StopPrice is not null || change.TrailingAmount is not null) && order.StopPrice is null && order.TrailingAmount is null)
            throw new InvalidDataException("The amendment must change a positive price, trailing amount or quantity that the order carries.");
    }

    public static void Validate(OrderAmendmentIntent intent)
    {
        var plan = intent?.Plan;
        if (intent is null || plan?.Target?.Order is null || plan.Connection is null || plan.Change is null
            || plan.Bracket is null || plan.OtherOrders is null || string.IsNullOrWhiteSpace(intent.Id)
            || !Enum.IsDefined(intent.State) || intent.CreatedAtUtc == DateTimeOffset.MinValue
            || intent.UpdatedAtUtc < intent.CreatedAtUtc || string.IsNullOrWhiteSpace(plan.TradingGeneration)
            || !OrderCancellationContract.OwnsTarget(Baseline(plan)))
            throw new InvalidDataException("Invalid reviewed amendment identity or evidence.");
        ValidateChange(plan.Target.Order, plan.Change);
        // Past preparation an amendment carries its claim time and the paper-session confirmation
        // of this connection and account.
        if (intent.State is not (OrderAmendmentState.Prepared or OrderAmendmentState.Discarded)
            && (intent.TransmissionClaimedAtUtc is not { } claimedAt || claimedAt == DateTimeOffset.MinValue
                || intent.PaperConfirmation is not { } evidence || evidence.Connection != plan.Connection
                || evidence.Account != plan.Target.Order.Account))
            throw new InvalidDataException("Missing amendment claim or paper-session evidence.");
    }
}
