namespace TALRIVO.Domain;

/// <summary>One planned simulated bracket: entry limit, protective stop and target of one signal.</summary>
public sealed record SimulatedBracketPlan(
    string Id,
    string InstrumentKey,
    int Direction,
    decimal Quantity,
    decimal EntryLimit,
    decimal StopPrice,
    decimal TargetPrice,
    decimal Multiplier,
    decimal Tick,
    long SignalSequence,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset ActiveAtUtc,
    DateTimeOffset ExpiresAtUtc,
    DateTimeOffset? LiquidateAtUtc,
    decimal TrailingDistance)
{
    /// <summary>
    /// Init-only extras default to zero, null or empty, so a plan built from the positional
    /// arguments alone is complete.
    /// </summary>
    public long EntryQuoteSequence { get; init; }
    public DateTimeOffset? EntryQuoteTimestampUtc { get; init; }
    public string Currency { get; init; } = string.Empty;
    public string SecurityType { get; init; } = string.Empty;
    public int ConId { get; init; }
    public string Strategy { get; init; } = string.Empty;
    public FxConversionEvidence? RiskConversion { get; init; }
    public SimulatedPortfolioRisk? AdmissionRisk { get; init; }
}

/// <summary>One open simulated position valued at its latest executable mark.</summary>
public sealed record SimulatedPositionSnapshot(
    string BracketId,
    string InstrumentKey,
    string Currency,
    string SecurityType,
    decimal SignedQuantity,
    decimal AverageEntryPrice,
    decimal StopPrice,
    decimal TargetPrice,
    decimal NativeUnrealized,
    decimal NativeAssetValue,
    decimal? MarkPrice,
    DateTimeOffset? MarkTimeUtc,
    bool MarkFresh)
{
    /// <summary>
    /// Strategy is empty unless it is set explicitly.
    /// </summary>
    public string Strategy { get; init; } = string.Empty;
}

/// <summary>Cash, realized result and fees held in one currency of the simulated account.</summary>
public sealed record SimulatedCurrencyBalance(
    string Currency,
    decimal Cash,
    decimal RealizedGross,
    decimal Fees,
    decimal NativeUnrealized,
    decimal NativeAssetValue,
    decimal? PropertyInAccountCurrency,
    FxConversionEvidence? PropertyConversion);

/// <summary>The simulated account valued in its account currency; null totals mean a missing conversion or mark.</summary>
public sealed record SimulatedAccountValuation(
    DateTimeOffset ValuedAtUtc,
    string Currency,
    decimal? Equity,
    decimal? RealizedNet,
    decimal? Unrealized,
    decimal? Fees,
    IReadOnlyList<SimulatedCurrencyBalance> Balances,
    IReadOnlyList<string> Issues);

/// <summary>
/// Published state of a backtest: the headline figures, the evidence lists and the study progress.
/// </summary>
public sealed record BacktestResult(
    BacktestConfiguration Configuration,
    decimal? Equity,
    decimal? RealizedNet,
    decimal? Unrealized,
    decimal? MaximumDrawdown,
    decimal? OpenQuantity,
    string Status,
    IReadOnlyList<SimulatedFill> Fills,
    IReadOnlyList<SimulatedClosedTrade> ClosedTrades,
    IReadOnlyList<FutureTrendDecision> Decisions)
{
    /// <summary>
    /// Version strings default to empty, not null.
    /// </summary>
    public string SignalRuleVersion { get; init; } = string.Empty;
    public string ExecutionModelVersion { get; init; } = string.Empty;
    /// <summary>
    /// Study and every list below default to empty, so readers need no null checks. The exceptions
    /// are StrategyDispatches, LiquidityStatistics, PortfolioRisk and Account, which stay null when
    /// absent.
    /// </summary>
    public BacktestStudyProgress Study { get; init; } = new();
    public IReadOnlyList<BacktestCoverageRow> Coverage { get; init; } = [];
    /// <summary>
    /// Unlike the other lists, this one is null when not set.
    /// </summary>
    public IReadOnlyList<BacktestStrategyDispatch>? StrategyDispatches { get; init; }
    public SimulatedLiquidityStatistics? LiquidityStatistics { get; init; }
    public IReadOnlyList<AutoTradeDecision> AutoTradeDecisions { get; init; } = [];
    public IReadOnlyList<BacktestEquityPoint> EquityCurve { get; init; } = [];
    public IReadOnlyList<SimulatedBracketPlan> Brackets { get; init; } = [];
    public IReadOnlyList<SimulatedOrderEvent> OrderEvents { get; init; } = [];
    public IReadOnlyList<SimulatedWorkingOrder> WorkingOrders { get; init; } = [];
    public IReadOnlyList<SimulatedPositionSnapshot> Positions { get; init; } = [];
    public SimulatedPortfolioRisk? PortfolioRisk { get; init; }
    public SimulatedAccountValuation? Account { get; init; }
    /// <summary>
    /// Unlike the nullable MaximumDrawdown, this is always a number, zero by default.
    /// </summary>
    public decimal ObservedMaximumDrawdown { get; init; }
    public int PendingSignalBars { get; init; }
    public DateTimeOffset? LastPositionMarkUtc { get; init; }
    /// <summary>
    /// There are three states here: null means no mark has been taken, while true or false reports
    /// freshness.
    /// </summary>
    public bool? PositionMarkFresh { get; init; }
}
