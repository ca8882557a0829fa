using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Captures session, portfolio and ledger in that order and retries until all
/// three references are stable across the capture boundary. A persisting
/// replacement race yields unavailable aggregates.
/// </summary>
public static class ObservationAccountCapture
{
    /// <summary>
    /// Retries at most three times; if the three getters keep handing back different instances, the
    /// last capture is returned with portfolio and ledger marked unavailable, so callers never see
    /// authority from a torn read.
    /// </summary>
    public static OrderRiskContext Capture(
        Func<BrokerSessionSnapshot> session,
        Func<PortfolioSnapshot> portfolio,
        Func<TradingLedgerSnapshot> ledger,
        TimeProvider? clock = null)
    {
        OrderRiskContext? last = null;
        for (int attempt = 0; attempt < 3; attempt++)
        {
            // Any aggregate changing between the capture and this comparison
            // is treated as a replace.
            BrokerSessionSnapshot capturedSession = session();
            PortfolioSnapshot capturedPortfolio = portfolio();
            TradingLedgerSnapshot capturedLedger = ledger();
            DateTimeOffset now = (clock ?? TimeProvider.System).GetUtcNow();
            last = new OrderRiskContext(capturedSession, capturedPortfolio,
                capturedLedger, [], now);
            // Portfolio and ledger are compared by reference, so a replaced instance with equal
            // contents still counts as a change; the session uses record equality instead.
            if (ReferenceEquals(capturedPortfolio, portfolio())
                && ReferenceEquals(capturedLedger, ledger())
                && capturedSession == session())
                return last;
        }

        // A persisting replacement race remains fail closed for all authority.
        return last! with
        {
            // The with-expression keeps the captured data for display but strips its Ready state,
            // which every completeness check requires.
            Portfolio = last.Portfolio with { State = PortfolioState.Unavailable },
            Ledger = last.Ledger with { State = TradingLedgerState.Unavailable }
        };
    }
}
