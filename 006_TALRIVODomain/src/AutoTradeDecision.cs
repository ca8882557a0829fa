/*
 * Immutable record describing one evaluated tick: market readings, the chosen reason, candidate
 * key, quantity, gate and per-candidate decisions, with optional execution details and group ranks
 * added through initializers.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>
/// Explainable result of evaluating one latent advisory tick for live auto-trading.
/// </summary>
public sealed record AutoTradeDecision(
    long Sequence,
    DateTimeOffset AvailableAtUtc,
    string Currency,
    int Direction,
    decimal? MarketRelativeStrength,
    decimal? MarketLast,
    decimal? MarketOpen,
    AutoTradeDecisionReason Reason,
    string? CandidateKey,
    decimal Quantity,
    AutoTradeGate Gate,
    IReadOnlyList<AutoTradeCandidateDecision> Candidates)
{
    /// <summary>
    /// A null selection is left out of serialized JSON entirely rather than written as null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public AutoTradeSimulatedSelection? ExecutionSelection { get; init; }

    public FutureTrendDecisionReason? ExecutionReason { get; init; }

    /// <summary>
    /// Defaults to an empty collection when no initializer sets it.
    /// </summary>
    public IReadOnlyList<AutoTradeGroupRank> Groups { get; init; } = [];
}
