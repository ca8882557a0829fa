/*
 * Exports a portfolio performance report to a JSON file through AtomicFileExport. It writes to a
 * temporary file, reads it back through the verifying reader, and hands the archive's source paths
 * along with the caller's.
 */
using System.Text.Json;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

public static class PortfolioPerformanceFile
{
    public static Task ExportAsync(string path, PortfolioPerformanceReport report, IReadOnlyList<string> otherSources, bool overwrite = false, CancellationToken token = default, string? protectedDirectory = null) =>
        Task.Run(async () =>
        {
            if (protectedDirectory is not null) AtomicFileExport.ValidateOutsideDirectory(path, protectedDirectory);
            var sources = SourcePaths(report.Equity.Archive).Concat(otherSources).ToArray();
            await AtomicFileExport.PublishAsync(path, async (temporary, cancellation) =>
            {
                // The using scope closes the writer before the file is reopened for reading.
                await using (var output = File.Create(temporary)) await JsonSerializer.SerializeAsync(output, report, PortfolioEquityExport.JsonOptions, cancellation);
                await using var input = File.OpenRead(temporary);
                // If verification throws, the callback fails with it.
                await PortfolioPerformance.ReadVerifiedAsync(input, cancellation);
                if (protectedDirectory is not null) AtomicFileExport.ValidateOutsideDirectory(path, protectedDirectory);
            }, sources, overwrite, token);
        }, token);

    /// <summary>
    /// Walks the archive depth-first, yielding its own path before those of its parts and skipping
    /// blank paths.
    /// </summary>
    private static IEnumerable<string> SourcePaths(ReplayArchiveDescriptor archive)
    {
        if (!string.IsNullOrWhiteSpace(archive.Path)) yield return archive.Path!;
        foreach (var part in archive.Parts)
            foreach (var path in SourcePaths(part))
                yield return path;
    }
}
