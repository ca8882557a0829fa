using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>
/// Immutable snapshot of one account's ledger; collections default to empty arrays, so a fresh
/// instance never holds null lists and starts in Empty with the account-selection prompt
/// as its message.
/// </summary>
public sealed record TradingLedgerSnapshot
{
    public string Account { get; init; } = "";
    public string Connection { get; init; } = "";
    public string Generation { get; init; } = "";
    public TradingLedgerState State { get; init; } = TradingLedgerState.Empty;
    /// <summary>
    /// These three flags start false and each records whether its own stream (open orders,
    /// completed orders, executions) has been reported complete.
    /// </summary>
    public bool OpenOrdersComplete { get; init; }
    public bool CompletedOrdersComplete { get; init; }
    public bool ExecutionsComplete { get; init; }
    public DateTimeOffset? StartedAtUtc { get; init; }
    public IReadOnlyList<OrderIntent> Intents { get; init; } = Array.Empty<OrderIntent>();
    public IReadOnlyList<OrderCancellationIntent> Cancellations { get; init; } = Array.Empty<OrderCancellationIntent>();
    public IReadOnlyList<OrderAmendmentIntent> Amendments { get; init; } = Array.Empty<OrderAmendmentIntent>();
    public IReadOnlyList<OrderProtectionIntent> Protections { get; init; } = Array.Empty<OrderProtectionIntent>();
    public IReadOnlyList<OrderLiquidationIntent> Liquidations { get; init; } = Array.Empty<OrderLiquidationIntent>();

    /// <summary>
    /// WhenWritingNull only drops this list when it was explicitly set to null; the default empty
    /// array is still written as an empty list.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<StrategyPaperProgress> StrategyPaperRuns { get; init; } = Array.Empty<StrategyPaperProgress>();
    public IReadOnlyList<ScheduledCloseProgress> ScheduledCloses { get; init; } = Array.Empty<ScheduledCloseProgress>();
    public IReadOnlyList<OrderRiskRejection> RiskRejections { get; init; } = Array.Empty<OrderRiskRejection>();
    /// <summary>
    /// Null when the ledger holds no amendment checks, as every reader expects, and then omitted
    /// from JSON, so a snapshot read back from JSON has none either.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<OrderAmendmentRiskCheck>? AmendmentRiskChecks { get; init; }
    public DateTimeOffset? LastReceivedAtUtc { get; init; }
    public string Message { get; init; } = "Select an account to observe its orders and executions.";
    public IReadOnlyList<ObservedOrder> Orders { get; init; } = Array.Empty<ObservedOrder>();
    public IReadOnlyList<ObservedExecution> Executions { get; init; } = Array.Empty<ObservedExecution>();
    public IReadOnlyList<TradingJournalEntry> Journal { get; init; } = Array.Empty<TradingJournalEntry>();
}
