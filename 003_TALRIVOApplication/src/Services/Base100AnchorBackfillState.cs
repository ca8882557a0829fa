/*
 * Lists the states of a base-100 anchor backfill, which can end loaded from the archive,
 * backfilled, failed or skipped.
 */
namespace TALRIVO.Application.Services;

public enum Base100AnchorBackfillState
{
    Unknown,
    Pending,
    Running,
    LoadedFromArchive,
    Backfilled,
    Failed,
    Skipped
}
