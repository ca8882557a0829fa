/*
 * Keeps strategy profiles in a SQLite file, one row per profile holding an id, an upper-cased name
 * key, a revision and the profile's JSON payload. Open creates the schema in a database with no
 * user tables and checks the version row; saves, deletes and library imports run through it.
 * Listing and library inspection use a separate read-only connection, and Read cross-checks each
 * row's index columns against its decoded payload. Updates and deletes match id, revision and the
 * exact stored payload text, so a stale copy matches no row and raises an error. Single profiles
 * move in and out as schema-1 JSON documents capped at MaxBytes.
 */
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

public sealed class SqliteStrategyProfileStore : TALRIVO.Application.Abstractions.IStrategyProfileStore
{
    public const string FileName = "strategy-profiles.sqlite";
    /// <summary>
    /// Unknown JSON members are rejected, so a payload or document with extra properties fails to
    /// load. Indentation changes the exact payload text, which the update and delete statements
    /// compare byte for byte.
    /// </summary>
    private static readonly JsonSerializerOptions Json=new()
    {UnmappedMemberHandling=System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow,
     WriteIndented=true,MaxDepth=32};
    /// <summary>
    /// The cap applies to the UTF-8 byte length of stored payloads, encoded profiles and document
    /// files.
    /// </summary>
    private const int MaxBytes=1_000_000;
    /// <summary>
    /// The path is made absolute once, and that form is passed to AtomicFileExport in the export
    /// and import calls.
    /// </summary>
    public SqliteStrategyProfileStore(string path)=>
        Path=System.IO.Path.GetFullPath(path);

    public string Path{get;}

    private async Task<SqliteConnection> Open(CancellationToken token)
    {
        // The parent folder is created first so that the first save can create the database file.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
        var connection=new SqliteConnection(new SqliteConnectionStringBuilder{DataSource=Path,Pooling=false}
            .ToString());
        try
        {
            await connection.OpenAsync(token);
            using var tx=connection.BeginTransaction();
            using var command=connection.CreateCommand();command.Transaction=tx;
            // Zero user tables means a new or emptied file, so only then is the schema created. A
            // file with other tables but no strategy_profile_info fails at the version query
            // instead.
            command.CommandText="SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%'";
            if(Convert.ToInt32(await command.ExecuteScalarAsync(token))==0)
            {
                // The conditional INSERT keeps the info table at a single version row if the
                // script runs again.
                command.CommandText=
                    "CREATE TABLE IF NOT EXISTS strategy_profile_info(version INTEGER NOT NULL); "+
                    "INSERT INTO strategy_profile_info SELECT 1 WHERE NOT EXISTS(SELECT 1 FROM strategy_profile_info); "+
                    "CREATE TABLE IF NOT EXISTS strategy_profiles("+
                    "id TEXT PRIMARY KEY,name_key TEXT NOT NULL UNIQUE,revision INTEGER NOT NULL,payload TEXT NOT NULL);";
                await command.ExecuteNonQueryAsync(token);
            }
            // Only exactly one row with version 1 passes. An empty table gives COUNT 0, and two
            // rows give COUNT 2; both yield 0.
            command.CommandText="SELECT CASE WHEN COUNT(*)=1 AND MIN(version)=1 THEN 1 ELSE 0 END FROM strategy_profile_info";
            if(Convert.ToInt32(await command.ExecuteScalarAsync(token))!=1)
                throw new InvalidDataException("Unsupported strategy profile library version.");
            // Cancellation is checked before commit, so a cancelled open rolls back any schema it
            // created. The catch disposes the connection on every failure, so callers never
            // receive a half-opened one.
            token.ThrowIfCancellationRequested();tx.Commit();
            return connection;
        }
        catch{await connection.DisposeAsync();throw;}
    }

    public async Task<IReadOnlyList<StrategyProfile>> ListAsync(CancellationToken token=default)
    {
        // A missing file lists as empty without creating it, unlike the write paths that go
        // through Open.
        if(!File.Exists(Path)) return Array.Empty<StrategyProfile>();
        return await InspectAsync(Path,token);
    }

    private static async Task<IReadOnlyList<StrategyProfile>> Read(SqliteConnection connection,
        CancellationToken token)
    {
        using var command=connection.CreateCommand();
        // Casting to BLOB makes length() count bytes rather than characters, so oversized payloads
        // are rejected before they are decoded.
        command.CommandText="SELECT id,name_key,revision,length(CAST(payload AS BLOB)),payload "+
            "FROM strategy_profiles ORDER BY name_key";
        using var reader=await command.ExecuteReaderAsync(token);
        var result=new List<StrategyProfile>();var ids=new HashSet<Guid>();
        var names=new HashSet<string>(StringComparer.Ordinal);
        while(await reader.ReadAsync(token))
        {
            // The 1001st row trips the count check, because result already holds 1000 profiles at
            // that point.
            if(result.Count>=1000||reader.GetInt64(3)>MaxBytes)
                throw new InvalidDataException("Strategy profile library exceeds its supported bounds.");
            var profile=Decode(reader.GetString(4));
            // Ids and names must be unique, with names compared in upper case. The id column holds
            // the 32-digit "N" form, name_key holds the upper-invariant name, and revision must
            // equal the payload's revision.
            if(!ids.Add(profile.Id) || !names.Add(profile.Name.ToUpperInvariant()) ||
               profile.Id.ToString("N")!=reader.GetString(0)||
               profile.Name.ToUpperInvariant()!=reader.GetString(1)||
               profile.Revision!=reader.GetInt64(2))
                throw new InvalidDataException("Strategy profile index and payload differ.");
            result.Add(profile);
        }
        return result;
    }

    public async Task<StrategyProfile> SaveAsync(string name,StrategyProfileSettings settings,
        StrategyProfile? expected=null,CancellationToken token=default)
    {
        name=StrategyProfileContract.Name(name);
        // Round-tripping through the strict options detaches the settings from the caller's object
        // before validation and hashing.
        settings=JsonSerializer.Deserialize<StrategyProfileSettings>(
            JsonSerializer.Serialize(settings),Json)!;
        StrategyProfileContract.Validate(settings);
        // The expected profile is normalized the same way so that Encode(expected) reproduces the
        // text stored for it, which the $before comparison requires.
        if(expected is not null) expected=Decode(Encode(expected));
        // With no expected profile a new id and revision 1 are used. With expected revision 3, the
        // new revision is 4 and the UPDATE matches revision=3. checked turns overflow into an
        // exception.
        var profile=new StrategyProfile(expected?.Id??Guid.NewGuid(),name,
            checked((expected?.Revision??0)+1),DateTimeOffset.UtcNow,settings,
            StrategyProfileContract.Sha256(settings));
        var payload=Encode(profile);
        using var connection=await Open(token);
        using var tx=connection.BeginTransaction();
        using var command=connection.CreateCommand();command.Transaction=tx;
        command.CommandText=
            "SELECT COUNT(*) FROM strategy_profiles";
        // The 1000-profile limit only guards inserts; an update does not add a row.
        if(expected is null&&Convert.ToInt64(await command.ExecuteScalarAsync(token))>=1000)
            throw new InvalidOperationException("The library already contains 1000 strategy profiles.");
        command.CommandText=expected is null
            ?"INSERT INTO strategy_profiles(id,name_key,revision,payload) VALUES($id,$name,$revision,$payload)"
            :"UPDATE strategy_profiles SET name_key=$name,revision=$revision,payload=$payload "+
             "WHERE id=$id AND revision=$expected AND payload=$before";
        command.Parameters.AddWithValue("$id",profile.Id.ToString("N"));
        command.Parameters.AddWithValue("$name",name.ToUpperInvariant());
        command.Parameters.AddWithValue("$revision",profile.Revision);
        command.Parameters.AddWithValue("$payload",payload);
        if(expected is not null)
        {
            command.Parameters.AddWithValue("$expected",expected.Revision);
            command.Parameters.AddWithValue("$before",Encode(expected));
        }
        try
        {
            // Zero affected rows means the row's id, revision or payload no longer match the
            // expected copy.
            if(await command.ExecuteNonQueryAsync(token)!=1)
                throw new InvalidOperationException("This profile changed or was removed. Reload it before saving.");
        }
        catch(SqliteException ex) when(ex.SqliteErrorCode==19)
        {
            throw new InvalidOperationException(
                "A profile already uses this name. Choose another name or update the selected revision.",ex);
        }
        // Disposing the transaction without a commit rolls back a save that was cancelled after
        // the write.
        token.ThrowIfCancellationRequested();tx.Commit();
        return profile;
    }

    public async Task DeleteAsync(StrategyProfile expected,CancellationToken token=default)
    {
        expected=Decode(Encode(expected));
        using var connection=await Open(token);
        using var command=connection.CreateCommand();
        // A single statement runs without an explicit transaction and uses the same three-way
        // match as an update.
        command.CommandText="DELETE FROM strategy_profiles WHERE id=$id AND revision=$revision AND payload=$payload";
        command.Parameters.AddWithValue("$id",expected.Id.ToString("N"));
        command.Parameters.AddWithValue("$revision",expected.Revision);
        command.Parameters.AddWithValue("$payload",Encode(expected));
        if(await command.ExecuteNonQueryAsync(token)!=1)
            throw new InvalidOperationException("This profile changed or was removed. Reload it before deleting.");
    }

    public async Task ExportAsync(StrategyProfile profile,string destination,
        CancellationToken token=default)
    {
        profile=Decode(Encode(profile));
        // The callback reads the written temporary file back through ReadDocumentAsync, so a
        // document that would not load again throws inside the export.
        await AtomicFileExport.PublishAsync(destination,async (temporary,ct) =>
        {
            await using(var output=File.Create(temporary))
                await JsonSerializer.SerializeAsync(output,
                    new StrategyProfileDocument(1,profile),Json,ct);
            await ReadDocumentAsync(temporary,ct);
        },[Path],false,token);
    }

    public static async Task<StrategyProfile> ReadDocumentAsync(string path,CancellationToken token=default)
    {
        // The size is checked on the path and again on the opened stream. An extra byte after
        // ReadExactlyAsync means the file grew during the read.
        if(new FileInfo(path).Length>MaxBytes)
            throw new InvalidDataException("Strategy profile document exceeds 1 MB.");
        await using var input=File.OpenRead(path);
        if(input.Length>MaxBytes)
            throw new InvalidDataException("Strategy profile document exceeds 1 MB.");
        var bytes=new byte[checked((int)input.Length)];
        await input.ReadExactlyAsync(bytes,token);
        if(input.ReadByte()!=-1)
            throw new IOException("The profile document changed while reading it.");
        var document=JsonSerializer.Deserialize<StrategyProfileDocument>(bytes,Json)
            ?? throw new InvalidDataException("Missing strategy profile document.");
        // Only schema 1 documents with a profile are accepted, and the profile then passes the
        // same contract validation as stored ones.
        if(document.Schema!=1||document.Profile is null)
            throw new InvalidDataException("Unsupported strategy profile document.");
        StrategyProfileContract.Validate(document.Profile);
        return document.Profile;
    }

    public async Task<StrategyProfile> ImportAsync(string source,string name,
        CancellationToken token=default)
    {
        // Only the document's settings are kept. SaveAsync without an expected profile inserts a
        // fresh row with a new id under the given name.
        var document=await ReadDocumentAsync(source,token);
        return await SaveAsync(name,document.Settings,token:token);
    }

    public async Task<IReadOnlyList<StrategyProfile>> ImportLibraryAsync(string source,
        CancellationToken token=default)
    {
        AtomicFileExport.ValidateDestination(source,[Path]);
        // The source file is read through the read-only inspection path, so it must pass
        // integrity, version and index checks before anything is written.
        var imported=await InspectAsync(source,token);
        using var connection=await Open(token);
        using var tx=connection.BeginTransaction();
        using var existingCommand=connection.CreateCommand();existingCommand.Transaction=tx;
        existingCommand.CommandText="SELECT name_key FROM strategy_profiles";
        var names=new HashSet<string>(StringComparer.Ordinal);
        using(var reader=await existingCommand.ExecuteReaderAsync(token))
            while(await reader.ReadAsync(token)) names.Add(reader.GetString(0));
        // The check counts existing names plus incoming profiles. For example, 990 + 11 = 1001
        // rejects the whole import before any insert.
        if(names.Count+imported.Count>1000)
            throw new InvalidOperationException("Import would exceed the 1000-profile limit.");
        var result=new List<StrategyProfile>();
        foreach(var profile in imported)
        {
            token.ThrowIfCancellationRequested();
            var name=profile.Name;
            // Clashes are compared in upper case and include names added earlier in this import.
            // If "Alpha" is taken, the next tries are "Alpha (imported 1)", then "Alpha (imported
            // 2)", with the base name cut to 60 characters.
            for(var suffix=1;!names.Add(name.ToUpperInvariant());suffix++)
                name=profile.Name[..Math.Min(profile.Name.Length,60)]+
                    " (imported "+suffix.ToString(CultureInfo.InvariantCulture)+")";
            // Each imported copy gets a new id, revision 1 and the current time, while its
            // settings and remaining fields are kept.
            var stored=profile with{Id=Guid.NewGuid(),Name=name,Revision=1,UpdatedUtc=DateTimeOffset.UtcNow};
            using var command=connection.CreateCommand();command.Transaction=tx;
            command.CommandText="INSERT INTO strategy_profiles(id,name_key,revision,payload) VALUES($id,$name,1,$payload)";
            command.Parameters.AddWithValue("$id",stored.Id.ToString("N"));
            command.Parameters.AddWithValue("$name",name.ToUpperInvariant());
            command.Parameters.AddWithValue("$payload",Encode(stored));
            await command.ExecuteNonQueryAsync(token);
            result.Add(stored);
        }
        // All inserts share one transaction, so a failure or cancellation before commit leaves the
        // library unchanged.
        token.ThrowIfCancellationRequested();tx.Commit();
        return result;
    }

    /// <summary>Inspects a profile library through a read-only SQLite handle.</summary>
    public static async Task<IReadOnlyList<StrategyProfile>> InspectAsync(string path,
        CancellationToken token=default)
    {
        using var connection=new SqliteConnection(new SqliteConnectionStringBuilder
            {DataSource=path,Mode=SqliteOpenMode.ReadOnly,Pooling=false}.ToString());
        await connection.OpenAsync(token);
        using var command=connection.CreateCommand();
        command.CommandText="PRAGMA integrity_check";
        if(!string.Equals(Convert.ToString(await command.ExecuteScalarAsync(token)),"ok",StringComparison.Ordinal))
            throw new InvalidDataException("Strategy profile database failed integrity_check.");
        command.CommandText="SELECT CASE WHEN COUNT(*)=1 AND MIN(version)=1 THEN 1 ELSE 0 END FROM strategy_profile_info";
        if(Convert.ToInt32(await command.ExecuteScalarAsync(token))!=1)
            throw new InvalidDataException("Unsupported strategy profile library version.");
        return await Read(connection,token);
    }

    private static string Encode(StrategyProfile profile)
    {
        var json=JsonSerializer.Serialize(profile,Json);
        // The cap is measured in UTF-8 bytes, matching the byte length Read checks in the
        // database.
        if(Encoding.UTF8.GetByteCount(json)>MaxBytes)
            throw new InvalidDataException("Strategy profile exceeds 1 MB.");
        return json;
    }

    private static StrategyProfile Decode(string payload)
    {
        var document=JsonSerializer.Deserialize<StrategyProfile>(payload,Json)
            ?? throw new InvalidDataException("Missing strategy profile.");
        // Every decoded profile passes contract validation, so callers of Decode never receive an
        // invalid profile.
        StrategyProfileContract.Validate(document);
        return document;
    }
}
