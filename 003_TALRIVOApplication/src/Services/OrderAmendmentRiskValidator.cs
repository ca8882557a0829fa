/*
 * Admits or refuses an amendment to one leg of a three-leg bracket and returns the resulting
 * nominal stop risk; any refusal throws InvalidOperationException with a reason. A quantity-only
 * change skips all price checks and must equal the first step that ExitQuantityRepairEvaluator
 * computes. A price change needs live protection, exactly three legs, grid-aligned prices,
 * directional order and no widening beyond the reviewed draft. It is then judged in one of two
 * ways: while the entry is still working, the entry risk validation is re-run with this bracket
 * removed from the ledger; once the position is open, ValidateWorkingExitMarket checks it against
 * the open quantity and the live market. When a trace is given, it collects the intermediate
 * results.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Exact admission contract for native bracket-child amendment.
/// A financially extended stop requires a fresh reviewed bracket; a reduced stop is allowed.
/// </summary>
public static class OrderAmendmentRiskValidator
{
    /// <summary>Return the amended stop risk when all liquidity, size, protection and risk checks are admitted.</summary>
    public static decimal Validate(
        OrderIntent parent,
        int legOffset,
        OrderAmendmentChange change,
        OrderRiskContext context)
    {
        // The public overload passes no trace, so callers see only the returned risk or the thrown
        // refusal.
        return Validate(parent, legOffset, change, context, null);
    }

    internal static decimal Validate(
        OrderIntent parent,
        int legOffset,
        OrderAmendmentChange change,
        OrderRiskContext context,
        OrderAmendmentRiskTrace? trace)
    {
        ArgumentNullException.ThrowIfNull(change);
        // A quantity change is reviewed only on this path, so it may not carry any price field
        // alongside it.
        if (change.TotalQuantity is decimal desiredTotal)
        {
            if (change.LimitPrice != null || change.StopPrice != null || change.TrailingAmount != null)
            {
                throw new InvalidOperationException("Review price changes separately from exit quantity repair.");
            }

            ExitQuantityRepairReview review = ExitQuantityRepairEvaluator.Evaluate(parent, context);
            // An empty step list means the exits already match the exposure, so there is nothing
            // to amend.
            ExitQuantityRepairStep step = review.Steps.FirstOrDefault()
                ?? throw new InvalidOperationException("The active exit quantities already match the reconciled exposure.");
            if (legOffset != step.LegOffset || desiredTotal != step.DesiredTotal)
            {
                throw new InvalidOperationException("Only the next calculated exit repair is allowed. Refresh and recalculate after each observed result.");
            }

            // The risk comes from the repair review itself and is not recomputed here.
            if (trace != null) trace.NominalStopRisk = review.NominalStopRisk;
            return review.NominalStopRisk;
        }

        BracketDraft draft = parent.Plan.Draft;
        TradingRiskPolicy policy = parent.Policy;
        ResolvedInstrument instrument = draft.Instrument;
        BracketProtectionAssessment protection = BracketProtectionEvaluator.EvaluateLive(parent, context);
        // Price amendment is allowed only while the bracket is fully protected and working, or
        // after the entry ended with its open position covered by the working stop.
        if (protection.State is not (BracketProtectionState.ProtectedWorking or BracketProtectionState.Protected))
        {
            throw new InvalidOperationException("Reconcile the bracket's executions, quantities and protection before amending its prices.");
        }

        // Legs belong to this bracket when their OrderReference equals the intent id and the
        // account matches. Sorting by OrderId gives the positions the code below relies on: 0 is
        // the entry, 1 is the target limit and 2 is the stop.
        ObservedOrder[] legs = context.Ledger.Orders
            .Where(item => item.Order.OrderReference == parent.Id && item.Order.Account == draft.Account)
            .OrderBy(item => item.Order.OrderId).ToArray();
        if (legs.Length != 3 || legOffset is < 0 or > 2)
        {
            throw new InvalidOperationException("Three exact bracket legs are required.");
        }

        BrokerOrder source = legs[legOffset].Order;
        // The contract's InvalidDataException is rewrapped, so callers handle one exception type
        // for every refusal.
        try { OrderAmendmentContract.ValidateChange(source, change); }
        catch (InvalidDataException exception) { throw new InvalidOperationException(exception.Message, exception); }
        if (!OrderAmendmentContract.Fingerprint(source.NativeParametersFingerprint) || !string.IsNullOrEmpty(source.NativeParametersIssue))
        {
            throw new InvalidOperationException("Refresh the full native order parameters before preparing an amendment.");
        }

        // MinTick is checked first, so the trailing modulo never runs with a zero divisor. For
        // example, with MinTick 0.05 a trailing amount of 0.12 leaves 0.02 and is refused.
        if (instrument.MinTick <= 0
            || new[] { change.LimitPrice, change.StopPrice }.Any(value => value is decimal item && !ContractPriceGrid.IsAligned(instrument, item))
            || change.TrailingAmount is decimal trail && trail % instrument.MinTick != 0)
        {
            throw new InvalidOperationException("Changed prices must align with the resolved IB price grid; trailing distance must align with MinTick.");
        }

        bool buying = draft.Direction == OrderDirection.Buy;
        decimal entry = legs[0].Order.LimitPrice.Value;
        // A changed field replaces the broker's value only on the leg being amended. For example,
        // a StopPrice sent while amending leg 1 is ignored here, and the stop stays at legs[2]'s
        // price.
        decimal? currentStop = legOffset == 2 ? change.StopPrice ?? legs[2].Order.StopPrice : legs[2].Order.StopPrice;
        decimal? currentTrailing = legOffset == 2 ? change.TrailingAmount ?? legs[2].Order.TrailingAmount : legs[2].Order.TrailingAmount;
        decimal? currentProfit = legOffset == 1 ? change.LimitPrice ?? legs[1].Order.LimitPrice : legs[1].Order.LimitPrice;
        if (legOffset == 0) entry = change.LimitPrice ?? entry;
        // For a buy, the stop must sit strictly below the target. Stop 95 with target 110 passes;
        // stop 110 with target 110 is refused.
        if (!currentStop.HasValue || currentStop <= 0
            || !currentProfit.HasValue || currentProfit <= 0
            || (buying && currentStop >= currentProfit)
            || (!buying && currentStop <= currentProfit))
        {
            throw new InvalidOperationException("The target and stop must retain their directional price order.");
        }

        // Widening is measured against the reviewed draft. For a buy with a draft stop of 95, a
        // new stop of 94 is refused and 96 is accepted. The trailing distance may only shrink, and
        // it is checked only when both the new and the draft value exist.
        if ((buying ? currentStop < draft.StopPrice : currentStop > draft.StopPrice)
            || (currentTrailing.HasValue && draft.TrailingAmount != null && currentTrailing > draft.TrailingAmount))
        {
            throw new InvalidOperationException("Protection cannot exceed the original reviewed stop boundary or trailing distance. A wider risk mandate requires a separate bracket review.");
        }

        // The candidate keeps every other reviewed draft field but takes its quantity from the
        // live entry order.
        BracketDraft candidate = draft with
        {
            Quantity = legs[0].Order.Quantity.Value,
            EntryLimit = entry,
            StopPrice = currentStop.Value,
            TargetPrice = currentProfit.Value,
            TrailingAmount = currentTrailing
        };

        if (protection.State == BracketProtectionState.ProtectedWorking)
        {
            // Any entry fill, or any nonzero position in this contract, means exposure has moved
            // since the protection assessment.
            if (legs[0].LastStatus.Filled != 0
                || context.Portfolio.Positions.Any(item => item.Instrument.ConId == instrument.ConId && item.Quantity != 0))
            {
                throw new InvalidOperationException("An entry fill arrived; refresh the exposure before amending.");
            }

            // This bracket's own legs and intent are removed, so the candidate is not counted
            // against existing exposure a second time.
            OrderRiskContext withoutParent = context with
            {
                Ledger = context.Ledger with
                {
                    Orders = context.Ledger.Orders.Where(item => !legs.Contains(item)).ToArray(),
                    Intents = context.Ledger.Intents.Where(item => item.Id != parent.Id).ToArray()
                }
            };
            OrderRiskReport report = OrderRiskValidator.Evaluate(candidate, policy, withoutParent);
            if (trace != null)
            {
                trace.EntryRisk = report;
                trace.NominalStopRisk = report.StopRisk;
            }

            if (!report.Allowed)
            {
                // Each refusal reason from the risk report is placed on its own line.
                throw new InvalidOperationException(string.Join("\n", report.Reasons));
            }

            // A report that is allowed but has no stop risk is still refused, because the caller
            // needs a number.
            return report.StopRisk ?? throw new InvalidOperationException("Nominal stop risk is unavailable.");
        }

        // With the entry ended and filled, only the exit legs can change, and their risk is
        // judged against the live open quantity.
        if (legOffset == 0) throw new InvalidOperationException("The filled or terminal entry cannot be amended.");
        // The entry's average execution price is the risk reference. OpenQuantity is taken from
        // the Protected assessment, which is expected to supply it.
        return ValidateWorkingExitMarket(
            parent,
            currentStop.Value,
            currentTrailing,
            legs[0].ExecutionAveragePrice,
            protection.OpenQuantity!.Value,
            context,
            trace);
    }

    /// <summary>Validate the reviewed risk of a working protective exit against its live exchange boundary and budget.</summary>
    public static decimal ValidateWorkingExitMarket(
        OrderIntent parent, decimal stop, decimal? trailing, decimal? entryAverage, decimal open, OrderRiskContext context)
    {
        // This overload omits the trace, the same way the public Validate overload does.
        return ValidateWorkingExitMarket(parent, stop, trailing, entryAverage, open, context, null);
    }

    internal static decimal ValidateWorkingExitMarket(
        OrderIntent parent, decimal stop, decimal? trailing, decimal? entryAverage, decimal open,
        OrderRiskContext context, OrderAmendmentRiskTrace? trace)
    {
        BracketDraft draft = parent.Plan.Draft;
        TradingRiskPolicy policy = parent.Policy;
        ResolvedInstrument instrument = draft.Instrument;
        bool buying = draft.Direction == OrderDirection.Buy;
        // The stop is grid-checked again here, because this method can also be called directly and
        // not only from Validate.
        if (!ContractPriceGrid.IsAligned(instrument, stop) || instrument.MinTick <= 0 || trailing.HasValue && trailing.Value % instrument.MinTick != 0)
        {
            throw new InvalidOperationException("The reviewed stop must align with the IB price grid; trailing distance must align with MinTick.");
        }

        // The live state must describe the same contract exactly. It must be subscribed, not stale
        // and fresh within MaxQuoteAge, with a two-sided book, positive sizes, no halt and an open
        // session.
        InstrumentRuntimeState? state = context.Market.FirstOrDefault(item => item.Instrument.ConId == instrument.ConId);
        QuoteTick? quote = state?.Quote;
        if (state is null || state.Instrument.Currency != instrument.Currency || state.Instrument.MinTick != instrument.MinTick
            || state.Instrument.Multiplier != instrument.Multiplier || state.Instrument.SecurityType != instrument.SecurityType || state.Instrument.Exchange != instrument.Exchange || !ContractPriceGrid.HasSameRule(state.Instrument, instrument)
            || !state.IsSubscribed || state.IsStale || state.QuoteStatus.State != InstrumentFeedStateKind.Live || quote == null
            || !QuoteFreshness.Book(quote, context.NowUtc, policy.MaxQuoteAge, true)
            || quote.HaltState != TradingHaltState.NotHalted || quote.Bid <= 0 || quote.Ask < quote.Bid || quote.BidSize <= 0 || quote.AskSize <= 0
            || MarketSessionResolver.Resolve(instrument, context.NowUtc) != MarketSessionState.Open)
        {
            throw new InvalidOperationException("A fresh, non-halted live market and known open regular session are required for price amendment.");
        }

        // A buy bracket's stop sells, so it would fire at or above the bid. With bid 100, a stop
        // of 100 is refused; for a sell, a stop at or below the ask is refused.
        if (buying ? stop >= quote.Bid : stop <= quote.Ask)
        {
            throw new InvalidOperationException("The reviewed stop would already be triggered at the current market.");
        }

        // A stock with a blank multiplier counts as 1. Any other multiplier must parse as a
        // positive invariant-culture number.
        decimal multiplier = instrument.SecurityType == "STK" && string.IsNullOrEmpty(instrument.Multiplier)
            ? 1m
            : decimal.TryParse(instrument.Multiplier, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal parsed) && parsed > 0
            ? parsed : throw new InvalidOperationException("Unknown contract multiplier.");
        if (policy.Currency != instrument.Currency || policy.MaxStopRisk <= 0 || policy.EstimatedFeePerUnitPerSide < 0 || policy.MaxQuoteAge <= TimeSpan.Zero)
            throw new InvalidOperationException("Explicit risk currency, stop budget, fees and freshness limits are required.");
        decimal referenceEntry = entryAverage
            ?? throw new InvalidOperationException("Reconciled entry execution price is required.");
        // A stop beyond the fill price in the profitable direction floors the distance at zero. A
        // trailing amount replaces the distance when it is larger. For a buy with average fill
        // 100, stop 97, multiplier 1, per-side fee 0.01 and 200 open: 200 × (3 + 0.02) = 604.
        decimal stopDistance = Math.Max(0m, buying ? referenceEntry - stop : stop - referenceEntry);
        if (trailing != null) stopDistance = Math.Max(stopDistance, trailing.Value);
        decimal nominalRisk = open * (stopDistance * multiplier + 2m * policy.EstimatedFeePerUnitPerSide);
        // The trace is written before the budget check, so a refused amendment still shows the
        // risk that was computed.
        if (trace != null) trace.NominalStopRisk = nominalRisk;
        if (nominalRisk > policy.MaxStopRisk)
            throw new InvalidOperationException("Amended nominal stop risk plus estimated fees exceeds the reviewed budget.");
        // The account-wide check runs only when the policy sets an account stop-risk limit.
        if (policy.MaxAccountStopRisk.HasValue)
        {
            AccountStopRiskAmendmentAssessment account = AccountStopRiskCalculator.EvaluateWorkingStopAmendment(parent, stop, context);
            if (trace != null) trace.WorkingAccountRisk = account;
            if (!account.Allowed)
                throw new InvalidOperationException("Account stop-risk amendment refused. " + string.Join(" ", account.Reasons));
        }
        return nominalRisk;
    }
}
