using System.Text.Json;

namespace TALRIVO.Commercial;

/// <summary>Small JSON state files written whole: a temp file then a replacing move.</summary>
internal static class JsonFile
{
    /// <summary>
    /// A missing file reads as default, which is null for reference types.
    /// </summary>
    public static async Task<T?> ReadAsync<T>(string path, CancellationToken token) =>
        File.Exists(path) ? JsonSerializer.Deserialize<T>(await File.ReadAllTextAsync(path, token), CommercialHttp.Json) : default;

    public static async Task WriteAsync<T>(string path, T value, CancellationToken token)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await File.WriteAllTextAsync(temporary, JsonSerializer.Serialize(value, CommercialHttp.Json), token);
            // The target is replaced only by this move, so a failed write leaves the old file
            // whole.
            File.Move(temporary, path, true);
        }
        finally
        {
            // Removes the temporary file when the write or the move failed.
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }
}
