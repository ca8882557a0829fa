using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using System.Threading.Channels;

namespace TALRIVO.Application.Coordinators;

/// <summary>
/// Aggregates broker diagnostics events, buffers recent entries in memory, and streams them to observers.
/// </summary>
public sealed class DiagnosticsCoordinator
{
    private readonly IDiagnosticsStore _store;
    private readonly int _bufferSize;
    private readonly List<IBrokerDiagnosticsEvent> _buffer = new();
    /// <summary>
    /// Each event goes to only one reader when several enumerate at once.
    /// </summary>
    private readonly Channel<IBrokerDiagnosticsEvent> _channel = Channel.CreateUnbounded<IBrokerDiagnosticsEvent>();
    private readonly object _gate = new();

    public DiagnosticsCoordinator(IDiagnosticsStore store, int bufferSize = 500)
    {
        _store = store;
        // A requested size of 10 becomes 50.
        _bufferSize = Math.Max(50, bufferSize);
    }

    /// <summary>Returns a snapshot of the in-memory buffer, newest first.</summary>
    public IReadOnlyList<IBrokerDiagnosticsEvent> Snapshot()
    {
        lock (_gate) return _buffer.ToArray();
    }

    /// <summary>Buffers and persists the event, then broadcasts it to channel observers.</summary>
    public async Task RecordAsync(IBrokerDiagnosticsEvent entry, CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            // Inserting before the first strictly older entry keeps the buffer newest first, and
            // equal timestamps land after the existing ones.
            int index = _buffer.FindIndex(existing => entry.TimestampUtc > existing.TimestampUtc);
            if (index < 0)
                _buffer.Add(entry);
            else
                _buffer.Insert(index, entry);
            // Trimming the tail drops the oldest entries: with a size of 500 and 501 entries, only
            // index 500 is removed.
            if (_buffer.Count > _bufferSize)
                _buffer.RemoveRange(_bufferSize, _buffer.Count - _bufferSize);
        }

        // The buffer is updated first, so if AppendAsync throws, the entry stays buffered but is
        // never broadcast.
        await _store.AppendAsync(entry, cancellationToken);
        await _channel.Writer.WriteAsync(entry, cancellationToken);
    }

    /// <summary>Loads recent historical entries into the buffer at startup.</summary>
    public async Task PrimeAsync(CancellationToken cancellationToken = default)
    {
        var historical = await _store.LoadRecentAsync(_bufferSize, cancellationToken);
        lock (_gate)
        {
            // Priming replaces anything recorded before it ran.
            _buffer.Clear();
            _buffer.AddRange(historical.OrderByDescending(entry => entry.TimestampUtc));
        }
    }

    /// <summary>Passes the debug window's recording choices to a store that can follow them.</summary>
    public void ConfigureRecording(DebugWindowSettings settings) =>
        (_store as IConfigurableDiagnosticsStore)?.ConfigureRecording(settings);

    /// <summary>Streams live events until the caller cancels.</summary>
    public IAsyncEnumerable<IBrokerDiagnosticsEvent> ReadAsync(CancellationToken cancellationToken = default) =>
        _channel.Reader.ReadAllAsync(cancellationToken);
}
