/*
 * Creates, checks, resumes and publishes a backtest campaign draft directory. PrepareAsync copies
 * the recordings and writes a manifest, an empty lease file and a runs folder into a private
 * staging directory, then inspects it and moves it into place. ResumeAsync locks the lease,
 * re-verifies the draft, runs each case after the completed prefix under its preassigned run id,
 * re-inspects, and publishes into a new directory through a staged copy and a single move. SHA-256
 * hashes of the draft manifest and the inputs manifest are recomputed before and after long steps,
 * so a concurrent edit aborts the work.
 */
namespace TALRIVO.Persistence;

using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

public sealed class BacktestCampaignDraftStore
{
    public const string ManifestName = "dornera-campaign-draft.json";
    /// <summary>
    /// An empty file that Acquire opens with FileShare.None. While that handle is open, other
    /// inspect or resume calls on the same draft fail.
    /// </summary>
    const string LeaseName = ".dornera-draft.lock";
    /// <summary>
    /// 4 * 1024 * 1024 = 4,194,304 bytes. This cap applies to manifests both when they are read and
    /// when they are written.
    /// </summary>
    const int MaximumManifestBytes = 4 * 1024 * 1024;
    /// <summary>
    /// Disallow makes an unknown JSON property fail deserialization, and RespectNullableAnnotations
    /// rejects null for non-nullable members. Same and every hash comparison use these options.
    /// </summary>
    static readonly JsonSerializerOptions JsonOptions = new(BacktestRunComparison.JsonOptions)
    {
        RespectNullableAnnotations = true,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow
    };

    /// <summary>
    /// Everything is built in a staging directory so the destination appears only once it is
    /// complete and verified. The finally block removes the staging directory whenever the move did
    /// not happen.
    /// </summary>
    public async Task<BacktestCampaignDraftInspection> PrepareAsync(BacktestCampaign definition,
        string destinationDirectory, string productVersion, CancellationToken token = default)
    {
        // Only the captured copy is used from here on, including its recordings and cases.
        var captured = BacktestCampaignValidation.Capture(definition);
        if (string.IsNullOrWhiteSpace(productVersion)) throw new ArgumentException("A product version is required.");
        var destination = AtomicFileExport.ResolvePath(destinationDirectory);
        var sources = captured.Recordings.Select(AtomicFileExport.ResolvePath).ToArray();
        // The destination must not exist and must lie outside each source recording's directory.
        // The check is repeated just before the move because copying can take long.
        ValidateDestination(destination, sources);
        token.ThrowIfCancellationRequested();
        var parent = Path.GetDirectoryName(destination)!;
        if (!Directory.Exists(parent)) throw new DirectoryNotFoundException(parent);
        // The staging directory sits next to the destination, so the final Directory.Move renames
        // within the same parent.
        var pending = Path.Combine(parent, ".dornera-draft-" + Guid.NewGuid().ToString("N"));
        PrivateDirectory(pending);
        try
        {
            var created = DateTimeOffset.UtcNow;
            var inputs = await new RecordingCopyStore(captured.InitialDefinitions)
                .CreateAsync(sources, Path.Combine(pending, "inputs"), productVersion, token).ConfigureAwait(false);
            var draft = new BacktestCampaignDraft(1, Guid.NewGuid(), productVersion,
                await RuntimeHashAsync(token).ConfigureAwait(false), created,
                await HashAsync(Path.Combine(inputs.Directory, "dornera-recordings.json"), token).ConfigureAwait(false),
                captured with { Recordings = inputs.Manifest.Files.Select(f => "inputs/" + f.Name).ToArray() },
                captured.Cases.Select(_ => Guid.NewGuid()).ToArray());
            await WriteJsonAsync(Path.Combine(pending, ManifestName), draft, token).ConfigureAwait(false);
            PrivateDirectory(Path.Combine(pending, "runs"));
            // The lease is created empty and flushed to disk, because Acquire rejects a lease with
            // any length. Closing the handle here lets InspectAsync acquire it next.
            await using (var lease = new FileStream(Path.Combine(pending, LeaseName), FileMode.CreateNew,
                FileAccess.Write, FileShare.None)) lease.Flush(true);
            // The staged draft goes through the same inspection every resume will use, so a draft
            // that would fail resume is never moved into place.
            var inspected = await InspectAsync(pending, token).ConfigureAwait(false);
            ValidateDestination(destination, sources);
            token.ThrowIfCancellationRequested();
            Directory.Move(pending, destination);
            // The inspection still points at staging paths; Rebase rewrites them under the
            // destination.
            return Rebase(inspected, destination);
        }
        finally { if (Directory.Exists(pending)) Directory.Delete(pending, true); }
    }

    /// <summary>
    /// The lease is held throughout inspection, so a concurrent resume cannot change runs while
    /// they are being verified.
    /// </summary>
    public async Task<BacktestCampaignDraftInspection> InspectAsync(string directory,
        CancellationToken token = default)
    {
        var root = AtomicFileExport.ResolvePath(directory);
        using var lease = Acquire(root);
        return await InspectCoreAsync(root, token).ConfigureAwait(false);
    }

    public async Task<BacktestCampaignInspection> ResumeAsync(string directory, string destinationDirectory,
        string productVersion, string? expectedManifestSha256 = null,
        Action<BacktestCampaignProgress>? progress = null, CancellationToken token = default)
    {
        var root = AtomicFileExport.ResolvePath(directory);
        var destination = AtomicFileExport.ResolvePath(destinationDirectory);
        // Neither directory may contain the other, so publishing cannot copy into the draft and
        // the draft cannot sit inside the output.
        AtomicFileExport.ValidateOutsideDirectory(destination, root);
        AtomicFileExport.ValidateOutsideDirectory(root, destination);
        // The lease stays held until the method returns, covering every case run and the
        // publication.
        using var lease = Acquire(root);
        var inspected = await InspectCoreAsync(root, token).ConfigureAwait(false);
        var draft = inspected.Draft;
        // When a hash is given, the resume is tied to the exact manifest bytes that were reviewed.
        if (expectedManifestSha256 != null && expectedManifestSha256 != inspected.ManifestSha256)
            throw new IOException("The draft changed since review. Open and verify it again.");
        // The runtime hash covers the framework and calculation assemblies, so results from
        // different binaries are never mixed into one campaign.
        if (draft.ProductVersion != productVersion
            || draft.RuntimeSha256 != await RuntimeHashAsync(token).ConfigureAwait(false))
            throw new InvalidOperationException("Resume requires the product version and calculation binaries " +
                "that prepared this draft. Existing results were kept.");
        // A current time earlier than the draft or any saved run means the clock went backwards.
        // Inspection already requires run times to be no earlier than CreatedUtc.
        if (DateTimeOffset.UtcNow < draft.CreatedUtc || inspected.CompletedRuns.Any(r => r.CreatedAtUtc > DateTimeOffset.UtcNow))
            throw new InvalidOperationException("The current clock precedes this draft or its completed results.");
        // An existing destination is accepted only if it holds exactly this campaign, so repeating
        // a resume after a successful publish returns the earlier result.
        if (Exists(destination))
            return await ExistingAsync(destination, inspected, token).ConfigureAwait(false);
        RequireNew(destination);
        var library = new BacktestRunLibrary(Path.Combine(root, "runs"));
        // Stored recording paths are relative "inputs/..." entries. Running needs the absolute
        // paths from inspection.
        var campaign = draft.Definition with
        {
            Recordings = inspected.Inputs.Recordings.Select(r => r.Path).ToArray()
        };
        // Completed runs form a prefix, so their count is the index of the next case. With five
        // cases and two saved, cases 2, 3 and 4 run.
        for (var index = inspected.CompletedRuns.Count; index < campaign.Cases.Count; index++)
        {
            token.ThrowIfCancellationRequested();
            // The manifest hash is checked before each case, so an edit made during a long
            // calculation stops further runs.
            if (await HashAsync(Path.Combine(root, ManifestName), token).ConfigureAwait(false)
                != inspected.ManifestSha256) throw new IOException("Draft definition changed during calculation.");
            var item = campaign.Cases[index];
            progress?.Invoke(new BacktestCampaignProgress("Running resumable case", index, campaign.Cases.Count,
                item.Name, null));
            var saved = await HeadlessBacktestRunner.RunAsync(BacktestCampaignValidation.Job(campaign, item),
                new V4ReplayArchive(campaign.InitialDefinitions), productVersion,
                progress == null ? null : replay => progress(new BacktestCampaignProgress(
                    "Running resumable case", index, campaign.Cases.Count, item.Name, replay)),
                cancellationToken: token,
                benchmarkIndexFactory: () => new SqliteBenchmarkPriceIndex(memoryPriceLimit: 8 * 1024)).ConfigureAwait(false);
            // Saving under draft.RunIds[index] gives the run the identity that inspection expects
            // at that position. Relative recording paths keep the run valid inside both the draft
            // and the published campaign.
            await library.SaveAsync(saved with
            {
                RunId = draft.RunIds[index],
                Recording = RelativePaths(saved.Recording)
            }, token).ConfigureAwait(false);
            // Reported only after SaveAsync returns, so index + 1 counts cases that are already
            // stored.
            progress?.Invoke(new BacktestCampaignProgress("Case durably saved", index + 1,
                campaign.Cases.Count, item.Name, null));
        }
        token.ThrowIfCancellationRequested();
        // Every saved result is verified again from disk before anything is published.
        inspected = await InspectCoreAsync(root, token).ConfigureAwait(false);
        // && binds tighter than ||. The expected-hash test applies only when a hash was given, and
        // the draft must equal the earlier one or serialize to identical JSON.
        if (expectedManifestSha256 != null && expectedManifestSha256 != inspected.ManifestSha256
            || (inspected.Draft != draft && !Same(inspected.Draft, draft)))
            throw new IOException("Draft changed before publication.");
        progress?.Invoke(new BacktestCampaignProgress("Publishing complete campaign", campaign.Cases.Count,
            campaign.Cases.Count, null, null));
        return await PublishAsync(inspected, destination, token).ConfigureAwait(false);
    }

    /// <summary>
    /// The manifest is read once with a bound, its exact bytes are hashed and parsed, and then the
    /// layout, inputs, run inventory and each completed result are checked against it. Finally both
    /// manifests are re-hashed to detect changes made during the checks.
    /// </summary>
    static async Task<BacktestCampaignDraftInspection> InspectCoreAsync(string root, CancellationToken token)
    {
        // Passing root as both arguments checks only that the root itself is a directory and not a
        // link.
        RequirePlain(root, root, true);
        var metadataPath = Path.Combine(root, ManifestName);
        RequirePlain(root, metadataPath, false);
        // This length check is a quick early rejection. The read below is bounded separately
        // because the file can grow after this point.
        if (new FileInfo(metadataPath).Length > MaximumManifestBytes)
            throw new InvalidDataException("Draft manifest exceeds 4 MiB.");
        byte[] bytes;
        {
            await using var input = File.OpenRead(metadataPath);
            // The buffer is one byte larger than the cap, so a file that grew is caught: reading
            // 4,194,305 bytes leaves size > MaximumManifestBytes.
            var buffer = new byte[MaximumManifestBytes + 1];
            var size = 0;
            while (size < buffer.Length)
            {
                var read = await input.ReadAsync(buffer.AsMemory(size), token).ConfigureAwait(false);
                if (read == 0) break;
                size += read;
            }
            if (size > MaximumManifestBytes) throw new InvalidDataException("Draft manifest exceeds 4 MiB.");
            bytes = buffer[..size];
        }
        // Hashing the same bytes that are parsed ties ManifestSha256 to the content that was
        // actually validated.
        var hash = Convert.ToHexString(SHA256.HashData(bytes));
        BacktestCampaignDraft draft;
        using (var json = JsonDocument.Parse(bytes))
        {
            // Duplicate property names are rejected on the parsed document before it is bound to
            // the draft type.
            BacktestCampaignStore.RejectDuplicates(json.RootElement);
            draft = JsonSerializer.Deserialize<BacktestCampaignDraft>(json, JsonOptions)
                ?? throw new InvalidDataException("Missing draft manifest.");
        }
        if (draft.SchemaVersion != 1 || draft.CampaignId == Guid.Empty || draft.CreatedUtc == default
            || string.IsNullOrWhiteSpace(draft.ProductVersion) || !ValidHash(draft.RuntimeSha256)
            || !ValidHash(draft.InputsManifestSha256) || draft.Definition == null || draft.RunIds == null)
            throw new InvalidDataException("Unsupported or incomplete campaign draft.");
        // The stored definition must already be in captured form. A hand-edited value that Capture
        // would change serializes differently and is rejected.
        var definition = BacktestCampaignValidation.Capture(draft.Definition);
        // There must be one non-empty, distinct run id per case.
        if (!Same(definition, draft.Definition) || draft.RunIds.Count != definition.Cases.Count
            || draft.RunIds.Any(id => id == Guid.Empty) || draft.RunIds.Distinct().Count() != draft.RunIds.Count)
            throw new InvalidDataException("Draft cases, normalized configuration and run identities disagree.");
        // The root must hold exactly these four entries, compared as ordinally sorted name lists.
        // Any extra or missing entry fails.
        if (!Directory.EnumerateFileSystemEntries(root).Select(Path.GetFileName).ToArray()
            .Order(StringComparer.Ordinal).SequenceEqual(new[] { LeaseName, ManifestName, "inputs", "runs" }
                .Order(StringComparer.Ordinal)))
            throw new InvalidDataException("Unexpected or missing draft entries.");
        RequirePlain(root, Path.Combine(root, "inputs"), true);
        RequirePlain(root, Path.Combine(root, "runs"), true);
        var inputManifest = Path.Combine(root, "inputs", "dornera-recordings.json");
        RequirePlain(root, inputManifest, false);
        // The inputs manifest must still hash to the value recorded at preparation.
        if (await HashAsync(inputManifest, token).ConfigureAwait(false) != draft.InputsManifestSha256)
            throw new InvalidDataException("Draft inputs changed.");
        var inputs = await new RecordingCopyStore().InspectAsync(Path.Combine(root, "inputs"), token)
            .ConfigureAwait(false);
        // Recording order must match the copy manifest's file order. The copy is created after
        // CreatedUtc is taken, so an earlier copy timestamp is invalid.
        if (!definition.Recordings.SequenceEqual(inputs.Manifest.Files.Select(f => "inputs/" + f.Name))
            || inputs.Manifest.ProductVersion != draft.ProductVersion
            || inputs.Manifest.CreatedUtc < draft.CreatedUtc
            || !Same(definition.InitialDefinitions, inputs.Manifest.InitialDefinitions))
            throw new InvalidDataException("Draft context differs from its captured inputs.");
        // Partial ".pending-" run folders are counted, not rejected, and the count is reported as
        // interrupted work.
        var interrupted = ValidateRunInventory(root, draft.RunIds, token);
        var library = new BacktestRunLibrary(Path.Combine(root, "runs"));
        var listing = await library.ListAsync(token).ConfigureAwait(false);
        if (listing.Issues.Count > 0)
            throw new InvalidDataException("A saved draft case is incomplete or unreadable: " + string.Join(" ", listing.Issues));
        var count = listing.Runs.Count;
        // Sorted saved ids must equal the sorted first count run ids. With ids [a, b, c] and two
        // saved runs, {a, b} passes and {a, c} fails, which lets resume start at index count.
        if (!listing.Runs.Select(r => r.RunId).Order().SequenceEqual(draft.RunIds.Take(count).Order()))
            throw new InvalidDataException("Completed draft cases must form the declared execution prefix.");
        var completed = new List<BacktestRunSummary>();
        for (var index = 0; index < count; index++)
        {
            var summary = listing.Runs.Single(r => r.RunId == draft.RunIds[index]);
            await using var stream = await library.OpenVerifiedResultAsync(summary, token).ConfigureAwait(false);
            var document = await JsonSerializer.DeserializeAsync<BacktestRunDocument>(stream, JsonOptions, token)
                .ConfigureAwait(false) ?? throw new InvalidDataException("Missing completed draft result.");
            // Each result must match its case by position: label equals the case name, plus
            // configuration, initial definitions, session plan and a summary recomputed from the
            // document.
            if (document.Result?.Configuration == null || document.Result.Study == null || document.Recording == null
                || document.InitialDefinitions == null || document.RunId != summary.RunId
                || document.ProductVersion != draft.ProductVersion || document.Label != definition.Cases[index].Name
                || document.CreatedAtUtc < draft.CreatedUtc || !Same(document.Result.Configuration, definition.Cases[index].Configuration)
                || !Same(document.InitialDefinitions, definition.InitialDefinitions)
                || !Same(document.SessionPlan, definition.SessionPlan)
                || !Same(BacktestRunComparison.Summarize(document, summary.ResultSha256), summary))
                throw new InvalidDataException("Saved case disagrees with the frozen draft.");
            BacktestCampaignStore.ValidateRunInputs(document, inputs);
            completed.Add(summary);
        }
        // Because these are re-hashed after verification, a change during the checks raises
        // IOException instead of being reported as valid.
        if (await HashAsync(metadataPath, token).ConfigureAwait(false) != hash
            || await HashAsync(inputManifest, token).ConfigureAwait(false) != draft.InputsManifestSha256)
            throw new IOException("Draft changed during verification.");
        return new BacktestCampaignDraftInspection(root, hash, draft, inputs, completed, interrupted);
    }

    /// <summary>
    /// At most 1024 entries are allowed. Each must be a link-free directory named either
    /// ".pending-" plus an N-format guid, or an N-format listed run id. It may contain only
    /// result.json and summary.json.
    /// </summary>
    static int ValidateRunInventory(string root, IReadOnlyList<Guid> ids, CancellationToken token)
    {
        var pending = 0;
        var entries = 0;
        foreach (var run in Directory.EnumerateFileSystemEntries(Path.Combine(root, "runs")))
        {
            token.ThrowIfCancellationRequested();
            if (++entries > 1024) throw new InvalidDataException("Too many draft run entries.");
            RequirePlain(root, run, true);
            var name = Path.GetFileName(run);
            // name[9..] skips the nine characters of ".pending-", so ".pending-" followed by 32
            // hex digits counts as partial.
            var partial = name.StartsWith(".pending-", StringComparison.Ordinal)
                && Guid.TryParseExact(name[9..], "N", out _);
            if (!partial && (!Guid.TryParseExact(name, "N", out var id) || !ids.Contains(id)))
                throw new InvalidDataException("Unlisted draft run.");
            var files = new List<string>();
            foreach (var file in Directory.EnumerateFileSystemEntries(run))
            {
                RequirePlain(root, file, false);
                var fileName = Path.GetFileName(file);
                if (fileName != "result.json" && fileName != "summary.json")
                    throw new InvalidDataException("Unexpected draft run member.");
                files.Add(fileName);
            }
            // Partial folders may hold any subset of the two files. A published run folder must
            // hold both.
            if (partial) pending++;
            else if (files.Count != 2) throw new InvalidDataException("Published draft run is incomplete.");
        }
        return pending;
    }

    /// <summary>
    /// This requires every case to be complete. It copies the inputs manifest, each recording and
    /// each run's result and summary into a staging directory, verifies every copy against its
    /// expected hash, adds the campaign manifest and reads the whole campaign back before moving it
    /// into place.
    /// </summary>
    static async Task<BacktestCampaignInspection> PublishAsync(BacktestCampaignDraftInspection value,
        string destination, CancellationToken token)
    {
        if (value.CompletedRuns.Count != value.Draft.Definition.Cases.Count)
            throw new InvalidOperationException("Complete every case before publication.");
        RequireNew(destination);
        var parent = Path.GetDirectoryName(destination)!;
        if (!Directory.Exists(parent)) throw new DirectoryNotFoundException(parent);
        var pending = Path.Combine(parent, ".dornera-campaign-" + Guid.NewGuid().ToString("N"));
        PrivateDirectory(pending);
        try
        {
            var files = new List<(string Name, string Hash)>
            {
                ("inputs/dornera-recordings.json", value.Draft.InputsManifestSha256)
            };
            files.AddRange(value.Inputs.Manifest.Files.Select(f => ("inputs/" + f.Name, f.Sha256)));
            var entries = new List<BacktestCampaignRun>();
            foreach (var run in value.CompletedRuns)
            {
                var prefix = "runs/" + run.RunId.ToString("N") + "/";
                // Summary hashes are computed here and written into the campaign entries,
                // alongside the result hashes already known from the summaries.
                var summaryHash = await HashAsync(Path.Combine(value.Directory, prefix, "summary.json"), token)
                    .ConfigureAwait(false);
                entries.Add(new BacktestCampaignRun(run.Label, run.RunId, run.ResultSha256, summaryHash));
                files.Add((prefix + "result.json", run.ResultSha256));
                files.Add((prefix + "summary.json", summaryHash));
            }
            foreach (var file in files)
            {
                token.ThrowIfCancellationRequested();
                var source = Path.Combine(value.Directory, file.Name);
                RequirePlain(value.Directory, source, false);
                var target = Path.Combine(pending, file.Name);
                // Creates intermediate folders such as inputs/ and runs/<id>/ with private
                // permissions. Creating a folder that already exists does nothing.
                PrivateDirectory(Path.GetDirectoryName(target)!);
                await using (var input = File.OpenRead(source))
                await using (var output = new FileStream(target, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    await input.CopyToAsync(output, token).ConfigureAwait(false);
                    await output.FlushAsync(token).ConfigureAwait(false);
                    // FlushAsync empties the stream buffer, and Flush(true) also asks the OS to
                    // write the data to disk before the hash check.
                    output.Flush(true);
                }
                // Comparing each copy against the expected hash catches a source that changed
                // between listing and copying.
                if (await HashAsync(target, token).ConfigureAwait(false) != file.Hash)
                    throw new IOException("Draft file changed while publishing: " + file.Name);
            }
            var manifest = new BacktestCampaignManifest(1, value.Draft.CampaignId, value.Draft.ProductVersion,
                value.Draft.CreatedUtc, DateTimeOffset.UtcNow, value.Draft.InputsManifestSha256,
                value.Draft.Definition, entries);
            await WriteJsonAsync(Path.Combine(pending, "dornera-campaign.json"), manifest, token).ConfigureAwait(false);
            // The staged campaign must pass the campaign store's own inspection before it may
            // become the destination.
            var verified = await new BacktestCampaignStore().InspectAsync(pending, token).ConfigureAwait(false);
            if (await HashAsync(Path.Combine(value.Directory, ManifestName), token).ConfigureAwait(false)
                != value.ManifestSha256)
                throw new IOException("Draft changed before publication.");
            RequireNew(destination);
            token.ThrowIfCancellationRequested();
            Directory.Move(pending, destination);
            // The verified result describes the staging paths, so the directory and input paths
            // are rewritten to the destination.
            return verified with
            {
                Directory = destination,
                Inputs = Rebase(value, destination).Inputs
            };
        }
        finally
        {
            if (Directory.Exists(pending)) Directory.Delete(pending, true);
        }
    }

    /// <summary>
    /// The existing campaign must match on id, version, inputs hash and definition, and hold the
    /// same runs with the same result hashes in the same order.
    /// </summary>
    static async Task<BacktestCampaignInspection> ExistingAsync(string destination,
        BacktestCampaignDraftInspection draft, CancellationToken token)
    {
        var existing = await new BacktestCampaignStore().InspectAsync(destination, token).ConfigureAwait(false);
        if (existing.Manifest.CampaignId != draft.Draft.CampaignId
            || existing.Manifest.ProductVersion != draft.Draft.ProductVersion
            || existing.Manifest.InputsManifestSha256 != draft.Draft.InputsManifestSha256
            || !Same(existing.Manifest.Definition, draft.Draft.Definition)
            || !existing.Runs.Select(r => (r.RunId, r.ResultSha256)).SequenceEqual(
                draft.CompletedRuns.Select(r => (r.RunId, r.ResultSha256))))
            throw new IOException("Destination contains another campaign. Existing data was kept.");
        return existing;
    }

    /// <summary>
    /// The lease must be a plain, empty file. FileShare.None makes the open fail while any other
    /// handle is open. The caller owns the returned stream, and disposing it releases the lease.
    /// </summary>
    static FileStream Acquire(string root)
    {
        var path = Path.Combine(root, LeaseName);
        RequirePlain(root, path, false);
        if (new FileInfo(path).Length != 0) throw new InvalidDataException("Invalid draft lease file.");
        try
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
        }
        catch (IOException exception)
        {
            throw new IOException("This draft is in use by another operation. Wait for it to finish before resuming.", exception);
        }
    }

    /// <summary>
    /// Hashes a fixed tag, the framework description and name:hash for each of the three
    /// assemblies, joined by newlines. A change to any of these files or to the framework produces
    /// a different value.
    /// </summary>
    static async Task<string> RuntimeHashAsync(CancellationToken token)
    {
        var hashes = new List<string> { "DorneRa-campaign-draft-runtime-v1", RuntimeInformation.FrameworkDescription };
        foreach (var assembly in new[] { typeof(BacktestCampaignDraftStore).Assembly,
            typeof(ReplaySession).Assembly, typeof(ReplaySnapshot).Assembly })
            hashes.Add(assembly.GetName().Name + ":" + await HashAsync(assembly.Location, token).ConfigureAwait(false));
        return Convert.ToHexString(SHA256.HashData(
            Encoding.UTF8.GetBytes(string.Join("\n", hashes))));
    }

    /// <summary>
    /// CreateNew never overwrites an existing file. The size cap matches the read cap, so anything
    /// written here can be inspected later.
    /// </summary>
    static async Task WriteJsonAsync<T>(string path, T value, CancellationToken token)
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(value, JsonOptions);
        if (bytes.Length > MaximumManifestBytes)
            throw new InvalidDataException("Draft/campaign manifest exceeds 4 MiB.");
        await using var output = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None);
        await output.WriteAsync(bytes, token).ConfigureAwait(false);
        await output.FlushAsync(token).ConfigureAwait(false);
        output.Flush(true);
    }

    /// <summary>
    /// Works recursively: a descriptor with parts maps each part, and a leaf keeps only its file
    /// name, so "/x/draft/inputs/a.rec" becomes "inputs/a.rec".
    /// </summary>
    static ReplayArchiveDescriptor RelativePaths(ReplayArchiveDescriptor part) =>
        part.Parts.Count > 0
            ? part with { Parts = part.Parts.Select(RelativePaths).ToArray() }
            : part with { Path = "inputs/" + Path.GetFileName(part.Path) };

    /// <summary>
    /// Keeps file names and moves every input path under the new root's inputs folder.
    /// </summary>
    static BacktestCampaignDraftInspection Rebase(BacktestCampaignDraftInspection value, string root) =>
        value with
        {
            Directory = root,
            Inputs = value.Inputs with
            {
                Directory = Path.Combine(root, "inputs"),
                Recordings = value.Inputs.Recordings.Select(r => r with
                {
                    Path = Path.Combine(root, "inputs", Path.GetFileName(r.Path))
                }).ToArray()
            }
        };

    static async Task<string> HashAsync(string path, CancellationToken token)
    {
        await using var input = File.OpenRead(path);
        return Convert.ToHexString(await SHA256.HashDataAsync(input, token).ConfigureAwait(false));
    }

    /// <summary>
    /// Compares values structurally as JSON text using the store's options. This is the equality
    /// used for definitions, configurations and summaries throughout.
    /// </summary>
    static bool Same<T>(T a, T b) => JsonSerializer.Serialize(a, JsonOptions) == JsonSerializer.Serialize(b, JsonOptions);

    /// <summary>
    /// Accepts exactly 64 hex characters, the length of a 32-byte SHA-256 digest in hex.
    /// </summary>
    static bool ValidHash(string value) => value is { Length: 64 } && value.All(Uri.IsHexDigit);

    /// <summary>
    /// The LinkTarget test also treats a dangling symbolic link as existing, so a broken link at
    /// the destination blocks the write as well.
    /// </summary>
    static bool Exists(string path) => Directory.Exists(path) || File.Exists(path) || new FileInfo(path).LinkTarget != null;

    static void RequireNew(string path)
    {
        if (Exists(path)) throw new IOException("Choose a new directory; existing data is never replaced.");
    }

    static void ValidateDestination(string destination, IEnumerable<string> sources)
    {
        RequireNew(destination);
        foreach (var source in sources)
            AtomicFileExport.ValidateOutsideDirectory(destination, Path.GetDirectoryName(source)!);
    }

    /// <summary>
    /// On Unix the directory is created with owner-only read, write and execute permissions. On
    /// Windows it is created without explicit permissions.
    /// </summary>
    static void PrivateDirectory(string path)
    {
        if (OperatingSystem.IsWindows()) Directory.CreateDirectory(path);
        else Directory.CreateDirectory(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    /// <summary>
    /// Checks the entry type, then walks up from path to root and rejects any reparse point on the
    /// way, including root itself. Reaching the top of the filesystem without an exact string match
    /// to root throws.
    /// </summary>
    static void RequirePlain(string root, string path, bool directory)
    {
        if (((File.GetAttributes(path) & FileAttributes.Directory) != 0) != directory)
            throw new InvalidDataException("Unexpected draft entry type.");
        for (var current = path; ; current = Path.GetDirectoryName(current)
             ?? throw new InvalidDataException("Draft path escapes its root."))
        {
            if ((File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0)
                throw new InvalidDataException("Draft links are not supported.");
            if (current == root) break;
        }
    }
}
