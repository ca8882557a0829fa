/*
 * Keeps verified copies of legacy exchange sources, one folder per copy, each holding exactly a
 * compressed source and a JSON receipt. ImportAsync writes both files into a ".import-" staging
 * folder and verifies them with InspectAsync. It then renames the folder to its bare id, so
 * PublishedDirectories and ListAsync see only finished copies. InspectAsync re-reads the source
 * through LegacyExchangeReader and checks the hash, size and row count against the receipt.
 * ExportAsync copies a previewed source through AtomicFileExport and checks the hash before and
 * after writing.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TALRIVO.Persistence;

/// <summary>Protected library of verified legacy exchange copies, one folder per copy.</summary>
public sealed class LegacyExchangeLibrary
{
    /// <summary>
    /// Disallowing unmapped members makes a receipt with any unknown property fail to deserialize.
    /// Indentation only affects receipts written by ImportAsync.
    /// </summary>
    static readonly JsonSerializerOptions Json = new()
    {
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
        WriteIndented = true
    };
    public const string FolderName = "legacy-exchanges", SourceName = "source.xml.zip", ReceiptName = "receipt.json";
    public LegacyExchangeLibrary(string directory) { DirectoryPath = CanonicalBoundary(directory); }
    public string DirectoryPath { get; }
    /// <summary>
    /// Expects '/' separators and exactly three segments. For example, "legacy-exchanges/&lt;32 hex
    /// digits&gt;/receipt.json" passes, while a ".import-" staging folder fails the "N" Guid parse.
    /// </summary>
    public static bool IsMemberPath(string relative)
    {
        var p = relative.Split('/');
        return p.Length == 3 && p[0] == FolderName && Guid.TryParseExact(p[1], "N", out _) && p[2] is SourceName or ReceiptName;
    }

    /// <summary>
    /// Returns an empty list when the root is missing and throws if the root is a file. Every entry
    /// must be a directory named as a bare Guid or ".import-" plus a Guid. Staging folders are
    /// checked but skipped, and the result is sorted ordinally.
    /// </summary>
    public static IReadOnlyList<string> PublishedDirectories(string root)
    {
        root = CanonicalBoundary(root);
        if (!Directory.Exists(root))
        {
            if (File.Exists(root)) throw new IOException("The legacy library path is a file.");
            return [];
        }
        RequirePlain(root);
        var result = new List<string>();
        foreach (var item in Directory.EnumerateFileSystemEntries(root))
        {
            RequirePlain(item);
            var name = Path.GetFileName(item);
            // name[8..] drops the eight characters of ".import-".
            if (!Directory.Exists(item) ||
                !((name.StartsWith(".import-", StringComparison.Ordinal) &&
                   Guid.TryParseExact(name[8..], "N", out _)) ||
                  Guid.TryParseExact(name, "N", out _)))
                throw new InvalidDataException("Unexpected legacy library member: " + name);
            if (!name.StartsWith(".import-", StringComparison.Ordinal))
            {
                result.Add(item);
                // Throws on the 10,001st published copy, after linked-path checks have already run
                // on earlier entries.
                if (result.Count > 10_000) throw new InvalidDataException("Legacy library exceeds 10,000 copies.");
            }
        }
        return result.Order(StringComparer.Ordinal).ToArray();
    }
    /// <summary>
    /// Inspects every copy in full, reading and hashing each source. One invalid copy therefore
    /// makes the whole listing throw, and the rest are ordered newest import first.
    /// </summary>
    public async Task<IReadOnlyList<LegacyExchangeEntry>> ListAsync(CancellationToken token = default)
    {
        var entries = new List<LegacyExchangeEntry>();
        foreach (var path in PublishedDirectories(DirectoryPath))
        {
            var (receipt, _) = await InspectAsync(path, token);
            entries.Add(new(path, receipt));
        }
        return entries.OrderByDescending(entry => entry.Receipt.ImportedUtc).ToArray();
    }

    public static async Task<(LegacyExchangeReceipt Receipt, LegacyExchangeDataset Dataset)> InspectAsync(string path, CancellationToken token = default)
    {
        path = CanonicalBoundary(path);
        RequirePlain(path);
        // A staged copy is verified under its ".import-" name before it is published under its id.
        var name = Path.GetFileName(path);
        // The id comes from the folder name with any ".import-" prefix removed, and it must match
        // the receipt's Id below.
        if (!Guid.TryParseExact(name.StartsWith(".import-", StringComparison.Ordinal) ? name[".import-".Length..] : name, "N", out var id)) throw new InvalidDataException("Invalid legacy copy identity.");
        var entries = Directory.GetFileSystemEntries(path);
        foreach (var entry in entries) RequirePlain(entry);
        // Exactly the two member files are allowed, and any subdirectory fails.
        if (entries.Any(Directory.Exists) || !entries.Select(Path.GetFileName).ToHashSet(StringComparer.Ordinal).SetEquals([SourceName, ReceiptName]))
            throw new InvalidDataException("Legacy copy contains missing or unexpected files.");
        var receiptFile = Path.Combine(path,
            ReceiptName);
        // The size is checked before reading, so a receipt over 16 KiB is never loaded.
        if (new FileInfo(receiptFile).Length > 16 * 1024)
            throw new InvalidDataException("Oversized legacy receipt.");
        var before = await File.ReadAllBytesAsync(receiptFile, token);
        var receipt = JsonSerializer.Deserialize<LegacyExchangeReceipt>(before, Json) ?? throw new InvalidDataException("Missing legacy receipt.");
        // Receipts are accepted only with schema 1, a defined family, a 1–1024 character name and
        // 1 byte to 64 MiB of source. They also need 0–100,000 rows, a non-default timestamp and a
        // 64 hex digit hash.
        if (receipt.SchemaVersion != 1 || receipt.Id != id || !Enum.IsDefined(receipt.Family) ||
            string.IsNullOrWhiteSpace(receipt.OriginalName) || receipt.OriginalName.Length > 1_024 ||
            receipt.Bytes is <= 0 or > 64L * 1024 * 1024 || receipt.Rows is < 0 or > 100_000 ||
            receipt.ImportedUtc == default || receipt.Sha256?.Length != 64 || !receipt.Sha256.All(Uri.IsHexDigit))
            throw new InvalidDataException("Invalid legacy receipt.");
        var dataset = await LegacyExchangeReader.ReadAsync(Path.Combine(path, SourceName), receipt.Family, token);
        // The receipt is read again after the source so that a change made during verification is
        // caught by the byte comparison below.
        var after = await File.ReadAllBytesAsync(receiptFile, token);
        // Hash strings are compared with ordinal, case-sensitive equality.
        if (receipt.Sha256 != dataset.Sha256 || receipt.Bytes != dataset.CompressedBytes.Length || receipt.Rows != dataset.Rows.Count || !before.SequenceEqual(after))
            throw new IOException("The legacy copy changed or differs from its receipt.");
        return (receipt, dataset);
    }
    public async Task<LegacyExchangeEntry> ImportAsync(LegacyExchangeDataset preview, CancellationToken token = default, string? originalName = null)
    {
        // Recomputes SHA-256 over CompressedBytes as uppercase hex and checks the length and row
        // counts, so a preview whose fields disagree is refused before anything is written.
        if (preview.CompressedBytes.LongLength != preview.Bytes ||
            preview.Rows.Count != preview.Document.Rows.Count ||
            preview.Sha256 != Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(preview.CompressedBytes)))
            throw new ArgumentException("The preview is not a sealed verified legacy source.", nameof(preview));
        var value = originalName ?? Path.GetFileName(preview.Path);
        // The limit counts UTF-8 bytes. A whitespace-only name passes here, but InspectAsync
        // rejects it, so staging fails and is discarded.
        if (Encoding.UTF8.GetByteCount(value) is < 1 or > 1_024) throw new ArgumentException("Use a 1–1024 byte source name.", nameof(originalName));
        var sha = preview.Sha256;
        var root = AtomicFileExport.ResolvePath(DirectoryPath, 0);
        Directory.CreateDirectory(root);
        // Staging left over from earlier imports is handed to CleanupStaging before a new id is
        // chosen.
        AtomicFileExport.CleanupStaging(root);
        var id = Guid.NewGuid();
        var final = Path.Combine(DirectoryPath, id.ToString("N"));
        var target = AtomicFileExport.ResolvePath(final, 0);
        // The resolved target must sit directly in the resolved root under the new id. The
        // directory comparison ignores case.
        if (!string.Equals(Path.GetDirectoryName(target), root, StringComparison.OrdinalIgnoreCase) ||
            Path.GetFileName(target) != id.ToString("N"))
            throw new IOException("The legacy library destination escaped its verified directory.");
        // The staging folder is a sibling of the target, so publishing is a rename within one
        // directory.
        var temporary = Path.Combine(Path.GetDirectoryName(target)!, ".import-" + id.ToString("N"));
        if (File.Exists(temporary) || Directory.Exists(temporary) || File.Exists(target) || Directory.Exists(target))
            throw new IOException("The legacy library destination already exists.");
        Directory.CreateDirectory(temporary);
        bool published = false;
        try
        {
            await File.WriteAllBytesAsync(Path.Combine(temporary, SourceName), preview.CompressedBytes, token);
            var receipt = new LegacyExchangeReceipt(
                1, id, preview.Format.Family, originalName ?? Path.GetFileName(preview.Path),
                preview.Sha256, preview.CompressedBytes.LongLength, preview.Rows.Count,
                DateTimeOffset.UtcNow);
            await File.WriteAllBytesAsync(Path.Combine(temporary, ReceiptName), JsonSerializer.SerializeToUtf8Bytes(receipt, Json), token);
            // Verifies the staged files through the same checks applied to published copies before
            // anything becomes visible.
            var verified = await InspectAsync(temporary, token);
            if (verified.Receipt.Sha256 != sha) throw new IOException("Staged legacy copy failed verification.");
            // Checked again because staging takes time and the earlier existence check is no
            // longer current.
            if (File.Exists(target) || Directory.Exists(target)) throw new IOException("The legacy destination appeared during staging.");
            // After this rename the copy appears to PublishedDirectories under its bare id.
            Directory.Move(temporary, target);
            published = true;
            return new(target, verified.Receipt);
        }
        finally { if (!published) AtomicFileExport.DiscardStaging(final); }
    }

    /// <summary>
    /// The destination is refused inside the protected directory, when one is given. It is also
    /// refused inside the nearest ancestor of the source that holds the marker file named below.
    /// </summary>
    public static async Task ExportAsync(LegacyExchangeDataset preview, string destination, string? protectedDirectory = null, CancellationToken token = default)
    {
        if (protectedDirectory is not null)
        {
            try { AtomicFileExport.ValidateOutsideDirectory(destination, protectedDirectory); }
            catch (IOException ex) { throw new IOException("Choose an export destination outside the protected data folder.", ex); }
        }
        // The walk goes upward from the source's folder and stops at the first ancestor containing
        // the marker, so only that nearest folder is guarded.
        for (var folder = Path.GetDirectoryName(AtomicFileExport.ResolvePath(preview.Path, 0)); folder is not null; folder = Path.GetDirectoryName(folder))
            if (File.Exists(Path.Combine(folder, "dornera-workstation.json")))
            {
                try { AtomicFileExport.ValidateOutsideDirectory(destination, folder); }
                catch (IOException ex) { throw new IOException("Choose an export destination outside the source backup folder.", ex); }
                break;
            }
        await AtomicFileExport.PublishAsync(destination, async (temporary, ct) =>
        {
            // Re-reads the source so the export fails if its hash changed since the preview.
            var current = await LegacyExchangeReader.ReadAsync(preview.Path, preview.Format.Family, ct);
            if (current.Sha256 != preview.Sha256) throw new IOException("The source changed since preview. Open it again before export.");
            await File.WriteAllBytesAsync(temporary, current.CompressedBytes, ct);
            // Reads the written temporary file back and requires its hash to equal the preview's
            // before PublishAsync proceeds.
            var saved = await LegacyExchangeReader.ReadAsync(temporary, current.Format.Family, ct);
            if (saved.Sha256 != preview.Sha256) throw new IOException("The exported legacy copy differs from the source.");
        }, [preview.Path], false, token);
    }

    /// <summary>
    /// Walks from the full path up through every ancestor and throws on any existing entry marked
    /// as a reparse point. Components that do not exist are skipped.
    /// </summary>
    static void RequirePlain(string path)
    {
        for (var item = Path.GetFullPath(path); !string.IsNullOrEmpty(item); item = Path.GetDirectoryName(item))
            if ((File.Exists(item) || Directory.Exists(item)) && (File.GetAttributes(item) & FileAttributes.ReparsePoint) != 0)
                throw new IOException("Legacy library members cannot use linked paths.");
    }
    /// <summary>
    /// Only the parent is resolved through AtomicFileExport.ResolvePath, and the last name is kept
    /// as given, so a link at the final component is left for RequirePlain to detect.
    /// </summary>
    static string CanonicalBoundary(string path)
    {
        var full = Path.GetFullPath(path);
        return Path.Combine(AtomicFileExport.ResolvePath(Path.GetDirectoryName(full)!, 0), Path.GetFileName(full));
    }
}
