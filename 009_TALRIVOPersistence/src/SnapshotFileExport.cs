/*
 * Checks that the destination has the required extension and lies outside the protected files and
 * directory, then runs AtomicFileExport on a thread-pool task. Inside that task, the caller's
 * writer fills a temporary file, and the same checks run again before control returns to
 * AtomicFileExport. SourcePaths flattens a replay archive's nested parts into their leaf paths.
 */
using System.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>Exports one published SQLite snapshot as an ordinary no-overwrite file.</summary>
public static class SnapshotFileExport
{
    public static Task PublishAsync(
        string path,
        string extension,
        Func<Stream, CancellationToken, Task> write,
        IReadOnlyList<string> protectedFiles,
        string? protectedDirectory = null,
        CancellationToken token = default)
    {
        // The comparison ignores case, so "out.SQLITE" passes when extension is ".sqlite".
        if (!Path.GetExtension(path).Equals(extension, StringComparison.OrdinalIgnoreCase))
            throw new IOException($"Choose a {extension} export destination.");
        // The list is copied once so that both checks and the publish call use the same set of
        // paths.
        var sources = protectedFiles.ToArray();
        if (protectedDirectory != null)
            AtomicFileExport.ValidateOutsideDirectory(path, protectedDirectory);
        AtomicFileExport.ValidateDestination(path, sources);
        return Task.Run(() => AtomicFileExport.PublishAsync(path, async (temporary, cancellation) =>
        {
            await using (var output = File.Create(temporary))
            {
                await write(output, cancellation).ConfigureAwait(false);
            }
            // The checks repeat after the write finishes, because time has passed since the first
            // check.
            if (protectedDirectory != null)
                AtomicFileExport.ValidateOutsideDirectory(path, protectedDirectory);
            AtomicFileExport.ValidateDestination(path, sources);
        }, sources, overwrite: true, token), token);
    }

    /// <summary>
    /// An archive with parts ignores its own Path and recurses into each part. A leaf archive
    /// yields its Path, or nothing when that Path is blank.
    /// </summary>
    public static IEnumerable<string> SourcePaths(ReplayArchiveDescriptor archive) =>
        archive.Parts.Count == 0
            ? string.IsNullOrWhiteSpace(archive.Path) ? [] : [archive.Path!]
            : archive.Parts.SelectMany(SourcePaths);
}
