/*
 * Replays a recorded business journal and checks the capture markers written by the journal owner.
 * Observe is fed events in sequence order. Once the first marker is seen, it requires contiguous
 * sequence numbers and tracks which writer segments are open, so every tagged event must fall
 * inside a started, unclosed segment. The static validators check that a marker row carries only
 * identity and capture data, and HasColumnAsync reports whether an events table has the
 * capture_segment column.
 */
using System.Text;
using System.Text.Json;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

internal sealed class BusinessCaptureReplay
{
    private readonly RecordingCaptureTracker _tracker = new();
    private readonly HashSet<string> _open = new(StringComparer.Ordinal);
    /// <summary>
    /// The last sequence seen; it is updated on every call so the gap check works from the first
    /// tracked event.
    /// </summary>
    private long _previous;
    /// <summary>
    /// Becomes true at the first capture marker; sequence gaps before that are tolerated.
    /// </summary>
    private bool _tracking;

    public RecordingCaptureSummary Summary => _tracker.Summary;

    public void Observe(long sequence, RecordingCaptureEvent? capture, string? segment)
    {
        // Example: after sequence 7, an event numbered 9 throws once tracking is on.
        if (_tracking && sequence != _previous + 1)
            throw new InvalidDataException("The tracked business recording contains a sequence gap.");
        _previous = sequence;
        if (capture is not null)
        {
            if (segment != capture.SegmentId)
                throw new InvalidDataException("Capture marker and writer segment differ.");
            _tracker.Observe(new ReplayEvent { Kind = ReplayEventKind.Capture, Capture = capture });
            _tracking = true;
            // Any phase other than Started closes the segment; for example, Started for segment A
            // at 5, an A event at 6 is accepted, and a B event at 7 throws.
            if (capture.Phase == RecordingCapturePhase.Started) _open.Add(segment);
            else _open.Remove(segment);
            return;
        }
        // Events with no segment are counted as untracked and are not checked against open
        // segments.
        if (segment is null) { _tracker.ObserveUntrackedEvent(true); return; }
        if (!_open.Contains(segment)) throw new InvalidDataException("A business event belongs to an absent or closed writer segment.");
    }

    /// <summary>
    /// A null segment contributes no bytes; otherwise it yields the UTF-8 bytes of the tagged
    /// segment text.
    /// </summary>
    public static byte[] SegmentHash(string? segment)
        => segment is null ? [] : Encoding.UTF8.GetBytes("|capture-segment=" + segment);

    public static async Task<bool> HasColumnAsync(SqliteConnection connection, SqliteTransaction transaction, string prefix, CancellationToken token)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "SELECT COUNT(*) FROM pragma_table_info($table) WHERE name='capture_segment'";
        command.Parameters.AddWithValue("$table", prefix + "_events");
        // True only when exactly one column of the table is named capture_segment.
        return Convert.ToInt64(await command.ExecuteScalarAsync(token)) == 1;
    }

    public static void Validate(PortfolioEvent item)
    {
        if (item.Kind != PortfolioEventKind.Capture || item.Capture is null) throw new InvalidDataException("Unexpected portfolio capture metadata.");
        ValidateIdentity(item.Id, item.Account, item.Connection, item.Generation, item.ReceivedAtUtc, item.Capture);
        // A portfolio marker must carry no value, position or PnL, and its message must be empty.
        if (item.Value is not null || item.Position is not null || item.Pnl is not null || item.Message != "")
            throw new InvalidDataException("Capture markers cannot contain portfolio values.");
    }

    public static void Validate(TradingEvent item)
    {
        if (item.Kind != TradingEventKind.Capture || item.Capture is null) throw new InvalidDataException("Unexpected trading capture metadata.");
        ValidateIdentity(item.Id, item.Account, item.Connection, item.Generation, item.ReceivedAtUtc, item.Capture);
        // Round-tripping through JSON checks every public property, so a property added to
        // TradingEvent later must also be null on markers unless it is added to this list.
        using var document = JsonDocument.Parse(JsonSerializer.Serialize(item));
        foreach (var property in document.RootElement.EnumerateObject())
        {
            if (property.Name is not ("Id" or "Account" or "Capture" or "Message" or "Connection" or "Generation" or "ReceivedAtUtc" or "Kind")
                && property.Value.ValueKind != JsonValueKind.Null)
                throw new InvalidDataException("Capture markers cannot contain trading values.");
        }
        if (item.Message != "") throw new InvalidDataException("Unexpected capture message.");
    }

    public static void ValidateMarkerJson(JsonElement root)
    {
        // Only the presence of the three marker fields is checked here, not their values.
        if (!root.TryGetProperty(nameof(PortfolioEvent.Capture), out var capture) || capture.ValueKind != JsonValueKind.Object)
            throw new InvalidDataException("Missing business capture marker.");
        foreach (var name in new[] { nameof(RecordingCaptureEvent.SegmentId), nameof(RecordingCaptureEvent.Phase), nameof(RecordingCaptureEvent.ObservedAtUtc) })
            if (!capture.TryGetProperty(name, out _)) throw new InvalidDataException("Missing business capture field: " + name);
    }

    private static void ValidateIdentity(string id, string account, string connection, string generation, DateTimeOffset received, RecordingCaptureEvent capture)
    {
        // The id must be an N-format GUID other than Guid.Empty, both account and connection must
        // be "$capture", the generation must equal the segment id, and the receive time must be
        // set.
        if (!Guid.TryParseExact(id, "N", out var parsed) || parsed == Guid.Empty
            || account != "$capture" || connection != "$capture"
            || generation != capture.SegmentId || received == default) throw new InvalidDataException("Invalid business capture identity.");
        RecordingCaptureEvent.Validate(new ReplayEvent { Kind = ReplayEventKind.Capture, Capture = capture });
    }
}
