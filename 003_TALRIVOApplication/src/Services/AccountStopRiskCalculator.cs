/*
 * Works out the account's nominal stop risk: what each sent bracket can still lose down to its
 * stop, plus earlier proposals and a new proposal, checked against the policy budget. Evaluate
 * (live broker session) and Observe (analysis clock) first check their snapshots, then hand off to
 * EvaluateCore with their own bracket-protection check. EvaluateCore adds one component per
 * unresolved bracket and records a reason for any exposure it cannot bound. Any reason leaves
 * every total null. EvaluateWorkingStopAmendment reuses the live result and reprices only the
 * parent's component at a proposed stop.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static partial class AccountStopRiskCalculator
{
    public static AccountStopRiskAmendmentAssessment EvaluateWorkingStopAmendment(
        OrderIntent parent,
        decimal proposedStop,
        OrderRiskContext context)
    {
        var draft = parent.Plan.Draft;
        var policy = parent.Policy;
        // Measures the account as it stands, with zero proposed risk and no reservations, so the
        // amendment is the only change priced.
        var evidence = Evaluate(draft, policy, context, 0m);
        if (!evidence.Complete)
        {
            return new AccountStopRiskAmendmentAssessment(evidence, null, null, evidence.Reasons);
        }

        // The parent has no component when its bracket is resolved or flat, and then the amendment
        // is refused below.
        var parentComponent = evidence.Components.SingleOrDefault(component => component.IntentId == parent.Id);
        // Only a fully entered bracket can be amended. It must have open quantity, no entry still
        // working, and the same contract and direction as its draft, because the repriced risk
        // assumes all of these.
        if (proposedStop <= 0m || parentComponent is null || parentComponent.OpenQuantity <= 0m ||
            parentComponent.PendingQuantity != 0m || parentComponent.ConId != draft.Instrument.ConId ||
            parentComponent.InstrumentKey != draft.Instrument.StableKey || parentComponent.Direction != draft.Direction)
        {
            return new AccountStopRiskAmendmentAssessment(
                evidence,
                null,
                null,
                ["The amended bracket needs one uniquely reconciled open stop-risk component and a positive proposed stop."]);
        }

        try
        {
            // Keeps the component's basis (execution average or entry limit), quantity, multiplier
            // and fee, and swaps only the stop and the risk derived from it.
            var amendedParent = parentComponent with
            {
                StopPrice = proposedStop,
                Risk = NominalRisk(
                    parentComponent.Direction,
                    parentComponent.OpenQuantity,
                    parentComponent.EntryPriceBasis,
                    proposedStop,
                    parentComponent.Multiplier,
                    parentComponent.FeePerUnitPerSide)
            };
            // Relies on a complete assessment carrying a total. Example: total 1000 with parent
            // risk 300 repriced to 200 gives 900.
            var amendedTotal = evidence.TotalRisk!.Value - parentComponent.Risk + amendedParent.Risk;
            // Refuses only when the new total is over the limit and the amendment raises the
            // parent's risk. A tightening stop passes even on an account already over budget.
            var reasons = amendedTotal > evidence.Limit && amendedParent.Risk > parentComponent.Risk
                ? new[]
                {
                    string.Create(CultureInfo.InvariantCulture, $"Amended account stop risk {amendedTotal} {evidence.Currency} exceeds the reviewed account budget {evidence.Limit} and increases current risk {evidence.TotalRisk}.")
                }
                : [];
            return new AccountStopRiskAmendmentAssessment(evidence, amendedParent, amendedTotal, reasons);
        }
        catch (OverflowException)
        {
            return new AccountStopRiskAmendmentAssessment(
                evidence,
                null,
                null,
                ["Amended account stop risk is outside the supported numeric range."]);
        }
    }

    /// <summary>
    /// Live check for a proposed bracket. Any reservations are earlier drafts whose risk counts as
    /// already committed.
    /// </summary>
    public static AccountStopRiskEvidence Evaluate(
        BracketDraft proposed,
        TradingRiskPolicy policy,
        OrderRiskContext context,
        decimal? proposedRisk,
        IReadOnlyList<BracketDraft>? reservations = null)
    {
        // A missing budget throws, while the other invalid inputs below return evidence with a
        // reason and no components.
        var limit = policy.MaxAccountStopRisk ??
            throw new ArgumentException("An explicit account stop-risk budget is required.");
        var reserved = (reservations ?? Array.Empty<BracketDraft>()).ToArray();
        var reasons = new List<string>();
        var ledger = context.Ledger;
        var portfolio = context.Portfolio;
        var session = context.Session;
        if (limit <= 0m || policy.EstimatedFeePerUnitPerSide < 0m || proposedRisk is null or < 0m ||
            string.IsNullOrWhiteSpace(policy.Currency) || proposed.Instrument.Currency != policy.Currency)
        {
            return new AccountStopRiskEvidence(policy.Currency, limit, policy.EstimatedFeePerUnitPerSide, null, null, proposedRisk, null, [], reserved,
                ["Account stop-risk limits, fees, currency and proposed risk must be valid."]);
        }

        // The portfolio and ledger must belong to the proposal's account and the current
        // connection, be ready and complete, have started after the session connected and not
        // after now, and have had an update within MaxAccountAge. A failure here adds a reason but
        // still lets components be collected for the caller.
        if (session.State != BrokerConnectionState.Connected || session.ConnectedAtUtc is null ||
            portfolio.Account != proposed.Account || ledger.Account != proposed.Account ||
            portfolio.Connection != BrokerConnectionIdentity.From(session).Key || ledger.Connection != portfolio.Connection ||
            portfolio.State != PortfolioState.Ready || !portfolio.AccountReady || !portfolio.PositionsComplete ||
            !portfolio.ValuesComplete || ledger.State != TradingLedgerState.Ready ||
            !ledger.OpenOrdersComplete || !ledger.CompletedOrdersComplete || !ledger.ExecutionsComplete ||
            portfolio.StartedAtUtc is null || portfolio.StartedAtUtc < session.ConnectedAtUtc ||
            portfolio.StartedAtUtc > context.NowUtc ||
            ledger.StartedAtUtc is null || ledger.StartedAtUtc < session.ConnectedAtUtc ||
            ledger.StartedAtUtc > context.NowUtc ||
            ledger.LastReceivedAtUtc is not { } ledgerUpdate || ledgerUpdate > context.NowUtc ||
            context.NowUtc - ledgerUpdate > policy.MaxAccountAge ||
            portfolio.LastReceivedAtUtc is not { } portfolioUpdate || portfolioUpdate > context.NowUtc ||
            context.NowUtc - portfolioUpdate > policy.MaxAccountAge)
        {
            reasons.Add("The account stop-risk budget needs complete current account and order snapshots.");
        }

        // proposedRisk is not null here, because a null value returned above.
        return EvaluateCore(
            proposed.Account,
            policy,
            portfolio,
            ledger,
            proposedRisk.Value,
            reserved,
            reasons,
            intent => BracketProtectionEvaluator.EvaluateLive(intent, context));
    }

    /// <summary>
    /// Analysis counterpart of Evaluate. It throws for an unusable policy instead of returning a
    /// reason, and prices only existing exposure.
    /// </summary>
    public static AccountStopRiskEvidence Observe(
        string account,
        TradingRiskPolicy policy,
        PortfolioSnapshot portfolio,
        TradingLedgerSnapshot ledger,
        DateTimeOffset now)
    {
        if (policy.MaxAccountStopRisk is not { } limit || limit <= 0m || policy.EstimatedFeePerUnitPerSide < 0m ||
            string.IsNullOrWhiteSpace(policy.Currency))
        {
            throw new ArgumentException("Choose a positive analysis budget, a currency and nonnegative estimated fees.");
        }

        var reasons = new List<string>();
        if (!ObservedAccountSnapshots.Complete(account, portfolio, ledger, now, policy.MaxAccountAge))
        {
            reasons.Add("The observed stop-risk budget needs complete matching account and order snapshots at the analysis clock.");
        }

        return EvaluateCore(
            account,
            policy,
            portfolio,
            ledger,
            0m,
            Array.Empty<BracketDraft>(),
            reasons,
            intent => BracketProtectionEvaluator.EvaluateObserved(intent, portfolio, ledger, now, policy.MaxAccountAge));
    }

    /// <summary>
    /// Sums one component per sent bracket on the account: its net open exposure at the working
    /// stop, or the still-working entry at its limit, but never both. Any exposure whose size, stop
    /// or contract cannot be established is a reason, and a reason leaves every total unknown.
    /// </summary>
    private static AccountStopRiskEvidence EvaluateCore(
        string account,
        TradingRiskPolicy policy,
        PortfolioSnapshot portfolio,
        TradingLedgerSnapshot ledger,
        decimal proposedRisk,
        IReadOnlyList<BracketDraft> reserved,
        List<string> reasons,
        Func<OrderIntent, BracketProtectionAssessment> protection)
    {
        // Both callers have already rejected a missing budget.
        var limit = policy.MaxAccountStopRisk!.Value;
        var fee = policy.EstimatedFeePerUnitPerSide;
        var components = new List<AccountStopRiskComponent>();
        try
        {
            // Skips intents that were never sent (prepared, discarded or stopped before sending),
            // since they cannot carry exposure.
            foreach (var intent in ledger.Intents.Where(item => item.Plan.Draft.Account == account
                && item.State is not (OrderIntentState.Prepared or OrderIntentState.Discarded or OrderIntentState.StoppedBeforeSend)))
            {
                var draft = intent.Plan.Draft;
                var assessment = protection(intent);
                if (assessment.State == BracketProtectionState.Resolved) continue;
                var legs = ledger.Orders.Where(item => item.Order.Account == account && item.Order.OrderReference == intent.Id).ToArray();
                var entry = legs.SingleOrDefault(item => item.Order.OrderId == intent.Plan.Reservation.FirstOrderId);
                // Pending is zero when the entry order is missing or terminal. It is -1 when a
                // live entry has no status, which the next check turns into a reason.
                var pending = entry is null || Terminal(entry) ? 0m : entry.LastStatus?.Remaining ?? -1m;
                if (assessment.OpenQuantity is not { } open || pending < 0m || !TryMultiplier(draft.Instrument, out var multiplier))
                {
                    reasons.Add($"The exposure of intention {intent.Id} is not reconciled; its stop risk is unknown.");
                    continue;
                }
                // A bracket that is flat with nothing pending adds no risk and needs no stop.
                if (open == 0m && pending == 0m) continue;
                if (open > 0m && pending > 0m)
                {
                    reasons.Add($"Intention {intent.Id} is partly filled with its entry still working; its stop risk is unknown.");
                    continue;
                }
                // The working stop is the bracket stop or a replacement protection stop; without one
                // an open exposure has no bounded risk.
                var stop = legs.Concat(ProtectionEvidence.Orders(intent, ledger))
                    .Where(item => item.Order.OrderType is "STP" or "TRAIL" && !Terminal(item) && item.Order.StopPrice > 0m)
                    .Select(item => item.Order.StopPrice!.Value).ToArray();
                if (open > 0m && stop.Length != 1)
                {
                    reasons.Add($"The open exposure of intention {intent.Id} has no single working stop.");
                    continue;
                }
                // Open exposure is priced from the working stop and the fill average, falling back
                // to the entry limit. A pending entry is priced from the planned stop and limit.
                var stopPrice = open > 0m ? stop[0] : draft.StopPrice;
                var basis = open > 0m ? entry?.ExecutionAveragePrice ?? draft.EntryLimit : draft.EntryLimit;
                // Allows one component per contract, so two brackets on the same contract make the
                // account total unknown.
                if (components.Any(component => component.ConId == draft.Instrument.ConId))
                {
                    reasons.Add($"Several brackets are exposed on contract {draft.Instrument.ConId}; their combined stop risk is unknown.");
                    continue;
                }
                // Risk uses open + pending; the check above guarantees one of the two is zero.
                components.Add(new AccountStopRiskComponent(intent.Id, draft.Instrument.ConId, draft.Instrument.StableKey,
                    draft.Direction, open, pending, basis, stopPrice, multiplier, fee,
                    NominalRisk(draft.Direction, open + pending, basis, stopPrice, multiplier, fee)));
            }
            // A position that no reconciled bracket explains has no known stop.
            foreach (var position in portfolio.Positions.Where(item => item.Quantity != 0m))
            {
                // A non-zero position counts as explained only when some intent with a component
                // trades a matching contract, per SameRiskContract.
                if (!ledger.Intents.Any(intent => intent.Plan.Draft.Account == account
                        && components.Any(component => component.IntentId == intent.Id)
                        && SameRiskContract(intent.Plan.Draft.Instrument, position.Instrument)))
                    reasons.Add($"The position in {position.Instrument.DisplaySymbol} is not explained by a protected bracket; its stop risk is unknown.");
            }
            decimal reservedRisk = 0m;
            // Reservations are priced at their planned entry and stop. One with a bad multiplier
            // becomes a reason, not zero.
            foreach (var reservation in reserved)
            {
                if (!TryMultiplier(reservation.Instrument, out var multiplier))
                {
                    reasons.Add("An earlier proposal has no valid contract multiplier.");
                    continue;
                }
                reservedRisk += NominalRisk(reservation.Direction, reservation.Quantity, reservation.EntryLimit,
                    reservation.StopPrice, multiplier, fee);
            }
            // Reasons are de-duplicated, and all totals stay null so no partial sum can be read as
            // the account risk.
            if (reasons.Count > 0)
                return new AccountStopRiskEvidence(policy.Currency, limit, fee, null, null, proposedRisk, null,
                    components, reserved, [.. reasons.Distinct()]);
            // Example: components 300 and 200, reserved 150, proposed 100 give existing 500 and
            // total 750.
            var existing = components.Sum(component => component.Risk);
            return new AccountStopRiskEvidence(policy.Currency, limit, fee, existing, reservedRisk, proposedRisk,
                existing + reservedRisk + proposedRisk, components, reserved, []);
        }
        catch (OverflowException)
        {
            return new AccountStopRiskEvidence(policy.Currency, limit, fee, null, null, proposedRisk, null,
                components, reserved, ["Account stop risk is outside the supported numeric range."]);
        }
    }

    /// <summary>
    /// An order counts as terminal if it is marked completed, or if its latest status (falling back
    /// to the order's own status) is terminal per TradingLedger.Terminal.
    /// </summary>
    private static bool Terminal(ObservedOrder order) =>
        order.Order.Completed || TradingLedger.Terminal(order.LastStatus?.Status ?? order.Order.Status);

    /// <summary>
    /// Loss per unit to the stop, times multiplier, plus fees on both sides, all times quantity. A
    /// stop past the basis in the favourable direction floors the price part at zero, so only fees
    /// remain. Example: Buy 10, basis 50, stop 48, multiplier 1, fee 0.5 gives 10 × (2 + 1) = 30.
    /// </summary>
    private static decimal NominalRisk(
        OrderDirection direction,
        decimal quantity,
        decimal basis,
        decimal stop,
        decimal multiplier,
        decimal fee) =>
        quantity * (Math.Max(
            0m,
            direction == OrderDirection.Buy ? basis - stop : stop - basis) * multiplier + 2m * fee);

    /// <summary>
    /// Contracts match on ConId, security type, currency and a valid, equal multiplier. If either
    /// multiplier is invalid, they never match.
    /// </summary>
    private static bool SameRiskContract(ResolvedInstrument a, ResolvedInstrument b) =>
        a.ConId == b.ConId && a.SecurityType == b.SecurityType && a.Currency == b.Currency &&
        TryMultiplier(a, out var left) && TryMultiplier(b, out var right) && left == right;

    /// <summary>
    /// A stock with a blank multiplier counts as 1. Any other value must parse with invariant
    /// culture to a positive decimal.
    /// </summary>
    private static bool TryMultiplier(ResolvedInstrument instrument, out decimal multiplier)
    {
        if (instrument.SecurityType == "STK" && string.IsNullOrWhiteSpace(instrument.Multiplier))
        {
            multiplier = 1m;
            return true;
        }

        return decimal.TryParse(
                   instrument.Multiplier,
                   NumberStyles.Float,
                   CultureInfo.InvariantCulture,
                   out multiplier) && multiplier > 0m;
    }
}
