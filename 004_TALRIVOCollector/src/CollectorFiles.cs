using System.Text.Json;

namespace TALRIVO.Collector;

/// <summary>JSON state files of the collector: read whole, written whole through a temporary file.</summary>
public static class CollectorFiles
{
    /// <summary>Returns the stored value, or the default when the file does not exist.</summary>
    public static async Task<T?> ReadAsync<T>(string path, CancellationToken ct)
    {
        if (!File.Exists(path)) return default;
        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<T>(stream, CollectorApiClient.JsonOptions, ct);
    }

    public static async Task WriteAtomicAsync<T>(string path, T value, CancellationToken ct)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await using (var stream = File.Create(temporary))
                await JsonSerializer.SerializeAsync(stream, value, CollectorApiClient.JsonOptions, ct);
            File.Move(temporary, path, true);
        }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }
}
