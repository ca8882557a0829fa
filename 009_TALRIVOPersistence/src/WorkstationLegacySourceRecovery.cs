/*
 * Lists and restores archived legacy exchange source copies from an inspected backup bundle into a
 * local library. ListAsync reads the bundle's legacy exchange library and requires its expected
 * file names to match the manifest entries under the same prefix exactly. It then checks each
 * entry's source and receipt against the manifest. RecoverAsync re-inspects the bundle and insists
 * its manifest hash still matches the one the caller previewed. For each selected id it re-checks
 * the copy, then imports it. Cancellation and I/O-type failures stop the loop but still return the
 * copies already imported.
 */
using System.IO.Compression;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Xml;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

public sealed record RecoveredLegacySource(
    LegacyExchangeReceipt Archived,
    LegacyExchangeEntry Local);

public sealed record LegacySourceRecoveryResult(
    IReadOnlyList<RecoveredLegacySource> Copies,
    bool Cancelled,
    string? Error)
{
    /// <summary>
    /// True only when the loop finished; Copies can still hold imported items when this is false.
    /// </summary>
    public bool Complete => !Cancelled && Error is null;
}

public static class WorkstationLegacySourceRecovery
{
    public static async Task<IReadOnlyList<LegacyExchangeEntry>> ListAsync(
        WorkstationBundleInspection bundle,
        CancellationToken token = default)
    {
        var entries = await new LegacyExchangeLibrary(
            Path.Combine(bundle.Directory, "data", "legacy-exchanges")).ListAsync(token);
        // Manifest names use this fixed forward-slash prefix, while the library itself is opened
        // through Path.Combine.
        const string prefix = "data/legacy-exchanges/";
        // Each listed entry must account for exactly two manifest files, named by its id in "N"
        // format (32 hex digits, no hyphens).
        var expected = entries.SelectMany(e => new[]
        {
            prefix + e.Receipt.Id.ToString("N") + "/source.xml.zip",
            prefix + e.Receipt.Id.ToString("N") + "/receipt.json"
        }).ToHashSet(StringComparer.Ordinal);
        var archived = bundle.Manifest.Files
            .Where(f => f.Name.StartsWith(prefix, StringComparison.Ordinal))
            .Select(f => f.Name)
            .ToHashSet(StringComparer.Ordinal);
        // SetEquals rejects both a manifest file with no listed entry and a listed entry whose
        // files are missing; two entries must match exactly four names.
        if (!expected.SetEquals(archived))
            throw new IOException("The source-copy inventory differs from the verified backup manifest.");
        foreach (var entry in entries)
            await CheckManifestAsync(bundle, entry, token);
        return entries;
    }

    private static async Task CheckManifestAsync(
        WorkstationBundleInspection bundle,
        LegacyExchangeEntry entry,
        CancellationToken token)
    {
        var prefix = "data/legacy-exchanges/" + entry.Receipt.Id.ToString("N") + "/";
        // SingleOrDefault throws if the same name appears twice in the manifest.
        var source = bundle.Manifest.Files.SingleOrDefault(
            f => f.Name == prefix + "source.xml.zip");
        var receipt = bundle.Manifest.Files.SingleOrDefault(
            f => f.Name == prefix + "receipt.json");
        // The receipt bytes are read once, so the same bytes are measured, hashed and deserialized
        // for comparison with the listed receipt.
        var bytes = await File.ReadAllBytesAsync(
            Path.Combine(entry.Directory, "receipt.json"), token);
        if (source is null || receipt is null || source.Sha256 != entry.Receipt.Sha256
            || source.Bytes != entry.Receipt.Bytes || receipt.Bytes != bytes.Length
            || receipt.Sha256 != Convert.ToHexString(SHA256.HashData(bytes))
            || JsonSerializer.Deserialize<LegacyExchangeReceipt>(bytes) != entry.Receipt)
            throw new IOException("A source copy differs from the verified backup manifest.");
    }

    public static async Task<LegacySourceRecoveryResult> RecoverAsync(
        string directory,
        string expectedManifestSha256,
        IEnumerable<Guid> selectedIds,
        LegacyExchangeLibrary destination,
        IProgress<RecoveredLegacySource>? progress = null,
        CancellationToken token = default)
    {
        // Materialized once, so the caller's sequence is enumerated only here.
        var ids = selectedIds.ToArray();
        // Rejects an empty or repeated selection before any I/O; for example, [a, a] gives a
        // distinct count of 1 against a length of 2.
        if (ids.Length == 0 || ids.Distinct().Count() != ids.Length)
            throw new ArgumentException(
                "Choose at least one source copy, without duplicate identities.",
                nameof(selectedIds));
        var bundle = await new WorkstationBundleStore().InspectAsync(directory, token);
        // Ties recovery to the exact bundle the user previewed.
        if (bundle.ManifestSha256 != expectedManifestSha256)
            throw new IOException("The backup changed since preview. Open it again.");
        // The two directories are validated against each other in both orders.
        AtomicFileExport.ValidateOutsideDirectory(destination.DirectoryPath, bundle.Directory);
        AtomicFileExport.ValidateOutsideDirectory(bundle.Directory, destination.DirectoryPath);
        // Fails with an exception if two entries share a receipt id.
        var entries = (await ListAsync(bundle, token)).ToDictionary(e => e.Receipt.Id);
        if (ids.Any(id => !entries.ContainsKey(id)))
            throw new InvalidOperationException(
                "A selected source copy is absent from the verified backup.");
        var recovered = new List<RecoveredLegacySource>();
        try
        {
            foreach (var id in ids)
            {
                // Checked once per id, so cancellation takes effect between imports and leaves
                // earlier imports in place.
                token.ThrowIfCancellationRequested();
                var entry = entries[id];
                // Re-reads the source and checks it against both the listed receipt and the
                // manifest just before import, because the files may have changed since listing.
                var (receipt, dataset) = await LegacyExchangeLibrary.InspectAsync(
                    entry.Directory, token);
                if (receipt != entry.Receipt)
                    throw new IOException("A source receipt changed during recovery.");
                await CheckManifestAsync(bundle, entry, token);
                // Passes the receipt's original name so the local copy keeps it.
                var local = await destination.ImportAsync(
                    dataset, token, receipt.OriginalName);
                var item = new RecoveredLegacySource(receipt, local);
                recovered.Add(item);
                progress?.Report(item);
            }
            return new(recovered.AsReadOnly(), false, null);
        }
        catch (OperationCanceledException)
        {
            return new(recovered.AsReadOnly(), true, null);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or InvalidDataException or JsonException or XmlException)
        {
            return new(recovered.AsReadOnly(), false, ex.Message);
        }
    }
}
