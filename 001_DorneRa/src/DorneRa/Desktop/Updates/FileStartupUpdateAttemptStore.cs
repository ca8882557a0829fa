using System.Text.Json;

namespace DorneRa.Desktop.Updates;

/// <summary>
/// Remembers the version a startup update last tried to install, so the next start can tell
/// whether that update took.
/// </summary>
internal sealed class FileStartupUpdateAttemptStore(string path)
{
    private sealed record Attempt(string Version, DateTimeOffset AttemptedAtUtc);

    /// <summary>
    /// An unreadable file counts as no attempt.
    /// </summary>
    public string? Load()
    {
        try
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<Attempt>(File.ReadAllText(path))?.Version : null;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    public void Save(string version)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(new Attempt(version, DateTimeOffset.UtcNow)));
    }

    public void Clear() => File.Delete(path);
}
