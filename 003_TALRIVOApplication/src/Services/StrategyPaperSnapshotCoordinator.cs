/*
 * Lets one refresh at a time take request ownership of the portfolio and trading services for a
 * bound account, wait until both snapshots are complete and any submitted intent is reconciled,
 * and then record a new snapshot boundary. Bind records the current generations and revisions as
 * that boundary, and CanUseSnapshots later compares the live order context against it. While a
 * refresh runs, the active lease replaces the boundary check with RetainsAuthority, which accepts
 * revisions advanced by exactly one by the owned requests. The shared fields _active and _boundary
 * are read and written through Volatile, and the lease is claimed and released with
 * Interlocked.CompareExchange.
 */
using TALRIVO.Domain;
using System.Text.Json;

namespace TALRIVO.Application.Services;

/// <summary>
/// Serializes the owned refresh path: account, orders and reconciliation.
/// </summary>
public sealed class StrategyPaperSnapshotCoordinator(
    PortfolioService portfolio,
    TradingObservationService trading,
    OrderCommandService commands,
    TimeProvider? time = null) {
    /// <summary>
    /// An injected TimeProvider drives the refresh timeout and every 100 ms polling delay, so a
    /// test clock controls both.
    /// </summary>
    private readonly TimeProvider _time = time ?? TimeProvider.System;
    /// <summary>
    /// Non-null only while CaptureAsync runs; it is claimed from null by compare-exchange and
    /// cleared in the finally block only if it still holds that same lease.
    /// </summary>
    private RefreshLease? _active;
    /// <summary>
    /// Null after Reset; CanUseSnapshots then checks only connection and readiness, while
    /// CaptureAsync refuses to start.
    /// </summary>
    private SnapshotBoundary? _boundary;

    public bool IsRefreshing => Volatile.Read(ref _active) is not null;

    public void Reset() {
        // Clearing the boundary under a running refresh would let CaptureAsync's final write
        // replace it, so Reset is refused instead.
        if (IsRefreshing)
            throw new InvalidOperationException("An in-flight owned refresh cannot be rebound.");
        Volatile.Write(ref _boundary, null);
    }

    public void Bind(StrategyObservationConfiguration configuration) {
        // Binding needs a connected session for this connection and account, with both snapshots
        // complete and started after that connection.
        if (IsRefreshing || !SameConnection(commands.GetContext(), configuration) || !Ready(commands.GetContext(), configuration.Account))
            throw new InvalidOperationException("A paper snapshot boundary requires the complete bound account.");
        // A null owner marks a boundary taken by Bind rather than produced by a refresh.
        var boundary = new SnapshotBoundary(
            configuration,
            portfolio.Snapshot.Generation,
            trading.Snapshot.Generation,
            portfolio.RequestRevision,
            trading.RequestRevision,
            null);
        Volatile.Write(ref _boundary, boundary);
        // The boundary is published first and then checked, so a generation or revision that moved
        // after it was read makes Bind throw.
        if (!CanUseSnapshots(configuration))
            throw new InvalidOperationException("The account changed while binding its snapshot boundary.");
    }

    public bool CanUseSnapshots(StrategyObservationConfiguration configuration) {
        // All reads are repeated until the lease, boundary and both revisions are unchanged across
        // one evaluation; after 8 unstable attempts the answer is false.
        for (var attempt = 0; attempt < 8; attempt++) {
            var lease = Volatile.Read(ref _active);
            var boundary = Volatile.Read(ref _boundary);
            var portfolioRevision = portfolio.RequestRevision;
            var tradingRevision = trading.RequestRevision;
            bool safe;
            if (lease is not null) {
                safe = RetainsAuthority(configuration);
            } else {
                var context = commands.GetContext();
                // Configurations are compared by their JSON serialization, so two instances with
                // the same serialized values count as equal.
                safe = SameConnection(context, configuration)
                    && Ready(context, configuration.Account)
                    && (boundary is null
                        || JsonSerializer.Serialize(boundary.Configuration) == JsonSerializer.Serialize(configuration)
                        && context.Portfolio.Generation == boundary.PortfolioGeneration
                        && context.Ledger.Generation == boundary.TradingGeneration
                        && portfolio.RequestRevision == boundary.PortfolioRevision
                        && trading.RequestRevision == boundary.TradingRevision
                        && (boundary.Owner is null
                            || portfolio.IsRequestOwnedBy(boundary.Owner)
                            && trading.IsRequestOwnedBy(boundary.Owner)));
            }
            if (ReferenceEquals(lease, Volatile.Read(ref _active))
                && ReferenceEquals(boundary, Volatile.Read(ref _boundary))
                && portfolioRevision == portfolio.RequestRevision
                && tradingRevision == trading.RequestRevision)
                return safe;
        }
        return false;
    }

    public bool RetainsAuthority(StrategyObservationConfiguration configuration) {
        var lease = Volatile.Read(ref _active);
        // Authority belongs only to the running lease, and only for the configuration it was
        // created with.
        if (lease is null || JsonSerializer.Serialize(lease.Configuration) != JsonSerializer.Serialize(configuration))
            return false;
        var context = commands.GetContext();
        if (!SameConnection(context, configuration))
            return false;
        var portfolioSnapshot = portfolio.Snapshot;
        var tradingSnapshot = trading.Snapshot;
        if (portfolioSnapshot.Account != configuration.Account
            || tradingSnapshot.Account != configuration.Account
            || portfolioSnapshot.Connection != configuration.Connection.Key
            || tradingSnapshot.Connection != configuration.Connection.Key)
            return false;
        // The owned portfolio request counts as in progress when its revision is one past the
        // lease's, e.g. lease revision 4 and current revision 5.
        var portfolioProcessing = portfolio.IsRequestOwnedBy(lease)
            && portfolio.RequestRevision == lease.PortfolioRevision + 1
            && portfolioSnapshot.State is PortfolioState.Loading or PortfolioState.Ready;
        // Trading may also be Unavailable during its owned request, but only while its generation
        // is still the one the lease started from.
        var tradingProcessing = trading.IsRequestOwnedBy(lease)
            && trading.RequestRevision == lease.TradingRevision + 1
            && (tradingSnapshot.State is TradingLedgerState.Loading or TradingLedgerState.Ready
                || tradingSnapshot.State == TradingLedgerState.Unavailable
                && tradingSnapshot.Generation == lease.TradingGeneration);
        // Before the owned request starts, the portfolio counts as settled only if it is Ready
        // with its revision and generation unchanged since the lease.
        var portfolioSettled = portfolioProcessing
            || portfolioSnapshot.State == PortfolioState.Ready
            && portfolioSnapshot.Generation == lease.PortfolioGeneration
            && portfolio.RequestRevision == lease.PortfolioRevision;
        var tradingSettled = tradingProcessing
            || tradingSnapshot.State == TradingLedgerState.Ready
            && tradingSnapshot.Generation == lease.TradingGeneration
            && trading.RequestRevision == lease.TradingRevision;
        // Both services must be either processing the owned request or still untouched since the
        // lease; any other request ends authority.
        return portfolioSettled && tradingSettled;
    }

    public async Task<StrategyPaperRefreshEvidence> RefreshAsync(StrategyObservationConfiguration configuration, string intentId, CancellationToken token) {
        var (requested, context, intent) = await CaptureAsync(configuration, intentId, token);
        return new StrategyPaperRefreshEvidence(requested, context, intent);
    }

    public async Task<StrategyPaperIdleRefreshEvidence> RefreshIdleAsync(StrategyObservationConfiguration configuration, CancellationToken token) {
        // An idle refresh passes no intent id, so it skips waiting for intent reconciliation.
        var (requested, context, _) = await CaptureAsync(configuration, null, token);
        return new StrategyPaperIdleRefreshEvidence(requested, context);
    }

    private async Task<(DateTimeOffset Requested, OrderRiskContext Context, OrderIntent? Intent)> CaptureAsync(
        StrategyObservationConfiguration configuration,
        string? intentId,
        CancellationToken token) {
        // The live state must still match the boundary before a lease is claimed.
        if (!CanUseSnapshots(configuration))
            throw new InvalidOperationException("Complete the bound account snapshots before requesting the owned refresh.");
        var boundary = Volatile.Read(ref _boundary)
            ?? throw new InvalidOperationException("Bind the paper snapshot boundary before requesting a refresh.");
        // The lease copies the boundary, so RetainsAuthority measures the owned requests against
        // the bound revisions.
        var lease = new RefreshLease(
            configuration,
            boundary.PortfolioGeneration,
            boundary.TradingGeneration,
            boundary.PortfolioRevision,
            boundary.TradingRevision);
        // Only one refresh may hold the lease; a second concurrent call throws here before
        // touching any service.
        if (Interlocked.CompareExchange(ref _active, lease, null) is not null)
            throw new InvalidOperationException("An owned paper snapshot refresh is already running.");

        var requested = _time.GetUtcNow();
        using var timeout = new CancellationTokenSource(StrategyPaperAuthorityContract.OwnedSnapshotTimeout, _time);
        // The loop stops either on the caller's token or on the owned-snapshot timeout, whichever
        // fires first.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(token, timeout.Token);
        try {
            portfolio.Start();
            await portfolio.SelectOwnedAsync(configuration.Account, lease, linked.Token);
            // Trading ownership is not required yet because its owned request has not been
            // started.
            RequireOwnership(configuration, lease);
            await trading.ObserveOwnedAsync(configuration.Account, lease, linked.Token);

            while (true) {
                linked.Token.ThrowIfCancellationRequested();
                RequireOwnership(configuration, lease, requireTradingRequest: true);
                // The current time is stamped onto the context so readiness and later validation
                // see the present moment.
                var preOrder = commands.GetContext() with { NowUtc = _time.GetUtcNow() };
                if (!Ready(preOrder, configuration.Account)) {
                    // Snapshots still loading are polled every 100 ms until ready or cancelled.
                    await Task.Delay(TimeSpan.FromMilliseconds(100), _time, linked.Token);
                    continue;
                }
                // Reconciliation runs only once both snapshots are complete for the bound account.
                await commands.ReconcileObservedAsync(linked.Token);

                OrderIntent? intent = null;
                if (intentId is not null) {
                    intent = await commands.Store.GetAsync(intentId, linked.Token);
                    if (intent is null)
                        throw new InvalidOperationException("The submitted intention disappeared during refresh.");
                }
                // Any state other than sent or reconciled stops the refresh instead of
                // retrying.
                if (intent is not null && intent.State is not (OrderIntentState.SentAwaitingBroker or OrderIntentState.Reconciled))
                    throw new InvalidOperationException("The refreshed intention is uncertain or changed; inspect its broker outcome before any further entry.");
                // A submitted intent keeps the loop polling until both the store and the ledger
                // snapshot show it reconciled.
                if (intentId is not null && (intent!.State != OrderIntentState.Reconciled
                    || !trading.Snapshot.Intents.Any(i => i.Id == intentId && i.State == OrderIntentState.Reconciled))) {
                    await Task.Delay(TimeSpan.FromMilliseconds(100), _time, linked.Token);
                    continue;
                }

                RequireOwnership(configuration, lease, requireTradingRequest: true);
                // Market data is cleared before the context is captured as evidence for
                // validation.
                var preMarket = commands.GetContext() with { NowUtc = _time.GetUtcNow(), Market = [] };
                // A snapshot that stopped being ready restarts the loop immediately, without the
                // 100 ms delay.
                if (!Ready(preMarket, configuration.Account))
                    continue;
                var context = OrderRiskInputs.Capture(preMarket);
                if (intent is null) StrategyPaperRefresh.ValidateSnapshot(requested, context, configuration);
                else StrategyPaperRefresh.Validate(new StrategyPaperRefreshEvidence(requested, context, intent), configuration);
                RequireOwnership(configuration, lease, requireTradingRequest: true);
                // Validation may take time, so the generations are checked again to make sure the
                // evidence still describes the live snapshots.
                if (portfolio.Snapshot.Generation != preMarket.Portfolio.Generation
                    || trading.Snapshot.Generation != preMarket.Ledger.Generation)
                    throw new InvalidOperationException("The owned snapshots changed while capturing their evidence.");

                // The new boundary expects revisions one past the lease and names the lease as
                // owner, so it stays usable only until another request advances either service.
                Volatile.Write(ref _boundary, new SnapshotBoundary(
                    configuration,
                    preMarket.Portfolio.Generation,
                    preMarket.Ledger.Generation,
                    lease.PortfolioRevision + 1,
                    lease.TradingRevision + 1,
                    lease));

                return (requested, context, intent);
            }
        } catch (OperationCanceledException) when (timeout.IsCancellationRequested && !token.IsCancellationRequested) {
            throw new TimeoutException("The owned account/order refresh did not complete within 20 seconds. Automatic entries remain stopped; no empty snapshot is inferred.");
        } finally {
            // Releasing by compare-exchange leaves a lease held by any other refresh untouched.
            Interlocked.CompareExchange(ref _active, null, lease);
        }
    }

    private void RequireOwnership(
        StrategyObservationConfiguration configuration,
        RefreshLease lease,
        bool requireTradingRequest = false) {
        // Every ownership check combines RetainsAuthority with a direct owner test, so a refresh
        // started elsewhere aborts this one rather than continuing it.
        if (!RetainsAuthority(configuration)
            || !portfolio.IsRequestOwnedBy(lease)
            || requireTradingRequest && !trading.IsRequestOwnedBy(lease))
            throw new InvalidOperationException(
                "The owned paper refresh lost its account, connection or request ownership. An external refresh cannot resume this mandate.");
    }

    /// <summary>
    /// ManagedAccounts is a comma-separated list; for example "A1, B2" yields A1 and B2, and the
    /// account must be one of them.
    /// </summary>
    internal static bool SameConnection(OrderRiskContext context, StrategyObservationConfiguration configuration) =>
        context.Session.State == BrokerConnectionState.Connected
        && context.Session.ConnectedAtUtc is not null
        && BrokerConnectionIdentity.From(context.Session) == configuration.Connection
        && context.Session.ManagedAccounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Contains(configuration.Account);

    /// <summary>
    /// Both snapshots must have started at or after the session's connection time, so data from an
    /// earlier connection is never counted as ready.
    /// </summary>
    internal static bool Ready(OrderRiskContext context, string account) =>
        context.Portfolio.Account == account
        && context.Ledger.Account == account
        && context.Portfolio.Connection == BrokerConnectionIdentity.From(context.Session).Key
        && context.Ledger.Connection == context.Portfolio.Connection
        && context.Portfolio.State == PortfolioState.Ready
        && context.Portfolio.AccountReady
        && context.Portfolio.ValuesComplete
        && context.Portfolio.PositionsComplete
        && context.Ledger.State == TradingLedgerState.Ready
        && context.Ledger.OpenOrdersComplete
        && context.Ledger.CompletedOrdersComplete
        && context.Ledger.ExecutionsComplete
        && context.Portfolio.StartedAtUtc >= context.Session.ConnectedAtUtc
        && context.Ledger.StartedAtUtc >= context.Session.ConnectedAtUtc;

    /// <summary>
    /// Holds the configuration, generations and revisions the owned requests are measured against.
    /// </summary>
    private sealed record RefreshLease(
        StrategyObservationConfiguration Configuration,
        string PortfolioGeneration,
        string TradingGeneration,
        long PortfolioRevision,
        long TradingRevision);

    /// <summary>
    /// Owner is null for a bound boundary and the refresh lease for a refreshed one.
    /// </summary>
    private sealed record SnapshotBoundary(
        StrategyObservationConfiguration Configuration,
        string PortfolioGeneration,
        string TradingGeneration,
        long PortfolioRevision,
        long TradingRevision,
        object? Owner);
}
