using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// Keeps the workspace layout in one JSON file. A missing file means no saved layout; a file that
/// does not parse is reported rather than replaced.
/// </summary>
public sealed class JsonWorkspaceLayoutStore : IWorkspaceLayoutStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly string _path;

    public JsonWorkspaceLayoutStore(string path)
    {
        _path = Path.GetFullPath(path);
    }

    public async ValueTask<WorkspaceLayoutDocument?> LoadAsync(CancellationToken cancellationToken = default)
    {
        if (!File.Exists(_path))
        {
            return null;
        }

        await using var stream = File.OpenRead(_path);
        return await JsonSerializer.DeserializeAsync<WorkspaceLayoutDocument>(stream, Options, cancellationToken)
            ?? throw new InvalidDataException("The saved workspace layout is empty.");
    }

    /// <summary>
    /// The file is replaced in one move, so a failed save leaves the previous layout in place.
    /// </summary>
    public async ValueTask SaveAsync(WorkspaceLayoutDocument document, CancellationToken cancellationToken = default)
    {
        await AtomicFileExport.PublishAsync(_path, async (temporary, token) =>
        {
            await using var stream = File.Create(temporary);
            await JsonSerializer.SerializeAsync(stream, document, Options, token);
        }, [], overwrite: true, cancellationToken);
    }
}
