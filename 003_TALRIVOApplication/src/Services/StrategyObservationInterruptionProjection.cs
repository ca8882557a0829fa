/*
 * Decides whether automatic entries must be blocked for a strategy observation. It runs a fixed
 * sequence of checks over one OrderRiskContext and returns the first failure as a
 * StrategyObservationInterruptionView. The checks are connection identity, account/order snapshot
 * shape, snapshot age, reported P&L availability, the daily loss limit and, last, live quote
 * quality, so each check runs only after all earlier ones have passed. The position list, its
 * completeness flag and its notice are computed before any check, so every returned view, blocked
 * or not, carries the same position information. Freshness tests are delegated to QuoteFreshness
 * with the configured maximum account or quote age.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Determines a conservative, render-neutral interruption state from explicit
/// broker connection, account, risk-value and market-quality observations.
/// </summary>
public static class StrategyObservationInterruptionProjection
{
    /// <summary>
    /// Produces a fail-closed interruption view. Missing or stale account,
    /// value or quote observations are blockers, not a clean green banner.
    /// </summary>
    public static StrategyObservationInterruptionView Project(
        OrderRiskContext context,
        StrategyObservationConfiguration configuration)
    {
        // Positions are projected before any check, using the account age limit, so the list
        // appears in every blocked and unblocked view below.
        var positions = Positions(context, configuration.Risk.MaxAccountAge);
        var positionSnapshotComplete = PositionSnapshotComplete(
            context,
            configuration.Risk.MaxAccountAge);
        // PositionNotice runs the completeness check again itself; positions.Count only supplies
        // the number reported when the snapshot is complete.
        var positionNotice = PositionNotice(
            context,
            configuration.Risk.MaxAccountAge,
            positions.Count);

        // Every blocked view passes true for both boolean flags after the reason, whereas the
        // unblocked view at the end passes false for both. The loss argument is null until a loss
        // has actually been computed.
        static StrategyObservationInterruptionView Block(
            StrategyObservationInterruptionKind kind,
            string label,
            string reason,
            bool positionComplete,
            string notice,
            IReadOnlyList<StrategyObservationPositionView> positions,
            decimal? loss) => new(
                kind,
                label,
                reason,
                true,
                true,
                positionComplete,
                notice,
                positions,
                loss);

        // The first failing check wins, so a disconnected session that also has a stale quote
        // reports ConnectionLost, never MarketQuotesStale.
        if (!ConnectionMatches(context, configuration))
            return Block(
                StrategyObservationInterruptionKind.ConnectionLost,
                "Connection/account binding lost",
                "The observed session is disconnected, has a different connection epoch, or no longer announces the bound account. Automatic entries are revoked; review the broker connection and start a new observation.",
                positionSnapshotComplete,
                positionNotice,
                positions,
                null);

        if (!AccountShapeReady(context, configuration))
            return Block(
                StrategyObservationInterruptionKind.AccountUnavailable,
                "Account snapshot unavailable",
                "The bound account or order snapshot is not complete and ready for this connection. Automatic entries are revoked; do not infer that an empty or partial snapshot means the account is flat.",
                positionSnapshotComplete,
                positionNotice,
                positions,
                null);

        // staleReason names which of the two snapshots failed; the fixed revocation sentence is
        // appended to it.
        if (SnapshotIsStale(
                context,
                configuration.Risk.MaxAccountAge,
                out var staleReason))
        {
            return Block(
                StrategyObservationInterruptionKind.AccountSnapshotStale,
                "Account snapshot stale",
                staleReason + " Automatic entries are revoked until a fresh complete account/order snapshot is observed.",
                positionSnapshotComplete,
                positionNotice,
                positions,
                null);
        }

        // Null means the P&L could not be determined, and that gets its own block rather than
        // being treated as a zero loss.
        var loss = ReportedLoss(context, configuration);
        if (loss is null)
            return Block(
                StrategyObservationInterruptionKind.AccountRiskUnknown,
                "Account risk valuation unavailable",
                $"Fresh {configuration.Risk.Currency} RealizedPnL and UnrealizedPnL are not both available from the bound account snapshot. Automatic entries are revoked rather than inferring a loss of zero.",
                positionSnapshotComplete,
                positionNotice,
                positions,
                null);

        // The limit is inclusive: with MaxDailyLoss 500, a loss of -500.00 blocks while -499.99
        // passes. An overflowing sum comes back as decimal.MinValue, which always satisfies this
        // comparison.
        if (loss <= -configuration.Risk.MaxDailyLoss)
        {
            return Block(
                StrategyObservationInterruptionKind.LossLimitReached,
                "Loss limit reached",
                $"Reported realized plus unrealized P&L is {loss:N2} {configuration.Risk.Currency}, at or below the configured loss limit of {(-configuration.Risk.MaxDailyLoss):N2}. Automatic entries are revoked; existing orders and positions are not liquidated by this control.",
                positionSnapshotComplete,
                positionNotice,
                positions,
                loss);
        }

        // Quote quality is checked only after the loss limit; from here on the computed loss is
        // passed through to the view.
        var quoteIssue = QuoteIssue(context, configuration);
        if (quoteIssue is not null)
        {
            return Block(
                StrategyObservationInterruptionKind.MarketQuotesStale,
                "Market quote interruption",
                quoteIssue + " Automatic entries are revoked until the affected live quote feed is fresh and non-halted.",
                positionSnapshotComplete,
                positionNotice,
                positions,
                loss);
        }

        return new StrategyObservationInterruptionView(
            StrategyObservationInterruptionKind.None,
            "No blocking interruption",
            "No blocking interruption is visible in the currently observed connection, account/order snapshots, risk values or active quote feeds.",
            false,
            false,
            positionSnapshotComplete,
            positionNotice,
            positions,
            loss);
    }

    /// <summary>
    /// The session must be Connected with a connection timestamp. Host, port, client id and that
    /// timestamp must then equal the configured identity record, so a connection with a different
    /// ConnectedAtUtc does not match even on the same host and port.
    /// </summary>
    private static bool ConnectionMatches(
        OrderRiskContext context,
        StrategyObservationConfiguration configuration)
    {
        if (context.Session.State != BrokerConnectionState.Connected ||
            context.Session.ConnectedAtUtc is not { } connected)
        {
            return false;
        }

        var observed = new BrokerConnectionIdentity(
            context.Session.Host,
            context.Session.Port,
            context.Session.ClientId,
            connected);
        if (observed != configuration.Connection)
            return false;

        // ManagedAccounts is read as a comma-separated list with entries trimmed and empty entries
        // dropped; the bound account must appear with exact, case-sensitive spelling. For "A, B"
        // and account "B" this returns true; for account "b" it returns false.
        var accounts = context.Session.ManagedAccounts
            .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        return accounts.Contains(configuration.Account, StringComparer.Ordinal);
    }

    /// <summary>
    /// Portfolio and ledger must both belong to the bound account and connection key and report
    /// Ready with every completeness flag set. Both must also have started no earlier than the
    /// bound connection time, so snapshots begun before that connection are rejected.
    /// </summary>
    private static bool AccountShapeReady(
        OrderRiskContext context,
        StrategyObservationConfiguration configuration)
    {
        var key = configuration.Connection.Key;
        return context.Portfolio.Account == configuration.Account &&
               context.Ledger.Account == configuration.Account &&
               context.Portfolio.Connection == key &&
               context.Ledger.Connection == key &&
               context.Portfolio.State == PortfolioState.Ready &&
               context.Portfolio.AccountReady &&
               context.Portfolio.ValuesComplete &&
               context.Portfolio.PositionsComplete &&
               context.Portfolio.StartedAtUtc is { } portfolioStarted &&
               portfolioStarted >= configuration.Connection.ConnectedAtUtc &&
               context.Ledger.State == TradingLedgerState.Ready &&
               context.Ledger.OpenOrdersComplete &&
               context.Ledger.CompletedOrdersComplete &&
               context.Ledger.ExecutionsComplete &&
               context.Ledger.StartedAtUtc is { } ledgerStarted &&
               ledgerStarted >= configuration.Connection.ConnectedAtUtc;
    }

    /// <summary>
    /// The portfolio is checked first, so when both snapshots fail the reason names only the
    /// portfolio.
    /// </summary>
    private static bool SnapshotIsStale(
        OrderRiskContext context,
        TimeSpan maximumAge,
        out string reason)
    {
        if (!Fresh(context.Portfolio.LastReceivedAtUtc, context.NowUtc, maximumAge))
        {
            reason = "The portfolio snapshot is missing, future-dated or older than the configured account age.";
            return true;
        }

        if (!Fresh(context.Ledger.LastReceivedAtUtc, context.NowUtc, maximumAge))
        {
            reason = "The order/execution snapshot is missing, future-dated or older than the configured account age.";
            return true;
        }

        reason = string.Empty;
        return false;
    }

    private static decimal? ReportedLoss(
        OrderRiskContext context,
        StrategyObservationConfiguration configuration)
    {
        // A value counts only if it matches the key and the risk currency, has a number, and was
        // received between the session's connect time and now and within MaxAccountAge.
        // FirstOrDefault takes the first matching entry in list order.
        decimal? Fresh(string key) => context.Portfolio.Values
            .FirstOrDefault(value =>
                value.Key == key &&
                value.Currency == configuration.Risk.Currency &&
                value.Number.HasValue &&
                value.ReceivedAtUtc <= context.NowUtc &&
                value.ReceivedAtUtc >= context.Session.ConnectedAtUtc &&
                context.NowUtc - value.ReceivedAtUtc <= configuration.Risk.MaxAccountAge)
            ?.Number;

        var realized = Fresh("RealizedPnL");
        var unrealized = Fresh("UnrealizedPnL");
        // Both figures are required; if either is missing the whole loss is unknown rather than
        // counted as zero.
        if (realized is not { } value || unrealized is not { } open)
            return null;

        // Any OverflowException from the addition is mapped to decimal.MinValue, which makes the
        // loss-limit check in Project block.
        try
        {
            return checked(value + open);
        }
        catch (OverflowException)
        {
            return decimal.MinValue;
        }
    }

    private static string? QuoteIssue(
        OrderRiskContext context,
        StrategyObservationConfiguration configuration)
    {
        // Relevant instruments are the signal source, the benchmark and every enabled auto-trade
        // instrument. Blank keys are dropped and keys are compared case-insensitively.
        var relevantKeys = new[]
        {
            configuration.Signals.SourceKey,
            configuration.Signals.BenchmarkKey
        }
        .Concat(configuration.Signals.AutoTrade.EnabledInstrumentKeys)
        .Where(static key => !string.IsNullOrWhiteSpace(key))
        .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // With no configured keys, every market item is considered. An item is examined only if it
        // is subscribed, holds a quote, or has a feed state other than Inactive, so fully idle
        // instruments never produce an issue.
        var relevant = context.Market.Where(item =>
            (relevantKeys.Count == 0 || relevantKeys.Contains(item.Instrument.StableKey)) &&
            (item.IsSubscribed || item.Quote is not null || item.QuoteStatus.State != InstrumentFeedStateKind.Inactive));

        // Returns the first problem found in Market order. Each item is tested in turn for
        // subscription, stale flag, Live state, quote presence, book freshness, halt state and
        // price sanity.
        foreach (var item in relevant)
        {
            var label = string.IsNullOrWhiteSpace(item.Instrument.DisplaySymbol)
                ? item.Instrument.StableKey
                : item.Instrument.DisplaySymbol;
            if (!item.IsSubscribed)
                return $"{label}: the quote subscription is no longer active.";
            if (item.IsStale)
                return $"{label}: the runtime feed marked the quote stale.";
            if (item.QuoteStatus.State != InstrumentFeedStateKind.Live)
                return $"{label}: quote feed state is {item.QuoteStatus.State}, not Live.";
            if (item.Quote is not { } quote)
                return $"{label}: no quote has been observed for the active subscription.";
            if (!QuoteFreshness.Book(
                    quote,
                    context.NowUtc,
                    configuration.Risk.MaxQuoteAge,
                    true))
            {
                // When the freshness test fails but no component is reported missing, the generic
                // age message is used; otherwise the missing components are listed.
                var missing = QuoteFreshness.MissingBookComponents(
                    quote,
                    context.NowUtc,
                    configuration.Risk.MaxQuoteAge);
                return missing.Count == 0
                    ? $"{label}: bid/ask quote is older than the configured quote age."
                    : $"{label}: quote components are missing, future-dated or older than the configured quote age ({string.Join(", ", missing)}).";
            }
            if (quote.HaltState != TradingHaltState.NotHalted)
                return $"{label}: trading halt state is {quote.HaltState}.";
            // A crossed book or a non-positive bid or displayed size fails, while a locked book
            // with equal bid and ask passes. For example bid 10.00 with ask 9.99 is rejected.
            if (quote.Bid <= 0m || quote.Ask < quote.Bid || quote.BidSize <= 0m || quote.AskSize <= 0m)
                return $"{label}: executable bid/ask or displayed sizes are invalid.";
        }

        return null;
    }

    /// <summary>
    /// Each position from AccountDashboard.ProjectPositions is matched back to its raw portfolio
    /// entry by StableKey, then to broker P&amp;L by that entry's ConId. First throws if a
    /// projected key has no raw entry.
    /// </summary>
    private static IReadOnlyList<StrategyObservationPositionView> Positions(
        OrderRiskContext context,
        TimeSpan maximumAge)
    {
        return AccountDashboard.ProjectPositions(
                context.Portfolio,
                context.NowUtc,
                maximumAge)
            .Select(observed =>
            {
                var position = context.Portfolio.Positions.First(item =>
                    item.Instrument.StableKey == observed.InstrumentKey);
                var brokerPnl = context.Portfolio.PositionPnls.FirstOrDefault(item =>
                    item.ConId == position.Instrument.ConId);
                // Without a broker P&L row, unrealized P&L and state stay null and a fixed "not
                // observed" status replaces the computed one.
                var notAvailable = brokerPnl is null;
                var state = brokerPnl?.State;
                return new StrategyObservationPositionView(
                    observed.InstrumentKey,
                    observed.Instrument,
                    observed.SecurityType,
                    observed.Currency,
                    observed.Quantity,
                    observed.AverageCost,
                    brokerPnl?.Unrealized,
                    state,
                    notAvailable
                        ? "Position P&L not observed."
                        : PortfolioProjection.BrokerPnlStatus(
                            context.Portfolio,
                            brokerPnl!,
                            context.NowUtc),
                    observed.ReceivedAtUtc,
                    observed.Status);
            })
            .ToArray();
    }

    /// <summary>
    /// An empty position list passes the All check, so a ready, complete and fresh snapshot with no
    /// positions still counts as complete.
    /// </summary>
    private static bool PositionSnapshotComplete(
        OrderRiskContext context,
        TimeSpan maximumAge)
    {
        return context.Portfolio.State == PortfolioState.Ready &&
               context.Portfolio.AccountReady &&
               context.Portfolio.PositionsComplete &&
               Fresh(
                   context.Portfolio.LastReceivedAtUtc,
                   context.NowUtc,
                   maximumAge) &&
               context.Portfolio.Positions.All(position => Fresh(
                   position.ReceivedAtUtc,
                   context.NowUtc,
                   maximumAge));
    }

    /// <summary>
    /// An incomplete snapshot overrides the count, so an empty list is described as "none observed"
    /// only when the snapshot is complete.
    /// </summary>
    private static string PositionNotice(
        OrderRiskContext context,
        TimeSpan maximumAge,
        int count)
    {
        if (!PositionSnapshotComplete(context, maximumAge))
        {
            return "Remaining positions: the position snapshot is incomplete, unavailable or stale; an empty list must not be interpreted as a flat account.";
        }

        return count == 0
            ? "Remaining positions: none observed in the latest complete snapshot. Stop/recovery controls do not liquidate positions."
            : $"Remaining positions: {count} non-zero position(s) observed. Stop/recovery controls do not liquidate them.";
    }

    /// <summary>
    /// Single wrapper so every freshness test here uses QuoteFreshness.Fresh with the same argument
    /// order.
    /// </summary>
    private static bool Fresh(
        DateTimeOffset? timestamp,
        DateTimeOffset now,
        TimeSpan maximumAge) => QuoteFreshness.Fresh(timestamp, now, maximumAge);
}
