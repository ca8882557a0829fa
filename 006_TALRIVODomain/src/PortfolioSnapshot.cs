/*
 * Immutable records for an account portfolio: a snapshot of account values, positions and P&L with
 * completion flags and timestamps, a sequenced journal entry wrapping a portfolio event, a
 * per-position valuation estimate, and an external cash flow. They hold data only, and their
 * collections default to empty rather than null.
 */
namespace TALRIVO.Domain;

public sealed record PortfolioSnapshot
{
    public string Account {get;init;}=string.Empty;
    public string Generation {get;init;}=string.Empty;
    public string Connection {get;init;}=string.Empty;
    public string Environment {get;init;}="Unverified";
    public PortfolioState State {get;init;}
    public bool ValuesComplete {get;init;}
    public bool PositionsComplete {get;init;}
    /// <summary>
    /// Starts true, unlike ValuesComplete and PositionsComplete, which default to false.
    /// </summary>
    public bool AccountReady {get;init;}=true;
    public DateTimeOffset? StartedAtUtc {get;init;}
    public DateTimeOffset? CompletedAtUtc {get;init;}
    public DateTimeOffset? PositionsCompletedAtUtc {get;init;}
    public DateTimeOffset? LastReceivedAtUtc {get;init;}
    /// <summary>
    /// Defaults to an empty Dictionary exposed through a read-only interface.
    /// </summary>
    public IReadOnlyDictionary<int,DateTimeOffset> FlatPositionObservedAtUtcByConId {get;init;}=new Dictionary<int,DateTimeOffset>();
    public IReadOnlyList<AccountValue> Values {get;init;}=Array.Empty<AccountValue>();
    public IReadOnlyList<AccountPosition> Positions {get;init;}=Array.Empty<AccountPosition>();
    public BrokerPnl? AccountPnl {get;init;}
    public IReadOnlyList<BrokerPnl> PositionPnls {get;init;}=Array.Empty<BrokerPnl>();
    /// <summary>
    /// Non-null by default even though the type allows null.
    /// </summary>
    public string? Message {get;init;}="Select an account to request its portfolio.";
}

public sealed record PortfolioJournalEntry(long Sequence,PortfolioEvent Event);
/// <summary>
/// Price, multiplier, market value and unrealized P&amp;L are nullable, so an estimate can exist
/// with any of them missing.
/// </summary>
public sealed record PositionEstimate(AccountPosition Position,decimal? Price,decimal? Multiplier,decimal? MarketValue,decimal? UnrealizedPnl,string Currency,string Status)
{
    public DateTimeOffset? PriceTimestampUtc {get;init;}
}
public sealed record PortfolioExternalFlow(string Id,DateTimeOffset EffectiveAtUtc,decimal Amount,string? Reference);
