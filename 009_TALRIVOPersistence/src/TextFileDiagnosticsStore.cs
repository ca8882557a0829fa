using System.Text;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// Appends broker diagnostics to a plain text log, one JSON line per event.
/// </summary>
public sealed class TextFileDiagnosticsStore : IDiagnosticsStore
{
    private readonly string _path;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public TextFileDiagnosticsStore(string path)
    {
        _path = Path.GetFullPath(path);
    }

    public async ValueTask AppendAsync(IBrokerDiagnosticsEvent entry, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            await File.AppendAllTextAsync(_path, JsonSerializer.Serialize(entry) + Environment.NewLine, Encoding.UTF8, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Returns at most take of the last logged entries, newest first; a missing log gives an empty
    /// list.
    /// </summary>
    public async ValueTask<IReadOnlyList<IBrokerDiagnosticsEvent>> LoadRecentAsync(int take, CancellationToken cancellationToken = default)
    {
        if (take <= 0 || !File.Exists(_path))
        {
            return Array.Empty<IBrokerDiagnosticsEvent>();
        }

        var lines = await File.ReadAllLinesAsync(_path, Encoding.UTF8, cancellationToken).ConfigureAwait(false);
        return lines
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .TakeLast(take)
            .Reverse()
            .Select(line => JsonSerializer.Deserialize<IBrokerDiagnosticsEvent>(line)
                ?? throw new InvalidDataException("Invalid diagnostics log line."))
            .ToArray();
    }
}
