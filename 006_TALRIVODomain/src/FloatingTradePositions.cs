using System;
using System.Collections.Generic;
using System.Linq;

namespace TALRIVO.Domain;

/// <summary>
/// Trade window/detail positions use the instrument identity, not the Windows
/// row's account-scoped id, so one saved desk round-trips across sessions and
/// launchers whose account ids differ.
/// </summary>
public static class FloatingTradePositions
{
    public static IReadOnlyList<FloatingTradeWindowPosition> Validate(
        IEnumerable<FloatingTradeWindowPosition> positions)
    {
        // Materialized once so the checks and the returned list all see the same rows, even when
        // the source is a lazy sequence.
        var rows = positions.ToArray();
        // Duplicates are compared case-insensitively, so "abc" and "ABC" count as one instrument
        // and are rejected.
        if (rows.Length > 500 || rows.Any(row =>
            string.IsNullOrWhiteSpace(row.InstrumentKey) ||
            row.InstrumentKey.Length > 256 ||
            row.X is < -1000000 or > 1000000 ||
            row.Y is < -1000000 or > 1000000) ||
            rows.Select(row => row.InstrumentKey).Distinct(StringComparer.OrdinalIgnoreCase).Count() !=
                rows.Length)
            throw new ArgumentException(
                "Review at most 500 unique Trade positions with valid instrument identities and screen coordinates from -1000000 to 1000000.");
        return rows;
    }

    /// <summary>Keep the current session's rows for instruments not on the
    /// imported roster; an imported position replaces a same-identity row.</summary>
    public static List<FloatingTradeWindowPosition> Merge(
        IEnumerable<FloatingTradeWindowPosition> local,
        IEnumerable<FloatingTradeWindowPosition> saved)
    {
        // Saved rows are validated first, so a bad import throws before the local rows are
        // touched.
        var incoming = Validate(saved);
        var keys = incoming.Select(row => row.InstrumentKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The combined list is validated again because a merge of two valid lists can still exceed
        // 500 rows, e.g. 300 local plus 300 imported with no shared keys.
        return Validate(
            Validate(local).Where(row => !keys.Contains(row.InstrumentKey)).Concat(incoming))
            .ToList();
    }
}
