/*
 * Records for simulating entries: a daily time window, an admission result carrying the bracket
 * plan and portfolio risk before and after, and ranked candidates gathered into a selection.
 */
namespace TALRIVO.Domain;

public sealed record BacktestEntrySchedule(
    TimeOnly Start,
    TimeOnly End,
    TimeOnly Liquidation);

public sealed record SimulatedEntryAdmission(
    FutureTrendDecisionReason Reason,
    SimulatedBracketPlan Plan,
    SimulatedPortfolioRisk RiskBefore,
    SimulatedPortfolioRisk RiskAfter)
{
    /// <summary>
    /// Any reason other than Signal counts as a rejected entry.
    /// </summary>
    public bool Accepted => Reason == FutureTrendDecisionReason.Signal;
}

public sealed record AutoTradeSimulatedCandidate(
    int Rank,
    string InstrumentKey,
    decimal Quantity,
    SimulatedEntryAdmission Admission);

/// <summary>
/// SelectedKey is nullable, so a selection can list evaluated candidates without naming one.
/// </summary>
public sealed record AutoTradeSimulatedSelection(
    string? SelectedKey,
    IReadOnlyList<AutoTradeSimulatedCandidate> EvaluatedCandidates);
