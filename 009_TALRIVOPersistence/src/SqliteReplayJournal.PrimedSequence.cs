/*
 * Merges the recorded history parts into one stream ordered by availability time, then continues
 * with live events. Each part is inspected through the owning journal and opened as its own
 * enumerator, and a priority queue holds the part's current event time so only one event per part
 * is buffered. A shared Failure value is checked between events and rethrown to stop the replay.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Text.Json;

namespace TALRIVO.Persistence;

public sealed partial class SqliteReplayJournal : IReplayArchive, ICommittedMarketSource, IPrimedCommittedMarketSource, IReplayRecordingAppender
{
    private sealed partial class PrimedSubscription : IPrimedCommittedMarketSubscription
    {
        public IAsyncEnumerable<CommittedMarketEvent> ReadAllAsync(CancellationToken token = default) => ReadOnceAsync(token);

        private async IAsyncEnumerable<CommittedMarketEvent> ReadSequenceAsync([EnumeratorCancellation] CancellationToken token = default)
        {
            var pending = new List<IAsyncEnumerator<ReplayEvent>>();
            // Priority is (time, part index), compared element by element, so events with equal
            // times come out in part order, e.g. part 0 before part 2.
            var primingStreams = new PriorityQueue<int, (DateTimeOffset AvailableAtUtc, int Part)>();
            try
            {
                for (var index = 0; index < history.Parts.Count; index++)
                {
                    token.ThrowIfCancellationRequested();
                    if (Failure is { } failure) throw failure;
                    var part = await owner.InspectHistoryPartAsync(history.Parts[index], token);
                    var stream = owner.ReadAsync(part, token).GetAsyncEnumerator(token);
                    pending.Add(stream);
                    // An empty part stays in pending for disposal but never enters the queue.
                    if (await stream.MoveNextAsync())
                        primingStreams.Enqueue(index, (stream.Current.AvailableAtUtc, index));
                }

                while (primingStreams.TryDequeue(out var index, out _))
                {
                    token.ThrowIfCancellationRequested();
                    if (Failure is { } failure) throw failure;
                    var stream = pending[index];
                    // Yield before advancing, because MoveNextAsync replaces Current.
                    yield return new CommittedMarketEvent(history.Parts[index].RecordingPath, stream.Current);
                    if (await stream.MoveNextAsync()) primingStreams.Enqueue(index, (stream.Current.AvailableAtUtc, index));
                }
            }
            finally
            {
                // Runs on completion, cancellation, a thrown failure or early disposal by the
                // consumer, and releases every opened part enumerator, including exhausted ones.
                foreach (var stream in pending)
                    await stream.DisposeAsync();
            }
            // Reached only after every history part is exhausted.
            await foreach (var item in live.ReadAllAsync(token))
                yield return item;
            if (Failure is { } failureAfterYield) throw failureAfterYield;
        }
    }

    private sealed record CaptureSegment(string Id, string RecordingIdentity);
}
