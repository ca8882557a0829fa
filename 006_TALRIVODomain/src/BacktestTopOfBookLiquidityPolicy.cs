using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>
/// One simulated fill against a single top-of-book quote. The quantity fields are decimals, and a
/// partial take of a 10-lot quote with 4 left might read displayed 10, available before 4, consumed
/// 3, available after 1.
/// </summary>
public sealed record SimulatedLiquidityConsumption(
    BacktestLiquidityPolicy Policy,
    string BookIdentity,
    string Side,
    decimal QuotePrice,
    long QuoteSequence,
    string SourceRecordingId,
    DateTimeOffset QuoteTimeUtc,
    decimal DisplayedQuantity,
    decimal AvailableBefore,
    decimal ConsumedQuantity,
    decimal AvailableAfter)
{
    // The private per-component timestamps that let the causal pillar layer N
    // evaluate each pillar's own-component/ingestion clock at the exact touch
    // the simulated fill consumed. Null when replaying a ledger written before
    // this field existed; serialized only when present so an older ledger's
    // bytes (and therefore its content id) round-trip unchanged.
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public QuoteComponentTimestamps? QuoteComponents { get; init; }
}

/// <summary>
/// Counters gathered while tracking simulated liquidity under one policy; the observation counts
/// are longs, and the number of tracked price levels is an int.
/// </summary>
public sealed record SimulatedLiquidityStatistics(
    BacktestLiquidityPolicy Policy,
    long SideObservations,
    long UnchangedSideObservations,
    long StaleSideObservations,
    long ConstrainedFillAttempts,
    int TrackedPriceLevels);
