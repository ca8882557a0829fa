using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Immutable local account-dashboard request. Its maximum age is explicit and
/// is carried into the resulting risk policy.
/// </summary>
public sealed record AccountDashboardConfiguration(
    string Currency = "USD",
    int MaximumSlots = 5,
    decimal StopRiskBudget = 500m,
    decimal FeePerUnitPerSide = 1m,
    int MaximumAgeSeconds = 300)
{
    /// <summary>
    /// Copies each setting one-to-one with no checks, so call Validate first; for example
    /// MaximumAgeSeconds 300 becomes a five-minute MaxAccountAge.
    /// </summary>
    public TradingRiskPolicy Policy()
        => new()
        {
            Currency = Currency,
            MaxPositionSlots = MaximumSlots,
            MaxAccountStopRisk = StopRiskBudget,
            EstimatedFeePerUnitPerSide = FeePerUnitPerSide,
            MaxAccountAge = TimeSpan.FromSeconds(MaximumAgeSeconds)
        };

    public void Validate()
    {
        // Currency must be non-blank, at most 12 characters and carry no leading or trailing
        // space; fees may be zero but the stop-risk budget may not.
        if (
            string.IsNullOrWhiteSpace(Currency) ||
            Currency.Length > 12 ||
            Currency != Currency.Trim() ||
            MaximumSlots is < 1 or > 1000 ||
            StopRiskBudget <= 0m ||
            FeePerUnitPerSide < 0m ||
            MaximumAgeSeconds is < 1 or > 86_400)
        {
            // The check runs all at once and reports every range in a single message, so a caller
            // cannot tell which setting failed; keep the message text in step with the bounds
            // above.
            throw new ArgumentException("Choose a currency, 1–1000 slots, a positive stop-risk budget, nonnegative fees and an observation age of 1–86400 seconds.");
        }
    }
}

/// <summary>One key/amount/time row for a dashboard ledger or portfolio value.</summary>
public sealed record AccountDashboardValue(
    string Key,
    decimal? Amount,
    DateTimeOffset? ReceivedAtUtc,
    string Status);

/// <summary>Position observation for dashboard projection.</summary>
public sealed record AccountDashboardPositionObservation(
    string InstrumentKey,
    string Instrument,
    string SecurityType,
    string Currency,
    decimal Quantity,
    decimal? AverageCost,
    DateTimeOffset ReceivedAtUtc,
    string Status);

/// <summary>Adapter-supplied local observations plus their sources.</summary>
public sealed record AccountDashboardInput(
    AccountDashboardSource Source,
    DateTimeOffset PositionUtc,
    string LedgerSource,
    string PortfolioSource,
    TradingLedgerSnapshot? Ledger,
    PortfolioSnapshot? Portfolio,
    BrokerSessionSnapshot? Session = null);
