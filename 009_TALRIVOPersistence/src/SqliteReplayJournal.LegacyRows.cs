/*
 * Writes quote, trade and depth rows into the older per-type tables, and builds the invariant text
 * used for decimals, timestamps and row keys so that written values and keys match byte for byte.
 * Each insert runs on the caller's connection and transaction, so the caller decides when rows
 * become durable. The file also opens capture segments by writing a Started capture event, and it
 * clamps event availability times so they never go backwards. It defines the committed-market
 * subscriptions, whose bounded channel fails the whole subscription instead of dropping an event.
 * Subscriptions remove themselves from the owner's shared list under its gate lock.
 */
using TALRIVO.Domain;

using Microsoft.Data.Sqlite;

using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Channels;

using TALRIVO.Application.Abstractions;

namespace TALRIVO.Persistence;

/// <summary>Durable SQLite replay and acknowledged-recording storage.</summary>
public sealed partial class SqliteReplayJournal :
    IReplayArchive,
    ICommittedMarketSource,
    IPrimedCommittedMarketSource,
    IReplayRecordingAppender
{
    static async Task InsertLegacyQuoteAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        QuoteTick quote,
        CancellationToken cancellationToken)
    {
        // The command joins the caller's transaction, so the row commits or rolls back with the
        // rest of the batch. The instrument key is trimmed and must not be null, because Trim is
        // called on it.
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText =
            "INSERT INTO quote_ticks (\n" +
            "    timestamp_utc, instrument_key, last, last_size, bid, ask, bid_size, ask_size,\n" +
            "    previous_close, session_high, session_low, volume, open, low_13_week, high_13_week,\n" +
            "    low_26_week, high_26_week, low_52_week, high_52_week, average_volume, shortable,\n" +
            "    shortable_shares, halt_state)\n" +
            "VALUES (\n" +
            "    $timestamp_utc, $instrument_key, $last, $last_size, $bid, $ask, $bid_size, $ask_size,\n" +
            "    $previous_close, $session_high, $session_low, $volume, $open, $low_13_week, $high_13_week,\n" +
            "    $low_26_week, $high_26_week, $low_52_week, $high_52_week, $average_volume, $shortable,\n" +
            "    $shortable_shares, $halt_state)";
        command.Parameters.AddWithValue("$timestamp_utc", TimestampText(quote.TimestampUtc));
        command.Parameters.AddWithValue("$instrument_key", quote.InstrumentKey.Trim());
        AddDecimal(command, "$last", quote.Last);
        AddDecimal(command, "$last_size", quote.LastSize);
        AddDecimal(command, "$bid", quote.Bid);
        AddDecimal(command, "$ask", quote.Ask);
        AddDecimal(command, "$bid_size", quote.BidSize);
        AddDecimal(command, "$ask_size", quote.AskSize);
        // Optional fields go through AddNullableDecimal, which stores a missing value as SQL NULL.
        // Required fields go through AddDecimal, which always stores text.
        AddNullableDecimal(command, "$previous_close", quote.PreviousClose);
        AddNullableDecimal(command, "$session_high", quote.SessionHigh);
        AddNullableDecimal(command, "$session_low", quote.SessionLow);
        command.Parameters.AddWithValue("$volume", quote.Volume);
        AddNullableDecimal(command, "$open", quote.Open);
        AddNullableDecimal(command, "$low_13_week", quote.Low13Week);
        AddNullableDecimal(command, "$high_13_week", quote.High13Week);
        AddNullableDecimal(command, "$low_26_week", quote.Low26Week);
        AddNullableDecimal(command, "$high_26_week", quote.High26Week);
        AddNullableDecimal(command, "$low_52_week", quote.Low52Week);
        AddNullableDecimal(command, "$high_52_week", quote.High52Week);
        AddNullableLong(command, "$average_volume", quote.AverageVolume);
        AddNullableDecimal(command, "$shortable", quote.Shortable);
        AddNullableLong(command, "$shortable_shares", quote.ShortableShares);
        // The halt state is stored as its underlying integer, so reading it back depends on the
        // enum's numeric values staying the same.
        command.Parameters.AddWithValue("$halt_state", (int)quote.HaltState);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    static async Task InsertLegacyTradeAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        TradePrint trade,
        CancellationToken cancellationToken)
    {
        // Exchange and special conditions are bound as given, without trimming. Only the
        // instrument key is trimmed.
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText =
            "INSERT INTO trade_prints (\n" +
            "    timestamp_utc, instrument_key, price, size, exchange, special_conditions)\n" +
            "VALUES ($timestamp_utc, $instrument_key, $price, $size, $exchange, $special_conditions)";
        command.Parameters.AddWithValue("$timestamp_utc", TimestampText(trade.TimestampUtc));
        command.Parameters.AddWithValue("$instrument_key", trade.InstrumentKey.Trim());
        AddDecimal(command, "$price", trade.Price);
        AddDecimal(command, "$size", trade.Size);
        command.Parameters.AddWithValue("$exchange", trade.Exchange);
        command.Parameters.AddWithValue("$special_conditions", trade.SpecialConditions);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    static async Task InsertLegacyDepthAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        MarketDepthSnapshot depth,
        CancellationToken cancellationToken)
    {
        // The snapshot insert and last_insert_rowid() run as one command on the same connection.
        // This returns the rowid of this snapshot, which then links every level row to it.
        using var snapshot = connection.CreateCommand();
        snapshot.Transaction = transaction;
        snapshot.CommandText =
            "INSERT INTO market_depth_snapshots (timestamp_utc, instrument_key)\n" +
            "VALUES ($timestamp_utc, $instrument_key);\n" +
            "SELECT last_insert_rowid();";
        snapshot.Parameters.AddWithValue("$timestamp_utc", TimestampText(depth.TimestampUtc));
        snapshot.Parameters.AddWithValue("$instrument_key", depth.InstrumentKey.Trim());
        var scalar = await snapshot.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        // ExecuteScalarAsync returns an object, so the value is converted invariantly to a long to
        // use as the foreign key.
        var snapshotId = Convert.ToInt64(scalar, CultureInfo.InvariantCulture);

        // Each level is a separate insert inside the same transaction. With no levels, only the
        // snapshot header row is written.
        foreach (var level in depth.Levels) {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText =
                "INSERT INTO market_depth_levels (\n" +
                "    snapshot_id, position, bid_price, bid_size, ask_price, ask_size)\n" +
                "VALUES ($snapshot_id, $position, $bid_price, $bid_size, $ask_price, $ask_size)";
            command.Parameters.AddWithValue("$snapshot_id", snapshotId);
            command.Parameters.AddWithValue("$position", level.Position);
            AddDecimal(command, "$bid_price", level.BidPrice);
            AddDecimal(command, "$bid_size", level.BidSize);
            AddDecimal(command, "$ask_price", level.AskPrice);
            AddDecimal(command, "$ask_size", level.AskSize);
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builds a quote's identity from its timestamp, last, sizes, bid/ask and volume; instrument
    /// key and the optional fields are not part of it. Two quotes that differ only in, say, session
    /// high get the same key.
    /// </summary>
    static string LegacyQuoteKey(QuoteTick quote) =>
        LegacyKey(
            TimestampText(quote.TimestampUtc),
            DecimalText(quote.Last),
            DecimalText(quote.LastSize),
            DecimalText(quote.Bid),
            DecimalText(quote.Ask),
            DecimalText(quote.BidSize),
            DecimalText(quote.AskSize),
            quote.Volume.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Builds a trade's identity from timestamp, price, size, exchange and conditions, without the
    /// instrument key.
    /// </summary>
    static string LegacyTradeKey(TradePrint trade) =>
        LegacyKey(
            TimestampText(trade.TimestampUtc),
            DecimalText(trade.Price),
            DecimalText(trade.Size),
            trade.Exchange,
            trade.SpecialConditions);

    static string LegacyKey(params string[] values) =>
        string.Join('\u001F', values);

    static string TimestampKey(DateTimeOffset value) =>
        TimestampText(value);

    /// <summary>
    /// Converts to UTC first, then uses the round-trip "O" format. Instants that are equal but
    /// carry different offsets therefore produce identical text, and the text sorts
    /// chronologically.
    /// </summary>
    static string TimestampText(DateTimeOffset value) =>
        value.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);

    /// <summary>
    /// Invariant formatting keeps the decimal's scale. For example, 1.50m becomes "1.50" while 1.5m
    /// becomes "1.5", so those two values produce different keys.
    /// </summary>
    static string DecimalText(decimal value) =>
        value.ToString(CultureInfo.InvariantCulture);

    static void AddDecimal(SqliteCommand command, string name, decimal value) =>
        command.Parameters.AddWithValue(name, DecimalText(value));

    static void AddNullableDecimal(SqliteCommand command, string name, decimal? value) =>
        command.Parameters.AddWithValue(name, value is { } number ? DecimalText(number) : DBNull.Value);

    static void AddNullableLong(SqliteCommand command, string name, long? value) =>
        command.Parameters.AddWithValue(name, value is { } number ? number : DBNull.Value);

    internal bool TracksCaptureLifecycle =>
        _trackCaptureLifecycle;

    /// <summary>
    /// Returns null in two cases: lifecycle tracking is off, or a segment is already active for
    /// this path with the same recording identity. It throws if the active segment belongs to a
    /// different identity, meaning the file at the path was replaced.
    /// </summary>
    async Task<CaptureSegment?> BeginCaptureSegmentAsync(
        string path,
        SqliteConnection connection,
        SqliteTransaction transaction,
        DateTimeOffset available,
        bool publish,
        List<ReplayEvent> committed,
        CancellationToken token)
    {
        if (!_trackCaptureLifecycle)
            return null;

        var identity = await ReadIdentityAsync(connection, transaction, token);

        if (_captureSegments.TryGetValue(path, out var active)) {
            if (active.RecordingIdentity != identity)
                throw new InvalidDataException("The active recording file was replaced.");
            return null;
        }

        // Sets the version column of every replay_info row to 5 inside the caller's transaction,
        // before the Started event is written.
        using var version = connection.CreateCommand();
        version.Transaction = transaction;
        version.CommandText = "UPDATE replay_info SET version=5";
        await version.ExecuteNonQueryAsync(token);

        // The segment id is a new GUID in "N" format, 32 hex digits without hyphens. The Started
        // event's own timestamp is the current UTC time, while its availability time is the
        // supplied value.
        var segment = new CaptureSegment(Guid.NewGuid().ToString("N"), identity);
        var started = await InsertAsync(
            connection,
            transaction,
            new ReplayEvent {
                AvailableAtUtc = available,
                Kind = ReplayEventKind.Capture,
                Capture = new RecordingCaptureEvent(
                    segment.Id,
                    RecordingCapturePhase.Started,
                    DateTimeOffset.UtcNow)
            },
            publish,
            token);

        // InsertAsync may return null. Only an event that was actually returned is added to the
        // caller's committed list.
        if (started is not null)
            committed.Add(started);

        return segment;
    }

    /// <summary>
    /// Keeps availability times non-decreasing across calls through _lastAvailableUtc. If the last
    /// value was 10:00:05 and a record says 10:00:03, the event is emitted at 10:00:05. A later
    /// record at 10:00:07 moves the value forward, after conversion to UTC.
    /// </summary>
    ReplayEvent Normalize(MarketDataArchiveRecord record)
    {
        var item = record.ToReplayEvent();
        _lastAvailableUtc = item.AvailableAtUtc > _lastAvailableUtc
            ? item.AvailableAtUtc.ToUniversalTime()
            : _lastAvailableUtc;

        return item with { AvailableAtUtc = _lastAvailableUtc };
    }

    /// <summary>
    /// Holds events in a bounded channel with many writers and one reader. Capacity must be at
    /// least 1, because BoundedChannelOptions rejects smaller values. Continuations run
    /// asynchronously, so a publisher never runs reader code inline.
    /// </summary>
    private sealed class Subscription(SqliteReplayJournal owner, int capacity) : ICommittedMarketSubscription
    {
        readonly Channel<CommittedMarketEvent> _channel = Channel.CreateBounded<CommittedMarketEvent>(
            new BoundedChannelOptions(capacity) {
                SingleReader = true,
                SingleWriter = false,
                FullMode = BoundedChannelFullMode.Wait,
                AllowSynchronousContinuations = false
            });
        Exception? _failure;
        int _reading;
        int _disposed;

        public Exception? Failure => Volatile.Read(ref _failure);

        /// <summary>
        /// TryWrite does not wait even though the mode is Wait. A full buffer therefore fails the
        /// subscription right away instead of blocking the publisher or dropping the event.
        /// </summary>
        public bool Publish(CommittedMarketEvent item)
        {
            if (_channel.Writer.TryWrite(item))
                return true;

            Fail(new InvalidDataException(
                "Committed market observer exceeded its buffer. No event loss is acceptable; " +
                "restart with a new observation session."));
            return false;
        }

        public void Fail(Exception exception)
        {
            // Only the first failure is kept, and later calls leave it unchanged. The writer is
            // completed with whichever failure was stored.
            Interlocked.CompareExchange(ref _failure, exception, null);
            _channel.Writer.TryComplete(Failure);
        }

        public void Complete() => _channel.Writer.TryComplete();

        public async IAsyncEnumerable<CommittedMarketEvent> ReadAllAsync(
            [EnumeratorCancellation] CancellationToken token = default)
        {
            // A second call to ReadAllAsync throws, even after the first reader has finished,
            // because the flag is never reset.
            if (Interlocked.Exchange(ref _reading, 1) != 0) {
                throw new InvalidOperationException(
                    "A committed market subscription permits one reader only.");
            }

            try {
                await using (var enumerator = _channel.Reader.ReadAllAsync(token).GetAsyncEnumerator(token)) {
                    while (await enumerator.MoveNextAsync()) {
                        var item = enumerator.Current;
                        // Failure is checked before every yield. Once the subscription has failed,
                        // events still buffered are not delivered and the stored exception is
                        // thrown instead.
                        var failure = Failure;

                        if (failure is not null)
                            throw failure;

                        // The JSON round trip hands the reader a new ReplayEvent instance rather
                        // than the object the publisher still holds.
                        yield return item with {
                            Event = JsonSerializer.Deserialize<ReplayEvent>(
                                JsonSerializer.SerializeToUtf8Bytes(item.Event))!
                        };
                    }
                }

                // Covers a channel that was completed after a failure was recorded, so the reader
                // sees the error instead of a normal end.
                var completion = Failure;

                if (completion is not null)
                    throw completion;
            } finally {
                // When enumeration ends, whether normally, by exception or by cancellation, the
                // subscription is disposed and removed from the owner.
                await DisposeAsync();
            }
        }

        public ValueTask DisposeAsync()
        {
            // The exchange makes disposal run once. The owner's list is changed only under
            // _subscriptionsGate, the same lock other code uses for that list.
            if (Interlocked.Exchange(ref _disposed, 1) == 0) {
                lock (owner._subscriptionsGate)
                    owner._subscriptions.Remove(this);
                _channel.Writer.TryComplete();
            }

            return ValueTask.CompletedTask;
        }
    }

    private sealed partial class PrimedSubscription(
        SqliteReplayJournal owner,
        Subscription live,
        CommittedMarketHistoryBoundary history) :
        IPrimedCommittedMarketSubscription
    {
        readonly CancellationTokenSource _stop = new();
        /// <summary>
        /// Continuations are forced to run asynchronously, so whoever completes disposal does not
        /// run waiting code inline.
        /// </summary>
        readonly TaskCompletionSource _disposal = new(TaskCreationOptions.RunContinuationsAsynchronously);
        Exception? _failure;
        int _reading;
        int _disposed;

        /// <summary>
        /// Reports this subscription's own failure first and falls back to the failure of the live
        /// subscription it wraps.
        /// </summary>
        public Exception? Failure =>
            Volatile.Read(ref _failure) ?? live.Failure;

        /// <summary>
        /// Each read returns a new copy of the history boundary made by a JSON round trip, so
        /// callers cannot change the stored instance.
        /// </summary>
        public CommittedMarketHistoryBoundary History =>
            JsonSerializer.Deserialize<CommittedMarketHistoryBoundary>(
                JsonSerializer.Serialize(history))!;
    }
}
