/*
 * Builds and checks a bundle of SQLite recording copies with a JSON manifest. CreateAsync backs up
 * each source into a hidden staging directory beside the destination, forces each copy into DELETE
 * journal mode, validates it and hashes it, then writes the manifest. It runs InspectAsync on the
 * staging directory before moving it into place. InspectAsync checks the manifest, each file's
 * size, hash, name and side files, and re-runs ValidateRecordingAsync, which does a SQLite
 * quick_check and then reads every event. Both paths share the positional "NNNN.sqlite" naming
 * rule and the MaximumFiles cap.
 */
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;
using System.Security.Cryptography;
using System.Text.Json;

namespace TALRIVO.Persistence;

/// <summary>
/// Creates and verifies one atomic, self-consistent
/// recording bundle.
/// No user recording file is disturbed or replaced.
/// </summary>
public sealed class RecordingCopyStore(
    IReadOnlyList<ReplayInstrument>? initialDefinitions = null)
{
    /// <summary>Manifest file name contract.</summary>
    public const string ManifestName =
        "dornera-recordings.json";

    /// <summary>
    /// Caps the source count in CreateAsync and, in InspectAsync, both the manifest's file list and
    /// its initial definitions.
    /// </summary>
    private const int MaximumFiles = 4096;
    /// <summary>
    /// Checked against the file length before the manifest is deserialized, so an oversized file is
    /// rejected without being read.
    /// </summary>
    private const int MaximumManifestBytes =
        8_000_000;

    /// <summary>
    /// Used for both writing and reading; WriteIndented only affects output.
    /// </summary>
    private static readonly JsonSerializerOptions
        JsonOptions = new()
        {
            WriteIndented = true
        };
    /// <summary>
    /// Null is treated as an empty list wherever these definitions are passed on.
    /// </summary>
    private readonly IReadOnlyList<ReplayInstrument>?
        definitions = initialDefinitions;

    /// <summary>
    /// Copies, seals and verifies a new bundle for
    /// offline analysis.
    /// The selected live files remain untouched.
    /// </summary>
    public async Task<RecordingCopyInspection>
        CreateAsync(
            IReadOnlyList<string> sources,
            string destinationDirectory,
            string productVersion,
            CancellationToken token = default)
    {
        // Both an empty selection and one of more than 4096 files are rejected before anything is
        // touched.
        if (sources.Count is 0 or > MaximumFiles)
        {
            throw new ArgumentException(
                "Select between 1 and 4096 recordings.",
                nameof(sources));
        }
        // Paths are made absolute first so that two spellings of the same file count as
        // duplicates. The comparison ignores case.
        var source = sources.Select(Path.GetFullPath)
            .ToArray();
        if (source.Distinct(
                StringComparer.OrdinalIgnoreCase)
            .Count() != source.Length)
        {
            throw new ArgumentException(
                "A recording was selected more than once.",
                nameof(sources));
        }
        // The destination must not already exist as a directory or a file. Directory.Move at the
        // end also needs a free target.
        var destination = Path.GetFullPath(
            destinationDirectory);
        if (Directory.Exists(destination)
            || File.Exists(destination))
        {
            throw new IOException(
                "Choose a new copy directory; " +
                "existing data is never replaced.");
        }
        // A root path has no parent, so the null result ends up in the DirectoryNotFoundException
        // below.
        var parent = Path.GetDirectoryName(
            destination);
        if (!Directory.Exists(parent))
        {
            throw new DirectoryNotFoundException(
                parent);
        }
        // Staging sits in the same parent so the final Directory.Move stays on one volume. The
        // GUID in "N" format makes the name unique.
        var staging = Path.Combine(
            parent,
            ".dornera-recordings-" +
            Guid.NewGuid().ToString("N"));
        // Everything from here on is inside the try, so a failure at any later step removes this
        // directory.
        Directory.CreateDirectory(staging);

        try
        {
            var files =
                new List<RecordingCopyFile>();
            foreach (var path in source)
            {
                token.ThrowIfCancellationRequested();
                // Names follow position, not the source name: the first file becomes 0001.sqlite
                // and the twelfth 0012.sqlite. InspectAsync requires exactly this sequence, and
                // four digits cover the 4096 maximum.
                var name = (files.Count + 1).ToString(
                        "D4",
                        System.Globalization
                            .CultureInfo.InvariantCulture)
                    + ".sqlite";
                var target = Path.Combine(
                    staging,
                    name);
                // The source is opened read-only, so the backup only reads it.
                var backup = Connection(
                    path,
                    SqliteOpenMode.ReadOnly);
                try
                {
                    var output = Connection(
                        target,
                        SqliteOpenMode
                            .ReadWriteCreate);
                    try
                    {
                        await backup.OpenAsync(token);
                        await output.OpenAsync(token);
                        // BackupDatabase is synchronous, so it runs on the thread pool. The token
                        // can stop it from starting but is not passed into the copy itself.
                        await Task.Run(
                            () => backup.BackupDatabase(
                                output),
                            token);
                        using var command =
                            output.CreateCommand();
                        command.CommandText =
                            "PRAGMA journal_mode=DELETE";
                        if (!string.Equals(
                                Convert.ToString(
                                    await command
                                        .ExecuteScalarAsync(
                                            token)),
                                "delete",
                                StringComparison
                                    .OrdinalIgnoreCase))
                        {
                            throw new IOException(
                                "Could not make the recording " +
                                "copy independent of its " +
                                "write journal.");
                        }
                    }
                    finally
                    {
                        // The output is closed before validation and hashing. With pooling off, no
                        // handle stays open on the file.
                        await output.DisposeAsync();
                    }
                }
                finally
                {
                    await backup.DisposeAsync();
                }
                token.ThrowIfCancellationRequested();
                // Taken before the manifest's own UtcNow timestamp. InspectAsync requires each
                // entry's capture time to be no later than the manifest's creation time.
                var verified = DateTimeOffset.UtcNow;
                // Validation uses the same definitions that may later be stored in the manifest,
                // so InspectAsync can repeat it with the same input.
                var descriptor =
                    await ValidateRecordingAsync(
                        target,
                        definitions
                        ?? Array.Empty<ReplayInstrument>(),
                        token);
                // Size and hash are read from the closed file after validation. Only the source's
                // leaf name is kept, because InspectAsync rejects any SourceName containing a
                // directory.
                files.Add(new RecordingCopyFile(
                    name,
                    Path.GetFileName(path),
                    new FileInfo(target).Length,
                    await HashAsync(
                        target,
                        token),
                    verified,
                    descriptor.Kind,
                    descriptor.EventCount,
                    descriptor.LastSequence,
                    descriptor.StartUtc,
                    descriptor.EndUtc,
                    descriptor.HasReceptionOrder,
                    descriptor.SourceRecordingId));
            }
            // Schema version 1 is the only one InspectAsync accepts. The definitions are embedded
            // only when at least one file lacks reception order. Otherwise an empty array is
            // written, because InspectAsync rejects a null list.
            var manifest = new RecordingCopyManifest(
                1,
                productVersion,
                DateTimeOffset.UtcNow,
                files,
                files.Any(f => !f.HasReceptionOrder)
                    ? definitions
                        ?? Array.Empty<ReplayInstrument>()
                    : Array.Empty<ReplayInstrument>());
            // CreateNew fails if a manifest somehow already exists in staging, instead of
            // overwriting it.
            var manifestStream = new FileStream(
                Path.Combine(
                    staging,
                    ManifestName),
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None);
            try
            {
                await JsonSerializer.SerializeAsync(
                    manifestStream,
                    manifest,
                    JsonOptions,
                    token);
            }
            finally
            {
                await manifestStream.DisposeAsync();
            }
            // Re-open exactly as analysis tools will.
            var inspected = await InspectAsync(
                staging,
                token);
            // This is the last point where cancellation is honoured. Once the move succeeds, the
            // bundle exists at its final path.
            token.ThrowIfCancellationRequested();
            // After a successful move the staging path no longer exists, so the finally block
            // leaves the finished bundle alone.
            Directory.Move(staging, destination);
            // Descriptors from the inspection point into staging. Each path is rebased onto the
            // destination, for example staging/0003.sqlite becomes destination/0003.sqlite.
            return new RecordingCopyInspection(
                destination,
                manifest,
                inspected.Recordings
                    .Select(d => d with
                    {
                        Path = Path.Combine(
                            destination,
                            Path.GetFileName(d.Path))
                    })
                    .ToArray());
        }
        finally
        {
            // No final success has moved the bundle.
            if (Directory.Exists(staging))
            {
                // Any failure or cancellation before the move, including one from InspectAsync,
                // removes the partial copy recursively.
                Directory.Delete(staging, true);
            }
        }
    }

    /// <summary>
    /// Opens and fully verifies a bundle; all bytes are
    /// read, hashed and decoded before use.
    /// </summary>
    public async Task<RecordingCopyInspection>
        InspectAsync(
            string directory,
            CancellationToken token = default)
    {
        // The manifest must be a regular file, not a directory or reparse point, and within the
        // size cap before its bytes are read.
        var root = Path.GetFullPath(directory);
        var manifestPath = Path.Combine(
            root,
            ManifestName);
        RequireRegularFile(manifestPath);
        if (new FileInfo(manifestPath).Length
            > MaximumManifestBytes)
        {
            throw new InvalidDataException(
                "Recording manifest is too large.");
        }
        RecordingCopyManifest manifest;
        await using (var file = new FileStream(
            manifestPath,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read))
        {
            // A manifest whose JSON is the literal null deserializes to null and is reported as
            // missing.
            manifest =
                await JsonSerializer
                    .DeserializeAsync<
                        RecordingCopyManifest>(
                            file,
                            JsonOptions,
                            token)
                ?? throw new InvalidDataException(
                    "Missing recording manifest.");
        }
        // A default CreatedUtc or a null or out-of-range Files list means the manifest is
        // incomplete.
        if (manifest.SchemaVersion != 1
            || string.IsNullOrWhiteSpace(
                manifest.ProductVersion)
            || manifest.CreatedUtc == default
            || manifest.Files is null
            || manifest.Files.Count
                is < 1 or > MaximumFiles)
        {
            throw new InvalidDataException(
                "Unsupported or incomplete " +
                "recording manifest.");
        }
        // Every definition needs an instrument, preferences and a non-blank StableKey. Keys must
        // be unique ignoring case, so "A1" and "a1" would fail.
        if (manifest.InitialDefinitions is null
            || manifest.InitialDefinitions.Count
                > MaximumFiles
            || manifest.InitialDefinitions.Any(
                d => d is null
                    || d.Instrument is null
                    || d.Preferences is null
                    || string.IsNullOrWhiteSpace(
                        d.Instrument.StableKey))
            || manifest.InitialDefinitions
                .Select(d => d.Instrument.StableKey)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Count()
                != manifest.InitialDefinitions.Count)
        {
            throw new InvalidDataException(
                "Invalid initial instrument context " +
                "in recording manifest.");
        }

        var
            recordings = new List<
                ReplayArchiveDescriptor>();
        for (var index = 0;
             index < manifest.Files.Count;
             index++)
        {
            token.ThrowIfCancellationRequested();
            var item = manifest.Files[index];
            // The name must equal the expected positional name, for example "0003.sqlite" at index
            // 2. Because of this no entry can point outside the root. The hash must be 64 hex
            // digits and SourceName must be a bare file name.
            if (item is null
                || item.Name != (index + 1)
                        .ToString(
                            "D4",
                            System.Globalization
                                .CultureInfo
                                .InvariantCulture)
                        + ".sqlite"
                || item.Bytes <= 0
                || item.Sha256 is null
                || item.Sha256.Length != 64
                || !item.Sha256.All(Uri.IsHexDigit)
                || item.CapturedUtc == default
                || item.CapturedUtc
                    > manifest.CreatedUtc
                || string.IsNullOrWhiteSpace(
                    item.SourceName)
                || Path.GetFileName(
                    item.SourceName)
                    != item.SourceName)
            {
                throw new InvalidDataException(
                    "Invalid recording entry or " +
                    "path in manifest.");
            }
            var path = Path.Combine(
                root,
                item.Name);
            RequireRegularFile(path);
            // Length and hash are compared before SQLite opens the file, so a file with the wrong
            // bytes is never parsed.
            if (new FileInfo(path).Length
                != item.Bytes
                || !item.Sha256.Equals(
                    await HashAsync(path, token),
                    StringComparison
                        .OrdinalIgnoreCase))
            {
                throw new InvalidDataException(
                    "Recording bytes differ from " +
                    "the manifest: " + item.Name);
            }
            // A -wal or -journal file next to the copy could change what SQLite reads, so its
            // presence is rejected.
            if (File.Exists(path + "-wal")
                || File.Exists(path + "-journal"))
            {
                throw new InvalidDataException(
                    "Recording copy has an " +
                    "unexpected write journal: " +
                    item.Name);
            }
            // Validation uses the definitions from the manifest, not the ones passed to the
            // constructor.
            var descriptor =
                await ValidateRecordingAsync(
                    path,
                    manifest.InitialDefinitions,
                    token);
            // A file may not be swapped between
            // validation and its accepted hash.
            if (descriptor.Kind != item.Kind
                || descriptor.EventCount
                    != item.Events
                || descriptor.LastSequence
                    != item.LastSequence
                || descriptor.StartUtc
                    != item.StartUtc
                || descriptor.EndUtc != item.EndUtc
                || descriptor.HasReceptionOrder
                    != item.HasReceptionOrder
                || descriptor.SourceRecordingId
                    != item.SourceRecordingId
                || !item.Sha256.Equals(
                    await HashAsync(path, token),
                    StringComparison
                        .OrdinalIgnoreCase))
            {
                throw new InvalidDataException(
                    "Recording metadata or content " +
                    "differs from the manifest: " +
                    item.Name);
            }
            recordings.Add(descriptor);
        }
        // Checks the recordings as a set after each one has passed on its own.
        ReplayArchiveOrdering.Validate(recordings);
        return new RecordingCopyInspection(
            root,
            manifest,
            recordings);
    }
    private static async Task<ReplayArchiveDescriptor>
        ValidateRecordingAsync(
            string path,
            IReadOnlyList<ReplayInstrument>
                definitions,
            CancellationToken token)
    {
        // quick_check must return exactly one row reading "ok". No row, any other text, or a
        // second row all fail.
        await using (var connection = Connection(
            path,
            SqliteOpenMode.ReadOnly))
        {
            await connection.OpenAsync(token);
            using var command =
                connection.CreateCommand();
            command.CommandText =
                "PRAGMA quick_check";
            await using var reader =
                await command.ExecuteReaderAsync(
                    token);
            if (!await reader.ReadAsync(token)
                || reader.GetString(0)
                    != "ok"
                || await reader.ReadAsync(token))
            {
                throw new InvalidDataException(
                    "SQLite integrity check failed.");
            }
        }
        // The structural check runs on a closed connection, and the archive then opens the file
        // itself.
        var archive = new V4ReplayArchive(
            definitions);
        var descriptor =
            await archive.InspectAsync(
                path,
                token);
        // A recording with zero or a negative event count is rejected before any events are read.
        if (descriptor.EventCount <= 0)
        {
            throw new InvalidDataException(
                "Recording is empty.");
        }
        // Every event is enumerated and counted. If the number read differs from the count the
        // descriptor reported, verification fails.
        long count = 0;
        await foreach (
            var _ in archive.ReadAsync(
                descriptor,
                token))
        {
            count++;
        }
        if (count != descriptor.EventCount)
        {
            throw new InvalidDataException(
                "Recording event count changed " +
                "during verification.");
        }
        return descriptor;
    }
    /// <summary>
    /// Pooling is off so that disposing a connection really closes the file. This matters before
    /// hashing, moving or deleting the staging directory.
    /// </summary>
    private static SqliteConnection Connection(
        string path,
        SqliteOpenMode mode)
        => new(new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = mode,
            Pooling = false
        }.ToString());

    /// <summary>
    /// Reads with a 128 KiB buffer and a sequential-scan hint. Convert.ToHexString returns
    /// uppercase hex, which is why hash comparisons ignore case.
    /// </summary>
    private static async Task<string>
        HashAsync(
            string path,
            CancellationToken token)
    {
        await using var stream = new FileStream(
            path,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read,
            128 * 1024,
            FileOptions.Asynchronous
            | FileOptions.SequentialScan);
        var hash =
            await SHA256.HashDataAsync(
                stream,
                token);
        return Convert.ToHexString(hash);
    }

    private static void RequireRegularFile(
        string path)
    {
        // Rejects missing paths, directories and reparse points such as symbolic links. Only plain
        // files directly present are accepted.
        if (!File.Exists(path)
            || (File.GetAttributes(path)
                    & (FileAttributes.Directory
                       | FileAttributes
                           .ReparsePoint)) != 0)
        {
            throw new InvalidDataException(
                "A recording copy requires regular " +
                "local files: " +
                Path.GetFileName(path));
        }
    }
}
