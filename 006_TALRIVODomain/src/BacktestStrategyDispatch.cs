/*
 * Immutable record bundling a backtest strategy with ordering fields, reasons, identifiers and
 * portfolio risk before and after.
 */
using System;

namespace TALRIVO.Domain;

/// <summary>
/// Record equality compares all ten positional fields by value.
/// </summary>
public sealed record BacktestStrategyDispatch(
    long Sequence,
    DateTimeOffset AvailableAtUtc,
    int Priority,
    BacktestStrategy Strategy,
    string DecisionReason,
    FutureTrendDecisionReason? ExecutionReason,
    string CandidateKey,
    string AcceptedBracketId,
    SimulatedPortfolioRisk RiskBefore,
    SimulatedPortfolioRisk RiskAfter);
