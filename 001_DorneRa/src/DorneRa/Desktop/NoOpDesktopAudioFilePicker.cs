/*
 * Returns null for every pick, as when the user picks nothing.
 */
namespace DorneRa.Desktop;

public sealed class NoOpDesktopAudioFilePicker : IDesktopAudioFilePicker
{
    public Task<string?> PickWaveFileAsync(string? currentPath, CancellationToken cancellationToken)
        => Task.FromResult<string?>(null);
}
