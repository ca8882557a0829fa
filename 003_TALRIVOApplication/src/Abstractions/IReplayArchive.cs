/*
 * Two-step contract: InspectAsync turns a file path into a descriptor, then ReadAsync streams that
 * descriptor's replay events asynchronously, and either step can be cancelled.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

/// <summary>Service for files convertible to replayable history.</summary>
public interface IReplayArchive
{
    Task<ReplayArchiveDescriptor> InspectAsync(
        string path,
        CancellationToken cancellationToken = default);

    IAsyncEnumerable<ReplayEvent> ReadAsync(
        ReplayArchiveDescriptor archive,
        CancellationToken cancellationToken = default);
}
