namespace TALRIVO.Domain;

/// <summary>
/// Why an AutoTrade evaluation admitted a candidate or not. Admitted is the one accepted outcome;
/// older spellings are aliases of the value they name.
/// </summary>
public enum AutoTradeDecisionReason
{
    Admitted = 0,
    TradingDisabled = 1,
    StrategyDisabled = 2,
    MarketIndexUnavailable = 3,
    DailyLossHit = 4,
    RiskValuationUnavailable = 5,
    EntryWindowClosed = 6,
    EntryIntervalActive = 7,
    SlotsUnavailable = 8,
    NoCandidate = 9,
    None = Admitted,
    Accepted = Admitted,
    Entry = Admitted,
    SignalAccepted = Admitted,
    SignalGenerated = Admitted,
    AutoTradeDisabled = StrategyDisabled,
    SignalSourceUnavailable = MarketIndexUnavailable,
    DailyLossLimitReached = DailyLossHit,
    OrderRiskUnverifiable = RiskValuationUnavailable,
    OutsideEntryWindow = EntryWindowClosed,
    EntryCooldownActive = EntryIntervalActive,
    NoOpenSlot = SlotsUnavailable
}

/// <summary>Why one candidate stock was excluded from AutoTrade ranking.</summary>
public enum AutoTradeExclusion
{
    Disabled,
    Quote,
    Halted,
    Occupied,
    SecurityType,
    Currency,
    MissingLiquidity,
    BarInterval,
    MinuteAverage,
    MeanNotional,
    IndustryDirection,
    ActivityDirection,
    RelativeStrength,
    RelativeDirection,
    RecentPriceLevel,
    Size,
    Shortable,
    QuoteUnavailable = Quote,
    HaltPolicy = Halted,
    WrongMarket = Currency,
    NoExtremeBreakout = RecentPriceLevel,
    ShortBorrowUnavailable = Shortable
}

/// <summary>
/// Rank of an industry or activity group. Strong groups lead upward moves and Weak groups lead
/// downward ones; None is a group without any average.
/// </summary>
public enum AutoTradeGroupDirection
{
    None = 0,
    Strong = 1,
    Weak = 2,
    Balanced = 3,
    Inactive = None,
    Up = Strong,
    Long = Strong,
    Down = Weak,
    Short = Weak
}
