/*
 * Stores order intentions as JSON rows in SQLite, copying the account and state into columns so
 * the database can keep one pending intention per account and guard each state change. Each write
 * enters the journal's capture scope and gets a connection from OpenAsync, which also ensures the
 * schema. It then works in one transaction, appends a matching trading event, commits, and reports
 * Committed or Failed to the scope. Creation, and the step toward sending, are refused while the
 * account has pending cancellations, amendments, protections or liquidations. Transitions read the
 * stored row at the expected state, check the immutable parts, and update only if that state still
 * holds; Changed fires after commit.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>Durable SQLite authority for order intentions.</summary>
public sealed class SqliteOrderIntentStore : IOrderIntentStore
{
    /// <summary>
    /// Every connection and the capture write scope come from this shared journal; the store keeps
    /// no other state, so instances over one journal differ only in their Changed subscribers.
    /// </summary>
    private readonly SqliteTradingStore journal; public SqliteOrderIntentStore(SqliteTradingStore journal) => this.journal = journal;

    /// <summary>Raised after an intention is created or moves to another state, once committed.</summary>
    public event Action<OrderIntent>? Changed;

    /// <summary>
    /// In its own transaction, creates the intent tables if absent and moves trading_info from
    /// version 1 to 2. The partial unique index lets each account hold at most one row whose stored
    /// state is 0 to 3; rows in other states do not count. The caller owns the returned connection
    /// and must dispose it, while on any failure it is disposed here and the error rethrown.
    /// </summary>
    internal async Task<SqliteConnection> OpenAsync(CancellationToken token)
    {
        var connection = await journal.OpenAsync(token);
        try
        {
            using var transaction = connection.BeginTransaction();
            await using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "CREATE TABLE IF NOT EXISTS order_intents(id TEXT PRIMARY KEY,account TEXT NOT NULL,state INTEGER NOT NULL,payload TEXT NOT NULL);\n"
                    + "CREATE UNIQUE INDEX IF NOT EXISTS order_intents_pending_account ON order_intents(account) WHERE state IN (0,1,2,3);\n"
                    // Created decision and durable-commit claim share version 11; the later enlarged reconciliation contract reserves 13.
                    + "CREATE TABLE IF NOT EXISTS strategy_order_sources(source_key TEXT PRIMARY KEY,intent_id TEXT NOT NULL UNIQUE);\n"
                    + "UPDATE trading_info SET version=2 WHERE version=1;";
                // The schema transaction is committed before the connection is returned, so
                // callers can begin their own transaction on it.
                _ = await command.ExecuteNonQueryAsync(token); transaction.Commit(); return connection;
            }
        }
        catch { await connection.DisposeAsync(); throw; }
    }
    /// <summary>
    /// The capture scope is entered before validation, so validation failures throw outside the
    /// try; they skip Failed and only dispose the scope.
    /// </summary>
    public async Task CreateAsync(OrderIntent intent, CancellationToken cancellationToken = default)
    {
        using var write = await journal.Capture.EnterAsync(cancellationToken);
        OrderReconciliation.Validate(intent);
        // Example: a Prepared intent with Id "a1" and Plan.Reference "a1" passes; any other state,
        // a blank id or a mismatched reference throws ArgumentException.
        if (intent.State != OrderIntentState.Prepared || string.IsNullOrWhiteSpace(intent.Id) || intent.Id != intent.Plan.Reference) throw new ArgumentException("Only a prepared, identified intention can be created.");
        try
        {
            var connection = await OpenAsync(cancellationToken);
            try
            {
                using var transaction = connection.BeginTransaction();
                await using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    // The pending-command count runs inside the same transaction as the insert, so
                    // the check and the new row belong to one commit.
                    await RefusePendingCancellation(connection, transaction, intent.Plan.Draft.Account, cancellationToken);
                    if (intent.StrategySource is { } source)
                    {
                        // The key and both digests must be exactly 64 characters long and the
                        // frame index must be positive; the strings are checked only by length.
                        if (source.Key.Length != 64 || source.FrameIndex <= 0 || source.FrameSha256.Length != 64 || source.ConfigurationSha256.Length != 64) throw new ArgumentException("Invalid observed strategy source.");
                        // The unique source key and the intention row commit in one transaction.
                        command.CommandText = "INSERT INTO strategy_order_sources(source_key,intent_id) VALUES($source,$intent)";
                        command.Parameters.AddWithValue("$source", source.Key); command.Parameters.AddWithValue("$intent", intent.Id);
                        // Code 19 is SQLite's constraint error; here it means the source key is
                        // already in strategy_order_sources.
                        try { _ = await command.ExecuteNonQueryAsync(cancellationToken); }
                        catch (SqliteException error) when (error.SqliteErrorCode == 19) { throw new InvalidOperationException("This observed decision already owns an intention, including discarded or resolved intentions.", error); }

                        // Cleared so the source insert's parameters are not carried into the
                        // following statements.
                        command.Parameters.Clear();
                        command.CommandText = "UPDATE trading_info SET version=11 WHERE version<11";
                        _ = await command.ExecuteNonQueryAsync(cancellationToken);
                    }
                    command.CommandText = "INSERT INTO order_intents(id,account,state,payload) VALUES($id,$account,$state,$payload)"; Bind(command, intent);
                    // A constraint error here comes from either the id primary key or the
                    // one-pending-per-account index, and both are reported with the account
                    // message.
                    try { _ = await command.ExecuteNonQueryAsync(cancellationToken); }
                    catch (SqliteException exception) when (exception.SqliteErrorCode == 19) { throw new InvalidOperationException("This account already has a prepared or unresolved intention. Reconcile or discard it first.", exception); }
                    // The event row is written in the same transaction, so the intention and its
                    // journal entry commit or roll back together.
                    await AppendEvent(connection, transaction, intent, cancellationToken); transaction.Commit();
                    write.Committed();
                    // Changed is raised only after Commit and Committed, so a subscriber never
                    // sees an intention that could still roll back.
                    Changed?.Invoke(intent);
                }
            }
            finally { await connection.DisposeAsync(); }
        }
        catch (Exception exception) { write.Failed(exception); throw; }
    }
    /// <summary>
    /// The expectedState to intent.State pair is checked with Allowed before any connection is
    /// opened, so an illegal step fails without touching the database.
    /// </summary>
    public async Task TransitionAsync(OrderIntent intent, OrderIntentState expectedState, CancellationToken cancellationToken = default)
    {
        using var write = await journal.Capture.EnterAsync(cancellationToken);
        OrderReconciliation.Validate(intent);
        if (!Allowed(expectedState, intent.State)) throw new InvalidOperationException("Invalid order intention state transition.");
        try
        {
            var connection = await OpenAsync(cancellationToken);
            try
            {
                using var transaction = connection.BeginTransaction();
                await using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    // Strategy source, plan, risk policy, preparation risk, and creation time are immutable for the
                    // whole lifecycle.
                    command.CommandText = "SELECT payload FROM order_intents WHERE id=$id AND state=$expected";
                    command.Parameters.AddWithValue("$id", intent.Id); command.Parameters.AddWithValue("$expected", (int)expectedState);
                    // No row means either the id is unknown or its stored state is no longer
                    // expectedState.
                    if (await command.ExecuteScalarAsync(cancellationToken) is not string previousText) throw new InvalidOperationException("The intention changed in another operation; reload before continuing.");
                    var existing = JsonSerializer.Deserialize<OrderIntent>(previousText)!;
                    // The immutable parts are compared as serialized JSON, so any field that
                    // differs inside the source, plan, policy or preparation risk counts as a
                    // change; CreatedAtUtc must match exactly.
                    if (JsonSerializer.Serialize(existing.StrategySource) != JsonSerializer.Serialize(intent.StrategySource) ||
                        JsonSerializer.Serialize(existing.Plan) != JsonSerializer.Serialize(intent.Plan) ||
                        JsonSerializer.Serialize(existing.Policy) != JsonSerializer.Serialize(intent.Policy) ||
                        JsonSerializer.Serialize(existing.PreparationRisk) != JsonSerializer.Serialize(intent.PreparationRisk) ||
                        existing.CreatedAtUtc != intent.CreatedAtUtc)
                        throw new InvalidOperationException("The prepared plan and risk policy are immutable. Prepare a new intention to change them.");
                    // Only the Prepared to TransmissionClaimed step rechecks for pending account commands,
                    // because claiming is the step before sending.
                    if (expectedState == OrderIntentState.Prepared && intent.State == OrderIntentState.TransmissionClaimed) await RefusePendingCancellation(connection, transaction, intent.Plan.Draft.Account, cancellationToken);
                    // The reconciliation is checked against the stored record, and the schema
                    // version is raised to 13 inside this transaction.
                    if (intent.Reconciliation is not null)
                    {
                        OrderReconciliation.ValidatePrevious(existing, intent);
                        command.Parameters.Clear();
                        command.CommandText = "UPDATE trading_info SET version=13 WHERE version<13";
                        _ = await command.ExecuteNonQueryAsync(cancellationToken);
                    }
                    // Clearing drops the SELECT's $id and $expected, so Bind can add $id again and
                    // $expected is added only once.
                    command.Parameters.Clear();
                    command.CommandText = "UPDATE order_intents SET state=$state,payload=$payload WHERE id=$id AND state=$expected";
                    Bind(command, intent); command.Parameters.AddWithValue("$expected", (int)expectedState);
                    // Because the state is part of the WHERE clause, a row moved by another writer
                    // after the SELECT updates zero rows, and the transition fails before any
                    // event is written.
                    if (await command.ExecuteNonQueryAsync(cancellationToken) != 1) throw new InvalidOperationException("Concurrent intention transition.");
                    await AppendEvent(connection, transaction, intent, cancellationToken); transaction.Commit();
                    write.Committed();
                    Changed?.Invoke(intent);
                }
            }
            finally { await connection.DisposeAsync(); }
        }
        catch (Exception exception) { write.Failed(exception); throw; }
    }

    /// <summary>
    /// Returns null when no row exists. Like every read here, it goes through OpenAsync, so the
    /// schema statements run on each call.
    /// </summary>
    public async Task<OrderIntent?> GetAsync(string id, CancellationToken cancellationToken = default)
    {
        var connection = await OpenAsync(cancellationToken);
        try
        {
            await using var command = connection.CreateCommand(); command.CommandText = "SELECT payload FROM order_intents WHERE id=$id"; command.Parameters.AddWithValue("$id", id);
            return await command.ExecuteScalarAsync(cancellationToken) is not string text ? null : JsonSerializer.Deserialize<OrderIntent>(text);
        }
        finally { await connection.DisposeAsync(); }
    }

    /// <summary>
    /// Returns all intentions, newest inserted first by rowid; an empty table yields an empty list.
    /// </summary>
    public async Task<IReadOnlyList<OrderIntent>> ListAsync(CancellationToken cancellationToken = default)
    {
        var connection = await OpenAsync(cancellationToken);
        try
        {
            await using var command = connection.CreateCommand(); command.CommandText = "SELECT payload FROM order_intents ORDER BY rowid DESC";
            var result = new List<OrderIntent>();
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken)) result.Add(JsonSerializer.Deserialize<OrderIntent>(reader.GetString(0))!);
            return result;
        }
        finally { await connection.DisposeAsync(); }
    }
    /// <summary>
    /// The whole intention goes into payload as JSON. Id, account and integer state are copied into
    /// columns for the primary key, the pending index and the state guards.
    /// </summary>
    private static void Bind(SqliteCommand command, OrderIntent intent)
    {
        command.Parameters.AddWithValue("$id", intent.Id); command.Parameters.AddWithValue("$account", intent.Plan.Draft.Account);
        command.Parameters.AddWithValue("$state", (int)intent.State); command.Parameters.AddWithValue("$payload", JsonSerializer.Serialize(intent));
    }
    /// <summary>
    /// Writes one OrderIntentChanged event inside the caller's transaction, with a fresh
    /// 32-hex-digit id, the intention's UpdatedAtUtc as its time and "intent:" plus the intention
    /// id as its generation.
    /// </summary>
    private async Task AppendEvent(SqliteConnection connection, SqliteTransaction transaction, OrderIntent intent, CancellationToken token)
    {
        // The compact state is a current-state projection; this durable event stores the exact
        // intention record for the transition.
        var item = new TradingEvent { Kind = TradingEventKind.OrderIntentChanged, Id = Guid.NewGuid().ToString("N"), Account = intent.Plan.Draft.Account, Connection = intent.Plan.Connection.Key, Generation = "intent:" + intent.Id, ReceivedAtUtc = intent.UpdatedAtUtc, Intent = intent };
        await using var command = connection.CreateCommand(); command.Transaction = transaction;
        command.CommandText = "INSERT INTO trading_events(id,account,payload,capture_segment) VALUES($id,$account,$payload,$segment)";
        command.Parameters.AddWithValue("$id", item.Id); command.Parameters.AddWithValue("$account", item.Account);
        var payload = BusinessJournalPayload.Serialize(item);
        // The capture hook gets the event time and the format upgrade gets the payload, both
        // before the insert; Segment is read after them, and a null segment is stored as SQL NULL.
        await journal.Capture.BeforeAppendAsync(connection, transaction, item.ReceivedAtUtc, token);
        await TradingComponentFormat.UpgradeAsync(connection, transaction, payload, token);
        command.Parameters.AddWithValue("$segment", (object?)journal.Capture.Segment ?? DBNull.Value); command.Parameters.AddWithValue("$payload", payload);
        _ = await command.ExecuteNonQueryAsync(token);
    }

    /// <summary>
    /// Adds up the account's rows in states 0 to 3 across cancellations, amendments, protections
    /// and liquidations; any positive total throws, so one query covers all four command kinds.
    /// </summary>
    private static async Task RefusePendingCancellation(SqliteConnection connection, SqliteTransaction transaction, string account, CancellationToken token)
    {
        await using var command = connection.CreateCommand(); command.Transaction = transaction;
        command.CommandText = "SELECT (SELECT COUNT(*) FROM order_cancellations WHERE account=$account AND state IN (0,1,2,3)) + (SELECT COUNT(*) FROM order_amendments WHERE account=$account AND state IN (0,1,2,3)) + (SELECT COUNT(*) FROM order_protections WHERE account=$account AND state IN (0,1,2,3)) + (SELECT COUNT(*) FROM order_liquidations WHERE account=$account AND state IN (0,1,2,3))";
        command.Parameters.AddWithValue("$account", account);
        // Convert.ToInt64 turns the summed COUNT scalar into a number for the comparison.
        if (Convert.ToInt64(await command.ExecuteScalarAsync(token)) > 0) throw new InvalidOperationException("Resolve or discard the pending cancellation or amendment before preparing or sending another entry.");
    }
    /// <summary>
    /// Legal transitions: Prepared to TransmissionClaimed or Discarded; TransmissionClaimed to
    /// Uncertain, SentAwaitingBroker, Reconciled or StoppedBeforeSend; Uncertain or
    /// SentAwaitingBroker to Reconciled. Every other pair,
    /// including same-state, is refused.
    /// </summary>
    private static bool Allowed(OrderIntentState before, OrderIntentState after) => (before, after) switch
    {
        (OrderIntentState.Prepared, OrderIntentState.TransmissionClaimed or OrderIntentState.Discarded) => true,
        (OrderIntentState.TransmissionClaimed, OrderIntentState.Uncertain or OrderIntentState.SentAwaitingBroker or OrderIntentState.Reconciled or OrderIntentState.StoppedBeforeSend) => true,
        (OrderIntentState.Uncertain or OrderIntentState.SentAwaitingBroker, OrderIntentState.Reconciled) => true,
        _ => false
    };
}
