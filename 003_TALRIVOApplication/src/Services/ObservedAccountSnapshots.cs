/*
 * Decides whether a portfolio snapshot and a ledger snapshot together give a complete, current
 * view of one account. Both must name that account and share one non-blank connection. Both must
 * be Ready with every completeness flag set, and each must pass the same age check against now.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class ObservedAccountSnapshots
{
    /// <summary>
    /// Completeness means a freshly scoped enumeration carrying the same
    /// connection identity—not merely an inferred account or
    /// unrelated receipt time.
    /// </summary>
    public static bool Complete(
        string account,
        PortfolioSnapshot portfolio,
        TradingLedgerSnapshot ledger,
        DateTimeOffset now,
        TimeSpan maxAge) =>
        !string.IsNullOrWhiteSpace(account)
        && !string.IsNullOrWhiteSpace(ledger.Connection)
        && portfolio.Account == account && ledger.Account == account
        && portfolio.Connection == ledger.Connection
        && portfolio.State == PortfolioState.Ready
        && portfolio.AccountReady && portfolio.ValuesComplete && portfolio.PositionsComplete
        && ledger.State == TradingLedgerState.Ready
        && ledger.OpenOrdersComplete && ledger.CompletedOrdersComplete
        && ledger.ExecutionsComplete
        && Fresh(portfolio.StartedAtUtc, portfolio.LastReceivedAtUtc, now, maxAge)
        && Fresh(ledger.StartedAtUtc, ledger.LastReceivedAtUtc, now, maxAge);

    /// <summary>
    /// Fresh needs a positive maxAge and both timestamps, ordered started ≤ received ≤ now; with a
    /// 30 s maxAge, a receipt 25 s old passes and one 31 s old fails.
    /// </summary>
    private static bool Fresh(DateTimeOffset? started, DateTimeOffset? received, DateTimeOffset now, TimeSpan maxAge) =>
        maxAge > TimeSpan.Zero && started is { } openedAtUtc && received is { } receivedAtUtc && openedAtUtc <= receivedAtUtc && receivedAtUtc <= now && now - receivedAtUtc <= maxAge;
}
