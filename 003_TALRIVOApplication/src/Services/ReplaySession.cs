/*
 * Replays an archived event stream against a private clock that is set to each event's
 * availability time, so the market, trading and portfolio projections are rebuilt as if the events
 * were arriving live. Most public operations first stop the background play loop and then take the
 * single-slot gate, so only one operation at a time changes the reader, the pending event or the
 * projections. Reading is peek-then-apply: PeekAsync buffers one event in _next and enforces the
 * playback end and monotonic availability, then ApplyNext routes that event to a trading ledger,
 * the portfolio coordinator or the market runtime and counts it. Seeking resets to the first event
 * and fast-forwards. Each change is published as a fresh snapshot that readers take without the
 * gate.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Coordinators;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>Play, pause and seek archived data using recorded availability.</summary>
public sealed class ReplaySession:IAsyncDisposable
{
 readonly IReplayArchive _source;
 readonly IReplayObserver? _observer;
 readonly DateTimeOffset? _playbackEndUtc;
 readonly SemaphoreSlim _gate=new(1,1);
 readonly ReplayClock _clock=new();
 /// <summary>
 /// One ledger per recording, connection and account, created on first use in ApplyNext and cleared
 /// by ResetAsync.
 /// </summary>
 readonly Dictionary<(string Recording,string Connection,string Account),TradingLedger> _trading=new();
 RecordedPortfolioCoordinator _portfolios=new();
 readonly HashSet<string> _removedInstruments=new(StringComparer.OrdinalIgnoreCase);
 /// <summary>
 /// Placeholder until ResetAsync replaces it with a runtime bound to the replay clock.
 /// </summary>
 InstrumentRuntimeCoordinator _runtime=new(null,false);
 IAsyncEnumerator<ReplayEvent>? _reader;
 /// <summary>
 /// Cancelled when a caller's token fires during a read; the next PeekAsync then reopens the stream
 /// and skips the _processed events already applied.
 /// </summary>
 CancellationTokenSource? _readerCancellation;
 /// <summary>
 /// _next is the one-event lookahead, and _processed counts events applied since the last reset.
 /// </summary>
 ReplayEvent? _next;CancellationTokenSource? _playCancellation;Task? _playTask;long _processed;
 /// <summary>
 /// Set once an event past the playback end has been read; PeekAsync then returns false until
 /// ResetAsync clears the flag.
 /// </summary>
 bool _boundaryReached;
 bool _completionNotified;
 ReplayPlaybackState _state;ReplaySnapshot _snapshot=new(ReplayPlaybackState.Empty,default,0,[]);double _speed=1;int _disposeStarted;

 /// <summary>Create an unopened session.</summary>
 public ReplaySession(IReplayArchive source,IReplayObserver? observer=null,DateTimeOffset? playbackEndUtc=null){_source=source;_observer=observer;_playbackEndUtc=playbackEndUtc;}
 /// <summary>Opened recording.</summary>
 public ReplayArchiveDescriptor?Archive{get;private set;}
 /// <summary>Latest completed projection.</summary>
 public ReplaySnapshot Snapshot=>Volatile.Read(ref _snapshot);
 /// <summary>Last terminal error, if any.</summary>
 public Exception?LastError{get;private set;}

 /// <summary>Selected inclusive playback end; omitted means the whole recording.</summary>
 public DateTimeOffset? PlaybackEndUtc=>Archive is null?_playbackEndUtc:_playbackEndUtc is {} value && value<Archive.EndUtc?value:Archive.EndUtc;
 /// <summary>Real-time speed multiplier, from 0.1 to 1000.</summary>
 public double Speed{get=>Volatile.Read(ref _speed);set{if(!double.IsFinite(value)||value<0.1||value>1000)throw new ArgumentOutOfRangeException(nameof(value));Volatile.Write(ref _speed,value);}}
 /// <summary>Load one recording and return to its first event.</summary>
 public Task LoadAsync(string path,CancellationToken cancellationToken=default)=>LoadAsync([path],cancellationToken);

 /// <summary>Load one or more compatible recordings and return to the first event.</summary>
 public async Task LoadAsync(IEnumerable<string> paths,CancellationToken cancellationToken=default)
 {
  await PauseAsync();
  List<ReplayArchiveDescriptor> descriptors=[];
  foreach(string path in paths.Distinct(StringComparer.Ordinal))
  {
   ReplayArchiveDescriptor descriptor=await _source.InspectAsync(path,cancellationToken);
   // Deduplicates again by the Path the archive reports, since different input strings can inspect
   // to the same descriptor.
   if(descriptors.All(part=>part.Path!=descriptor.Path))descriptors.Add(descriptor);
  }
  ReplayArchiveOrdering.Validate(descriptors);
  if(descriptors.Count==0)throw new ArgumentException("Select at least one recording.",nameof(paths));
  // For several parts, the span runs from the earliest start to the latest end and the counts are
  // summed; parts of 100 and 50 events give 150. Reception order is claimed only if every part has
  // it.
  ReplayArchiveDescriptor archive=descriptors.Count==1
   ?descriptors[0]
   :new(
    $"{descriptors.Count} recordings",
    descriptors.Min(part=>part.StartUtc),
    descriptors.Max(part=>part.EndUtc),
    descriptors.Sum(part=>part.EventCount),
    descriptors.Sum(part=>part.EventCount),
    descriptors.All(part=>part.HasReceptionOrder),
    string.Join(" ",descriptors.Select(part=>part.QualityMessage).Distinct()))
  {Parts=descriptors.ToArray(),Kind=ReplayRecordingKind.Combined};
  await LoadDescriptorAsync(archive,cancellationToken);
 }

 /// <summary>Load one recording descriptor and return to its first event.</summary>
 public async Task LoadDescriptorAsync(ReplayArchiveDescriptor archive,CancellationToken cancellationToken=default)
 {
  archive=ReplayArchiveOrdering.Prepare(archive);
  // Rejects an empty recording, inverted bounds, or a selected playback end that falls before the
  // recording starts.
  if(archive.EventCount<=0||archive.EndUtc<archive.StartUtc)throw new ArgumentException("Invalid recording boundary.",nameof(archive));
  if(_playbackEndUtc is{}selected&&selected<archive.StartUtc)throw new ArgumentException("Playback end precedes this recording.",nameof(archive));
  await PauseAsync();
  await _gate.WaitAsync(cancellationToken);
  // Archive must be assigned before ResetAsync, because ResetAsync opens the reader from it.
  try{Archive=archive;await ResetAsync(cancellationToken);_state=ReplayPlaybackState.Ready;Publish();}
  finally{_gate.Release();}
 }

 /// <summary>Consume one ordered event regardless of playback speed.</summary>
 public async Task StepAsync(CancellationToken cancellationToken=default)
 {
  await PauseAsync();
  await _gate.WaitAsync(cancellationToken);
  // Applies exactly one event; at the end of the stream it marks Completed instead. Cancellation
  // leaves the session Paused, while any other error is stored in LastError and blocks playback
  // until a reset.
  try{EnsurePlaybackUsable();await AdvanceAsync(cancellationToken);Publish();}
  catch(OperationCanceledException)when(cancellationToken.IsCancellationRequested){_state=ReplayPlaybackState.Paused;Publish();throw;}
  catch(Exception ex){LastError=ex;_state=ReplayPlaybackState.Faulted;Publish();throw;}
  finally{_gate.Release();}
 }

 /// <summary>Start playback if a recording is loaded.</summary>
 public Task PlayAsync()
 {
  if(Archive is null)throw new InvalidOperationException("Open a recording first.");
  EnsurePlaybackUsable();
  // Returns the running loop rather than starting a second one; a completed session is a no-op.
  if(_playTask is{IsCompleted:false})return _playTask;
  if(_state==ReplayPlaybackState.Completed)return Task.CompletedTask;
  _playCancellation?.Dispose();
  _playCancellation=new CancellationTokenSource();
  _playTask=Task.Run(()=>RunAsync(_playCancellation.Token));
  return _playTask;
 }

 /// <summary>Request pause and wait for the event currently being applied.</summary>
 public async Task PauseAsync()
 {
  _playCancellation?.Cancel();
  // RunAsync turns cancellation and errors into state, so awaiting it here does not rethrow those.
  if(_playTask is not null)await _playTask;
 }

 /// <summary>Rebuild state by pausing, resetting to the first event and fast-forwarding.</summary>
 public async Task SeekAsync(DateTimeOffset positionUtc,CancellationToken cancellationToken=default)
 {
  if(Archive is null)throw new InvalidOperationException("Open a recording first.");
  await PauseAsync();
  await _gate.WaitAsync(cancellationToken);
  try
  {
   // Positions before the start snap to the start, and positions after the playback end snap to
   // that end.
   DateTimeOffset target=positionUtc<Archive.StartUtc?Archive.StartUtc:positionUtc>PlaybackEndUtc!.Value?PlaybackEndUtc!.Value:positionUtc;
   await ResetAsync(cancellationToken);
   // Applies every event available at or before the target. With a target of :05 and events at
   // :03, :05 and :07, the first two are applied and :07 stays buffered in _next.
   while(await PeekAsync(cancellationToken)&&_next!.AvailableAtUtc<=target)
   {
    cancellationToken.ThrowIfCancellationRequested();
    ApplyNext();
   }
   // The clock moves to the target even if the last applied event was earlier, so the snapshot
   // reports the seek position.
   _clock.UtcNow=target;
   _runtime.MarkStale(TimeSpan.FromSeconds(30),true);
   if(_next is null)CompletePlayback();else _state=ReplayPlaybackState.Paused;
   Publish();
  }
  catch(OperationCanceledException)when(cancellationToken.IsCancellationRequested){_state=ReplayPlaybackState.Paused;Publish();throw;}
  catch(Exception ex){LastError=ex;_state=ReplayPlaybackState.Faulted;Publish();throw;}
  finally{_gate.Release();}
 }

 /// <summary>
 /// Drops what was read after the archive's state was replaced and reads again up to the current
 /// position, in the background; a failure shows as the Faulted state and LastError.
 /// </summary>
 public void Reset()
 {
  if(Archive is null)return;
  var position=Snapshot.PositionUtc;
  // Fire-and-forget: the continuation observes any exception, and SeekAsync has already recorded
  // it as Faulted.
  _=Task.Run(()=>SeekAsync(position)).ContinueWith(task=>_=task.Exception,TaskContinuationOptions.OnlyOnFaulted);
 }

 /// <summary>Stop playback and return to the first event.</summary>
 public async Task StopAsync(CancellationToken cancellationToken=default)
 {
  await PauseAsync();
  await _gate.WaitAsync(cancellationToken);
  // ResetAsync clears LastError, so stopping also makes a faulted session playable again.
  try{await ResetAsync(cancellationToken);_state=Archive is null?ReplayPlaybackState.Empty:ReplayPlaybackState.Ready;Publish();}
  finally{_gate.Release();}
 }

 /// <summary>Apply every event without waiting for its recorded delay.</summary>
 public async Task RunToEndAsync(CancellationToken cancellationToken=default)
 {
  await PauseAsync();
  await _gate.WaitAsync(cancellationToken);
  // Ignores recorded delays; the loop ends when AdvanceAsync reaches the end or the boundary and
  // marks Completed.
  try{EnsurePlaybackUsable();while(await AdvanceAsync(cancellationToken))cancellationToken.ThrowIfCancellationRequested();Publish();}
  catch(OperationCanceledException)when(cancellationToken.IsCancellationRequested){_state=ReplayPlaybackState.Paused;Publish();throw;}
  catch(Exception ex){LastError=ex;_state=ReplayPlaybackState.Faulted;Publish();throw;}
  finally{_gate.Release();}
 }

 async Task RunAsync(CancellationToken cancellationToken)
 {
  _state=ReplayPlaybackState.Playing;Publish();
  try
  {
   while(true)
   {
    cancellationToken.ThrowIfCancellationRequested();
    // The gate is held only for the peek and the apply, not during the wait.
    await _gate.WaitAsync(cancellationToken);
    TimeSpan delay;
    try
    {
     if(!await PeekAsync(cancellationToken)){CompletePlayback();Publish();return;}
     delay=_next!.AvailableAtUtc-_clock.GetUtcNow();
    }
    finally{_gate.Release();}
    while(delay>TimeSpan.Zero)
    {
     double speed=Speed;
     // Waits in real-time slices of at most 50 ms, so speed changes and pauses take effect
     // quickly. At speed 10 with a delay of 2000 ms, each slice is 50 ms and consumes 500 ms of
     // recorded time, so four slices are needed.
     double realMs=Math.Min(50,delay.TotalMilliseconds/speed);
     await Task.Delay(TimeSpan.FromMilliseconds(realMs),cancellationToken);
     delay-=TimeSpan.FromMilliseconds(realMs*speed);
    }
    await _gate.WaitAsync(cancellationToken);
    // ApplyNext moves the clock to the event's own time, absorbing any rounding left over from the
    // slices.
    try{ApplyNext();Publish();}finally{_gate.Release();}
   }
  }
  catch(OperationCanceledException)when(cancellationToken.IsCancellationRequested)
  {_state=ReplayPlaybackState.Paused;Publish();}
  catch(Exception ex){LastError=ex;_state=ReplayPlaybackState.Faulted;Publish();}
 }

 async Task<bool> AdvanceAsync(CancellationToken cancellationToken)
 {
  if(!await PeekAsync(cancellationToken)){CompletePlayback();return false;}
  // A manual step leaves the session Paused rather than Ready.
  ApplyNext();_state=ReplayPlaybackState.Paused;return true;
 }

 async Task<bool> PeekAsync(CancellationToken cancellationToken)
 {
  cancellationToken.ThrowIfCancellationRequested();
  if(_boundaryReached)return false;
  if(_next is not null)return true;
  if(_reader is null)return false;
  // A read cancelled earlier left the stream unusable, so it is reopened at the current position
  // before reading.
  if(_readerCancellation?.IsCancellationRequested==true)await ReopenCancelledReaderAsync(cancellationToken);
  using CancellationTokenRegistration registration=cancellationToken.Register(()=>_readerCancellation?.Cancel());
  if(!await _reader.MoveNextAsync())return false;
  _next=_reader.Current;
  // The first event past the playback end disposes the reader and is discarded rather than
  // buffered.
  if(_playbackEndUtc is{}endUtc&&_next.AvailableAtUtc>endUtc)
  {
   _next=null;_boundaryReached=true;await _reader.DisposeAsync();_reader=null;return false;
  }
  // The first event after a reset is exempt; later events must not be available before the current
  // clock time.
  if(_processed>0&&_next.AvailableAtUtc<_clock.GetUtcNow())throw new InvalidDataException("Recording availability must be monotonic.");
  return true;
 }

 void CompletePlayback()
 {
  _state=ReplayPlaybackState.Completed;
  if(_completionNotified)return;
  // The observer is told of completion only once per reset, even if several calls reach the end.
  _observer?.OnCompleted(_clock.GetUtcNow());
  _completionNotified=true;
 }

 void EnsurePlaybackUsable()
 {
  if(LastError is not null)throw new InvalidOperationException("Reset or reopen the recording after a playback error.",LastError);
 }

 async Task ReopenCancelledReaderAsync(CancellationToken token)
 {
  if(_reader is not null)await _reader.DisposeAsync();
  _readerCancellation?.Dispose();
  _readerCancellation=new();
  // Reads again from the first event and discards _processed events to resume at the same place.
  // The stream must still contain at least that many events.
  _reader=ReplayArchiveStream.ReadAsync(_source,Archive!,_readerCancellation.Token).GetAsyncEnumerator(_readerCancellation.Token);
  using CancellationTokenRegistration registration=token.Register(()=>_readerCancellation.Cancel());
  for(long skipped=0;skipped<_processed;skipped++)
  {
   token.ThrowIfCancellationRequested();
   if(!await _reader.MoveNextAsync())throw new InvalidDataException("The recording ended before the previously processed position.");
  }
 }

 void ApplyNext()
 {
  ReplayEvent item=_next??throw new InvalidOperationException("No pending replay event.");
  // The clock moves first, so the projections see the event's time while applying it.
  _clock.UtcNow=item.AvailableAtUtc;
  if(item.Kind==ReplayEventKind.Trading)
  {
   TradingEvent trading=item.Trading??throw new InvalidDataException("Missing trading event.");
   (string Recording,string Connection,string Account) key=(item.SourceRecordingId??throw new InvalidDataException("Missing recording identity."),trading.Connection,trading.Account);
   if(!_trading.TryGetValue(key,out TradingLedger?ledger))_trading[key]=ledger=new();
   ledger.Apply(trading,item.Sequence);
  }else if(item.Kind==ReplayEventKind.Portfolio)_portfolios.Apply(item);
  else RecordedMarketProjection.Apply(_runtime,_removedInstruments,item);
  // Re-evaluates staleness after every event kind, not only market events.
  _runtime.MarkStale(TimeSpan.FromSeconds(30),true);
  // The observer receives the event together with the runtime state after it was applied.
  _observer?.OnEvent(item,_runtime.Snapshot());
  _processed++;
  // Clearing the lookahead makes the next PeekAsync read a new event.
  _next=null;
 }

 async Task ResetAsync(CancellationToken cancellationToken)
 {
  cancellationToken.ThrowIfCancellationRequested();
  // Cancelling before disposing ends any pending read on the old stream.
  _readerCancellation?.Cancel();
  if(_reader is not null)await _reader.DisposeAsync();
  _readerCancellation?.Dispose();
  _readerCancellation=new();
  _reader=Archive is null?null:ReplayArchiveStream.ReadAsync(_source,Archive,_readerCancellation.Token).GetAsyncEnumerator(_readerCancellation.Token);
  // Every projection and all playback flags return to their initial values, including LastError.
  _next=null;_processed=0;LastError=null;_boundaryReached=false;_completionNotified=false;_removedInstruments.Clear();_portfolios=new();_trading.Clear();
  _clock.UtcNow=Archive?.StartUtc??default;
  // The new runtime takes its time from the replay clock instead of wall time.
  _runtime=new InstrumentRuntimeCoordinator(_clock,false);
  _observer?.Reset();
 }

 /// <summary>
 /// Builds a new snapshot object each time and writes it with Volatile, so readers of Snapshot
 /// always see a complete projection.
 /// </summary>
 void Publish()=>Volatile.Write(ref _snapshot,new ReplaySnapshot(_state,_clock.GetUtcNow(),_processed,_runtime.Snapshot()){TradingLedgers=_trading.Select(pair=>new RecordedTradingSnapshot(pair.Key.Recording,pair.Value.Snapshot())).ToArray(),Portfolios=_portfolios.Snapshot(),PortfolioJournal=_portfolios.Journal()});

 /// <inheritdoc/>
 public async ValueTask DisposeAsync()
 {
  // Only the first call proceeds; repeated or concurrent disposals return at once.
  if(Interlocked.Exchange(ref _disposeStarted,1)!=0)return;
  await PauseAsync();
  _readerCancellation?.Cancel();
  if(_reader is not null)await _reader.DisposeAsync();
  _readerCancellation?.Dispose();_playCancellation?.Dispose();_gate.Dispose();
 }

 /// <summary>
 /// A time source that changes only when the session sets UtcNow.
 /// </summary>
 sealed class ReplayClock:TimeProvider
 {
  public DateTimeOffset UtcNow{get;set;}
  public override DateTimeOffset GetUtcNow()=>UtcNow;
 }
}
