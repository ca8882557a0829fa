namespace TALRIVO.Domain;

/// <summary>
/// Signal family a backtest or observation runs. Older spellings stand as aliases of the value they
/// name, so a stored number keeps its meaning.
/// </summary>
public enum BacktestStrategy
{
    FutureTrendFollowing = 0,
    AutoTrade = 1,
    Combined = 2,
    BuyAndHold = 3,
    StockTrendFollowing = 4,
    MeanReversion = 5,
    AutoSimulate = 6,
    Ftf = FutureTrendFollowing,
    FutureTrend = FutureTrendFollowing,
    FutureTrendBlock = FutureTrendFollowing,
    FutureTrendBreakout = FutureTrendFollowing,
    TrendFollowing = FutureTrendFollowing,
    Signal = FutureTrendFollowing,
    AutoTrading = AutoTrade,
    AutomatedLimit = AutoTrade,
    AutoTradeT2QualifiedBracket = AutoTrade,
    AutoTradeLateStartBracket = AutoTrade,
    Both = Combined,
    Blended = Combined,
    FtfAutoTrade = Combined,
    FutureTrendFollowingWithAutoTrade = Combined,
    CombinedAccountPriority = Combined,
    CombinedAutoTrading = Combined,
    CombinedIntraday = Combined,
    AutoTradeLegacy = Combined
}

/// <summary>Which member of a combined run is dispatched first.</summary>
public enum BacktestStrategyPriority
{
    FutureTrendFollowing = 0,
    AutoTrade = 1,
    FutureTrend = FutureTrendFollowing,
    Ftf = FutureTrendFollowing,
    FtfFirst = FutureTrendFollowing,
    FutureTrendFollowingFirst = FutureTrendFollowing,
    AutoTradeFirst = AutoTrade,
    Csv = AutoTrade
}

/// <summary>How displayed top-of-book size is consumed by simulated fills.</summary>
public enum BacktestLiquidityPolicy
{
    PreserveMeasuredConsumption = 0,
    DisplayedSizeReplenishesPerSnapshot = 1,
    NativeCapacity = 2,
    ExecutionTrades = 3,
    AnyTrade = 4,
    Midpoint = ExecutionTrades,
    Conservative = AnyTrade
}

public enum BacktestStudyPhase
{
    Pending = 0,
    Warmup = 1,
    Study = 2,
    Completed = 3,
    Failed = 4,
    Complete = Completed
}

public enum FutureTrendRuleSet
{
    V7AggressiveDataOnly = 0,
    Legacy = 1,
    Practical = 2,
    ReturnPathAggression = 3,
    Tma30 = 4
}

public enum BacktestExecutionModel
{
    RiskSupervised = 0,
    BracketOrder = 1,
    MarketSignal = 2,
    NextOpen = 3,
    NextQuoteSameCurrency = 4
}

/// <summary>Whether stop and target distances are money amounts or price points.</summary>
public enum BacktestProtectionUnit
{
    Amount = 0,
    Points = 1,
    Ticks = 2,
    Currency = Amount,
    NativeAmount = Amount,
    Price = Points,
    PricePoints = Points
}

public enum BacktestFxPolicy
{
    None = 0,
    RecordedQuotes = 1,
    SameDayIntegrated = 2,
    BrokerSnapshot = 3,
    RequireTradeDate = 4,
    AccountCurrencyOnly = None,
    VerifiedSameCurrencyOnly = None,
    Recorded = RecordedQuotes
}

public enum BacktestFillModel
{
    Optimistic = 0,
    Pessimistic = 1
}

/// <summary>How an AutoTrade candidate of a combined run is admitted against the shared account.</summary>
public enum AutoTradeAdmissionMode
{
    Simulation = 0,
    SequentialRiskGate = 1,
    Immediate = 2,
    Live = 3,
    FullyPriced = 4,
    ContinuousAdmission = 5,
    RawPersonalities = 6,
    Sequential = SequentialRiskGate
}
