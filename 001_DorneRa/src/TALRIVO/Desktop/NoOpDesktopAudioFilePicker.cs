/*
 * Picker that always completes with null, so no file is chosen.
 */
namespace TALRIVO.Desktop;

public sealed class NoOpDesktopAudioFilePicker : IDesktopAudioFilePicker
{
	public Task<string?> PickWaveFileAsync(string? currentPath, CancellationToken cancellationToken)
	{
		return Task.FromResult<string?>(null);
	}
}
