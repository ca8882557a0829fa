using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>One numeric row copied exactly from the related-product preset sheet.</summary>
public sealed record LegacyParameterPresetRow(int Row, string Parameter, string Disposition, string Target, string Before, string After, string Note);

/// <summary>Exact strategy panel state consumed by the headless paper/sim-order bridge.</summary>
public sealed record StrategyObservationConfiguration
{
    /// <summary>
    /// Empty by default; a payload that leaves out Account is not rejected on deserialization.
    /// </summary>
    public string Account { get; init; } = "";
    /// <summary>
    /// Non-null only by convention; a payload lacking Connection deserializes to null, since no
    /// JsonRequired attribute enforces it.
    /// </summary>
    public BrokerConnectionIdentity Connection { get; init; } = null!;
    /// <summary>
    /// Used when the payload omits StrategyLabel, so a missing label reads as this panel name.
    /// </summary>
    public string StrategyLabel { get; init; } = "Future Trend Following";
    /// <summary>
    /// Fresh default instances mean omitted Signals or Risk sections never deserialize as null.
    /// </summary>
    public BacktestConfiguration Signals { get; init; } = new();
    public TradingRiskPolicy Risk { get; init; } = new();
    /// <summary>
    /// Omitted from JSON when null, so configurations for non-combined methods serialize without a
    /// CombinedLabels key.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public CombinedObservationLabels? CombinedLabels { get; init; }
}

/// <summary>Observation method identifiers accepted by new bridge polls.</summary>
public static class StrategyObservationMethods
{
    /// <summary>Original method used when the plugin still owned the selected account.</summary>
    public const string Legacy = "committed-signal-dispatch-risk-v1";
    /// <summary>Account identity is carried through the observation and account selection.</summary>
    public const string AccountSelection = "committed-signal-account-selection-v2";
    /// <summary>Predecessor of component freshness without combined account promotion.</summary>
    public const string ComponentFreshness = "committed-signal-component-freshness-v3";
    /// <summary>Each newest individual account-aware component plus a bounded signed dispatch ballot.</summary>
    public const string CombinedAccountPriority = "committed-combined-account-priority-v4";

    /// <summary>
    /// A method string outside these four constants is unsupported, including any differing only in
    /// case or whitespace, since the pattern match is exact and ordinal.
    /// </summary>
    public static bool Supported(string method) => method is Legacy or AccountSelection or ComponentFreshness or CombinedAccountPriority;
    /// <summary>
    /// Only the v2 and v3 methods select by account; Legacy and CombinedAccountPriority both return
    /// false here even though v4 is account-aware.
    /// </summary>
    public static bool SelectsUsingAccount(string method) => method is AccountSelection or ComponentFreshness;
}

/// <summary>Exact panel names accepted only with the explicit combined method.</summary>
public sealed record CombinedObservationLabels([property: JsonRequired] string FutureTrend, [property: JsonRequired] string AutoTrade);

/// <summary>Source-compatible component outcome. Reservations are those that preceded this source's dispatch.</summary>
public sealed record CombinedObservationDispatch(
    [property: JsonRequired] BacktestStrategy Strategy,
    [property: JsonRequired] string StrategyLabel,
    [property: JsonRequired] IReadOnlyList<BracketDraft> ReservationsBefore,
    [property: JsonRequired] StrategyObservationDecision Decision);

/// <summary>
/// One committed instant: the strategy priority and every row whose newest source is account-compatible.
/// Equal instants and dispatches must be lexically sorted and duplicate-free by the adapter.
/// New-address requests return empty Dispatches and are a deliberate no-op, not a legacy source row.
/// </summary>
public sealed record CombinedObservationDecision(
    [property: JsonRequired] BacktestStrategyPriority Priority,
    [property: JsonRequired] IReadOnlyList<CombinedObservationDispatch> Dispatches);

/// <summary>One committed combined-method account candidate; never a mutable or speculative source value.</summary>
public sealed record AutoTradeAccountCandidate(int Rank, string InstrumentKey, BracketDraft? Draft, OrderRiskReport? Risk, IReadOnlyList<string> Reasons)
{
    /// <summary>Derived accepted state that cannot drift from the persisted report while still deserializing old rows.</summary>
    [JsonIgnore]
    public bool Allowed => Risk?.Allowed == true && Reasons.Count == 0;
}
