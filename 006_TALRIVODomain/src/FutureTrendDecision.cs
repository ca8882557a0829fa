namespace TALRIVO.Domain;

/// <summary>
/// Why a future-trend block or its execution was accepted or refused. Accepted is the one admitted
/// outcome; every other value is a refusal. Older spellings are aliases of the value they name.
/// </summary>
public enum FutureTrendDecisionReason
{
    Accepted = 0,
    Ignored = 1,
    InvalidBase = 2,
    Disagreement = 3,
    RelativeFlat = 4,
    TradingDisabled = 5,
    StrategyDisabled = 6,
    DailyLossLimit = 7,
    RiskValuationMissing = 8,
    OutsideWindow = 9,
    Occupied = 10,
    InvalidQuoteTick = 11,
    ExistingPosition = 12,
    PortfolioPositionLimit = 13,
    UnsupportedInstrument = 14,
    MultiCurrencyUnsupported = 15,
    FxUnavailable = 16,
    MissingQuote = 17,
    InsufficientMargin = 18,
    SessionEnded = 19,
    OutsideTradingHours = 20,
    PortfolioStopRiskExceeded = 21,
    PortfolioGrossExposureExceeded = 22,
    InvalidSpecification = 23,
    InvalidStopDistance = 24,
    Submitted = Accepted,
    Executed = Accepted,
    Signal = Accepted,
    Ready = Accepted,
    Entry = Accepted,
    SeedRequested = Accepted,
    MissingBenchmarkBar = Ignored,
    InvalidBenchmarkPrice = InvalidBase,
    SignalsDisagree = Disagreement,
    ZeroRelativePerformance = RelativeFlat,
    NewEntriesDisabled = TradingDisabled,
    EntriesDisabled = StrategyDisabled,
    DailyLockIgnored = DailyLossLimit,
    RiskValuationIncomplete = RiskValuationMissing,
    OutsideEntryWindow = OutsideWindow,
    PositionOccupied = Occupied,
    InstrumentUnavailable = UnsupportedInstrument,
    UnsupportedCurrency = MultiCurrencyUnsupported,
    FxRateUnavailable = FxUnavailable,
    FxConversionMissing = FxUnavailable,
    UnsupportedFxRatio = FxUnavailable,
    NoExecutableMarket = MissingQuote,
    QuoteUnavailable = MissingQuote,
    InsufficientCash = InsufficientMargin,
    SessionClosed = SessionEnded,
    ContractDataUnavailable = InvalidSpecification,
    MaximumConcurrentPositions = PortfolioPositionLimit,
    RiskBudget = PortfolioStopRiskExceeded,
    MaximumGrossExposure = PortfolioGrossExposureExceeded
}

/// <summary>
/// One 13-bar future-trend block: its endpoints on the source and the benchmark, the relative
/// performance, the chosen candidate and direction, and the reason it was accepted or refused.
/// </summary>
public sealed record FutureTrendDecision(
    long Sequence,
    DateTimeOffset AvailableAtUtc,
    DateTimeOffset BlockStartUtc,
    DateTimeOffset BlockEndUtc,
    decimal SourceFirst,
    decimal SourceLast,
    decimal? BenchmarkFirst,
    decimal? BenchmarkLast,
    decimal? RelativePercent,
    string? CandidateKey,
    int Direction,
    FutureTrendDecisionReason Reason,
    FutureTrendEntryGate Gate);
