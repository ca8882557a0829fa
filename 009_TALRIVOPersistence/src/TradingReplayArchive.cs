/*
 * Opens a SQLite trading journal read-only, checks every recorded event, and turns the rows into
 * replay events. InspectAsync finds the highest sequence and scans every row up to it. The scan
 * gives the time span, event count, first event id, a SHA-256 fingerprint and a capture summary,
 * which go into a descriptor. ReadAsync reopens the file and rescans up to the descriptor's
 * LastSequence. It refuses to replay if that prefix no longer matches, then yields events with a
 * never-decreasing availability time. Both paths read rows through ReadRowsAsync, which applies
 * size limits, required-field checks and format-version gates, and through Validate, which applies
 * per-kind contracts.
 */
using System.Data.Common;
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.CompilerServices;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;
using TALRIVO.Application.Services;
namespace TALRIVO.Persistence;
/// <summary>Read-only replay of the append-only live trading journal.</summary>
public sealed class TradingReplayArchive : IReplayArchive
{
 /// <summary>Inspect a replay archive file.</summary>
 public async Task<ReplayArchiveDescriptor> InspectAsync(string path, CancellationToken cancellationToken = default)
 {
  await using var c=await OpenAsync(path,cancellationToken).ConfigureAwait(false);
  // The scan and the count query share one deferred transaction, so both read the same snapshot of
  // the file.
  await using var t=c.BeginTransaction(deferred:true);
  // COALESCE turns an empty table into 0 instead of NULL, which lets the next check reject
  // journals that have no events.
  await using var high=c.CreateCommand();high.Transaction=t;high.CommandText="SELECT COALESCE(MAX(sequence),0) FROM trading_events";
  long last=(long)(await high.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false))!;
  if(last==0)throw new InvalidDataException("This trading journal contains no recorded events.");
  // The scan is bounded by the sequence just read, and ReadAsync reuses that bound, so rows
  // appended later stay outside this descriptor.
  var scan=await ScanAsync(c,t,last,cancellationToken).ConfigureAwait(false);
  // The merge identity is derived from the first event id, so two descriptors of the same journal
  // share it even if their LastSequence differs.
  return new ReplayArchiveDescriptor(Path.GetFullPath(path),scan.StartUtc,scan.EndUtc,scan.Count,last,HasReceptionOrder:true,"Recorded trading sequence and receipt times. Clock regressions are clamped within this journal. Independent market/account streams are merged by time; equal timestamps use persistent journal identity where available, not proven global callback order. Recorded executions are observations, separate from simulated strategy fills. IB history coverage is limited to the events actually returned and recorded. "+scan.CaptureSummary.QualityMessage){Kind=ReplayRecordingKind.Trading,MergeIdentity="trading/"+scan.FirstId,SourceRecordingId=scan.FirstId,SourceFingerprint=scan.Fingerprint,CaptureSummary=scan.CaptureSummary};
 }
 /// <summary>Read the trading journal in source sequence order.</summary>
 public async IAsyncEnumerable<ReplayEvent> ReadAsync(ReplayArchiveDescriptor archive,[EnumeratorCancellation] CancellationToken cancellationToken=default)
 {
  await using var c=await OpenAsync(archive.Path,cancellationToken).ConfigureAwait(false);
  // The rescan and the replay below run in the same transaction, so the prefix that was verified
  // is the prefix that gets yielded.
  await using var t=c.BeginTransaction(deferred:true);
  var scan=await ScanAsync(c,t,archive.LastSequence,cancellationToken).ConfigureAwait(false);
  // Every descriptor field derived from the scan is compared again. MergeIdentity and
  // CaptureSummary are skipped when the descriptor leaves them null. Any edit, deletion or
  // renumbering at or below LastSequence changes the fingerprint or the count and stops the
  // replay.
  if((archive.MergeIdentity!=null&&archive.MergeIdentity!="trading/"+scan.FirstId)||scan.Fingerprint!=archive.SourceFingerprint||scan.FirstId!=archive.SourceRecordingId||scan.Count!=archive.EventCount||(archive.CaptureSummary!=null&&archive.CaptureSummary!=scan.CaptureSummary))throw new InvalidDataException("The recorded trading prefix changed. Reopen the file before replaying it.");
  // The availability time only moves forward. Receipts of 10:00:05, 10:00:03 and 10:00:07 yield
  // 10:00:05, 10:00:05 and 10:00:07, which is the clamping described in the descriptor text.
  DateTimeOffset available=DateTimeOffset.MinValue;
  await foreach(var row in ReadRowsAsync(c,t,archive.LastSequence,cancellationToken).ConfigureAwait(false))
  {
   var item=row.TradingEvent;
   var receipt=item.ReceivedAtUtc.ToUniversalTime();
   available=receipt>available?receipt:available;
   // Events that carry a capture marker are replayed as Capture events with the marker as payload.
   // All other events are replayed as Trading events.
   yield return item.Capture is null
    ? new ReplayEvent{Sequence=row.Sequence,AvailableAtUtc=available,Kind=ReplayEventKind.Trading,Trading=item,SourceRecordingId=archive.SourceRecordingId}
    : new ReplayEvent{Sequence=row.Sequence,AvailableAtUtc=available,Kind=ReplayEventKind.Capture,Capture=item.Capture,SourceRecordingId=archive.SourceRecordingId};
  }
 }
 static async Task<(DateTimeOffset StartUtc,DateTimeOffset EndUtc,long Count,string FirstId,string Fingerprint,RecordingCaptureSummary CaptureSummary)> ScanAsync(SqliteConnection connection,SqliteTransaction transaction,long last,CancellationToken token)
 {
  // start is taken from the first row in sequence order, not the earliest receipt. end is the
  // latest receipt seen in any row.
  DateTimeOffset? start=null;var end=DateTimeOffset.MinValue;long count=0;string? first=null;
  using var hash=IncrementalHash.CreateHash(HashAlgorithmName.SHA256);var sequenceBytes=new byte[8];var capture=new BusinessCaptureReplay();
  await foreach(var row in ReadRowsAsync(connection,transaction,last,token).ConfigureAwait(false))
  {
   var item=row.TradingEvent;first??=item.Id;
   start??=item.ReceivedAtUtc.ToUniversalTime();if(item.ReceivedAtUtc>end)end=item.ReceivedAtUtc.ToUniversalTime();
   // The hash covers, per row and in sequence order, the 8-byte little-endian sequence, the UTF-8
   // payload text and the capture-segment hash. A change to any of these alters the hex
   // fingerprint.
   BinaryPrimitives.WriteInt64LittleEndian(sequenceBytes,row.Sequence);hash.AppendData(sequenceBytes);hash.AppendData(Encoding.UTF8.GetBytes(row.Payload));hash.AppendData(BusinessCaptureReplay.SegmentHash(row.CaptureSegment));count++;
   // The capture observer sees rows in sequence order, and its summary is what ReadAsync compares
   // against the descriptor.
   capture.Observe(row.Sequence,item.Capture,row.CaptureSegment);
  }
  // This is reached when no row has a sequence at or below last, for example after rows were
  // removed since inspection.
  if(start is null||first is null)throw new InvalidDataException("No events remain within the selected trading recording boundary.");
  return (start.Value,end,count,first,Convert.ToHexString(hash.GetHashAndReset()),capture.Summary);
 }
 static async IAsyncEnumerable<(long Sequence,string Payload,TradingEvent TradingEvent,string? CaptureSegment)> ReadRowsAsync(SqliteConnection connection,SqliteTransaction transaction,long last,[EnumeratorCancellation] CancellationToken token)
 {
  await using var command=connection.CreateCommand();command.Transaction=transaction;
  command.CommandText="SELECT version FROM trading_info";
  int format=Convert.ToInt32(await command.ExecuteScalarAsync(token).ConfigureAwait(false));
  bool hasCaptureSegment=await BusinessCaptureReplay.HasColumnAsync(connection,transaction,"trading",token).ConfigureAwait(false);
  // Older journals have no capture_segment column, so NULL is selected in its place and column 3
  // always exists. The byte length is read through a BLOB cast, so oversized payloads are rejected
  // before their text is loaded.
  command.CommandText="SELECT sequence,length(CAST(payload AS BLOB)),payload,"+(hasCaptureSegment?"capture_segment":"NULL")+" FROM trading_events WHERE sequence <= $last ORDER BY sequence";command.Parameters.AddWithValue("$last",last);
  await using var reader=await command.ExecuteReaderAsync(token).ConfigureAwait(false);
  // These two objects carry state from row to row for one enumeration, so every row must pass
  // through them in sequence order.
  var paperJournal=new CombinedPaperJournal();var protections=new Dictionary<string,OrderProtectionIntent>(StringComparer.Ordinal);
  while(await reader.ReadAsync(token).ConfigureAwait(false))
  {
   token.ThrowIfCancellationRequested();
   if(reader.GetInt64(1)>BusinessJournalPayload.MaximumBytes)throw new InvalidDataException("Trading event exceeds the supported 4 MB limit.");
   string p=reader.GetString(2);
   using var document=JsonDocument.Parse(p);
   // Required fields are checked on the raw JSON because deserialization would silently fill
   // missing members with defaults.
   foreach(var property in new[]{"Id","Account","Generation","Kind","ReceivedAtUtc"})if(!document.RootElement.TryGetProperty(property,out _))throw new InvalidDataException("Missing required trading event field: "+property);
   var item=JsonSerializer.Deserialize<TradingEvent>(p)??throw new InvalidDataException("Missing trading event.");
   if(item.Capture is not null||item.Kind==TradingEventKind.Capture)
   {
    // Each feature found in a payload is gated on the journal's format version: capture 21,
    // amendment risk 20, account stop risk 19, combined paper 18, OCA exits 17, periodic snapshots
    // 16.
    if(format<21)throw new InvalidDataException("Business capture markers require format 21.");
    BusinessCaptureReplay.ValidateMarkerJson(document.RootElement);
   }
   // Applying every event to the combined paper journal makes inconsistent sequences fail here,
   // while the rows are being read.
   Validate(item);paperJournal.Apply(item);
   if(TradingComponentFormat.AmendmentRiskRequired(document.RootElement))
   {
    if(format<20)throw new InvalidDataException("Amendment risk checks require trading format 20.");
    OrderAmendmentRiskCheckValidator.ValidateEmbedded(document.RootElement);
   }
   if(TradingComponentFormat.AccountStopRiskRequired(document.RootElement))
   {
    if(format<19)throw new InvalidDataException("Account stop-risk evidence requires trading format 19.");
    AccountStopRiskContract.ValidateEmbedded(document.RootElement);
   }
   if(format<18&&TradingComponentFormat.CombinedRequired(document.RootElement))throw new InvalidDataException("Combined paper evidence requires trading format 18.");
   // Each protection change is validated against the last one recorded for the same id, or against
   // null for the first. The stored entry is then replaced, so progress is checked step by step.
   if(item.Kind==TradingEventKind.OrderProtectionChanged&&item.Protection is {} actual){OrderProtectionProgress.Validate(protections.GetValueOrDefault(actual.Id),actual);protections[actual.Id]=actual;}
   if(format<17&&TradingComponentFormat.OcaRequired(document.RootElement))throw new InvalidDataException("Restored OCA exits require trading format 17.");
   if(format<16&&item.StrategyPaper?.Mandate.RefreshMode==StrategyPaperRefreshMode.OwnedSnapshotsPeriodicV2)throw new InvalidDataException("Periodic paper snapshots require trading format 16.");
   yield return(reader.GetInt64(0),p,item,reader.IsDBNull(3)?null:reader.GetString(3));
  }
 }
 internal static void Validate(TradingEvent item)
 {
  // Capture events are checked only by their own contract and return early, skipping the identity
  // and connection checks below.
  if(item.Capture is not null||item.Kind==TradingEventKind.Capture)
  {
   BusinessCaptureReplay.Validate(item);
   return;
  }
  if(item.Kind==TradingEventKind.StrategyPaperChanged)
  {
   StrategyPaperContract.Validate(item);
   StrategyPaperRefresh.Validate(item.StrategyPaper);
  }
  // DateTimeOffset.MinValue is treated as a missing receipt time, since it is what deserialization
  // leaves when the value is absent.
  if(!Enum.IsDefined(item.Kind)||string.IsNullOrWhiteSpace(item.Id)||string.IsNullOrWhiteSpace(item.Account)||string.IsNullOrWhiteSpace(item.Generation)||item.ReceivedAtUtc==DateTimeOffset.MinValue)throw new InvalidDataException("Invalid trading event identity, timestamp or type.");
  if(string.IsNullOrWhiteSpace(item.Connection))throw new InvalidDataException("Missing recorded connection context.");
  if(item.Kind==TradingEventKind.OrderIntentChanged&&(item.Intent?.Plan?.Draft?.Instrument is null||string.IsNullOrWhiteSpace(item.Intent.Id)||!Enum.IsDefined(item.Intent.State)))throw new InvalidDataException("Invalid recorded order intention.");
  if(item.Kind==TradingEventKind.OrderIntentChanged)OrderReconciliation.ValidateEvent(item);
  if(item.Kind==TradingEventKind.OrderCancellationChanged)
  {
   var intent=item.Cancellation??throw new InvalidDataException("Missing recorded cancellation.");
   OrderCancellationContract.Validate(intent);
   // A cancellation must agree with its envelope on account, connection key and timestamp, and its
   // update time must equal the event's receipt time exactly. The same rule applies to amendments,
   // protections and liquidations below.
   if(intent.Plan.Target.Order.Account!=item.Account||intent.Plan.Connection.Key!=item.Connection||intent.UpdatedAtUtc!=item.ReceivedAtUtc)throw new InvalidDataException("Recorded cancellation and event identities differ.");
  }
  if(item.Kind==TradingEventKind.OrderAmendmentChanged)
  {
   var intent=item.Amendment??throw new InvalidDataException("Missing recorded amendment.");
   OrderAmendmentContract.Validate(intent);
   if(intent.Plan.Target.Order.Account!=item.Account||intent.Plan.Connection.Key!=item.Connection||intent.UpdatedAtUtc!=item.ReceivedAtUtc)throw new InvalidDataException("Recorded amendment and event identities differ.");
  }
  if(item.Kind==TradingEventKind.OrderProtectionChanged)
  {
   var intent=item.Protection??throw new InvalidDataException("Missing recorded protection.");
   OrderProtectionContract.Validate(intent);
   if(intent.Plan.Exposure.Parent.Plan.Draft.Account!=item.Account||intent.Plan.Exposure.Connection.Key!=item.Connection||intent.UpdatedAtUtc!=item.ReceivedAtUtc)throw new InvalidDataException("Recorded protection and event identities differ.");
  }
  if(item.Kind==TradingEventKind.OrderLiquidationChanged)
  {
   var intent=item.Liquidation??throw new InvalidDataException("Missing recorded liquidation.");
   OrderLiquidationContract.Validate(intent);
   if(intent.Plan.Parent.Plan.Draft.Account!=item.Account||intent.Plan.Connection.Key!=item.Connection||intent.UpdatedAtUtc!=item.ReceivedAtUtc)throw new InvalidDataException("Recorded liquidation and event identities differ.");
  }
  if(item.Kind==TradingEventKind.ScheduledCloseChanged)ScheduledCloseContract.Validate(item);
  // An embedded amendment risk check is validated whatever the event kind, not only on
  // OrderAmendmentRiskChecked events.
  if(item.Kind==TradingEventKind.OrderAmendmentRiskChecked||item.AmendmentRiskCheck is not null)OrderAmendmentRiskCheckValidator.Validate(item);
  if(item.Kind==TradingEventKind.OrderRiskRejected)OrderRiskRejectionContract.Validate(item);
  if(item.Kind==TradingEventKind.OpenOrder&&item.Order?.Instrument is null)throw new InvalidDataException("Missing recorded order.");
  if(item.Kind==TradingEventKind.OrderStatus&&item.OrderStatus is null)throw new InvalidDataException("Missing recorded order status.");
  // An execution needs an instrument, a non-blank execution id, and a quantity and price that are
  // both strictly positive.
  if(item.Kind==TradingEventKind.Execution&&(item.Execution?.Instrument is null||string.IsNullOrWhiteSpace(item.Execution.ExecutionId)||item.Execution.Quantity<=0||item.Execution.Price<=0))throw new InvalidDataException("Missing recorded execution.");
  if(item.Kind==TradingEventKind.Commission&&(item.Commission is null||string.IsNullOrWhiteSpace(item.Commission.ExecutionId)))throw new InvalidDataException("Missing recorded commission.");
 }
 static async Task<SqliteConnection> OpenAsync(string path,CancellationToken token)
 {
  // The file is opened read-only and without pooling, so disposing the connection releases the
  // file.
  var b=new SqliteConnectionStringBuilder{DataSource=Path.GetFullPath(path),Mode=SqliteOpenMode.ReadOnly,Pooling=false};
  var c=new SqliteConnection(b.ToString());
  try
  {
   await c.OpenAsync(token).ConfigureAwait(false);await using var command=c.CreateCommand();command.CommandText="SELECT version FROM trading_info";
   // Only versions 1 to 21 are accepted. On this or any other failure the connection is disposed
   // before the exception propagates, so callers receive either an open, checked connection or
   // nothing.
   int format=Convert.ToInt32(await command.ExecuteScalarAsync(token).ConfigureAwait(false));if(format is not (>=1 and <=21))throw new InvalidDataException("Unsupported trading recording version.");return c;
  }catch{await c.DisposeAsync();throw;}
 }
}
