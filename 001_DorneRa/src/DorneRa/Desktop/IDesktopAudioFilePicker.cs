/*
 * Picks a wave audio file asynchronously from an optional current path, and the resulting path may
 * be null.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DorneRa.Desktop;
public interface IDesktopAudioFilePicker
{
    Task<string?> PickWaveFileAsync(string? currentPath, CancellationToken cancellationToken);
}
