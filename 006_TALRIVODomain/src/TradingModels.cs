/*
 * Immutable records describe a broker connection's identity, a draft bracket order and the risk
 * limits applied to trading. Properties left unset take the defaults shown, so a new
 * TradingRiskPolicy already carries working USD limits.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record BrokerConnectionIdentity(string Host, int Port, int ClientId, DateTimeOffset ConnectedAtUtc)
{
    /// <summary>
    /// Host "gw", port 4002 and client 7 yield "gw:4002/client:7". OwnsTarget compares connections
    /// by this key.
    /// </summary>
    public string Key => $"{Host}:{Port}/client:{ClientId}";

    /// <summary>
    /// A session without a ConnectedAtUtc value cannot produce an identity and throws.
    /// </summary>
    public static BrokerConnectionIdentity From(BrokerSessionSnapshot session)
        => new(session.Host, session.Port, session.ClientId,
            session.ConnectedAtUtc ?? throw new InvalidOperationException("Missing broker connection epoch."));
}

public sealed record BracketDraft
{
    public string Account { get; init; } = "";
    public ResolvedInstrument Instrument { get; init; } = new();
    public OrderDirection Direction { get; init; }
    public decimal Quantity { get; init; }
    public decimal EntryLimit { get; init; }
    public decimal StopPrice { get; init; }
    public decimal TargetPrice { get; init; }
    public decimal? TrailingAmount { get; init; }
    public DateTimeOffset GoodTillUtc { get; init; }
    public string Strategy { get; init; } = "Manual";
}

public sealed record TradingRiskPolicy
{
    public string Currency { get; init; } = "USD";
    public decimal MaxOrderNotional { get; init; } = 10_000m;
    public decimal MaxAccountGrossNotional { get; init; } = 25_000m;
    public decimal MaxStopRisk { get; init; } = 100m;
    /// <summary>
    /// Only this limit has no default. When it is null, it is left out of serialized JSON.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public decimal? MaxAccountStopRisk { get; init; }
    public decimal MaxDailyLoss { get; init; } = 250m;
    public decimal MinimumAvailableFunds { get; init; } = 1_000m;
    public int MaxPositionSlots { get; init; } = 1;
    public decimal MaxEntryDistancePercent { get; init; } = 2m;
    public decimal EstimatedFeePerUnitPerSide { get; init; } = 1m;
    /// <summary>
    /// Quotes older than ten seconds and account data older than five minutes exceed these default
    /// ages.
    /// </summary>
    public TimeSpan MaxQuoteAge { get; init; } = TimeSpan.FromSeconds(10);
    public TimeSpan MaxAccountAge { get; init; } = TimeSpan.FromMinutes(5);
}
