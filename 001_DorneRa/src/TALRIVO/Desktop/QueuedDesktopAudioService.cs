using System.Runtime.Versioning;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

/// <summary>
/// Desktop output queue: playback still flows through the wrapped <see cref="IDesktopAudioService"/>,
/// while cues are enqueued asynchronously so callers never block on playback.
/// </summary>
public sealed class QueuedDesktopAudioService : IDesktopAudioService, IAsyncDisposable
{
    private IDesktopAudioService _output;
    private readonly AudioDispatchQueue _queue;

    public QueuedDesktopAudioService(IDesktopAudioService output)
    {
        _output = output;
        // The queue holds a bound delegate to the wrapped PlayAsync, so it captures the output
        // passed here; reassigning _output later would not change where queued cues play. 64 is
        // passed as a capacity-style limit.
        _queue = new AudioDispatchQueue(_output.PlayAsync, null, 64);
    }

    /// <summary>
    /// Voice listing bypasses the queue and awaits the wrapped output.
    /// </summary>
    public ValueTask<IReadOnlyList<SpeechVoice>> ListVoicesAsync(CancellationToken cancellationToken = default) =>
        _output.ListVoicesAsync(cancellationToken);

    public ValueTask PlayAsync(AudioCue cue, CancellationToken cancellationToken = default)
    {
        // The queue makes the call fire-and-forget.
        _queue.Enqueue(cue, cancellationToken);
        // Completes immediately; playback failures surface through LastError, not to this caller.
        return ValueTask.CompletedTask;
    }

    public void SetEnabled(bool enabled) => _queue.SetEnabled(enabled);

    public Exception? LastError => _queue.LastError;

    /// <summary>
    /// Stops through the queue, not the wrapped output directly.
    /// </summary>
    public ValueTask StopAsync() => _queue.StopAsync();

    public ValueTask DisposeAsync() => _queue.DisposeAsync();
}
