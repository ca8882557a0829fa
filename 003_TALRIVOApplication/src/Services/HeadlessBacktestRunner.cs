/*
 * Runs a backtest job end to end without a UI: the job is validated, an optional benchmark index
 * and a FutureTrendBacktest engine are created, and a ReplaySession feeds each replayed event to
 * the engine through ReportingObserver. After the recordings load, the study period and the
 * archive's availability mode are checked before replay starts, and the engine's result is
 * packaged with the session snapshot by BacktestRunCapture. Progress goes to the optional callback
 * at phase changes and about once per second while replaying.
 */
using System.Diagnostics;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class HeadlessBacktestRunner
{
    /// <summary>
    /// Runs one local job through replay, engine and capture.
    /// The caller supplies the product version for provenance.
    /// </summary>
    public static async Task<BacktestRunDocument> RunAsync(BacktestJob job, IReplayArchive archive, string productVersion,
        Action<BacktestJobProgress>? progress = null, TimeProvider? clock = null, CancellationToken cancellationToken = default,
        Func<IBenchmarkPriceIndex?>? benchmarkIndexFactory = null)
    {
        Validate(job);
        cancellationToken.ThrowIfCancellationRequested();
        // The factory may be absent or return null, and the engine then receives null; a created
        // index is disposed when RunAsync exits, after the session, because it was declared first.
        using var benchmarkIndex = benchmarkIndexFactory?.Invoke();
        var engine = new FutureTrendBacktest(job.Configuration, benchmarkIndex);
        var observer = new ReportingObserver(engine, progress);
        await using var session = new ReplaySession(archive, observer, job.Configuration.StudyEndUtc);

        progress?.Invoke(new BacktestJobProgress("Inspecting recordings", 0, null));
        await session.LoadAsync(job.Recordings, cancellationToken);
        var descriptor = session.Archive;
        BacktestStudyPeriod.Validate(descriptor, job.Configuration.StudyStartUtc, job.Configuration.StudyEndUtc);
        // Archives without recorded reception order only run when the job opts in through
        // AcceptEstimatedAvailability.
        if (!descriptor.HasReceptionOrder && !job.AcceptEstimatedAvailability)
            throw new ArgumentException("This selection includes an earlier v4 archive with estimated availability. Set AcceptEstimatedAvailability explicitly to run it.");
        progress?.Invoke(new BacktestJobProgress("Replaying", 0, descriptor.StartUtc));
        await session.RunToEndAsync(cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();

        var result = engine.Result;
        progress?.Invoke(new BacktestJobProgress("Replay completed", session.Snapshot.EventsProcessed, session.Snapshot.PositionUtc));
        // The capture timestamp is read from the supplied TimeProvider, or from the system clock
        // when none was passed.
        return BacktestRunCapture.Create(result, session.Snapshot, descriptor, job.InitialDefinitions,
            productVersion, job.Label, (clock ?? TimeProvider.System).GetUtcNow(), job.SessionPlan);
    }

    public static void Validate(BacktestJob job)
    {
        if (job.SchemaVersion != 1 || job.Recordings is null || job.Recordings.Count == 0 || job.Recordings.Any(string.IsNullOrWhiteSpace) ||
            job.Configuration is null || job.Configuration.AutoTrade is null || job.Configuration.AutoTrade.EnabledInstrumentKeys is null ||
            job.InitialDefinitions is null || job.Label is null)
            throw new ArgumentException("A schema 1 job requires recordings, configuration and non-null definitions/label.");
        // Definition keys must be unique case-insensitively, while recording paths below are
        // compared with case-sensitive ordinal equality, so two paths differing only in case both
        // pass.
        if (job.InitialDefinitions.Any(item => item?.Instrument is null || item.Preferences is null || string.IsNullOrWhiteSpace(item.Instrument.StableKey)) ||
            job.InitialDefinitions.GroupBy(item => item.Instrument.StableKey, StringComparer.OrdinalIgnoreCase).Any(group => group.Count() > 1))
            throw new ArgumentException("Initial definitions require unique instrument identities and preferences.");
        if (job.SessionPlan is { } sessionPlan)
            ReplayRecoverySessionPlanResolver.Validate(sessionPlan);
        if (job.Recordings.Distinct(StringComparer.Ordinal).Count() != job.Recordings.Count)
            throw new ArgumentException("List each recording path only once, in the intended merge order.");
    }

    private sealed class ReportingObserver : IReplayObserver
    {
        private readonly FutureTrendBacktest _engine;
        private readonly Action<BacktestJobProgress>? _progress;
        private readonly Stopwatch _elapsed;
        private long _count;
        public ReportingObserver(FutureTrendBacktest engine, Action<BacktestJobProgress>? progress) { _engine = engine; _progress = progress; _elapsed = Stopwatch.StartNew(); }
        /// <summary>
        /// The event count, engine state and throttle timer restart together, so progress after a
        /// reset counts from zero.
        /// </summary>
        public void Reset() { _count = 0; _engine.Reset(); _elapsed.Restart(); }
        public void OnCompleted(DateTimeOffset positionUtc) => _engine.OnCompleted(positionUtc);
        public void OnEvent(ReplayEvent item, IReadOnlyList<InstrumentRuntimeState> states)
        {
            _engine.OnEvent(item, states);
            _count++;
            // The callback fires on the first event after each full second and reports the total
            // events seen so far, including those between reports; the stopwatch then restarts.
            if (_elapsed.ElapsedMilliseconds >= 1000)
            {
                _progress?.Invoke(new BacktestJobProgress("Replaying", _count, item.AvailableAtUtc));
                _elapsed.Restart();
            }
        }
    }
}
