/*
 * Hands committed market events to a single reader through a cancellation source that combines the
 * reader's token with an internal stop source. Any failure from the underlying sequence, other
 * than that cancellation, is kept in _failure. Disposal runs its cleanup once, and finishing the
 * read disposes the subscription.
 */
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

public sealed partial class SqliteReplayJournal : IReplayArchive, ICommittedMarketSource, IPrimedCommittedMarketSource, IReplayRecordingAppender
{
    private sealed partial class PrimedSubscription : IPrimedCommittedMarketSubscription
    {
        public async ValueTask DisposeAsync()
        {
            // Only the first caller cleans up; later or concurrent callers wait on _disposal until
            // that cleanup ends.
            if (Interlocked.Exchange(ref _disposed, 1) != 0) { await _disposal.Task; return; }
            try { await _stop.CancelAsync(); await live.DisposeAsync();
                // Once a reader has started, its finally block disposes _stop instead.
                if (Volatile.Read(ref _reading) == 0) _stop.Dispose(); }
            finally { _disposal.TrySetResult(); }
        }

        private async IAsyncEnumerable<CommittedMarketEvent> ReadOnceAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token)
        {
            if (Volatile.Read(ref _disposed) != 0) throw new ObjectDisposedException(nameof(PrimedSubscription));
            // _reading is never cleared, so a second enumeration throws even after the first has
            // ended.
            if (Interlocked.Exchange(ref _reading, 1) != 0)
                throw new InvalidOperationException("A primed market subscription permits one reader only.");
            using var stream = CancellationTokenSource.CreateLinkedTokenSource(token, _stop.Token);
            try
            {
                // None is passed because the linked token already carries cancellation.
                await using var iterator = ReadCoreAsync(stream.Token).GetAsyncEnumerator(CancellationToken.None);
                while (await iterator.MoveNextAsync()) yield return iterator.Current;
            }
            finally
            {
                await DisposeAsync(); stream.Dispose(); _stop.Dispose();
            }
        }

        private async IAsyncEnumerable<CommittedMarketEvent> ReadCoreAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token)
        {
            await using var iterator = ReadSequenceAsync(token).GetAsyncEnumerator(token);
            while (true)
            {
                bool moved;
                // The first error is kept; cancellation is not.
                try { moved = await iterator.MoveNextAsync(); }
                catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
                catch (Exception error) { Interlocked.CompareExchange(ref _failure, error, null); throw; }
                if (!moved) yield break;
                yield return iterator.Current;
            }
        }
    }
}
