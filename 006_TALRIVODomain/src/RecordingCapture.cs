namespace TALRIVO.Domain;

/// <summary>A capture marker: a writer segment started or completed at ObservedAtUtc.</summary>
public sealed record RecordingCaptureEvent(string SegmentId, RecordingCapturePhase Phase, DateTimeOffset ObservedAtUtc)
{
    /// <summary>Throws InvalidDataException unless the event is a well-formed capture marker and nothing else.</summary>
    public static void Validate(ReplayEvent item)
    {
        var capture = item?.Capture;
        if (item is null || item.Kind != ReplayEventKind.Capture || capture is null
            || string.IsNullOrWhiteSpace(capture.SegmentId) || !Enum.IsDefined(capture.Phase)
            || capture.ObservedAtUtc == default || item.Definition is not null || item.Trading is not null
            || item.Portfolio is not null || item.Quote is not null || item.Bar is not null || item.HistoricalBar is not null
            || item.DailyBar is not null || item.Trade is not null || item.Depth is not null)
            throw new InvalidDataException("Invalid recording capture marker.");
    }
}

/// <summary>
/// Capture closure counts of a recording. OpenSegments is StartedSegments minus CompletedSegments;
/// untracked events fall outside any segment, unpaired completions close no open segment.
/// </summary>
public sealed record RecordingCaptureSummary(
    long StartedSegments,
    long CompletedSegments,
    long OpenSegments,
    long UntrackedEvents,
    long UnpairedCompletions)
{
    public string QualityMessage =>
        $"Capture closure: {StartedSegments} started, {CompletedSegments} completed, {OpenSegments} open segment(s); "
        + $"{UntrackedEvents} untracked event(s); {UnpairedCompletions} unpaired completion(s).";

    /// <summary>Sums the counts of several recordings; throws OverflowException on overflow.</summary>
    public static RecordingCaptureSummary Combine(IEnumerable<RecordingCaptureSummary> parts) =>
        parts.Aggregate(new RecordingCaptureSummary(0, 0, 0, 0, 0), (sum, part) => checked(new RecordingCaptureSummary(
            sum.StartedSegments + part.StartedSegments, sum.CompletedSegments + part.CompletedSegments,
            sum.OpenSegments + part.OpenSegments, sum.UntrackedEvents + part.UntrackedEvents,
            sum.UnpairedCompletions + part.UnpairedCompletions)));
}

/// <summary>Counts capture markers and the events outside any open segment of one recording.</summary>
public sealed class RecordingCaptureTracker
{
    private readonly HashSet<string> _open = new(StringComparer.Ordinal);
    private long _started, _completed, _untracked, _unpaired;

    public RecordingCaptureSummary Summary => new(_started, _completed, _started - _completed, _untracked, _unpaired);

    public void Observe(ReplayEvent item)
    {
        if (item.Kind != ReplayEventKind.Capture)
        {
            if (_open.Count == 0) _untracked++;
            return;
        }
        RecordingCaptureEvent.Validate(item);
        var capture = item.Capture!;
        if (capture.Phase == RecordingCapturePhase.Started)
        {
            if (!_open.Add(capture.SegmentId)) throw new InvalidDataException("A capture segment started twice.");
            _started++;
        }
        else if (_open.Remove(capture.SegmentId)) _completed++;
        else _unpaired++;
    }

    /// <summary>Counts an event whose capture segment is not known (older recordings).</summary>
    public void ObserveUntrackedEvent(bool untracked = true)
    {
        if (untracked) _untracked++;
    }
}
