/*
 * Defines the sink for runtime trace lines, which are appended one entry at a time and have no
 * read-back method.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TALRIVO.Application.Abstractions;

public interface IRuntimeTraceStore
{
    ValueTask AppendAsync(RuntimeTraceEntry entry, CancellationToken cancellationToken = default);
}

/// <summary>
/// One runtime trace line; Payload holds optional JSON detail.
/// </summary>
public sealed record RuntimeTraceEntry
{
    public DateTimeOffset TimestampUtc { get; init; }
    public string Component { get; init; } = string.Empty;
    public string EventName { get; init; } = string.Empty;
    /// <summary>
    /// Severity is a plain string rather than an enum, so the entry holds whatever level name the
    /// caller passes.
    /// </summary>
    public string Severity { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
    public string? Payload { get; init; }
}
