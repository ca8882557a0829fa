/*
 * Builds a self-contained backtest campaign folder and later re-verifies it end to end. Creation
 * works in a hidden sibling staging folder. It copies the recordings into inputs, runs every case
 * with the headless runner, saves each run to a run library under runs and writes a hashed
 * manifest. It then calls the same inspection used for existing folders before renaming staging
 * into place. Inspection reads the manifest with size, duplicate-key and field checks, requires
 * the folder to hold exactly the expected entries, cross-checks inputs, run indexes and full
 * results against the manifest, and rehashes everything at the end to detect changes made while it
 * ran.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>Stores a campaign, complete inputs and complete saved runs in one verifiable folder.</summary>
public sealed class BacktestCampaignStore
{
    /// <summary>
    /// Starts from the comparison options so results serialize the same way, then makes
    /// deserialization strict: non-nullable members reject null, and any JSON property without a
    /// matching member fails. Same uses these options too, so equality checks see exactly what is
    /// stored.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(BacktestRunComparison.JsonOptions)
    {
        RespectNullableAnnotations = true,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow
    };
    /// <summary>
    /// File name of the campaign manifest at the folder root; the inventory check expects it there
    /// and nowhere else.
    /// </summary>
    public const string ManifestName = "dornera-campaign.json";
    /// <summary>
    /// 4 × 1024 × 1024 = 4,194,304 bytes, enforced both when writing and when reading the manifest.
    /// </summary>
    private const int MaximumManifestBytes = 4 * 1024 * 1024;

    /// <summary>
    /// Returns the inspection of the finished folder, with its paths rebased from staging to the
    /// destination. campaignId lets a caller fix the identity, but Guid.Empty is rejected. The
    /// destination must not exist and is created only by the final directory move, so a failure or
    /// cancellation before that leaves nothing at the destination.
    /// </summary>
    public async Task<BacktestCampaignInspection> CreateAsync(
        BacktestCampaign definition, string destinationDirectory, string productVersion,
        Action<BacktestCampaignProgress>? progress = null, CancellationToken token = default,
        Guid? campaignId = null)
    {
        Guid id = campaignId ?? Guid.NewGuid();
        if (id == Guid.Empty) throw new ArgumentException("A non-empty campaign identity is required.");
        BacktestCampaign campaign = BacktestCampaignValidation.Capture(definition);
        if (string.IsNullOrWhiteSpace(productVersion)) throw new ArgumentException("A product version is required.");
        // Absolute recording paths are what the copy step reads and what ValidateOutsideDirectory
        // checks against the destination.
        campaign = campaign with { Recordings = campaign.Recordings.Select(
            path => AtomicFileExport.ResolvePath(path)).ToArray() };
        string[] sourcePaths = campaign.Recordings.ToArray();
        string destination = AtomicFileExport.ResolvePath(destinationDirectory);
        // Runs once up front and again right before the move, because another process may create
        // the destination while the cases run.
        void RequireDestination()
        {
            if (Directory.Exists(destination) || File.Exists(destination))
                throw new IOException("Choose a new campaign directory; existing data is never replaced.");
            foreach (string source in sourcePaths)
                AtomicFileExport.ValidateOutsideDirectory(destination, Path.GetDirectoryName(source));
        }
        RequireDestination();
        token.ThrowIfCancellationRequested();

        // Staging is a sibling of the destination so the final Directory.Move stays within one
        // parent. The 32-character hex suffix from the "N" format keeps concurrent creations from
        // colliding.
        string parent = Path.GetDirectoryName(destination)!;
        if (!Directory.Exists(parent)) throw new DirectoryNotFoundException(parent);
        string staging = Path.Combine(parent, ".dornera-campaign-" + Guid.NewGuid().ToString("N"));
        // On Unix the staging folder is owner-only (read, write, search).
        if (OperatingSystem.IsWindows()) Directory.CreateDirectory(staging);
        else Directory.CreateDirectory(staging, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        try
        {
            DateTimeOffset started = DateTimeOffset.UtcNow;
            progress?.Invoke(new BacktestCampaignProgress(
                "Copying complete recordings", 0, campaign.Cases.Count, string.Empty));
            // Copies go to staging/inputs, and the campaign is then pointed at them, so every case
            // replays the copied bytes rather than the originals.
            RecordingCopyInspection inputs = await new RecordingCopyStore(campaign.InitialDefinitions).CreateAsync(
                campaign.Recordings, Path.Combine(staging, "inputs"), productVersion, token);
            campaign = campaign with { Recordings = inputs.Recordings.Select(r => r.Path).ToArray() };
            var library = new BacktestRunLibrary(Path.Combine(staging, "runs"));
            var runs = new List<BacktestCampaignRun>();
            // Cases run in definition order, and runs.Count is the number finished, used as the
            // progress position: with 3 cases, the second reports 1 of 3 while running and 2 of 3
            // when done.
            for (int caseIndex = 0; caseIndex < campaign.Cases.Count; caseIndex++)
            {
                BacktestCampaignCase item = campaign.Cases[caseIndex];
                token.ThrowIfCancellationRequested();
                progress?.Invoke(new BacktestCampaignProgress(
                    "Running case", runs.Count, campaign.Cases.Count, item.Name));
                // Each case gets a fresh replay archive and its own benchmark index built by the
                // factory.
                var run = await HeadlessBacktestRunner.RunAsync(
                    BacktestCampaignValidation.Job(campaign, item),
                    new V4ReplayArchive(campaign.InitialDefinitions),
                    productVersion,
                    progress: progress is null ? null : replay => progress(new BacktestCampaignProgress(
                        "Running case", runs.Count, campaign.Cases.Count, item.Name, replay)),
                    cancellationToken: token,
                    benchmarkIndexFactory: () => new SqliteBenchmarkPriceIndex(memoryPriceLimit: 8192));
                // The saved run must name its recordings where they will live after the move, not
                // in staging, so its leaf paths are rebased onto destination/inputs before saving.
                run = run with { Recording = Rebase(run.Recording, Path.Combine(destination, "inputs")) };
                BacktestRunSummary summary = await library.SaveAsync(run, token);
                // Each entry records the result hash reported by the library and a fresh hash of
                // the saved summary file; InspectAsync checks both later.
                runs.Add(new(item.Name, run.RunId, summary.ResultSha256,
                    await HashAsync(Path.Combine(staging, "runs", run.RunId.ToString("N"), "summary.json"), token)));
                progress?.Invoke(new BacktestCampaignProgress(
                    "Case completed", runs.Count, campaign.Cases.Count, item.Name));
            }
            var manifest = new BacktestCampaignManifest(1, id, productVersion, started,
                DateTimeOffset.UtcNow, await HashAsync(Path.Combine(inputs.Directory,
                    "dornera-recordings.json"), token),
                campaign with { Recordings = inputs.Manifest.Files.Select(f => "inputs/" + f.Name).ToArray() }, runs);
            // CreateNew fails if the file already exists instead of overwriting it.
            await using (var output = new FileStream(Path.Combine(staging, ManifestName), FileMode.CreateNew,
                FileAccess.Write, FileShare.None))
            {
                await JsonSerializer.SerializeAsync(output, manifest, JsonOptions, token);
                // Length is checked after serializing, so an oversized manifest is written and
                // then rejected; the exception lets the finally block delete staging.
                if (output.Length > MaximumManifestBytes) throw new InvalidDataException("Campaign manifest exceeds 4 MiB.");
                await output.FlushAsync(token);
                // The second flush forces the bytes to disk, beyond emptying the stream buffer.
                output.Flush(flushToDisk: true);
            }

            progress?.Invoke(new BacktestCampaignProgress(
                "Verifying complete campaign", runs.Count, campaign.Cases.Count, string.Empty));
            // Verifies staging with the same checks used on existing campaigns; any failure throws
            // and staging is removed.
            BacktestCampaignInspection inspection = await InspectAsync(staging, token);
            // On Unix every file is set to owner read/write, and each file is opened without
            // sharing and flushed to disk before the rename.
            foreach (string item in Directory.EnumerateFiles(staging, "*", SearchOption.AllDirectories))
            {
                if (!OperatingSystem.IsWindows())
                    File.SetUnixFileMode(item, UnixFileMode.UserRead | UnixFileMode.UserWrite);
                using var flush = new FileStream(item, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                flush.Flush(flushToDisk: true);
            }
            RequireDestination();
            token.ThrowIfCancellationRequested();
            // After the move, staging no longer exists, so the finally block deletes nothing.
            Directory.Move(staging, destination);
            // The inspection's paths point into staging, so the folder and recording paths are
            // swapped to the destination before returning.
            return inspection with
            {
                Directory = destination,
                Inputs = inspection.Inputs with
                {
                    Directory = Path.Combine(destination, "inputs"),
                    Recordings = inspection.Inputs.Recordings.Select(r => Rebase(r,
                        Path.Combine(destination, "inputs"))).ToArray()
                }
            };
        }
        finally
        {
            // Runs on any failure or cancellation and removes the whole partial staging tree.
            if (Directory.Exists(staging)) Directory.Delete(staging, true);
        }
    }

    /// <summary>
    /// Throws InvalidDataException on a mismatch. A normal return means the folder held exactly the
    /// expected entries and the same hashes before and after all checks.
    /// </summary>
    public async Task<BacktestCampaignInspection> InspectAsync(string directory, CancellationToken token = default)
    {
        string root = AtomicFileExport.ResolvePath(directory);
        // manifestHash covers the exact bytes parsed and is compared again at the end to catch
        // rewrites during inspection.
        var (manifest, manifestHash) = await ReadManifestAsync(root, token);
        string manifestPath = Path.Combine(root, ManifestName);
        BacktestCampaign definition = BacktestCampaignValidation.Capture(manifest.Definition);
        // Relative paths use '/' and ordinal comparison, matching how ValidateInventory names
        // entries.
        var expected = new HashSet<string>(StringComparer.Ordinal) { ManifestName, "inputs",
            "inputs/dornera-recordings.json", "runs" };
        // Input files are numbered from one with four digits: three recordings expect
        // inputs/0001.sqlite, inputs/0002.sqlite and inputs/0003.sqlite.
        for (int i = 0; i < definition.Recordings.Count; i++)
            expected.Add($"inputs/{i + 1:D4}.sqlite");
        // Each run adds its folder, named by the run id in "N" form (32 hex digits, no hyphens),
        // plus its result and summary files.
        foreach (BacktestCampaignRun entry in manifest.Runs)
        {
            string folder = "runs/" + entry.RunId.ToString("N");
            expected.Add(folder);
            expected.Add(folder + "/result.json");
            expected.Add(folder + "/summary.json");
        }
        // Done before any other file is read, so unexpected, missing or linked entries fail first.
        ValidateInventory(root, expected, token);

        // Inputs first prove their own internal contract and identity metadata.
        string inputManifest = Path.Combine(root, "inputs", "dornera-recordings.json");
        if (await HashAsync(inputManifest, token) != manifest.InputsManifestSha256)
            throw new InvalidDataException("Campaign input manifest changed.");
        // Reopening the inputs runs the copy store's own checks, and its Recordings and Files
        // lists are then compared in order.
        RecordingCopyInspection inputs = await new RecordingCopyStore(null).InspectAsync(
            Path.Combine(root, "inputs"), token);
        // The recording list must equal the copied file names in order. The inputs must share the
        // product version and have been created inside the campaign's start-to-completion window.
        // Initial definitions must also match when any recording lacks reception order.
        if (!definition.Recordings.SequenceEqual(inputs.Manifest.Files.Select(f => "inputs/" + f.Name))
            || inputs.Manifest.ProductVersion != manifest.ProductVersion
            || inputs.Manifest.CreatedUtc < manifest.StartedUtc || inputs.Manifest.CreatedUtc > manifest.CompletedUtc
            || (inputs.Recordings.Any(r => !r.HasReceptionOrder)
                && !Same(definition.InitialDefinitions, inputs.Manifest.InitialDefinitions)))
            throw new InvalidDataException("Campaign input list, order or context differs from its snapshots.");

        var library = new BacktestRunLibrary(Path.Combine(root, "runs"));
        var listing = await library.ListAsync(token);
        // Any listing issue, or a run count other than the manifest's, fails the whole campaign.
        if (listing.Issues.Count != 0 || listing.Runs.Count != manifest.Runs.Count)
            throw new InvalidDataException("Campaign has unreadable or missing run indexes.");
        var summaries = new List<BacktestRunSummary>();
        // Runs are checked by index against definition.Cases, relying on ReadManifestAsync having
        // required run names to follow case order.
        for (int i = 0; i < manifest.Runs.Count; i++)
        {
            token.ThrowIfCancellationRequested();
            BacktestCampaignRun entry = manifest.Runs[i];
            string summaryPath = Path.Combine(root, "runs", entry.RunId.ToString("N"), "summary.json");
            // Single throws if the listing holds no summary, or more than one, for this id.
            BacktestRunSummary summary = listing.Runs.Single(r => r.RunId == entry.RunId);
            if (summary.ResultSha256 != entry.ResultSha256 || await HashAsync(summaryPath, token) != entry.SummarySha256)
                throw new InvalidDataException("Campaign run index differs from its manifest.");
            // The result is read through the library's verified open; the stream is disposed at
            // the end of each iteration.
            await using var resultStream = await library.OpenVerifiedResultAsync(summary, token);
            BacktestRunDocument run = await JsonSerializer.DeserializeAsync<BacktestRunDocument>(resultStream, JsonOptions, token)
                ?? throw new InvalidDataException("Missing full campaign result.");
            // The result must carry every part and match its manifest entry and the campaign
            // window. It must use this case's configuration and the campaign's shared definitions
            // and session plan, and summarize to exactly the stored summary.
            if (run.Result is null || run.Recording is null || run.Result.Configuration is null || run.Result.Study is null
                || run.InitialDefinitions is null || run.RunId != entry.RunId || run.Label != entry.Name
                || run.ProductVersion != manifest.ProductVersion
                || run.CreatedAtUtc < manifest.StartedUtc || run.CreatedAtUtc > manifest.CompletedUtc
                || !Same(run.Result.Configuration, definition.Cases[i].Configuration)
                || !Same(run.InitialDefinitions, definition.InitialDefinitions)
                || !Same(run.SessionPlan, definition.SessionPlan)
                || !Same(BacktestRunComparison.Summarize(run, entry.ResultSha256), summary))
                throw new InvalidDataException("Campaign result, configuration and summary disagree.");
            // Also requires the run's recording description to agree with the verified inputs leaf
            // by leaf.
            ValidateRunInputs(run, inputs);
            summaries.Add(summary);
        }

        // Input bytes and on-disk run artifacts must also remain exact without product replay.
        foreach (RecordingCopyFile file in inputs.Manifest.Files)
            if (await HashAsync(Path.Combine(inputs.Directory, file.Name), token) != file.Sha256)
                throw new InvalidDataException("Campaign input changed during verification.");
        // Second pass over the run files; together with the rehash of inputs, it catches edits
        // made after the earlier checks.
        foreach (BacktestCampaignRun entry in manifest.Runs)
        {
            string folder = Path.Combine(root, "runs", entry.RunId.ToString("N"));
            if (await HashAsync(Path.Combine(folder, "result.json"), token) != entry.ResultSha256
                || await HashAsync(Path.Combine(folder, "summary.json"), token) != entry.SummarySha256)
                throw new InvalidDataException("Campaign result changed during verification.");
        }
        // A repeated inventory walk and manifest rehash detect entries added, removed or rewritten
        // while inspection ran.
        ValidateInventory(root, expected, token);
        if (await HashAsync(manifestPath, token) != manifestHash
            || await HashAsync(inputManifest, token) != manifest.InputsManifestSha256)
            throw new InvalidDataException("Campaign changed during verification.");
        return new(root, manifestHash, manifest, inputs, summaries);
    }

    /// <summary>
    /// Flattens the run's recording tree and compares its leaves, in order, with the verified input
    /// recordings; for example, a combined recording of two parts must match inputs one and two in
    /// that order. The source fingerprint is compared only when the input has reception order, and
    /// the merge identity only when the leaf is combined or carries one.
    /// </summary>
    internal static void ValidateRunInputs(BacktestRunDocument run, RecordingCopyInspection inputs)
    {
        ReplayArchiveDescriptor[] parts = Leaves(run.Recording).ToArray();
        if (parts.Length != inputs.Recordings.Count)
            throw new InvalidDataException("Campaign result has a different input count.");
        for (int i = 0; i < parts.Length; i++)
        {
            ReplayArchiveDescriptor actual = parts[i];
            ReplayArchiveDescriptor expected = inputs.Recordings[i];
            if (actual.Kind != expected.Kind || actual.EventCount != expected.EventCount
                || actual.LastSequence != expected.LastSequence
                || actual.StartUtc != expected.StartUtc || actual.EndUtc != expected.EndUtc
                || actual.HasReceptionOrder != expected.HasReceptionOrder
                || actual.SourceRecordingId != expected.SourceRecordingId
                || (expected.HasReceptionOrder && actual.SourceFingerprint != expected.SourceFingerprint)
                || ((actual.Kind == ReplayRecordingKind.Combined || actual.MergeIdentity is not null)
                    && actual.MergeIdentity != expected.MergeIdentity))
                throw new InvalidDataException("Campaign result does not describe the verified recording prefixes.");
        }
        // The root of the run's recording tree must also match the aggregate archive's time span,
        // event count and reception-order flag.
        if (run.Recording.StartUtc != inputs.Archive.StartUtc || run.Recording.EndUtc != inputs.Archive.EndUtc
            || run.Recording.EventCount != inputs.Archive.EventCount
            || run.Recording.HasReceptionOrder != inputs.Archive.HasReceptionOrder)
            throw new InvalidDataException("Campaign aggregate recording metadata differs.");
    }

    /// <summary>
    /// Returns the parsed manifest with the uppercase hex SHA-256 of the bytes that were parsed.
    /// </summary>
    internal static async Task<(BacktestCampaignManifest Manifest, string Hash)>
        ReadManifestAsync(string root, CancellationToken token)
    {
        string path = Path.Combine(root, ManifestName);
        // The manifest must be a regular file, not a directory or a reparse point.
        RequireRegular(path, false);
        // Early size check from file metadata; the read below enforces the limit again on the
        // bytes actually read.
        if (new FileInfo(path).Length > MaximumManifestBytes)
            throw new InvalidDataException("Campaign manifest exceeds 4 MiB.");
        BacktestCampaignManifest manifest;
        string manifestHash;
        await using (var input = File.OpenRead(path))
        {
            // One byte more than the limit detects a file that grew after the length check:
            // filling all 4,194,305 bytes means it is too large.
            byte[] buffer = new byte[MaximumManifestBytes + 1];
            int size = 0;
            // Reads in a loop because ReadAsync may return fewer bytes than requested; zero means
            // end of file.
            while (size < buffer.Length)
            {
                int read = await input.ReadAsync(buffer.AsMemory(size), token);
                if (read == 0) break;
                size += read;
            }
            if (size > MaximumManifestBytes) throw new InvalidDataException("Campaign manifest exceeds 4 MiB.");
            manifestHash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                buffer.AsSpan(0, size)));
            using JsonDocument document = JsonDocument.Parse(buffer.AsMemory(0, size));
            // Duplicate property names anywhere in the document are rejected before deserializing.
            RejectDuplicates(document.RootElement);
            manifest = JsonSerializer.Deserialize<BacktestCampaignManifest>(document, JsonOptions)
                ?? throw new InvalidDataException("Missing campaign manifest.");
        }
        // Only schema version 1 is accepted, and the completion time may equal the start but not
        // precede it.
        if (manifest.SchemaVersion != 1
            || manifest.CampaignId == Guid.Empty || string.IsNullOrWhiteSpace(manifest.ProductVersion)
            || manifest.StartedUtc == default || manifest.CompletedUtc < manifest.StartedUtc
            || !ValidHash(manifest.InputsManifestSha256) || manifest.Definition is null || manifest.Runs is null)
            throw new InvalidDataException("Unsupported or incomplete campaign manifest.");
        // Capture runs the campaign validation on the stored definition before its cases are
        // compared with the runs.
        BacktestCampaign campaign = BacktestCampaignValidation.Capture(manifest.Definition);
        // Requires exactly one run per case, each with a non-empty id and well-formed hashes, all
        // ids different, and run names in the same order as case names. InspectAsync's by-index
        // checks rely on this order.
        if (manifest.Runs.Count != campaign.Cases.Count
            || manifest.Runs.Any(r => r is null || r.RunId == Guid.Empty || !ValidHash(r.ResultSha256)
                || !ValidHash(r.SummarySha256))
            || manifest.Runs.Select(r => r.RunId).Distinct().Count() != manifest.Runs.Count
            || !manifest.Runs.Select(r => r.Name).SequenceEqual(campaign.Cases.Select(c => c.Name)))
            throw new InvalidDataException("Campaign cases and run identities disagree.");
        return (manifest, manifestHash);
    }

    /// <summary>
    /// Walks objects and arrays recursively and compares names per object, case-sensitively. So
    /// {"a":1,"A":2} passes, {"a":1,"a":2} throws, and the same name in sibling objects is fine.
    /// </summary>
    internal static void RejectDuplicates(JsonElement element)
    {
        if (element.ValueKind == JsonValueKind.Object)
        {
            var names = new HashSet<string>(StringComparer.Ordinal);
            foreach (JsonProperty property in element.EnumerateObject())
            {
                if (!names.Add(property.Name)) throw new InvalidDataException("Duplicate campaign manifest property: " + property.Name);
                RejectDuplicates(property.Value);
            }
        }
        else if (element.ValueKind == JsonValueKind.Array) foreach (JsonElement item in element.EnumerateArray()) RejectDuplicates(item);
    }

    /// <summary>
    /// Structural equality, by comparing the JSON text both values serialize to with the strict
    /// options.
    /// </summary>
    private static bool Same<T>(T a, T b) => JsonSerializer.Serialize(a, JsonOptions) == JsonSerializer.Serialize(b, JsonOptions);

    /// <summary>
    /// Accepts exactly 64 hex digits, upper or lower case, as Uri.IsHexDigit allows.
    /// </summary>
    private static bool ValidHash(string? hash) => hash is not null && hash.Length == 64 && hash.All(Uri.IsHexDigit);

    /// <summary>
    /// Depth-first flattening that keeps part order; a descriptor without parts is its own single
    /// leaf.
    /// </summary>
    private static IEnumerable<ReplayArchiveDescriptor> Leaves(ReplayArchiveDescriptor item)
        => item.Parts.Count == 0 ? new[] { item } : item.Parts.SelectMany(Leaves);

    /// <summary>
    /// Moves every leaf to the given directory and keeps its file name: a leaf at
    /// staging/inputs/0001.sqlite with directory destination/inputs becomes
    /// destination/inputs/0001.sqlite. Inner descriptors keep their other fields.
    /// </summary>
    private static ReplayArchiveDescriptor Rebase(ReplayArchiveDescriptor item, string directory)
        => item.Parts.Count == 0 ? item with { Path = Path.Combine(directory, Path.GetFileName(item.Path)) }
            : item with { Parts = item.Parts.Select(part => Rebase(part, directory)).ToArray() };

    /// <summary>
    /// Streams the file through SHA-256 and returns 64 uppercase hex characters, the form stored in
    /// manifests.
    /// </summary>
    private static async Task<string> HashAsync(string path, CancellationToken token)
    {
        await using FileStream input = File.OpenRead(path);
        byte[] hash = await System.Security.Cryptography.SHA256.HashDataAsync(input, token);
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Rejects reparse points such as symbolic links, and any entry whose directory flag differs
    /// from the expected kind.
    /// </summary>
    private static void RequireRegular(string path, bool directory)
    {
        FileAttributes attributes = File.GetAttributes(path);
        if ((attributes & FileAttributes.ReparsePoint) != 0 || ((attributes & FileAttributes.Directory) != 0) != directory)
            throw new InvalidDataException("Campaign entries must be regular local files/directories.");
    }

    /// <summary>
    /// Walks the tree from root, fails on the first entry not in expected, and after the walk fails
    /// when any expected entry was not found.
    /// </summary>
    private static void ValidateInventory(string root, HashSet<string> expected, CancellationToken token)
    {
        var found = new HashSet<string>(StringComparer.Ordinal);
        void Visit(string directory)
        {
            foreach (string item in Directory.EnumerateFileSystemEntries(directory))
            {
                token.ThrowIfCancellationRequested();
                string relative = Path.GetRelativePath(root, item).Replace(Path.DirectorySeparatorChar, '/');
                if (!expected.Contains(relative))
                    throw new InvalidDataException("Unexpected campaign entry: " + relative);
                // Only inputs, runs and each runs/<id> folder (one slash) count as directories;
                // every other entry, including everything under inputs, must be a file.
                bool isDirectory = relative is "inputs" or "runs" || (relative.StartsWith("runs/", StringComparison.Ordinal)
                    && relative.Count(c => c == '/') == 1);
                RequireRegular(item, isDirectory);
                found.Add(relative);
                // Recursion descends only into directories that passed the checks above.
                if (isDirectory) Visit(item);
            }
        }
        Visit(root);
        if (!found.SetEquals(expected))
            throw new InvalidDataException("Campaign is missing files or directories.");
    }
}
