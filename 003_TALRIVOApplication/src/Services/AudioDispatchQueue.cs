/*
 * Plays audio cues one at a time on a background worker. The cues come from a keyed pending map
 * that Enqueue fills and the worker drains. Each cue's key combines its kind and instrument, so a
 * queued cue is overwritten by a newer one with the same key. When the map is full, the
 * lowest-priority oldest cue is evicted. The worker always takes the highest-priority oldest cue
 * and publishes it as the active cue under the shared lock. Enqueue, SetEnabled, StopAsync and
 * DisposeAsync can all interrupt the active cue through its cancellation source.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Runs one bounded player per audio consumer. A newer price alert replaces an
/// older alert for the same instrument, critical operator-attention cues are
/// prioritized and fresh ones may interrupt a low-severity alert, and queued and
/// active alerts are dropped when toggled off or disposed.
/// </summary>
public sealed class AudioDispatchQueue : IAsyncDisposable
{
    private readonly object _sync = new();
    private readonly Dictionary<string, Pending> _pending = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Capped at one count, so it only signals that work exists. The worker drains the whole map
    /// per wake, and surplus releases are ignored.
    /// </summary>
    private readonly SemaphoreSlim _wake = new(0, 1);
    private readonly CancellationTokenSource _lifetime = new();
    private readonly Func<AudioCue, CancellationToken, ValueTask> _play;
    private readonly TimeProvider _clock;
    private readonly int _capacity;
    private readonly Task _worker;

    /// <summary>
    /// These three fields describe the cue currently playing. They are set and cleared only under
    /// _sync.
    /// </summary>
    private CancellationTokenSource? _activeCancellation;
    private AudioCue? _active;
    private TaskCompletionSource? _activeFinished;
    /// <summary>
    /// Increases with every enqueue and breaks priority ties, so cues of equal priority play and
    /// are evicted oldest first.
    /// </summary>
    private long _sequence;
    private bool _enabled = true;
    private bool _disposed;

    public AudioDispatchQueue(
        Func<AudioCue, CancellationToken, ValueTask> play,
        TimeProvider? clock = null,
        int capacity = 64)
    {
        if (capacity < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(capacity));
        }

        _play = play;
        _clock = clock ?? TimeProvider.System;
        _capacity = capacity;
        _worker = Task.Run(ConsumeAsync);
    }

    public int PendingCount
    {
        get
        {
            lock (_sync)
            {
                return _pending.Count;
            }
        }
    }

    public Exception? LastError { get; private set; }

    public void Enqueue(
        AudioCue cue,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Muted or stale cues are dropped before taking the lock.
        if (cue.Volume <= 0 || Expired(cue))
        {
            return;
        }

        CancellationTokenSource? preempt = null;
        lock (_sync)
        {
            // While disabled, only operator-attention cues are accepted.
            if (_disposed || !_enabled && cue.Kind is not (
                AudioCueKind.CriticalOperatorAttention or AudioCueKind.RecoverableOperatorAttention))
            {
                return;
            }

            var key = Key(cue);
            // Eviction applies only to a new key on a full map. Example: with capacity 2 holding
            // two priority-0 cues, a priority-1 cue evicts the older one, but a priority-0 cue
            // arriving against two priority-3 cues is dropped.
            if (!_pending.ContainsKey(key) && _pending.Count >= _capacity)
            {
                var evicted = _pending.OrderBy(item => Priority(item.Value.Cue))
                    .ThenBy(item => item.Value.Sequence).First();
                if (Priority(evicted.Value.Cue) > Priority(cue))
                {
                    return;
                }

                _pending.Remove(evicted.Key);
            }

            // Overwriting an existing key gives the cue a new sequence, so it moves behind older
            // cues of its priority.
            _pending[key] = new Pending(cue, cancellationToken, ++_sequence);
            // Interrupts playback for a strictly higher-priority cue, or for a price alert that
            // replaces the one currently sounding.
            if (_active is not null && (Priority(cue) > Priority(_active) ||
                cue.Kind == AudioCueKind.PriceAlert && Key(_active) == key))
            {
                preempt = _activeCancellation;
            }

            try
            {
                _wake.Release();
            }
            catch (SemaphoreFullException)
            {
            }
        }

        // Cancels outside the lock, so cancellation callbacks never run while _sync is held.
        Cancel(preempt);
    }

    /// <summary>
    /// Silences and clears every queued and active alert while disabled; higher
    /// audio-consumer layers choose whether an individual state may enqueue again.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        CancellationTokenSource? active = null;
        lock (_sync)
        {
            _enabled = enabled;
            if (!enabled)
            {
                _pending.Clear();
                active = _activeCancellation;
            }
        }

        Cancel(active);
    }

    /// <summary>
    /// Clears the queue and interrupts playback but leaves the enabled flag alone. The returned
    /// task completes when the interrupted cue's playback has wound down.
    /// </summary>
    public ValueTask StopAsync()
    {
        CancellationTokenSource? active;
        Task? finished;
        lock (_sync)
        {
            _pending.Clear();
            active = _activeCancellation;
            finished = _activeFinished?.Task;
        }

        Cancel(active);
        return finished is null ? ValueTask.CompletedTask : new ValueTask(finished);
    }

    private async Task ConsumeAsync()
    {
        try
        {
            while (true)
            {
                await _wake.WaitAsync(_lifetime.Token).ConfigureAwait(false);
                while (true)
                {
                    Pending next;
                    CancellationTokenSource cancellation;
                    TaskCompletionSource finished;
                    lock (_sync)
                    {
                        // Going back to the wait covers an empty map, including one emptied by
                        // StopAsync, SetEnabled or disposal.
                        if (_pending.Count == 0 || _disposed)
                        {
                            break;
                        }

                        var entry = _pending.OrderByDescending(item => Priority(item.Value.Cue))
                            .ThenBy(item => item.Value.Sequence).First();
                        _pending.Remove(entry.Key);
                        next = entry.Value;
                        // A cue whose caller token was cancelled, or which aged out while queued,
                        // is discarded without playing.
                        if (next.Cancellation.IsCancellationRequested || Expired(next.Cue))
                        {
                            continue;
                        }

                        // Linking to the lifetime token lets disposal stop playback, and the same
                        // source is what preemption and StopAsync cancel.
                        cancellation = CancellationTokenSource.CreateLinkedTokenSource(
                            _lifetime.Token,
                            next.Cancellation);
                        // Asynchronous continuations keep a StopAsync awaiter from running inline
                        // on the worker.
                        finished = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                        _active = next.Cue;
                        _activeCancellation = cancellation;
                        _activeFinished = finished;
                    }

                    try
                    {
                        await _play(next.Cue, cancellation.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
                    {
                    }
                    catch (Exception exception)
                    {
                        LastError = exception;
                    }
                    finally
                    {
                        // The active fields are cleared before the source is disposed. A racing
                        // Cancel on a disposed source is absorbed by Cancel's
                        // ObjectDisposedException handler.
                        lock (_sync)
                        {
                            _active = null;
                            _activeCancellation = null;
                            _activeFinished = null;
                        }

                        cancellation.Dispose();
                        finished.TrySetResult();
                    }
                }
            }
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
        {
        }
    }

    private bool Expired(AudioCue cue)
    {
        var now = _clock.GetUtcNow();
        // A timestamp more than one second in the future is treated as invalid and dropped.
        if (cue.TimestampUtc > now.AddSeconds(1))
        {
            return true;
        }

        // Priority 2 and above lives 30 seconds, everything else 3. Example: a price alert queued
        // 4 seconds ago is dropped, while a position alert of the same age still plays.
        var maximumAge = TimeSpan.FromSeconds(Priority(cue) >= 2 ? 30 : 3);
        return now - cue.TimestampUtc > maximumAge;
    }

    private static int Priority(AudioCue cue) =>
        cue.Kind switch
        {
            AudioCueKind.CriticalPositionAlert or
            AudioCueKind.CriticalProfitAndLossAlert or
            AudioCueKind.StartupFailure or
            AudioCueKind.ProtectionFailure => 3,
            AudioCueKind.RecoverablePositionAlert or
            AudioCueKind.RecoverableProfitAndLossAlert or
            AudioCueKind.CriticalOperatorAttention or
            AudioCueKind.RecoverableOperatorAttention => 2,
            AudioCueKind.Blocking or AudioCueKind.TradeEntry => 1,
            _ => 0
        };

    private static string Key(AudioCue cue) => $"{cue.Kind}:{cue.InstrumentKey}";

    private static void Cancel(CancellationTokenSource? cancellation)
    {
        try
        {
            cancellation?.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Runs once. Cancelling the lifetime ends the worker's wait and, through the linked source,
    /// any playing cue. The worker is awaited before the semaphore and token source are disposed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        lock (_sync)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _pending.Clear();
        }

        await _lifetime.CancelAsync().ConfigureAwait(false);
        await _worker.ConfigureAwait(false);
        _lifetime.Dispose();
        _wake.Dispose();
    }

    private sealed record Pending(AudioCue Cue, CancellationToken Cancellation, long Sequence);
}
