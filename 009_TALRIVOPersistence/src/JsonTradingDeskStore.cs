using System.Text.Json;
using TALRIVO.Application.Services;

namespace TALRIVO.Persistence;

/// <summary>
/// Keeps the trading desk's presentation and scan settings in one JSON file; a missing file gives
/// the defaults.
/// </summary>
public sealed class JsonTradingDeskStore : ITradingDeskStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly string _path;

    /// <summary>
    /// The path is resolved once, so a later change of the current directory does not move the
    /// file.
    /// </summary>
    public JsonTradingDeskStore(string path)
    {
        _path = Path.GetFullPath(path);
    }

    public async Task<TradingDeskPresentation> LoadAsync(CancellationToken cancellationToken = default)
    {
        if (!File.Exists(_path))
        {
            return new TradingDeskPresentation();
        }

        await using var stream = File.OpenRead(_path);
        // A missing file gives the defaults. A file holding JSON null throws instead, and text
        // that does not parse throws JsonException.
        return await JsonSerializer.DeserializeAsync<TradingDeskPresentation>(stream, Options, cancellationToken)
            ?? throw new InvalidDataException("The saved trading desk settings are empty.");
    }

    /// <summary>
    /// The settings are serialized only to the temporary path handed in, never to _path directly.
    /// </summary>
    public Task SaveAsync(TradingDeskPresentation presentation, CancellationToken cancellationToken = default) =>
        AtomicFileExport.PublishAsync(_path, async (temporary, token) =>
        {
            await using var stream = File.Create(temporary);
            await JsonSerializer.SerializeAsync(stream, presentation, Options, token);
        }, [], overwrite: true, cancellationToken);
}
