using System.Text.Json;
using Microsoft.Data.Sqlite;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>Durable SQLite authority for protective stops placed on a filled entry.</summary>
public sealed class SqliteOrderProtectionStore : IOrderProtectionStore
{
    private readonly SqliteTradingStore journal;
    public SqliteOrderProtectionStore(SqliteTradingStore journal) => this.journal = journal;

    /// <summary>
    /// Reuses the intention store's opener so the intention schema exists before protection
    /// queries run.
    /// </summary>
    private Task<SqliteConnection> Open(CancellationToken token) => new SqliteOrderIntentStore(journal).OpenAsync(token);

    /// <summary>
    /// Creates a prepared protection only for a parent intention in state 4 whose stored payload
    /// matches the supplied parent exactly; the pending index refuses a second pending protection.
    /// </summary>
    public async Task CreateAsync(OrderProtectionIntent intent, CancellationToken cancellationToken = default)
    {
        using var write = await journal.Capture.EnterAsync(cancellationToken);
        OrderProtectionContract.Validate(intent);
        OrderProtectionProgress.Validate(null, intent);
        if (intent.State != OrderProtectionState.Prepared || string.IsNullOrWhiteSpace(intent.Id)) throw new InvalidOperationException("Only a prepared, identified protection can be created.");
        var account = intent.Plan.Exposure.Parent.Plan.Draft.Account;
        try
        {
            var connection = await Open(cancellationToken);
            try
            {
                using var transaction = connection.BeginTransaction();
                await using var command = connection.CreateCommand(); command.Transaction = transaction;
                command.CommandText = "SELECT payload FROM order_intents WHERE id=$parent AND state=4";
                command.Parameters.AddWithValue("$parent", intent.Plan.Exposure.Parent.Id);
                if (await command.ExecuteScalarAsync(cancellationToken) is not string parentText || parentText != JsonSerializer.Serialize(intent.Plan.Exposure.Parent))
                    throw new InvalidOperationException("Reconcile and reload the exact parent intention before protecting it.");
                command.Parameters.Clear();
                // Any pending intention, cancellation, amendment or liquidation on the account
                // blocks the protection; pending protections are caught by the insert instead.
                command.CommandText = "SELECT (SELECT COUNT(*) FROM order_intents WHERE account=$account AND state IN (0,1,2,3)) + (SELECT COUNT(*) FROM order_cancellations WHERE account=$account AND state IN (0,1,2,3)) + (SELECT COUNT(*) FROM order_amendments WHERE account=$account AND state IN (0,1,2,3)) + (SELECT COUNT(*) FROM order_liquidations WHERE account=$account AND state IN (0,1,2,3))";
                command.Parameters.AddWithValue("$account", account);
                if (Convert.ToInt64(await command.ExecuteScalarAsync(cancellationToken)) != 0) throw new InvalidOperationException("Resolve other pending account commands before protection.");
                command.Parameters.Clear();
                command.CommandText = "INSERT INTO order_protections(id,account,state,payload) VALUES($id,$account,$state,$payload)"; Bind(command, intent);
                try { await command.ExecuteNonQueryAsync(cancellationToken); }
                catch (SqliteException exception) when (exception.SqliteErrorCode == 19) { throw new InvalidOperationException("A protection is already prepared or unresolved for this account.", exception); }
                await Append(connection, transaction, intent, cancellationToken); transaction.Commit();
                write.Committed();
            }
            finally { await connection.DisposeAsync(); }
        }
        catch (Exception exception) { write.Failed(exception); throw; }
    }

    /// <summary>
    /// Moves a protection from expectedState under the same read-then-conditional-update scheme as
    /// intentions; the plan, creation time and, once claimed, the claim evidence stay fixed.
    /// </summary>
    public async Task TransitionAsync(OrderProtectionIntent intent, OrderProtectionState expectedState, CancellationToken cancellationToken = default)
    {
        using var write = await journal.Capture.EnterAsync(cancellationToken);
        OrderProtectionContract.Validate(intent);
        // The phase moves OrderProtectionProgress allows for OCA pairs hold for every protection.
        var allowed = (expectedState, intent.State) is
            (OrderProtectionState.Prepared, OrderProtectionState.TransmissionClaimed or OrderProtectionState.Discarded) or
            (OrderProtectionState.TransmissionClaimed, OrderProtectionState.SentAwaitingBroker or OrderProtectionState.Uncertain or
                OrderProtectionState.StoppedBeforeSend or OrderProtectionState.TerminalBeforeProtection or OrderProtectionState.ObservedProtection) or
            (OrderProtectionState.SentAwaitingBroker or OrderProtectionState.Uncertain,
                OrderProtectionState.ObservedProtection or OrderProtectionState.TerminalBeforeProtection);
        if (!allowed) throw new InvalidOperationException("Invalid protection transition.");
        try
        {
            var connection = await Open(cancellationToken);
            try
            {
                using var transaction = connection.BeginTransaction();
                await using var command = connection.CreateCommand(); command.Transaction = transaction;
                command.CommandText = "SELECT payload FROM order_protections WHERE id=$id AND state=$expected";
                command.Parameters.AddWithValue("$id", intent.Id); command.Parameters.AddWithValue("$expected", (int)expectedState);
                var existing = JsonSerializer.Deserialize<OrderProtectionIntent>(await command.ExecuteScalarAsync(cancellationToken) is not string text ? throw new InvalidOperationException("Protection changed concurrently. Reload it.") : text)!;
                if (existing.CreatedAtUtc != intent.CreatedAtUtc || JsonSerializer.Serialize(existing.Plan) != JsonSerializer.Serialize(intent.Plan)
                    || (expectedState != OrderProtectionState.Prepared && (existing.TransmissionClaimedAtUtc != intent.TransmissionClaimedAtUtc || JsonSerializer.Serialize(existing.PaperConfirmation) != JsonSerializer.Serialize(intent.PaperConfirmation))))
                    throw new InvalidOperationException("Protection plan and claimed evidence are immutable.");
                OrderProtectionProgress.Validate(existing, intent);
                command.Parameters.Clear();
                command.CommandText = "UPDATE order_protections SET state=$state,payload=$payload WHERE id=$id AND state=$expected"; Bind(command, intent); command.Parameters.AddWithValue("$expected", (int)expectedState);
                if (await command.ExecuteNonQueryAsync(cancellationToken) != 1) throw new InvalidOperationException("Concurrent protection transition.");
                await Append(connection, transaction, intent, cancellationToken); transaction.Commit();
                write.Committed();
            }
            finally { await connection.DisposeAsync(); }
        }
        catch (Exception exception) { write.Failed(exception); throw; }
    }

    public async Task<OrderProtectionIntent?> GetAsync(string id, CancellationToken cancellationToken = default)
    {
        var connection = await Open(cancellationToken);
        try
        {
            await using var command = connection.CreateCommand(); command.CommandText = "SELECT payload FROM order_protections WHERE id=$id"; command.Parameters.AddWithValue("$id", id);
            return await command.ExecuteScalarAsync(cancellationToken) is not string text ? null : JsonSerializer.Deserialize<OrderProtectionIntent>(text);
        }
        finally { await connection.DisposeAsync(); }
    }

    public async Task<IReadOnlyList<OrderProtectionIntent>> ListAsync(CancellationToken cancellationToken = default)
    {
        var connection = await Open(cancellationToken);
        try
        {
            await using var command = connection.CreateCommand(); command.CommandText = "SELECT payload FROM order_protections ORDER BY rowid DESC";
            var result = new List<OrderProtectionIntent>();
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken)) result.Add(JsonSerializer.Deserialize<OrderProtectionIntent>(reader.GetString(0))!);
            return result;
        }
        finally { await connection.DisposeAsync(); }
    }

    private static void Bind(SqliteCommand command, OrderProtectionIntent intent)
    {
        command.Parameters.AddWithValue("$id", intent.Id); command.Parameters.AddWithValue("$account", intent.Plan.Exposure.Parent.Plan.Draft.Account);
        command.Parameters.AddWithValue("$state", (int)intent.State); command.Parameters.AddWithValue("$payload", JsonSerializer.Serialize(intent));
    }

    /// <summary>
    /// Writes one protection event per create or transition inside the caller's transaction, with
    /// the account, connection and time the trading replay checks it against.
    /// </summary>
    private async Task Append(SqliteConnection connection, SqliteTransaction transaction, OrderProtectionIntent intent, CancellationToken token)
    {
        var item = new TradingEvent { Kind = TradingEventKind.OrderProtectionChanged, Id = Guid.NewGuid().ToString("N"), Account = intent.Plan.Exposure.Parent.Plan.Draft.Account, Connection = intent.Plan.Exposure.Connection.Key, Generation = "protection:" + intent.Id, ReceivedAtUtc = intent.UpdatedAtUtc, Protection = intent };
        var json = BusinessJournalPayload.Serialize(item);
        await journal.Capture.BeforeAppendAsync(connection, transaction, item.ReceivedAtUtc, token);
        await TradingComponentFormat.UpgradeAsync(connection, transaction, json, token);
        await using var command = connection.CreateCommand(); command.Transaction = transaction;
        command.CommandText = "INSERT INTO trading_events(id,account,payload,capture_segment) VALUES($id,$account,$payload,$segment)";
        command.Parameters.AddWithValue("$id", item.Id); command.Parameters.AddWithValue("$account", item.Account);
        command.Parameters.AddWithValue("$segment", (object?)journal.Capture.Segment ?? DBNull.Value); command.Parameters.AddWithValue("$payload", json);
        await command.ExecuteNonQueryAsync(token);
    }
}
