/*
 * Opens a SQLite session backup as a private working copy, builds an uppercase search index over
 * its event and execution payloads, then serves filtered pages and JSON exports from that index.
 * OpenAsync checks for sidecar files, copies the backup into a fresh temp directory, checks the
 * copy's hash against the expected one, fills archive_history_index in one transaction and
 * switches the connection to query-only. ReadPageAsync and ExportAsync both run through WorkAsync,
 * which serializes access with a semaphore and registers the per-row cancel function that the
 * shared predicate calls. DisposeAsync closes the connection and deletes the temp directory, and
 * any later work throws ObjectDisposedException.
 */
using System.Data.Common;
using System.Globalization;
using System.Runtime.ExceptionServices;
using Microsoft.Data.Sqlite;
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// Owns one connection to a private copy of the backup, plus the temp directory holding it; both
/// live until DisposeAsync.
/// </summary>
public sealed class SessionArchiveHistoryReader:IAsyncDisposable{
	private readonly SqliteConnection _db;
	private readonly string _directory;
	/// <summary>
	/// Full path of the working copy inside _directory, passed to the export publisher alongside
	/// the original archive path.
	/// </summary>
	private readonly string _copy;
	private bool _disposed;
	/// <summary>
	/// Inspection of the working copy, with Path replaced by the original backup's full path.
	/// </summary>
	public SessionDeskArchiveInspection Archive{get;}
	private SessionArchiveHistoryReader(SqliteConnection db,string directory,string copy,SessionDeskArchiveInspection archive){_db=db;_directory=directory;_copy=copy;Archive=archive;}
	/// <summary>
	/// Every filter is optional except kind and search; an empty search matches all rows because
	/// instr returns 1 for an empty needle. dornera_check_cancel lets a long scan stop per row.
	/// </summary>
	const string Predicate="h.kind=$kind AND dornera_check_cancel()=1 AND instr(h.search,$search)>0 AND ($from IS NULL OR h.utc_ticks>=$from) AND ($until IS NULL OR h.utc_ticks<$until) AND ($category IS NULL OR h.category=$category) AND ($state IS NULL OR h.state=$state)";


	public static Task<SessionArchiveHistoryReader> OpenAsync(
		string path,string expectedSha256,CancellationToken token=default)=>Task.Run(async()=>{
			// The Guid makes each reader's temp directory unique, so two readers never share a
			// copy.
			path=Path.GetFullPath(path);RequireStandalone(path);var directory=Path.Combine(Path.GetTempPath(),"dornera-history-"+Guid.NewGuid().ToString("N"));
			// On Unix the directory is created readable, writable and searchable by the owner
			// only.
			if(OperatingSystem.IsWindows())Directory.CreateDirectory(directory);else Directory.CreateDirectory(directory,UnixFileMode.UserExecute|UnixFileMode.UserWrite|UnixFileMode.UserRead);
			var copy=Path.Combine(directory,"history.sqlite");SqliteConnection? db=null;
			// CreateNew fails if the copy already exists. The standalone check runs again after
			// copying, so a sidecar that appeared meanwhile is rejected. The hash is taken from
			// the copy, so the indexed data is the data that was checked.
			try{await using(var source=new FileStream(path,FileMode.Open,FileAccess.Read,FileShare.Read))await using(var dest=new FileStream(copy,FileMode.CreateNew,FileAccess.Write,FileShare.None))await source.CopyToAsync(dest,token);if(!OperatingSystem.IsWindows())File.SetUnixFileMode(copy,UnixFileMode.UserRead|UnixFileMode.UserWrite);RequireStandalone(path);var archive=await SqliteSessionPlanStore.InspectArchiveAsync(copy,token);
				if(archive.Sha256!=expectedSha256)throw new IOException("The backup changed since its preview. Open and verify it again.");
				// Pooling is off, so disposing the connection releases the file and the directory
				// can be deleted.
				db=new SqliteConnection(new SqliteConnectionStringBuilder{DataSource=copy,Pooling=false,Mode=SqliteOpenMode.ReadWrite}.ToString());await db.OpenAsync(token);
				using(var tx=db.BeginTransaction()){using var c=db.CreateCommand();c.Transaction=tx;
					c.CommandText="CREATE TABLE archive_history_index(kind INTEGER NOT NULL,id TEXT NOT NULL,utc_ticks INTEGER NOT NULL,search TEXT NOT NULL,category INTEGER,state INTEGER,PRIMARY KEY(kind,id))";await c.ExecuteNonQueryAsync(token);
					// Table names come only from Table(kind), never from caller input.
					foreach(var kind in Enum.GetValues<SessionArchiveHistoryKind>()){using var select=db.CreateCommand();select.Transaction=tx;select.CommandText="SELECT payload FROM "+Table(kind);using var rows=await select.ExecuteReaderAsync(token);
						using var insert=db.CreateCommand();insert.Transaction=tx;insert.CommandText="INSERT INTO archive_history_index VALUES($kind,$id,$time,$search,$category,$state)";
						while(await rows.ReadAsync(token)){token.ThrowIfCancellationRequested();var raw=rows.GetString(0);string id,search;DateTimeOffset occurred;object time=DBNull.Value,category=DBNull.Value,state=DBNull.Value;
							// Fields are joined with newlines into one search string. Only events
							// store a category and only executions store a state; the other column
							// stays null.
							if(kind==SessionArchiveHistoryKind.Events){var e=Parse<DeskEvent>(raw);id=e.Id;occurred=e.TimestampUtc;category=(int)e.Category;search=e.Id+"\n"+e.Source+"\n"+e.InstrumentKey+"\n"+e.Category+"\n"+e.Level+"\n"+e.Message;}
							else{var o=Parse<SessionOccurrence>(raw);id=o.Id;occurred=o.UpdatedUtc;state=(int)o.State;search=o.Id+"\n"+o.TaskId+"\n"+o.Name+"\n"+o.State+"\n"+o.Message;}
							// The search text is stored uppercased, and Bind uppercases the needle
							// too, so matching ignores case under invariant rules.
							insert.Parameters.Clear();insert.Parameters.AddWithValue("$kind",(int)kind);insert.Parameters.AddWithValue("$id",id);insert.Parameters.AddWithValue("$time",occurred.UtcTicks);insert.Parameters.AddWithValue("$search",search.ToUpperInvariant());
							insert.Parameters.AddWithValue("$category",category);insert.Parameters.AddWithValue("$state",state);await insert.ExecuteNonQueryAsync(token);}
					}
					// The index is built after the bulk insert and matches the ORDER BY in Select:
					// ticks descending, then id ascending.
					c.CommandText="CREATE INDEX archive_history_time ON archive_history_index(kind,utc_ticks DESC,id ASC)";await c.ExecuteNonQueryAsync(token);
					token.ThrowIfCancellationRequested();tx.Commit();}
				// Runs after the commit, so statements issued by later queries cannot change the
				// copy.
				using var query=db.CreateCommand();query.CommandText="PRAGMA query_only=ON";await query.ExecuteNonQueryAsync(token);
				// On any failure the connection is closed and the temp directory with its partial
				// copy is removed before rethrowing.
				return new SessionArchiveHistoryReader(db,directory,copy,archive with{Path=path});}catch{if(db is not null)await db.DisposeAsync();Directory.Delete(directory,true);throw;}},token);

	/// <summary>
	/// Arguments are checked before waiting on the gate. The exception names offset even when
	/// pageSize is the value out of range.
	/// </summary>
	public Task<SessionArchiveHistoryPage> ReadPageAsync(SessionArchiveHistoryQuery query,long offset=0,int pageSize=50,CancellationToken token=default){if(offset<0||pageSize is<1 or>200)throw new ArgumentOutOfRangeException(nameof(offset),"Choose a nonnegative offset and between 1 and 200 rows.");
		// The total comes from a separate count over the index with the same filters, so it
		// reflects all matches, not just this page.
		return WorkAsync(async ct=>{Validate(query);var total=await CountAsync(query,ct);using var cmd=Select(query);cmd.CommandText+=" LIMIT $limit OFFSET $offset";
			cmd.Parameters.AddWithValue("$limit",pageSize);cmd.Parameters.AddWithValue("$offset",offset);var rows=new List<SessionArchiveHistoryRow>();using var reader=await cmd.ExecuteReaderAsync(ct);
			// Each summary is "Category · Level · Source" for events or "State · Name" for
			// executions, then a newline and an excerpt of the message. Ticks are read back as
			// UTC.
			while(await reader.ReadAsync(ct)){ct.ThrowIfCancellationRequested();var raw=reader.GetString(2);var s=query.Kind==SessionArchiveHistoryKind.Events?(Parse<DeskEvent>(raw).Category+" · "+Parse<DeskEvent>(raw).Level+" · "+Parse<DeskEvent>(raw).Source+"\n"+Excerpt(Parse<DeskEvent>(raw).Message)):(Parse<SessionOccurrence>(raw).State+" · "+Parse<SessionOccurrence>(raw).Name+"\n"+Excerpt(Parse<SessionOccurrence>(raw).Message));rows.Add(new(reader.GetString(0),new DateTimeOffset(reader.GetInt64(1),TimeSpan.Zero),s,raw));}return new SessionArchiveHistoryPage(offset,pageSize,total,rows);},token);}

	/// <summary>
	/// Writes a JSON document: a header naming the source hash, file name, capture time, kind and
	/// query, then every matching raw payload in display order. Returns the matched count.
	/// </summary>
	public Task<long> ExportAsync(SessionArchiveHistoryQuery query,string destination,string productVersion,bool overwrite=false,IProgress<SessionArchiveExportProgress>? progress=null,CancellationToken token=default)=>WorkAsync(async ct=>{Validate(query);var total=await CountAsync(query,ct);
			await AtomicFileExport.PublishAsync(destination,async(temporary,cancellation)=>{await using var stream=new FileStream(temporary,FileMode.CreateNew,FileAccess.Write,FileShare.None);await using var writer=new Utf8JsonWriter(stream,new JsonWriterOptions{Indented=true});
				writer.WriteStartObject();writer.WriteNumber("schemaVersion",1);writer.WriteString("productVersion",productVersion);writer.WriteString("sourceSha256",Archive.Sha256);writer.WriteString("sourceName",Path.GetFileName(Archive.Path));writer.WriteString("capturedUtc",Archive.CapturedUtc);writer.WriteString("kind",query.Kind.ToString());writer.WritePropertyName("query");JsonSerializer.Serialize(writer,query,Json);writer.WriteNumber("matchedRows",total);writer.WritePropertyName("rows");writer.WriteStartArray();
				// Flushes and reports progress every 50 rows; for 120 rows, reports come at 50 and
				// 100. If the rows written differ from the earlier count, the callback throws.
				using var cmd=Select(query);using var rows=await cmd.ExecuteReaderAsync(cancellation);long written=0;while(await rows.ReadAsync(cancellation)){cancellation.ThrowIfCancellationRequested();writer.WriteRawValue(rows.GetString(2));if(++written%50==0){await writer.FlushAsync(cancellation);progress?.Report(new(written,total));}}if(written!=total)throw new InvalidDataException("The exported history count changed.");writer.WriteEndArray();writer.WriteEndObject();await writer.FlushAsync(cancellation);},[Archive.Path,_copy],overwrite,ct);
			return total;},token);
	/// <summary>
	/// The gate lets only one operation use the connection at a time. Re-registering
	/// dornera_check_cancel binds it to this call's token, so a cancelled scan stops inside SQLite.
	/// Errors raised while the token is cancelled surface as OperationCanceledException.
	/// </summary>
	private async Task<T> WorkAsync<T>(Func<CancellationToken,Task<T>> work,CancellationToken token){await _gate.WaitAsync(token);try{ObjectDisposedException.ThrowIf(_disposed,this);return await Task.Run(async()=>{_db.CreateFunction("dornera_check_cancel",()=>{token.ThrowIfCancellationRequested();return 1;},false);try{return await work(token);}catch when(token.IsCancellationRequested){token.ThrowIfCancellationRequested();throw;}},token);}finally{_gate.Release();}}
	/// <summary>
	/// The id tie-break with binary collation keeps rows with equal timestamps in a fixed order, so
	/// offset paging stays stable between pages.
	/// </summary>
	SqliteCommand Select(SessionArchiveHistoryQuery q){var c=_db.CreateCommand();c.CommandText="SELECT h.id,h.utc_ticks,r.payload FROM archive_history_index h JOIN "+Table(q.Kind)+" r ON r.id=h.id WHERE "+Predicate+" ORDER BY h.utc_ticks DESC,h.id COLLATE BINARY ASC";Bind(c,q);return c;}
	/// <summary>
	/// Counts against the index table alone, without joining the payload table.
	/// </summary>
	async Task<long> CountAsync(SessionArchiveHistoryQuery q,CancellationToken token){using var c=_db.CreateCommand();c.CommandText="SELECT count(*) FROM archive_history_index h WHERE "+Predicate;Bind(c,q);return Convert.ToInt64(await c.ExecuteScalarAsync(token),CultureInfo.InvariantCulture);}
	static void Bind(SqliteCommand c,SessionArchiveHistoryQuery q){c.Parameters.AddWithValue("$kind",(int)q.Kind);c.Parameters.AddWithValue("$search",q.Search.ToUpperInvariant());
		// FromUtc is inclusive and UntilUtc exclusive; a null bound becomes DBNull, which turns
		// that predicate clause into a pass.
		c.Parameters.AddWithValue("$from",(object?)q.FromUtc?.UtcTicks??DBNull.Value);
		c.Parameters.AddWithValue("$until",(object?)q.UntilUtc?.UtcTicks??DBNull.Value);
		c.Parameters.AddWithValue("$category",q.Category is {} category?(int)category:DBNull.Value);
		c.Parameters.AddWithValue("$state",q.State is {} state?(int)state:DBNull.Value);
	}
	/// <summary>
	/// Rejects a search over 500 characters, a range where from is not before until (for example,
	/// equal bounds), a category filter on executions and a state filter on events.
	/// </summary>
	static void Validate(SessionArchiveHistoryQuery? q){if(q is null||!Enum.IsDefined(q.Kind)||q.Search is null||q.Search.Length>500||(q.FromUtc is {} a&&q.UntilUtc is {} b&&a>=b)||(q.Category is {} c&&(!Enum.IsDefined(c)||q.Kind!=SessionArchiveHistoryKind.Events))||(q.State is {} d&&(!Enum.IsDefined(d)||q.Kind!=SessionArchiveHistoryKind.Executions)))throw new ArgumentException("Invalid history search, date range or filter.");}
	static string Table(SessionArchiveHistoryKind kind)=>kind==SessionArchiveHistoryKind.Events?"desk_events":"session_runs";
	static T Parse<T>(string raw)=>JsonSerializer.Deserialize<T>(raw,Json)??throw new InvalidDataException("Missing history payload.");
	/// <summary>
	/// Cuts at 240 characters, or at 239 when character 239 is a high surrogate, so a surrogate
	/// pair is never split. For a 300-character message with a high surrogate at index 239, the
	/// result is 239 characters plus "…".
	/// </summary>
	static string Excerpt(string value){if(value.Length<=240)return value;int index=char.IsHighSurrogate(value[239])?239:240;return value[..index]+"…";}
	/// <summary>
	/// Rejects a missing file, a reparse point, and a path with a -wal, -shm or -journal file or
	/// directory beside it.
	/// </summary>
	static void RequireStandalone(string path){if(!File.Exists(path)||File.GetAttributes(path).HasFlag(FileAttributes.ReparsePoint)||new[]{"-wal","-shm","-journal"}.Any(s=>File.Exists(path+s)||Directory.Exists(path+s)))throw new InvalidDataException("Choose a standalone session backup with no SQLite sidecars.");}
	/// <summary>
	/// Idempotent under the gate: a second call returns without touching the disposed connection.
	/// </summary>
	public async ValueTask DisposeAsync(){await _gate.WaitAsync();try{if(_disposed)return;_disposed=true;await _db.DisposeAsync();Directory.Delete(_directory,true);}finally{_gate.Release();}}
	/// <summary>
	/// The camelCase options are shared by payload parsing and by the query written into exports.
	/// </summary>
	static readonly JsonSerializerOptions Json=new(){PropertyNamingPolicy=JsonNamingPolicy.CamelCase};
	readonly SemaphoreSlim _gate=new(1,1);
}
