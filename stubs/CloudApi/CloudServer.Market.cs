// Stand-in for the product's cloud API: the market area. It keeps, per account and in memory, the
// market events and coverage that installations upload through POST market-stream (repeats of a
// source's sequence are kept once), and serves from them alone: session bars by contract and time
// with their coverage (GET market-stream, also in the collector-job form), the storage inventory
// by UTC day (instruments, sources, byte counts: the payloads' UTF-8 length and its gzip size),
// day removal bound to a preview token that goes stale when the day changes, the NDJSON export of
// a day, and the replay recordings (one day of one contract from one source) with their events.
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CloudApi;

public sealed partial class CloudServer
{
    private const int MarketPage = 500;
    private readonly object _marketGate = new();
    private readonly Dictionary<string, MarketAccount> _market = [];

    private sealed record MarketRow(long Stored, DateTimeOffset StoredAt, Guid SourceId, string Origin, Guid InstallationId, string Sequence, int ConId, string Stream, DateTimeOffset Timestamp, string Provenance, string Payload)
    {
        public string Day => Timestamp.UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    private sealed record CoverageRow(int ConId, string Stream, DateTimeOffset From, DateTimeOffset To, bool Empty, string? SourceId, string? Origin);
    private sealed record RemovalRow(string Day, bool Completed, List<Guid> SourceIds);

    private sealed class MarketAccount
    {
        public long Stored;
        public readonly List<MarketRow> Rows = [];
        public readonly HashSet<(Guid, string)> Keys = [];
        public readonly List<CoverageRow> Coverage = [];
        public readonly List<RemovalRow> Removals = [];
    }

    private sealed record MarketBatch(int SchemaVersion, Guid SourceId, string? BatchKey, List<MarketEventIn>? Events, List<CoverageIn>? Coverage);
    private sealed record MarketEventIn(string Sequence, int ConId, string Stream, DateTimeOffset Timestamp, string Provenance, string Payload);
    private sealed record CoverageIn(int ConId, string Stream, DateTimeOffset From, DateTimeOffset To, bool Empty);
    private sealed record RemovalIn(string? Day, string? Token);

    /// <summary>Runs the work on the caller's account under the market lock.</summary>
    private T Market<T>(HttpContext http, Func<MarketAccount, T> work)
    {
        lock (_marketGate)
        {
            var account = CallerOf(http).Account;
            if (!_market.TryGetValue(account, out var market)) _market[account] = market = new();
            return work(market);
        }
    }

    private void MapMarket(RouteGroupBuilder api)
    {
        api.MapPost("market-stream", (HttpContext http, MarketBatch batch) =>
        {
            if (batch.SchemaVersion != 1 || batch.SourceId == Guid.Empty || (batch.Events ?? []).Any(e => e.ConId <= 0 || string.IsNullOrEmpty(e.Stream) || string.IsNullOrEmpty(e.Payload) || string.IsNullOrEmpty(e.Sequence)))
                return Results.BadRequest(new { error = "The market batch is malformed." });
            var caller = CallerOf(http);
            return Market(http, market =>
            {
                var now = DateTimeOffset.UtcNow;
                foreach (var e in batch.Events ?? [])
                    if (market.Keys.Add((batch.SourceId, e.Sequence)))
                        market.Rows.Add(new(++market.Stored, now, batch.SourceId, "DESKTOP", caller.InstallationId, e.Sequence, e.ConId, e.Stream, e.Timestamp.ToUniversalTime(), e.Provenance, e.Payload));
                foreach (var c in batch.Coverage ?? [])
                {
                    var row = new CoverageRow(c.ConId, c.Stream, c.From.ToUniversalTime(), c.To.ToUniversalTime(), c.Empty, batch.SourceId.ToString("D"), "DESKTOP");
                    if (c.To > c.From && !market.Coverage.Contains(row)) market.Coverage.Add(row);
                }
                return Results.Json(new { accepted = true, records = batch.Events?.Count ?? 0 });
            });
        });

        // Session bars of one contract in [from, to): the coverage list, or a page of events by
        // offset (a collector job's bars in the collector's row form when collectorJobId is given).
        api.MapGet("market-stream", (HttpContext http, int conId, DateTimeOffset from, DateTimeOffset to, string? stream, int? coverage, int? offset, string? collectorJobId) =>
            Market(http, market =>
            {
                stream ??= "BARS";
                if (coverage == 1)
                    return Results.Json(new { coverage = market.Coverage.Where(c => c.ConId == conId && c.Stream == stream && c.From < to && c.To > from).OrderBy(c => c.From) });
                var rows = market.Rows.Where(r => r.ConId == conId && r.Stream == stream && r.Timestamp >= from && r.Timestamp < to
                        && (collectorJobId is null ? r.Origin != "COLLECTOR" : r.SourceId.ToString("D") == collectorJobId))
                    .OrderBy(r => r.Timestamp).ThenBy(r => r.Stored).ToList();
                return Page(rows, offset ?? 0, r => collectorJobId is null ? new { payload = r.Payload } : CollectorRow(r));
            }));

        api.MapGet("market-storage", (HttpContext http, string? scope) => scope is not ("all" or "removals" or null)
            ? Results.BadRequest(new { error = "The scope is all or removals." })
            : Market(http, market =>
            {
                var days = market.Rows.GroupBy(r => r.Day).OrderBy(g => g.Key).ToList();
                var categories = market.Rows.GroupBy(r => Category(r.Stream)).OrderBy(g => g.Key).ToList();
                return Results.Json(new
                {
                    snapshotUtc = DateTimeOffset.UtcNow,
                    estimatedCompressedBytes = Digits(Compressed(market.Rows)),
                    total = new { dayCount = Digits(days.Count), firstDay = days.FirstOrDefault()?.Key ?? "" },
                    categories = categories.Select(g => new { category = g.Key, logicalBytes = Digits(g.Sum(r => (long)Encoding.UTF8.GetByteCount(r.Payload))), estimatedCompressedBytes = Digits(Compressed(g)) }),
                    days = scope == "removals" ? null : days.Select(g => new
                    {
                        day = g.Key,
                        estimatedCompressedBytes = Digits(Compressed(g)),
                        entries = g.Select(r => (r.ConId, r.SourceId, r.Origin, r.InstallationId)).Distinct().Select(e => new { day = g.Key, conId = e.ConId, sourceId = e.SourceId.ToString("D"), origin = e.Origin, installationId = e.InstallationId.ToString("D") }),
                    }),
                    removals = market.Removals.Select(r => new { day = r.Day, completed = r.Completed, sourceIds = r.SourceIds }),
                });
            }));

        api.MapGet("market-storage/removals/preview", (HttpContext http, string day) => Market(http, market =>
        {
            var rows = market.Rows.Where(r => r.Day == day).ToList();
            return rows.Count == 0
                ? Results.NotFound(new { error = "No market data is stored for this day." })
                : Results.Json(new { day, token = RemovalToken(http, day, rows), estimatedCompressedBytes = Digits(Compressed(rows)) });
        }));

        // The token is the day's state at the preview: any upload or removal since makes it stale.
        api.MapPost("market-storage/removals", (HttpContext http, RemovalIn removal) => Market(http, market =>
        {
            var rows = market.Rows.Where(r => r.Day == removal.Day).ToList();
            if (removal.Day is null || rows.Count == 0 || removal.Token != RemovalToken(http, removal.Day, rows))
                return Results.Json(new { error = "The removal preview is stale; preview the day again." }, statusCode: StatusCodes.Status409Conflict);
            var start = DateTimeOffset.ParseExact(removal.Day, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            market.Rows.RemoveAll(r => r.Day == removal.Day);
            market.Coverage.RemoveAll(c => c.From < start.AddDays(1) && c.To > start);
            market.Removals.Add(new(removal.Day, true, rows.Select(r => r.SourceId).Distinct().ToList()));
            return Results.Json(new { completed = true });
        }));

        api.MapGet("market-storage/export", (HttpContext http, string day, DateTimeOffset snapshot, int? offset) => Market(http, market =>
            Page(market.Rows.Where(r => r.Day == day && r.StoredAt <= snapshot).OrderBy(r => r.Stored).ToList(), offset ?? 0, r => new
            {
                sourceId = r.SourceId.ToString("D"), origin = r.Origin, installationId = r.InstallationId.ToString("D"),
                sequence = r.Sequence, conId = r.ConId, stream = r.Stream, timestamp = r.Timestamp, provenance = r.Provenance, payload = r.Payload,
            })));

        api.MapGet("market-replay/recordings", (HttpContext http, DateOnly from, DateOnly to, int? offset, int? limit) => Market(http, market =>
        {
            string first = from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), last = to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            var recordings = market.Rows.Where(r => string.CompareOrdinal(r.Day, first) >= 0 && string.CompareOrdinal(r.Day, last) <= 0)
                .GroupBy(r => (r.Day, r.ConId, r.SourceId, r.Origin, r.InstallationId))
                .OrderBy(g => g.Key.Day).ThenBy(g => g.Key.ConId).ThenBy(g => g.Key.SourceId).ToList();
            int skip = Math.Max(0, offset ?? 0), take = Math.Clamp(limit ?? 50, 1, 200);
            return Results.Json(new
            {
                recordings = recordings.Skip(skip).Take(take).Select(g => new
                {
                    date = g.Key.Day, conId = g.Key.ConId, sourceId = g.Key.SourceId.ToString("D"), origin = g.Key.Origin, installationId = g.Key.InstallationId.ToString("D"),
                    eventCount = Digits(g.Count()), lastSequence = Digits(g.Max(r => long.TryParse(r.Sequence, out var n) ? n : 0)),
                    revision = Digits(g.Max(r => r.Stored)), snapshotUtc = DateTimeOffset.UtcNow,
                }),
                nextOffset = skip + take < recordings.Count ? skip + take : (int?)null,
            });
        }));

        api.MapGet("market-replay/scope", (HttpContext http) =>
            Results.Json(new { scope = "account-" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(CallerOf(http).Account)))[..16] }));

        api.MapGet("market-replay/events", (HttpContext http, int conId, string day, Guid sourceId, string origin, long offset) => Market(http, market =>
        {
            var rows = market.Rows.Where(r => r.ConId == conId && r.Day == day && r.SourceId == sourceId && r.Origin == origin).OrderBy(r => r.Stored).ToList();
            var page = rows.Skip((int)Math.Min(offset, int.MaxValue)).Take(MarketPage).ToList();
            return Results.Json(new
            {
                events = page.Select(r => origin == "COLLECTOR" ? CollectorRow(r) : (object)new { payload = r.Payload }),
                cursor = (offset + page.Count).ToString(CultureInfo.InvariantCulture),
            });
        }));
    }

    private static IResult Page<T>(List<MarketRow> rows, int offset, Func<MarketRow, T> shape) => Results.Json(new
    {
        events = rows.Skip(Math.Max(0, offset)).Take(MarketPage).Select(shape),
        nextOffset = offset + MarketPage < rows.Count ? offset + MarketPage : (int?)null,
    });

    /// <summary>A bar in the collector's row form: Unix seconds and invariant digit strings.</summary>
    private static object CollectorRow(MarketRow row)
    {
        var bar = JsonDocument.Parse(row.Payload).RootElement.GetProperty("Bar");
        string Number(string name) => bar.GetProperty(name).GetRawText();
        return new
        {
            timestamp = Digits(bar.GetProperty("TimestampUtc").GetDateTimeOffset().ToUnixTimeSeconds()),
            open = Number("Open"), high = Number("High"), low = Number("Low"), close = Number("Close"), wap = Number("Wap"), volume = Number("Volume"),
            tradeCount = bar.GetProperty("TradeCount").GetInt32(),
        };
    }

    private static string Category(string stream) => stream switch { "TRADES" => "trades", "QUOTE" or "DEPTH" => "quotes", _ => "history" };

    private static string Digits(long value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>The gzip size of the rows' payloads, as the stored estimate.</summary>
    private static long Compressed(IEnumerable<MarketRow> rows)
    {
        using var output = new MemoryStream();
        using (var zip = new GZipStream(output, CompressionLevel.Fastest, leaveOpen: true))
            foreach (var row in rows) zip.Write(Encoding.UTF8.GetBytes(row.Payload));
        return output.Length;
    }

    private static string RemovalToken(HttpContext http, string day, List<MarketRow> rows) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes($"{CallerOf(http).Account}|{day}|{rows.Count}|{rows.Max(r => r.Stored)}")));
}
