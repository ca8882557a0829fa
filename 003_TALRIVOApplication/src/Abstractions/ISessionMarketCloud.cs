/*
 * Contract for restoring market coverage over a time window for a resolved instrument, queueing
 * recovered events together with their coverage, and reading local coverage by conId.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

/// <summary>Application boundary for restoring market data.</summary>
public interface ISessionMarketCloud
{
    Task<IReadOnlyList<MarketCoverage>> RestoreAsync(
        ResolvedInstrument instrument,
        DateTimeOffset from,
        DateTimeOffset to,
        CancellationToken token);

    Task QueueRecoveryAsync(
        ResolvedInstrument instrument,
        IReadOnlyList<ReplayEvent> events,
        MarketCoverage coverage,
        CancellationToken token);

    /// <summary>
    /// Unlike the other two members, this one is synchronous and takes no cancellation token.
    /// </summary>
    IReadOnlyList<MarketCoverage> LocalCoverage(int conId);
}
