/*
 * Turns per-stage capture queue snapshots into diagnostics events while limiting repeats for each
 * stage. Observe classifies each snapshot as Error, Warning or Info and compares it with the
 * severity and timestamp last reported for that stage. It emits an event only on a stage's first
 * observation, on a severity change, or when 30 seconds have passed at the same severity.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Emits a bounded, non-spamming diagnostics signal for capture backpressure.
/// It reports severity changes and periodic recurrence; it never sleeps in the producer path.
/// </summary>
public sealed class MarketCaptureHealthReporter
{
    private readonly TimeProvider _clock;
    /// <summary>
    /// Holds the last reported severity and the clock timestamp for each stage name; entries are
    /// never removed.
    /// </summary>
    private readonly Dictionary<string, (BrokerDiagnosticSeverity Severity, long TimestampTicks)> _reported;

    public MarketCaptureHealthReporter(TimeProvider? clock = null)
    {
        _clock = clock ?? TimeProvider.System;
        _reported = [];
    }

    public IReadOnlyList<IBrokerDiagnosticsEvent> Observe(
        IReadOnlyList<MarketCaptureQueueSnapshot> queues)
    {
        // One timestamp per call, so every stage in a batch is measured against, and stored with,
        // the same instant.
        var now = _clock.GetTimestamp();
        var events = new List<IBrokerDiagnosticsEvent>();

        foreach (var queue in queues)
        {
            var severity = Classify(queue);
            var hasPrevious = _reported.TryGetValue(queue.Stage, out var previous);
            // True only when a stage returns to Info after a severity ordered above it; this
            // selects the "pressure cleared" wording.
            var recovered = severity == BrokerDiagnosticSeverity.Info
                && hasPrevious
                && previous.Severity > BrokerDiagnosticSeverity.Info;

            // Example: Warning reported at 0 s, Warning again at 10 s is skipped, and at 31 s it
            // is reported again. A change to Error at 10 s is reported at once.
            if (hasPrevious
                && severity == previous.Severity
                && _clock.GetElapsedTime(previous.TimestampTicks, now)
                    < TimeSpan.FromSeconds(30))
            {
                continue;
            }

            events.Add(new()
            {
                TimestampUtc = _clock.GetUtcNow(),
                Kind = BrokerDiagnosticKind.MarketCapture,
                Source = $"capture-{queue.Stage}",
                Severity = severity,
                Message =
                    $"Capture {queue.Stage}: {(queue.ErrorType is not null ? "writer failed" : recovered ? "queue pressure cleared" : severity == BrokerDiagnosticSeverity.Warning ? "queue pressure" : "queue observation")}; {queue.Queued:N0}/{(queue.Capacity?.ToString() ?? "unbounded")} queued (peak {queue.HighWatermark:N0}), {queue.WaitingWriters:N0} writers waiting (oldest {queue.OldestWriterWait?.TotalMilliseconds ?? 0:N0} ms), oldest queued {queue.OldestQueuedAge?.TotalMilliseconds ?? 0:N0} ms."
                    + (queue.ArchiveWrites is { } archive
                        ? $" Archive: {archive.ConfirmedRecords:N0} records confirmed, {archive.InFlightRecords:N0} in flight (oldest {archive.OldestInFlightAge?.TotalMilliseconds ?? 0:N0} ms), {archive.UnconfirmedFailedRecords:N0} unconfirmed after failure."
                        : string.Empty),
                Payload = System.Text.Json.JsonSerializer.Serialize(queue)
            });
            // Updated only when an event is emitted, so the 30-second window runs from the last
            // report, not the last observation.
            _reported[queue.Stage] = (severity, now);
        }

        return events;
    }

    private static BrokerDiagnosticSeverity Classify(MarketCaptureQueueSnapshot queue)
    {
        if (queue.ErrorType is not null || queue.ArchiveWrites?.UnconfirmedFailedRecords > 0)
            return BrokerDiagnosticSeverity.Error;

        // Null ages compare false and do not trigger a warning. With capacity 1000, Queued*5 >=
        // 4000 warns from 800 queued, which is 80%. The long arithmetic keeps large counts from
        // overflowing int.
        if (queue.OldestQueuedAge >= TimeSpan.FromSeconds(2)
            || queue.OldestWriterWait >= TimeSpan.FromSeconds(2)
            || queue.ArchiveWrites?.OldestInFlightAge >= TimeSpan.FromSeconds(2)
            || (queue.Capacity is { } capacity
                ? queue.Queued * 5L >= capacity * 4L
                : queue.Queued >= 10_000))
        {
            return BrokerDiagnosticSeverity.Warning;
        }

        return BrokerDiagnosticSeverity.Info;
    }
}
