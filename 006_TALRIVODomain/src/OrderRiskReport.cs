/*
 * Holds the inputs of an order risk check and its outcome, a report whose list of reasons decides
 * approval.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record OrderRiskContext(
    BrokerSessionSnapshot Session,
    PortfolioSnapshot Portfolio,
    TradingLedgerSnapshot Ledger,
    IReadOnlyList<InstrumentRuntimeState> Market,
    DateTimeOffset NowUtc);

public sealed record OrderRiskReport(
    IReadOnlyList<string> Reasons,
    decimal? OrderNotional,
    decimal? StopRisk,
    decimal? GrossNotionalAfter)
{
    /// <summary>
    /// True only when no reasons were recorded; a single reason of any kind makes it false.
    /// </summary>
    public bool Allowed => Reasons.Count == 0;

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public AccountStopRiskEvidence? AccountStopRisk { get; init; }
}
