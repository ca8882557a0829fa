/*
 * Records a strategy observation run into a SQLite file as a hash chain. The file holds a single
 * info row with the header, frame count, running hash and an optional terminal record, plus one
 * row per frame. A writer is made with CreateAsync, takes frames in strict index order through
 * AppendAsync and ends with CloseAsync; one semaphore serializes these calls and DisposeAsync.
 * Readers take a snapshot of the info row with CaptureAsync, and ReplayVerifiedAsync then re-reads
 * the frames up to that count, recomputes the chain and re-runs each frame through a
 * StrategyObservationEngine. ExportPrefixAsync copies such a snapshot into a new file and replays
 * the copy to verify it.
 */
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
namespace TALRIVO.Persistence;
public sealed class SqliteStrategyObservationJournal:IStrategyObservationJournal,IAsyncDisposable
{
    /// <summary>
    /// Upper bound on the UTF-8 byte length of any encoded header, frame or terminal. Encode checks
    /// it on write, and readers check it with SQL length(CAST(payload AS BLOB)) before loading the
    /// text.
    /// </summary>
    private const int MaximumPayloadBytes=16_000_000;
    /// <summary>
    /// Each access deserializes a new object from the stored JSON, so changes a caller makes to it
    /// never reach _header, which the validation checks read.
    /// </summary>
    public StrategyObservationHeader Header=>
        Decode<StrategyObservationHeader>(_headerJson);
    /// <summary>
    /// Lets only one of append, close or dispose run at a time, so the count, the hash and the
    /// closed flags never interleave.
    /// </summary>
    private readonly SemaphoreSlim _writer=new(1,1);
    private readonly SqliteConnection _connection;
    private readonly string _headerJson;
    private readonly StrategyObservationHeader _header;
    /// <summary>
    /// Running chain value. It starts as Hash("", headerJson), and each committed frame replaces it
    /// with Hash(previous, frameJson), so it always equals the hash column of the info row.
    /// </summary>
    private string _hash;
    private long _count;
    /// <summary>
    /// _faulted is set by any failure in AppendAsync after the lock is taken. Once set, later
    /// appends are refused and CloseAsync accepts only the Faulted state.
    /// </summary>
    private bool _closed,_disposed,_faulted;
    /// <summary>
    /// Reached only from CreateAsync after the info row with count 0 is written, so _count starts
    /// at 0 to match.
    /// </summary>
    private SqliteStrategyObservationJournal(SqliteConnection connection,string header)
    {
        _connection=connection;_headerJson=header;
        _header=Decode<StrategyObservationHeader>(header);_hash=Hash("",header);
    }
    /// <summary>
    /// The header is validated and encoded before anything touches disk. Any failure after the
    /// connection exists disposes it and rethrows.
    /// </summary>
    public static async Task<SqliteStrategyObservationJournal> CreateAsync(string path,StrategyObservationHeader header,CancellationToken token=default)
    {
        ValidateHeader(header);
        var json=Encode(header);path=Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Opening with CreateNew and closing at once throws if the path already exists.
        // ReadWriteCreate alone would open an existing database instead.
        using(new FileStream(path,FileMode.CreateNew,FileAccess.Write,FileShare.None)){}
        var connection=new SqliteConnection(new SqliteConnectionStringBuilder{DataSource=path,
            Mode=SqliteOpenMode.ReadWriteCreate,Pooling=false,DefaultTimeout=5}.ToString());
        try
        {
            await connection.OpenAsync(token);
            using var command=connection.CreateCommand();
            // WAL lets the separate read-only connections of CaptureAsync and ReplayVerifiedAsync
            // read while frames are appended, and synchronous=FULL makes each commit durable.
            // CHECK(id=1) keeps observation_info to one row.
            command.CommandText="""
            PRAGMA journal_mode=WAL; PRAGMA synchronous=FULL;
            CREATE TABLE observation_info(id INTEGER PRIMARY KEY CHECK(id=1),header TEXT NOT NULL,count INTEGER NOT NULL,hash TEXT NOT NULL,terminal TEXT,terminal_hash TEXT);
            CREATE TABLE observation_frames(sequence INTEGER PRIMARY KEY,payload TEXT NOT NULL,hash TEXT NOT NULL);
            """;
            await command.ExecuteNonQueryAsync(token);
            command.CommandText="INSERT INTO observation_info(id,header,count,hash) VALUES(1,$header,0,$hash)";
            command.Parameters.AddWithValue("$header",json);command.Parameters.AddWithValue("$hash",Hash("",json));
            await command.ExecuteNonQueryAsync(token);return new(connection,json);
        }
        catch{await connection.DisposeAsync();throw;}
    }
    /// <summary>
    /// Encoding and the risk-format check run before the lock and outside the try, so a bad payload
    /// throws without faulting the journal. Inside the try, any failure, even a wrong index, faults
    /// it permanently.
    /// </summary>
    public async Task AppendAsync(StrategyObservationFrame frame,CancellationToken token=default)
    {
        var json=Encode(frame);ValidateRiskFormat(_header,json);await _writer.WaitAsync(token);
        try{
            if(_closed||_disposed||_faulted)throw new InvalidOperationException("Observation journal is closed or failed; it cannot resume.");
            StrategyObservationHistoryContract.ValidateFrame(_header,frame);
            // Example: after frames 1 to 3, _count is 3 and only Index 4 is accepted.
            if(frame.Index!=_count+1)throw new InvalidDataException("Non-consecutive observation index.");
            var hash=Hash(_hash,json);
            // The frame row and the info row's count and hash change in one transaction, so a
            // snapshot of the info row always matches the frames present.
            using var transaction=_connection.BeginTransaction();using var command=_connection.CreateCommand();
            command.Transaction=transaction;
            command.CommandText="INSERT INTO observation_frames(sequence,payload,hash) VALUES($index,$payload,$hash); UPDATE observation_info SET count=$index,hash=$hash WHERE id=1";
            command.Parameters.AddWithValue("$index",frame.Index);command.Parameters.AddWithValue("$payload",json);command.Parameters.AddWithValue("$hash",hash);
            // The in-memory count and hash advance only after Commit succeeds.
            await command.ExecuteNonQueryAsync(token);transaction.Commit();_count=frame.Index;_hash=hash;
        }catch{_faulted=true;throw;}
        finally{_writer.Release();}
    }
    /// <summary>
    /// The state is checked before the lock. Failures here do not set _faulted, and the connection
    /// stays open until DisposeAsync.
    /// </summary>
    public async Task CloseAsync(StrategyObservationTerminal terminal,CancellationToken token=default)
    {
        if(terminal.State is not (StrategyObservationState.Completed or StrategyObservationState.Stopped
            or StrategyObservationState.Faulted))
            throw new ArgumentException("A terminal observation state is required.");
        var json=Encode(terminal);await _writer.WaitAsync(token);
        try{if(_closed||_disposed)throw new InvalidOperationException("Observation journal is already closed.");
            // The History event count is treated as 0 when History is null. Example: with
            // EventCount 10 and 7 frames, Completed is rejected but Stopped or Faulted is
            // accepted.
            if(terminal.State==StrategyObservationState.Completed &&
               _count<(_header.History?.EventCount??0))
                throw new InvalidDataException("The recorded warm-up cannot be reported complete before its final frame.");
            // A faulted journal may still be closed, but only as Faulted.
            if(_faulted&&terminal.State!=StrategyObservationState.Faulted)throw new InvalidOperationException("A failed journal cannot report successful completion.");
            using var command=_connection.CreateCommand();
            command.CommandText="UPDATE observation_info SET terminal=$terminal,terminal_hash=$hash WHERE id=1";
            // The terminal hash chains from the last frame hash, which ties the terminal to that
            // exact frame prefix.
            command.Parameters.AddWithValue("$terminal",json);command.Parameters.AddWithValue("$hash",Hash(_hash,json));
            await command.ExecuteNonQueryAsync(token);_closed=true;
        }finally{_writer.Release();}
    }
    /// <summary>
    /// Reads the info row through a read transaction on a read-only connection and returns it as a
    /// prefix. Frames appended later have higher sequence numbers, and replay and export skip them
    /// through their sequence &lt;= count filter.
    /// </summary>
    public static async Task<StrategyObservationPrefix> CaptureAsync(string path,CancellationToken token=default)
    {
        path=Path.GetFullPath(path);
        await using var connection=await OpenReader(path,token);
        await using var transaction=connection.BeginTransaction();
        await using var command=connection.CreateCommand();
        command.Transaction=transaction;
        command.CommandText="SELECT header,count,hash,terminal,terminal_hash FROM observation_info WHERE id=1";
        await using var reader=await command.ExecuteReaderAsync(token);
        if(!await reader.ReadAsync(token))throw new InvalidDataException("Missing observation header.");
        var header=reader.GetString(0);var prefix=new StrategyObservationPrefix(path,header,reader.GetInt64(1),
            reader.GetString(2),reader.IsDBNull(3)?null:reader.GetString(3),reader.IsDBNull(4)?null:reader.GetString(4));
        ValidateHeader(Decode<StrategyObservationHeader>(header));if(prefix.Count<0)throw new InvalidDataException("Invalid observation prefix length.");return prefix;
    }

    /// <summary>
    /// Frames are read in sequence order and each must carry the next expected index, match its
    /// recomputed chain hash, pass the risk-format check, engine verification and the contract
    /// check. Frames with a Decision are kept for the report.
    /// </summary>
    public static async Task<StrategyObservationReport> ReplayVerifiedAsync(StrategyObservationPrefix prefix,CancellationToken token=default)
    {
        token.ThrowIfCancellationRequested();
        var header=Decode<StrategyObservationHeader>(prefix.HeaderJson);ValidateHeader(header);
        if(prefix.Count<0)throw new InvalidDataException("Invalid observation prefix length.");
        using var prices=new SqliteBenchmarkPriceIndex(null,8192);
        var engine=new StrategyObservationEngine(header.Configuration,header.Method,prices);
        List<StrategyObservationFrame> decisions=[];string hash=Hash("",prefix.HeaderJson);long count=0;
        await using var connection=await OpenReader(prefix.Path,token);
        await using var command=connection.CreateCommand();
        command.CommandText="SELECT sequence,length(CAST(payload AS BLOB)),payload,hash FROM observation_frames WHERE sequence <= $count ORDER BY sequence";
        command.Parameters.AddWithValue("$count",prefix.Count);
        await using var reader=await command.ExecuteReaderAsync(token);
        while(await reader.ReadAsync(token)){token.ThrowIfCancellationRequested();var index=reader.GetInt64(0);
            // ++count detects gaps: rows 1, 2, 4 reach row 4 with count 3 and throw. The byte
            // length is checked before the payload string is read.
            if(index!=++count||reader.GetInt64(1)>MaximumPayloadBytes)throw new InvalidDataException("Incomplete or oversized observation frame.");
            var json=reader.GetString(2);hash=Hash(hash,json);
            if(hash!=reader.GetString(3))throw new InvalidDataException("Observation frame hash mismatch.");
            ValidateRiskFormat(header,json);
            var frame=engine.Verify(Decode<StrategyObservationFrame>(json));
            StrategyObservationHistoryContract.ValidateFrame(header,frame);
            if(frame.Index!=count)throw new InvalidDataException("Observation frame index mismatch.");
            if(frame.Decision!=null)decisions.Add(frame);
        }
        // Catches missing trailing rows, such as prefix Count 3 with only rows 1 and 2, and any
        // chain that differs from the snapshot.
        if(count!=prefix.Count||hash!=prefix.Hash)throw new InvalidDataException("Observation prefix has changed or is incomplete.");
        StrategyObservationTerminal? terminal=null;
        if(prefix.TerminalJson!=null)
        {
            // Recomputed exactly as CloseAsync computes it, from the final frame hash and the
            // terminal JSON.
            if(Hash(hash,prefix.TerminalJson)!=prefix.TerminalHash)throw new InvalidDataException("Observation terminal hash mismatch.");
            terminal=Decode<StrategyObservationTerminal>(prefix.TerminalJson);
            if(terminal.State is not (StrategyObservationState.Completed or StrategyObservationState.Stopped
                or StrategyObservationState.Faulted))
                throw new InvalidDataException("Invalid observation terminal state.");
        }
        else if(prefix.TerminalHash!=null)throw new InvalidDataException("Missing observation terminal payload.");
        if(terminal?.State==StrategyObservationState.Completed &&
           count<(header.History?.EventCount??0))
            throw new InvalidDataException("The completed observation is missing its recorded warm-up.");
        return new(header,count,decisions,terminal,hash);
    }
    public static Task ExportPrefixAsync(StrategyObservationPrefix prefix,string destination,
        CancellationToken token=default)=>ExportPrefixAsync(prefix,destination,false,token);
    /// <summary>
    /// WritePrefixAsync receives the path supplied by AtomicFileExport, and prefix.Path is passed
    /// to it in a list. The shorter overload passes overwrite as false.
    /// </summary>
    public static Task ExportPrefixAsync(StrategyObservationPrefix prefix,string destination,bool overwrite,
        CancellationToken token=default)=>AtomicFileExport.PublishAsync(destination,
            (temporary,cancellation)=>WritePrefixAsync(prefix,temporary,cancellation),
            [prefix.Path],overwrite,token);
    /// <summary>
    /// Refuses the source path, creates the file with CreateNew, then copies the info row as stored
    /// and frames up to Count in one transaction. Replaying the copy under the same prefix requires
    /// it to reproduce the same chain.
    /// </summary>
    private static async Task WritePrefixAsync(StrategyObservationPrefix prefix,string destination,
        CancellationToken token)
    {
        token.ThrowIfCancellationRequested();destination=Path.GetFullPath(destination);
        if(destination==Path.GetFullPath(prefix.Path))throw new InvalidOperationException("Choose a different destination for the portable recording.");
        Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
        using(new FileStream(destination,FileMode.CreateNew,FileAccess.Write,FileShare.None)){}
        try{
            var output=new SqliteConnection(new SqliteConnectionStringBuilder{DataSource=destination,
                Mode=SqliteOpenMode.ReadWriteCreate,Pooling=false}.ToString());
            await using(output)
            {
                await using var input=await OpenReader(prefix.Path,token);
                await output.OpenAsync(token);
                await using var transaction=output.BeginTransaction();
                await using var insert=output.CreateCommand();insert.Transaction=transaction;
                insert.CommandText="""
                CREATE TABLE observation_info(id INTEGER PRIMARY KEY CHECK(id=1),header TEXT NOT NULL,count INTEGER NOT NULL,hash TEXT NOT NULL,terminal TEXT,terminal_hash TEXT);
                CREATE TABLE observation_frames(sequence INTEGER PRIMARY KEY,payload TEXT NOT NULL,hash TEXT NOT NULL);
                """;
                await insert.ExecuteNonQueryAsync(token);insert.CommandText="INSERT INTO observation_info VALUES(1,$header,$count,$hash,$terminal,$terminalHash)";
                insert.Parameters.AddWithValue("$header",prefix.HeaderJson);insert.Parameters.AddWithValue("$count",prefix.Count);
                insert.Parameters.AddWithValue("$hash",prefix.Hash);
                insert.Parameters.AddWithValue("$terminal",(object?)prefix.TerminalJson??DBNull.Value);
                insert.Parameters.AddWithValue("$terminalHash",(object?)prefix.TerminalHash??DBNull.Value);
                await insert.ExecuteNonQueryAsync(token);insert.Parameters.Clear();
                insert.CommandText="INSERT INTO observation_frames VALUES($sequence,$payload,$hash)";
                // Typed parameters are created once and only their values change for each copied
                // row.
                var sequence=insert.Parameters.Add("$sequence",SqliteType.Integer);
                var payload=insert.Parameters.Add("$payload",SqliteType.Text);
                var hash=insert.Parameters.Add("$hash",SqliteType.Text);
                await using var read=input.CreateCommand();
                read.CommandText="SELECT sequence,length(CAST(payload AS BLOB)),payload,hash FROM observation_frames WHERE sequence <= $count ORDER BY sequence";
                read.Parameters.AddWithValue("$count",prefix.Count);
                await using var reader=await read.ExecuteReaderAsync(token);
                while(await reader.ReadAsync(token)){token.ThrowIfCancellationRequested();if(reader.GetInt64(1)>MaximumPayloadBytes)throw new InvalidDataException("Oversized observation frame.");
                    sequence.Value=reader.GetInt64(0);payload.Value=reader.GetString(2);hash.Value=reader.GetString(3);
                    await insert.ExecuteNonQueryAsync(token);
                }
                transaction.Commit();
            }
            // The copy is verified after its connection is disposed, using the original count,
            // hash and terminal.
            await ReplayVerifiedAsync(prefix with{Path=destination},token);
        }catch{foreach(var suffix in new[]{"","-journal","-wal","-shm"})if(File.Exists(destination+suffix))File.Delete(destination+suffix);throw;}
    }
    /// <summary>
    /// Returns an open read-only, unpooled connection that the caller owns. If opening fails, the
    /// connection is disposed first.
    /// </summary>
    private static async Task<SqliteConnection> OpenReader(string path,CancellationToken token)
    {
        var connection=new SqliteConnection(new SqliteConnectionStringBuilder{DataSource=path,
            Mode=SqliteOpenMode.ReadOnly,Pooling=false,DefaultTimeout=5}.ToString());
        try{await connection.OpenAsync(token);return connection;}catch{await connection.DisposeAsync();throw;}
    }
    /// <summary>
    /// Ordinal substring tests decide whether the JSON needs parsing at all. Amendment risk history
    /// is rejected whenever TradingComponentFormat requires it. Stop-risk or Schema markers trigger
    /// embedded validation, and headers below schema 4 reject content that requires account
    /// stop-risk.
    /// </summary>
    private static void ValidateRiskFormat(StrategyObservationHeader header,string json)
    {
        if(json.Contains("\"AmendmentRiskCheck",StringComparison.Ordinal))
        {
            using var amendment=JsonDocument.Parse(json);
            if(TradingComponentFormat.AmendmentRiskRequired(amendment.RootElement))
                throw new InvalidDataException(
                    "Amendment risk history is not an observation input. Capture the account without decision history.");
        }
        if(!json.Contains("\"MaxAccountStopRisk\"",StringComparison.Ordinal) &&
           !json.Contains("\"AccountStopRisk\"",StringComparison.Ordinal) &&
           !json.Contains("\"Schema\"",StringComparison.Ordinal))return;
        using var document=JsonDocument.Parse(json);
        AccountStopRiskContract.ValidateEmbedded(document.RootElement);
        if(header.Schema<4&&TradingComponentFormat.AccountStopRiskRequired(document.RootElement))
            throw new InvalidDataException("Account stop-risk context or decisions require observation schema 4.");
    }
    /// <summary>
    /// Besides the contract checks, it requires a supported method plus non-blank SessionId and
    /// ProductVersion. It also builds a discarded engine with no price index, so a configuration or
    /// method the engine constructor rejects fails here.
    /// </summary>
    private static void ValidateHeader(StrategyObservationHeader header)
    {
        StrategyObservationHistoryContract.ValidateHeader(header);
        if(!StrategyObservationMethods.Supported(header.Method)||
           string.IsNullOrWhiteSpace(header.SessionId)||string.IsNullOrWhiteSpace(header.ProductVersion))
            throw new InvalidDataException("Unsupported or incomplete observation header.");
        _=new StrategyObservationEngine(header.Configuration,header.Method,null);
    }
    /// <summary>
    /// The limit is measured in UTF-8 bytes, not characters.
    /// </summary>
    private static string Encode<T>(T value){var json=JsonSerializer.Serialize(value);if(Encoding.UTF8.GetByteCount(json)>MaximumPayloadBytes)throw new InvalidDataException("Observation payload exceeds its 16 MB replay limit.");return json;}
    /// <summary>
    /// A JSON null literal decodes to null and is turned into an exception.
    /// </summary>
    private static T Decode<T>(string json)=>JsonSerializer.Deserialize<T>(json)??throw new InvalidDataException("Missing observation payload.");
    /// <summary>
    /// SHA-256 of UTF-8 previous + "\n" + json, as uppercase hex. The chain seed uses an empty
    /// previous value.
    /// </summary>
    private static string Hash(string previous,string json)=>Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(previous+"\n"+json)));
    /// <summary>
    /// Taking the lock makes disposal wait for an append or close in progress. A second call
    /// returns without disposing again.
    /// </summary>
    public async ValueTask DisposeAsync(){await _writer.WaitAsync();try{if(_disposed)return;_disposed=true;await _connection.DisposeAsync();}finally{_writer.Release();}}
}
