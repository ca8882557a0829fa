using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// Keeps the last verification of each recording, so an unchanged recording checked against the
/// same instrument definitions is not read again. An entry is found only while the recording's
/// file stamp is the one taken when the verification started.
/// </summary>
public sealed class ReplayInspectionCache(string directory, IReadOnlyList<ReplayInstrument> definitions)
{
    private readonly string _definitionsHash = Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(definitions)));

    /// <summary>The verified descriptor, its coverage and the running figures shown with it.</summary>
    public sealed record Inspection(
        ReplayArchiveDescriptor Descriptor,
        ReplayCoverageReport Coverage,
        IReadOnlyList<ReplayCoverageAnalyzer.InstrumentProgress> Figures);

    private sealed record Entry(string Stamp, Inspection Inspection);

    /// <summary>Size and write time of the file and of its write-ahead log; "missing" when absent.</summary>
    public static string Stamp(string path)
    {
        static string Part(string file)
        {
            var info = new FileInfo(file);
            return info.Exists ? $"{info.Length}:{info.LastWriteTimeUtc.Ticks}" : "missing";
        }
        return Part(path) + "/" + Part(path + "-wal");
    }

    public async Task<Inspection?> TryLoadAsync(ReplayArchiveDescriptor descriptor, CancellationToken cancellationToken = default)
    {
        var file = EntryPath(descriptor.Path);
        if (!File.Exists(file)) return null;
        try
        {
            await using var input = File.OpenRead(file);
            var entry = await JsonSerializer.DeserializeAsync<Entry>(input, cancellationToken: cancellationToken);
            return entry is not null && entry.Stamp == Stamp(descriptor.Path) ? entry.Inspection : null;
        }
        catch (JsonException)
        {
            // An unreadable entry only means the recording is verified again.
            return null;
        }
    }

    /// <summary>Replaces the recording's entry; the stamp is the one taken before the verification read it.</summary>
    public async Task SaveAsync(Inspection inspection, string stamp, CancellationToken cancellationToken = default)
    {
        Directory.CreateDirectory(directory);
        var file = EntryPath(inspection.Descriptor.Path);
        var temporary = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await File.WriteAllBytesAsync(temporary, JsonSerializer.SerializeToUtf8Bytes(new Entry(stamp, inspection)), cancellationToken);
            File.Move(temporary, file, overwrite: true);
        }
        finally
        {
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }

    private string EntryPath(string recording) => Path.Combine(directory,
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(recording) + "|" + _definitionsHash))) + ".json");
}
