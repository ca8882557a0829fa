/*
 * Lists the direct children of a backup parent folder, verifies backups, and marks older ones as
 * deletion candidates under a keep-newest count and a minimum age. Deletion and recovery take a
 * lock file, rescan at the preview's own timestamp, and refuse to act if anything differs or the
 * preview is over 30 minutes old. A deletion writes a receipt into a new pending directory, moves
 * the backup inside it, removes only hash-checked listed files, then renames the directory to a
 * completed tombstone. A leftover pending directory is cross-checked by the recovery inspection,
 * and RecoverAsync restores, finishes or records it, then renames it to a resolved tombstone.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using TALRIVO.Application;

namespace TALRIVO.Persistence;

/// <summary>
/// Lists, verifies and deletes old workstation backups in a backup parent folder, and inspects and recovers
/// interrupted deletions. Scanning is read-only; only entries that verify can become deletion candidates.
/// </summary>
/// <remarks>
/// Initializes a new instance.
/// </remarks>
/// <param name="activeDirectory">Directory of the active workstation data (required). A backup parent may neither
/// be, contain nor lie inside it.</param>
/// <param name="utcNow">Clock; defaults to <see cref="DateTimeOffset.UtcNow"/>.</param>
/// <param name="protectedDirectories">Additional directories (e.g. the user's selected export folder elsewhere on
/// the device) which may never be deleted as backups, even if they look like one.</param>
public sealed class WorkstationBackupRetention(string activeDirectory, Func<DateTimeOffset>? utcNow = null, IReadOnlyList<string>? protectedDirectories = null)
{
    // Entry prefix for a deletion that was still in progress when the application ended.
    private const string PendingPrefix = ".dornera-retention-";
    // Tombstone of a completed deletion: the metadata of the receipt at its head, otherwise only technical remnants.
    private const string CompletedPrefix = ".dornera-retention-done-";
    // Tombstone of a completed recovery decision.
    private const string ResolvedPrefix = ".dornera-retention-resolved-";
    /// <summary>
    /// Lock file that AcquireLease creates in the backup parent and never deletes; ScanAsync skips
    /// it by name, so it never appears as an entry.
    /// </summary>
    private const string LockName = ".dornera-retention.lock";

    /// <summary>
    /// Every time check reads this clock, so an injected clock fixes both preview timestamps and
    /// the 30-minute expiry checks.
    /// </summary>
    private readonly Func<DateTimeOffset> _now = utcNow ?? (() => DateTimeOffset.UtcNow);
    /// <summary>
    /// Verifies a backup folder; its InspectAsync result supplies the manifest hash, the manifest
    /// file list and the recording counts used below.
    /// </summary>
    private readonly WorkstationBundleStore _bundles = new();
    /// <summary>
    /// Resolved once at construction. Any backup or recovery directory that equals, contains or
    /// lies inside one of these paths is kept and offered no action.
    /// </summary>
    private readonly string[] _protected = [.. (protectedDirectories ?? []).Select(p => AtomicFileExport.ResolvePath(p))];

    /// <summary>Whether a direct child is the receipt-backed recovery space for one interrupted deletion.</summary>
    public static bool IsInterruptedDirectoryName(string name) =>
        name.StartsWith(PendingPrefix, StringComparison.Ordinal) &&
        Guid.TryParseExact(name[PendingPrefix.Length..], "N", out _);

    /// <summary>Inspects only the selected interrupted retention directory. The source remains untouched; callers must
    /// scan the backup window again only AFTER a successful non-destructive recovery action.</summary>
    public Task<BackupRecoveryPreview> InspectRecoveryAsync(string directory, CancellationToken token = default) =>
        Task.Run(async () => (await InspectRecoveryCore(directory, _now(), token)).Preview, token);

    /// <summary>
    /// Shared by InspectRecoveryAsync and RecoverAsync. The time is passed in so RecoverAsync can
    /// repeat the inspection at the preview's creation time and obtain an identical fingerprint
    /// when nothing on disk has changed.
    /// </summary>
    private async Task<RecoveryInspection> InspectRecoveryCore(string directory, DateTimeOffset at, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        string full = Path.GetFullPath(directory);
        // The interrupted directory's parent must itself pass the backup-parent checks, so a
        // directory outside a valid backup parent is rejected before any file is read.
        string parent = ValidateParent(Path.GetDirectoryName(full)!);
        string name = Path.GetFileName(full);
        if (!IsInterruptedDirectoryName(name))
            throw new InvalidDataException("Select an interrupted retention directory with its original operation identifier.");
        // Rebuilt from the resolved parent and the bare name, so later checks and the returned
        // preview use the resolved parent.
        string root = Path.Combine(parent, name);
        RequirePlain(root);
        string id = name[PendingPrefix.Length..];
        // receipt.json is required; ReadRecoveryJson rejects it if it is missing, linked, under 2
        // bytes or over 16,000,000 bytes.
        byte[] receiptBytes = await ReadRecoveryJson(Path.Combine(root, "receipt.json"), token);
        RetentionReceipt receipt = JsonSerializer.Deserialize<RetentionReceipt>(receiptBytes) ?? throw new InvalidDataException("Missing retention receipt.");
        ValidateRecoveryReceipt(receipt);
        // Tracks the latest time recorded in any journal file; the clock check later disables
        // every action while the current time is earlier than it.
        DateTimeOffset latestReceiptUtc = receipt.StartedUtc;
        var preparationDirectories = new List<string>();
        var preparations = new List<BackupRecoveryFile>();
        // Entries are visited in ordinal order, so the preparation lists, and therefore the
        // fingerprint, are identical on every inspection of an unchanged directory.
        foreach (string entry in Directory.EnumerateFileSystemEntries(root).Order(StringComparer.Ordinal))
        {
            RequirePlain(entry);
            string local = Path.GetFileName(entry);
            // A preparation folder has the export prefix plus a GUID in N format and must be a
            // directory; anything else with that prefix falls through to the allow-list check and
            // fails.
            if (local.StartsWith(".dornera-export-", StringComparison.Ordinal) &&
                Guid.TryParseExact(local[".dornera-export-".Length..], "N", out _) && Directory.Exists(entry))
            {
                // At most 100 preparation folders are accepted; the hundred-and-first stops the
                // inspection.
                if (preparationDirectories.Count >= 100)
                    throw new InvalidDataException("Too many interrupted receipt preparations; inspect them manually.");
                preparationDirectories.Add(local);
                foreach (string child in Directory.EnumerateFileSystemEntries(entry))
                {
                    RequirePlain(child);
                    // Mutation safeguards are valid only for an unpublished staged receipt. Any other file is unknown
                    // work from another application or user, so the whole recovery must be retained for inspection.
                    if (Path.GetFileName(child) != "complete.json" || Directory.Exists(child))
                        throw new InvalidDataException("Unlisted receipt preparation file; kept: " + child);
                    // An empty complete.json is accepted here; its size and hash still enter the
                    // fingerprint.
                    byte[] bytes = await ReadRecoveryJson(child, token, true);
                    preparations.Add(new BackupRecoveryFile(local + "/complete.json", bytes.LongLength, Digest(bytes), true));
                }
                continue;
            }
            // Besides preparation folders, only a bundle directory and the four named journal
            // files may exist; any other entry, including a directory carrying a journal file's
            // name, stops inspection and leaves everything in place.
            bool allowlisted = local == "bundle" ? Directory.Exists(entry) :
                local is "receipt.json" or "completed.json" or "restore.json" or "recovery.json" && !Directory.Exists(entry);
            if (!allowlisted)
                throw new InvalidDataException("Unlisted recovery entry; kept: " + entry);
        }

        // The restore destination is derived from the operation identifier alone, so a target path
        // is never taken from the journal.
        string targetName = "DorneRa-recovered-" + id;
        string target = Path.Combine(parent, targetName);
        string staged = Path.Combine(root, "bundle");
        string requestFile = Path.Combine(root, "restore.json");
        byte[]? requestBytes = await OptionalRecoveryJson(requestFile, token);
        // Names/hashes persisted in the journal may be hostile after metadata corruption: do not even look at
        // PROPOSED restore destinations unless the request belongs to this exact deletion.
        if (requestBytes != null)
        {
            // A restore request counts only if it names exactly this target, carries the receipt's
            // manifest hash and was written no earlier than the deletion started.
            RestoreRequest request = JsonSerializer.Deserialize<RestoreRequest>(requestBytes) ?? throw new InvalidDataException("Invalid restore request.");
            if (request.SchemaVersion != 1 || request.TargetName != targetName || request.ManifestSha256 != receipt.Entry.ManifestSha256 ||
                request.RequestedUtc < receipt.StartedUtc)
                throw new InvalidDataException("Restore request differs from the verified receipt.");
            if (request.RequestedUtc > latestReceiptUtc) latestReceiptUtc = request.RequestedUtc;
        }
        string completeFile = Path.Combine(root, "completed.json");
        byte[]? completeBytes = await OptionalRecoveryJson(completeFile, token);
        if (completeBytes != null)
        {
            // A completion receipt must repeat the entry's name, manifest hash and byte total from
            // the retention receipt and be dated no earlier than its start.
            CompletionReceipt receipt2 = JsonSerializer.Deserialize<CompletionReceipt>(completeBytes) ?? throw new InvalidDataException("Invalid completion receipt.");
            if (receipt2.SchemaVersion != 1 || receipt2.Name != receipt.Entry.Name || receipt2.ManifestSha256 != receipt.Entry.ManifestSha256 ||
                receipt2.Bytes != receipt.Entry.Bytes || receipt2.CompletedUtc < receipt.StartedUtc)
                throw new InvalidDataException("Completion differs from the original retention receipt.");
            if (receipt2.CompletedUtc > latestReceiptUtc) latestReceiptUtc = receipt2.CompletedUtc;
        }
        var directories = new List<string>();
        var files = new List<BackupRecoveryFile>();
        if (Directory.Exists(staged))
        {
            // The receipt allows up to 20,000 payload files plus the manifest, 20,001 names in
            // all; taking 20,002 from the lazy walk detects an excess without enumerating
            // everything. The walk also fills directories as a side effect.
            string[] actualNames = WalkRecovery(staged, directories).Take(20_002).ToArray();
            if (actualNames.Length > 20_001) throw new InvalidDataException("Too many files in interrupted copy.");
            var actual = actualNames.ToHashSet(StringComparer.Ordinal);
            // The manifest is expected beside the payload files because DeleteAsync removes it
            // last.
            var expected = receipt.Files.Select(static f => f.Name).Append("dornera-workstation.json").ToHashSet(StringComparer.Ordinal);
            if (actual.Except(expected, StringComparer.Ordinal).Any())
                throw new InvalidDataException("Unlisted files remain in the interrupted copy. No recovery mutation is allowed.");
            // Deletion removes the payload files in receipt order and the manifest last.
            bool presentSeen = false;
            foreach (var file in receipt.Files)
            {
                bool present = actual.Contains(file.Name);
                if (!present && presentSeen)
                    throw new InvalidDataException("Missing files are not a prefix of the recorded deletion order. Inspect the copy manually.");
                presentSeen |= present;
                if (present)
                    await VerifyRecoveryFile(Path.Combine(staged, file.Name), file.Sha256, file.Bytes, token);
                files.Add(new BackupRecoveryFile(file.Name, file.Bytes, file.Sha256, present));
            }
            if (actual.Contains("dornera-workstation.json"))
            {
                byte[] manifest = await ReadRecoveryJson(Path.Combine(staged, "dornera-workstation.json"), token);
                if (Digest(manifest) != receipt.Entry.ManifestSha256)
                    throw new InvalidDataException("Staged manifest changed since the deletion was claimed.");
                var value = JsonSerializer.Deserialize<WorkstationBundleManifest>(manifest) ?? throw new InvalidDataException("Missing staged manifest.");
                // The staged manifest must parse, match the receipt's completion time and file
                // list exactly (compared through their JSON serialization), and make up the
                // receipt's byte total as payload sum plus manifest length, the same sum ScanAsync
                // computes.
                if (!WorkstationBundleStore.IsSupportedSchema(value.SchemaVersion) || string.IsNullOrWhiteSpace(value.ProductVersion) ||
                    value.CompletedUtc != receipt.Entry.CompletedUtc || value.StartedUtc == default || value.StartedUtc > value.CompletedUtc ||
                    JsonSerializer.Serialize(value.Files) != JsonSerializer.Serialize(receipt.Files) ||
                    checked(receipt.Files.Sum(static f => f.Bytes) + manifest.LongLength) != receipt.Entry.Bytes)
                    throw new InvalidDataException("Staged manifest and deletion receipt disagree.");
                files.Add(new BackupRecoveryFile("dornera-workstation.json", manifest.LongLength, receipt.Entry.ManifestSha256, true));
            }
            else
            {
                // A missing manifest is consistent only when every payload file is gone too,
                // because the manifest is deleted last.
                if (files.Any(static f => f.Present))
                    throw new InvalidDataException("The manifest is missing while payload files remain. No deletion is allowed.");
                // The manifest size is derived from the receipt as entry bytes minus payload
                // bytes, which ValidateRecoveryReceipt keeps positive. Example: an entry of 1,500
                // bytes with 1,200 payload bytes gives a 300-byte manifest.
                files.Add(new BackupRecoveryFile("dornera-workstation.json",
                    receipt.Entry.Bytes - receipt.Files.Sum(static f => f.Bytes), receipt.Entry.ManifestSha256, false));
            }
        }
        else
        {
            // Without a bundle directory every file is reported absent, with the same manifest
            // size derivation.
            files.AddRange(receipt.Files.Select(f => new BackupRecoveryFile(f.Name, f.Bytes, f.Sha256, false)));
            files.Add(new BackupRecoveryFile("dornera-workstation.json",
                receipt.Entry.Bytes - receipt.Files.Sum(static f => f.Bytes), receipt.Entry.ManifestSha256, false));
        }

        // The manifest entry is part of files, so Intact means every payload file and the manifest
        // remain, Partial means some do, and NoStagedFiles means none do.
        BackupRecoveryState state = files.All(static f => f.Present) ? BackupRecoveryState.Intact
            : files.Any(static f => f.Present) ? BackupRecoveryState.Partial
            : BackupRecoveryState.NoStagedFiles;
        if (state == BackupRecoveryState.Intact)
        {
            // An intact copy must also pass the bundle store's inspection and hash to the
            // receipt's manifest, or the inspection fails.
            var copy = await _bundles.InspectAsync(staged, token);
            if (copy.ManifestSha256 != receipt.Entry.ManifestSha256)
                throw new IOException("The complete staged copy changed during inspection.");
        }

        // LinkTarget also catches a dangling link, which neither File.Exists nor Directory.Exists
        // reports.
        bool targetExists = File.Exists(target) || Directory.Exists(target) || new FileInfo(target).LinkTarget != null;
        string? restoredHash = null;
        // A restore request with an existing target means the bundle was already moved out; that
        // is accepted only when nothing remains staged and the target verifies against the
        // receipt's manifest hash.
        if (requestBytes != null && targetExists)
        {
            if (state != BackupRecoveryState.NoStagedFiles)
                throw new InvalidDataException("Both the restore target and staged files exist. Resolve the ambiguity before recovery.");
            RequirePlain(target);
            var restored = await _bundles.InspectAsync(target, token);
            if (restored.ManifestSha256 != receipt.Entry.ManifestSha256)
                throw new InvalidDataException("Restore target differs from the expected complete copy.");
            state = BackupRecoveryState.RestoredCopyVerified;
            restoredHash = restored.ManifestSha256;
        }
        // After a completed deletion nothing may remain staged or be restored.
        if (completeBytes != null && state != BackupRecoveryState.NoStagedFiles)
            throw new InvalidDataException("A deletion completion receipt cannot coexist with staged or restored files.");

        // A recovery receipt from an earlier RecoverAsync run must agree with the disk: a verified
        // restore requires its target name and forbids FinishDeletion, while any other state
        // requires nothing staged, no restored name and no RestoreCopy action.
        byte[]? recoveryBytes = await OptionalRecoveryJson(Path.Combine(root, "recovery.json"), token);
        if (recoveryBytes != null)
        {
            RecoveryReceipt done = JsonSerializer.Deserialize<RecoveryReceipt>(recoveryBytes) ?? throw new InvalidDataException("Invalid recovery completion.");
            if (done.SchemaVersion != 1 || !Enum.IsDefined(done.Action) || done.CompletedUtc < receipt.StartedUtc ||
                done.ManifestSha256 != receipt.Entry.ManifestSha256 ||
                (state == BackupRecoveryState.RestoredCopyVerified ? done.RestoredName != targetName || done.Action == BackupRecoveryAction.FinishDeletion :
                 state != BackupRecoveryState.NoStagedFiles || done.RestoredName != null || done.Action == BackupRecoveryAction.RestoreCopy))
                throw new InvalidDataException("Recovery completion differs from the files actually present.");
            if (done.CompletedUtc > latestReceiptUtc) latestReceiptUtc = done.CompletedUtc;
        }

        // Contextual preview of the original backup window; its paths are never a recovery authority.
        var scan = await ScanAsync(parent, receipt.Policy, at, token);
        // Newer copies are verified entries in the same parent completed after the deleted entry
        // and not after the inspection time; comparing their count with the original KeepNewest
        // means finishing a deletion still leaves that many newer copies.
        var newer = scan.Entries.Where(e => e.ManifestSha256 is not null && e.CompletedUtc <= at && e.CompletedUtc > receipt.Entry.CompletedUtc).ToArray();
        // Overlap is tested both ways, so a protected path equal to, inside or containing the
        // recovery directory disables every action.
        bool locked = _protected.Any(p => Within(root, p) || Within(p, root));
        bool clockOk = at >= latestReceiptUtc;
        // Example: with MinimumAgeDays 30, a completion 31 days before the inspection time passes;
        // a completion after that time fails.
        bool old = receipt.Entry.CompletedUtc <= at && at - receipt.Entry.CompletedUtc >=
            TimeSpan.FromDays(receipt.Policy.MinimumAgeDays);
        // FinishDeletion needs staged bytes left to remove, a correct clock, no protection, the
        // original minimum age and enough newer verified copies.
        bool canDelete = clockOk && !locked && state is BackupRecoveryState.Intact or BackupRecoveryState.Partial &&
            old && newer.Length >= receipt.Policy.KeepNewest;
        // RestoreCopy needs a complete verified copy and a free destination, so it never replaces
        // an existing entry.
        bool canRestore = clockOk && !locked && state == BackupRecoveryState.Intact && !targetExists;
        // Finalizing only records the observed state, so it is offered when nothing remains staged
        // or the restored copy has been verified.
        bool canFinalize = clockOk && !locked && state is BackupRecoveryState.NoStagedFiles or BackupRecoveryState.RestoredCopyVerified;
        string explanation =
            $"{newer.Length} newer verified copies; the original policy requires {receipt.Policy.KeepNewest}, with minimum age {receipt.Policy.MinimumAgeDays} days. " +
            (locked ? "This source is open in the backup window; mutations are disabled. " : "") +
            (clockOk ? "" : "The clock is earlier than a recorded operation. Correct it and inspect again before recovery. ") +
            (state == BackupRecoveryState.Partial ? "The remaining bytes match the receipt, but missing data cannot be restored from this directory. " : "") +
            (state == BackupRecoveryState.NoStagedFiles ? "No payload remains here. Finalizing records this observation; it does not infer where the missing data went. " : "") +
            (targetExists && state == BackupRecoveryState.Intact ? "The recovery destination already exists; it will not be replaced. " : "") +
            (preparationDirectories.Count == 0 ? "" :
                $"{preparationDirectories.Count} unpublished receipt preparation folders are retained with the resolved receipt, never interpreted as completed actions or deleted. ");
        // Hashes the journal files' digests together with every derived value, including the scan
        // entries and the action flags, so any change to the directory, the restore target or the
        // surrounding backup window yields a different fingerprint.
        string fingerprint = Digest(JsonSerializer.SerializeToUtf8Bytes(new {
            Receipt = Digest(receiptBytes),
            Request = requestBytes == null ? null : Digest(requestBytes),
            Complete = completeBytes == null ? null : Digest(completeBytes),
            Result = recoveryBytes == null ? null : Digest(recoveryBytes),
            Files = files, Directories = directories, Preparations = preparations, PreparationDirectories = preparationDirectories, State = state,
            TargetExists = targetExists, RestoredHash = restoredHash, Entries = scan.Entries,
            CanRestore = canRestore, CanDelete = canDelete, CanFinish = canFinalize }));
        // The receipt is read again at the end; a change during inspection invalidates the whole
        // result.
        if (Digest(await ReadRecoveryJson(Path.Combine(root, "receipt.json"), token)) != Digest(receiptBytes))
            throw new IOException("The receipt changed during inspection.");
        return new RecoveryInspection(new BackupRecoveryPreview(root, at, fingerprint, receipt.Entry.Name,
            receipt.Entry.ManifestSha256, target, state, files, canRestore, canDelete, canFinalize, explanation), receipt, id);
    }

    /// <summary>
    /// Field names match the anonymous object DeleteAsync serializes into receipt.json;
    /// JsonRequired turns a missing field into a deserialization error instead of a default value.
    /// </summary>
    private sealed record RetentionReceipt([property: JsonRequired] int SchemaVersion, [property: JsonRequired] string OriginalDirectory,
        [property: JsonRequired] DateTimeOffset PreviewUtc, [property: JsonRequired] BackupRetentionPolicy Policy,
        [property: JsonRequired] IReadOnlyList<string> SelectedNames, [property: JsonRequired] BackupRetentionEntry Entry,
        [property: JsonRequired] IReadOnlyList<WorkstationBundleFile> Files, [property: JsonRequired] DateTimeOffset StartedUtc);
    /// <summary>
    /// Written by RecoverAsync before it moves the staged copy, so a restore that stopped after the
    /// move can still be recognised and verified.
    /// </summary>
    private sealed record RestoreRequest([property: JsonRequired] int SchemaVersion, [property: JsonRequired] string TargetName,
        [property: JsonRequired] string ManifestSha256, [property: JsonRequired] DateTimeOffset RequestedUtc);
    /// <summary>
    /// Matches the anonymous object DeleteAsync writes to completed.json after removing all files.
    /// </summary>
    private sealed record CompletionReceipt([property: JsonRequired] int SchemaVersion, [property: JsonRequired] DateTimeOffset CompletedUtc,
        [property: JsonRequired] string Name, [property: JsonRequired] string ManifestSha256, [property: JsonRequired] long Bytes);
    /// <summary>
    /// Written by RecoverAsync before the final rename; RestoredName holds only the target's file
    /// name.
    /// </summary>
    private sealed record RecoveryReceipt([property: JsonRequired] int SchemaVersion, [property: JsonRequired] BackupRecoveryAction Action,
        [property: JsonRequired] DateTimeOffset CompletedUtc, [property: JsonRequired] string ManifestSha256,
        [property: JsonRequired] string? RestoredName);
    /// <summary>
    /// Keeps the receipt and operation identifier beside the preview so RecoverAsync can name the
    /// resolved tombstone after the same operation.
    /// </summary>
    private sealed record RecoveryInspection(BackupRecoveryPreview Preview, RetentionReceipt Receipt, string Id);

    /// <summary>
    /// Accepts only receipts within the limits DeleteAsync and ScanAsync produce: schema 1, a start
    /// no earlier than the preview, 1 to 10,000 kept copies and 1 to 36,500 days, a deletable entry
    /// with positive size and valid manifest hash, 1 to 10,000 distinct selected names including
    /// the entry, and 1 to 20,000 files.
    /// </summary>
    private static void ValidateRecoveryReceipt(RetentionReceipt receipt)
    {
        var e = receipt.Entry;
        if (receipt.SchemaVersion != 1 || string.IsNullOrWhiteSpace(receipt.OriginalDirectory) ||
            receipt.PreviewUtc == default || receipt.StartedUtc < receipt.PreviewUtc || receipt.Policy is null ||
            receipt.Policy.KeepNewest is < 1 or > 10_000 || receipt.Policy.MinimumAgeDays is < 1 or > 36_500 ||
            e is null || !e.CanDelete || e.CompletedUtc is null || e.Bytes <= 0 || e.ReplayEvents < 0 ||
            !RecoveryName(e.Name) || e.Name.StartsWith(".", StringComparison.Ordinal) || !ValidHash(e.ManifestSha256) ||
            receipt.SelectedNames is null || receipt.SelectedNames.Count is < 1 or > 10_000 ||
            receipt.SelectedNames.Any(static n => !RecoveryName(n)) ||
            receipt.SelectedNames.Distinct(StringComparer.OrdinalIgnoreCase).Count() != receipt.SelectedNames.Count ||
            !receipt.SelectedNames.Contains(e.Name, StringComparer.Ordinal) ||
            receipt.Files is null || receipt.Files.Count is < 1 or > 20_000)
            throw new InvalidDataException("Unsupported or incomplete retention receipt.");
        // File names must be unique ignoring case and may not be the manifest name, so no payload
        // entry can stand in for the manifest or collide with another on a case-insensitive file
        // system.
        HashSet<string> names = new(StringComparer.OrdinalIgnoreCase);
        foreach (WorkstationBundleFile file in receipt.Files)
            if (file is null || !RecoveryRelativePath(file.Name) || file.Name == "dornera-workstation.json" || !names.Add(file.Name) ||
                !ValidHash(file.Sha256) || file.Bytes < 0 || !Enum.IsDefined(file.Kind) ||
                !WorkstationBundleStore.ValidKindPath(file) || string.IsNullOrWhiteSpace(file.SourceName) ||
                file.AudioReferences is null || file.CapturedUtc == default || file.CapturedUtc > e.CompletedUtc)
                throw new InvalidDataException("Invalid file list in retention receipt.");
        // The payload sum must be strictly smaller than the entry total, so the derived manifest
        // size is at least one byte.
        if (receipt.Files.Sum(static f => f.Bytes) >= e.Bytes)
            throw new InvalidDataException("Retention receipt has no valid manifest size.");
    }

    /// <summary>
    /// Exactly 64 hexadecimal characters, the length of a SHA-256 digest in hex.
    /// </summary>
    private static bool ValidHash(string? hash) => hash?.Length == 64 && hash.All(Uri.IsHexDigit);
    /// <summary>
    /// A single path segment: not blank, not . or .., and free of slashes, backslashes, colons and
    /// control characters.
    /// </summary>
    private static bool RecoveryName(string? name) =>
        !string.IsNullOrWhiteSpace(name) && name != "." && name != ".." &&
        !name.Any(static c => c is '/' or '\\' or ':' || char.IsControl(c));
    /// <summary>
    /// Split on '/' only, so an empty segment fails: "a//b" or a trailing slash is rejected. The
    /// whole path is limited to 4,096 characters.
    /// </summary>
    private static bool RecoveryRelativePath(string? name) =>
        name is { Length: <= 4096 } && name.Split('/').All(RecoveryName);

    /// <summary>
    /// Uppercase hexadecimal SHA-256, the same form VerifyRecoveryFile and DeleteVerifiedFile
    /// compute.
    /// </summary>
    private static string Digest(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes));

    /// <summary>
    /// Reads a journal file into memory after the link check. The length is checked before reading
    /// and again while reading, because the file can grow in between; 2 bytes is the smallest JSON
    /// object, and allowEmpty lowers the minimum to zero.
    /// </summary>
    private static async Task<byte[]> ReadRecoveryJson(string path, CancellationToken token, bool allowEmpty = false)
    {
        RequirePlain(path);
        var info = new FileInfo(path);
        if (info.Length < (allowEmpty ? 0 : 2) || info.Length > 16_000_000)
            throw new InvalidDataException("Recovery JSON exceeds its size limits.");
        await using var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var output = new MemoryStream();
        byte[] buffer = new byte[65_536];
        int read;
        while ((read = await input.ReadAsync(buffer, token)) > 0)
        {
            if (output.Length + read > 16_000_000) throw new InvalidDataException("Recovery JSON grew beyond 16 MB.");
            await output.WriteAsync(buffer.AsMemory(0, read), token);
        }
        return output.ToArray();
    }

    /// <summary>
    /// Any entry at the path counts as present, including a directory or a dangling link, so such
    /// an entry reaches ReadRecoveryJson and fails there instead of being treated as absent.
    /// </summary>
    private static async Task<byte[]?> OptionalRecoveryJson(string path, CancellationToken token) =>
        File.Exists(path) || Directory.Exists(path) || new FileInfo(path).LinkTarget is not null ?
            await ReadRecoveryJson(path, token) : null;

    /// <summary>
    /// The length is compared first, so a file whose size already differs fails without being
    /// hashed.
    /// </summary>
    private static async Task VerifyRecoveryFile(string path, string hash, long length, CancellationToken token)
    {
        RequirePlain(path);
        await using var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        if (input.Length != length || Convert.ToHexString(await SHA256.HashDataAsync(input, token)) != hash)
            throw new InvalidDataException("Remaining file differs from the deletion receipt: " + path);
    }

    /// <summary>
    /// Lazily yields file paths relative to the staged root, joined with '/' to match receipt
    /// names, in ordinal order, and records every directory visited, the root as an empty string.
    /// Depth beyond 64 or more than 40,000 directories stops the walk, and each entry is
    /// link-checked.
    /// </summary>
    private static IEnumerable<string> WalkRecovery(string root, List<string> directories, string relative = "", int depth = 0)
    {
        if (depth > 64 || directories.Count > 40_000)
            throw new InvalidDataException("Recovery directory structure exceeds inspection limits.");
        RequirePlain(root);
        directories.Add(relative);
        foreach (string entry in Directory.EnumerateFileSystemEntries(root).Order(StringComparer.Ordinal))
        {
            RequirePlain(entry);
            string local = relative.Length == 0 ? Path.GetFileName(entry) : relative + "/" + Path.GetFileName(entry);
            if (Directory.Exists(entry))
                foreach (string value in WalkRecovery(entry, directories, local, depth + 1)) yield return value;
            else yield return local;
        }
    }

    /// <summary>Executes one previously inspected recovery action. The whole preview and all affected paths are
    /// checked again immediately before the single atomic filesystem operation.</summary>
    public Task<BackupRecoveryResult> RecoverAsync(BackupRecoveryPreview preview, BackupRecoveryAction action,
        CancellationToken token = default, IProgress<BackupRetentionProgress>? progress = null) =>
        Task.Run(async () =>
        {
            token.ThrowIfCancellationRequested();
            if (!Enum.IsDefined(action)) throw new ArgumentOutOfRangeException(nameof(action));
            // The preview's 30-minute window is checked before taking the lock and again after the
            // re-inspection, which may take a while.
            CheckRecoveryAge(preview);
            string parent = ValidateParent(Path.GetDirectoryName(preview.Directory)!);
            // Held until the task ends, so a concurrent DeleteAsync or RecoverAsync in the same
            // parent cannot open the lock file.
            using var lease = AcquireLease(parent);
            // Re-inspecting at the preview's own time reproduces the same time-dependent
            // decisions, so any fingerprint difference means something on disk or in the backup
            // window changed.
            var current = await InspectRecoveryCore(preview.Directory, preview.CreatedUtc, token);
            if (current.Preview.Directory != preview.Directory || current.Preview.RestoreDirectory != preview.RestoreDirectory ||
                current.Preview.Fingerprint != preview.Fingerprint)
                throw new IOException("Recovery paths, files or retained backups changed since preview. Inspect again.");
            CheckRecoveryAge(preview);
            // The flag for the requested action must be true in the fresh inspection; any action
            // other than RestoreCopy and FinishDeletion uses CanFinalize.
            if (action switch { BackupRecoveryAction.RestoreCopy => current.Preview.CanRestore,
                BackupRecoveryAction.FinishDeletion => current.Preview.CanFinishDeletion,
                _ => current.Preview.CanFinalize } == false)
                throw new InvalidOperationException("This recovery action is unavailable for the verified state.");
            string root = current.Preview.Directory;
            string staged = Path.Combine(root, "bundle");
            long removed = 0;
            // If an earlier run already restored the copy, its path is carried into the recovery
            // receipt and the result.
            string? restored = current.Preview.State == BackupRecoveryState.RestoredCopyVerified ? current.Preview.RestoreDirectory : null;
            try
            {
                if (action == BackupRecoveryAction.RestoreCopy)
                {
                    string requestFile = Path.Combine(root, "restore.json");
                    // The request is journaled before the move; if the process stops right after
                    // the move, the next inspection finds request plus target and verifies the
                    // restored copy. A request left by an earlier attempt is kept, since
                    // inspection has already checked it.
                    if (!File.Exists(requestFile)) await WriteRecoveryJson(requestFile,
                        new RestoreRequest(1, Path.GetFileName(preview.RestoreDirectory), preview.ManifestSha256, _now()), token);
                    token.ThrowIfCancellationRequested();
                    CheckRecoveryAge(preview);
                    // Also fails when the bundle directory no longer exists, because reading the
                    // attributes of a missing path throws.
                    RequirePlain(staged);
                    // The destination is checked again immediately before the move, so existing
                    // data is never replaced.
                    if (File.Exists(preview.RestoreDirectory) || Directory.Exists(preview.RestoreDirectory) ||
                        new FileInfo(preview.RestoreDirectory).LinkTarget != null)
                        throw new IOException("The restore destination is no longer free. Existing data was kept.");
                    Directory.Move(staged, preview.RestoreDirectory);
                    restored = preview.RestoreDirectory;
                    progress?.Report(new BackupRetentionProgress("Restored complete copy", restored, 0, 1));
                }
                else if (action == BackupRecoveryAction.FinishDeletion)
                {
                    // Preview files are in receipt order with the manifest last, matching what the
                    // inspection's prefix check expects should this run also stop midway. Each
                    // file is hash-checked before it is deleted.
                    foreach (var file in current.Preview.Files.Where(static f => f.Present))
                    {
                        token.ThrowIfCancellationRequested();
                        await DeleteVerifiedFile(Path.Combine(staged, file.Name), file.Sha256, token);
                        removed = checked(removed + file.Bytes);
                        progress?.Report(new BackupRetentionProgress("Removed " + file.Name, staged, 0, 1));
                    }
                }
                // Removes the emptied staged directories; an unlisted file anywhere throws and
                // leaves the directory for inspection.
                if (Directory.Exists(staged)) RemoveEmptyTree(staged);
                string recoveryFile = Path.Combine(root, "recovery.json");
                // Written without cancellation once the filesystem change has happened, so a
                // cancelled token cannot leave the change unrecorded; a receipt from an earlier
                // attempt is kept.
                if (!File.Exists(recoveryFile)) await WriteRecoveryJson(recoveryFile,
                    new RecoveryReceipt(1, action, _now(), preview.ManifestSha256, restored == null ? null : Path.GetFileName(restored)), CancellationToken.None);
                // Renaming to the resolved prefix marks the recovery as done; until then the directory stays listed as interrupted.
                string resolved = Path.Combine(parent, ResolvedPrefix + current.Id);
                // The tombstone reuses the inspected operation identifier, so it pairs with the
                // same receipt.
                Directory.Move(root, resolved);
                return new BackupRecoveryResult(action, resolved, restored, removed, null);
            }
            catch (Exception ex)
            {
                // Failures are returned, not thrown: the result points at the still-interrupted
                // directory and reports any restore or bytes removed so far.
                return new BackupRecoveryResult(action, root, restored, removed,
                    ex is OperationCanceledException ? "Recovery cancelled; inspect the remaining state before retrying" : ex.Message);
            }
        }, token);

    /// <summary>
    /// Same 30-minute window as ValidateTime; a clock earlier than the preview also expires it.
    /// </summary>
    private void CheckRecoveryAge(BackupRecoveryPreview preview)
    {
        var now = _now();
        if (now < preview.CreatedUtc || now - preview.CreatedUtc > TimeSpan.FromMinutes(30))
            throw new IOException("Recovery preview expired. Inspect the interrupted operation again.");
    }

    /// <summary>
    /// Serializes the value into the temporary path that AtomicFileExport.PublishAsync supplies and
    /// then publishes at the target path; CreateNew fails instead of overwriting an existing
    /// temporary file.
    /// </summary>
    private static async Task WriteRecoveryJson<T>(string path, T value, CancellationToken token) =>
        await AtomicFileExport.PublishAsync(path, async (temporary, cancellation) =>
        {
            await using var output = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None);
            await JsonSerializer.SerializeAsync(output, value, cancellationToken: cancellation);
        }, Array.Empty<string>(), false, token);

    /// <summary>Lists and verifies (but does not delete) backups, off the UI thread.</summary>
    public Task<BackupRetentionPreview> PreviewAsync(string parent, BackupRetentionPolicy policy, CancellationToken token = default) =>
        Task.Run(() => ScanAsync(ValidateParent(parent), policy, _now(), token), token);

    /// <summary>
    /// Classifies every direct child of the parent, then applies the policy to verified entries
    /// only. Ordinal enumeration makes the entry list repeatable, which DeleteAsync's comparison
    /// and the recovery fingerprint rely on.
    /// </summary>
    private async Task<BackupRetentionPreview> ScanAsync(string parent, BackupRetentionPolicy policy, DateTimeOffset now, CancellationToken token)
    {
        // Same limits ValidateRecoveryReceipt applies to a stored policy.
        if (policy.KeepNewest is < 1 or > 10_000 || policy.MinimumAgeDays is < 1 or > 36_500)
            throw new ArgumentOutOfRangeException(nameof(policy), "Keep at least one newest backup; age must be 1–36500 days.");
        var found = new List<BackupRetentionEntry>();
        foreach (string entry in Directory.EnumerateFileSystemEntries(parent).Order(StringComparer.Ordinal))
        {
            token.ThrowIfCancellationRequested();
            string name = Path.GetFileName(entry);
            if (name == LockName) continue;
            // The cap counts every listed entry, excluded ones included.
            if (found.Count >= 10_000) throw new IOException("More than 10,000 entries. Choose a smaller backup parent folder.");
            // The entry itself is tested for a link before Directory.Exists, which would follow
            // it.
            if ((File.GetAttributes(entry) & FileAttributes.ReparsePoint) != 0) { found.Add(new(name, null, null, 0, 0, false, "Linked entry; excluded")); continue; }
            if (!Directory.Exists(entry)) { found.Add(new(name, null, null, 0, 0, false, "Unrelated file; excluded")); continue; }
            // Tombstone prefixes are tested before the pending prefix because they begin with it;
            // in the other order every tombstone would be listed as interrupted.
            if (name.StartsWith(CompletedPrefix, StringComparison.Ordinal)) { found.Add(new(name, null, null, 0, 0, false, "Completed retention receipt; retained")); continue; }
            if (name.StartsWith(ResolvedPrefix, StringComparison.Ordinal)) { found.Add(new(name,null,null,0,0,false,"Resolved retention recovery receipt; retained")); continue; }
            if (name.StartsWith(PendingPrefix, StringComparison.Ordinal)) { found.Add(new(name, null, null, 0, 0, false, "Interrupted retention; select it to inspect recovery options")); continue; }
            // Hidden directories and directories without a manifest are excluded without verification.
            if (name.StartsWith(".", StringComparison.Ordinal) || !File.Exists(Path.Combine(entry, "dornera-workstation.json")))
            { found.Add(new(name, null, null, 0, 0, false, "Unpublished or unrelated directory; excluded")); continue; }
            try
            {
                string child = Path.Combine(parent, name);
                RequirePlain(child);
                // Verification failures, unlike cancellation, become excluded entries instead of
                // stopping the scan.
                var inspection = await _bundles.InspectAsync(child, token);
                // Size is the manifest's payload bytes plus the manifest file's length; receipts
                // and the recovery checks use the same sum.
                long bytes = checked(inspection.Manifest.Files.Sum(static f => f.Bytes) +
                    new FileInfo(Path.Combine(child, "dornera-workstation.json")).Length);
                found.Add(new(name, inspection.ManifestSha256, inspection.Manifest.CompletedUtc, bytes,
                    inspection.Recordings?.Recordings.Sum(static r => r.EventCount) ?? 0,
                    false, "Verified"));
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                found.Add(new(name, null, null, 0, 0, false, "Verification failed; excluded: " + exception.Message));
            }
        }
        // Only verified entries not completed after now count toward the newest set, ordered
        // newest first.
        var verified = found.Where(e =>
            e.ManifestSha256 is not null && e.CompletedUtc is { } completed && completed <= now).
            OrderByDescending(static e => e.CompletedUtc).ToArray();
        // The boundary is the completion time of the KeepNewest-th newest verified entry; with
        // fewer entries, nothing is a candidate. Example: KeepNewest 2 with times 10, 9, 9, 8
        // gives boundary 9, so 10 and both 9s are kept, and only 8 can become a candidate if old
        // enough.
        DateTimeOffset? boundary = verified.Length < policy.KeepNewest ? null : verified[policy.KeepNewest - 1].CompletedUtc;
        var entries = found.Select(e =>
        {
            // Unverified entries keep their exclusion reason.
            if (e.ManifestSha256 is null) return e;
            // A source inside the backup window is NEVER a destructive candidate.
            // This includes the active backup folder itself: deleting it while selecting a new parent folder would give
            // the workstation no rollback backup if activation then fails.
            if (_protected.Any(p => Within(Path.Combine(parent, e.Name), p) || Within(p, Path.Combine(parent, e.Name))))
                return e with { Reason = "Open source in the backup window; retained" };
            // Future times were left out of the boundary computation and are always retained here.
            if (e.CompletedUtc is { } captured && captured > now)
                return e with { Reason = "Future capture time; retained" };
            if (boundary is not { } beyond || e.CompletedUtc >= beyond)
                return e with { Reason = "Newest verified backups (including timestamp ties); retained" };
            // Example: with MinimumAgeDays 30, an entry 29 days old stays retained even when it
            // lies below the boundary.
            return e.CompletedUtc is { } candidate && now - candidate >= TimeSpan.FromDays(policy.MinimumAgeDays)
                ? e with { CanDelete = true, Reason = "Older than minimum age and outside newest retained backups" }
                : e with { Reason = "Younger than minimum age; retained" };
        });
        return new BackupRetentionPreview(parent, policy, now, entries);
    }

    /// <summary>
    /// Deletes only the selected entries of the preview that are marked <see cref="BackupRetentionEntry.CanDelete"/>,
    /// after the whole inventory was verified again. Stops between entries when cancelled. The lock file refuses
    /// concurrent retention in the same backup parent.
    /// </summary>
    public Task<BackupRetentionResult> DeleteAsync(BackupRetentionPreview preview, IReadOnlyList<string> selectedNames,
        CancellationToken token = default, IProgress<BackupRetentionProgress>? progress = null)
    {
        // Copied before the task starts, so later changes to the caller's list do not affect this
        // run.
        var selected = selectedNames.ToArray();
        return Task.Run(async () =>
        {
            token.ThrowIfCancellationRequested();
            string parent = ValidateParent(preview.Parent);
            // A preview whose stored parent no longer resolves to the same path is refused.
            if (parent != preview.Parent)
                throw new IOException("The retention preview expired or its directory changed. Preview again.");
            ValidateTime(preview);
            // Names are matched case-sensitively.
            if (selected.Length == 0 || selected.Distinct(StringComparer.Ordinal).Count() != selected.Length ||
                selected.Any(n => !preview.Entries.Any(e => e.Name == n && e.CanDelete)))
                throw new InvalidOperationException("Select only deletion candidates from this preview, without duplicates.");
            // Held for the whole run; a second retention or recovery in this parent fails to open
            // the lock file.
            using var lease = AcquireLease(parent);
            // Rescans at the preview's time and compares entry by entry; entries compare by value,
            // so any change in a name, hash, time, size, event count, flag or reason aborts before
            // anything is deleted.
            var current = await ScanAsync(parent, preview.Policy, preview.CreatedUtc, token);
            if (!preview.Entries.SequenceEqual(current.Entries)) throw new IOException("The backup inventory or contents changed since preview. Nothing was deleted; preview again.");
            var deleted = new List<string>();
            long bytes = 0;
            // Entries are processed in preview order, not in the order of selectedNames; the first
            // failure ends the loop and returns what was deleted so far.
            foreach (var entry in preview.Entries.Where(e => selected.Contains(e.Name, StringComparer.Ordinal)))
            {
                // Holds the pending directory while in use so a failure can report it for
                // recovery; cleared once the tombstone rename succeeds.
                string? pending = null;
                try
                {
                    token.ThrowIfCancellationRequested();
                    ValidateTime(preview); ValidateParent(parent); // before EVERY destroy operation (time limit + activity integrity)
                    string original = Path.Combine(parent, entry.Name);
                    RequirePlain(original);
                    // The backup is verified again just before deletion and must still have the
                    // previewed manifest hash.
                    var verified = await _bundles.InspectAsync(original, token);
                    if (verified.ManifestSha256 != entry.ManifestSha256)
                        throw new IOException("Backup changed before deletion: " + entry.Name);
                    string id = Guid.NewGuid().ToString("N");
                    pending = Path.Combine(parent, PendingPrefix + id);
                    // On Unix the pending directory is created readable and writable only by its
                    // owner.
                    if (OperatingSystem.IsWindows()) Directory.CreateDirectory(pending);
                    else Directory.CreateDirectory(pending, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                    // Property names mirror RetentionReceipt, so InspectRecoveryCore can read this
                    // back.
                    var recovery = new
                    {
                        SchemaVersion = 1, OriginalDirectory = original, PreviewUtc = preview.CreatedUtc, Policy = preview.Policy,
                        SelectedNames = selected, Entry = entry, Files = verified.Manifest.Files, StartedUtc = _now()
                    };
                    // Receipt is flushed to disk before the atomic move of the original folder. If the app crashes after this,
                    // the pending directory remains visible as an interrupted retention.
                    string receipt = Path.Combine(pending, "receipt.json");
                    // CreateNew fails if a receipt already exists; Flush(true) asks the operating
                    // system to write the bytes to the storage device before the move.
                    await using (var recoveryOut = new FileStream(receipt, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        await JsonSerializer.SerializeAsync(recoveryOut, recovery, cancellationToken: token);
                        await recoveryOut.FlushAsync(token);
                        recoveryOut.Flush(true);
                    }
                    // Step 1: single atomic FS operation — the backup disappears atomically from all scans/restore-searches.
                    string staged = Path.Combine(pending, "bundle");
                    token.ThrowIfCancellationRequested(); ValidateTime(preview); RequirePlain(original); // LAST check immediately before the move
                    // After this move the backup sits under the pending directory, which ScanAsync
                    // lists only as an interrupted retention.
                    Directory.Move(original, staged);
                    // The moved copy is verified again, so deletion works only on the bytes that
                    // were previewed.
                    var staging = await _bundles.InspectAsync(staged, token);
                    if (staging.ManifestSha256 != entry.ManifestSha256) throw new IOException("Staged backup changed; retained for inspection.");
                    ValidateTime(preview); // confirm timeout remains before demolition starts
                    progress?.Report(new BackupRetentionProgress("Deleting verified files", staged, deleted.Count, selected.Length));
                    // Payload files go in manifest order and the manifest last, the order the
                    // recovery inspection assumes when it checks which files are missing.
                    foreach (var file in staging.Manifest.Files)
                    {
                        token.ThrowIfCancellationRequested();
                        await DeleteVerifiedFile(Path.Combine(staged, file.Name), file.Sha256, token);
                        progress?.Report(new BackupRetentionProgress("Removed " + file.Name, staged, deleted.Count, selected.Length));
                    }
                    await DeleteVerifiedFile(Path.Combine(staged, "dornera-workstation.json"), entry.ManifestSha256, token);
                    // Removes only emptied directories; an unlisted file left here throws, and the
                    // pending directory is reported.
                    RemoveEmptyTree(staged);
                    string completedReceipt = Path.Combine(pending, "completed.json");
                    // Written without a cancellation token once all files are gone, so the
                    // finished deletion is recorded even if cancellation is requested now.
                    await using (var completed = new FileStream(completedReceipt, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        await JsonSerializer.SerializeAsync(completed, new { SchemaVersion = 1, CompletedUtc = _now(), entry.Name, entry.ManifestSha256, entry.Bytes });
                        await completed.FlushAsync(CancellationToken.None); completed.Flush(true);
                    }
                    // Renaming to the completed prefix replaces the pending marker; if the rename fails, the directory
                    // stays listed as an interrupted retention.
                    Directory.Move(pending, Path.Combine(parent, CompletedPrefix + id));
                    // Cleared after the rename so a later failure in this iteration does not
                    // report the tombstone as pending.
                    pending = null;
                    // checked turns an overflowing byte total into an exception, which the catch
                    // below reports.
                    deleted.Add(entry.Name); bytes = checked(bytes + entry.Bytes);
                    progress?.Report(new BackupRetentionProgress("Deleted complete copy", original, deleted.Count, selected.Length));
                }
                catch (Exception exception)
                {
                    // Returns instead of throwing, including the pending directory if one was
                    // left, so the caller can lead the user to recovery.
                    return new BackupRetentionResult(deleted.AsReadOnly(), bytes,
                        exception is OperationCanceledException ? "Retention cancelled" : exception.Message, pending);
                }
            }
            return new BackupRetentionResult(deleted.AsReadOnly(), bytes, null, null);
        }, token);
    }

    /// <summary>
    /// Opened with FileShare.None so no other writer can change the file while it is hashed. The
    /// link check is repeated after closing because the path could change in between.
    /// </summary>
    private static async Task DeleteVerifiedFile(string path, string hash, CancellationToken token)
    {
        // Only a file whose hash still matches the manifest is deleted.
        RequirePlain(path);
        await using (var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
        {
            if (Convert.ToHexString(await SHA256.HashDataAsync(input, token)) != hash)
                throw new IOException("File changed during retention; remaining files were kept: " + path);
        }
        token.ThrowIfCancellationRequested();
        RequirePlain(path);
        File.Delete(path);
    }

    /// <summary>
    /// A second open of the lock file with FileShare.None fails while this stream is held;
    /// disposing the returned stream releases the lease. An existing entry at the path must not be
    /// a link.
    /// </summary>
    private static FileStream AcquireLease(string parent)
    {
        string path = Path.Combine(parent, LockName);
        if (File.Exists(path) || Directory.Exists(path) || new FileInfo(path).LinkTarget is not null) RequirePlain(path);
        return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
    }

    /// <summary>
    /// The preview expires 30 minutes after its creation time, or at once if the clock is behind
    /// it.
    /// </summary>
    private void ValidateTime(BackupRetentionPreview preview)
    {
        var now = _now();
        if (now < preview.CreatedUtc || now - preview.CreatedUtc > TimeSpan.FromMinutes(30))
            throw new IOException("The retention preview expired. Preview again before deleting more copies.");
    }

    /// <summary>
    /// Descends depth first and deletes each directory non-recursively, so only empty directories
    /// are removed, and any file throws.
    /// </summary>
    private static void RemoveEmptyTree(string directory)
    {
        RequirePlain(directory);
        // Files unknown to the manifest are not ours to delete. If anything remains
        // after only verified manifest files have been removed, leave the directory there for inspection.
        foreach (string entry in Directory.EnumerateFileSystemEntries(directory))
        {
            RequirePlain(entry);
            if (!Directory.Exists(entry)) throw new IOException("Unlisted file appeared during retention; kept: " + entry);
            RemoveEmptyTree(entry);
        }
        Directory.Delete(directory, false);
    }

    /// <summary>
    /// Both directories must be absolute, exist, be free of links and not overlap. Returns the
    /// resolved form, which DeleteAsync compares with the preview's stored parent.
    /// </summary>
    private string ValidateParent(string parent)
    {
        if (string.IsNullOrWhiteSpace(activeDirectory) ||
            !Path.IsPathFullyQualified(activeDirectory) || !Path.IsPathFullyQualified(parent))
            throw new IOException("Retention requires absolute backup and active workstation directories.");
        string active = AtomicFileExport.ResolvePath(activeDirectory);
        string full = AtomicFileExport.ResolvePath(parent);
        // The backup parent may neither be, contain nor lie inside the active workstation directory.
        if (Within(active, full) || Within(full, active))
            throw new IOException("Choose a backup parent outside, and not containing, the active workstation.");
        if (!Directory.Exists(full) || !Directory.Exists(active))
            throw new DirectoryNotFoundException("The backup parent and active workstation must exist.");
        RequirePlain(full);
        return full;
    }

    /// <summary>
    /// Case-insensitive; the separator suffix stops sibling names from matching. Example: root
    /// C:\backups contains C:\backups\a but not C:\backups2.
    /// </summary>
    private static bool Within(string root, string path) =>
        string.Equals(root, path, StringComparison.OrdinalIgnoreCase) ||
        path.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Checks the full path and every ancestor up to the root. File.GetAttributes throws for a
    /// missing path, so this also requires the path to exist.
    /// </summary>
    private static void RequirePlain(string path)
    {
        for (string? current = Path.GetFullPath(path); current != null; current = Path.GetDirectoryName(current))
        {
            if ((File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0)
                throw new IOException("Linked paths are excluded from retention: " + current);
        }
    }
}
