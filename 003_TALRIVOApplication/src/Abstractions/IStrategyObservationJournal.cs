/*
 * Journal contract with a fixed header, frames added one at a time through AppendAsync, and
 * CloseAsync taking a terminal record to end it.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

/// <summary>Append-only observation journal.</summary>
public interface IStrategyObservationJournal
{
    StrategyObservationHeader Header { get; }
    Task AppendAsync(StrategyObservationFrame frame, CancellationToken token = default);
    Task CloseAsync(
        StrategyObservationTerminal terminal,
        CancellationToken token = default);
}
