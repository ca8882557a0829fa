/*
 * Immutable records for archive history: the query filters, a single result row, a page that
 * carries its offset, size and total match count, and a written/total counter for export progress.
 */
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

/// <summary>Search, range, category, and outcome criteria for a history query.</summary>
public sealed record SessionArchiveHistoryQuery(
    SessionArchiveHistoryKind Kind,
    string? Search = "",
    DateTimeOffset? FromUtc = null,
    DateTimeOffset? UntilUtc = null,
    DeskEventCategory? Category = null,
    SessionRunState? State = null);

public sealed record SessionArchiveHistoryRow(
    string Id, DateTimeOffset TimestampUtc, string Summary, string Json);

public sealed record SessionArchiveHistoryPage(
    long Offset, int PageSize, long Total, IReadOnlyList<SessionArchiveHistoryRow> Rows);

public sealed record SessionArchiveExportProgress(long Written, long Total);
