namespace TALRIVO.Domain;

/// <summary>Five-second bar coverage of one instrument in a recording.</summary>
public sealed record ReplayInstrumentCoverage
{
    public string InstrumentKey { get; init; } = string.Empty;
    public string DisplaySymbol { get; init; } = string.Empty;
    public IReadOnlyList<DateOnly> MarketDates { get; init; } = [];
    public long BarEvents { get; init; }
    public long ContextBarEvents { get; init; }
    /// <summary>Null when no session schedule was known for the observed market dates.</summary>
    public long? ExpectedBars { get; init; }
    public long UniqueBars { get; init; }
    public long DuplicateBars { get; init; }
    public long ConflictingBars { get; init; }
    public long MissingBars { get; init; }
    public long OutOfSessionBars { get; init; }
    public long OffGridBars { get; init; }
    public long InvalidBars { get; init; }
    public long TradePrints { get; init; }
    public long ContextTradePrints { get; init; }
    public long QuoteEvents { get; init; }
    public long ContextQuoteEvents { get; init; }
    public DateTimeOffset? FirstBarUtc { get; init; }
    public DateTimeOffset? LastBarUtc { get; init; }
    public double? DominantIntervalSeconds { get; init; }
    public long CadenceAnomalies { get; init; }
    public ReplayCoverageStatus Status { get; init; }
    public string Detail { get; init; } = string.Empty;

    public string StatusLabel => Status switch
    {
        ReplayCoverageStatus.Complete => "complete",
        ReplayCoverageStatus.CompleteWithDuplicates => "complete with duplicates",
        ReplayCoverageStatus.Incomplete => "incomplete",
        ReplayCoverageStatus.Invalid => "anomalous",
        _ => "unverifiable"
    };
}

/// <summary>Coverage of every instrument of a recording and the totals over them.</summary>
public sealed record ReplayCoverageReport
{
    public IReadOnlyList<ReplayInstrumentCoverage> Instruments { get; init; } = [];
    public IReadOnlyList<DateOnly> MarketDates { get; init; } = [];
    public long BarEvents { get; init; }
    public long ContextBarEvents { get; init; }
    public long UniqueBars { get; init; }
    public long DuplicateBars { get; init; }
    public long ConflictingBars { get; init; }
    /// <summary>Duplicates exist and every one agreed with its first copy, so they can be compacted.</summary>
    public bool HasIdenticalBarDuplicates => DuplicateBars > 0 && ConflictingBars == 0;

    /// <summary>The instrument's entry, matched without regard to case; null when the recording holds none.</summary>
    public ReplayInstrumentCoverage? Find(string instrumentKey) =>
        Instruments.FirstOrDefault(item => item.InstrumentKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase));
}
