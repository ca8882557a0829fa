using System;
using System.Collections.Generic;
using System.Linq;

namespace TALRIVO.Domain;

/// <summary>
/// One native price-increment tier: from <paramref name="LowEdge"/> and above,
/// quotes for the contract may only be posted in multiples of
/// <paramref name="Increment"/>.
/// </summary>
public sealed record ContractPriceIncrement(decimal LowEdge, decimal Increment);

/// <summary>
/// Per-contract market-rule snapshot (IB market rule). Tiers are ordered by
/// ascending low edge starting at a low edge of zero. A price that is not a
/// multiple of its tier's increment is not aligned, and rounding is only
/// possible with a valid rule.
/// </summary>
public sealed record ContractPriceRule(int Id, string Exchange, IReadOnlyList<ContractPriceIncrement> Increments)
{
    /// <summary>A usable rule has an id, an exchange, and a band that starts
    /// at zero with strictly positive increments and strictly ascending low edges.</summary>
    public bool IsValid =>
        Id > 0
        && !string.IsNullOrWhiteSpace(Exchange)
        && Increments is { Count: > 0 }
        && Increments[0].LowEdge <= 0
        && Increments.All(tier => tier.Increment > 0)
        && Increments.Zip(Increments.Skip(1)).All(pair => pair.First.LowEdge < pair.Second.LowEdge);

    /// <summary>True only for a strictly positive price that is a multiple of
    /// its tier's increment.</summary>
    public bool IsAligned(decimal price)
    {
        // Non-positive prices and unusable rules are never aligned, so callers never see true for
        // a price that cannot be rounded.
        if (!IsValid || price <= 0) return false;
        var tier = TierAt(price);
        // Alignment is measured from the tier's low edge, so with a tier at 10 stepping 0.05,
        // 10.15 is aligned because 0.15 is three steps.
        return (price - tier.LowEdge) % tier.Increment == 0;
    }

    /// <summary>
    /// Snaps a valid price UP to the nearest multiple of its tier's increment
    /// — Long bids must never decode below the intended price. If the
    /// base-relative ceiling crosses into the next tier, the result is that
    /// next tier's low edge.
    /// </summary>
    public decimal RoundUp(decimal price)
    {
        if (!IsValid || price <= 0)
            throw new InvalidOperationException("The IB market price rule is unavailable or invalid.");
        var index = TierIndexAt(price);
        var tier = Increments[index];
        // With a tier at 0 stepping 0.25, 1.10 becomes 0 + ceiling(4.4) × 0.25 = 1.25.
        var rounded = tier.LowEdge + decimal.Ceiling((price - tier.LowEdge) / tier.Increment) * tier.Increment;
        // Rounding up can pass the next tier's edge; that edge is always a legal price there, so
        // it is returned instead of a step that belongs to the wrong grid.
        return index + 1 < Increments.Count && rounded >= Increments[index + 1].LowEdge
            ? Increments[index + 1].LowEdge
            : rounded;
    }

    /// <summary>
    /// Snaps a valid price DOWN to the nearest multiple of its tier's
    /// increment — Short asks must never decode above the intended price.
    /// </summary>
    public decimal RoundDown(decimal price)
    {
        if (!IsValid || price <= 0)
            throw new InvalidOperationException("The IB market price rule is unavailable or invalid.");
        var tier = TierAt(price);
        // Flooring stays at or above the tier's own low edge, so the result never leaves the tier
        // and needs no boundary check.
        return tier.LowEdge + decimal.Floor((price - tier.LowEdge) / tier.Increment) * tier.Increment;
    }

    private ContractPriceIncrement TierAt(decimal price) => Increments[TierIndexAt(price)];

    private int TierIndexAt(decimal price)
    {
        // The scan runs from the highest tier down and stops at index 1; any price below the
        // second edge falls to tier 0, which validity requires to start at or below zero.
        for (var i = Increments.Count - 1; i > 0; i--)
            if (price >= Increments[i].LowEdge) return i;
        return 0;
    }
}
