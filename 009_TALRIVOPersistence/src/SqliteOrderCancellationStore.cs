/*
 * Persists order cancellation intents in SQLite as JSON payload rows, each keyed by id and tagged
 * with its account and numeric state. CreateAsync and TransitionAsync both enter the journal's
 * capture scope, open a connection through OpenAsync, and run their checks and row write inside
 * one transaction. In that same transaction they append a trading event, then commit, and only
 * then report Committed to the scope; an exception inside the try reports Failed and is rethrown.
 * GetAsync and ListAsync read payload rows without entering the capture scope, but OpenAsync still
 * runs its version update for them.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// The single SqliteTradingStore is the shared dependency: it supplies both the connection source
/// (through SqliteOrderIntentStore) and the capture scope used around every write.
/// </summary>
public sealed class SqliteOrderCancellationStore(SqliteTradingStore journal) : IOrderCancellationStore
{
    /// <summary>
    /// Gets a connection from an intent store built over the same journal, then raises
    /// trading_info's version marker. If that update throws, the connection is disposed before
    /// rethrowing, so callers never receive a connection that skipped the update.
    /// </summary>
    private async Task<SqliteConnection> OpenAsync(CancellationToken token)
    {
        var c = await new SqliteOrderIntentStore(journal).OpenAsync(token);
        try { await using var cmd = c.CreateCommand();
            cmd.CommandText = "UPDATE trading_info SET version=3 WHERE version IN (1,2)";
            await cmd.ExecuteNonQueryAsync(token);
            return c; } catch { await c.DisposeAsync(); throw; }
    }
    public async Task CreateAsync(OrderCancellationIntent intent, CancellationToken cancellationToken = default)
    {
        // Validation below runs before the try block, so its exceptions leave only through
        // disposal of this scope and never reach write.Failed.
        using var write = await journal.Capture.EnterAsync(cancellationToken);
        OrderCancellationContract.Validate(intent);
        if (intent.State is not OrderCancellationState.Prepared || string.IsNullOrWhiteSpace(intent.Id) || intent.Plan?.Target?.Order is not { PermanentId: > 0 } order || !OrderCancellationContract.OwnsTarget(intent.Plan)) throw new ArgumentException("Only a prepared cancellation with an exact permanent order identity can be created.");
        try {
            await using var c = await OpenAsync(cancellationToken);
            await using var transaction = c.BeginTransaction();
            await using var cmd = c.CreateCommand(); cmd.Transaction = transaction;
            // A supplied replacement stop must match its stored row exactly. The row is looked up
            // by id and state, and its payload must equal the serialized stop string for string. A
            // missing row reads as null, fails the comparison, and is rejected the same way.
            if (intent.Plan.ReplacementStop is { } source) {
                cmd.CommandText = "SELECT payload FROM order_protections WHERE id=$source AND state=$sourceState";
                cmd.Parameters.AddWithValue("$source", source.Id); cmd.Parameters.AddWithValue("$sourceState", (int)source.State);
                if ((string?)await cmd.ExecuteScalarAsync(cancellationToken) != JsonSerializer.Serialize(source)) throw new InvalidOperationException("Reload the exact persisted replacement stop before cancelling it.");
                cmd.Parameters.Clear();
            }
            // The plan's parent intent is excluded only from the 1–3 group. A row with state 0
            // blocks creation even when it is the parent itself.
            cmd.CommandText = "SELECT COUNT(*) FROM order_intents WHERE account=$account AND (state=0 OR (state IN (1,2,3) AND id<>$parent))";
            cmd.Parameters.AddWithValue("$account", order.Account); cmd.Parameters.AddWithValue("$parent", intent.Plan.ParentIntentId);
            if (Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken)) > 0) throw new InvalidOperationException("Resolve or discard the other pending entry before preparing a cancellation.");
            cmd.Parameters.Clear(); cmd.CommandText = "SELECT COUNT(*) FROM order_amendments WHERE account=$account AND state IN (0,1,2,3)";
            cmd.Parameters.AddWithValue("$account", order.Account);
            if (Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken)) > 0) throw new InvalidOperationException("Resolve the pending amendment before cancelling.");
            // Liquidations and protections in the listed states are summed. Any row in either
            // table blocks the insert, apart from the protection named by $ownProtection.
            cmd.Parameters.Clear(); cmd.CommandText = "SELECT (SELECT COUNT(*) FROM order_liquidations WHERE account=$account AND state IN (0,1,2,3)) + (SELECT COUNT(*) FROM order_protections WHERE account=$account AND state IN (0,1,2,3) AND id<>$ownProtection)";
            cmd.Parameters.AddWithValue("$account", order.Account);
            // The replacement stop's own id is passed for exclusion only when its plan carries an
            // OcaTarget.
            cmd.Parameters.AddWithValue("$ownProtection", intent.Plan.ReplacementStop?.Plan.OcaTarget is null ? "" : intent.Plan.ReplacementStop.Id);
            if (Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken)) > 0) throw new InvalidOperationException("Resolve or discard the pending liquidation or replacement stop first.");
            cmd.Parameters.Clear(); cmd.CommandText = "INSERT INTO order_cancellations(id,account,state,payload) VALUES($id,$account,$state,$payload)"; Bind(cmd, intent);
            // SQLite error code 19 is a constraint violation. Only that case is rewrapped, with
            // the original exception kept as the inner exception; other failures propagate
            // unchanged.
            try { await cmd.ExecuteNonQueryAsync(cancellationToken); } catch (SqliteException ex) when (ex.SqliteErrorCode == 19) { throw new InvalidOperationException("This account already has a prepared or unresolved cancellation. Reconcile or discard it first.", ex); }
            // The event goes into the same transaction as the insert, so the row and its journal
            // entry commit together. Committed is signalled only after Commit returns.
            await AppendEvent(c, transaction, intent, cancellationToken); transaction.Commit(); write.Committed();
        } catch (Exception exception) { write.Failed(exception); throw; }
    }
    public async Task TransitionAsync(OrderCancellationIntent intent, OrderCancellationState expectedState, CancellationToken cancellationToken = default)
    {
        using var write = await journal.Capture.EnterAsync(cancellationToken);
        OrderCancellationContract.Validate(intent);
        // The transition is checked against the caller's expected state before any database
        // access, so refused steps never open a connection.
        if (!Allowed(expectedState, intent.State)) throw new InvalidOperationException("Invalid cancellation state transition.");
        try { await using var c = await OpenAsync(cancellationToken); await using var transaction = c.BeginTransaction(); await using var cmd = c.CreateCommand(); cmd.Transaction = transaction;
            cmd.CommandText = "SELECT payload FROM order_cancellations WHERE id=$id AND state=$expected"; cmd.Parameters.AddWithValue("$id", intent.Id); cmd.Parameters.AddWithValue("$expected", (int)expectedState);
            // Null here means the row is missing or no longer in the expected state.
            var before = (string?)await cmd.ExecuteScalarAsync(cancellationToken); if (before is null) throw new InvalidOperationException("The cancellation changed in another operation. Reload it.");
            var previous = JsonSerializer.Deserialize<OrderCancellationIntent>(before)!;
            // Plan and CreatedAtUtc must always match the stored payload, compared as serialized
            // JSON. The transmission claim time and paper confirmation may change only while
            // leaving Prepared. For example, Prepared to TransmissionClaimed may set
            // TransmissionClaimedAtUtc, but TransmissionClaimed to ConfirmedCancelled must carry
            // the same value.
            if (JsonSerializer.Serialize(previous.Plan) != JsonSerializer.Serialize(intent.Plan) || previous.CreatedAtUtc != intent.CreatedAtUtc || (expectedState != OrderCancellationState.Prepared && (previous.TransmissionClaimedAtUtc != intent.TransmissionClaimedAtUtc || JsonSerializer.Serialize(previous.PaperConfirmation) != JsonSerializer.Serialize(intent.PaperConfirmation)))) throw new InvalidOperationException("The reviewed cancellation and transmission evidence are immutable.");
            cmd.Parameters.Clear(); cmd.CommandText = "UPDATE order_cancellations SET state=$state,payload=$payload WHERE id=$id AND state=$expected"; Bind(cmd, intent); cmd.Parameters.AddWithValue("$expected", (int)expectedState);
            // The update repeats the state guard. If another writer moves the row between the read
            // above and this update, zero rows change and the transaction is abandoned.
            if (await cmd.ExecuteNonQueryAsync(cancellationToken) != 1) throw new InvalidOperationException("Concurrent cancellation transition.");
            await AppendEvent(c, transaction, intent, cancellationToken); transaction.Commit(); write.Committed();
        } catch (Exception exception) { write.Failed(exception); throw; }
    }
    /// <summary>
    /// Returns null when no row has this id.
    /// </summary>
    public async Task<OrderCancellationIntent?> GetAsync(string id, CancellationToken cancellationToken = default)
    { await using var c = await OpenAsync(cancellationToken); await using var cmd = c.CreateCommand(); cmd.CommandText = "SELECT payload FROM order_cancellations WHERE id=$id"; cmd.Parameters.AddWithValue("$id", id); var value = (string?)await cmd.ExecuteScalarAsync(cancellationToken); return value is null ? null : JsonSerializer.Deserialize<OrderCancellationIntent>(value); }
    /// <summary>
    /// Results are ordered by descending rowid, so the most recently inserted rows come first.
    /// </summary>
    public async Task<IReadOnlyList<OrderCancellationIntent>> ListAsync(CancellationToken cancellationToken = default)
    { await using var c = await OpenAsync(cancellationToken); await using var cmd = c.CreateCommand(); cmd.CommandText = "SELECT payload FROM order_cancellations ORDER BY rowid DESC"; List<OrderCancellationIntent> result=[]; await using var r = await cmd.ExecuteReaderAsync(cancellationToken); while(await r.ReadAsync(cancellationToken)) result.Add(JsonSerializer.Deserialize<OrderCancellationIntent>(r.GetString(0))!); return result; }
    /// <summary>
    /// Binds the id, the target order's account, the state as its integer value, and the whole
    /// intent serialized as JSON. Callers must clear parameters before calling this, because it
    /// adds rather than replaces them.
    /// </summary>
    private static void Bind(SqliteCommand command, OrderCancellationIntent intent)
    { command.Parameters.AddWithValue("$id", intent.Id); command.Parameters.AddWithValue("$account", intent.Plan.Target.Order!.Account); command.Parameters.AddWithValue("$state", (int)intent.State); command.Parameters.AddWithValue("$payload", JsonSerializer.Serialize(intent)); }
    /// <summary>
    /// The event takes its timestamp from UpdatedAtUtc and uses a "cancel:"-prefixed id as its
    /// generation. When a replacement stop is present, the same command also raises the version
    /// marker before the insert. The payload is serialized before BeforeAppendAsync and
    /// UpgradeAsync run, and the capture segment is read after BeforeAppendAsync; a null segment is
    /// stored as NULL.
    /// </summary>
    private async Task AppendEvent(SqliteConnection connection, SqliteTransaction transaction, OrderCancellationIntent intent, CancellationToken token)
    { var evt = new TradingEvent { Kind = TradingEventKind.OrderCancellationChanged, Account = intent.Plan.Target.Order!.Account, Connection = intent.Plan.Connection.Key, Generation = "cancel:" + intent.Id, ReceivedAtUtc = intent.UpdatedAtUtc, Cancellation = intent }; await using var cmd = connection.CreateCommand(); cmd.Transaction = transaction; cmd.CommandText = (intent.Plan.ReplacementStop is null ? "" : "UPDATE trading_info SET version=8 WHERE version IN (1,2,3,4,5,6,7); ") + "INSERT INTO trading_events(id,account,payload,capture_segment) VALUES($id,$account,$payload,$segment)"; var json = BusinessJournalPayload.Serialize(evt); await journal.Capture.BeforeAppendAsync(connection, transaction, evt.ReceivedAtUtc, token); cmd.Parameters.AddWithValue("$id", evt.Id); cmd.Parameters.AddWithValue("$account", evt.Account); await TradingComponentFormat.UpgradeAsync(connection, transaction, json, token); cmd.Parameters.AddWithValue("$segment", (object?)journal.Capture.Segment ?? DBNull.Value); cmd.Parameters.AddWithValue("$payload", json); await cmd.ExecuteNonQueryAsync(token); }
    /// <summary>
    /// Prepared may go to TransmissionClaimed or Discarded. TransmissionClaimed may go to any
    /// outcome. SentAwaitingBroker and Uncertain may only end as ConfirmedCancelled or
    /// FilledBeforeCancellation. Every other state is final, and a same-state step is always refused.
    /// </summary>
    private static bool Allowed(OrderCancellationState before,OrderCancellationState after)=>before switch{
        OrderCancellationState.Prepared=>after is OrderCancellationState.TransmissionClaimed or OrderCancellationState.Discarded,
        OrderCancellationState.TransmissionClaimed=>after is OrderCancellationState.SentAwaitingBroker or OrderCancellationState.FilledBeforeCancellation or OrderCancellationState.ConfirmedCancelled or OrderCancellationState.Uncertain or OrderCancellationState.StoppedBeforeSend,
        OrderCancellationState.SentAwaitingBroker or OrderCancellationState.Uncertain=>after is OrderCancellationState.ConfirmedCancelled or OrderCancellationState.FilledBeforeCancellation,
        _=>false};
}
