using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

/// <summary>
/// Writes and verifies workstation backup bundles: a folder holding a session desk archive,
/// verified recording copies, strategy observations, sounds and the workstation's stored data
/// under "data/", all listed with size and SHA-256 in dornera-workstation.json. A bundle is built
/// in a staging folder and appears under its final name only once it has been verified.
/// </summary>
public sealed class WorkstationBundleStore
{
    public const string ManifestName = "dornera-workstation.json";
    private const string SessionName = "session/session-desk.sqlite";
    private const string RecordingsFolder = "recordings";
    private const int CurrentSchema = 1;
    /// <summary>
    /// 16 MiB, or 16,777,216 bytes; the manifest length is checked against this before it is read.
    /// </summary>
    private const long MaximumManifestBytes = 16L * 1024 * 1024;
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    /// <summary>Stored data copied under "data/", relative to the workstation root.</summary>
    private static readonly (string Path, WorkstationBundleFileKind Kind)[] StoredData =
    [
        ("workspace.sqlite", WorkstationBundleFileKind.Database),
        ("workspace.json", WorkstationBundleFileKind.Layout),
        ("trading-desk.json", WorkstationBundleFileKind.Layout),
        (SqliteStrategyProfileStore.FileName, WorkstationBundleFileKind.StrategyProfiles),
        (Path.Combine("archives", "backtests"), WorkstationBundleFileKind.StoredFile),
        (BacktestCampaignLibrary.FolderName, WorkstationBundleFileKind.CampaignFile),
        (LegacyExchangeLibrary.FolderName, WorkstationBundleFileKind.StoredFile)
    ];

    /// <summary>
    /// Only the exact current schema is accepted; older and newer ones both fail.
    /// </summary>
    public static bool IsSupportedSchema(int version) => version == CurrentSchema;

    /// <summary>
    /// Each kind has its own place in the bundle, so a manifest cannot file a payload under a kind
    /// that would be restored somewhere else.
    /// </summary>
    public static bool ValidKindPath(WorkstationBundleFile file) => file.Kind switch
    {
        WorkstationBundleFileKind.Session => file.Name == SessionName,
        WorkstationBundleFileKind.RecordingManifest => file.Name == RecordingsFolder + "/" + RecordingCopyStore.ManifestName,
        WorkstationBundleFileKind.Recording or WorkstationBundleFileKind.EmptyRecording =>
            file.Name.StartsWith(RecordingsFolder + "/", StringComparison.Ordinal) && file.Name != RecordingsFolder + "/" + RecordingCopyStore.ManifestName,
        WorkstationBundleFileKind.Observation => file.Name.StartsWith("observations/", StringComparison.Ordinal),
        WorkstationBundleFileKind.Audio => file.Name.StartsWith("audio/", StringComparison.Ordinal),
        WorkstationBundleFileKind.StrategyProfiles => file.Name == "data/" + SqliteStrategyProfileStore.FileName,
        WorkstationBundleFileKind.CampaignFile => file.Name.StartsWith("data/" + BacktestCampaignLibrary.FolderName + "/", StringComparison.Ordinal),
        WorkstationBundleFileKind.Database or WorkstationBundleFileKind.Layout or WorkstationBundleFileKind.StoredFile =>
            file.Name.StartsWith("data/", StringComparison.Ordinal),
        _ => false
    };

    public async Task<WorkstationBundleInspection> CreateAsync(
        string root,
        string destination,
        WorkspacePreset currentWorkspace,
        string productVersion,
        string audioBaseDirectory,
        IProgress<WorkstationBundleProgress>? progress = null,
        CancellationToken token = default,
        SessionOccurrence? occurrence = null)
    {
        root = Path.GetFullPath(root);
        destination = Path.GetFullPath(destination);
        AtomicFileExport.ValidateOutsideDirectory(destination, root);
        // Checked up front so no staging work is done for a destination the final move could not
        // take.
        if (File.Exists(destination) || Directory.Exists(destination))
            throw new IOException("The backup destination already exists.");
        var parent = Path.GetDirectoryName(destination)!;
        Directory.CreateDirectory(parent);
        // Staging sits beside the destination, so the final Directory.Move is a rename within one
        // volume. The GUID keeps concurrent or leftover staging folders apart.
        var staging = Path.Combine(parent, ".dornera-bundle-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(staging);
        try
        {
            var started = DateTimeOffset.UtcNow;
            var files = new List<WorkstationBundleFile>();
            var exclusions = new List<string>();

            progress?.Report(new("Session desk", 0, 1));
            var session = Path.Combine(staging, SessionName);
            Directory.CreateDirectory(Path.GetDirectoryName(session)!);
            await new SqliteSessionPlanStore(Path.Combine(root, "session-desk.sqlite"))
                .ExportArchiveAsync(session, currentWorkspace, productVersion, cancellationToken: token);
            files.Add(await DescribeAsync(staging, SessionName, "session-desk.sqlite", WorkstationBundleFileKind.Session, [], token));

            // Recordings go through the recording copy store, which verifies every copy; an empty
            // journal cannot be replayed and is left out.
            var recordings = new List<string>();
            // Journals without events are listed in the exclusions by their path relative to root.
            foreach (var source in RecordingSources(root))
                if (await HasEventsAsync(source, token)) recordings.Add(source);
                else exclusions.Add(Path.GetRelativePath(root, source) + ": no recorded events");
            if (recordings.Count > 0)
            {
                progress?.Report(new("Recordings", 0, recordings.Count));
                await new RecordingCopyStore().CreateAsync(recordings, Path.Combine(staging, RecordingsFolder), productVersion, token);
                // Ordinal order keeps the manifest listing the same from run to run on the same
                // data.
                foreach (var file in Directory.EnumerateFiles(Path.Combine(staging, RecordingsFolder), "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
                {
                    var name = Relative(staging, file);
                    // The copy store's own manifest is filed as RecordingManifest, the only
                    // recordings entry ValidKindPath accepts for that name.
                    files.Add(await DescribeAsync(staging, name, Path.GetFileName(file),
                        name.EndsWith(RecordingCopyStore.ManifestName, StringComparison.Ordinal) ? WorkstationBundleFileKind.RecordingManifest : WorkstationBundleFileKind.Recording, [], token));
                }
            }

            var observations = Path.Combine(root, "observations");
            var copied = 0;
            // Only top-level *.sqlite files in observations are copied.
            foreach (var file in Directory.Exists(observations) ? Directory.EnumerateFiles(observations, "*.sqlite").Order(StringComparer.Ordinal).ToArray() : [])
            {
                progress?.Report(new("Strategy observations", copied++, 0));
                files.Add(await CopyDatabaseAsync(file, staging, "observations/" + Path.GetFileName(file), WorkstationBundleFileKind.Observation, token));
            }

            copied = 0;
            foreach (var (path, kind) in StoredData)
            {
                var source = Path.Combine(root, path);
                // A stored-data entry may be one file or a folder copied recursively. One that is
                // absent adds nothing.
                var sources = File.Exists(source) ? [source]
                    : Directory.Exists(source) ? Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal).ToArray()
                    : Array.Empty<string>();
                foreach (var file in sources)
                {
                    progress?.Report(new("Workstation data", copied++, 0));
                    var name = "data/" + Relative(root, file);
                    // SQLite files go through VACUUM INTO; everything else is copied byte for
                    // byte.
                    files.Add(file.EndsWith(".sqlite", StringComparison.OrdinalIgnoreCase)
                        ? await CopyDatabaseAsync(file, staging, name, kind, token)
                        : await CopyFileAsync(file, Path.GetFileName(file), staging, name, kind, [], token));
                }
            }

            // Sounds named by the captured workspace are copied once each; the instruments that
            // use a sound are listed with it. Sounds that cannot be found are listed as missing.
            var missing = new List<string>();
            foreach (var sound in SoundReferences(currentWorkspace))
            {
                // Relative sound paths resolve against audioBaseDirectory. The key is kept as
                // written, so a restore can map it back.
                var source = Path.IsPathRooted(sound.Key) ? sound.Key : Path.Combine(audioBaseDirectory, sound.Key);
                if (!File.Exists(source)) { missing.Add(sound.Key); continue; }
                // The prefix is the first 16 hex characters of the SHA-256 of the key. Two sounds
                // both named ding.wav in different folders therefore get different bundle names.
                // CopyFileAsync opens the target with CreateNew, so a clash would throw.
                var name = "audio/" + Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(sound.Key)))[..16] + "-" + Path.GetFileName(source);
                files.Add(await CopyFileAsync(source, sound.Key, staging, name, WorkstationBundleFileKind.Audio, sound.Value, token));
            }

            // IsScheduledCapture is null, not false, when no occurrence was given.
            var manifest = new WorkstationBundleManifest(CurrentSchema, productVersion, started, DateTimeOffset.UtcNow, files, missing, exclusions)
            {
                ScheduledOccurrence = occurrence,
                IsScheduledCapture = occurrence is null ? null : true
            };
            // The manifest is written last, after every file has been described with its size and
            // hash.
            await File.WriteAllBytesAsync(Path.Combine(staging, ManifestName), JsonSerializer.SerializeToUtf8Bytes(manifest, Json), token);
            progress?.Report(new("Verifying", 0, files.Count));
            // Staging is verified before the move, so a bundle under its final name has always
            // passed inspection once. The second inspection reports paths under the destination.
            await InspectAsync(staging, token);
            Directory.Move(staging, destination);
            return await InspectAsync(destination, token);
        }
        finally
        {
            // Removes staging after a failure or cancellation. After a successful move the folder
            // no longer exists.
            if (Directory.Exists(staging)) Directory.Delete(staging, recursive: true);
        }
    }

    /// <summary>
    /// Reads the manifest and every file it lists: each must be present with its recorded size and
    /// hash, and nothing else may sit in the bundle.
    /// </summary>
    public async Task<WorkstationBundleInspection> InspectAsync(string directory, CancellationToken token = default)
    {
        directory = Path.GetFullPath(directory);
        var manifestPath = Path.Combine(directory, ManifestName);
        if (!File.Exists(manifestPath)) throw new FileNotFoundException("The backup has no workstation manifest.", manifestPath);
        // Size is checked from file metadata before the bytes are loaded.
        if (new FileInfo(manifestPath).Length > MaximumManifestBytes) throw new InvalidDataException("The workstation manifest is too large.");
        var bytes = await File.ReadAllBytesAsync(manifestPath, token);
        var manifest = JsonSerializer.Deserialize<WorkstationBundleManifest>(bytes, Json)
            ?? throw new InvalidDataException("Missing workstation manifest.");
        // Collections missing from the JSON deserialize as null, so they are rejected here rather
        // than failing later.
        if (!IsSupportedSchema(manifest.SchemaVersion) || string.IsNullOrWhiteSpace(manifest.ProductVersion)
            || manifest.Files is null || manifest.MissingAudio is null || manifest.Exclusions is null)
            throw new InvalidDataException("Unsupported or incomplete workstation manifest.");
        // The manifest's own name is seeded, so it does not show up as an unlisted file. Add
        // returns false for a duplicate name.
        var names = new HashSet<string>(StringComparer.Ordinal) { ManifestName };
        foreach (var file in manifest.Files)
        {
            token.ThrowIfCancellationRequested();
            // Path.Combine returns a rooted second argument unchanged. Rejecting rooted names and
            // ".." keeps every listed path inside the bundle.
            if (file.Name.Contains("..", StringComparison.Ordinal) || Path.IsPathRooted(file.Name) || !ValidKindPath(file) || !names.Add(file.Name))
                throw new InvalidDataException("Invalid file in the workstation manifest: " + file.Name);
            var path = Path.Combine(directory, file.Name);
            // The length is compared first, so a file of the wrong size is never hashed.
            if (!File.Exists(path) || new FileInfo(path).Length != file.Bytes || await HashAsync(path, token) != file.Sha256)
                throw new InvalidDataException("A backed-up file is missing or changed: " + file.Name);
        }
        // Names are made relative with '/' so they compare with the manifest names.
        var extra = Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories).Select(file => Relative(directory, file)).FirstOrDefault(name => !names.Contains(name));
        if (extra is not null) throw new InvalidDataException("The backup holds a file its manifest does not list: " + extra);

        var session = await SqliteSessionPlanStore.InspectArchiveAsync(Path.Combine(directory, SessionName), token);
        var recordings = manifest.Files.Any(file => file.Kind == WorkstationBundleFileKind.RecordingManifest)
            ? await new RecordingCopyStore().InspectAsync(Path.Combine(directory, RecordingsFolder), token)
            : null;
        long observationEvents = 0;
        foreach (var file in manifest.Files.Where(file => file.Kind == WorkstationBundleFileKind.Observation))
            observationEvents += (await SqliteStrategyObservationJournal.CaptureAsync(Path.Combine(directory, file.Name), token)).Count;
        var backtests = await new BacktestRunLibrary(Path.Combine(directory, "data", "archives", "backtests")).ListAsync(token);
        var profiles = manifest.Files.Any(file => file.Kind == WorkstationBundleFileKind.StrategyProfiles)
            ? (await SqliteStrategyProfileStore.InspectAsync(Path.Combine(directory, "data", SqliteStrategyProfileStore.FileName), token)).Count
            : 0;
        var campaigns = await new BacktestCampaignLibrary(Path.Combine(directory, "data", BacktestCampaignLibrary.FolderName)).ListAsync(token);
        // Instrument keys are compared case-insensitively, matching the preference dictionaries.
        var covered = manifest.Files.SelectMany(file => file.AudioReferences).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return new WorkstationBundleInspection(directory, Convert.ToHexString(SHA256.HashData(bytes)), manifest, session, recordings!, observationEvents, backtests.Runs.Count)
        {
            // Lists instruments whose sound is not backed by any audio file in the bundle.
            UncoveredInstrumentAudio = SoundReferences(session.CurrentWorkspace).SelectMany(sound => sound.Value).Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(key => !covered.Contains(key)).ToArray(),
            StrategyProfileCount = profiles,
            CampaignCount = campaigns.Campaigns.Count,
            CampaignCaseCount = campaigns.Campaigns.Sum(campaign => campaign.Cases)
        };
    }

    /// <summary>
    /// Restores the bundle's sounds into recoveredAudioDirectory, then adds its session tasks and
    /// presets through the desk store, with sound paths pointing at the restored copies.
    /// </summary>
    public async Task<SessionDeskRecoveryResult> RecoverConfigurationAsync(
        string directory,
        string expectedManifestSha256,
        SqliteSessionPlanStore store,
        long expectedRevision,
        string recoveredAudioDirectory,
        CancellationToken token = default)
    {
        var bundle = await InspectAsync(directory, token);
        // The bundle is inspected again, and its manifest hash must match the one previewed. This
        // way exactly what was shown is restored.
        if (bundle.ManifestSha256 != expectedManifestSha256) throw new IOException("The backup changed since preview. Open it again.");
        var restored = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var file in bundle.Manifest.Files.Where(file => file.Kind == WorkstationBundleFileKind.Audio))
        {
            // Created inside the loop, so the folder appears only when the bundle holds audio.
            Directory.CreateDirectory(recoveredAudioDirectory);
            var target = Path.Combine(recoveredAudioDirectory, Path.GetFileName(file.Name));
            // The bundle name, hash prefix plus file name, becomes the restored file name.
            // Overwrite lets a repeated recovery replace earlier copies.
            File.Copy(Path.Combine(bundle.Directory, file.Name), target, overwrite: true);
            // SourceName holds the sound key as the workspace wrote it, so presets can be matched
            // back by exact string.
            restored[file.SourceName] = target;
        }

        return await store.RecoverArchiveConfigurationAsync(
            Path.Combine(bundle.Directory, SessionName), bundle.Session.Sha256, expectedRevision, token,
            preset => restored.Count == 0 ? preset : preset with
            {
                Preferences = new(preset.Preferences.ToDictionary(pair => pair.Key, pair => pair.Value with
                {
                    Audio = pair.Value.Audio with
                    {
                        Sounds = pair.Value.Audio.Sounds with
                        {
                            PriceMovePath = restored.GetValueOrDefault(pair.Value.Audio.Sounds.PriceMovePath, pair.Value.Audio.Sounds.PriceMovePath),
                            QuantityMovePath = restored.GetValueOrDefault(pair.Value.Audio.Sounds.QuantityMovePath, pair.Value.Audio.Sounds.QuantityMovePath),
                            NewHighPath = restored.GetValueOrDefault(pair.Value.Audio.Sounds.NewHighPath, pair.Value.Audio.Sounds.NewHighPath),
                            NewLowPath = restored.GetValueOrDefault(pair.Value.Audio.Sounds.NewLowPath, pair.Value.Audio.Sounds.NewLowPath)
                        }
                    }
                }), StringComparer.OrdinalIgnoreCase)
            });
    }

    public async Task<IReadOnlyList<StrategyProfile>> ImportStrategyProfilesAsync(
        string directory,
        string expectedManifestSha256,
        SqliteStrategyProfileStore store,
        CancellationToken token = default)
    {
        var bundle = await InspectAsync(directory, token);
        // Same preview check as recovery, so profiles come from the bundle that was shown.
        if (bundle.ManifestSha256 != expectedManifestSha256) throw new IOException("The backup changed since preview. Open it again.");
        return await store.ImportLibraryAsync(Path.Combine(bundle.Directory, "data", SqliteStrategyProfileStore.FileName), token);
    }

    private static IEnumerable<string> RecordingSources(string root)
    {
        var market = Path.Combine(root, "archives", "market");
        if (Directory.Exists(market))
            foreach (var file in Directory.EnumerateFiles(market, "*.sqlite").Order(StringComparer.Ordinal))
                yield return file;
        foreach (var name in new[] { "trading.sqlite", "portfolio.sqlite" })
            if (File.Exists(Path.Combine(root, name)))
                yield return Path.Combine(root, name);
    }

    /// <summary>
    /// A journal has events when any of its known event tables holds a row.
    /// </summary>
    private static async Task<bool> HasEventsAsync(string path, CancellationToken token)
    {
        // Read-only with pooling off, so the file handle is released when the connection is
        // disposed.
        await using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
        await connection.OpenAsync(token);
        await using var command = connection.CreateCommand();
        // Only the first matching table name is returned by the scalar.
        command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name IN ('replay_events','trading_events','portfolio_events')";
        var table = await command.ExecuteScalarAsync(token) as string;
        if (table is null) return false;
        // The table name can only be one of the three names listed in the query above.
        command.CommandText = $"SELECT EXISTS(SELECT 1 FROM {table})";
        // EXISTS yields 0 or 1.
        return Convert.ToInt64(await command.ExecuteScalarAsync(token)) == 1;
    }

    /// <summary>
    /// Sound files named by the workspace's instrument preferences, each with the instruments that
    /// use it.
    /// </summary>
    private static Dictionary<string, List<string>> SoundReferences(WorkspacePreset preset)
    {
        var sounds = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        foreach (var (key, preferences) in preset.Preferences)
        {
            var s = preferences.Audio.Sounds;
            foreach (var path in new[] { s.PriceMovePath, s.QuantityMovePath, s.NewHighPath, s.NewLowPath }.Where(path => !string.IsNullOrWhiteSpace(path)))
            {
                // Keyed by the exact path string, so one file is copied once however many
                // instruments use it.
                if (!sounds.TryGetValue(path, out var users)) sounds[path] = users = [];
                // An instrument is listed once per sound even when it uses that sound in several
                // slots.
                if (!users.Contains(key, StringComparer.OrdinalIgnoreCase)) users.Add(key);
            }
        }
        return sounds;
    }

    /// <summary>
    /// Databases are copied with VACUUM INTO, which gives a consistent copy of a file that is open
    /// and being written.
    /// </summary>
    private static async Task<WorkstationBundleFile> CopyDatabaseAsync(string source, string staging, string name, WorkstationBundleFileKind kind, CancellationToken token)
    {
        var target = Path.Combine(staging, name);
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        // The connection is closed before DescribeAsync hashes the copy, so the hash covers the
        // finished file.
        await using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = source, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString()))
        {
            await connection.OpenAsync(token);
            await using var command = connection.CreateCommand();
            // The target goes in as a parameter. SQLite refuses VACUUM INTO onto an existing
            // non-empty file.
            command.CommandText = "VACUUM INTO $target";
            command.Parameters.AddWithValue("$target", target);
            await command.ExecuteNonQueryAsync(token);
        }
        return await DescribeAsync(staging, name, Path.GetFileName(source), kind, [], token);
    }

    private static async Task<WorkstationBundleFile> CopyFileAsync(string source, string sourceName, string staging, string name, WorkstationBundleFileKind kind, IReadOnlyList<string> audioReferences, CancellationToken token)
    {
        var target = Path.Combine(staging, name);
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        // FileShare.ReadWrite allows copying a file another process still has open for writing.
        // CreateNew makes an existing target an error.
        await using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        await using (var output = new FileStream(target, FileMode.CreateNew, FileAccess.Write))
            await input.CopyToAsync(output, token);
        return await DescribeAsync(staging, name, sourceName, kind, audioReferences, token);
    }

    private static async Task<WorkstationBundleFile> DescribeAsync(string staging, string name, string sourceName, WorkstationBundleFileKind kind, IReadOnlyList<string> audioReferences, CancellationToken token)
    {
        var path = Path.Combine(staging, name);
        return new WorkstationBundleFile(name, sourceName, kind, new FileInfo(path).Length, await HashAsync(path, token), DateTimeOffset.UtcNow, audioReferences);
    }

    private static async Task<string> HashAsync(string path, CancellationToken token)
    {
        await using var stream = File.OpenRead(path);
        return Convert.ToHexString(await SHA256.HashDataAsync(stream, token));
    }

    /// <summary>
    /// Forward slashes keep manifest names the same on every platform.
    /// </summary>
    private static string Relative(string root, string file) => Path.GetRelativePath(root, file).Replace(Path.DirectorySeparatorChar, '/');
}
