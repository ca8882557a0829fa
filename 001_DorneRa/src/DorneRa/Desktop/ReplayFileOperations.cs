/*
 * Runs replay archive inspection and loading on the thread pool, so any synchronous work in those
 * calls leaves the calling thread.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

internal static class ReplayFileOperations
{
    internal static Task<ReplayArchiveDescriptor> InspectAsync(
        IReplayArchive archive,
        string path,
        CancellationToken token)
        => Task.Run(() => archive.InspectAsync(path, token), token);

    internal static Task<ReplayCoverageReport> LoadAsync(
        IReplayArchive archive,
        ReplaySession session,
        ReplayArchiveDescriptor descriptor,
        IReadOnlyList<ReplayInstrument> definitions,
        CancellationToken token)
        => Task.Run(async () =>
        {
            // The session loads the descriptor, then seeks to its start, before coverage is
            // analysed from a separate read of the same archive.
            await session.LoadDescriptorAsync(descriptor, token);
            await session.SeekAsync(descriptor.StartUtc, token);
            return await ReplayCoverageAnalyzer.AnalyzeAsync(
                archive.ReadAsync(descriptor, token), definitions, token);
        }, token);
}
