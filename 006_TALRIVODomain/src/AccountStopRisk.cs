/*
 * Records of stop-loss risk for an account: per-position components, an evidence set weighing
 * existing, reserved and proposed risk against a limit, and an assessment of a projected
 * amendment. Every constructor property is JsonRequired, so System.Text.Json rejects input missing
 * any of them, though nullable totals may arrive as null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>
/// Risk is a stored value; nothing here derives it from quantities, prices, multiplier or fee.
/// </summary>
public sealed record AccountStopRiskComponent(
    [property: JsonRequired] string IntentId,
    [property: JsonRequired] int ConId,
    [property: JsonRequired] string InstrumentKey,
    [property: JsonRequired] OrderDirection Direction,
    [property: JsonRequired] decimal OpenQuantity,
    [property: JsonRequired] decimal PendingQuantity,
    [property: JsonRequired] decimal EntryPriceBasis,
    [property: JsonRequired] decimal StopPrice,
    [property: JsonRequired] decimal Multiplier,
    [property: JsonRequired] decimal FeePerUnitPerSide,
    [property: JsonRequired] decimal Risk);

public sealed record AccountStopRiskEvidence(
    [property: JsonRequired] string Currency,
    [property: JsonRequired] decimal Limit,
    [property: JsonRequired] decimal FeePerUnitPerSide,
    [property: JsonRequired] decimal? ExistingRisk,
    [property: JsonRequired] decimal? ReservedRisk,
    [property: JsonRequired] decimal? ProposedRisk,
    [property: JsonRequired] decimal? TotalRisk,
    [property: JsonRequired] IReadOnlyList<AccountStopRiskComponent> Components,
    [property: JsonRequired] IReadOnlyList<BracketDraft> Reservations,
    [property: JsonRequired] IReadOnlyList<string> Reasons)
{
    /// <summary>
    /// Excluded from JSON and recomputed on read; all four totals set but one reason still gives
    /// false.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool Complete => ExistingRisk.HasValue && ReservedRisk.HasValue
        && ProposedRisk.HasValue && TotalRisk.HasValue && Reasons.Count == 0;
}

public sealed record AccountStopRiskAmendmentAssessment(
    [property: JsonRequired] AccountStopRiskEvidence Current,
    [property: JsonRequired] AccountStopRiskComponent ProjectedComponent,
    [property: JsonRequired] decimal? ProjectedTotal,
    [property: JsonRequired] IReadOnlyList<string> Reasons)
{
    /// <summary>
    /// Needs only a projected total and no reasons; it never compares ProjectedTotal with
    /// Current.Limit.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool Allowed => ProjectedTotal.HasValue && Reasons.Count == 0;
}
