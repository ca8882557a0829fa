/*
 * Immutable record of one desk event; if not set, Id and TimestampUtc get a fresh value at
 * creation, and the string fields default to empty rather than null.
 */
namespace TALRIVO.Domain;

public sealed record DeskEvent
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens.
    /// </summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
    public DateTimeOffset TimestampUtc { get; init; } = DateTimeOffset.UtcNow;
    public DeskEventCategory Category { get; init; }
    public DeskEventLevel Level { get; init; }
    public string InstrumentKey { get; init; } = string.Empty;
    public string Source { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
}
