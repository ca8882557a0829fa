using System.Globalization;
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Commercial;

/// <summary>
/// One day of one contract stored in the cloud by one source. Counts and sequences are invariant
/// digit strings; Revision changes whenever the stored day changes.
/// </summary>
public sealed record CloudMarketRecording(
    DateOnly Date,
    int ConId,
    string SourceId,
    string Origin,
    string? InstallationId,
    string EventCount,
    string LastSequence,
    string? Revision,
    DateTimeOffset SnapshotUtc);

/// <summary>NextOffset -2 (or lower) means there is no further page.</summary>
public sealed record CloudReplayPage(IReadOnlyList<CloudMarketRecording> Recordings, int NextOffset);

/// <summary>Lists and downloads cloud market recordings for replay.</summary>
public sealed class MarketReplayClient(MarketCloudClient client)
{
    public async Task<CloudReplayPage> ReadReplayRecordingsAsync(DateTime from, DateTime to, int offset, int limit, CancellationToken token)
    {
        var page = await client.SendAsync(
            $"/api/v1/market-replay/recordings?from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}&offset={offset}&limit={Math.Clamp(limit, 1, 200)}", null, token);
        var recordings = page.GetProperty("recordings").Deserialize<CloudMarketRecording[]>(MarketCloudClient.Json) ?? [];
        var next = page.GetProperty("nextOffset");
        return new(recordings, next.ValueKind is JsonValueKind.Null ? -2 : next.GetInt32());
    }

    /// <summary>The server's name for whose cloud data this is; local caches are kept apart by it.</summary>
    public async Task<string> CacheScopeAsync(CancellationToken token)
    {
        var scope = (await client.SendAsync("/api/v1/market-replay/scope", null, token)).GetProperty("scope").GetString();
        return !string.IsNullOrWhiteSpace(scope) && scope.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_')
            ? scope
            : throw new InvalidDataException("The cloud replay scope is invalid.");
    }

    /// <summary>
    /// Reads the events of a recording from an offset; the cursor returned lets the next
    /// sequential read continue without the server seeking again.
    /// </summary>
    public async Task<(IReadOnlyList<ReplayEvent> Events, string? Cursor)> ReadBatchAsync(
        CloudMarketRecording recording, ResolvedInstrument instrument, long offset, string? cursor, CancellationToken token)
    {
        var query = $"/api/v1/market-replay/events?conId={recording.ConId}&day={recording.Date:yyyy-MM-dd}&sourceId={Uri.EscapeDataString(recording.SourceId)}&origin={Uri.EscapeDataString(recording.Origin)}&offset={offset.ToString(CultureInfo.InvariantCulture)}"
            + (cursor is null ? "" : "&cursor=" + Uri.EscapeDataString(cursor));
        var page = await client.SendAsync(query, null, token);
        var events = page.GetProperty("events").EnumerateArray().Select(row => recording.Origin == "COLLECTOR"
            ? MarketCloudSync.CollectorBar(row, instrument)
            : MarketCloudSync.Rebind(JsonSerializer.Deserialize<ReplayEvent>(row.GetProperty("payload").GetString()!)
                ?? throw new InvalidDataException("Invalid cloud replay event."), instrument.StableKey)).ToArray();
        return (events, page.TryGetProperty("cursor", out var next) && next.ValueKind == JsonValueKind.String ? next.GetString() : null);
    }
}
