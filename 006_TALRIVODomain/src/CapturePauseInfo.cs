/*
 * Records why live capture paused, for which connection epoch, and when.
 */
namespace TALRIVO.Domain;

public sealed record CapturePauseInfo(string ConnectionEpoch, DateTimeOffset TimestampUtc, string Reason);
