using System;
using System.Collections.Generic;
using System.Linq;
using TALRIVO.Application.Abstractions;

namespace TALRIVO.Application.Services;

// A small pure planner: Missing returns the gaps a range's coverage leaves,
// oldest to newest. HourChunks splits a range into hourly chunks; with three or
// more chunks the first and last are placed ahead of the remaining ones, which
// follow chronologically.
public static class SessionRecoveryPlanner {
    public static IReadOnlyList<(DateTimeOffset From, DateTimeOffset To)> Missing(DateTimeOffset from, DateTimeOffset to, IEnumerable<MarketCoverage> coverage) {
        var gaps = new List<(DateTimeOffset, DateTimeOffset)>(); var cursor = from;
        // Sorting by start lets a single forward cursor find the gaps.
        foreach (var c in coverage.OrderBy(c => c.From)) {
            var start = c.From > cursor ? c.From : cursor; var end = c.To < to ? c.To : to;
            // Coverage that ends at or before the cursor, or starts at or after the range end,
            // adds nothing.
            if (end <= cursor || start >= to) continue;
            // The cursor only moves forward, so overlapping or nested coverage never reopens a
            // gap.
            if (start > cursor) gaps.Add((cursor, start)); cursor = end > cursor ? end : cursor;
        }
        // A range with no coverage returns a single gap from start to end; an empty range returns
        // none.
        if (cursor < to) gaps.Add((cursor, to)); return gaps;
    }
    public static IReadOnlyList<(DateTimeOffset From, DateTimeOffset To)> HourChunks(DateTimeOffset from, DateTimeOffset to) {
        var chunks = new List<(DateTimeOffset, DateTimeOffset)>();
        // The last chunk is cut short at the range end; for 09:00 to 11:30 the chunks are 09–10,
        // 10–11 and 11–11:30.
        for (var at = from; at < to; ) { var next = at.AddHours(1) < to ? at.AddHours(1) : to; chunks.Add((at, next)); at = next; }
        // With chunks A B C D the order becomes A D B C.
        return chunks.Count < 3 ? chunks : [chunks[0], chunks[^1], .. chunks.Skip(1).Take(chunks.Count - 2)];
    }
}
public sealed record SessionRecoveryStatus(string InstrumentKey, string Symbol, string Stage, string Message, int CompletedWindows, int TotalWindows, long Events, DateTimeOffset? Cursor = null);
