namespace TALRIVO.Domain;

/// <summary>One FIFO match of an opening lot with a closing execution.</summary>
public sealed record AccountedTradeLot(
    string InstrumentKey,
    string Symbol,
    string Currency,
    decimal Multiplier,
    string OpeningExecutionId,
    string ClosingExecutionId,
    DateTimeOffset OpenedAtUtc,
    DateTimeOffset ClosedAtUtc,
    decimal SignedQuantity,
    decimal EntryPrice,
    decimal ExitPrice,
    decimal GrossProfit,
    decimal? EntryFees,
    decimal? ExitFees,
    decimal? NetProfit,
    string OpeningStrategy,
    string ClosingStrategy)
{
    public TimeSpan HoldingTime => ClosedAtUtc - OpenedAtUtc;
}

/// <summary>A lot still open after matching, with its remaining share of the opening fees.</summary>
public sealed record AccountedOpenLot(
    string InstrumentKey,
    string Symbol,
    string Currency,
    string ExecutionId,
    DateTimeOffset OpenedAtUtc,
    decimal SignedQuantity,
    decimal Price,
    decimal? RemainingFees,
    string Strategy);

/// <summary>
/// FIFO reconstruction of realized trades from one account's observed executions, with the inputs
/// it was built from so that it can be rebuilt and compared.
/// </summary>
public sealed record TradeAccountingReport
{
    public int SchemaVersion { get; init; } = 1;
    public string Method { get; init; } = "observed-execution-fifo-v1";
    public string ProductVersion { get; init; } = "";
    public string Account { get; init; } = "";
    public string Connection { get; init; } = "";
    public TradingLedgerState SourceState { get; init; }
    public DateTimeOffset? ObservedThroughUtc { get; init; }
    public TradeAccountingConfiguration Configuration { get; init; } = new();
    public string InputSha256 { get; init; } = "";
    public int EffectiveExecutions { get; init; }
    public int SupersededExecutions { get; init; }
    public IReadOnlyList<ObservedExecution> Executions { get; init; } = [];
    public IReadOnlyList<OrderIntent> Intentions { get; init; } = [];
    public IReadOnlyList<OrderLiquidationIntent> Liquidations { get; init; } = [];
    public IReadOnlyList<OrderProtectionIntent> Protections { get; init; } = [];
    public IReadOnlyList<AccountedTradeLot> ClosedLots { get; init; } = [];
    public IReadOnlyList<AccountedOpenLot> OpenLots { get; init; } = [];
    public IReadOnlyList<TradeAccountingAggregate> Totals { get; init; } = [];
    public IReadOnlyList<TradeAccountingAggregate> Daily { get; init; } = [];
    public IReadOnlyList<TradeAccountingAggregate> Strategies { get; init; } = [];
    public IReadOnlyList<RealizedTradePoint> RealizedCurve { get; init; } = [];
    public IReadOnlyList<TradeAccountingIssue> Issues { get; init; } = [];
    public string Assumptions { get; init; } =
        "First-in first-out matching of the observed, latest-revision broker executions per contract. " +
        "Prices, multipliers and fees are as reported; lots without a known fee have no net result. " +
        "Open lots are not marked to market.";
}
