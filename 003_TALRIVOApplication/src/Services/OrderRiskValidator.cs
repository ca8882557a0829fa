/*
 * Decides whether a new bracket entry may be admitted by collecting every failed check as a
 * readable reason, without stopping at the first failure. Evaluate checks the draft, the policy,
 * the broker session, the portfolio and ledger snapshots, the instrument and the live quote. It
 * also computes order notional, stop risk and projected gross notional. EvaluateReserved runs
 * Evaluate, then counts earlier batch proposals as extra slot and gross-exposure use. Both finish
 * through WithAccountStopRisk, which attaches account-wide stop-risk evidence when the policy sets
 * that budget. Reasons are de-duplicated before each report is built.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>Pure entry-risk gate.</summary>
public static class OrderRiskValidator
{
    public static OrderRiskReport Evaluate(BracketDraft draft, TradingRiskPolicy policy, OrderRiskContext context)
    {
        var reasons = new List<string>();
        // The three figures stay null unless the contract multiplier resolves, so a report with
        // null figures means sizing could not be computed. Evaluate never returns early, so the
        // report lists every failure at once.
        decimal? notional = null, stopRisk = null, gross = null;
        // Enum.IsDefined rejects cast values outside the enum. The truncation test rejects
        // fractions: 2.5 truncates to 2, which differs, so the draft fails.
        if (!Enum.IsDefined(draft.Direction) || draft.Quantity <= 0m || draft.Quantity != decimal.Truncate(draft.Quantity))
            reasons.Add("Use a positive whole number of shares/contracts; fractional routing is not configured.");
        // A null TrailingAmount passes because the pattern only matches a present value at or
        // below zero, so trailing distance is optional.
        if (draft.EntryLimit <= 0m || draft.StopPrice <= 0m || draft.TargetPrice <= 0m || draft.TrailingAmount is <= 0m)
            reasons.Add("All entry, protection and target prices must be positive.");
        // For a buy the rule is stop < entry < target (entry 100, stop 95, target 110 passes); for
        // a sell it is target < entry < stop. Equal prices fail in both directions.
        if (draft.Direction == OrderDirection.Buy
            ? draft.StopPrice >= draft.EntryLimit || draft.TargetPrice <= draft.EntryLimit
            : draft.StopPrice <= draft.EntryLimit || draft.TargetPrice >= draft.EntryLimit)
            reasons.Add("The stop and target must bracket the entry in the chosen direction.");
        // Accepted expiry window is (now, now + 24h]; an expiry exactly at NowUtc is rejected.
        if (draft.GoodTillUtc <= context.NowUtc || draft.GoodTillUtc > context.NowUtc.AddDays(1))
            reasons.Add("Entry expiry must be in the next 24 hours.");
        if (string.IsNullOrWhiteSpace(draft.Strategy) || draft.Strategy.Length > 80)
            reasons.Add("Provide a strategy/reference label of at most 80 characters.");
        // MaxAccountStopRisk may be null, since only a present non-positive value matches. When
        // null, WithAccountStopRisk skips the account budget.
        if (policy.MaxOrderNotional <= 0m || policy.MaxAccountGrossNotional <= 0m || policy.MaxStopRisk <= 0m
            || policy.MaxAccountStopRisk is <= 0m || policy.MaxDailyLoss <= 0m || policy.MinimumAvailableFunds < 0m
            || policy.MaxPositionSlots < 1 || policy.MaxEntryDistancePercent <= 0m || policy.EstimatedFeePerUnitPerSide < 0m
            || policy.MaxQuoteAge <= TimeSpan.Zero || policy.MaxAccountAge <= TimeSpan.Zero || string.IsNullOrWhiteSpace(policy.Currency))
            reasons.Add("Risk limits and currency must be explicitly valid.");

        var session = context.Session;
        var portfolio = context.Portfolio;
        var ledger = context.Ledger;
        var instrument = draft.Instrument;
        if (session.CapturePause is { } pause) reasons.Add(pause.Reason);
        // Built as "Host:Port/client:ClientId". Portfolio and ledger snapshots must carry this
        // exact string, which ties them to the current connection.
        var connection = $"{session.Host}:{session.Port}/client:{session.ClientId}";
        // ManagedAccounts is split on commas, trimmed, with empties dropped, so "A1, B2" yields A1
        // and B2 and an exact match is required.
        if (session.State != BrokerConnectionState.Connected || session.ConnectedAtUtc is null
            || !session.ManagedAccounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains(draft.Account))
            reasons.Add("The expected account is not announced by the connected broker.");
        // A snapshot started before the current connection came up is rejected, so data from an
        // earlier session cannot pass as current.
        if (portfolio.State != PortfolioState.Ready || !portfolio.AccountReady || !portfolio.ValuesComplete || !portfolio.PositionsComplete
            || portfolio.Account != draft.Account || portfolio.Connection != connection
            || portfolio.StartedAtUtc is null || portfolio.StartedAtUtc < session.ConnectedAtUtc)
            reasons.Add("Load a complete portfolio for this account and connection.");
        // The pattern binds valueTime only when present. A missing timestamp, one older than
        // MaxAccountAge, or one after NowUtc each fail.
        if (portfolio.LastReceivedAtUtc is not { } valueTime || context.NowUtc - valueTime > policy.MaxAccountAge || valueTime > context.NowUtc)
            reasons.Add("Account data is missing, stale or future-dated.");
        if (ledger.State != TradingLedgerState.Ready || !ledger.OpenOrdersComplete || !ledger.CompletedOrdersComplete || !ledger.ExecutionsComplete
            || ledger.Account != draft.Account || ledger.Connection != connection
            || ledger.StartedAtUtc is null || ledger.StartedAtUtc < session.ConnectedAtUtc)
            reasons.Add("Refresh the complete order/execution snapshot for this account and connection.");
        // Any pending protection, liquidation, cancellation or amendment for the same account
        // blocks new entries, regardless of contract.
        if (ledger.Protections.Any(item => item.Plan.Exposure.Parent.Plan.Draft.Account == draft.Account && item.IsPending))
            reasons.Add("A replacement stop is prepared or unresolved. Reconcile or discard it before adding an entry.");
        if (ledger.Liquidations.Any(item => item.Plan.Parent.Plan.Draft.Account == draft.Account && item.IsPending))
            reasons.Add("A liquidation is prepared or unresolved for this account. Resolve or discard it before adding a new entry.");
        if (ledger.Cancellations.Any(item => item.Plan.Target.Order.Account == draft.Account && item.IsPending))
            reasons.Add("A cancellation is prepared or unresolved for this account. Resolve or discard it before adding a new entry.");
        if (ledger.Amendments.Any(item => item.Plan.Target.Order.Account == draft.Account && item.IsPending))
            reasons.Add("An amendment is prepared or unresolved for this account. Resolve or discard it before adding a new entry.");
        foreach (var parent in ledger.Intents.Where(intent => intent.Plan.Draft.Account == draft.Account))
        {
            // Each existing bracket for the account is assessed live. Its own reasons are folded
            // into one line prefixed with the bracket id.
            var assessment = BracketProtectionEvaluator.EvaluateLive(parent, context);
            if (assessment.BlocksNewEntries)
                reasons.Add($"Bracket {parent.Id}: {assessment.State}. {string.Join(" ", assessment.Reasons)}");
        }
        if (instrument.ConId <= 0 || instrument.SecurityType is not ("STK" or "FUT") || string.IsNullOrWhiteSpace(instrument.Exchange))
            reasons.Add("Routing requires a resolved stock/future contract and exchange.");
        if (instrument.Currency != policy.Currency)
            reasons.Add("The contract and risk limits must use the same currency; no FX conversion is inferred.");
        // Because && binds tighter than ||, a non-positive MinTick fails on its own. Trailing
        // distance is checked only when present: with MinTick 0.01, 0.05 passes and 0.055 leaves
        // 0.005 and fails.
        if (!new[] { draft.EntryLimit, draft.StopPrice, draft.TargetPrice }.All(price => ContractPriceGrid.IsAligned(instrument, price))
            || (instrument.MinTick <= 0m || draft.TrailingAmount is { } trailing && trailing % instrument.MinTick != 0m))
            reasons.Add(instrument.PriceRule is null
                ? "Prices must align with the contract's known minimum tick."
                : "Prices must align with the selected exchange's IB market rule; trailing distance must align with the contract minimum tick.");
        if (MarketSessionResolver.Resolve(instrument, context.NowUtc) != MarketSessionState.Open)
            reasons.Add("The regular market session must be known and open.");

        // Only the first market entry with the same ConId is used. If none exists, market is null
        // and the quote check below fails.
        var market = context.Market.FirstOrDefault(state => state.Instrument.ConId == instrument.ConId);
        if (market is not null && (market.Instrument.Currency != instrument.Currency || market.Instrument.SecurityType != instrument.SecurityType
            || market.Instrument.Exchange != instrument.Exchange || market.Instrument.MinTick != instrument.MinTick
            || market.Instrument.Multiplier != instrument.Multiplier || !ContractPriceGrid.HasSameRule(market.Instrument, instrument)))
            reasons.Add("Contract routing/risk metadata differs from the current resolved instrument.");
        var quote = market?.Quote;
        // Ask equal to bid is allowed; ask below bid, a non-positive bid or either size at zero
        // fails.
        if (market is null || !market.IsSubscribed || market.IsStale || market.QuoteStatus.State != InstrumentFeedStateKind.Live
            || quote is null || !QuoteFreshness.Book(quote, context.NowUtc, policy.MaxQuoteAge) || quote.HaltState != TradingHaltState.NotHalted
            || quote.Bid <= 0m || quote.Ask < quote.Bid || quote.AskSize <= 0m || quote.BidSize <= 0m)
            reasons.Add("A fresh live bid/ask with sizes and a known non-halted status is required.");
        if (quote is not null && QuoteFreshness.MissingBookComponents(quote, context.NowUtc, policy.MaxQuoteAge) is { Count: > 0 } stale)
            reasons.Add($"Quote components unobserved, stale or future-dated: {string.Join(", ", stale)}.");
        if (portfolio.Positions.Any(position => position.Instrument.ConId == instrument.ConId && position.Quantity != 0m))
            reasons.Add("An existing position on this contract must be managed before adding a new bracket.");
        var activeOrders = AccountEntryOccupancy.ActiveOrders(ledger);
        var pendingOrders = AccountEntryOccupancy.EntryOrders(ledger, draft.Account);
        if (activeOrders.Any(item => !item.ObservedInCurrentSnapshot))
            reasons.Add("Previously recorded orders remain unverified; reconcile them first.");
        if (activeOrders.Any(item => item.Order.Instrument.ConId == instrument.ConId))
            reasons.Add("Working or unverified orders already exist on this contract.");
        // Slots count non-zero positions plus this account's entry orders. For example, 2
        // positions + 1 pending order against a limit of 3 blocks the draft.
        if (portfolio.Positions.Count(position => position.Quantity != 0m) + pendingOrders.Count >= policy.MaxPositionSlots)
            reasons.Add("The configured position/order slot limit has been reached.");
        // Short stock needs ShortableShares ≥ Quantity when that figure is present. Otherwise the
        // Shortable value must be above 2.5, and a null quote or value fails.
        if (draft.Direction == OrderDirection.Sell && instrument.SecurityType == "STK" && (quote?.ShortableShares is not { } shortable ? quote?.Shortable is not > 2.5m : shortable < draft.Quantity))
            reasons.Add("Sufficient shortable stock has not been confirmed.");

        // Returns the first value for the key in the risk currency that is not future-dated, is
        // within MaxAccountAge and was received since the connection began. A null ConnectedAtUtc
        // makes the last comparison false, so the result is null.
        decimal? AccountValue(string key) => portfolio.Values.FirstOrDefault(value => value.Key == key && value.Currency == policy.Currency
            && value.ReceivedAtUtc <= context.NowUtc && context.NowUtc - value.ReceivedAtUtc <= policy.MaxAccountAge && value.ReceivedAtUtc >= session.ConnectedAtUtc)?.Number;
        var funds = AccountValue("AvailableFunds");
        var realized = AccountValue("RealizedPnL");
        var @unrealized = AccountValue("UnrealizedPnL");
        if (funds is null || funds < policy.MinimumAvailableFunds)
            reasons.Add("AvailableFunds in the selected currency is absent or below the configured floor.");
        if (realized is null || @unrealized is null) reasons.Add("Reported realized and unrealized P&L are required in the risk currency.");
        // Decimal arithmetic throws OverflowException instead of wrapping. Figures assigned before
        // the throw keep their values, and those after it stay null.
        try
        {
            // If either P&L is null the sum is null and the comparison is false; the missing-P&L
            // reason above already covers that case.
            if (realized + @unrealized <= -policy.MaxDailyLoss) reasons.Add("The configured loss limit has been reached.");
            // Distance is measured against the ask for buys and the bid for sells, divided by the
            // bid. With entry 101, ask 100 and bid 99.9, the result is 1/99.9·100 ≈ 1.001%.
            if (quote?.Bid is > 0m && Math.Abs(draft.EntryLimit - (draft.Direction == OrderDirection.Buy ? quote.Ask : quote.Bid))
                / quote.Bid * 100m > policy.MaxEntryDistancePercent)
                reasons.Add("The entry limit is too far from the current market.");
            if (!TryMultiplier(instrument, out var multiplier)) reasons.Add("The contract multiplier is unavailable.");
            else
            {
                // For example, 10 units at 50 with multiplier 1 give a notional of 500.
                notional = draft.Quantity * draft.EntryLimit * multiplier;
                // Fees count twice, for entry and exit. With stop 48, fee 0.01 and the figures
                // above: 10·(2·1 + 0.02) = 20.2.
                stopRisk = draft.Quantity * (Math.Abs(draft.EntryLimit - draft.StopPrice) * multiplier + 2m * policy.EstimatedFeePerUnitPerSide);
                if (notional > policy.MaxOrderNotional) reasons.Add("Order notional exceeds its limit.");
                if (stopRisk > policy.MaxStopRisk) reasons.Add("Stop risk plus estimated fees exceeds its limit.");
                decimal existing = 0m;
                // Absolute market values are summed, so shorts add exposure too. A position
                // without a fresh valuation in the risk currency adds a reason, repeated per
                // position and later removed by Distinct.
                foreach (var position in portfolio.Positions.Where(item => item.Quantity != 0m))
                if (PortfolioProjection.Estimate(position, context.Market, context.NowUtc) is { Currency: var currency, MarketValue: { } value } && currency == policy.Currency) existing += Math.Abs(value);
                else reasons.Add("Every existing position needs a fresh valuation in the risk currency.");
                // Pending entry orders count at their limit price; a missing quantity, limit,
                // currency match or multiplier adds a reason instead of exposure.
                foreach (var pending in pendingOrders)
                    if (pending.Order.Instrument.Currency != policy.Currency || !TryMultiplier(pending.Order.Instrument, out var pendingMultiplier)
                        || pending.Order.Quantity is not { } pendingQuantity || pending.Order.LimitPrice is not > 0m) reasons.Add("An existing entry order has unknown currency, sizing or limit exposure.");
                    else existing += Math.Abs(pendingQuantity * pending.Order.LimitPrice.Value * pendingMultiplier);
                gross = existing + notional;
                if (gross > policy.MaxAccountGrossNotional) reasons.Add("Account gross notional would exceed its limit.");
            }
        }
        catch (OverflowException) { reasons.Add("Order/exposure values exceed the supported numeric range."); }
        // Evaluate passes no reservations, so account stop risk here covers only the draft and
        // live state.
        return WithAccountStopRisk(new OrderRiskReport([.. reasons.Distinct()], notional, stopRisk, gross), draft, policy, context, []);
    }

    /// <summary>Evaluate an entry after observed, earlier admissible proposals have consumed exposure and slots.</summary>
    internal static OrderRiskReport EvaluateReserved(
        BracketDraft draft,
        TradingRiskPolicy policy,
        OrderRiskContext context,
        IReadOnlyList<BracketDraft> reservations)
    {
        // The untouched report is the baseline; with no reservations it is returned as is, already
        // including account stop risk.
        var current = Evaluate(draft, policy, context);
        if (reservations.Count is 0) return current;

        var reasons = current.Reasons.ToList();
        decimal reservedGrossExposure = 0m;
        OrderRiskReport adjusted;
        try
        {
            foreach (var reservation in reservations)
            {
                // An inconsistent reservation throws InvalidOperationException. Only
                // OverflowException is caught below, so this reaches the caller.
                if (reservation.Account != draft.Account || reservation.Instrument.Currency != policy.Currency
                    || reservation.Quantity <= 0m || reservation.EntryLimit <= 0m || !TryMultiplier(reservation.Instrument, out var multiplier))
                    throw new InvalidOperationException("Invalid observed account reservation.");
                reservedGrossExposure += reservation.Quantity * reservation.EntryLimit * multiplier;
                if (reservation.Instrument.ConId == draft.Instrument.ConId)
                    reasons.Add("An earlier admissible proposal in this batch reserves this contract.");
            }

            // The re-run is used only to ask whether slots run out once reservations take theirs.
            // Its other results are replaced on the next assignment.
            adjusted = Evaluate(draft, policy with { MaxPositionSlots = policy.MaxPositionSlots - reservations.Count }, context);
            // The direct count test covers reservations that fill every slot. In that case the
            // reduced limit falls below 1 and fails policy validation, instead of producing the
            // slot reason.
            if (policy.MaxPositionSlots <= reservations.Count || adjusted.Reasons.Contains("The configured position/order slot limit has been reached."))
                reasons.Add("Earlier admissible proposals in this batch consume the remaining position/order slots.");
            // A null baseline gross stays null after addition and the comparison is false, so no
            // extra reason is added.
            var gross = current.GrossNotionalAfter + reservedGrossExposure;
            if (gross > policy.MaxAccountGrossNotional)
                reasons.Add("Account gross notional including earlier proposals in this batch would exceed its limit.");
            adjusted = current with { Reasons = [.. reasons.Distinct()], GrossNotionalAfter = gross };
        }
        catch (OverflowException)
        {
            reasons.Add("Observed reservation exposure exceeds the supported numeric range.");
            adjusted = current with { Reasons = [.. reasons.Distinct()], GrossNotionalAfter = null };
        }
        return WithAccountStopRisk(adjusted, draft, policy, context, reservations);
    }

    private static OrderRiskReport WithAccountStopRisk(
        OrderRiskReport report,
        BracketDraft draft,
        TradingRiskPolicy policy,
        OrderRiskContext context,
        IReadOnlyList<BracketDraft> reservations)
    {
        // Without a configured account budget the report is returned unchanged and AccountStopRisk
        // is left as it was.
        if (policy.MaxAccountStopRisk is null) return report;
        var evidence = AccountStopRiskCalculator.Evaluate(draft, policy, context, report.StopRisk, reservations);
        var reasons = report.Reasons.Concat(evidence.Reasons).ToList();
        if (evidence.TotalRisk > evidence.Limit)
            reasons.Add("Account nominal stop risk including working entries and earlier proposals would exceed its budget.");
        // Calculator reasons are merged and de-duplicated with the existing ones.
        return report with { AccountStopRisk = evidence, Reasons = [.. reasons.Distinct()] };
    }

    private static bool TryMultiplier(ResolvedInstrument instrument, out decimal multiplier)
    {
        // A stock with a blank multiplier counts as 1. Any other blank or unparsable value fails.
        if (instrument.SecurityType == "STK" && string.IsNullOrWhiteSpace(instrument.Multiplier)) { multiplier = 1m; return true; }
        // Invariant culture with Float style accepts "50" or "1e2" regardless of machine locale;
        // zero or negative results fail.
        return decimal.TryParse(instrument.Multiplier, NumberStyles.Float, CultureInfo.InvariantCulture, out multiplier) && multiplier > 0m;
    }
}
