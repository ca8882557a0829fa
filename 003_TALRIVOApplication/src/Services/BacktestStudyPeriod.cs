/*
 * Turns user-entered study bounds into optional timestamps and checks them against a replay
 * archive's recorded span. ParseUtc runs first on each raw field; Validate rejects periods that
 * cannot produce results, and CoverageWarnings reports periods that only partly fall outside the
 * recordings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class BacktestStudyPeriod
{
    public static DateTimeOffset? ParseUtc(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        // The round-trip form is tried first and keeps whatever offset the text carries.
        if (DateTimeOffset.TryParseExact(value.Trim(), "O", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var parsed)) return parsed;
        // Text without an offset is read as UTC, so "2020-01-02 09:30:00" becomes 09:30 at offset
        // zero.
        if (!DateTimeOffset.TryParseExact(
                value.Trim(),
                "yyyy-MM-dd HH:mm:ss",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out parsed))
            throw new ArgumentException("Use UTC dates as yyyy-MM-dd HH:mm:ss, an ISO 8601 round-trip timestamp with offset, or leave the field empty.");
        return parsed;
    }

    public static IReadOnlyList<string> CoverageWarnings(
        ReplayArchiveDescriptor archive, DateTimeOffset? start, DateTimeOffset? end)
    {
        var warnings = new List<string>();
        // A missing bound never warns, because it means "use the archive edge".
        if (start is { } requestedStart && requestedStart < archive.StartUtc)
            warnings.Add("The requested start precedes the earliest selected record; that part of the period is not recorded.");
        if (end is { } requestedEnd && requestedEnd > archive.EndUtc)
            warnings.Add("The requested end follows the latest selected record; results stop at the last available event.");
        return warnings;
    }

    public static void Validate(ReplayArchiveDescriptor archive, DateTimeOffset? start, DateTimeOffset? end)
    {
        // Equal start and end pass, which allows a single-instant period.
        if (start is { } first && end is { } last && first > last)
            throw new ArgumentException("Study start must not follow study end.");
        // && binds tighter than ||, so each bound is only compared when present. A period lying
        // entirely before or after the archive is rejected, while partial overlap is left to
        // CoverageWarnings.
        if (start is { } requestedStart && requestedStart > archive.EndUtc ||
            end is { } requestedEnd && requestedEnd < archive.StartUtc)
            throw new ArgumentException("The study period does not overlap the selected recordings.");
    }
}
