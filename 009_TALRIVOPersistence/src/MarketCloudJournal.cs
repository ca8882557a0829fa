/*
 * Pages stored market events out of SQLite recordings and deletes recordings that are no longer
 * needed. Files come from the constructor's directory, and indexed caches come from its parent
 * directory. ReadBarsAsync merges bar rows for one contract across every recording into a single
 * timeline. ReadPageAsync hands out events in bounded pages behind a sequence cursor.
 * PurgeConfirmedAsync reads one more page to make sure nothing lies past the confirmed sequence,
 * then checkpoints the file and deletes it.
 */
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

public sealed class MarketCloudJournal(string directory) : IMarketCloudJournal
{
    /// <summary>
    /// The files are sorted ordinally, so ReadBarsAsync visits them in a fixed order. A missing
    /// directory yields an empty array instead of an exception.
    /// </summary>
    public string[] Files() => Directory.Exists(directory) ? Directory.GetFiles(directory, "*.sqlite").Order(StringComparer.Ordinal).ToArray() : [];
    /// <summary>
    /// These files come from the parent directory and are returned unsorted.
    /// </summary>
    public string[] IndexedFiles() => Directory.GetParent(directory) is { Exists: true } parent ? Directory.GetFiles(parent.FullName, "*.sqlite") : [];

    public Task PurgeIndexAsync(string path, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // The match is an exact ordinal string comparison against the paths GetFiles returns. A
        // relative path or a differently cased path to the same file is refused.
        if (!IndexedFiles().Contains(path, StringComparer.Ordinal))
            throw new InvalidDataException("Only an indexed market cache can be purged.");
        File.Delete(path);
        return Task.CompletedTask;
    }

    public async Task<IReadOnlyList<ReplayEvent>> ReadBarsAsync(int conId, DateTimeOffset from, DateTimeOffset to, CancellationToken token)
    {
        // Keying by timestamp lets a later row replace an earlier bar with the same time. Files
        // are read in ordinal order and rows by sequence, so the last file read wins.
        var bars = new Dictionary<DateTimeOffset, ReplayEvent>();
        foreach (var path in Files())
        {
            await using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
            await connection.OpenAsync(token);
            await using var command = connection.CreateCommand();
            command.CommandText = "SELECT payload FROM replay_events WHERE json_extract(payload,'$.Kind')=0 ORDER BY sequence";
            // The set starts with the IB-prefixed contract number, so bars tagged that way match
            // even without a definition row. Rows whose Kind is 0 add the StableKey of each
            // definition with the same ConId.
            var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { $"IB:{conId}" };
            await using (var reader = await command.ExecuteReaderAsync(token))
                while (await reader.ReadAsync(token))
                {
                    var instrument = JsonSerializer.Deserialize<ReplayEvent>(reader.GetString(0))?.Definition;
                    if (instrument?.Instrument.ConId == conId)
                        keys.Add(instrument.Instrument.StableKey);
                }
            // The same command is reused, and its parameters are added only now. SQL narrows the
            // rows by comparing julianday values of the ISO-8601 strings.
            command.CommandText = "SELECT payload FROM replay_events WHERE json_extract(payload,'$.Kind') IN (2,3) AND julianday(json_extract(payload,'$.Bar.TimestampUtc'))>=julianday($from) AND julianday(json_extract(payload,'$.Bar.TimestampUtc'))<julianday($to) ORDER BY sequence";
            command.Parameters.AddWithValue("$from", from.ToUniversalTime().ToString("O"));
            command.Parameters.AddWithValue("$to", to.ToUniversalTime().ToString("O"));
            await using var rows = await command.ExecuteReaderAsync(token);
            while (await rows.ReadAsync(token))
            {
                var value = JsonSerializer.Deserialize<ReplayEvent>(rows.GetString(0))!;
                if (!keys.Contains(value.InstrumentKey))
                    continue;
                var bar = value.Bar;
                // The window is checked again on the DateTimeOffset values, with from inclusive
                // and to exclusive.
                if (bar is not null && bar.TimestampUtc >= from && bar.TimestampUtc < to)
                    bars[bar.TimestampUtc] = value;
            }
        }
        // Bars come back in timestamp order, not file or sequence order.
        return bars.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToArray();
    }

    public async Task<bool> PurgeConfirmedAsync(string path, Guid sourceId, long sequence, CancellationToken token)
    {
        var page = await ReadPageAsync(path, sequence, token);
        // Any row after the sequence would push LastSequence past it, because the first row of a
        // page is always taken. So equality means the recording holds nothing newer than what was
        // confirmed.
        if (page.SourceId != sourceId || page.LastSequence != sequence) return false;
        // Pooling is off and the block disposes the connection before File.Delete, so no open
        // handle is left on the file.
        await using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadWrite, Pooling = false }.ToString()))
        {
            await connection.OpenAsync(token);
            await using var command = connection.CreateCommand();
            command.CommandText = "PRAGMA wal_checkpoint(TRUNCATE)";
            await using var reader = await command.ExecuteReaderAsync(token);
            if (!await reader.ReadAsync(token) || reader.GetInt32(0) != 0) return false;
        }
        File.Delete(path);
        return true;
    }

    public async Task<MarketCloudPage> ReadPageAsync(string path, long after, CancellationToken token)
    {
        await using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
        await connection.OpenAsync(token);
        // The deferred transaction lets the identity, definition and event reads see one snapshot.
        await using var transaction = connection.BeginTransaction(deferred: true);
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "SELECT recording_id FROM replay_identity WHERE singleton=1";
        // recording_id must be 32 plain hex digits, or ParseExact throws.
        var sourceId = Guid.ParseExact((string)(await command.ExecuteScalarAsync(token))!, "N");
        command.CommandText = "SELECT payload FROM replay_events WHERE json_extract(payload,'$.Kind')=0";
        // Maps StableKey to ConId case-insensitively. A later definition for the same key
        // overwrites an earlier one.
        var instruments = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        await using (var reader = await command.ExecuteReaderAsync(token))
            while (await reader.ReadAsync(token))
            {
                var instrument = JsonSerializer.Deserialize<ReplayEvent>(reader.GetString(0))?.Definition;
                if (instrument is not null)
                    instruments[instrument.Instrument.StableKey] = instrument.Instrument.ConId;
            }
        command.CommandText = "SELECT sequence,payload FROM replay_events WHERE sequence>$after ORDER BY sequence LIMIT 200";
        command.Parameters.AddWithValue("$after", after);
        // The budget counts payload string length in characters and includes only events added to
        // the page.
        const int maxBytes = 1_200_000;
        var last = after;
        var events = new List<MarketCloudEvent>();
        var encoded = 0;
        await using (var rows = await command.ExecuteReaderAsync(token))
            while (await rows.ReadAsync(token))
            {
                var sequence = rows.GetInt64(0);
                var raw = rows.GetString(1);
                // The first event is always taken, whatever its size. For example, with a budget
                // of 1,200,000, an 800,000-character event followed by a 500,000-character one
                // stops the page. The second event's sequence is not recorded, so the next page
                // starts with it.
                if (events.Count > 0 && encoded + raw.Length > maxBytes) break;
                // The cursor advances over skipped capture markers, instrument definitions and context events
                // too, so they are not read again on the next page.
                last = sequence;
                var value = JsonSerializer.Deserialize<ReplayEvent>(raw) ?? throw new InvalidDataException("Invalid market journal event.");
                if (value.IsContext || value.Kind is ReplayEventKind.Capture or ReplayEventKind.Instrument) continue;
                var conId = instruments.GetValueOrDefault(value.InstrumentKey);
                // If no definition is found, the ConId is parsed from an "IB:" key, so "IB:42"
                // gives 42.
                if (conId <= 0 && value.InstrumentKey.StartsWith("IB:", StringComparison.OrdinalIgnoreCase))
                    int.TryParse(value.InstrumentKey.AsSpan(3), out conId);
                // Throwing fails the whole page, so the cursor does not move past this event.
                if (conId <= 0) throw new InvalidDataException($"The market recording has no contract identity for {value.InstrumentKey}");
                var type = value.Kind switch { ReplayEventKind.Quote => "QUOTE", ReplayEventKind.RealtimeBar or ReplayEventKind.HistoricalRealtimeBar => "BARS", ReplayEventKind.TradePrint => "TRADES", ReplayEventKind.MarketDepth => "DEPTH", ReplayEventKind.HistoricalBar => "HISTORICAL_BAR", ReplayEventKind.DailyBar => "DAILY_BAR", _ => null };
                if (type is null) continue;
                // The first timestamp present wins, and AvailableAtUtc is used only when the
                // payload has none.
                var time = value.Quote?.TimestampUtc ?? value.Bar?.TimestampUtc ?? value.Trade?.TimestampUtc ?? value.Depth?.TimestampUtc ?? value.HistoricalBar?.TimestampUtc ?? value.DailyBar?.TimestampUtc ?? value.AvailableAtUtc;
                // The payload is serialized again with Sequence set to the row's sequence column,
                // so each event carries its journal position.
                events.Add(new(sequence.ToString(CultureInfo.InvariantCulture), conId, type, time.ToUniversalTime(), value.Ingress is null ? "IB_HISTORICAL" : "IB_LIVE", JsonSerializer.Serialize(value with { Sequence = sequence })));
                encoded += raw.Length;
            }
        return new MarketCloudPage(sourceId, last, events);
    }
}
