/*
 * Audio service that does nothing: listing voices yields an empty list, and playing a cue
 * completes at once.
 */
using TALRIVO.Application;
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

public sealed class NoOpDesktopAudioService : IDesktopAudioService
{
	public ValueTask<IReadOnlyList<SpeechVoice>> ListVoicesAsync(CancellationToken cancellationToken = default)
	{
		return ValueTask.FromResult<IReadOnlyList<SpeechVoice>>(Array.Empty<SpeechVoice>());
	}

	public ValueTask PlayAsync(AudioCue cue, CancellationToken cancellationToken = default)
	{
		return ValueTask.CompletedTask;
	}
}
