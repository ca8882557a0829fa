using System.Diagnostics;
using System.Threading.Channels;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// One buffering incident or flush failure, reported to the diagnostics trace.
/// </summary>
public sealed record BufferedMarketDataArchiveTrace(
    DateTimeOffset TimestampUtc,
    BrokerDiagnosticSeverity Severity,
    string EventName,
    string Message,
    int QueueDepth,
    int BatchSize,
    long EnqueuedCount,
    long DroppedCount,
    long FlushCount,
    long ElapsedMs,
    string? DroppedItemKind = null,
    string? ExceptionType = null);

/// <summary>
/// Takes market data appends without waiting for SQLite: records are queued and written to the
/// daily archive in batches by one background writer. A full queue, an archive past its size
/// budget or a failed batch drops records and reports it through onTrace; reads and committed
/// subscriptions go straight to the archive.
/// </summary>
public sealed class BufferedMarketDataArchiveStore :
    IMarketDataArchiveStore,
    IMarketDataArchiveReader,
    ICommittedMarketSource,
    IPrimedCommittedMarketSource,
    IMarketCaptureHealthProvider,
    IAsyncDisposable
{
    /// <summary>
    /// Disk usage is re-measured at most this often, so up to a minute of batches can still be
    /// written after the archive crosses its budget.
    /// </summary>
    private static readonly TimeSpan SizeCheckInterval = TimeSpan.FromMinutes(1);
    private readonly DailySqliteMarketDataArchiveStore _archive;
    private readonly Action<BufferedMarketDataArchiveTrace>? _onTrace;
    private readonly long _maximumArchiveBytes;
    private readonly int _batchSize;
    private readonly Channel<MarketDataArchiveRecord> _queue;
    private readonly Task _writer;
    private long _enqueued;
    private long _dropped;
    private long _flushes;
    private long _archiveBytes;
    private DateTimeOffset _sizeCheckedUtc = DateTimeOffset.MinValue;
    private bool _overBudget;
    private int _queueFull;
    private long _processed;
    private readonly int _capacity;
    private int _highWatermark;
    private long _confirmed;
    private long _failed;
    private int _inFlight;
    private long _inFlightSince;
    private TimeSpan? _lastFlush;
    /// <summary>
    /// FlushAsync waits on the current instance, which is replaced after every batch. Continuations
    /// run asynchronously, so waking a waiter never runs its code on the writer loop.
    /// </summary>
    private TaskCompletionSource _batchDone = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public BufferedMarketDataArchiveStore(
        DailySqliteMarketDataArchiveStore archive,
        Action<BufferedMarketDataArchiveTrace>? onTrace = null,
        long maximumArchiveBytes = long.MaxValue,
        int capacity = 50_000,
        int batchSize = 500)
    {
        _archive = archive;
        _onTrace = onTrace;
        _maximumArchiveBytes = maximumArchiveBytes;
        _batchSize = batchSize;
        _capacity = capacity;
        // FullMode.Wait only affects WriteAsync. Enqueue uses TryWrite, which returns false on a
        // full queue, so producers never wait and excess records are dropped. SingleReader holds
        // because WriteLoopAsync is the only reader.
        _queue = Channel.CreateBounded<MarketDataArchiveRecord>(new BoundedChannelOptions(capacity)
        {
            SingleReader = true,
            FullMode = BoundedChannelFullMode.Wait
        });
        _writer = Task.Run(WriteLoopAsync);
    }

    /// <summary>
    /// Appends complete as soon as the record is queued or dropped. The token is not used, and
    /// completion says nothing about the record reaching disk; FlushAsync waits for that.
    /// </summary>
    public ValueTask AppendQuoteAsync(QuoteTick quote, CancellationToken cancellationToken = default) =>
        Enqueue(MarketDataArchiveRecord.FromQuote(quote));

    public ValueTask AppendRealtimeBarAsync(RealtimeBarSnapshot bar, CancellationToken cancellationToken = default) =>
        Enqueue(MarketDataArchiveRecord.FromRealtimeBar(bar));

    public ValueTask AppendHistoricalBarAsync(HistoricalBarSnapshot bar, CancellationToken cancellationToken = default) =>
        Enqueue(MarketDataArchiveRecord.FromHistoricalBar(bar));

    public ValueTask AppendDailyBarAsync(DailyBarSnapshot bar, CancellationToken cancellationToken = default) =>
        Enqueue(MarketDataArchiveRecord.FromDailyBar(bar));

    public ValueTask AppendTradePrintAsync(TradePrint trade, CancellationToken cancellationToken = default) =>
        Enqueue(MarketDataArchiveRecord.FromTradePrint(trade));

    public ValueTask AppendMarketDepthAsync(MarketDepthSnapshot depth, CancellationToken cancellationToken = default) =>
        Enqueue(MarketDataArchiveRecord.FromMarketDepth(depth));

    public IAsyncEnumerable<QuoteTick> ReadQuotesAsync(DateOnly marketDate, string instrumentKey, DateTimeOffset? fromUtc = null, DateTimeOffset? toUtc = null, CancellationToken cancellationToken = default) =>
        _archive.ReadQuotesAsync(marketDate, instrumentKey, fromUtc, toUtc, cancellationToken);

    public IAsyncEnumerable<RealtimeBarSnapshot> ReadRealtimeBarsAsync(DateOnly marketDate, string instrumentKey, DateTimeOffset? fromUtc = null, DateTimeOffset? toUtc = null, CancellationToken cancellationToken = default) =>
        _archive.ReadRealtimeBarsAsync(marketDate, instrumentKey, fromUtc, toUtc, cancellationToken);

    public IAsyncEnumerable<HistoricalBarSnapshot> ReadHistoricalBarsAsync(DateOnly marketDate, string instrumentKey, string? barSize = null, DateTimeOffset? fromUtc = null, DateTimeOffset? toUtc = null, CancellationToken cancellationToken = default) =>
        _archive.ReadHistoricalBarsAsync(marketDate, instrumentKey, barSize, fromUtc, toUtc, cancellationToken);

    public IAsyncEnumerable<DailyBarSnapshot> ReadDailyBarsAsync(DateOnly marketDate, string instrumentKey, DateTimeOffset? fromUtc = null, DateTimeOffset? toUtc = null, CancellationToken cancellationToken = default) =>
        _archive.ReadDailyBarsAsync(marketDate, instrumentKey, fromUtc, toUtc, cancellationToken);

    public IAsyncEnumerable<TradePrint> ReadTradePrintsAsync(DateOnly marketDate, string instrumentKey, DateTimeOffset? fromUtc = null, DateTimeOffset? toUtc = null, CancellationToken cancellationToken = default) =>
        _archive.ReadTradePrintsAsync(marketDate, instrumentKey, fromUtc, toUtc, cancellationToken);

    public IAsyncEnumerable<MarketDepthSnapshot> ReadMarketDepthAsync(DateOnly marketDate, string instrumentKey, DateTimeOffset? fromUtc = null, DateTimeOffset? toUtc = null, CancellationToken cancellationToken = default) =>
        _archive.ReadMarketDepthAsync(marketDate, instrumentKey, fromUtc, toUtc, cancellationToken);

    public Task<ICommittedMarketSubscription> SubscribeCommittedAsync(int capacity = 10000, CancellationToken token = default) =>
        _archive.SubscribeCommittedAsync(capacity, token);

    public Task<IPrimedCommittedMarketSubscription> SubscribeWithHistoryAsync(DateOnly fromUtcDate, int capacity = 10000, CancellationToken token = default) =>
        _archive.SubscribeWithHistoryAsync(fromUtcDate, capacity, token);

    /// <summary>
    /// Journals each workspace instrument's definition, benchmarks and runtime status when it
    /// first appears and whenever its subscription, feed states or benchmark change, so a replay
    /// of the recording knows the instrument and its feed status.
    /// </summary>
    public async Task RecordInstrumentsAsync(IAsyncEnumerable<InstrumentRuntimeState> updates)
    {
        var recorded = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        var benchmarks = new Dictionary<string, BenchmarkRelation>(StringComparer.OrdinalIgnoreCase);
        await foreach (var state in updates)
        {
            var key = state.Instrument.StableKey;
            var status = ReplayRuntimeStatus.Capture(state);
            // A boxed value tuple compares element by element, so a record is queued only when one
            // of these values differs from the last one journalled for this key.
            object signature = (state.Instrument, state.Preferences, state.IsSystemInstrument, status.IsSubscribed, status.IsStale,
                status.QuoteStatus.State, status.BarsStatus.State, status.TapeStatus.State, status.DepthStatus.State,
                state.Indicators.BenchmarkInstrumentKey);
            // Stops once the queue is completed and drained, as after DisposeAsync, rather than
            // queueing records that would be dropped.
            if (_queue.Reader.Completion.IsCompleted) break;
            if (recorded.TryGetValue(key, out var last) && last.Equals(signature)) continue;
            recorded[key] = signature;
            // benchmarks keeps the current relation of every journalled instrument, so each record
            // carries all of them, not only this instrument's. An empty benchmark key removes the
            // entry.
            if (state.Indicators.BenchmarkInstrumentKey.Length > 0)
                benchmarks[key] = new() { SourceInstrumentKey = key, BenchmarkInstrumentKey = state.Indicators.BenchmarkInstrumentKey, BenchmarkDisplaySymbol = state.Indicators.BenchmarkDisplaySymbol };
            else benchmarks.Remove(key);
            await Enqueue(MarketDataArchiveRecord.FromInstrument(state.Instrument, state.Preferences,
                benchmarks.Count == 0 ? null : benchmarks.Values.ToArray(), state.IsSystemInstrument, status));
        }
    }

    /// <summary>
    /// Completes once every record queued before the call has been written, or dropped because
    /// its batch could not be written.
    /// </summary>
    public async ValueTask FlushAsync(CancellationToken cancellationToken = default)
    {
        // The target is fixed on entry, so records enqueued afterwards do not extend the wait.
        var target = Interlocked.Read(ref _enqueued);
        // A completed writer never advances _processed, so without this check the loop would wait
        // forever.
        while (Interlocked.Read(ref _processed) < target && !_writer.IsCompleted)
        {
            // The signal is taken before _processed is checked again. A batch that finishes in
            // between either shows up in that check or completes this signal, so no wake-up is
            // missed.
            var signal = Volatile.Read(ref _batchDone).Task;
            if (Interlocked.Read(ref _processed) >= target) break;
            await signal.WaitAsync(cancellationToken);
        }
    }

    /// <summary>
    /// The one queue between the producers and the daily archive: depth, totals and what the
    /// archive has confirmed or lost to failed batches.
    /// </summary>
    public IReadOnlyList<MarketCaptureQueueSnapshot> GetMarketCaptureHealth()
    {
        var inFlight = Volatile.Read(ref _inFlight);
        var queued = _queue.Reader.Count;
        return
        [
            new()
            {
                Stage = "archive",
                Capacity = _capacity,
                Enqueued = Interlocked.Read(ref _enqueued),
                Dequeued = Interlocked.Read(ref _processed) + inFlight,
                Queued = queued,
                HighWatermark = Volatile.Read(ref _highWatermark),
                EnqueuedRecords = Interlocked.Read(ref _enqueued),
                QueuedRecords = queued,
                WriterCompleted = _writer.IsCompleted,
                ErrorType = _writer.Exception?.InnerException?.GetType().Name,
                ArchiveWrites = new(
                    Interlocked.Read(ref _confirmed),
                    inFlight,
                    Interlocked.Read(ref _failed),
                    inFlight == 0 ? null : Stopwatch.GetElapsedTime(Interlocked.Read(ref _inFlightSince)),
                    _lastFlush)
            }
        ];
    }

    /// <summary>
    /// Stops taking records and waits until everything already queued has been written.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // TryComplete lets a second DisposeAsync pass without throwing. Awaiting the writer drains
        // the queue and rethrows if the loop faulted.
        _queue.Writer.TryComplete();
        await _writer;
    }

    private ValueTask Enqueue(MarketDataArchiveRecord record)
    {
        // TryWrite also returns false once DisposeAsync has completed the queue. Those records are
        // counted and traced as queue-full drops.
        if (_queue.Writer.TryWrite(record))
        {
            Interlocked.Increment(ref _enqueued);
            var queued = _queue.Reader.Count;
            if (queued > Volatile.Read(ref _highWatermark)) Volatile.Write(ref _highWatermark, queued);
        }
        else
        {
            Interlocked.Increment(ref _dropped);
            // Only the first drop of a burst is traced; the next written batch ends the burst.
            if (Interlocked.Exchange(ref _queueFull, 1) == 0)
                Trace(BrokerDiagnosticSeverity.Warning, "ArchiveQueueFull", "The market archive queue is full; records are being dropped.", 0, 0, record.Kind.ToString());
        }

        return ValueTask.CompletedTask;
    }

    private async Task WriteLoopAsync()
    {
        var batch = new List<MarketDataArchiveRecord>(_batchSize);
        // WaitToReadAsync returns false only when the queue is completed and empty, so every
        // accepted record is handled before the loop ends.
        while (await _queue.Reader.WaitToReadAsync())
        {
            batch.Clear();
            // Takes whatever is ready, up to _batchSize, so 3 queued records make a batch of 3.
            // The batch is never empty, because this loop is the only reader and was just told
            // data is waiting.
            while (batch.Count < _batchSize && _queue.Reader.TryRead(out var record))
            {
                batch.Add(record);
            }

            var watch = Stopwatch.StartNew();
            // The start time is written before the count, so a health reader that sees a nonzero
            // _inFlight gets this batch's start.
            Interlocked.Exchange(ref _inFlightSince, Stopwatch.GetTimestamp());
            Volatile.Write(ref _inFlight, batch.Count);
            try
            {
                // An over-budget batch is dropped whole and is not traced. continue still runs
                // finally, so _processed advances and FlushAsync waiters wake.
                if (IsOverBudget())
                {
                    Interlocked.Add(ref _dropped, batch.Count);
                    continue;
                }

                await _archive.AppendBatchAsync(batch);
                Interlocked.Add(ref _confirmed, batch.Count);
                _lastFlush = watch.Elapsed;
                Interlocked.Increment(ref _flushes);
                // Ending the drop burst only after a successful write means the next full queue is
                // traced again.
                Interlocked.Exchange(ref _queueFull, 0);
            }
            catch (Exception error)
            {
                // A failed batch is not retried; its records count as both dropped and failed.
                Interlocked.Add(ref _dropped, batch.Count);
                Interlocked.Add(ref _failed, batch.Count);
                Trace(BrokerDiagnosticSeverity.Error, "ArchiveFlushFailed", "A market archive batch could not be written: " + error.Message, batch.Count, watch.ElapsedMilliseconds, batch[0].Kind.ToString(), error.GetType().Name);
            }
            finally
            {
                Volatile.Write(ref _inFlight, 0);
                Interlocked.Add(ref _processed, batch.Count);
                // The fresh signal is swapped in before the old one completes, so a waiter that
                // wakes and loops picks up the new one.
                Interlocked.Exchange(ref _batchDone, new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously)).TrySetResult();
            }
        }
    }

    /// <summary>
    /// The archive's size on disk is measured at most once a minute; crossing the budget in
    /// either direction is traced once.
    /// </summary>
    private bool IsOverBudget()
    {
        // long.MaxValue turns the budget off and skips the disk scan.
        if (_maximumArchiveBytes == long.MaxValue) return false;
        var now = DateTimeOffset.UtcNow;
        // The first call always measures, because _sizeCheckedUtc starts at MinValue.
        if (now - _sizeCheckedUtc >= SizeCheckInterval)
        {
            _sizeCheckedUtc = now;
            // Sums every file under the folder that holds today's archive file, subfolders
            // included.
            var root = Path.GetDirectoryName(_archive.GetArchivePath(now))!;
            _archiveBytes = Directory.Exists(root)
                ? new DirectoryInfo(root).EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length)
                : 0;
            // Reaching the budget counts as over: with a 1_000_000-byte budget, exactly 1_000_000
            // bytes already drops records.
            var over = _archiveBytes >= _maximumArchiveBytes;
            if (over != _overBudget)
            {
                _overBudget = over;
                Trace(over ? BrokerDiagnosticSeverity.Warning : BrokerDiagnosticSeverity.Info,
                    over ? "ArchiveLimitReached" : "ArchiveLimitCleared",
                    over ? $"The market archive holds {_archiveBytes} bytes, at or over its {_maximumArchiveBytes}-byte budget; new records are dropped."
                        : "The market archive is back under its size budget; recording resumed.",
                    0, 0);
            }
        }

        return _overBudget;
    }

    private void Trace(BrokerDiagnosticSeverity severity, string eventName, string message, int batchSize, long elapsedMs, string? droppedItemKind = null, string? exceptionType = null)
    {
        if (_onTrace is null) return;
        try
        {
            _onTrace(new BufferedMarketDataArchiveTrace(
                DateTimeOffset.UtcNow, severity, eventName, message, _queue.Reader.Count, batchSize,
                Interlocked.Read(ref _enqueued), Interlocked.Read(ref _dropped), Interlocked.Read(ref _flushes),
                elapsedMs, droppedItemKind, exceptionType));
        }
        catch
        {
            // A failing observer must not stop the archive writer.
        }
    }
}
