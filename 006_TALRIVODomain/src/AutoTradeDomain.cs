using System;
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>Persisted native sleeve policy. Empty keys intentionally fail closed until the operator enables trading.</summary>
public sealed record AutoTradeConfiguration
{
    /// <summary>Exact normalized instrument declarations the supervisor may view and, separately authorized, trade.</summary>
    public string[] EnabledInstrumentKeys { get; init; } = Array.Empty<string>();
    /// <summary>Persistent strategy-level authorization. Null preserves existing keys as opt-in; false disables without deleting them.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? StrategyEnabled { get; init; }
    /// <summary>Exchange-independent notional limit for one native position.</summary>
    public decimal NativePositionNotional { get; init; } = 1_000m;
    /// <summary>Minimum elapsed broker time between authorized entries.</summary>
    public TimeSpan MinimumEntryInterval { get; init; } = TimeSpan.FromSeconds(120);
    /// <summary>Native expansion lifetime before the unchanged parent stop/extreme expires.</summary>
    public TimeSpan ExtremeLifetime { get; init; } = TimeSpan.FromSeconds(120);
    /// <summary>Last allowed native age for an unconfirmed trend-lane expansion.</summary>
    public TimeSpan MaximumTrendAge { get; init; } = TimeSpan.FromMinutes(2);
    /// <summary>
    /// Entry and liquidation times have no zone attached here. Each liquidation time falls after
    /// the end of its lane's entry window.
    /// </summary>
    public TimeOnly EuroEntryStart { get; init; } = new(09, 05);
    public TimeOnly EuroEntryEnd { get; init; } = new(17, 05);
    /// <summary>
    /// The dollar entry window overlaps the euro window from 15:35 to 17:05.
    /// </summary>
    public TimeOnly DollarEntryStart { get; init; } = new(15, 35);
    public TimeOnly DollarEntryEnd { get; init; } = new(21, 35);
    /// <summary>
    /// Euro positions liquidate 26 minutes after euro entries stop, and dollar positions 21 minutes
    /// after.
    /// </summary>
    public TimeOnly EuroLiquidation { get; init; } = new(17, 31);
    public TimeOnly DollarLiquidation { get; init; } = new(21, 56);
}

/// <summary>Deterministic per-declaration evidence used by safety and authorized preparation.</summary>
public sealed record AutoTradeLiquidity(
    long PositiveBarCount,
    decimal? MeanPositiveBarVolume,
    decimal? MeanPositiveBarIntervalSeconds,
    decimal? LastCompletedMinuteVolume,
    DateTimeOffset? LastPositiveBarUtc,
    DateTimeOffset? CompletedMinuteUtc);
