/*
 * Writes an export by letting a caller-supplied builder create the file inside a private staging
 * folder next to the destination. It then checks that the result is one closed, non-link file with
 * no leftover SQLite journal, flushes it to disk and moves it onto the destination. Before the
 * build and again before the move, the destination is resolved through links and rejected if it
 * matches a protected source or one of its sidecar names, or if it already has sidecars. The
 * staging folder is removed whether the export succeeds or fails.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
namespace TALRIVO.Persistence;
public static class AtomicFileExport
{
    /// <summary>
    /// Both paths are link-resolved and compared case-insensitively. Trimming the trailing
    /// separator lets "/data/bundle/" match, and appending it in StartsWith keeps "/data/bundle2"
    /// from counting as inside "/data/bundle".
    /// </summary>
    public static void ValidateOutsideDirectory(string destination, string protectedDirectory)
    {
        string target = ResolvePath(destination);
        string folder = ResolvePath(protectedDirectory).TrimEnd(Path.DirectorySeparatorChar);
        if (string.Equals(target, folder, StringComparison.OrdinalIgnoreCase) ||
            target.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            throw new IOException("Choose a destination outside the verified source bundle.");
    }

    public static async Task PublishAsync(
        string destination,
        Func<string, CancellationToken, Task> build,
        IReadOnlyList<string> protectedSources,
        bool overwrite = false,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        string target = ResolvePath(destination);
        // These checks run before any folder is created, so a rejected destination leaves nothing
        // behind.
        ValidateDestination(target, protectedSources);
        ValidateStandaloneDestination(target);
        if (!overwrite && File.Exists(target))
            throw new IOException("The export destination already exists.");
        var parent = Path.GetDirectoryName(target)!;
        Directory.CreateDirectory(parent);
        string staging = Path.Combine(parent, ".dornera-export-" + Guid.NewGuid().ToString("N"));
        // On Unix the staging folder is owner-only, so other users cannot see the file while it is
        // being built.
        if (OperatingSystem.IsWindows()) Directory.CreateDirectory(staging);
        else Directory.CreateDirectory(staging,
            UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        string temporary = Path.Combine(staging, "complete" + Path.GetExtension(target));
        try
        {
            await build(temporary, token);
            token.ThrowIfCancellationRequested();
            // A missing file, a link, or a leftover -wal or -journal file means the builder did
            // not leave a single closed file.
            if (!File.Exists(temporary) ||
                (File.GetAttributes(temporary) & FileAttributes.ReparsePoint) != 0 ||
                File.Exists(temporary + "-wal") || File.Exists(temporary + "-journal"))
                throw new InvalidDataException("The export did not produce a closed, standalone file.");
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(temporary, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            // Opening with FileShare.None fails if another handle still has the file open, and the
            // flush forces its contents to disk before the rename.
            using (var handle = new FileStream(
                temporary, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                handle.Flush(flushToDisk: true);
            }
            // The build may take a long time, so both checks are repeated in case links or
            // sidecars changed meanwhile.
            ValidateDestination(target, protectedSources);
            ValidateStandaloneDestination(target);
            token.ThrowIfCancellationRequested();
            // Staging sits in the same parent folder, so this move is a rename within one
            // directory.
            File.Move(temporary, target, overwrite);
        }
        finally
        {
            // After a successful move, only the empty staging folder remains to delete. On failure
            // or cancellation, the partial file is deleted with it.
            if (Directory.Exists(staging)) Directory.Delete(staging, recursive: true);
        }
    }

    static void ValidateStandaloneDestination(string target)
    {
        if (new[]{"-wal","-shm","-journal"}.Any(suffix =>
            File.Exists(target + suffix) || Directory.Exists(target + suffix)))
            throw new IOException("The export destination has SQLite sidecars. Choose a different destination or close its database first.");
    }

    public static void ValidateDestination(string destination, IReadOnlyList<string> protectedSources)
    {
        string target = ResolvePath(destination);
        foreach (string protectedSource in protectedSources.Where(path => !string.IsNullOrWhiteSpace(path)))
            foreach (string suffix in new[] { "", "-wal", "-shm", "-journal" })
                if (string.Equals(target, ResolvePath(protectedSource + suffix), StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("Choose an export destination different from a source recording or its SQLite sidecars.");
    }

    /// <summary>
    /// Walks the path one segment at a time and replaces any link with its final target. For
    /// example, "/a/l/b" where "l" points to "/x" becomes "/x/b".
    /// </summary>
    internal static string ResolvePath(string path, int depth = 0)
    {
        // The depth limit stops chains or cycles of links from recursing forever.
        if (depth > 32) throw new IOException("Too many linked directories in export path.");
        var full = Path.GetFullPath(path);
        string root = Path.GetPathRoot(full)!;
        var current = root;
        foreach (string name in full[root.Length..].Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
        {
            current = Path.Combine(current, name);
            FileSystemInfo item = Directory.Exists(current)
                ? new DirectoryInfo(current) : new FileInfo(current);
            if (item.LinkTarget is not null) current = ResolvePath(
                (item.ResolveLinkTarget(returnFinalTarget: true)?.FullName) ??
                    throw new IOException("Unresolvable export path link."),
                depth + 1);
        }
        return current;
    }

    /// <summary>
    /// Removes the staging folders (".import-" and a GUID) that an interrupted import left in a
    /// library folder.
    /// </summary>
    public static void CleanupStaging(string root)
    {
        foreach (var folder in Directory.EnumerateDirectories(root, ".import-*"))
            if (Guid.TryParseExact(Path.GetFileName(folder)[8..], "N", out _))
                Directory.Delete(folder, recursive: true);
    }

    /// <summary>
    /// Removes the staging folder that sits beside an unpublished destination.
    /// </summary>
    public static void DiscardStaging(string destination)
    {
        var staging = Path.Combine(Path.GetDirectoryName(destination)!, ".import-" + Path.GetFileName(destination));
        if (Directory.Exists(staging)) Directory.Delete(staging, recursive: true);
    }
}
