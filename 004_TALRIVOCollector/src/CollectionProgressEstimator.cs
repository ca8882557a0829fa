namespace TALRIVO.Collector;

/// <summary>
/// Estimates remaining work from progress that has advanced since this app process
/// first observed the current job and stream.
/// </summary>
public sealed class CollectionProgressEstimator(TimeProvider? time = null)
{
    /// <summary>
    /// Tests pass a fake TimeProvider so elapsed time, rates and remaining time are deterministic.
    /// </summary>
    private readonly TimeProvider _time = time ?? TimeProvider.System;
    private string? _job;
    private DateTimeOffset _started;
    private DateTimeOffset? _baselineAt;
    private double _baseline;
    private long _rows;
    private string? _sample;
    private DateTimeOffset? _stoppedAt;

    public CollectionProgress Update(CollectionProgress value)
    {
        var now = _time.GetUtcNow();
        // A new job id or a return to Preparing restarts elapsed time and drops the baseline, so
        // earlier progress never counts toward the rate.
        if (_job != value.JobId || value.Stage == CollectionStage.Preparing)
        {
            _job = value.JobId;
            _started = now;
            _baselineAt = null;
            _stoppedAt = null;
        }
        // The first terminal update freezes Elapsed; any later non-terminal stage clears the stop
        // time so the clock runs again.
        _stoppedAt = value.Stage is CollectionStage.Paused or CollectionStage.Failed or CollectionStage.Finished or CollectionStage.Idle ? _stoppedAt ?? now : null;
        var sample = $"{value.JobId}:{value.ConId}:{value.Stream}";
        // Each job, contract and stream has its own speed, so switching restarts the baseline.
        if (sample != _sample)
        {
            _sample = sample;
            _baselineAt = null;
        }
        // There is no meaningful denominator until the plan is known.
        if (value.PlanKnown && _baselineAt is null)
        {
            _baselineAt = now;
            _baseline = value.Fraction;
            _rows = value.UploadedRows;
        }
        // Remaining = elapsed * (1 - Fraction) / gain, e.g. 60 s for a gain of 0.1 at Fraction 0.4
        // gives 360 s; the 30 s and 0.5% floors keep early noise out, and one year caps it.
        var elapsed = _baselineAt is null ? 0 : (now - _baselineAt.Value).TotalSeconds;
        var gain = value.Fraction - _baseline;
        // Never estimate across another active stream or an incomplete contract.
        var usableRate = !value.Contracts.Any(c => c.Streams.Any(s =>
            s.Fraction < 1 && (c.ConId != value.ConId || s.Name != value.Stream)))
            && elapsed >= 30 && gain >= .005
            && value.Contracts.All(c => !c.Incomplete) && value.Fraction < 1 && value.Active;
        double? remaining = usableRate
            ? Math.Min(TimeSpan.FromDays(365).TotalSeconds, elapsed * (1 - value.Fraction) / gain)
            : null;
        // Rows per second counts only rows uploaded since the baseline, once at least 15 s have
        // passed.
        double? rows = elapsed >= 15 && value.UploadedRows > _rows ? (value.UploadedRows - _rows) / elapsed : null;
        return value with
        {
            UpdatedAt = now,
            StartedAt = _started,
            Elapsed = (_stoppedAt ?? now) - _started,
            Remaining = remaining is { } value1 ? TimeSpan.FromSeconds(value1) : null,
            RowsPerSecond = rows
        };
    }
}
