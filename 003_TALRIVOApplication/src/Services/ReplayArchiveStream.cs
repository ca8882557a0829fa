/*
 * Streams replay events from an archive as one async sequence. An archive with no parts is passed
 * through from the source. Any reader exception is held and rethrown after the loop, because C#
 * cannot yield inside a try that has a catch. A multi-part archive is merged instead: parts are
 * opened lazily, their next events are held in a priority queue, and each event is renumbered with
 * a running sequence.
 */
using System.Runtime.ExceptionServices;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
namespace TALRIVO.Application.Services;
internal static class ReplayArchiveStream
{
    public static async IAsyncEnumerable<ReplayEvent> ReadAsync(IReplayArchive source, ReplayArchiveDescriptor archive,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        if (archive.Parts.Count == 0)
        {
            await using var e = source.ReadAsync(archive, cancellationToken).GetAsyncEnumerator();
            Exception? fault = null;
            while (true)
            {
                ReplayEvent current;
                try
                {
                    if (!await e.MoveNextAsync()) break;
                    current = e.Current;
                }
                catch (Exception ex) { fault = ex; break; }
                yield return current;
            }
            // Rethrowing through ExceptionDispatchInfo keeps the original stack trace.
            if (fault is not null) ExceptionDispatchInfo.Capture(fault).Throw();
            yield break;
        }

        var parts = ReplayArchiveOrdering.Order(ReplayArchiveOrdering.Prepare(archive).Parts);
        var enumerators = new Dictionary<int, IAsyncEnumerator<ReplayEvent>>();
        // Events are ordered by availability ticks, and ties go to the lower part index, so equal
        // timestamps keep the part order.
        var queue = new PriorityQueue<(int Index, ReplayEvent Event), (long Utc, int Index)>();
        var next = 0;
        long sequence = 0;
        try
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A part is opened before anything is emitted whenever its start is no later than
                // the earliest queued event. For example, with the queue head at 10:05 and the
                // next part starting at 10:00, that part is opened first so its earlier events can
                // still come out first.
                if (next < parts.Length && (queue.Count == 0 || parts[next].StartUtc <= queue.Peek().Event.AvailableAtUtc))
                {
                    var index = next++;
                    var e = source.ReadAsync(parts[index], cancellationToken).GetAsyncEnumerator(cancellationToken);
                    enumerators.Add(index, e);
                    if (await e.MoveNextAsync()) queue.Enqueue((index, e.Current), (e.Current.AvailableAtUtc.UtcTicks, index));
                    else { await e.DisposeAsync(); enumerators.Remove(index); }
                    continue;
                }
                if (queue.Count == 0)
                    break;
                var item = queue.Dequeue();
                // Sequence is renumbered from 1 across all parts.
                yield return item.Event with { Sequence = ++sequence };
                var source2 = enumerators[item.Index];
                if (await source2.MoveNextAsync()) queue.Enqueue((item.Index, source2.Current), (source2.Current.AvailableAtUtc.UtcTicks, item.Index));
                else { await source2.DisposeAsync(); enumerators.Remove(item.Index); }
            }
        }
        finally
        {
            // This disposes any part still open after an exception, a cancellation or an early
            // stop by the caller.
            foreach (var e in enumerators.Values) { await e.DisposeAsync(); }
        }
    }
}
