/*
 * Decides whether a price lies on an instrument's tick grid, using either a plain minimum tick or
 * a versioned exchange price rule.
 */
namespace TALRIVO.Domain;

/// <summary>Pure versioned price grid.</summary>
public static class ContractPriceGrid
{
    public static bool IsAligned(ResolvedInstrument instrument, decimal price)
    {
        // A non-positive tick or price is never aligned.
        if (instrument.MinTick <= 0m || price <= 0m) return false;
        var rule = instrument.PriceRule;
        // Without a rule, e.g. MinTick 0.25, price 10.50 is aligned and 10.60 is not. A rule
        // counts only if it is valid and matches the instrument's exchange, compared
        // case-insensitively.
        return rule is null
            ? price % instrument.MinTick == 0m
            : rule is { IsValid: true } && rule.Exchange.Equals(instrument.Exchange, StringComparison.OrdinalIgnoreCase) && rule.IsAligned(price);
    }
    /// <summary>
    /// True when both rules are absent, or both are valid with the same id, exchange and increments
    /// in the same order.
    /// </summary>
    public static bool HasSameRule(ResolvedInstrument left, ResolvedInstrument right)
        => left.PriceRule is null || right.PriceRule is null
            ? left.PriceRule is null && right.PriceRule is null
            : left.PriceRule is { IsValid: true } && right.PriceRule is { IsValid: true }
              && left.PriceRule.Id == right.PriceRule.Id && left.PriceRule.Exchange.Equals(right.PriceRule.Exchange, StringComparison.OrdinalIgnoreCase)
              && left.PriceRule.Increments.SequenceEqual(right.PriceRule.Increments);
}
