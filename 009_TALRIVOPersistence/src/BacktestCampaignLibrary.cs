/*
 * Keeps a library folder of backtest campaigns, each in a subfolder named by its campaign GUID in
 * "N" form. ListAsync walks the published subfolders and reads each manifest, turning a per-folder
 * failure into an issue string instead of failing the whole listing. OpenVerifiedAsync re-inspects
 * a listed entry and rejects it if its manifest digest moved since listing. CreateAsync hands a
 * captured definition to the store under a fresh identity. ImportAsync copies a reviewed outside
 * campaign file by file into a hidden pending folder, rechecks every hash, then renames it into
 * place.
 */
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using System.Security.Cryptography;

namespace TALRIVO.Persistence;

/// <summary>
/// One listed campaign; ManifestSha256 is the digest OpenVerifiedAsync later compares to detect a
/// change after listing.
/// </summary>
public sealed record BacktestCampaignLibraryEntry(
    Guid CampaignId,
    string Label,
    string ProductVersion,
    DateTimeOffset CompletedUtc,
    int Cases,
    int RecordingFiles,
    string ManifestSha256);
/// <summary>
/// Issues holds one "folder: message" string per subfolder whose manifest could not be read or did
/// not match its folder name.
/// </summary>
public sealed record BacktestCampaignLibraryListing(
    IReadOnlyList<BacktestCampaignLibraryEntry> Campaigns,
    IReadOnlyList<string> Issues);
/// <summary>
/// AlreadyPresent is true when the library already held a campaign with the same identity and
/// manifest digest, so nothing was copied.
/// </summary>
public sealed record BacktestCampaignLibraryImport(
    BacktestCampaignInspection Campaign,
    bool AlreadyPresent);

public sealed class BacktestCampaignLibrary
{
    public const string FolderName = "campaigns";
    /// <summary>
    /// Kept unresolved; DirectoryPath resolves it on each access, which lets ImportAsync compare
    /// the resolved path before and after copying.
    /// </summary>
    private string _directory;
    private readonly BacktestCampaignStore _store = new();
    public BacktestCampaignLibrary(string directory)
        => _directory = directory;
    public string DirectoryPath
        => AtomicFileExport.ResolvePath(_directory);
    public async Task<BacktestCampaignLibraryListing>
        ListAsync(CancellationToken token = default)
    {
        var root = DirectoryPath;
        // A missing library lists as empty, but a plain file at that path is an error rather than
        // an empty library.
        if (!Directory.Exists(root))
        {
            if (File.Exists(root))
                throw new IOException(
                    "The campaign library path is a file.");
            return new([], []);
        }
        var entries =
            new List<BacktestCampaignLibraryEntry>();
        var issues = new List<string>();
        // An unexpected entry makes PublishedDirectories throw during enumeration, outside the try
        // below, so it aborts the whole listing instead of becoming an issue.
        foreach (var directory in
            PublishedDirectories(root))
        {
            token.ThrowIfCancellationRequested();
            try
            {
                var (manifest, digest) =
                    await BacktestCampaignStore
                        .ReadManifestAsync(directory, token);
                // The folder name must equal the manifest identity as 32 hex digits without
                // hyphens, so a renamed or hand-copied folder shows up as an issue.
                if (manifest.CampaignId.ToString("N")
                    != Path.GetFileName(directory))
                    throw new InvalidDataException(
                        "Campaign identity differs from its library folder.");
                entries.Add(new(
                    manifest.CampaignId,
                    manifest.Definition.Label,
                    manifest.ProductVersion,
                    manifest.CompletedUtc,
                    manifest.Runs.Count,
                    manifest.Definition.Recordings.Count,
                    digest));
            }
            catch (Exception exception) when (
                exception is not OperationCanceledException)
            {
                // Any failure except cancellation is recorded against the folder name and the scan
                // moves on to the next folder.
                issues.Add(
                    Path.GetFileName(directory) + ": " + exception.Message);
            }
        }
        // Newest completion first; equal times are ordered by identity so the listing order is
        // stable.
        return new(
            entries.OrderByDescending(e => e.CompletedUtc)
                .ThenBy(e => e.CampaignId).ToArray(),
            issues.ToArray());
    }
    public async Task<BacktestCampaignInspection>
        OpenVerifiedAsync(
            BacktestCampaignLibraryEntry entry,
            CancellationToken token = default)
    {
        if (entry.CampaignId == Guid.Empty)
            throw new ArgumentException(
                "Select a campaign identity.");
        var root = DirectoryPath;
        var directory = Path.Combine(
            root, entry.CampaignId.ToString("N"));
        // Walks from the campaign folder up to the library root and fails on a link at any level.
        RequirePlain(root, directory);
        var campaign =
            await _store.InspectAsync(directory, token);
        // Both identity and digest must still match the listing entry, so a manifest rewritten
        // between listing and opening is refused.
        if (campaign.Manifest.CampaignId
            != entry.CampaignId
            || campaign.ManifestSha256
            != entry.ManifestSha256)
            throw new IOException(
                "The campaign changed since listing. "
                + "Refresh the library and review it again.");
        return campaign;
    }
    public async Task<BacktestCampaignInspection> CreateAsync(
        BacktestCampaign definition,
        string productVersion,
        Action<BacktestCampaignProgress>? progress = null,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        // The captured definition is what both the recording checks below and the store use, so
        // they see the same recordings.
        var frozen = BacktestCampaignValidation
            .Capture(definition);
        var root = DirectoryPath;
        var identity = Guid.NewGuid();
        var target = Path.Combine(
            root, identity.ToString("N"));
        // Each recording's containing folder is checked against the new campaign folder before
        // anything is created.
        foreach (var recording in frozen.Recordings)
            AtomicFileExport.ValidateOutsideDirectory(
                target,
                Path.GetDirectoryName(
                    AtomicFileExport.ResolvePath(recording)));
        // On non-Windows systems the library root is created readable, writable and searchable by
        // the owner only.
        PrivateDirectory(root);
        return await _store.CreateAsync(
            frozen, target, productVersion,
            progress, token, identity);
    }
    public async Task<BacktestCampaignLibraryImport> ImportAsync(
        string sourceDirectory,
        string expectedManifestSha256,
        CancellationToken token = default,
        IProgress<string>? progress = null)
    {
        token.ThrowIfCancellationRequested();
        var source = await _store.InspectAsync(
            sourceDirectory, token);
        // The caller supplies the digest it reviewed earlier; any mismatch means the source was
        // edited after review.
        if (source.ManifestSha256
            != expectedManifestSha256)
            throw new IOException(
                "The campaign changed since review. "
                + "Open and verify it again.");
        var root = DirectoryPath;
        var target = Path.Combine(
            root, source.Manifest.CampaignId.ToString("N"));
        // An occupied target name, including a link at that name, is compared with the source
        // rather than overwritten.
        if (Directory.Exists(target)
            || File.Exists(target)
            || new FileInfo(target).LinkTarget
                is not null)
            return await ExistingIdentityAsync(
                root, target, source, token);
        // Called with the arguments in both orders, so the source and the library root are each
        // tested against the other.
        AtomicFileExport.ValidateOutsideDirectory(
            root, source.Directory);
        AtomicFileExport.ValidateOutsideDirectory(
            source.Directory, root);
        PrivateDirectory(root);
        // The prefix plus a GUID is exactly what PublishedDirectories skips, so a pending folder
        // left behind does not break listing.
        var pending = Path.Combine(
            root,
            ".dornera-campaign-import-"
                + Guid.NewGuid().ToString("N"));
        PrivateDirectory(pending);
        try
        {
            // Only files named by the source inspection are copied, each with its expected hash;
            // anything else in the source is left behind.
            var files = Members(source);
            foreach (var file in files)
            {
                token.ThrowIfCancellationRequested();
                var sourcePath = Path.Combine(
                    source.Directory, file.Relative);
                RequirePlain(
                    source.Directory, sourcePath);
                var destination = Path.Combine(
                    pending, file.Relative);
                Directory.CreateDirectory(Path.GetDirectoryName(
                    destination)!);
                // CreateNew makes a duplicate relative name fail instead of silently overwriting
                // an earlier copy.
                await using (var input = new FileStream(
                    sourcePath, FileMode.Open,
                    FileAccess.Read, FileShare.Read))
                await using (var output = new FileStream(
                    destination, FileMode.CreateNew,
                    FileAccess.Write, FileShare.None))
                {
                    await input.CopyToAsync(
                        output, token);
                    await output.FlushAsync(token);
                    // Flush(true) pushes the bytes to disk before the file is rehashed and the
                    // folder is renamed.
                    output.Flush(true);
                }
                if (!OperatingSystem.IsWindows())
                    File.SetUnixFileMode(
                        destination,
                        UnixFileMode.UserRead
                        | UnixFileMode.UserWrite);
                // Convert.ToHexString yields uppercase hex and the comparison is ordinal, so
                // expected hashes must be uppercase to match.
                await using (var copied = File.OpenRead(destination))
                if (Convert.ToHexString(
                    await SHA256.HashDataAsync(
                        copied, token))
                    != file.Sha256)
                    throw new IOException(
                        "Campaign file changed during copying: "
                        + file.Relative);
                progress?.Report(
                    "Copied " + file.Relative);
            }
            // Re-inspecting the pending folder as a whole campaign checks the copied manifest
            // against the reviewed digest.
            var copiedCampaign =
                await _store.InspectAsync(pending, token);
            if (copiedCampaign.ManifestSha256
                != source.ManifestSha256)
                throw new IOException(
                    "The copied campaign differs from the reviewed source.");
            // If the library path now resolves elsewhere, the rename below would land outside the
            // reviewed root, so the import stops.
            if (DirectoryPath != root)
                throw new IOException(
                    "The campaign library path changed during copying.");
            token.ThrowIfCancellationRequested();
            // Checked again because another import may have published the same identity while
            // files were being copied.
            if (Directory.Exists(target)
                || File.Exists(target)
                || new FileInfo(target).LinkTarget
                    is not null)
                return await ExistingIdentityAsync(
                    root, target, source, token);
            // The rename publishes the campaign in one step; Rebase rewrites the inspected paths
            // from the pending folder to the target.
            Directory.Move(pending, target);
            return new(
                Rebase(copiedCampaign, target),
                false);
        }
        finally
        {
            // Cleans up after a failure, a cancellation or an existing-identity return; after a
            // successful rename the pending folder no longer exists.
            if (Directory.Exists(pending))
                Directory.Delete(pending, true);
        }
    }
/// <summary>
/// Lists every campaign file with its expected hash: the manifest, the inputs manifest, each input
/// file, and a result and summary per run. With three input files and two runs that is 2 + 3 + 4 =
/// 9 entries.
/// </summary>
internal static IReadOnlyList<
    (string Relative, string Sha256)> Members(
    BacktestCampaignInspection campaign)
{
    var result = new List<
        (string Relative, string Sha256)> {
        ("dornera-campaign.json",
            campaign.ManifestSha256),
        ("inputs/dornera-recordings.json",
            campaign.Manifest.InputsManifestSha256)
    };
    result.AddRange(campaign.Inputs.Manifest.Files
        .Select(f => ("inputs/" + f.Name, f.Sha256)));
    foreach (var run in campaign.Manifest.Runs)
    {
        var prefix = "runs/"
            + run.RunId.ToString("N") + "/";
        result.Add((
            prefix + "result.json",
            run.ResultSha256));
        result.Add((
            prefix + "summary.json",
            run.SummarySha256));
    }
    return result;
}
/// <summary>
/// Lazy, so its checks run only as the caller enumerates. Entries are visited in ordinal order, and
/// any entry that is not a GUID-named directory or a temporary folder throws.
/// </summary>
internal static IEnumerable<string> PublishedDirectories(
    string root)
{
    if (!Directory.Exists(root))
        yield break;
    var scanned = 0;
    foreach (var path in Directory.EnumerateFileSystemEntries(root)
        .Order(StringComparer.Ordinal))
    {
        // Skipped temporary folders count too, so the 10,001st entry of any kind throws.
        if (++scanned > 10000)
            throw new IOException(
                "Campaign library exceeds 10,000 entries.");
        RequirePlain(root, path);
        var name = Path.GetFileName(path);
        // Only directories can be temporary; a file with a pending-style name falls through and is
        // rejected below.
        if (Directory.Exists(path)
            && (Temporary(name, ".dornera-campaign-")
            || Temporary(name, ".dornera-campaign-import-")))
            continue;
        if (!Guid.TryParseExact(name, "N", out _)
            || !Directory.Exists(path))
            throw new IOException(
                "Unexpected campaign library entry; "
                + "import complete campaigns through "
                + "the library: " + path);
        yield return path;
    }
}
/// <summary>
/// The prefix must be followed by exactly a 32-digit GUID. ".dornera-campaign-import-" plus a GUID
/// fails the first prefix, because "import-…" is not a GUID, but passes the second.
/// </summary>
static bool Temporary(string name, string prefix)
    => name.StartsWith(prefix, StringComparison.Ordinal)
    && Guid.TryParseExact(
        name[prefix.Length..], "N", out _);
/// <summary>
/// Accepts only slash-separated paths under "campaigns/&lt;guid&gt;/" that match a campaign file
/// layout. For example "campaigns/&lt;guid&gt;/inputs/0001.sqlite" passes: the name has 11
/// characters, ends in ".sqlite" and starts with four ASCII digits.
/// </summary>
internal static bool IsMemberPath(string relative)
{
    var parts = relative.Split('/');
    if (parts.Length < 3
        || parts[0] != FolderName
        || !Guid.TryParseExact(parts[1], "N", out _))
        return false;
    var root = parts.Length == 3
        && parts[2] == "dornera-campaign.json";
    var inputs = parts.Length == 4
        && parts[2] == "inputs"
        && (parts[3] == "dornera-recordings.json"
        || (parts[3].Length == 11
        && parts[3].EndsWith(
            ".sqlite", StringComparison.Ordinal)
        && parts[3][..4].All(char.IsAsciiDigit)));
    var run = parts.Length == 5
        && parts[2] == "runs"
        && Guid.TryParseExact(parts[3], "N", out _)
        && (parts[4] == "result.json"
        || parts[4] == "summary.json");
    return root || inputs || run;
}
/// <summary>
/// Points the campaign folder, the inputs folder and each recording at the new root, keeping only
/// each recording's file name.
/// </summary>
static BacktestCampaignInspection Rebase(
    BacktestCampaignInspection value,
    string root) => value with {
        Directory = root,
        Inputs = value.Inputs with {
            Directory = Path.Combine(
                root, "inputs"),
            Recordings = value.Inputs.Recordings.Select(
                r => r with {
                    Path = Path.Combine(
                        root,
                        "inputs",
                        Path.GetFileName(r.Path))
                }).ToArray()
        }
    };
static void PrivateDirectory(string path)
{
    if (OperatingSystem.IsWindows())
        Directory.CreateDirectory(path);
    else
        Directory.CreateDirectory(path,
            UnixFileMode.UserRead
            | UnixFileMode.UserWrite
            | UnixFileMode.UserExecute);
}
/// <summary>
/// Checks the path and every parent up to and including the root for a reparse point. The root
/// match is an exact string comparison, so a path not under root climbs until GetDirectoryName
/// returns null and throws.
/// </summary>
static void RequirePlain(string root, string path)
{
    var current = path;
    while (true)
    {
        if ((File.GetAttributes(current)
            & FileAttributes.ReparsePoint) != 0)
            throw new IOException(
                "Linked campaign library entries "
                + "are not supported.");
        if (current == root)
            break;
        current = Path.GetDirectoryName(current)
            ?? throw new IOException(
                "Campaign path escapes its library.");
    }
}
/// <summary>
/// Leaves the existing folder untouched; it succeeds with AlreadyPresent only when identity and
/// manifest digest both equal the source's, and otherwise throws.
/// </summary>
async Task<BacktestCampaignLibraryImport>
    ExistingIdentityAsync(
    string root,
    string target,
    BacktestCampaignInspection source,
    CancellationToken token)
{
    RequirePlain(root, target);
    var existing = await _store.InspectAsync(
        target, token);
    if (existing.Manifest.CampaignId
        != source.Manifest.CampaignId
        || existing.ManifestSha256
        != source.ManifestSha256)
        throw new IOException(
            "This campaign identity already exists "
            + "with different contents. Existing data "
            + "was kept.");
    return new(existing, true);
}
}
