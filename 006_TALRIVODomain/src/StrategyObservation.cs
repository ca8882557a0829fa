/*
 * Immutable records that make up a strategy observation stream. A header names the session, the
 * product version and the configuration. Frames pair a replayed market event and its risk context
 * with the decision reached. A terminal record closes the run with a state and a message. The
 * decision nests trend, auto-trade, draft and risk results.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace TALRIVO.Domain;
public sealed record StrategyObservationHeader(string SessionId,
    string ProductVersion,
    StrategyObservationConfiguration Configuration)
{
    /// <summary>
    /// Schema defaults to 1 and Method to a fixed identifier whenever an object initializer leaves
    /// them unset.
    /// </summary>
    public int Schema { get; init; } = 1;
    public CommittedMarketHistoryBoundary? History { get; init; }
    public string Method { get; init; } = "committed-signal-dispatch-risk-v1";
}
public sealed record StrategyObservationDecision(FutureTrendDecision FutureTrend,
    AutoTradeDecision AutoTrade, BracketDraft? Draft, OrderRiskReport? Risk,
    StrategyObservationDisposition Disposition, IReadOnlyList<string> Reasons)
{
    /// <summary>
    /// When these optional parts are null, they are left out of the written JSON instead of being
    /// written as null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public AutoTradeAccountSelection? AccountSelection { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public CombinedObservationDecision? Combined { get; init; }
}
public sealed record AutoTradeAccountSelection(string? SelectedCandidateKey,
    IReadOnlyList<AutoTradeAccountCandidate> EvaluatedCandidates);
public sealed record StrategyObservationFrame(long Index, string RecordingPath, ReplayEvent MarketEvent,
    bool ProposalsEnabled, OrderRiskContext Context, StrategyObservationDecision Decision);
public sealed record StrategyObservationTerminal(StrategyObservationState State, string Message);
