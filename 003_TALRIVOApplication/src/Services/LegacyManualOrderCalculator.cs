/*
 * Turns money amounts into a manual order preview of quantity, stop and target for STK and FUT
 * contracts, and throws InvalidOperationException with a user-facing message on any rejected
 * input. Calculate validates the inputs and converts each amount into a price distance. It places
 * the stop and target on either side of entry through StockPrices, or through EuroStockPrices for
 * EUR stocks with a 0.001 tick. When the contract has a price rule, it checks that entry aligns
 * and rounds both prices toward entry. A final check rejects any result that ends up on the wrong
 * side of entry or out of range.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>Amounts used by legacy TWSTrade's manual stock and future preview.</summary>
public sealed record LegacyManualOrderAmounts
{
    /// <summary>Money amount divided by entry for stocks.</summary>
    public decimal AutoTradeSize { get; init; }

    /// <summary>Stock stop amount divided by computed quantity.</summary>
    public decimal AutoTradeStop { get; init; }

    /// <summary>Stock target amount divided by computed quantity.</summary>
    public decimal AutoTradeTarget { get; init; }

    /// <summary>Future stop amount divided by the contract multiplier.</summary>
    public decimal FutureTrendStop { get; init; }

    /// <summary>Future target amount divided by the contract multiplier.</summary>
    public decimal FutureTrendTarget { get; init; }
}

/// <summary>Preview prices are rounded to IB's market rule when the contract has one.</summary>
public sealed record LegacyManualOrderSuggestion(decimal Quantity, decimal StopPrice,
    decimal TargetPrice, string SourceDescription);

/// <summary>Legacy TWSTrade preview for stock and FUT contracts.</summary>
public static class LegacyManualOrderCalculator
{
    /// <summary>Calculate manual prices without mutating contract, rule, order or Execute state.</summary>
    public static LegacyManualOrderSuggestion Calculate(
        ResolvedInstrument instrument,
        OrderDirection direction,
        decimal entryPrice,
        LegacyManualOrderAmounts amounts)
    {
        ArgumentNullException.ThrowIfNull(instrument);
        ArgumentNullException.ThrowIfNull(amounts);
        // A positive entry is required before it is used as a divisor for stock quantity.
        if (entryPrice <= 0m) throw new InvalidOperationException("Enter a positive entry price first.");

        decimal quantity;
        decimal stop;
        decimal target;
        string source;
        if (instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase))
        {
            if (amounts.AutoTradeSize <= 0m || amounts.AutoTradeStop <= 0m || amounts.AutoTradeTarget <= 0m)
                throw new InvalidOperationException(
                    "Enter positive AutoTrade size, stop and target amounts for a stock.");
            // MinTick supplies the rounding precision through DecimalDigits, so a missing or zero
            // tick cannot be used.
            if (instrument.MinTick <= 0m)
                throw new InvalidOperationException(
                    "The stock has no resolved minimum tick; legacy rounding cannot be previewed.");

            // Quantity is truncated, not rounded: size 1000 at entry 30 gives 33.33, then 33
            // shares.
            quantity = decimal.Truncate(amounts.AutoTradeSize / entryPrice);
            if (quantity < 1m || quantity > 1_000_000m)
                throw new InvalidOperationException(
                    "The legacy AutoTrade size yields no valid paper quantity at this entry price.");

            var digits = DecimalDigits(instrument.MinTick);
            // Distances are per share: a stop amount of 66 over 33 shares is 2, so a buy at 30
            // stops at 28 before rounding.
            var stopDistance = amounts.AutoTradeStop / quantity;
            // Only EUR stocks whose MinTick is exactly 0.001 take the banded path, and every other
            // stock rounds to the tick's digit count. Math.Round here uses banker's rounding, so
            // 28.125 to two digits becomes 28.12.
            var targetDistance = amounts.AutoTradeTarget / quantity;
            (stop, target) = instrument.Currency.Equals("EUR", StringComparison.OrdinalIgnoreCase)
                && instrument.MinTick == 0.001m
                ? EuroStockPrices(direction, entryPrice, stopDistance, targetDistance, digits)
                : StockPrices(direction, entryPrice, stopDistance, targetDistance, digits);
            source = "Legacy TWSTrade stock formula · entered AutoTrade Size / Stop / Exit amounts " +
                     "· precision inferred from contract MinTick";
        }
        else if (instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase))
        {
            if (amounts.FutureTrendStop <= 0m || amounts.FutureTrendTarget <= 0m)
                throw new InvalidOperationException(
                    "Enter positive FutureTrendFollowing stop and target amounts for a future.");
            // Only digits and a decimal point parse, so a multiplier such as "1,000", " 50" or
            // "-5" fails and throws.
            if (!decimal.TryParse(instrument.Multiplier, NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture, out var multiplier) || multiplier <= 0m)
                throw new InvalidOperationException("The future has no positive contract multiplier.");

            // A future is always one contract, and distances are amount over multiplier rounded to
            // whole points: a stop amount of 500 at multiplier 50 is 10, so a buy at 4500 stops at
            // 4490.
            quantity = 1m;
            (stop, target) = StockPrices(
                direction,
                entryPrice,
                amounts.FutureTrendStop / multiplier,
                amounts.FutureTrendTarget / multiplier,
                0);
            source = "Legacy TWSTrade future formula · entered FutureTrendFollowing Stop / Exit amounts";
        }
        else
        {
            throw new InvalidOperationException("The legacy Manual order formula is available only for STK and FUT contracts.");
        }

        var rule = instrument.PriceRule;
        if (rule is not null)
        {
            // The rule must be valid, belong to the contract's exchange and accept entry exactly,
            // or no rounding is attempted.
            if (!rule.IsValid || !rule.Exchange.Equals(instrument.Exchange, StringComparison.OrdinalIgnoreCase)
                || !rule.IsAligned(entryPrice))
                throw new InvalidOperationException(
                    "The entry price does not align with the current IB market rule for this exchange.");

            // Both prices move toward entry: a buy stop rounds up and its target down, and a sell
            // does the reverse.
            stop = direction == OrderDirection.Buy ? rule.RoundUp(stop) : rule.RoundDown(stop);
            target = direction == OrderDirection.Buy ? rule.RoundDown(target) : rule.RoundUp(target);
            source += $" · IB market rule {rule.Id} ({rule.Exchange})";
        }

        // Rounding can collapse a small distance onto entry, which this check rejects. For
        // example, a future stop amount of 10 at multiplier 50 is 0.2, which rounds to 0 and
        // leaves the stop equal to entry.
        if (stop <= 0m || target <= 0m || stop > 10_000_000m || target > 10_000_000m ||
            direction == OrderDirection.Buy && (stop >= entryPrice || target <= entryPrice) ||
            direction == OrderDirection.Sell && (stop <= entryPrice || target >= entryPrice))
            throw new InvalidOperationException(
                "Legacy rounding produced a stop or target outside the selected side; review the amounts and price.");

        return new LegacyManualOrderSuggestion(quantity, stop, target, source);
    }

    /// <summary>Full 10/50/100 price bands for EUR stocks.</summary>
    private static (decimal Stop, decimal Target) EuroStockPrices(OrderDirection direction,
        decimal entry, decimal stopDistance, decimal targetDistance, int digits)
    {
        decimal stop;
        decimal target;
        // Bands by entry are: below 10 rounds to MinTick digits, 10 to 50 uses 0.005 steps, 50 to
        // 100 uses two decimals, and 100 and above uses 0.05 steps. A buy at 20 with a stop
        // distance of 1.2337 gives 18.7663, which rounds up to 18.770.
        if (direction == OrderDirection.Buy)
        {
            if (entry < 10m)
            {
                stop = Math.Round(entry - stopDistance, digits);
                target = Math.Round(entry + targetDistance, digits);
                // A target that crosses into the next band is reduced to that band's step: 10.0037
                // floors to 10.000.
                if (target >= 10m && target < 50m)
                    target = RoundIncrement(target, 0.005m, up: false);
            }
            else if (entry < 50m)
            {
                stop = RoundIncrement(entry - stopDistance, 0.005m, up: true);
                target = RoundIncrement(entry + targetDistance, 0.005m, up: false);
                if (target >= 50m && target < 100m)
                    target = Math.Round(target, 2);
            }
            else if (entry < 100m)
            {
                stop = Math.Round(entry - stopDistance, 2);
                target = Math.Round(entry + targetDistance, 2);
                if (target >= 100m)
                    target = RoundIncrement(target, 0.05m, up: false);
            }
            else
            {
                stop = RoundIncrement(entry - stopDistance, 0.05m, up: true);
                target = RoundIncrement(entry + targetDistance, 0.05m, up: false);
            }
        }
        else if (direction == OrderDirection.Sell)
        {
            // Sell mirrors buy: the stop above entry rounds down and the target below entry rounds
            // up, and only the stop can cross upward into a higher band.
            if (entry < 10m)
            {
                stop = Math.Round(entry + stopDistance, digits);
                if (stop >= 10m && stop < 50m)
                    stop = RoundIncrement(stop, 0.005m, up: false);
                target = Math.Round(entry - targetDistance, digits);
            }
            else if (entry < 50m)
            {
                stop = RoundIncrement(entry + stopDistance, 0.005m, up: false);
                if (stop >= 50m && stop < 100m)
                    stop = Math.Round(stop, 2);
                target = RoundIncrement(entry - targetDistance, 0.005m, up: true);
            }
            else if (entry < 100m)
            {
                stop = Math.Round(entry + stopDistance, 2);
                if (stop >= 100m)
                    stop = RoundIncrement(stop, 0.05m, up: false);
                target = Math.Round(entry - targetDistance, 2);
            }
            else
            {
                stop = RoundIncrement(entry + stopDistance, 0.05m, up: false);
                target = RoundIncrement(entry - targetDistance, 0.05m, up: true);
            }
        }
        else
        {
            throw new ArgumentOutOfRangeException(nameof(direction));
        }
        return (stop, target);
    }

    /// <summary>Stop and target rounded independently to the given digits around entry.</summary>
    private static (decimal Stop, decimal Target) StockPrices(OrderDirection direction,
        decimal entry, decimal stopDistance, decimal targetDistance, int digits)
        => direction switch
        {
            OrderDirection.Buy => (Math.Round(entry - stopDistance, digits),
                Math.Round(entry + targetDistance, digits)),
            OrderDirection.Sell => (Math.Round(entry + stopDistance, digits),
                Math.Round(entry - targetDistance, digits)),
            _ => throw new ArgumentOutOfRangeException(nameof(direction))
        };

    /// <summary>Round up or down to a multiple of the increment.</summary>
    private static decimal RoundIncrement(decimal value, decimal increment, bool up)
        => (up ? Math.Ceiling(value / increment) : Math.Floor(value / increment)) * increment;

    /// <summary>Number of decimal digits in the contract's MinTick.</summary>
    private static int DecimalDigits(decimal tick)
    {
        // The tick is scaled by ten until it is whole: 0.005 becomes 0.05, then 0.5, then 5,
        // giving 3 digits, while a whole tick gives 0.
        var digits = 0;
        while (tick != decimal.Truncate(tick) && digits < 8)
        {
            tick *= 10m;
            digits++;
        }
        // Eight scalings without reaching a whole number means the precision is beyond the
        // supported limit.
        if (tick != decimal.Truncate(tick))
            throw new InvalidOperationException("The contract minimum tick needs more than eight decimal digits.");
        return digits;
    }
}
