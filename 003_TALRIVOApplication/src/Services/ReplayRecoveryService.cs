using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed record ReplayRecoveryRequest
{
    public string RecordingPath { get; init; } = string.Empty;

    public DateOnly SessionDate { get; init; }

    /// <summary>
    /// Optional; null is allowed and there is no default value.
    /// </summary>
    public ReplaySessionPlan? SessionPlan { get; init; }

    /// <summary>
    /// Defaults to an empty list rather than null, so callers can enumerate it without a null
    /// check.
    /// </summary>
    public IReadOnlyList<ReplayInstrument> Instruments { get; init; } = Array.Empty<ReplayInstrument>();

    /// <summary>
    /// Defaults to true, so a request that does not set it asks for historical quotes to be
    /// included.
    /// </summary>
    public bool IncludeHistoricalQuotes { get; init; } = true;

    public bool UseRegularTradingHours { get; init; }

    public bool ReplaceExistingInstrumentData { get; init; }
}

public sealed record ReplayRecoveryProgress
{
    public int InstrumentIndex { get; init; }

    public int InstrumentCount { get; init; }

    public string InstrumentKey { get; init; } = string.Empty;

    public string InstrumentLabel { get; init; } = string.Empty;

    public DateOnly SessionDate { get; init; }

    public string ScheduleSource { get; init; } = string.Empty;

    public string Phase { get; init; } = string.Empty;

    public int BarCount { get; init; }

    public int TradeCount { get; init; }

    public int QuoteCount { get; init; }

    public int TickPages { get; init; }
}

public sealed record ReplayRecoveryInstrumentResult
{
    public string InstrumentKey { get; init; } = string.Empty;

    public string InstrumentLabel { get; init; } = string.Empty;

    public DateOnly SessionDate { get; init; }

    public string ScheduleSource { get; init; } = string.Empty;

    public string ScheduleEvidence { get; init; } = string.Empty;

    public bool Committed { get; init; }

    public int BarCount { get; init; }

    public int TradeCount { get; init; }

    public int QuoteCount { get; init; }

    public int ExpectedBarCount { get; init; }

    public int TickPages { get; init; }

    public string Message { get; init; } = string.Empty;
}

public sealed record ReplayRecoveryResult
{
    /// <summary>
    /// Defaults to an empty list, so both counts start at zero.
    /// </summary>
    public IReadOnlyList<ReplayRecoveryInstrumentResult> Instruments { get; init; } =
        Array.Empty<ReplayRecoveryInstrumentResult>();

    /// <summary>
    /// Recounted on every access by a full pass over Instruments; the result is not cached. Every
    /// entry lands in exactly one of CommittedCount and FailedCount, so the two always sum to
    /// Instruments.Count.
    /// </summary>
    public int CommittedCount => Instruments.Count(item => item.Committed);

    public int FailedCount => Instruments.Count(item => !item.Committed);
}
