/*
 * Wraps an audio output so that playback requests go through a dispatch queue, which invokes the
 * wrapped service's PlayAsync, while voice listing goes straight to the output. PlayAsync returns
 * as soon as the cue is enqueued, so callers never see playback failures through that task; they
 * read LastError instead.
 */
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

public sealed class QueuedDesktopAudioService : IDesktopAudioService, IAsyncDisposable
{
    private readonly IDesktopAudioService _output;
    private readonly AudioDispatchQueue _queue;

    public QueuedDesktopAudioService(IDesktopAudioService output)
    {
        _output = output;
        _queue = new AudioDispatchQueue(_output.PlayAsync);
    }

    public ValueTask<IReadOnlyList<SpeechVoice>> ListVoicesAsync(CancellationToken cancellationToken = default)
        => _output.ListVoicesAsync(cancellationToken);

    public ValueTask PlayAsync(AudioCue cue, CancellationToken cancellationToken = default)
    {
        // The task completes on enqueue, not when the cue has finished playing.
        _queue.Enqueue(cue, cancellationToken);

        return ValueTask.CompletedTask;
    }

    public void SetEnabled(bool enabled)
        => _queue.SetEnabled(enabled);

    public Exception? LastError => _queue.LastError;

    public ValueTask StopAsync() => _queue.StopAsync();
    public ValueTask DisposeAsync() => _queue.DisposeAsync();
}
