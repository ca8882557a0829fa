/*
 * Replays committed market events from one subscription into an instrument runtime and a replay
 * observer, and publishes a status snapshot after each step. RunAsync may start a single run. In
 * that run, CommittedMarketSequence first checks each event's identity, order and clock; the event
 * is then applied to the runtime, aged for staleness and passed to the observer. Event times drive
 * a private clock, so staleness follows recorded time rather than wall time. DisposeAsync cancels
 * the run, waits for it and releases the subscription.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Coordinators;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed record CommittedObservationSnapshot(
    CommittedObservationState State,
    long EventsProcessed,
    string RecordingPath,
    long SourceSequence,
    DateTimeOffset PositionUtc,
    string Message);

public sealed class CommittedMarketObservation : IAsyncDisposable
{
    private readonly ICommittedMarketSubscription _subscription;
    private readonly IReplayObserver _observer;

    public CommittedMarketObservation(ICommittedMarketSubscription subscription, IReplayObserver observer)
    {
        _subscription = subscription;
        _observer = observer;
    }

    public CommittedObservationSnapshot Snapshot
    {
        get
        {
            var snapshot = Volatile.Read(ref _snapshot);
            // A subscription failure overrides the last published state, so readers see Faulted
            // even before the run loop notices it.
            return _subscription.Failure is { } failure
                ? snapshot with{State=CommittedObservationState.Faulted,Message=failure.Message}
                : snapshot;
        }
    }

    public IReadOnlyList<InstrumentRuntimeState> GetRuntimeSnapshot() => _runtime.Snapshot();

    public Task RunAsync(CancellationToken token = default)
    {
        if(Volatile.Read(ref _disposed)!=0)
            throw new ObjectDisposedException(nameof(CommittedMarketObservation));
        // Only the first call may start a run, and later calls throw even after that run has
        // ended.
        if(Interlocked.Exchange(ref _started,1)!=0)
            throw new InvalidOperationException("Observation cannot resume; create a new session and rebuild its context.");

        // The task is kept so DisposeAsync can wait for the run.
        return _run=RunCoreAsync(token);
    }

    private async Task RunCoreAsync(CancellationToken token)
    {
        using var linked=CancellationTokenSource.CreateLinkedTokenSource(token,_lifetime.Token);
        var sourceSequence=new CommittedMarketSequence();
        var recordingPath="";
        var sequence=0L;
        var processed=0L;
        try
        {
            // A fresh runtime tied to the recorded clock replaces the placeholder built at
            // construction.
            _runtime=new InstrumentRuntimeCoordinator(_clock,requireRecordedUtcAvailability:false);
            _observer.Reset();
            Publish(CommittedObservationState.Observing,"Reading committed events; broker/account gates are not supplied by this market-only session.");
            await foreach(var committed in _subscription.ReadAllAsync(linked.Token))
            {
                linked.Token.ThrowIfCancellationRequested();
                if(_subscription.Failure is{} failure)throw failure;
                var item=committed.Event;
                // Validation comes before the event is applied, so a rejected event faults the run
                // without reaching the runtime or the observer.
                sourceSequence.Observe(committed);

                recordingPath=committed.RecordingPath;
                sequence=item.Sequence;
                _clock.UtcNow=item.AvailableAtUtc;
                RecordedMarketProjection.Apply(_runtime,_removed,item);

                // Committed market events are the only lifecycle clock.
                _runtime.MarkStale(TimeSpan.FromSeconds(30),requireRthForStale:true);

                // The observer gets its own numbering, contiguous from 1, because source sequences
                // restart at 1 on each recording rollover.
                _observer.OnEvent(item with { Sequence=processed+1 },_runtime.Snapshot());
                processed++;
                Publish(CommittedObservationState.Observing,"Market observations only; no broker orders are submitted.");
            }
            // A failure set as the stream ends is raised here, so the run is not reported as
            // Completed.
            if(_subscription.Failure is{} eofFailure)throw eofFailure;
            _observer.OnCompleted(_clock.UtcNow);
            Publish(CommittedObservationState.Completed,"Producer completed. This observation session is closed.");
        }
        catch(OperationCanceledException)when(linked.IsCancellationRequested)
        {
            // Only cancellation from the caller's token or from disposal counts as Stopped, and
            // any other cancellation takes the Faulted path.
            Publish(CommittedObservationState.Stopped,"Observation stopped; it cannot be resumed without rebuilding context.");
            throw;
        }
        catch(Exception ex)
        {
            Publish(CommittedObservationState.Faulted,ex.Message);
            throw;
        }
        finally
        {
            await _subscription.DisposeAsync();
        }

        void Publish(CommittedObservationState state,string message)
        {
            // Publish reads the local counters at call time, so the snapshot taken after an event
            // already counts it.
            Volatile.Write(ref _snapshot,new(state,processed,recordingPath,sequence,_clock.UtcNow,message));
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Only the first call proceeds, and the run's exceptions are swallowed here because the
        // task returned by RunAsync still carries them.
        if(Interlocked.Exchange(ref _disposed,1)!=0)return;
        await _lifetime.CancelAsync();
        try{if(_run is not null)await _run;}
        catch(OperationCanceledException){}
        catch{}
        await _subscription.DisposeAsync();
        _lifetime.Dispose();
    }

    private sealed class Clock : TimeProvider
    {
        public DateTimeOffset UtcNow;
        public override DateTimeOffset GetUtcNow()=>UtcNow;
    }

    private readonly Clock _clock=new();
    /// <summary>
    /// This placeholder lets GetRuntimeSnapshot work before RunAsync replaces it.
    /// </summary>
    private InstrumentRuntimeCoordinator _runtime=new(null,false);
    private readonly HashSet<string> _removed=new(StringComparer.OrdinalIgnoreCase);
    private readonly CancellationTokenSource _lifetime=new();
    private Task? _run;
    private int _started,_disposed;
    private CommittedObservationSnapshot _snapshot=new(CommittedObservationState.Idle,0,"",0,default,"Observation is not running.");
}

/// <summary>
/// Checks that committed events form one forward-moving stream across recording files. Each file
/// counts up by one with no gaps, and only the first file may begin above 1. Time never goes
/// backward after the first event, and an earlier file may be revisited only to close its capture.
/// </summary>
internal sealed class CommittedMarketSequence
{
    private readonly Dictionary<string,long> _positions=new(StringComparer.Ordinal);
    private readonly Dictionary<string,RecordingCaptureTracker> _captures=new(StringComparer.Ordinal);
    private string? _activePath;
    private DateTimeOffset _time;
    public void Observe(CommittedMarketEvent source)
    {
        var item=source.Event;
        if(string.IsNullOrWhiteSpace(source.RecordingPath)||item.Sequence<=0||!Enum.IsDefined(item.Kind)||item.Kind is ReplayEventKind.Trading||
            _positions.Count>0&&item.AvailableAtUtc<_time)
            throw new InvalidDataException("Invalid committed market identity, type or clock.");
        if(_positions.TryGetValue(source.RecordingPath,out var previous))
        {
            if(item.Sequence!=previous+1)
                throw new InvalidDataException("Committed source sequence has a gap or duplicate.");
            // For example, after file A reaches 5 and file B starts at 1, A's event 6 is accepted
            // only as a completed capture, and B stays the active file.
            if(source.RecordingPath!=_activePath&&(item.Kind!=ReplayEventKind.Capture||item.Capture?.Phase!=RecordingCapturePhase.Completed))
                throw new InvalidDataException("Only a capture close may re-enter an earlier recording file.");
        }
        else
        {
            if(_positions.Count>0&&item.Sequence!=1)throw new InvalidDataException("Incomplete market rollover.");
            _activePath=source.RecordingPath;
            _captures.Add(source.RecordingPath,new());
        }
        _captures[source.RecordingPath].Observe(item);
        _positions[source.RecordingPath]=item.Sequence;
        _time=item.AvailableAtUtc;
    }
}
