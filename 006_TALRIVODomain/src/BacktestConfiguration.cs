using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>
/// Immutable settings of one backtest or observed strategy: the instruments, the signal family,
/// bracket sizing, the portfolio limits and the execution model. Defaults describe a valid
/// single-slot future-trend run.
/// </summary>
public sealed record BacktestConfiguration
{
    public BacktestStrategy Strategy { get; init; } = BacktestStrategy.FutureTrendFollowing;
    /// <summary>Set only for combined runs; omitted from JSON otherwise.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public BacktestStrategyPriority? StrategyPriority { get; init; }
    public FutureTrendRuleSet RuleSet { get; init; } = FutureTrendRuleSet.V7AggressiveDataOnly;
    public BacktestExecutionModel ExecutionModel { get; init; } = BacktestExecutionModel.RiskSupervised;
    public string SourceKey { get; init; } = "FUT:CAC40";
    public string BenchmarkKey { get; init; } = "FUT:YM";
    public int WindowBars { get; init; } = 13;
    public string TradingTimeZoneId { get; init; } = "Europe/Paris";
    public TimeOnly TradingStart { get; init; } = new(09, 05);
    public TimeOnly TradingEnd { get; init; } = new(17, 05);
    public TimeOnly LiquidationTime { get; init; } = new(17, 31);
    public bool LiquidateAtSessionEnd { get; init; } = true;
    public DateTimeOffset? StudyStartUtc { get; init; }
    public DateTimeOffset? StudyEndUtc { get; init; }
    public decimal Quantity { get; init; } = 1m;
    public BacktestProtectionUnit ProtectionUnit { get; init; } = BacktestProtectionUnit.Points;
    public decimal StopAmount { get; init; } = 100m;
    public decimal TargetAmount { get; init; } = 200m;
    public decimal StopPoints { get; init; } = 10m;
    public decimal TargetPoints { get; init; } = 20m;
    public bool TrailingStop { get; init; }
    public TimeSpan EntryTimeout { get; init; } = TimeSpan.FromMinutes(1);
    public TimeSpan ExecutionLatency { get; init; }
    public TimeSpan MaxQuoteAge { get; init; } = TimeSpan.FromSeconds(10);
    public int SlippageTicks { get; init; }
    public BacktestFillModel FillModel { get; init; }
    public decimal FeePerUnit { get; init; } = 1m;
    public string AccountCurrency { get; init; } = "EUR";
    public decimal InitialCash { get; init; } = 10_000m;
    public decimal MaximumDailyLoss { get; init; } = 250m;
    public int MaximumConcurrentPositions { get; init; } = 1;
    /// <summary>Null means no portfolio stop-risk limit.</summary>
    public decimal? MaximumPortfolioStopRisk { get; init; } = 100m;
    /// <summary>Null means no gross exposure limit.</summary>
    public decimal? MaximumGrossExposure { get; init; } = 25_000m;
    public decimal PortfolioMaximumShareableMargin { get; init; }
    public decimal PortfolioMaximumFuturesDirectionalExposure { get; init; }
    public decimal PortfolioDailyLossHaircut { get; init; }
    public BacktestFxPolicy FxPolicy { get; init; }
    public TimeSpan MaxFxQuoteAge { get; init; } = TimeSpan.FromMinutes(1);
    public decimal FxHaircutBasisPoints { get; init; }
    /// <summary>Null in runs saved before the policy existed; read as the enum's default.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public BacktestLiquidityPolicy? LiquidityPolicy { get; init; }
    public AutoTradeConfiguration AutoTrade { get; init; } = new();
    /// <summary>Null for runs saved before admission modes existed; omitted from JSON then.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public AutoTradeAdmissionMode? AutoTradeAdmission { get; init; }
    public bool AutoTradePortfolioEntryOnly { get; init; }
}
