/*
 * Turns a live quote and the strategy's signal settings into a bracket draft: a limit entry at the
 * touch, a stop and a target at configured distances, optional trailing and an expiry. Distances
 * are rounded to the instrument's minimum tick. When the instrument carries a price rule, that
 * rule re-rounds every price and must still leave the stop and target on the correct sides of
 * entry.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class ObservedBracketBuilder
{
    public static BracketDraft Build(StrategyObservationConfiguration config, InstrumentRuntimeState? state, int direction, decimal quantity, DateTimeOffset time)
    {
        QuoteTick? quote = state?.Quote;
        if (quote is null || direction is not (1 or -1) || quantity <= 0)
            throw new InvalidOperationException("Missing executable instrument, quote or quantity.");
        ResolvedInstrument instrument = state!.Instrument;
        decimal tick = instrument.MinTick;
        // A stock with a blank multiplier counts as 1; any other case needs a positive
        // invariant-culture number, or the build fails.
        decimal multiplier = instrument.SecurityType == "STK" && string.IsNullOrWhiteSpace(instrument.Multiplier)
            ? 1m
            : decimal.TryParse(instrument.Multiplier, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal value) && value > 0
                ? value
                : throw new InvalidOperationException("Missing positive contract multiplier.");
        if (tick <= 0) throw new InvalidOperationException("Missing positive minimum tick.");
        BacktestConfiguration b = config.Signals;
        // A buy rounds the ask up and a sell rounds the bid down to the tick, so an ask of 100.10
        // with a tick of 0.25 gives 100.25.
        decimal entry = direction > 0
            ? decimal.Ceiling(quote.Ask / tick) * tick
            : decimal.Floor(quote.Bid / tick) * tick;
        // In amount mode the money amount is spread over quantity times multiplier, so 100 over 2
        // × 50 is a 1.00 distance, which is then rounded up to a whole tick.
        decimal stop = decimal.Ceiling((b.ProtectionUnit == BacktestProtectionUnit.Ticks ? b.StopPoints : b.StopAmount / (quantity * multiplier)) / tick) * tick;
        decimal target = decimal.Ceiling((b.ProtectionUnit == BacktestProtectionUnit.Ticks ? b.TargetPoints : b.TargetAmount / (quantity * multiplier)) / tick) * tick;
        decimal stopPrice = entry - direction * stop;
        decimal targetPrice = entry + direction * target;
        if (instrument.PriceRule is { } rule)
        {
            if (!rule.IsValid || !rule.Exchange.Equals(instrument.Exchange, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("The selected exchange has no valid IB price rule.");
            entry = direction > 0 ? rule.RoundUp(quote.Ask) : rule.RoundDown(quote.Bid);
            // Stop and target are rounded toward entry here, so coarse tiers can push them onto or
            // past it; the check below rejects that case.
            stopPrice = direction > 0 ? rule.RoundUp(entry - stop) : rule.RoundDown(entry + stop);
            targetPrice = direction > 0 ? rule.RoundDown(entry + target) : rule.RoundUp(entry - target);
            if (direction > 0 ? (stopPrice >= entry || targetPrice <= entry) : (stopPrice <= entry || targetPrice >= entry))
                throw new InvalidOperationException("The IB price tiers leave no valid stop or target at these configured distances.");
        }
        return new BracketDraft
        {
            Account = config.Account,
            Strategy = config.StrategyLabel,
            Instrument = instrument,
            Direction = direction > 0 ? OrderDirection.Buy : OrderDirection.Sell,
            Quantity = quantity,
            EntryLimit = entry,
            StopPrice = stopPrice,
            TargetPrice = targetPrice,
            // Preserve the explicit no-trailing setting.
            TrailingAmount = b.TrailingStop ? stop : null,
            GoodTillUtc = time + b.EntryTimeout
        };
    }
}
