namespace TALRIVO.Domain;

/// <summary>
/// The complete ordered reconstruction of one observed local strategy instance.
/// This is not a statistical estimate of the strategy's edge or profitability.
/// </summary>
public sealed record StrategyObservationReport(
    StrategyObservationHeader Header,
    long EventsVerified,
    IReadOnlyList<StrategyObservationFrame> Decisions,
    StrategyObservationTerminal? Terminal,
    string PrefixHash);
